using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DALTETEC.Core
{
	/// <summary>
	/// The snapshot sent to and read back from the cloud: typed values by key, written into a store by WriteTo.
	/// ToString gives one "type|key|value" line per value (key and text escaped); the string constructor reads it back.
	/// </summary>
	public class StreamedPersistentData
	{
		private readonly Dictionary<string, KeyValuePair<char, string>> values = new Dictionary<string, KeyValuePair<char, string>> ();

		public StreamedPersistentData (string data)
		{
			foreach (string line in data.Split (new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = line.Split ('|');
				values[Uri.UnescapeDataString (parts[1])] = new KeyValuePair<char, string> (parts[0][0], Uri.UnescapeDataString (parts[2]));
			}
		}

		public void SetInt (string key, int value)
		{
			values[key] = new KeyValuePair<char, string> ('i', value.ToString (CultureInfo.InvariantCulture));
		}

		public void SetFloat (string key, float value)
		{
			values[key] = new KeyValuePair<char, string> ('f', value.ToString ("R", CultureInfo.InvariantCulture));
		}

		public void SetBool (string key, bool value)
		{
			values[key] = new KeyValuePair<char, string> ('b', value ? "1" : "0");
		}

		public void SetString (string key, string value)
		{
			values[key] = new KeyValuePair<char, string> ('s', value);
		}

		/// <summary>Writes every value into the store under its own key and type.</summary>
		public void WriteTo (IPersistentData data)
		{
			foreach (KeyValuePair<string, KeyValuePair<char, string>> entry in values)
			{
				string value = entry.Value.Value;
				switch (entry.Value.Key)
				{
				case 'i':
					data.SetInt (entry.Key, int.Parse (value, CultureInfo.InvariantCulture));
					break;
				case 'f':
					data.SetFloat (entry.Key, float.Parse (value, CultureInfo.InvariantCulture));
					break;
				case 'b':
					data.SetBool (entry.Key, value == "1");
					break;
				default:
					data.SetString (entry.Key, value);
					break;
				}
			}
		}

		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder ();
			foreach (KeyValuePair<string, KeyValuePair<char, string>> entry in values)
			{
				sb.Append (entry.Value.Key).Append ('|').Append (Uri.EscapeDataString (entry.Key)).Append ('|').Append (Uri.EscapeDataString (entry.Value.Value)).Append ('\n');
			}
			return sb.ToString ();
		}
	}
}
