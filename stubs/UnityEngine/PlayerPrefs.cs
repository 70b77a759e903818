// Part of the headless stand-in for the Unity engine: PlayerPrefs, kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	// Read from the file on first use; Save writes it. Each key holds one value of one type, as in Unity.
	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> values;

		static string FilePath
		{
			get { return Path.Combine (Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, string[]> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists (FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string[]>> (File.ReadAllText (FilePath)) : new Dictionary<string, string[]> ();
				}
				return values;
			}
		}

		// Drops what is not saved; the next use reads the file again.
		internal static void Unload ()
		{
			values = null;
		}

		static string Get (string key, string type)
		{
			string[] v;
			return Values.TryGetValue (key, out v) && v[0] == type ? v[1] : null;
		}

		public static void SetInt (string key, int value)
		{
			Values[key] = new string[] { "int", value.ToString (CultureInfo.InvariantCulture) };
		}

		public static int GetInt (string key, int defaultValue = 0)
		{
			string v = Get (key, "int");
			return v == null ? defaultValue : int.Parse (v, CultureInfo.InvariantCulture);
		}

		public static void SetString (string key, string value)
		{
			Values[key] = new string[] { "string", value };
		}

		public static string GetString (string key, string defaultValue = "")
		{
			return Get (key, "string") ?? defaultValue;
		}

		public static bool HasKey (string key)
		{
			return Values.ContainsKey (key);
		}

		public static void DeleteKey (string key)
		{
			Values.Remove (key);
		}

		public static void DeleteAll ()
		{
			Values.Clear ();
		}

		public static void Save ()
		{
			Directory.CreateDirectory (Application.persistentDataPath);
			File.WriteAllText (FilePath, JsonSerializer.Serialize (Values));
		}
	}
}
