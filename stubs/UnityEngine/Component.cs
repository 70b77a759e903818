// Part of the headless stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines, messages, legacy shortcuts).
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;
		internal Life life;
		// Awake was called; OnEnable was delivered without OnDisable since; Start was called.
		internal bool awoken, live, started;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		internal override string GetName ()
		{
			return owner.objectName;
		}

		internal override void SetName (string value)
		{
			owner.objectName = value;
		}

		public T GetComponent<T> ()
		{
			return owner.GetComponent<T> ();
		}

		public T GetComponentInChildren<T> ()
		{
			return owner.GetComponentInChildren<T> ();
		}

		public T[] GetComponentsInChildren<T> (bool includeInactive = false)
		{
			return owner.GetComponentsInChildren<T> (includeInactive);
		}

		public T GetComponentInParent<T> ()
		{
			return owner.GetComponentInParent<T> ();
		}

		public void SendMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			owner.SendMessage (methodName, value, options);
		}

		public void SendMessage (string methodName, SendMessageOptions options)
		{
			owner.SendMessage (methodName, null, options);
		}

		public Animation animation
		{
			get { return owner.GetComponent<Animation> (); }
		}

		public Camera camera
		{
			get { return owner.GetComponent<Camera> (); }
		}

		public Renderer renderer
		{
			get { return owner.GetComponent<Renderer> (); }
		}

		public Rigidbody rigidbody
		{
			get { return owner.GetComponent<Rigidbody> (); }
		}

		public Collider2D collider2D
		{
			get { return owner.GetComponent<Collider2D> (); }
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		// Runs OnEnable/OnDisable at once while the object is active.
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
				{
					return;
				}
				isEnabled = value;
				if (!awoken || !owner.activeInHierarchy)
				{
					return;
				}
				if (value)
				{
					Scripts.Enable (this);
				}
				else
				{
					Scripts.Disable (this);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine (IEnumerator routine)
		{
			return Coroutines.Start (this, routine);
		}

		public void StopCoroutine (IEnumerator routine)
		{
			Coroutines.Stop (co => co.owner == this && co.routine == routine);
		}
	}
}
