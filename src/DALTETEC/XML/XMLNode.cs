using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace DALTETEC.XML
{
	/// <summary>
	/// An element: its tag, attributes and child elements.
	/// </summary>
	public class XMLNode
	{
		public string tagName;
		public List<XMLNode> children = new List<XMLNode> ();
		internal readonly Dictionary<string, string> attributes = new Dictionary<string, string> ();

		public bool HasAttribute (string name)
		{
			return attributes.ContainsKey (name);
		}

		/// <summary>The attribute's text, or null when it is absent.</summary>
		public string GetAttributeAsString (string name)
		{
			return GetAttributeAsString (name, null);
		}

		public string GetAttributeAsString (string name, string defaultValue)
		{
			string value;
			return attributes.TryGetValue (name, out value) ? value : defaultValue;
		}

		public int GetAttributeAsInt (string name)
		{
			int value;
			return int.TryParse (GetAttributeAsString (name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		public bool GetAttributeAsBool (string name)
		{
			return GetAttributeAsBool (name, false);
		}

		/// <summary>"true"/"false" in any case, or a number (non-zero is true).</summary>
		public bool GetAttributeAsBool (string name, bool defaultValue)
		{
			string value = GetAttributeAsString (name);
			bool b;
			int i;
			if (bool.TryParse (value, out b))
			{
				return b;
			}
			if (int.TryParse (value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
			{
				return i != 0;
			}
			return defaultValue;
		}

		/// <summary>Up to four numbers separated by commas or spaces ("x,y,z,w"); missing ones are 0.</summary>
		public Vector4 GetAttributeAsVector4 (string name)
		{
			float[] v = new float[4];
			string value = GetAttributeAsString (name);
			if (value != null)
			{
				string[] parts = value.Split (new char[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < parts.Length && i < 4; ++i)
				{
					v[i] = float.Parse (parts[i], CultureInfo.InvariantCulture);
				}
			}
			return new Vector4 (v[0], v[1], v[2], v[3]);
		}
	}
}
