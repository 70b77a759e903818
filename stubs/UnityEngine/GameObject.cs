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

		public GameObject () : this ("New Game Object")
		{
		}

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
			bool now = activeInHierarchy;
			if (now && !was)
			{
				Scripts.Activate (this);
			}
			else if (was && !now)
			{
				Scripts.Deactivate (this);
			}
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
			if (componentType.IsAbstract || !typeof (Component).IsAssignableFrom (componentType) || componentType == typeof (Transform))
			{
				Debug.LogError ("AddComponent: cannot add a component of type " + componentType.Name + " to " + objectName);
				return null;
			}
			foreach (RequireComponent req in componentType.GetCustomAttributes (typeof (RequireComponent), true))
			{
				if (req.m_Type0 != null && GetComponent (req.m_Type0) == null)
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
			foreach (Component c in components)
			{
				if (c is T)
				{
					return (T)(object)c;
				}
			}
			return default (T);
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
			Scripts.Send (this, methodName, value, options, 0);
		}

		public void SendMessage (string methodName, SendMessageOptions options)
		{
			Scripts.Send (this, methodName, null, options, 0);
		}

		public void BroadcastMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Scripts.Send (this, methodName, value, options, 1);
		}

		public void BroadcastMessage (string methodName, SendMessageOptions options)
		{
			Scripts.Send (this, methodName, null, options, 1);
		}

		public void SendMessageUpwards (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Scripts.Send (this, methodName, value, options, 2);
		}

		public void SendMessageUpwards (string methodName, SendMessageOptions options)
		{
			Scripts.Send (this, methodName, null, options, 2);
		}

		public Animation animation
		{
			get { return GetComponent<Animation> (); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer> (); }
		}

		// An active object by name, or by a path of names ("a/b"; "/a/b" starts at a root).
		public static GameObject Find (string name)
		{
			string[] path = name.Trim ('/').Split ('/');
			foreach (GameObject go in all)
			{
				if (go.destroyed || go.objectName != path[path.Length - 1] || !go.activeInHierarchy)
				{
					continue;
				}
				Transform t = go.transform.parent_;
				int i = path.Length - 2;
				for (; i >= 0 && (object)t != null && t.owner.objectName == path[i]; i--)
				{
					t = t.parent_;
				}
				if (i < 0 && (!name.StartsWith ("/") || (object)t == null))
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag (string tag)
		{
			foreach (GameObject go in all)
			{
				if (!go.destroyed && go.tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}
	}
}
