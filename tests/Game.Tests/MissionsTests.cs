using System;
using UnityEngine;
using TorroVex.Shop;
using Xunit;

/// <summary>
/// The daily missions, the daily bonus, feats and achievements and the first-run tutorials in the whole main
/// scene: the start page and its buttons, the missions page and popup, the feats' events as the run tracks them.
/// </summary>
public class MissionsTests : Game
{
	private UIStartPage StartPage
	{
		get { return scene.uiRoot.GetComponentInChildren<UIStartPage> (); }
	}

	private static StrawberryMissions.Mission[] ActiveMissions ()
	{
		StrawberryMissions.Mission[] missions = null;
		StrawberryMissions.Instance.GetActiveMissions (ref missions);
		return missions;
	}

	private static string BadgeText (UIButton button)
	{
		return button.transform.FindChild ("notificationsBadge/text").GetComponent<UITextField> ().text;
	}

	[Fact]
	public void TheDaysThreeMissionsAreGivenOnTheStartPage ()
	{
		Start ();

		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		Assert.Equal (new string[] { "easy_first_fruits", "long_first_meters", "run_first_coins" }, Array.ConvertAll (ActiveMissions (), m => m.id));
		Assert.False (StrawberryDailyEventsManager.Instance.HasToGiveDailyMissions);
		Assert.Equal (3, UIRoot.Instance.GetActiveMissionsNumber ());
		Assert.Equal ("3", BadgeText (StartPage.missionsButton));
		NoErrors ();
	}

