using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// PlayerPrefs with every key and value AES-encrypted under a fixed app key and stored as base64.
/// The same plain key always gives the same stored key, so any string is a valid key.
/// </summary>
public static class EncryptedPlayerPrefs
{
	private static readonly Aes aes = CreateAes ();
	private static readonly byte[] iv = MD5.HashData (Encoding.UTF8.GetBytes ("EncryptedPlayerPrefs.iv"));

	private static Aes CreateAes ()
	{
		Aes a = Aes.Create ();
		a.Key = SHA256.HashData (Encoding.UTF8.GetBytes ("EncryptedPlayerPrefs.key"));
		return a;
	}

	private static string Encrypt (string text)
	{
		return Convert.ToBase64String (aes.EncryptCbc (Encoding.UTF8.GetBytes (text), iv));
	}

	private static string Decrypt (string data)
	{
		return Encoding.UTF8.GetString (aes.DecryptCbc (Convert.FromBase64String (data), iv));
	}

	/// <summary>The stored text of the key, or null when it is absent.</summary>
	private static string Get (string key)
	{
		string storedKey = Encrypt (key);
		return PlayerPrefs.HasKey (storedKey) ? Decrypt (PlayerPrefs.GetString (storedKey, string.Empty)) : null;
	}

	private static void Set (string key, string value)
	{
		PlayerPrefs.SetString (Encrypt (key), Encrypt (value));
	}

	public static string GetString (string key, string defaultValue)
	{
		return Get (key) ?? defaultValue;
	}

	public static void SetString (string key, string value)
	{
		Set (key, value);
	}

	public static int GetInt (string key, int defaultValue)
	{
		int value;
		return int.TryParse (Get (key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static void SetInt (string key, int value)
	{
		Set (key, value.ToString (CultureInfo.InvariantCulture));
	}

	public static long GetLong (string key, long defaultValue)
	{
		long value;
		return long.TryParse (Get (key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static void SetLong (string key, long value)
	{
		Set (key, value.ToString (CultureInfo.InvariantCulture));
	}

	public static float GetFloat (string key, float defaultValue)
	{
		float value;
		return float.TryParse (Get (key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static void SetFloat (string key, float value)
	{
		Set (key, value.ToString ("R", CultureInfo.InvariantCulture));
	}

	/// <summary>Stored as 1 or 0, so a bool and an int under one key agree.</summary>
	public static bool GetBool (string key, bool defaultValue)
	{
		return GetInt (key, defaultValue ? 1 : 0) != 0;
	}

	public static void SetBool (string key, bool value)
	{
		SetInt (key, value ? 1 : 0);
	}

	/// <summary>The stored UTC date; default(DateTime) (Ticks 0) when the key is absent.</summary>
	public static DateTime GetUtcDate (string key)
	{
		long ticks = GetLong (key, 0);
		return ticks == 0 ? default(DateTime) : new DateTime (ticks, DateTimeKind.Utc);
	}

	public static void SetUtcDate (string key, DateTime dateTime)
	{
		SetLong (key, dateTime.ToUniversalTime ().Ticks);
	}

	public static bool HasKey (string key)
	{
		return PlayerPrefs.HasKey (Encrypt (key));
	}

	public static void DeleteKey (string key)
	{
		PlayerPrefs.DeleteKey (Encrypt (key));
	}

	public static void DeleteAll ()
	{
		PlayerPrefs.DeleteAll ();
	}

	public static void Save ()
	{
		PlayerPrefs.Save ();
	}
}
