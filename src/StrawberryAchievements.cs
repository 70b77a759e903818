/*
 * Defines the game's achievements with the StrawberryFeats tracker and mirrors their progress to
 * the play services achievement system through GooglePlayServicesManager, keeping a local record
 * of what the service has acknowledged. Start registers each achievement and then loads the saved
 * progress array. OnAchievementUpdate turns a feat's count and total into a fraction, and
 * UpdateProgress stores that fraction and sends it as a percentage. A success callback marks the
 * entry sent, and any entry still unsent is sent again when progress loads with a signed-in player
 * or when a later sign-in succeeds. SaveProgress writes the array to encrypted prefs, one indexed
 * set of keys per entry.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class StrawberryAchievements : Manager<StrawberryAchievements>
{
	/// <summary>
	/// Key prefixes: the count is stored once, and each entry's fields are stored under a prefix
	/// followed by its array index, so entry 2's id lives under "apid2".
	/// </summary>
	private const string kProgressCount				= "apc";
	private const string kProgressAchievementId		= "apid";
	private const string kProgressAchievementValue	= "apv";
	private const string kProgressAchievementSent	= "aps";
	private const string kProgressAchievementValueSent = "apvs";

    private List<string> androidAchievementsList = new List<string>();

    /// <summary>
    /// One achievement's local state: progress is the fraction passed to UpdateProgress (1.0 when
    /// count equals total), sent says whether the service confirmed the latest value, and
    /// progressSent is that confirmed value as a whole percent.
    /// </summary>
    private struct AchievementProgress
	{
		public string	id;
		public float	progress;
		public bool		sent;
		public int		progressSent;
	};

	/// <summary>
	/// Null until LoadProgress runs at the end of Start; UpdateProgress and the resend path
	/// dereference it, so progress updates must not arrive before then.
	/// </summary>
	private AchievementProgress[] progress;
    public static StrawberryAchievements Instance { get { return Manager<StrawberryAchievements>.Get(); } }

    /// <summary>
    /// Whether the last sign-in attempt succeeded; it is compared on resume to detect a sign-out
    /// that happened while the app was paused.
    /// </summary>
    private bool loggedOnPlayServices;

    private void LoadProgress()
	{
        Debug.Log("###-### LOAD PROGRESS");

		// Only indices below the stored count are read, so any keys at higher indices are ignored.
		int progressCount = EncryptedPlayerPrefs.GetInt(kProgressCount, 0);
		progress = new AchievementProgress[progressCount];

		for (int i = 0; i < progressCount; ++i)
		{
			progress[i].id 			= EncryptedPlayerPrefs.GetString(kProgressAchievementId    + i, string.Empty);
			progress[i].progress 	= EncryptedPlayerPrefs.GetFloat(kProgressAchievementValue   + i, 0.0f);
			progress[i].sent 		= EncryptedPlayerPrefs.GetBool(kProgressAchievementSent     + i, false);
            progress[i].progressSent = EncryptedPlayerPrefs.GetInt(kProgressAchievementValueSent + i, 0);
		}
		// Entries saved as unsent are retried right away when a session already exists; otherwise
		// the retry waits for OnPlayServicesLoginCompleted.
		if(GooglePlayServicesManager.Instance.IsLoggedIn)
		{
			ResendProgressNotAcknowledged();
		}
	}

	public void SaveProgress()
	{
		// If LoadProgress has not run yet there is nothing to write, and returning here leaves the
		// stored data untouched.
		if(progress == null)
		{
			return;
		}
		int progressCount = progress.Length;
		EncryptedPlayerPrefs.SetInt(kProgressCount, progressCount);

		for (int i = 0; i < progressCount; ++i)
		{
			EncryptedPlayerPrefs.SetString(kProgressAchievementId    	+ i, progress[i].id);
			EncryptedPlayerPrefs.SetFloat(kProgressAchievementValue   + i, progress[i].progress);
			EncryptedPlayerPrefs.SetBool(kProgressAchievementSent     + i, progress[i].sent);
            EncryptedPlayerPrefs.SetInt(kProgressAchievementValueSent + i, progress[i].progressSent);
		}
	}

	/// <summary>
	/// Marks an entry acknowledged only if the confirmed value is at least the stored one. If
	/// UpdateProgress raised the value while the request was in flight, the entry stays unsent and
	/// will be sent again. progressSent is the floor of the percent, so 0.456 becomes 45.
	/// </summary>
	private void OnProgressSent(string id, float value)
	{
		int index = Array.FindIndex(progress, (AchievementProgress p) => p.id == id);
		if(index > -1)
		{
			if(progress[index].progress <= value)
			{
				progress[index].sent = true;
                progress[index].progressSent = Mathf.FloorToInt(value* 100.0f);
			}
		}
	}

	private void SendProgress(string id, float value)
	{
		// The service takes a percentage, so a fraction of 0.25 goes out as 25.0; the callback
		// runs OnProgressSent only when the call reports success.
		GooglePlayServicesManager.Instance.ProgressAchievement(id, value * 100.0, result => {if (result) OnProgressSent(id, value); });
	}

	/// <summary>
	/// Sends a step increment instead of a percentage, and drops zero or negative increments. On
	/// success it passes the entry's current stored progress to OnProgressSent, which therefore
	/// always marks that entry sent.
	/// </summary>
	private void SendProgressAndroid(string id, int increment)
	{
		if(increment <= 0)
			return;

		GooglePlayServicesManager.Instance.IncrementAchievement(id, increment, success => {
			if(success)
			{
				foreach (AchievementProgress achievementProgress in progress)
				{
					if(achievementProgress.id.Equals(id))
					{
						OnProgressSent(id, achievementProgress.progress);
						break;
					}
				}
			}
		});
	}

	/// <summary>
	/// Sends every entry whose sent flag is false, each with its current stored progress; an entry
	/// changes only when its callback succeeds.
	/// </summary>
	private void ResendProgressNotAcknowledged()
	{
		for(int i=0, l= progress.Length; i < l; i++)
		{
			if(progress[i].sent)
				continue;

			SendProgress(progress[i].id, progress[i].progress);
		}
	}

	private void UpdateProgress(string id, float value)
	{
		int index = Array.FindIndex(progress, (AchievementProgress p) => p.id == id);
		if(index > -1)
		{
			float currentProgress = progress[index].progress;
			// Lower values are ignored so progress never goes backwards; an equal value is sent
			// again only while it is still unacknowledged, which avoids repeat requests.
			if(value > currentProgress || (value == currentProgress && !progress[index].sent))
			{
				progress[index].progress	= value;
				progress[index].sent 		= false;

				SendProgress(id, value);
			}
		}
		else
		{
			// An unknown id is appended by growing the array by one, and its progressSent starts
			// at the default 0.
			index = progress.Length;
			Array.Resize(ref progress, index+1);

			progress[index].id			= id;
			progress[index].progress	= value;
			progress[index].sent 		= false;

			SendProgress(id, value);
		}
	}

	private int Android_GetPlayServicesAchievementCompletedSteps(string achievementId)
	{
		return GooglePlayServicesManager.Instance.GetAchievemementCurrentSteps(achievementId);
	}


	public void ShowAchievements() 
	{
		if (!GooglePlayServicesManager.Instance.IsLoggedIn)
		{
			// With no session, the UI is opened only from the sign-in callback and only on
			// success; the shared login handler runs first, so unsent progress is retried as well.
			GooglePlayServicesManager.Instance.LogIn(loginSuccess =>
				{
					OnPlayServicesLoginCompleted(loginSuccess);

					if(loginSuccess)
					{
						GooglePlayServicesManager.Instance.ShowAchievementsUI();
					}
				});

			return;
		}

		GooglePlayServicesManager.Instance.ShowAchievementsUI();
	}

	void OnAchievementUpdate(StrawberryFeats.FeatData featData)
	{
		// The cast makes this a float division, so a count of 3 with a total of 5 gives 0.6 rather
		// than 0; a total of 0 yields infinity or NaN instead of throwing.
		UpdateProgress(featData.id, (float)featData.count / featData.total);
	}

	private void Awake()
	{
		base.Awake();

		StartCoroutine(InitGooglePlayServicesManager());
	}

	/// <summary>
	/// Waits, checking at the end of each frame, until GooglePlayServicesManager.Instance is
	/// non-null, and only then calls Init on it.
	/// </summary>
	IEnumerator InitGooglePlayServicesManager()
	{
		while (GooglePlayServicesManager.Instance == null)
		{
			yield return new WaitForEndOfFrame();
		}

		GooglePlayServicesManager.Instance.Init(true, true);
	}

	/// <summary>
	/// Tells the cloud manager the outcome, retries unacknowledged progress on success, and records
	/// the outcome for the resume check in OnApplicationPause.
	/// </summary>
	private void OnPlayServicesLoginCompleted(bool loginSuccess)
	{
		if (loginSuccess)
		{
			StrawberryCloudManager.Instance.OnPlayServicesLoginSuccess();

			Debug.Log("###-### PLAY SERVICES LOGIN - SUCCESS");
			ResendProgressNotAcknowledged();
           
		}
		else
		{
			StrawberryCloudManager.Instance.OnPlayServicesLoginFail();
		}

        loggedOnPlayServices = loginSuccess;
	}

    public void AuthenticatePlayServices()
    {
        Debug.Log("### ### ### AUTHENTICATE PLAY SERVICES");
        GooglePlayServicesManager.Instance.LogIn(OnPlayServicesLoginCompleted);
    }



    private void Start()
    {
        // Each achievement is declared in this order: BeginAchievement, a condition group with its
        // conditions, EndConditionGroup, then EndAchievement, and its id is also added to
        // androidAchievementsList.
        StrawberryFeats f = StrawberryFeats.Instance;


		f.BeginAchievement("CggI54XC8C0QAhAA");
		androidAchievementsList.Add("CggI54XC8C0QAhAA");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum);
        f.AddCondition(StrawberryFeats.Event.Bake, 0, 1);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAB");
		androidAchievementsList.Add("CggI54XC8C0QAhAB");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum);
        f.AddCondition(StrawberryFeats.Event.GatherCurrency, 0, 500);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAC");
		androidAchievementsList.Add("CggI54XC8C0QAhAC");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum, 5);
        f.AddCondition(StrawberryFeats.Event.TakePhoto, 0);
        f.AddCondition(StrawberryFeats.Event.TakePhoto, 1);
        f.AddCondition(StrawberryFeats.Event.TakePhoto, 2);
        f.AddCondition(StrawberryFeats.Event.TakePhoto, 3);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAD");
		androidAchievementsList.Add("CggI54XC8C0QAhAD");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum);
        f.AddCondition(StrawberryFeats.Event.TakeBoost, 2, 5);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAE");
		androidAchievementsList.Add("CggI54XC8C0QAhAE");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum);
        f.AddCondition(StrawberryFeats.Event.TakeBoost, 4, 10);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAF");
		androidAchievementsList.Add("CggI54XC8C0QAhAF");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.OrOrMax, 2);
		// Adds one condition per FruitType value, so adding a value to that enum changes this
		// achievement's set of conditions.
		foreach (var fruit in System.Enum.GetValues(typeof(TorroVex.Shop.FruitType)))
            f.AddCondition(StrawberryFeats.Event.BuyOutfit, (int)fruit);
       
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAG");
		androidAchievementsList.Add("CggI54XC8C0QAhAG");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum, 20);
        f.AddCondition(StrawberryFeats.Event.JumpOnObstacle, 1);
        f.AddCondition(StrawberryFeats.Event.JumpOnObstacle, 3);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAH");
		androidAchievementsList.Add("CggI54XC8C0QAhAH");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.OrOrMax, 1);
        f.AddCondition(StrawberryFeats.Event.MaxOutBoost, 2);
        f.AddCondition(StrawberryFeats.Event.MaxOutBoost, 4);
        f.AddCondition(StrawberryFeats.Event.MaxOutBoost, 1);
        f.AddCondition(StrawberryFeats.Event.MaxOutBoost, 5);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAI");
		androidAchievementsList.Add("CggI54XC8C0QAhAI");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.OrOrMax, 1);
        foreach (var fruit in System.Enum.GetValues(typeof(TorroVex.Shop.FruitType)))
            f.AddCondition(StrawberryFeats.Event.BuyPuppy, (int)fruit);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAJ");
		androidAchievementsList.Add("CggI54XC8C0QAhAJ");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum);
        f.AddCondition(StrawberryFeats.Event.Bake, 1, 1);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAK");
		androidAchievementsList.Add("CggI54XC8C0QAhAK");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.OrOrMax);
        foreach (var fruit in System.Enum.GetValues(typeof(TorroVex.Shop.FruitType)))
            f.AddCondition(StrawberryFeats.Event.BuyOutfit, (int)fruit, 10);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAL");
		androidAchievementsList.Add("CggI54XC8C0QAhAL");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum);
        f.AddCondition(StrawberryFeats.Event.Bake, 2, 1);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAM");
		androidAchievementsList.Add("CggI54XC8C0QAhAM");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum);
        f.AddCondition(StrawberryFeats.Event.Bake, 3, 1);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAN");
		androidAchievementsList.Add("CggI54XC8C0QAhAN");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum);
        f.AddCondition(StrawberryFeats.Event.MaxOutBoost, 2, 1);
        f.AddCondition(StrawberryFeats.Event.MaxOutBoost, 4, 1);
        f.AddCondition(StrawberryFeats.Event.MaxOutBoost, 1, 1);
        f.AddCondition(StrawberryFeats.Event.MaxOutBoost, 5, 1);
        f.EndConditionGroup();
        f.EndAchievement();

        f.BeginAchievement("CggI54XC8C0QAhAO");
		androidAchievementsList.Add("CggI54XC8C0QAhAO");
        f.BeginConditionGroup(StrawberryFeats.ConditionGroupType.AndOrSum, 4);
        foreach (var fruit in System.Enum.GetValues(typeof(TorroVex.Shop.FruitType)))
            f.AddCondition(StrawberryFeats.Event.BuyPuppy, (int)fruit);
        f.EndConditionGroup();
        f.EndAchievement();


        // Loading runs after every achievement is registered, and it creates the progress array
        // that UpdateProgress needs.
        LoadProgress();
    }

    void OnApplicationPause(bool paused)
    {
        // On resume, a session that was signed in but no longer is reports a logout once; clearing
        // the flag keeps later resumes from reporting it again.
        if (!paused && loggedOnPlayServices && !GooglePlayServicesManager.Instance.IsLoggedIn)
        {
            loggedOnPlayServices = false;
            StrawberryCloudManager.Instance.OnPlayServicesLogout();
        }
    }
}
