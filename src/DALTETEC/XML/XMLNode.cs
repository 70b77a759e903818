/*
 * An element's tag, child elements and attribute table. Every typed getter reads the text through
 * GetAttributeAsString, which gives null for a missing attribute. The numbers are then parsed with
 * the invariant culture, so a decimal point is always '.'.
 */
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
			// int.TryParse fails on null, so both a missing attribute and text such as "1.5" give
			// 0.
			return int.TryParse (GetAttributeAsString (name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
		}

		public bool GetAttributeAsBool (string name)
		{
			return GetAttributeAsBool (name, false);
		}

		public bool GetAttributeAsBool (string name, bool defaultValue)
		{
			bool value;
			// bool.TryParse accepts only "true" or "false", in any case, so "1" gives
			// defaultValue.
			return bool.TryParse (GetAttributeAsString (name), out value) ? value : defaultValue;
		}

		/// <summary>Up to four numbers separated by commas ("x,y,z,w"); missing ones are 0.</summary>
		public Vector4 GetAttributeAsVector4 (string name)
		{
			float[] v = new float[4];
			string[] parts = GetAttributeAsString (name).Split (',');
			for (int i = 0; i < parts.Length; ++i)
			{
				// For example, "1.5,2" leaves v as {1.5, 2, 0, 0}.
				v[i] = float.Parse (parts[i], CultureInfo.InvariantCulture);
			}
			return new Vector4 (v[0], v[1], v[2], v[3]);
		}
	}
}
