/*
 * Contract for a Google Play Games backend covering sign-in, profile, achievements, leaderboards,
 * saved-game files and cloud save. Most methods report their outcome through an Action callback
 * whose bool is the success flag, and the load calls also pass back a string. The profile queries,
 * the step count and the two UI calls return directly or return nothing. Init takes two flags
 * named for the cloud-save and saved-games features.
 */
using UnityEngine;
using System;

public interface GooglePlayServicesImplementation
{
	// Platform
	bool IsLoggedIn{ get; }
	void Init(bool enableDeprecatedCloudSave, bool enableSavedGames);
	void LogIn(Action<bool> callback);
	void LogOut();
	void GetAccessToken(Action<bool, string> callback);
	
	// Profile
	Texture2D GetUserPicture();
	string GetUserName();
	
	// Achievements
	void ShowAchievementsUI();
	void RevealAchievement(string achievementId, Action<bool> callback);
	void UnlockAchievement(string achievementId, Action<bool> callback);
	void ProgressAchievement(string achievementId, double currentProgress, Action<bool> callback);
	void IncrementAchievement(string achievementId, int increment, Action<bool> callback);
	int GetAchievemementCurrentSteps(string achievementId);

	// Leaderboards
	void ShowLeaderboardsUI();
	void ReportScore(string leaderboardId, long score, Action<bool> callback);
	
	// Save Games
	void SaveOnSavedGames_UseUnmerged(string filename, byte[] dataToSave, Action<bool> callback);
	void LoadFromSavedGames_UseUnmerged(string filename, Action<bool, string> callback);
	
	// Cloud Save
	void LoadFromCLoudSave( Action<bool,string> callback );
	void DeleteCloudSave( Action<bool> callback );
}
