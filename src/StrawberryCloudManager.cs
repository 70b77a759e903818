/*
 * Loads the game's cloud save on Android after a Play Services sign-in, through
 * GooglePlayServicesManager, and stores the result in PlayerPrefs under "__sync__". If the saved
 * game comes back empty, it loads the Cloud Save data instead and writes that data into the saved
 * game. The flags report whether loading finished and whether it succeeded. androidCloudReqDone
 * prevents repeat loads until OnPlayServicesLogout clears it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Ionic.Zip;

public class StrawberryCloudManager : Manager<StrawberryCloudManager> {

	public static StrawberryCloudManager Instance {
		get {
			return Get();
		}
	}


	[NonSerialized]
	public string ubiquityIdentityToken;
	/// <summary>
	/// Set to true only when data has loaded. androidCloudDone becomes true on either outcome, so
	/// callers can tell a finished request from one that is still pending.
	/// </summary>
	private bool androidCloudIsEnabled = false;
	private bool androidCloudDone = false;
	/// <summary>
	/// Reports the Android load result; this class has no other state behind it.
	/// </summary>
	public bool iCloudIsEnabled {
		get {return androidCloudIsEnabled;}
	}
	public bool CloudRequestDone {
		get {return androidCloudDone;}
	}
	/// <summary>
	/// Becomes true only after a successful saved-games read, so later sign-ins skip the request
	/// until a logout.
	/// </summary>
	private bool androidCloudReqDone = false;

	private bool cloudDataMigrationInProgress = false;
	public bool CloudDataMigrationInProgress {
		get {return cloudDataMigrationInProgress;}
	}

	private static Action<bool> dm;

	private const bool LOGS_ARE_ENABLED = false;


	private void Awake() {
		base.Awake();
		// Keeps the manager alive across scene loads so the asynchronous callbacks below still
		// reach it.
		DontDestroyOnLoad(gameObject);
		Init();
	}
	
	private void Init() {

	}

	

	void keyValueStoreDidChangeEvent(List<object> keys) {
	}
	
	void ubiquityIdentityDidChangeEvent() {
		Log("UbiquityIdentityDidChangeEvent: "+ubiquityIdentityToken);
	}
	
	void entitlementsMissingEvent() {
		Log("EntitlementsMissingEvent");
	}
	
	public void setCloudString(string key, string value) {

	}



	public void OnPlayServicesLogout()
	{
		androidCloudReqDone = false;
	}

	public void OnPlayServicesLoginSuccess()
	{
		if(!androidCloudReqDone)
		{
			Debug.Log("### Cloud Data Loading - Starting Request");
			GooglePlayServicesManager.Instance.LoadFromSavedGames_UseUnmerged("save", delegate (bool savedGamesSuccess, string savedGamesData) {
				
				Debug.Log("### Cloud Data Loading - Saved Games Loaded - success: " + savedGamesSuccess + " - savedStr: " + savedGamesData);
				
				// A saved game read is not read again until a logout. A failed load changes
				// nothing, neither the saved game nor the request state, and the next sign-in
				// loads again.
				androidCloudReqDone = savedGamesSuccess;

				// A null or empty saved game leads to the migration path.
				if(savedGamesSuccess && savedGamesData != null && savedGamesData.Length > 0)
				{
					OnCloudDataLoaded(savedGamesData);
				}
				else if(savedGamesSuccess)
				{
					LoadCloudSaveDataAndMigrateToSavedGames();
				}
			});
		}
	}

	public void OnPlayServicesLoginFail()
	{
		OnCloudDataFailedToLoad();
	}

	private void LoadCloudSaveDataAndMigrateToSavedGames()
	{
		// Only OnCloudDataLoaded or OnCloudDataFailedToLoad clear this, so it stays true while the
		// Cloud Save load is pending.
		cloudDataMigrationInProgress = true;

		Debug.Log("### Migration - Loading Data From CloudSave");
		GooglePlayServicesManager.Instance.LoadFromCloudSave(delegate(bool loadCloudSaveSuccess, string cloudSaveLoadedString) {
			Debug.Log("### Migration - Load CloudSave Callback - success: " + loadCloudSaveSuccess);

			if(loadCloudSaveSuccess)
			{
				// The data is applied before the write-back, and the write result is only logged.
				// A failed write still leaves the data in PlayerPrefs, and the next sign-in after
				// a logout finds the saved game empty and migrates again.
				OnCloudDataLoaded(cloudSaveLoadedString);

				// Save game data on SavedGames (Migration)
				byte[] bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(cloudSaveLoadedString);
				GooglePlayServicesManager.Instance.SaveOnSavedGames_UseUnmerged("save", bytes, delegate (bool savedGamesSaveSuccess) {
					Debug.Log("### Migration - Save On SavedGames Callback - success: " + savedGamesSaveSuccess);
				});
			}
			else
			{
				// Cloud Save data is invalid
				OnCloudDataFailedToLoad();
			}
		});
	}

	private void OnCloudDataLoaded(byte[] data)
	{
		Debug.Log("### OnCloudDataLoaded - byte[]");
		OnCloudDataLoaded(System.Text.Encoding.Default.GetString(data));	
	}

	private void OnCloudDataLoaded(string data)
	{
		Debug.Log("### OnCloudDataLoaded - string");
		// Overwrites any earlier value for this key with the cloud string as given.
		PlayerPrefs.SetString("__sync__", data);
		
		androidCloudIsEnabled = true;
		androidCloudDone = true;

		cloudDataMigrationInProgress = false;
	}

	private void OnCloudDataFailedToLoad()
	{
		Debug.Log("### OnCloudDataFailedToLoad");
		androidCloudIsEnabled = false;
		androidCloudDone = true;

		cloudDataMigrationInProgress = false;
	}

	void Log(string logStr) {
	}
	
	
	
}
