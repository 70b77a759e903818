// Part of the headless stand-in for the Unity engine: Object (identity, == null after Destroy, Instantiate, Destroy, finding objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		static readonly List<Object> pendingDestroys = new List<Object> ();

		int instanceId = ++lastId;
		internal string objectName = "";
		// Being destroyed (callbacks running); destroyed: compares equal to null.
		internal bool dying, destroyed;

		public string name
		{
			get { return GetName (); }
			set { SetName (value); }
		}

		internal virtual string GetName ()
		{
			return objectName;
		}

		internal virtual void SetName (string value)
		{
			objectName = value;
		}

		public int GetInstanceID ()
		{
			return instanceId;
		}

		// A destroyed object compares equal to null, as in Unity; two live references compare by identity.
		static bool Same (Object a, Object b)
		{
			bool aNull = (object)a == null, bNull = (object)b == null;
			if (aNull || bNull)
			{
				return aNull && bNull || (aNull ? b.destroyed : a.destroyed);
			}
			return ReferenceEquals (a, b);
		}

		/// <summary>
		/// Only == and != treat a destroyed object as null here. Equals is not overridden, so
		/// x.Equals(null) stays false for a destroyed x, while Unity's Object.Equals gives true.
		/// </summary>
		public static bool operator == (Object x, Object y)
		{
			return Same (x, y);
		}

		public static bool operator != (Object x, Object y)
		{
			return !Same (x, y);
		}

		public static Object Instantiate (Object original)
		{
			return Clone (original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation)
		{
			return Clone (original, true, position, rotation);
		}

		// Takes effect at the end of the frame; the object stays usable until then.
		public static void Destroy (Object obj)
		{
			if (obj != null)
			{
				pendingDestroys.Add (obj);
			}
		}

		// Assets are plain objects here, so allowDestroyingAssets changes nothing.
		public static void DestroyImmediate (Object obj, bool allowDestroyingAssets = false)
		{
			if (obj != null)
			{
				DestroyNow (obj);
			}
		}

		// No level is ever unloaded here.
		public static void DontDestroyOnLoad (Object target)
		{
		}

		public static T FindObjectOfType<T> () where T : Object
		{
			List<Object> found = Collect (typeof (T), false);
			return found.Count > 0 ? (T)found[0] : null;
		}

		public static T[] FindObjectsOfType<T> () where T : Object
		{
			List<Object> found = Collect (typeof (T), false);
			T[] result = new T[found.Count];
			found.CopyTo (result);
			return result;
		}

		// GameObjects and components of the given type, in creation order (inactive ones too if asked).
		internal static List<Object> Collect (Type type, bool includeInactive)
		{
			List<Object> found = new List<Object> ();
			bool objects = type.IsAssignableFrom (typeof (GameObject));
			foreach (GameObject go in GameObject.all)
			{
				if (go.destroyed || !includeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				if (objects)
				{
					found.Add (go);
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType (c))
					{
						found.Add (c);
					}
				}
			}
			return found;
		}

		internal static void ProcessPendingDestroys ()
		{
			// Objects that OnDestroy destroys in turn go too.
			for (int i = 0; i < pendingDestroys.Count; i++)
			{
				if (pendingDestroys[i] != null)
				{
					DestroyNow (pendingDestroys[i]);
				}
			}
			pendingDestroys.Clear ();
		}

		internal static void ClearPendingDestroys ()
		{
			pendingDestroys.Clear ();
		}

		// OnDisable (when live) then OnDestroy (when awoken) through the hierarchy, as Unity does; the objects
		// compare equal to null once their callbacks have run.
		internal static void DestroyNow (Object obj)
		{
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				if (go.dying)
				{
					return;
				}
				go.dying = true;
				if (go.activeInHierarchy)
				{
					Scripts.Deactivate (go);
				}
				go.transform.Detach ();
				DestroyTree (go);
			}
			else if (component != null)
			{
				// A Transform takes this branch like any other component and is removed from its
				// object, while Unity refuses to destroy a Transform, logs an error and leaves it
				// in place.
				if (component.dying)
				{
					return;
				}
				component.dying = true;
				Scripts.Disable (component);
				Scripts.CallDestroy (component);
				component.gameObject.components.Remove (component);
				component.destroyed = true;
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void DestroyTree (GameObject go)
		{
			if (go.destroyed)
			{
				return;
			}
			go.dying = true;
			foreach (Component c in go.components.ToArray ())
			{
				if (!c.dying)
				{
					c.dying = true;
					Scripts.CallDestroy (c);
				}
			}
			foreach (Transform child in go.transform.children.ToArray ())
			{
				DestroyTree (child.gameObject);
			}
			foreach (Component c in go.components)
			{
				c.destroyed = true;
			}
			go.destroyed = true;
			GameObject.all.Remove (go);
		}

		static Object Clone (Object original, bool place, Vector3 position, Quaternion rotation)
		{
			Dictionary<object, object> map = new Dictionary<object, object> (ReferenceEqualityComparer.Instance);
			GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>> ();
			GameObject root = CloneTree (srcRoot, null, map, pairs);
			root.objectName = srcRoot.objectName + "(Clone)";
			root.transform.localPosition = place ? position : srcRoot.transform.position;
			root.transform.localRotation = place ? rotation : srcRoot.transform.rotation;
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				CopyState (p.Key, p.Value, map);
			}
			if (root.activeInHierarchy)
			{
				Scripts.Activate (root);
			}
			return (Object)map[original];
		}

		static GameObject CloneTree (GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject (src.objectName, src.activeSelf);
			go.tag = src.tag;
			go.layer = src.layer;
			Transform t = go.transform;
			t.localPosition = src.transform.localPosition;
			t.localRotation = src.transform.localRotation;
			t.localScale = src.transform.localScale;
			if (parent != null)
			{
				t.parent_ = parent;
				parent.children.Add (t);
			}
			map[src] = go;
			map[src.transform] = t;
			foreach (Component c in src.components)
			{
				if (c is Transform)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance (c.GetType (), true);
				go.Attach (copy);
				map[c] = copy;
				pairs.Add (new KeyValuePair<Component, Component> (c, copy));
			}
			foreach (Transform child in src.transform.children)
			{
				CloneTree (child.gameObject, t, map, pairs);
			}
			return go;
		}

		// The engine's own classes copy all their state; script classes copy what Unity serializes.
		static void CopyState (Component src, Component dst, Dictionary<object, object> map)
		{
			for (Type level = src.GetType (); level != typeof (Component); level = level.BaseType)
			{
				bool engine = level.Assembly == typeof (Object).Assembly;
				foreach (FieldInfo f in level.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine)
					{
						f.SetValue (dst, DeepCopy (f.GetValue (src), map));
					}
					else if (IsSerializedField (f))
					{
						f.SetValue (dst, CopySerialized (f.GetValue (src), f.FieldType, map, 0));
					}
				}
			}
		}

		static object DeepCopy (object value, Dictionary<object, object> map)
		{
			if (value == null)
			{
				return null;
			}
			if (value is Object)
			{
				object mapped;
				return map.TryGetValue (value, out mapped) ? mapped : value;
			}
			Type type = value.GetType ();
			if (type.IsPrimitive || type.IsEnum || value is string)
			{
				return value;
			}
			object copy;
			if (map.TryGetValue (value, out copy))
			{
				return copy;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array a = Array.CreateInstance (type.GetElementType (), array.Length);
				map[value] = a;
				for (int i = 0; i < array.Length; i++)
				{
					a.SetValue (DeepCopy (array.GetValue (i), map), i);
				}
				return a;
			}
			copy = RuntimeHelpers.GetUninitializedObject (type);
			if (!type.IsValueType)
			{
				map[value] = copy;
			}
			for (Type level = type; level != null; level = level.BaseType)
			{
				foreach (FieldInfo f in level.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					f.SetValue (copy, DeepCopy (f.GetValue (value), map));
				}
			}
			return copy;
		}

		// Unity serializes public fields and [SerializeField] ones that are neither static, read-only nor [NonSerialized].
		static bool IsSerializedField (FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
			{
				return false;
			}
			return (f.IsPublic || f.IsDefined (typeof (SerializeField), false)) && IsSerializable (f.FieldType);
		}

		static bool IsSerializable (Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof (string) || typeof (Object).IsAssignableFrom (t))
			{
				return true;
			}
			Type item = t.IsArray && t.GetArrayRank () == 1 ? t.GetElementType () : t.IsGenericType && t.GetGenericTypeDefinition () == typeof (List<>) ? t.GetGenericArguments ()[0] : null;
			if (item != null)
			{
				return !item.IsArray && !(item.IsGenericType && item.GetGenericTypeDefinition () == typeof (List<>)) && IsSerializable (item);
			}
			if (t.Assembly == typeof (Object).Assembly)
			{
				return !t.IsSubclassOf (typeof (TrackedReference)) && t != typeof (TrackedReference);
			}
			return t.IsDefined (typeof (SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !t.IsInterface
				&& !(t.Namespace ?? "").StartsWith ("System") && !typeof (Delegate).IsAssignableFrom (t);
		}

		// A copy as Unity's serializer makes it: no nulls for strings, arrays, lists and serializable classes
		// (down to Unity's depth limit of 7), references to objects of the cloned hierarchy go to their clones.
		static object CopySerialized (object value, Type type, Dictionary<object, object> map, int depth)
		{
			if (typeof (Object).IsAssignableFrom (type))
			{
				object mapped;
				return value != null && map.TryGetValue (value, out mapped) ? mapped : value;
			}
			if (type == typeof (string))
			{
				return value ?? "";
			}
			if (type.IsPrimitive || type.IsEnum)
			{
				return value;
			}
			if (type.IsArray)
			{
				Type item = type.GetElementType ();
				Array src = (Array)value;
				Array a = Array.CreateInstance (item, src == null ? 0 : src.Length);
				for (int i = 0; i < a.Length; i++)
				{
					a.SetValue (CopySerialized (src.GetValue (i), item, map, depth), i);
				}
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition () == typeof (List<>))
			{
				Type item = type.GetGenericArguments ()[0];
				IList list = (IList)Activator.CreateInstance (type);
				if (value != null)
				{
					foreach (object v in (IList)value)
					{
						list.Add (CopySerialized (v, item, map, depth));
					}
				}
				return list;
			}
			if (type.Assembly == typeof (Object).Assembly)
			{
				return DeepCopy (value, map);
			}
			if (!type.IsValueType && depth >= 7)
			{
				return null;
			}
			object copy = type.IsValueType || type.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance (type, true) : RuntimeHelpers.GetUninitializedObject (type);
			for (Type level = type; level != null && level != typeof (object) && level != typeof (ValueType); level = level.BaseType)
			{
				foreach (FieldInfo f in level.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerializedField (f))
					{
						f.SetValue (copy, CopySerialized (value == null ? null : f.GetValue (value), f.FieldType, map, depth + 1));
					}
				}
			}
			return copy;
		}
	}

	// Base of handles to engine-side state (AnimationState).
	public class TrackedReference
	{
	}
}
