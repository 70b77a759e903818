/*
 * Implements IPersistentData by forwarding each call unchanged to the static EncryptedPlayerPrefs
 * and keeps no state of its own. Code written against the interface therefore stores and reads
 * values through that class, which decides defaults, formats and when data is written. Missing
 * keys yield the given default value.
 */
using System;
using DALTETEC.Core;

namespace TorroVex
{
public class EncryptedPersistentData : IPersistentData
{
  public float GetFloat (string key, float defaultValue)
  {
    return EncryptedPlayerPrefs.GetFloat(key, defaultValue);
  }
  
  public void SetFloat (string key, float value)
  {
    EncryptedPlayerPrefs.SetFloat(key, value);
  }
  
  public int GetInt (string key, int defaultValue)
  {
    return EncryptedPlayerPrefs.GetInt(key, defaultValue);
  }
  
  public void SetInt (string key, int value)
  {
    EncryptedPlayerPrefs.SetInt(key, value);
  }
  
  public long GetLong (string key, long defaultValue)
  {
    return EncryptedPlayerPrefs.GetLong(key, defaultValue);
  }
  
  public void SetLong (string key, long value)
  {
    EncryptedPlayerPrefs.SetLong(key, value);
  }
  
  public string GetString (string key, string defaultValue)
  {
    return EncryptedPlayerPrefs.GetString(key, defaultValue);
  }
  
  public void SetString (string key, string value)
  {
    EncryptedPlayerPrefs.SetString(key, value);
  }

  /// <summary>
  /// Unlike the other getters, this takes no default; what comes back for a missing key is left to
  /// EncryptedPlayerPrefs.
  /// </summary>
  public DateTime GetUtcDate (string key)
  {
    return EncryptedPlayerPrefs.GetUtcDate(key);
  }
  
  public void SetUtcDate (string key, DateTime dateTime)
  {
    EncryptedPlayerPrefs.SetUtcDate(key, dateTime);
  }
  
  public bool GetBool (string key, bool defaultValue)
  {
    return EncryptedPlayerPrefs.GetBool(key, defaultValue);
  }
  
  public void SetBool (string key, bool value)
  {
    EncryptedPlayerPrefs.SetBool(key, value);
  }
  
  public bool HasKey (string key)
  {
    return EncryptedPlayerPrefs.HasKey(key);
  }

  public void DeleteAll ()
  {
    EncryptedPlayerPrefs.DeleteAll();
  }
  
  public void DeleteKey (string key)
  {
    EncryptedPlayerPrefs.DeleteKey(key);
  }
  
  /// <summary>
  /// Forwards the commit request; when writes reach storage is up to EncryptedPlayerPrefs.
  /// </summary>
  public void Save ()
  {
    EncryptedPlayerPrefs.Save();
  }
}
}
