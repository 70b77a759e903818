/*
 * Adapts the GooglePlayServicesImplementation calls to a PlayGamesPlugin component that Awake adds
 * to the same object. Achievement calls pass through to the plugin, while leaderboards, scores,
 * access tokens and profile data always report failure or return null. Init's two flags gate the
 * saved-game and cloud-save calls, which report false at once when their path is off.
 */
using UnityEngine;
using System;
using System.Text;

/// <summary>
/// The bridge to the Play Games plugin that lives beside it on the manager's object. Saved games and the
/// old Cloud Save answer only for the paths that Init enabled.
/// </summary>
public class GooglePlayServicesJavaNativeImplementation : MonoBehaviour, GooglePlayServicesImplementation
{
	private PlayGamesPlugin plugin;
	private bool cloudSaveEnabled;
	private bool savedGamesEnabled;

	void Awake ()
	{
		// The plugin exists only after Awake, so every other member relies on Awake having run.
		plugin = gameObject.AddComponent<PlayGamesPlugin> ();
	}

	public bool IsLoggedIn
	{
		get { return plugin.IsSignedIn; }
	}

	public void Init (bool enableDeprecatedCloudSave, bool enableSavedGames)
	{
		// Both flags start false, so before Init every saved-game and cloud-save call fails
		// through its callback.
		cloudSaveEnabled = enableDeprecatedCloudSave;
		savedGamesEnabled = enableSavedGames;
	}

	public void LogIn (Action<bool> callback)
	{
		plugin.SignIn (callback);
	}

	public void LogOut ()
	{
		plugin.SignOut ();
	}

	/// <summary>The local sign-in gives no server token.</summary>
	public void GetAccessToken (Action<bool, string> callback)
	{
		callback (false, null);
	}

	/// <summary>The local sign-in has no profile.</summary>
	public Texture2D GetUserPicture ()
	{
		return null;
	}

	public string GetUserName ()
	{
		return null;
	}

	public void ShowAchievementsUI ()
	{
		plugin.ShowAchievements ();
	}

	public void RevealAchievement (string achievementId, Action<bool> callback)
	{
		// Reveal never contacts the plugin; it only reports whether the player is signed in.
		callback (plugin.IsSignedIn);
	}

	public void UnlockAchievement (string achievementId, Action<bool> callback)
	{
		// Unlocking is expressed as setting progress to 100.0.
		plugin.SetAchievementProgress (achievementId, 100.0, callback);
	}

	public void ProgressAchievement (string achievementId, double currentProgress, Action<bool> callback)
	{
		plugin.SetAchievementProgress (achievementId, currentProgress, callback);
	}

	public void IncrementAchievement (string achievementId, int increment, Action<bool> callback)
	{
		plugin.IncrementAchievement (achievementId, increment, callback);
	}

	public int GetAchievemementCurrentSteps (string achievementId)
	{
		return plugin.GetAchievementSteps (achievementId);
	}

	/// <summary>The plugin has no leaderboards.</summary>
	public void ShowLeaderboardsUI ()
	{
		Debug.Log ("Play Games: no leaderboards");
	}

	public void ReportScore (string leaderboardId, long score, Action<bool> callback)
	{
		// Always reports failure without contacting the plugin.
		callback (false);
	}

	public void SaveOnSavedGames_UseUnmerged (string filename, byte[] dataToSave, Action<bool> callback)
	{
		if (!savedGamesEnabled)
		{
			callback (false);
			return;
		}
		plugin.WriteSavedGame (filename, dataToSave, callback);
	}

	public void LoadFromSavedGames_UseUnmerged (string filename, Action<bool, string> callback)
	{
		if (!savedGamesEnabled)
		{
			callback (false, null);
			return;
		}
		// The plugin's bytes reach the caller decoded as UTF-8 text.
		plugin.ReadSavedGame (filename, (success, bytes) => callback (success, Encoding.UTF8.GetString (bytes)));
	}

	public void LoadFromCLoudSave (Action<bool, string> callback)
	{
		if (!cloudSaveEnabled)
		{
			callback (false, null);
			return;
		}
		// On failure the caller gets null and the bytes are not decoded.
		plugin.ReadCloudSave ((success, bytes) => callback (success, success ? Encoding.UTF8.GetString (bytes) : null));
	}

	public void DeleteCloudSave (Action<bool> callback)
	{
		if (!cloudSaveEnabled)
		{
			callback (false);
			return;
		}
		plugin.DeleteCloudSave (callback);
	}
}
