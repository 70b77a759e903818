using UnityEngine;

/// <summary>
/// Counts the finished runs and, every runsBeforeAsking runs until the player has gone to rate the
/// game, asks for a rating through the "RateItPopup" (its buttons signal this object).
/// </summary>
[AddComponentMenu("TorroVex/Managers/RateItManager")]
public class RateItManager : Manager<RateItManager>
{
	protected const string kRunsKey = "rirk";
	protected const string kRatedKey = "rird";

	public int runsBeforeAsking = 5;
	public string storeUrl;

	public static RateItManager Instance
	{
		get
		{
			return Manager<RateItManager>.Get();
		}
	}

	public void OnRunFinished()
	{
		if (EncryptedPlayerPrefs.GetBool(kRatedKey, false))
		{
			return;
		}

		int runs = EncryptedPlayerPrefs.GetInt(kRunsKey, 0) + 1;
		EncryptedPlayerPrefs.SetInt(kRunsKey, runs);

		if (runs % runsBeforeAsking == 0)
		{
			UIManager.Instance.EnqueuePopup("RateItPopup");
		}
	}

	private void Signal_OnRateRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		EncryptedPlayerPrefs.SetBool(kRatedKey, true);
		UIManager.Instance.PopPopup();
		Application.OpenURL(storeUrl);
	}

	private void Signal_OnLaterRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PopPopup();
	}
}
