using UnityEngine;

/// <summary>
/// The game's UI root: parent of the pages, popups and in-game mission panels. It opens the
/// game's popups by GameObject name through the UIManager and gives the daily missions.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIRoot")]
[RequireComponent(typeof(StrawberryInterfaceSounds))]
public class UIRoot : Manager<UIRoot>
{
	public UIIngameMissionsPanel ingameMissionPanels;
	/// <summary>Seconds of UI time after a page change during which its buttons ignore presses.</summary>
	public float pageInputLockTime = 0.3f;

	protected UIPage shownPage;
	protected float pageShownTime = -1f;

	public static UIRoot Instance
	{
		get
		{
			return Manager<UIRoot>.Get();
		}
	}

	/// <summary>
	/// True while the page just shown is still in its transition.
	/// </summary>
	public bool IsInputLocked()
	{
		return pageShownTime >= 0f && UIManager.Instance.UITimeSource.TotalTime - pageShownTime < pageInputLockTime;
	}

	private void Update()
	{
		UIPage page = UIManager.Instance.ActivePage;
		if (page != shownPage)
		{
			shownPage = page;
			pageShownTime = UIManager.Instance.UITimeSource.TotalTime;
		}
	}

	/// <summary>
	/// Draws the day's missions once per new day.
	/// </summary>
	public void GiveDailyMissions()
	{
		StrawberryDailyEventsManager dailyEvents = StrawberryDailyEventsManager.Instance;

		if (dailyEvents.HasToGiveDailyMissions)
		{
			StrawberryMissions.Instance.GetNewMissions();
			dailyEvents.HasToGiveDailyMissions = false;
		}
	}

	/// <summary>
	/// Active missions not rewarded yet.
	/// </summary>
	public int GetActiveMissionsNumber()
	{
		StrawberryMissions.Mission[] missions = null;
		StrawberryMissions.Instance.GetActiveMissions(ref missions);

		int count = 0;
		foreach (StrawberryMissions.Mission mission in missions)
		{
			if (mission.isValid && !mission.rewarded)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Shows the active missions on the panels, one per valid mission; the panels left over are hidden.
	/// </summary>
	public void FillMissionData(UIMissionPanel[] panels)
	{
		StrawberryMissions.Mission[] missions = null;
		StrawberryMissions.Instance.GetActiveMissions(ref missions);

		int panelIndex = 0;
		foreach (StrawberryMissions.Mission mission in missions)
		{
			if (!mission.isValid || panelIndex >= panels.Length)
			{
				continue;
			}

			UIMissionPanel panel = panels[panelIndex++];
			panel.gameObject.SetActive(true);
			panel.tfPartial.gameObject.SetActive(false);
			panel.Icon.sprite = Manager<UIDatas>.Get().GetMissionIcon(mission.clazz);
			panel.tfLeft.text = mission.count.ToString();
			panel.tfTotal.text = "/" + mission.total.ToString();
			panel.tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("daily_mission_" + mission.clazz.ToString().ToLower()) + (mission.singleRun ? ("\n" + StrawberryDataLoader.Instance.GetLocaleString("daily_missions_single_run")) : string.Empty);

			StrawberryMissions.MissionStates state = StrawberryMissions.MissionStates.InProgress;
			if (mission.rewarded)
			{
				state = StrawberryMissions.MissionStates.Rewarded;
			}
			else if (mission.count >= mission.total)
			{
				state = StrawberryMissions.MissionStates.Completed;
			}
			panel.SetState(state);
		}

		for (int i = panelIndex; i < panels.Length; i++)
		{
			panels[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Offers the coins of the in-app page.
	/// </summary>
	public void ShowNotEnoughCoinsPopup()
	{
		UIGoToInAppPopup.categoryToGo = UIInAppPage.InAppCategories.Coins;
		UIManager.Instance.PushPopup("GoToInAppPopup");
		StrawberryOmniataManager.Instance.TrackUiPopup(OmniataIds.Popup_NotEnough_Coins);
	}

	/// <summary>
	/// Offers the fruit crates of the shop.
	/// </summary>
	public void ShowNotEnoughFruitsPopup()
	{
		UIManager.Instance.PushPopup("GoToShopPopup").GetComponent<UIGoToShopPopup>().SetNextShopType(UIShopPage.ShopType.Fruit);
		StrawberryOmniataManager.Instance.TrackUiPopup(OmniataIds.Popup_NotEnough_Fruits);
	}

	/// <summary>
	/// Shows the locale text of textCode in the notification popup.
	/// </summary>
	public void ShowNotificationPopup(string textCode)
	{
		// The popup reads its text codes when it is enabled, so the code is set before the push.
		transform.FindChild("NotificationPopup").GetComponent<UIGenericPopup>().descrTextCode = textCode;
		UIManager.Instance.PushPopup("NotificationPopup");
		StrawberryOmniataManager.Instance.TrackUiPopup(OmniataIds.Popup_Notification);
	}

	public void ShowUnlockedItemsPopup()
	{
		UIManager.Instance.PushPopup("UnlockedPopup");
		StrawberryOmniataManager.Instance.TrackUiPopup(OmniataIds.Popup_UnlockedItems);
	}

	public void ShowNoMoreAdsPopup()
	{
		UIManager.Instance.PushPopup("NoMoreAdsPopup");
		StrawberryOmniataManager.Instance.TrackUiPopup(OmniataIds.Popup_UnlockCharacters);
	}

	public void ShowGoodLuckPopup()
	{
		UIManager.Instance.PushPopup("GoodLuckPopup");
		StrawberryOmniataManager.Instance.TrackUiPopup(OmniataIds.Popup_GoodLuck);
	}

	/// <summary>
	/// Once per new day, and only after the first tutorials allowed it.
	/// </summary>
	public void ShowDailyBonusPopup()
	{
		StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();

		if (StrawberryDailyEventsManager.Instance.DailyPopupHasToShow && tutorialManager.canShowDailyAfterTutorial)
		{
			UIManager.Instance.PushPopup("DailyBonusPopup");
		}
	}

	/// <summary>
	/// Shows the button's badge and pulses it while the all-characters offer runs and the in-app
	/// page has not been visited during it.
	/// </summary>
	public void BounceInappButton(UIButton button)
	{
		TorroVex.Shop.Pack pack = StrawberryDataLoader.Instance.GetPack("purchase_all_chars");
		bool bounce = !pack.owned && pack.activeSpecialOffer >= 0 && !EncryptedPlayerPrefs.GetBool("eis", false);

		button.transform.FindChild("notificationsBadge").gameObject.SetActive(bounce);
		if (bounce)
		{
			button.animation.Play("DailyBtCollectAnim");
		}
		else
		{
			button.animation.Stop();
		}
	}

	/// <summary>
	/// The device's own quit dialog, opened by the game's Android activity.
	/// </summary>
	public void Android_OpenQuitDialog()
	{
		using (AndroidJavaClass jc = new AndroidJavaClass("com.norronor.berryrush.BerryRushActivity"))
		{
			jc.CallStatic("showQuitDialog");
		}
	}
}
