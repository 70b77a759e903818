/*
 * Runs the top-level game flow as a singleton manager. Start sets the Offgame state and starts the
 * off-game music. StartGame moves to Running, waiting in a coroutine while dresses, puppy skin or
 * shop assets are still changing, and QuitGame returns to Offgame. Each start and quit is
 * announced three ways: analytics calls, a SendMessage to components on this object, and the
 * onStartGame/onQuitGame signals with flags. Music is handed between StrawberryInterfaceSounds on
 * the UI root and StrawberryIngameSounds on this object, with SoundsManager.musicClip telling
 * which is current. It also grants purchased packs, reports purchase validation and shows a pause
 * popup when the app is paused in play.
 */
using UnityEngine;
using DALTETEC.Core;

[AddComponentMenu("TorroVex/StrawberryGame")]
public class StrawberryGame : Manager<StrawberryGame>
{
	/// <summary>
	/// Only Offgame and Running are assigned in this class; Loading is the zero value, so state
	/// reads Loading until Start runs.
	/// </summary>
	public enum GameState
	{
		Loading,
		Offgame,
		Running
	};

	/// <summary>
	/// Bit flags passed to onStartGame listeners: WithStartScene mirrors the StartGame argument and
	/// FromSaveMe is sent only by SaveMe.
	/// </summary>
	[System.Flags]
	public enum StartGameFlags 
	{
		None            = 0,
		WithStartScene  = (1 << 0),
		FromSaveMe      = (1 << 1),
	};
	
	[System.Flags]
	public enum QuitGameFlags 
	{
		None     = 0,
		ToSaveMe = (1 << 0),
	};
	
	/// <summary>
	/// Listeners receive the flag value given to Invoke; SaveMe fires onQuitGame and then
	/// onStartGame without changing state.
	/// </summary>
	public Signal onStartGame = Signal.Create<StartGameFlags>();
	public Signal onQuitGame = Signal.Create<QuitGameFlags>();

	public StrawberryPlayer player;
	public StrawberryCamera playerCamera;

	[System.NonSerialized]
	public int abtestGroup;
	
	public static StrawberryGame Instance
	{
		get { return Get (); }
	}

	// Use this for initialization
	void Start ()
	{
		// The screen is kept awake for the whole session; OnApplicationPause restores the system
		// setting only while paused.
		Shader.WarmupAllShaders();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		state = GameState.Offgame;

		Manager<UIRoot>.Get ().gameObject.GetComponent<StrawberryInterfaceSounds> ().PlayOffgameMusic ();
	}

	/// <summary>
	/// Changed only by Start, StartGameInternal and QuitGame.
	/// </summary>
	protected GameState state;
	
	/// <summary>
	/// The signal fires before state becomes Running, so listeners still read the previous state;
	/// the camera mask saved by DisableCamera is restored last.
	/// </summary>
	protected void StartGameInternal (bool withStartScene)
	{
		onStartGame.Invoke (withStartScene ? StartGameFlags.WithStartScene : StartGameFlags.None);
		
		state = GameState.Running;
		//Quit offgame music
		Manager<UIRoot>.Get ().gameObject.GetComponent<StrawberryInterfaceSounds> ().StopOffgameMusic ();
		
		//play InGame Music:
		gameObject.GetComponent<StrawberryIngameSounds> ().PlayIngameMusic ();
		
		EnableCamera ();
	}
	
	/// <summary>
	/// True while StartGameAsync is polling; StartGame ignores calls while it is set, so at most
	/// one deferred start is queued.
	/// </summary>
	protected bool isWaitingForStartGame;
	
	System.Collections.IEnumerator StartGameAsync (bool withStartScene)
	{
		isWaitingForStartGame = true;

		// Same three conditions that StartGame checks, re-tested every fixed update until all are
		// false.
		while (player.IsSwitchingDresses () ||
			player.puppy.IsSwitchingSkin () ||
			StrawberryShopItemsManager.Instance.IsUnloadingAssets ())
		{
			yield return new WaitForFixedUpdate ();
		}

		isWaitingForStartGame = false;

		StartGameInternal (withStartScene);
	}

