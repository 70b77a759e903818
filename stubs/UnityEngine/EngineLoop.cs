// Part of the headless stand-in for the Unity engine: the player loop (stand-in only) and the script lifecycle behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	// Stand-in only: runs the engine's frames for the host and the tests.
	public static class EngineLoop
	{
		static string persistentDataPath = Path.Combine (AppContext.BaseDirectory, "PersistentData");

		// The folder behind Application.persistentDataPath (PlayerPrefs is kept there).
		public static string PersistentDataPath
		{
			get { return persistentDataPath; }
			set
			{
				persistentDataPath = value;
				PlayerPrefs.Unload ();
			}
		}

		// One frame in Unity's order.
		public static void Step (float frameTime = 1f / 60f)
		{
			Time.BeginFrame (frameTime);
			Input.NextFrame ();
			Scripts.Compact ();
			Scripts.CallStarts ();
			float step = Time.fixedDeltaTime;
			while (Time.fixedNow + step <= Time.now + 1e-6)
			{
				Time.fixedNow += step;
				Scripts.CallEach (l => l.FixedUpdate);
				Physics.Simulate (step);
				Coroutines.Resume (Wait.FixedUpdate);
			}
			Scripts.CallStarts ();
			Scripts.CallEach (l => l.Update);
			Coroutines.Resume (Wait.Frame);
			MediaTicker.Tick (Time.frameDelta);
			Scripts.CallEach (l => l.LateUpdate);
			Scripts.CallEach (l => l.OnPreRender, c => c.camera != null && c.camera.enabled);
			Coroutines.Resume (Wait.EndOfFrame);
			Object.ProcessPendingDestroys ();
		}

		public static void Advance (int frames, float frameTime = 1f / 60f)
		{
			for (int i = 0; i < frames; i++)
			{
				Step (frameTime);
			}
		}

		// As many frames as cover the seconds (unscaled).
		public static void AdvanceSeconds (float seconds, float frameTime = 1f / 60f)
		{
			Advance ((int)Math.Ceiling (seconds / frameTime - 1e-4), frameTime);
		}

		// Destroys every object (with OnDisable/OnDestroy), then forgets all engine state but PersistentDataPath;
		// PlayerPrefs not saved are lost.
		public static void Reset ()
		{
			foreach (GameObject go in GameObject.all.ToArray ())
			{
				if (!go.destroyed && (object)go.transform.parent_ == null)
				{
					Object.DestroyNow (go);
				}
			}
			foreach (GameObject go in GameObject.all)
			{
				go.dying = go.destroyed = true;
				foreach (Component c in go.components)
				{
					c.dying = c.destroyed = true;
				}
			}
			GameObject.all.Clear ();
			Scripts.all.Clear ();
			Coroutines.Stop (co => true);
			Object.ClearPendingDestroys ();
			Time.Reset ();
			Input.Reset ();
			PlayerPrefs.Unload ();
		}

		// Makes a root object a prefab asset, as loaded from a project: it gets no lifecycle calls and is not found
		// (but by Resources.FindObjectsOfTypeAll); Instantiate makes live clones of it. Add its components afterwards.
		public static GameObject MakePrefab (GameObject root)
		{
			if (root.activeInHierarchy)
			{
				Scripts.Deactivate (root);
			}
			root.transform.Detach ();
			root.prefab = true;
			return root;
		}

		public static void SendApplicationPause (bool paused)
		{
			Scripts.CallAll (l => l.OnApplicationPause, paused);
		}

		// Unity saves PlayerPrefs on quit.
		public static void SendApplicationQuit ()
		{
			Scripts.CallAll (l => l.OnApplicationQuit, null);
			PlayerPrefs.Save ();
		}
	}

	// The lifecycle methods a component type declares (any visibility, most-derived first).
	internal sealed class Life
	{
		internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnPreRender, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit;
		// Has methods the player loop calls (the others are called through the object's components).
		internal bool looped;

		internal Life (Type t)
		{
			Awake = Find (t, "Awake", 0);
			OnEnable = Find (t, "OnEnable", 0);
			Start = Find (t, "Start", 0);
			FixedUpdate = Find (t, "FixedUpdate", 0);
			Update = Find (t, "Update", 0);
			LateUpdate = Find (t, "LateUpdate", 0);
			OnPreRender = Find (t, "OnPreRender", 0);
			OnDisable = Find (t, "OnDisable", 0);
			OnDestroy = Find (t, "OnDestroy", 0);
			OnApplicationPause = Find (t, "OnApplicationPause", 1);
			OnApplicationQuit = Find (t, "OnApplicationQuit", 0);
			looped = Start != null || FixedUpdate != null || Update != null || LateUpdate != null || OnPreRender != null
				|| OnApplicationPause != null || OnApplicationQuit != null;
		}

		static MethodInfo Find (Type t, string name, int parameters)
		{
			foreach (MethodInfo m in Scripts.Methods (t, name))
			{
				if (m.GetParameters ().Length == parameters)
				{
					return m;
				}
			}
			return null;
		}
	}

	internal static class Scripts
	{
		static readonly Dictionary<Type, Life> lives = new Dictionary<Type, Life> ();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> named = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]> ();

		// The components with methods the player loop calls, in the order they were added.
		internal static readonly List<Component> all = new List<Component> ();

		// Instance methods of that name with at most one parameter, declared below Component.
		internal static List<MethodInfo> Methods (Type t, string name)
		{
			List<MethodInfo> found = new List<MethodInfo> ();
			for (; t != typeof (Component); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters ().Length <= 1)
					{
						found.Add (m);
					}
				}
			}
			return found;
		}

		internal static MethodInfo[] Named (Type t, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string> (t, name);
			MethodInfo[] ms;
			if (!named.TryGetValue (key, out ms))
			{
				ms = named[key] = Methods (t, name).ToArray ();
			}
			return ms;
		}

		// The one-parameter method that takes the value, else the parameterless one (a null value also fits a reference parameter).
		internal static MethodInfo Pick (MethodInfo[] ms, object value)
		{
			foreach (MethodInfo m in ms)
			{
				ParameterInfo[] ps = m.GetParameters ();
				if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType (value))
				{
					return m;
				}
			}
			foreach (MethodInfo m in ms)
			{
				if (m.GetParameters ().Length == 0)
				{
					return m;
				}
			}
			foreach (MethodInfo m in ms)
			{
				Type p = m.GetParameters ()[0].ParameterType;
				if (value == null && (!p.IsValueType || Nullable.GetUnderlyingType (p) != null))
				{
					return m;
				}
			}
			return null;
		}

		// Exceptions are logged and the caller goes on, as in Unity; a returned IEnumerator runs as a coroutine.
		internal static void Call (Component c, MethodInfo m, object arg = null, bool withArg = false)
		{
			object result;
			try
			{
				result = m.Invoke (c, BindingFlags.DoNotWrapExceptions, null, withArg ? new object[] { arg } : null, null);
			}
			catch (Exception e)
			{
				Debug.LogException (e);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && c is MonoBehaviour)
			{
				Coroutines.Start ((MonoBehaviour)c, routine);
			}
		}

		internal static void Register (Component c)
		{
			Life life;
			Type t = c.GetType ();
			if (!lives.TryGetValue (t, out life))
			{
				life = lives[t] = new Life (t);
			}
			c.life = life;
			if (life.looped)
			{
				all.Add (c);
			}
		}

		internal static void Compact ()
		{
			all.RemoveAll (c => c.destroyed);
		}

		static bool IsEnabled (Component c)
		{
			Behaviour b = c as Behaviour;
			return b == null || b.enabled;
		}

		// Awake once, then OnEnable if enabled; stops if Awake deactivated or destroyed the object.
		internal static void ActivateComponent (Component c)
		{
			if (c.dying)
			{
				return;
			}
			if (!c.awoken)
			{
				c.awoken = true;
				if (c.life.Awake != null)
				{
					Call (c, c.life.Awake);
				}
				if (c.dying || !c.owner.activeInHierarchy)
				{
					return;
				}
			}
			Enable (c);
		}

		internal static void Enable (Component c)
		{
			if (c.live || c.dying || !IsEnabled (c))
			{
				return;
			}
			c.live = true;
			if (c.life.OnEnable != null)
			{
				Call (c, c.life.OnEnable);
			}
		}

		internal static void Disable (Component c)
		{
			if (!c.live)
			{
				return;
			}
			c.live = false;
			if (c.life.OnDisable != null)
			{
				Call (c, c.life.OnDisable);
			}
		}

		internal static void CallDestroy (Component c)
		{
			Coroutines.Stop (co => ReferenceEquals (co.owner, c));
			if (c.awoken && c.life.OnDestroy != null)
			{
				Call (c, c.life.OnDestroy);
			}
		}

		// Component by component (Awake and OnEnable together), then the active children.
		internal static void Activate (GameObject go)
		{
			foreach (Component c in go.components.ToArray ())
			{
				if (go.dying || !go.activeInHierarchy)
				{
					return;
				}
				ActivateComponent (c);
			}
			foreach (Transform child in go.transform.children.ToArray ())
			{
				if (child.owner.activeInHierarchy)
				{
					Activate (child.owner);
				}
			}
		}

		// Activates or deactivates the object when its activeInHierarchy now differs from was.
		internal static void ActiveChanged (GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (now && !was)
			{
				Activate (go);
			}
			else if (was && !now)
			{
				Deactivate (go);
			}
		}

		// OnDisable through the hierarchy; the objects' coroutines stop.
		internal static void Deactivate (GameObject go)
		{
			foreach (Component c in go.components.ToArray ())
			{
				Disable (c);
			}
			Coroutines.Stop (co => ReferenceEquals (co.owner.owner, go));
			foreach (Transform child in go.transform.children.ToArray ())
			{
				Deactivate (child.owner);
			}
		}

		internal static void CallStarts ()
		{
			foreach (Component c in all.ToArray ())
			{
				if (c.live && !c.started && !c.destroyed)
				{
					c.started = true;
					if (c.life.Start != null)
					{
						Call (c, c.life.Start);
					}
				}
			}
		}

		// Enabled components of active objects that have started (and pass the test, when there is one).
		internal static void CallEach (Func<Life, MethodInfo> pick, Func<Component, bool> when = null)
		{
			foreach (Component c in all.ToArray ())
			{
				MethodInfo m = pick (c.life);
				if (m != null && c.live && c.started && !c.destroyed && (when == null || when (c)))
				{
					Call (c, m);
				}
			}
		}

		internal static void CallAll (Func<Life, MethodInfo> pick, object arg)
		{
			foreach (Component c in all.ToArray ())
			{
				MethodInfo m = pick (c.life);
				if (m != null && c.awoken && !c.destroyed && c.owner.activeInHierarchy)
				{
					Call (c, m, arg, m.GetParameters ().Length == 1);
				}
			}
		}

		// To the object, then (upwards) to each of its parents.
		internal static void Send (GameObject go, string methodName, object value, SendMessageOptions options, bool upwards)
		{
			bool received = false;
			for (Transform t = go.transform; (object)t != null; t = upwards ? t.parent_ : null)
			{
				received |= Deliver (t.owner, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError ("SendMessage " + methodName + " has no receiver!");
			}
		}

		static bool Deliver (GameObject go, string methodName, object value)
		{
			if (go.destroyed || !go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in go.components.ToArray ())
			{
				MethodInfo[] ms = c is MonoBehaviour && !c.destroyed ? Named (c.GetType (), methodName) : null;
				if (ms == null || ms.Length == 0)
				{
					continue;
				}
				received = true;
				MethodInfo m = Pick (ms, value);
				if (m == null)
				{
					Debug.LogError ("Failed to call function " + methodName + " of class " + c.GetType ().Name + ": no overload takes " + (value == null ? "no argument" : "a " + value.GetType ().Name));
					continue;
				}
				Call (c, m, value, m.GetParameters ().Length == 1);
			}
			return received;
		}
	}
}
