using UnityEngine;

/// <summary>
/// Interstitials at the screen changes of TriggerPoint. None during a run, none to purchasers, and none
/// until lockwallSeconds have passed since the last one or since the run ended.
/// </summary>
[RequireComponent(typeof(AdNetwork))]
public class StrawberryChartboostManager : Manager<StrawberryChartboostManager>
{
	public enum TriggerPoint
	{
		StickerCharTransition,
		StickerbookToStartPage,
		OptionsToStartPage,
		RewardToStartPage
	}

	/// <summary>Set once a real-money purchase is validated.</summary>
	public const string kPurchaserKey = "user_is_purchaser";

	public float lockwallSeconds = 60.0f;

	private AdNetwork ads;
	private bool locked;
	private float lockwallStart;

	public static StrawberryChartboostManager Instance
	{
		get { return Get (); }
	}

	public bool IsPurchaser
	{
		get { return EncryptedPlayerPrefs.GetBool (kPurchaserKey, false); }
	}

	protected override void Awake ()
	{
		base.Awake ();
		ads = GetComponent<AdNetwork> ();
		lockwallStart = Time.realtimeSinceStartup;
	}

	public void ShowInterstitial (TriggerPoint triggerPoint)
	{
		if (locked || IsPurchaser || Time.realtimeSinceStartup - lockwallStart < lockwallSeconds)
		{
			return;
		}
		lockwallStart = Time.realtimeSinceStartup;
		ads.ShowInterstitial (triggerPoint.ToString ());
	}

	public void LockInterstitials ()
	{
		locked = true;
	}

	public void UnlockInterstitials ()
	{
		locked = false;
		lockwallStart = Time.realtimeSinceStartup;
	}
}
