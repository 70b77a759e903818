// Stands in for Google Play Games services and the game's Java plugin over them: sign-in is local and always
// succeeds; achievement progress, saved games and the old Cloud Save are kept in a file under
// Application.persistentDataPath instead of the player's account. Callbacks are answered at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using UnityEngine;

public class PlayGamesPlugin : MonoBehaviour
{
	private const string kAchievement = "achievement/";
	private const string kSteps = "steps/";
	private const string kSavedGame = "savedgame/";
	private const string kCloudSave = "cloudsave";

	private readonly Dictionary<string, string> data = new Dictionary<string, string> ();

	public bool IsSignedIn { get; private set; }

	/// <summary>The file of the player's data: one "key TAB value" line each.</summary>
	public static string FilePath
	{
		get { return Path.Combine (Application.persistentDataPath, "playgames.txt"); }
	}

	private void Awake ()
	{
		if (File.Exists (FilePath))
		{
			foreach (string line in File.ReadAllLines (FilePath))
			{
				int tab = line.IndexOf ('\t');
				if (tab > 0)
				{
					data[line.Substring (0, tab)] = line.Substring (tab + 1);
				}
			}
		}
	}

	private void Write (string key, string value)
	{
		if (value == null)
		{
			data.Remove (key);
		}
		else
		{
			data[key] = value;
		}
		List<string> lines = new List<string> ();
		foreach (KeyValuePair<string, string> entry in data)
		{
			lines.Add (entry.Key + "\t" + entry.Value);
		}
		Directory.CreateDirectory (Path.GetDirectoryName (FilePath));
		File.WriteAllLines (FilePath, lines);
	}

	private string Read (string key)
	{
		string value;
		return data.TryGetValue (key, out value) ? value : null;
	}

	public void SignIn (Action<bool> callback)
	{
		IsSignedIn = true;
		callback (true);
	}

	public void SignOut ()
	{
		IsSignedIn = false;
	}

	/// <summary>Percent from 0 to 100; the stored progress never goes down.</summary>
	public void SetAchievementProgress (string achievementId, double percent, Action<bool> callback)
	{
		if (IsSignedIn)
		{
			percent = Math.Min (100.0, percent);
			if (percent > GetAchievementProgress (achievementId))
			{
				Write (kAchievement + achievementId, percent.ToString ("R", CultureInfo.InvariantCulture));
			}
		}
		callback (IsSignedIn);
	}

	/// <summary>Percent from 0 to 100 (0 for an achievement never reported).</summary>
	public double GetAchievementProgress (string achievementId)
	{
		string value = Read (kAchievement + achievementId);
		return value == null ? 0.0 : double.Parse (value, CultureInfo.InvariantCulture);
	}

	public void IncrementAchievement (string achievementId, int steps, Action<bool> callback)
	{
		if (IsSignedIn)
		{
			Write (kSteps + achievementId, (GetAchievementSteps (achievementId) + steps).ToString (CultureInfo.InvariantCulture));
		}
		callback (IsSignedIn);
	}

	public int GetAchievementSteps (string achievementId)
	{
		string value = Read (kSteps + achievementId);
		return value == null ? 0 : int.Parse (value, CultureInfo.InvariantCulture);
	}

	/// <summary>No achievements screen here: the progress is logged.</summary>
	public void ShowAchievements ()
	{
		foreach (KeyValuePair<string, string> entry in data)
		{
			if (entry.Key.StartsWith (kAchievement))
			{
				Debug.Log ("PlayGames achievement " + entry.Key.Substring (kAchievement.Length) + ": " + entry.Value + "%");
			}
		}
	}

	public void WriteSavedGame (string name, byte[] bytes, Action<bool> callback)
	{
		if (IsSignedIn)
		{
			Write (kSavedGame + name, Convert.ToBase64String (bytes));
		}
		callback (IsSignedIn);
	}

	/// <summary>A saved game never written opens empty.</summary>
	public void ReadSavedGame (string name, Action<bool, byte[]> callback)
	{
		string value = Read (kSavedGame + name);
		callback (IsSignedIn, IsSignedIn && value != null ? Convert.FromBase64String (value) : new byte[0]);
	}

	/// <summary>The old Cloud Save fails when nothing was stored in it.</summary>
	public void ReadCloudSave (Action<bool, byte[]> callback)
	{
		string value = IsSignedIn ? Read (kCloudSave) : null;
		callback (value != null, value != null ? Convert.FromBase64String (value) : null);
	}

	public void DeleteCloudSave (Action<bool> callback)
	{
		if (IsSignedIn)
		{
			Write (kCloudSave, null);
		}
		callback (IsSignedIn);
	}

	/// <summary>Stand-in only: fills the old Cloud Save, as an earlier version of the game did.</summary>
	public void WriteCloudSave (byte[] bytes)
	{
		Write (kCloudSave, Convert.ToBase64String (bytes));
	}
}