	[Fact]
	public void MissionsProgressCompleteWithTheirNoticeAndPayTheirReward ()
	{
		Start ();
		StrawberryPersistentData data = StrawberryPersistentData.Instance;
		FruitType fruit = StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit ();
		int fruits = data.GetFruitQuantity (fruit);

		// The run tracks each fruit taken (StrawberryPlayer.OnBonusHit).
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.GatherCurrencyForMissions, (int)StrawberryFeats.Currency.Fruits, 12);
		Assert.Equal (12, ActiveMissions ()[0].count);
		Assert.Null (scene.ui.FrontPopup);

		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.GatherCurrencyForMissions, (int)StrawberryFeats.Currency.Fruits, 8);
		Assert.Equal (20, ActiveMissions ()[0].count);
		Assert.Equal ("NotifyMissionCompleted", scene.ui.FrontPopup.name);
		UIMissionPanel notice = scene.ui.FrontPopup.GetComponent<UINotifyMissionCompleted> ().missionPanel;
		Assert.Equal ("20", notice.tfLeft.text);
		Assert.Equal ("Collect fruits", notice.tfDescription.text);
		Assert.True (Within (3f, () => scene.ui.FrontPopup == null));

		// The missions button; the missions popup's entry pays the reward.
		Tap ("MissionsButton");
		Assert.Equal ("MissionsPage", scene.ui.ActivePageName);
		Assert.Equal ("MissionsPopup", scene.ui.FrontPopup.name);
		EngineLoop.AdvanceSeconds (3f);
		Assert.True (ActiveMissions ()[0].rewarded);
		Assert.Equal (fruits + UIIngameMissionsPanel.fruitMissionPrize, data.GetFruitQuantity (fruit));
		Assert.Equal ((fruits + UIIngameMissionsPanel.fruitMissionPrize).ToString (), scene.uiRoot.GetComponentInChildren<UIMissionsPage> ().tfCounter.text);

		Tap ("BackButton");
		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		Assert.Null (scene.ui.FrontPopup);
		Assert.Equal ("2", BadgeText (StartPage.missionsButton));
		NoErrors ();
	}

	/// <summary>Counts the updates that the feats send of the missions.</summary>
	private class MissionUpdates : MonoBehaviour
	{
		public int count;

		private void OnMissionUpdate (StrawberryFeats.FeatData data)
		{
			count++;
		}
	}

	[Fact]
	public void AMissionOnASummedTargetTellsOnlyTheEventsBelowIt ()
	{
		Start ();
		MissionUpdates updates = new GameObject ("MissionUpdates").AddComponent<MissionUpdates> ();
		StrawberryFeats.Instance.onMissionUpdate.AddTarget (updates.gameObject, "OnMissionUpdate");

		// The day's second mission, 500 m on any lanes (the run tracks each lane's meters): reached, then run past.
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.MetersForMissions, 0, 300);
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.MetersForMissions, 1, 200);
		Assert.Equal (500, ActiveMissions ()[1].count);
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.MetersForMissions, 2, 100);
		Assert.Equal (2, updates.count);
		NoErrors ();
	}

	[Fact]
	public void TheDailyBonusOfANewDayGivesThePrizeOfTheStreak ()
	{
		EncryptedPlayerPrefs.SetInt ("canShowDailyAfterTutorial", 1);
		// Yesterday was the second day in a row.
		EncryptedPlayerPrefs.SetUtcDate ("ldk", DateTime.UtcNow.AddDays (-1));
		EncryptedPlayerPrefs.SetInt ("dck", 2);
		EncryptedPlayerPrefs.SetInt ("dark", 2);
		Start ();

		Assert.Equal (3, StrawberryDailyEventsManager.Instance.DaysInARow);
		Assert.Equal ("DailyBonusPopup", scene.ui.FrontPopup.name);
		UIDailyBonusPopup popup = scene.ui.FrontPopup.GetComponent<UIDailyBonusPopup> ();
		Assert.Equal ("3", popup.tfDay.text);
		Assert.Equal ("250", popup.tfQuantity.text);

		int coins = Coins;
		Tap ("CollectButton");
		Assert.Equal (coins + 250, Coins);
		Assert.Null (scene.ui.FrontPopup);
		Assert.False (StrawberryDailyEventsManager.Instance.DailyPopupHasToShow);

		// Once a day: the start page shown again the same day (the missions page and back) offers nothing.
		Tap ("MissionsButton");
		Tap ("BackButton");
		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		Assert.Null (scene.ui.FrontPopup);
		NoErrors ();
	}

	[Fact]
	public void FeatsAndAchievementsProgressAndReachGooglePlay ()
	{
		Start ();
		StrawberryAchievements.Instance.AuthenticatePlayServices ();
		EngineLoop.Advance (2);

		// The run tracks each butterfly taken (StrawberryBonus): 2 of the 5 of the butterflies achievement.
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.TakeBoost, (int)StrawberryBonus.Type.Butterfly, 1, false);
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.TakeBoost, (int)StrawberryBonus.Type.Butterfly, 1, false);
		Assert.Equal (40.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAD"), 3);

		// Coins gathered in runs count for the coins achievement (UIRewardPage) and the day's coins mission (the run).
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.GatherCurrency, (int)StrawberryFeats.Currency.Coins, 500);
		Assert.Equal (100.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAB"), 3);
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.GatherCurrencyForMissions, (int)StrawberryFeats.Currency.Coins, 10);
		Assert.Equal (10, ActiveMissions ()[2].count);
		Assert.Equal (0.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAA"), 3);
		NoErrors ();
	}

	[Fact]
	public void TheFirstRunTutorialsEndWithGoodLuckThenTheEndPopupThenTheDailyBonus ()
	{
		// The cook lab's tutorial is over; the run's and the stickers' are not.
		EncryptedPlayerPrefs.SetInt ("firstTimeTutorial", 1);
		EncryptedPlayerPrefs.SetInt ("cooklabTutorialActive", 1);
		Start (false);
		TorroVex.StrawberryTutorialManager tutorial = Manager<TorroVex.StrawberryTutorialManager>.Get ();

		// The first session's bonus waits for the tutorials; only the play button shows, and one more run is asked for.
		Assert.True (StrawberryDailyEventsManager.Instance.DailyPopupHasToShow);
		Assert.False (StartPage.missionsButton.gameObject.activeSelf);
		Assert.Equal ("OneMoreRunPopup", scene.ui.FrontPopup.name);
		Tap ("TapToCloseButton");

		// The run's eighth swipe ends its tutorial (StrawberryPlayer): good luck a second later.
		tutorial.gameObject.SendMessage ("FinishIngameTutorial");
		Assert.False (tutorial.ingameTutorialActive);
		EngineLoop.AdvanceSeconds (0.5f);
		Assert.Null (scene.ui.FrontPopup);
		EngineLoop.AdvanceSeconds (0.6f);
		Assert.Equal ("GoodLuckPopup", scene.ui.FrontPopup.name);
		Assert.Equal ("Good luck!", scene.ui.FrontPopup.GetComponent<UIGenericPopup> ().tfTitle.text);
		Tap ("TapToCloseButton");
		Assert.Null (scene.ui.FrontPopup);

		// The sticker book's tutorial ends: the end popup a second later.
		tutorial.FinishStickerTutorial ();
		EngineLoop.AdvanceSeconds (1.1f);
		Assert.Equal ("EndTutorialPopup", scene.ui.FrontPopup.name);
		Tap ("CloseButton");
		Assert.Null (scene.ui.FrontPopup);

		// The reward page allows the daily bonus once the tutorials are over; the start page, shown again, offers it.
		tutorial.ShowDailyAfterTutorial ();
		scene.ui.GoToPage ("MissionsPage");
		scene.ui.GoBack ();
		Assert.Equal ("DailyBonusPopup", scene.ui.FrontPopup.name);
		Assert.Equal ("1", scene.ui.FrontPopup.GetComponent<UIDailyBonusPopup> ().tfDay.text);
		NoErrors ();
	}

	[Fact]
	public void TheRunsTutorialEndingAfterTheOthersStillEndsWithGoodLuck ()
	{
		// The cook lab's and the sticker book's tutorials are over; the run's is not.
		EncryptedPlayerPrefs.SetInt ("firstTimeTutorial", 1);
		EncryptedPlayerPrefs.SetInt ("cooklabTutorialActive", 1);
		EncryptedPlayerPrefs.SetInt ("stickerTutorialActive", 1);
		Start (false);

		Manager<TorroVex.StrawberryTutorialManager>.Get ().gameObject.SendMessage ("FinishIngameTutorial");
		EngineLoop.AdvanceSeconds (1.1f);
		Assert.Equal ("GoodLuckPopup", scene.ui.FrontPopup.name);
		NoErrors ();
	}

	[Fact]
	public void TheStickerBooksTutorialCutsThePackWithItsSmallerHand ()
	{
		// The run's and the cook lab's tutorials are over: one more run, then its reward page's sticker book.
		EncryptedPlayerPrefs.SetInt ("firstTimeTutorial", 1);
		EncryptedPlayerPrefs.SetInt ("cooklabTutorialActive", 1);
		EncryptedPlayerPrefs.SetInt ("ingameTutorialActive", 1);
		Start (false);
		Tap ("TapToCloseButton");
		Only ("Wall");
		Tap ("PlayButton");
		Assert.True (Within (30f, () =>
		{
			SceneKit.Tap ("StickerbookButton");
			return "StickerPacksPage" == scene.ui.ActivePageName;
		}));

		// The tutorial's pack: a hand at 0.6 of its size shows the cut.
		Assert.True (Within (3f, () => GameObject.Find ("TutorialHand(Clone)") != null));
		Assert.Equal (0.6f, GameObject.Find ("TutorialHand(Clone)").transform.localScale.x, 3);
		NoErrors ();
	}
}
