/*
 * Sends the game's analytics events through an implementation component added on wake, which is
 * initialised with a player id kept in PlayerPrefs. Each public Track method packs its arguments
 * into string key/value pairs and passes them, via the private Track, to that implementation;
 * numbers and bools go through the invariant-culture Str helpers. Session begin and end track
 * their own events, and the open-session flag keeps pause and quit from ending one session twice.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using TorroVex.Shop;

/// <summary>
/// Turns the game's Track calls into the analytics events and parameters named in OmniataIds. A session
/// begins on wake and on resume and finishes on pause or quit; events are held back during a run.
/// </summary>
public class StrawberryOmniataManager : Manager<StrawberryOmniataManager>
{
	/// <summary>
	/// PlayerPrefs key of the player id that GetUserId generates once and reuses on later launches.
	/// </summary>
	private const string kUserIdKey = "omniata_user_id";

	public string apiKey;

	private OmniataImplementation implementation;
	private bool sessionOpen;
	private float sessionBeginTime;
	/// <summary>
	/// Runs started since the current session began; reset in BeginSession and reported at session
	/// end.
	/// </summary>
	private int numRuns;

	public static StrawberryOmniataManager Instance
	{
		get { return Get (); }
	}

	protected override void Awake ()
	{
		base.Awake ();
		// Surviving scene loads keeps one session and run count across the whole game.
		DontDestroyOnLoad (gameObject);

		// The implementation must be created and initialised before BeginSession, which already
		// tracks events through it.
		implementation = gameObject.AddComponent<UnitySdkOmniataImplementation> ();
		implementation.Initialize (apiKey, GetUserId ());
		BeginSession ();
	}

	private string GetUserId ()
	{
		if (!PlayerPrefs.HasKey (kUserIdKey))
		{
			// Format "N" gives 32 hex digits without hyphens.
			PlayerPrefs.SetString (kUserIdKey, System.Guid.NewGuid ().ToString ("N"));
		}
		return PlayerPrefs.GetString (kUserIdKey);
	}

	private void BeginSession ()
	{
		sessionOpen = true;
		// realtimeSinceStartup measures the session length; a session begun at 12.5 s and ended at
		// 312.5 s reports "300".
		sessionBeginTime = Time.realtimeSinceStartup;
		numRuns = 0;
		implementation.TrackSessionBegin ();

		// Reads StrawberryCloudManager.Instance on every session begin; the hacked flag is "1"
		// only when the stored int equals 1, and "0" when the key is missing.
		Track (OmniataIds.Evt_User,
			OmniataIds.Param_GameVersion, AndroidUtils.GetVersionName (),
			OmniataIds.Param_UserIsHacker, Str (EncryptedPlayerPrefs.GetInt ("user_hacked_purchases", 0) == 1),
			OmniataIds.Param_iCloudIsEnabled, Str (StrawberryCloudManager.Instance.iCloudIsEnabled));
	}

	private void EndSession ()
	{
		if (!sessionOpen)
		{
			return;
		}
		sessionOpen = false;
		Track (OmniataIds.Evt_SessionEnd,
			OmniataIds.Param_SessionTime, Str (Time.realtimeSinceStartup - sessionBeginTime),
			OmniataIds.Param_NumRuns, Str (numRuns));
	}

	void OnApplicationPause (bool paused)
	{
		if (paused)
		{
			EndSession ();
		}
		else if (!sessionOpen)
		{
			BeginSession ();
		}
	}

	void OnApplicationQuit ()
	{
		EndSession ();
	}

	/// <summary>Sending waits until the run is over.</summary>
	public void OnStartGame ()
	{
		++numRuns;
		// ProcessEvents stays false until OnQuitGame runs, so a run that never reaches OnQuitGame
		// keeps events held back.
		implementation.ProcessEvents = false;
	}

	public void OnQuitGame ()
	{
		implementation.ProcessEvents = true;
	}

	public void TrackUiMenu (string menu)
	{
		Track (OmniataIds.Evt_UiMenu, OmniataIds.Param_Menu, menu);
	}

	public void TrackUiPopup (string popup)
	{
		Track (OmniataIds.Evt_UiPopup, OmniataIds.Param_Popup, popup);
	}

	public void TrackTutorial (string step)
	{
		Track (OmniataIds.Evt_TutorialStep, OmniataIds.Param_TutorialStep, step);
	}

	public void TrackRun (string dressId, int coins, int coinsSpawned, int meters, int fruits, int fruitsSpawned,
	                      string killingObstacle, string puppySkinId, int runTime, bool stickerTaken)
	{
		Track (OmniataIds.Evt_Run,
			OmniataIds.Param_Character, dressId,
			OmniataIds.Param_CoinsCollected, Str (coins),
			OmniataIds.Param_CoinsSpawned, Str (coinsSpawned),
			OmniataIds.Param_DistanceCovered, Str (meters),
			OmniataIds.Param_FruitCollected, Str (fruits),
			OmniataIds.Param_FruitSpawned, Str (fruitsSpawned),
			OmniataIds.Param_KillingObstacle, killingObstacle,
			OmniataIds.Param_PuppyUsed, puppySkinId,
			OmniataIds.Param_RunTime, Str (runTime),
			OmniataIds.Param_BlueStickerTaken, Str (stickerTaken));
	}

	public void TrackRecipe (RecipeTracking recipe)
	{
		// Cupcakes is the fallback: any cookbook type not matched below is reported as a cupcake.
		string type = OmniataIds.Recipe_Type_Cupcake;
		switch (recipe.RecipeType)
		{
		case StrawberryRecipesManager.CookbookTypes.Cakes:		type = OmniataIds.Recipe_Type_Cake; break;
		case StrawberryRecipesManager.CookbookTypes.IceCreams:	type = OmniataIds.Recipe_Type_IceCream; break;
		case StrawberryRecipesManager.CookbookTypes.SuperCakes:	type = OmniataIds.Recipe_Type_SpecialCake; break;
		}
		Track (OmniataIds.Evt_Recipe,
			OmniataIds.Param_RecipeType, type,
			OmniataIds.Param_NumColorChanges, Str (recipe.NumColorChanges),
			OmniataIds.Param_NumUndo, Str (recipe.NumUndos),
			OmniataIds.Param_NumClearAll, Str (recipe.NumClearAll),
			OmniataIds.Param_PhotoTaken, Str (recipe.PhotoTaken));
	}

	/// <summary>Coins or fruits won in the sticker book; source is "taptap", "card" or "page_completed".</summary>
	public void TrackStickerEconomy (int amount, StrawberryBonus.Type type, string source)
	{
		Track (OmniataIds.Evt_Economy,
			OmniataIds.Param_EconomyEventType, source,
			OmniataIds.Param_SoftCurrency, type == StrawberryBonus.Type.Coin ? "coins" : "fruits",
			OmniataIds.Param_Total, Str (amount));
	}

	public void TrackSticker (bool pageCompleted, string stickerId, string stickerType)
	{
		Track (OmniataIds.Evt_StikerSticked,
			OmniataIds.Param_StickerPageCompleted, Str (pageCompleted),
			OmniataIds.Param_StickerId, stickerId,
			OmniataIds.Param_StickerType, stickerType);
	}

	public void TrackSaveMe (int count, bool clicked, bool inAppPurchase, bool withVideo, float remainingTime, float spentTime)
	{
		Track (OmniataIds.Evt_SaveMe,
			OmniataIds.Param_SaveMeCount, Str (count),
			OmniataIds.Param_SaveMeClicked, Str (clicked),
			OmniataIds.Param_SaveMeInAppPurch, Str (inAppPurchase),
			OmniataIds.Param_SaveMeType, withVideo ? "video" : "coins",
			OmniataIds.Param_SaveMeTimeRemaining, Str (remainingTime),
			OmniataIds.Param_SaveMeTimePassed, Str (spentTime));
	}

	public void TrackVirtualPurchase (string productId, CurrencyType currency, int price, string promotionId)
	{
		Track (OmniataIds.Evt_VirtualPurchase,
			OmniataIds.Param_ProductId, productId,
			OmniataIds.Param_SoftCurrency, currency == CurrencyType.Coins ? "coins" : "fruits",
			OmniataIds.Param_Total, Str (price),
			OmniataIds.Param_PromotionId, promotionId);
	}

	/// <summary>coins is the reward the video gave (0 when it gave none).</summary>
	public void TrackVideoAds (bool completed, int coins)
	{
		Track (OmniataIds.Evt_VideoAds,
			OmniataIds.Param_VideoAdsCompleted, Str (completed),
			OmniataIds.Param_Coins, Str (coins));
	}

	public void TrackDailyMission (string missionType, int completedMissions)
	{
		Track (OmniataIds.Evt_DailyMission,
			OmniataIds.Param_DailyMissionType, missionType,
			OmniataIds.Param_DailyCompleted, Str (completedMissions));
	}

	public void TrackStateChange (string previousState, float stateTime)
	{
		Track (OmniataIds.Evt_StateChange,
			OmniataIds.Param_PreviousState, previousState,
			OmniataIds.Param_StateTime, Str (stateTime));
	}

	/// <summary>A real-money purchase; a validated one also marks the player as a purchaser (no interstitials).</summary>
	public void TrackPurchase (string productId, string currencyCode, string price, bool hackedPurchase)
	{
		// Only a purchase not flagged as hacked sets the purchaser flag; both kinds are still
		// tracked, under different event names.
		if (!hackedPurchase)
		{
			EncryptedPlayerPrefs.SetBool (StrawberryChartboostManager.kPurchaserKey, true);
		}
		Track (hackedPurchase ? OmniataIds.Evt_Hacker_Purchase : OmniataIds.Evt_Purchase,
			OmniataIds.Param_ProductId, productId,
			OmniataIds.Param_CurrencyCode, currencyCode,
			OmniataIds.Param_Total, price);
	}

	/// <summary>keysAndValues alternate: key, value, key, value...</summary>
	private void Track (string eventName, params string[] keysAndValues)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string> ();
		// Pairs are read two at a time and an unpaired last key is dropped: five strings give two
		// parameters. A repeated key keeps its last value, and a null value becomes an empty
		// string.
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
		{
			parameters[keysAndValues[i]] = keysAndValues[i + 1] ?? string.Empty;
		}
		implementation.TrackEvent (eventName, parameters);
	}

	private static string Str (int value)
	{
		// Invariant culture keeps the output the same on every device locale.
		return value.ToString (CultureInfo.InvariantCulture);
	}

	private static string Str (float value)
	{
		// At most two decimals, rounded, with no trailing zeros: 300.456 gives "300.46" and 2.0
		// gives "2".
		return value.ToString ("0.##", CultureInfo.InvariantCulture);
	}

	private static string Str (bool value)
	{
		return value ? "1" : "0";
	}
}