	public void TryRestoreFromCloud ()
	{
		string cloudSave = PlayerPrefs.GetString ("__sync__", string.Empty);
		
		// A non-empty value is used once: the key is deleted before reloading, so a later call
		// does not apply the same save again.
		if (cloudSave.Length > 0)
		{
			PlayerPrefs.DeleteKey ("__sync__");
			StrawberryDataLoader.Instance.ReloadData (cloudSave);
		}
	}
	
	public GameState GetState ()
	{
		return state;
	}

	public void StartGame (bool withStartScene)
	{
		// A repeat call during a deferred start returns before the analytics and OnStartGame
		// message, so those fire once per start.
		if (isWaitingForStartGame)
		{
			return;
		}

		// Analytics and the OnStartGame message fire immediately, even when the actual start is
		// deferred to the coroutine.
		StrawberryOmniataManager.Instance.OnStartGame ();
		gameObject.SendMessage ("OnStartGame", SendMessageOptions.DontRequireReceiver);
		
		if (player.IsSwitchingDresses() ||
		    player.puppy.IsSwitchingSkin () ||
		    StrawberryShopItemsManager.Instance.IsUnloadingAssets ())
		{
			StartCoroutine (StartGameAsync (withStartScene));
		}
		else
		{
			StartGameInternal (withStartScene);
		}
	}
	
	public void QuitGame ()
	{
		StrawberryMissions.Instance.ClearSingleRunActiveMissions ();
		
		StrawberryOmniataManager.Instance.OnQuitGame ();
		gameObject.SendMessage ("OnQuitGame", SendMessageOptions.DontRequireReceiver);
		onQuitGame.Invoke (QuitGameFlags.None);
		
		// The off-game music is only started when SoundsManager is not already on that clip, so it
		// is not restarted from the beginning.
		state = GameState.Offgame;
		
		StrawberryInterfaceSounds sounds = Manager<UIRoot>.Get ().gameObject.GetComponent<StrawberryInterfaceSounds> ();
		
		if (SoundsManager.Instance.musicClip != sounds.offgameMusic)
		{
			gameObject.GetComponent<StrawberryIngameSounds> ().StopIngameMusic ();	
			sounds.PlayOffgameMusic ();
		}
	}
	
	/// <summary>
	/// Leaves state and camera untouched and restarts the in-game music from the start between the
	/// quit and start signals.
	/// </summary>
	public void SaveMe ()
	{
		onQuitGame.Invoke (QuitGameFlags.ToSaveMe);
		
		//play InGame Music:
		gameObject.GetComponent<StrawberryIngameSounds> ().PlayIngameMusic ();
		onStartGame.Invoke (StartGameFlags.FromSaveMe);
	}

	protected int prevCamCullingMask;

	public void DisableCamera ()
	{
		// The mask is saved only when non-zero, so a second DisableCamera does not overwrite the
		// saved mask with 0. Example: mask 5 is saved and set to 0; a repeat call does nothing.
		if (playerCamera != null && playerCamera.camera.cullingMask != 0)
		{
			prevCamCullingMask = playerCamera.camera.cullingMask;
			playerCamera.camera.cullingMask = 0;
		}
	}
	
	public void EnableCamera ()
	{
		// A saved value of 0 means nothing to restore; it is reset to 0 after use, so EnableCamera
		// without a prior DisableCamera changes nothing.
		if (playerCamera != null && prevCamCullingMask != 0)
		{
			playerCamera.camera.cullingMask = prevCamCullingMask;
			prevCamCullingMask = 0;
		}
	}

