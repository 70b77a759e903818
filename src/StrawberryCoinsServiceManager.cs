using UnityEngine;
using System;

/// <summary>
/// Rewarded videos: free coins from the start page and the shop, at most maxVideosPerDay watched videos a
/// day, and a save-me video for the first maxSaveMeVideosPerRun save-mes of a run.
/// </summary>
[RequireComponent(typeof(AdNetwork))]
public class StrawberryCoinsServiceManager : Manager<StrawberryCoinsServiceManager>
{
	private const string kVideoCounterKey = "coins_service_video_counter";
	private const string kVideoCounterDayKey = "coins_service_video_day";

	public int freeCoinsPerVideo = 50;
	public int maxVideosPerDay = 5;
	public int maxSaveMeVideosPerRun = 1;

	private AdNetwork ads;
	private int saveMeVideoCounter;

	public static StrawberryCoinsServiceManager Instance
	{
		get { return Get (); }
	}

	protected override void Awake ()
	{
		base.Awake ();
		ads = GetComponent<AdNetwork> ();
	}

	/// <summary>Videos watched today (UTC); the count starts again each day.</summary>
	private int VideoCounter
	{
		get
		{
			if (EncryptedPlayerPrefs.GetUtcDate (kVideoCounterDayKey) != DateTime.UtcNow.Date)
			{
				return 0;
			}
			return EncryptedPlayerPrefs.GetInt (kVideoCounterKey, 0);
		}
	}

	public bool AreVideoAdsAvailable ()
	{
		return ads.IsVideoAvailable;
	}

	public bool IsFreeCoinsVideoAvailable ()
	{
		return AreVideoAdsAvailable () && VideoCounter < maxVideosPerDay;
	}

	public bool IsSaveMeFreeCoinsVideoAvailable ()
	{
		return saveMeVideoCounter < maxSaveMeVideosPerRun;
	}

	/// <summary>saveMeCounter is the number of save-mes already used in this run.</summary>
	public void SetSaveMeVideoCounter (int saveMeCounter)
	{
		saveMeVideoCounter = saveMeCounter;
	}

	public void IncreaseVideoCounter ()
	{
		int counter = VideoCounter + 1;
		EncryptedPlayerPrefs.SetUtcDate (kVideoCounterDayKey, DateTime.UtcNow.Date);
		EncryptedPlayerPrefs.SetInt (kVideoCounterKey, counter);
	}

	/// <summary>callback gets true only when a video was watched to the end; false at once when none can play.</summary>
	public void WatchVideoForCallback (Action<bool> callback)
	{
		if (!AreVideoAdsAvailable ())
		{
			callback (false);
			return;
		}
		ads.PlayVideo (callback);
	}

	/// <summary>Plays a video and gives freeCoinsPerVideo coins if it is watched to the end.</summary>
	public void OnFreeCoinsSelected ()
	{
		if (!IsFreeCoinsVideoAvailable ())
		{
			return;
		}
		WatchVideoForCallback (OnFreeCoinsVideoClosed);
	}

	private void OnFreeCoinsVideoClosed (bool watched)
	{
		int coins = 0;
		if (watched)
		{
			IncreaseVideoCounter ();
			coins = freeCoinsPerVideo;
			StrawberryPersistentData.Instance.SetTotalCoins (StrawberryPersistentData.Instance.GetTotalCoins () + coins);
			StrawberryDataLoader.Instance.SaveData ();
		}

		StrawberryOmniataManager.Instance.TrackVideoAds (watched, coins);

		// The page on show refreshes its coin counter and its video button.
		UIPage page = UIManager.Instance.ActivePage;
		page.SendMessage ("UpdateCoins", SendMessageOptions.DontRequireReceiver);
		page.SendMessage ("RefreshAdsVideoButton", SendMessageOptions.DontRequireReceiver);
	}
}
