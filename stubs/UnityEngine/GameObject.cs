// Part of the headless stand-in for the Unity engine: GameObject (activation, tags, layers, components, messages, finding).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		// Every live GameObject, in creation order.
		internal static readonly List<GameObject> all = new List<GameObject> ();

		internal readonly List<Component> components = new List<Component> ();
		bool active;
		// A prefab asset (see EngineLoop.MakePrefab): out of the scene, its hierarchy is never active.
		internal bool prefab;

		public GameObject (string name) : this (name, true)
		{
		}

		public GameObject (string name, params Type[] components) : this (name, true)
		{
			foreach (Type type in components)
			{
				AddComponent (type);
			}
		}

		internal GameObject (string name, bool activeSelf)
		{
			objectName = name;
			active = activeSelf;
			Attach (new Transform ());
			all.Add (this);
		}

		public Transform transform { get; private set; }

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag { get; set; } = "Untagged";

		public int layer { get; set; }

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = transform.parent_;
				return active && !prefab && ((object)parent == null || parent.owner.activeInHierarchy);
			}
		}

		// OnEnable/OnDisable (and a first Awake) run at once through the hierarchy.
		public void SetActive (bool value)
		{
			if (active == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			active = value;
			Scripts.ActiveChanged (this, was);
		}

		public bool CompareTag (string tag)
		{
			return this.tag == tag;
		}

		internal void Attach (Component c)
		{
			c.owner = this;
			components.Add (c);
			if (c is Transform)
			{
				transform = (Transform)c;
			}
			Scripts.Register (c);
		}

		// Adds the [RequireComponent] types first; Awake and OnEnable run at once when the object is active.
		public Component AddComponent (Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes (typeof (RequireComponent), true))
			{
				if (GetComponent (req.m_Type0) == null)
				{
					AddComponent (req.m_Type0);
				}
			}
			Component c = (Component)Activator.CreateInstance (componentType, true);
			Attach (c);
			if (activeInHierarchy)
			{
				Scripts.ActivateComponent (c);
			}
			return c;
		}

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent (typeof (T));
		}

		public Component GetComponent (Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType (c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T> ()
		{
			return (T)(object)GetComponent (typeof (T));
		}

		public T[] GetComponents<T> ()
		{
			List<T> found = new List<T> ();
			Collect (found, false, false, false);
			return found.ToArray ();
		}

		// Depth first, this object included; only active objects.
		public T GetComponentInChildren<T> ()
		{
			List<T> found = new List<T> ();
			Collect (found, true, false, true);
			return found.Count > 0 ? found[0] : default (T);
		}

		public T[] GetComponentsInChildren<T> (bool includeInactive = false)
		{
			List<T> found = new List<T> ();
			Collect (found, true, includeInactive, false);
			return found.ToArray ();
		}

		// This object, then its parents; only active objects.
		public T GetComponentInParent<T> ()
		{
			for (Transform t = transform; (object)t != null; t = t.parent_)
			{
				if (t.owner.activeInHierarchy)
				{
					T c = t.owner.GetComponent<T> ();
					if (c != null)
					{
						return c;
					}
				}
			}
			return default (T);
		}

		void Collect<T> (List<T> found, bool children, bool includeInactive, bool first)
		{
			if (children && !includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in components)
			{
				if (c is T)
				{
					found.Add ((T)(object)c);
					if (first)
					{
						return;
					}
				}
			}
			if (children)
			{
				foreach (Transform child in transform.children)
				{
					child.owner.Collect (found, true, includeInactive, first);
					if (first && found.Count > 0)
					{
						return;
					}
				}
			}
		}

		// Every MonoBehaviour of the object gets it, disabled ones too; an inactive object gets nothing.
		public void SendMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Scripts.Send (this, methodName, value, options, false);
		}

		public void SendMessage (string methodName, SendMessageOptions options)
		{
			Scripts.Send (this, methodName, null, options, false);
		}

		// The object, then each of its parents.
		public void SendMessageUpwards (string methodName, SendMessageOptions options)
		{
			Scripts.Send (this, methodName, null, options, true);
		}

		public Animation animation
		{
			get { return GetComponent<Animation> (); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer> (); }
		}

		// The first active object of that name.
		public static GameObject Find (string name)
		{
			return Array.Find (FindObjectsOfType<GameObject> (), go => go.objectName == name);
		}

		public static GameObject FindGameObjectWithTag (string tag)
		{
			return Array.Find (FindObjectsOfType<GameObject> (), go => go.tag == tag);
		}
	}
}
