// Part of the headless stand-in for the Unity engine: Resources over the files under <program folder>/Resources, TextAsset and ScriptableObject.
// A ScriptableObject asset is <path>.xml whose root's attributes and child elements name public fields or properties (an array: one child element per item; a class or struct: filled the same way).
// Art is not shipped: a Sprite, Texture2D, AudioClip or Material is a blank placeholder (size 0) named after the path's last segment.
// A prefab GameObject is a prefab asset (EngineLoop.MakePrefab): its hierarchy comes from <path>.prefab.xml when there is one, else it is a
// blank one with only its Transform. There each element below the root is a child GameObject: @name, optional @localPosition ("x,y,z"),
// @components (engine component type names, e.g. "SpriteRenderer BoxCollider2D"; the root may have them too); a SpriteRenderer gets a
// blank placeholder sprite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal TextAsset (string file)
		{
			text = File.ReadAllText (file);
		}

		public string text { get; private set; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal ResourceRequest (Object asset)
		{
			this.asset = asset;
		}

		public Object asset { get; private set; }
	}

	public class ScriptableObject : Object
	{
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object> ();

		// A loaded asset stays the same object while it lives, as in Unity.
		public static Object Load (string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if (!loaded.TryGetValue (key, out asset) || asset == null)
			{
				asset = Read (path, systemTypeInstance);
				loaded[key] = asset;
			}
			return asset;
		}

		// The request is done at once; a coroutine yielding it goes on in the next frame.
		public static ResourceRequest LoadAsync (string path, Type type)
		{
			return new ResourceRequest (Load (path, type));
		}

		// Unity reloads an unloaded asset on its next use: the object stays valid here.
		public static void UnloadAsset (Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets ()
		{
			return new AsyncOperation ();
		}

		// Every GameObject, or component of the type, inactive ones too.
		public static T[] FindObjectsOfTypeAll<T> () where T : Object
		{
			return Object.Collect (typeof (T), true).ConvertAll (o => (T)o).ToArray ();
		}

		static Object Read (string path, Type type)
		{
			string file = Path.Combine (AppContext.BaseDirectory, "Resources", path);
			Object asset;
			if (type == typeof (TextAsset))
			{
				string found = Array.Find (new string[] { ".xml", ".txt" }, ext => File.Exists (file + ext));
				if (found == null)
				{
					return null;
				}
				asset = new TextAsset (file + found);
			}
			else if (typeof (ScriptableObject).IsAssignableFrom (type))
			{
				if (!File.Exists (file + ".xml"))
				{
					return null;
				}
				asset = (Object)Fill (Activator.CreateInstance (type), XDocument.Load (file + ".xml").Root);
			}
			else if (type == typeof (GameObject))
			{
				GameObject root = EngineLoop.MakePrefab (new GameObject ("", true));
				if (File.Exists (file + ".prefab.xml"))
				{
					Build (root, XDocument.Load (file + ".prefab.xml").Root);
				}
				asset = root;
			}
			else if (type == typeof (Sprite))
			{
				asset = BlankSprite ();
			}
			else if (type == typeof (Texture2D))
			{
				asset = new Texture2D (0, 0, TextureFormat.RGBA32, false);
			}
			else if (type == typeof (AudioClip))
			{
				asset = new AudioClip ();
			}
			else if (type == typeof (Material))
			{
				asset = new Material ();
			}
			else
			{
				return null;
			}
			asset.name = path.Substring (path.LastIndexOf ('/') + 1);
			return asset;
		}

		static Sprite BlankSprite ()
		{
			return Sprite.Create (new Texture2D (0, 0, TextureFormat.RGBA32, false), new Rect (), new Vector2 (0.5f, 0.5f), 100f);
		}

		// The components of the element on the object, then its child elements as child objects.
		static void Build (GameObject go, XElement element)
		{
			string components = (string)element.Attribute ("components") ?? "";
			foreach (string name in components.Split (' ', StringSplitOptions.RemoveEmptyEntries))
			{
				Component c = go.AddComponent (typeof (Object).Assembly.GetType ("UnityEngine." + name, true));
				if (c is SpriteRenderer)
				{
					Sprite sprite = BlankSprite ();
					sprite.name = go.name;
					((SpriteRenderer)c).sprite = sprite;
				}
			}
			foreach (XElement childElement in element.Elements ())
			{
				GameObject child = new GameObject ((string)childElement.Attribute ("name"), true);
				child.transform.SetParent (go.transform, false);
				string position = (string)childElement.Attribute ("localPosition");
				if (position != null)
				{
					float[] v = Array.ConvertAll (position.Split (','), part => float.Parse (part, CultureInfo.InvariantCulture));
					child.transform.localPosition = new Vector3 (v[0], v[1], v[2]);
				}
				Build (child, childElement);
			}
		}

		static object Fill (object target, XElement element)
		{
			foreach (XAttribute attribute in element.Attributes ())
			{
				Set (target, attribute.Name.LocalName, null, attribute.Value);
			}
			foreach (XElement child in element.Elements ())
			{
				Set (target, child.Name.LocalName, child, child.Value);
			}
			return target;
		}

		static void Set (object target, string name, XElement element, string text)
		{
			FieldInfo field = target.GetType ().GetField (name, BindingFlags.Public | BindingFlags.Instance);
			if (field != null)
			{
				field.SetValue (target, Value (field.FieldType, element, text));
				return;
			}
			PropertyInfo property = target.GetType ().GetProperty (name, BindingFlags.Public | BindingFlags.Instance);
			property.SetValue (target, Value (property.PropertyType, element, text));
		}

		static object Value (Type type, XElement element, string text)
		{
			if (type == typeof (string))
			{
				return text;
			}
			if (type.IsPrimitive)
			{
				return Convert.ChangeType (text, type, CultureInfo.InvariantCulture);
			}
			if (type.IsArray)
			{
				Type itemType = type.GetElementType ();
				List<XElement> items = new List<XElement> (element.Elements ());
				Array array = Array.CreateInstance (itemType, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue (Value (itemType, items[i], items[i].Value), i);
				}
				return array;
			}
			return Fill (Activator.CreateInstance (type), element);
		}
	}
}
