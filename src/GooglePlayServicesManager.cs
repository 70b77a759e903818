/*
 * Keeps one persistent GooglePlayServicesManager that forwards sign-in, achievement, leaderboard
 * and save calls to an implementation component it adds to its own GameObject in Awake. Instance
 * stays null until the first manager's Awake, and every forwarding member dereferences
 * implementation, so calls made before then fail. Results come back through the callbacks passed
 * in, at a time decided by the implementation. Achievement progress and increment calls also build
 * a log line, which is only written when the logging constant is true.
 */
using UnityEngine;

public class GooglePlayServicesManager : MonoBehaviour {
	/// <summary>
	/// Being a false constant, Log never writes anything.
	/// </summary>
	private const bool LOGS_ARE_ENABLED = false;
	/// <summary>
	/// Set only by the first Awake; nothing here clears it.
	/// </summary>
	protected static GooglePlayServicesManager instance = null;
	public static GooglePlayServicesManager Instance {
		get {
			return instance;
		}
	}

	private GooglePlayServicesImplementation implementation;

	public bool IsLoggedIn {
		get {
			return implementation.IsLoggedIn;
		}
	}

	void Awake() {
		// A second manager (its scene loaded again) logs an error and removes itself; the first
		// one stays the instance, with its implementation and sign-in.
		if (instance != null) {
			Debug.LogError("There can be only one GooglePlayServicesManager");
			// Destroy(this) removes only this component, leaving the duplicate's GameObject in
			// place.
			Destroy(this);
			return;
		}
		instance = this;
		// Keeping the GameObject across scene loads also keeps the implementation component added
		// to it next.
		DontDestroyOnLoad(gameObject);
		SetImplementation();
	}

	private void SetImplementation() {
		// The Java native implementation is the only one chosen, whatever the platform.
		implementation = gameObject.AddComponent<GooglePlayServicesJavaNativeImplementation>();
	}

	public void Init(bool enableDeprecatedCloudSave, bool enableSavedGames) {
		implementation.Init(enableDeprecatedCloudSave, enableSavedGames);
	}

	public void LogIn(System.Action<bool> callback) {
		implementation.LogIn(callback);
	}

	public void LogOut() {
		implementation.LogOut();
	}

	public void GetAccessToken(System.Action<bool, string> callback) {
		implementation.GetAccessToken(callback);
	}

	public Texture2D GetUserPicture() {
		return implementation.GetUserPicture();
	}

	public string GetUserName() {
		return implementation.GetUserName();
	}

	public void ShowAchievementsUI() {
		implementation.ShowAchievementsUI();
	}

	public void RevealAchievement(string achievementId, System.Action<bool> callback) {
		implementation.RevealAchievement(achievementId, callback);
	}

	public void UnlockAchievement(string achievementId, System.Action<bool> callback) {
		implementation.UnlockAchievement(achievementId, callback);
	}

	public void ProgressAchievement(string achievementId, double currentProgress, System.Action<bool> callback) {
		Log("Progress Achievement - id: " + achievementId + " - progress: " + currentProgress);
		implementation.ProgressAchievement(achievementId, currentProgress, callback);
	}

	public void IncrementAchievement(string achievementId, int increment, System.Action<bool> callback) {
		Log("Increment Achievement - id: " + achievementId + " - increment: " + increment);
		implementation.IncrementAchievement(achievementId, increment, callback);
	}

	public int GetAchievemementCurrentSteps(string achievementId) {
		return implementation.GetAchievemementCurrentSteps(achievementId);
	}

	public void ShowLeaderboardsUI() {
		implementation.ShowLeaderboardsUI();
	}

	public void ReportScore(string leaderboardId, long score, System.Action<bool> callback) {
		implementation.ReportScore(leaderboardId, score, callback);
	}

	public void SaveOnSavedGames_UseUnmerged(string filename, byte[] dataToSave, System.Action<bool> callback) {
		implementation.SaveOnSavedGames_UseUnmerged(filename, dataToSave, callback);
	}

	public void LoadFromSavedGames_UseUnmerged(string filename, System.Action<bool, string> callback) {
		implementation.LoadFromSavedGames_UseUnmerged(filename, callback);
	}

	public void LoadFromCloudSave(System.Action<bool, string> callback) {
		implementation.LoadFromCLoudSave(callback);
	}

	public void DeleteCloudSave(System.Action<bool> callback) {
		implementation.DeleteCloudSave(callback);
	}

	private void Log(string logStr) {
		// The message string is still built by the caller even when logging is off.
		if (LOGS_ARE_ENABLED) {
			Debug.Log(logStr);
		}
	}


}
