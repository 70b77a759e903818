/*
 * Declares typed get and set calls over string keys, plus key checks, deletion and an explicit
 * Save; each getter takes the value to return when the key is missing.
 */
using System;

namespace DALTETEC.Core
{
	/// <summary>
	/// A key/value store of the player's data.
	/// </summary>
	public interface IPersistentData
	{
		float GetFloat (string key, float defaultValue);
		void SetFloat (string key, float value);
		int GetInt (string key, int defaultValue);
		void SetInt (string key, int value);
		long GetLong (string key, long defaultValue);
		void SetLong (string key, long value);
		string GetString (string key, string defaultValue);
		void SetString (string key, string value);
		/// <summary>
		/// Unlike the other getters, this one takes no default value.
		/// </summary>
		DateTime GetUtcDate (string key);
		void SetUtcDate (string key, DateTime dateTime);
		bool GetBool (string key, bool defaultValue);
		void SetBool (string key, bool value);
		bool HasKey (string key);
		void DeleteAll ();
		void DeleteKey (string key);
		void Save ();
	}
}