	public void GiveInApp (string productName, bool trackPurchase)
	{
		TorroVex.Shop.Pack pack = StrawberryDataLoader.Instance.GetPack (productName);
		
		if (pack == null)
		{
			return;
		}
		else
		{
			// Consumable packs are granted on every call; a non-consumable is granted only the
			// first time and marked owned, so a duplicate delivery grants nothing but still
			// refreshes the UI.
			if (pack.consumable)
			{
				pack.GiveToPlayer ();
			}
			else
			{
				if (!pack.owned)
				{
					pack.owned = true;
					pack.GiveToPlayer ();
				}
			}
			
			UIPage activePage = UIManager.Instance.ActivePage;
			
			if (activePage != null)
			{
				UIShopPage shopPage = activePage.gameObject.GetComponent<UIShopPage> ();
				
				if (shopPage != null)
				{
					shopPage.UpdateBuyInapp (pack);
					
					// The unlocked-items popup is shown if any item in the pack has type
					// UnlockFruit.
					bool unlocksAlert = false;
					foreach (TorroVex.Shop.IShopItem item in pack.items)
					{
						if (item.type == TorroVex.Shop.ItemType.UnlockFruit)
						{
							unlocksAlert = true;
							break;
						}
					}
					
					if (unlocksAlert)
					{
						Manager<UIRoot>.Get ().ShowUnlockedItemsPopup ();
					}
				}

				UIInAppPage iapPage = activePage.gameObject.GetComponent<UIInAppPage> ();

				if (iapPage != null)
				{
					iapPage.UpdateCoins ();
					iapPage.UpdateInappButtons ();
					iapPage.UpdatePacks ();
				}
			}

			// Despite the name, this flag only decides whether the data is saved here.
			if (trackPurchase)
			{
				StrawberryDataLoader.Instance.SaveData ();
			}
		}
	}

	public void GiveInApp (string productName)
	{
		// Defaults to saving data after the grant.
		GiveInApp (productName, true);
	}

	public void InAppPurchaseValidationSuccess (string productName)
	{
		TrackPurchase (productName, false);
	}
	
	public void InAppPurchaseValidationFailed (string productName)
	{
		// A failed validation is persisted as a flag in encrypted prefs and the purchase is
		// reported as hacked.
		EncryptedPlayerPrefs.SetInt ("user_hacked_purchases", 1);
		EncryptedPlayerPrefs.Save ();

		TrackPurchase (productName, true);
	}
	
	void TrackPurchase (string productName, bool hackedPurchase)
	{
		// Price and currency stay empty strings when the product lookup returns null; each
		// analytics manager is called only if its instance exists.
		string price = string.Empty;
		string currency = string.Empty;
		
		InAppUtils.Product product = InAppUtils.GetProductFromName (productName);
		
		if (product != null)
		{
			price = "" + product.localizedPrice;
			currency = product.currencyCode;
		}

		if (StrawberryAppsFlyerManager.Instance != null)
		{
			StrawberryAppsFlyerManager.Instance.OnInAppDone (currency, price, hackedPurchase);
		}
		
		if (StrawberryOmniataManager.Instance != null)
		{
			StrawberryOmniataManager.Instance.TrackPurchase (productName, currency, price, hackedPurchase);
		}
	}
	
	void OnApplicationPause (bool paused)
	{
		Screen.sleepTimeout = paused ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
		
		if (!paused)
		{
			AndroidInAppPurchase.OnApplicationResumed ();
		}
		
		string ingamePage = "IngamePage";
		
		// The pause popup is only offered on the in-game page, when no popup is in front or the
		// front one is one of the three notification popups.
		if (paused && ingamePage == UIManager.Instance.ActivePageName)
		{
			UIPopup frontPopup = UIManager.Instance.FrontPopup;
			
			bool isAbleToPopup = (null == frontPopup) ||
								(null != frontPopup &&
				 (frontPopup.name.Equals ("NotifyCakeAvail") ||
				  frontPopup.name.Equals ("NotifyCakeAlmostAvail") ||
				  frontPopup.name.Equals ("NotifyNewRecord")));
			
			if (isAbleToPopup)
			{
				const string pauseName = "PausePopup";

				// If PausePopup is already open it is brought forward instead, and the pause is
				// not tracked again.
				if (!UIManager.Instance.BringPopupToFront (pauseName))
				{
					UIManager.Instance.PushPopup (pauseName);

					if (StrawberryOmniataManager.Instance != null)
					{
						StrawberryOmniataManager.Instance.TrackUiPopup (OmniataIds.Popup_Pause);
					}
				}
			}
		}
	}

	void OnApplicationQuit ()
	{
		AndroidInAppPurchase.OnApplicationQuit ();
	}
}
