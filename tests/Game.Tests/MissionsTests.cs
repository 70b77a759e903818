using System;
using System.IO;
using UnityEngine;
using TorroVex.Shop;
using Xunit;

/// <summary>
/// The daily missions, the daily bonus, feats and achievements, through the game's own scripts: the start page
/// and missions page shown by the UIManager, the buttons' release signals, the feats' events as the run tracks
/// them. Each test builds what the main scene held for them.
/// </summary>
[Collection ("Engine")]
public class MissionsTests : IDisposable
{
	private readonly string dataPath;
	private readonly StringWriter errors = new StringWriter ();
	private UIManager ui;
	private UIStartPage startPage;
	private UIMissionsPage missionsPage;

	public MissionsTests ()
	{
		EngineLoop.Reset ();
		dataPath = Path.Combine (Path.GetTempPath (), "missionstests-" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dataPath);
		EngineLoop.PersistentDataPath = dataPath;
		Console.SetError (errors);
	}

	public void Dispose ()
	{
		EngineLoop.Reset ();
		Directory.Delete (dataPath, true);
	}

	#region Scene
	private static GameObject At (Transform root, string path)
	{
		Transform t = root;
		foreach (string part in path.Split ('/'))
		{
			Transform child = t.FindChild (part);
			if (child == null)
			{
				child = new GameObject (part).transform;
				child.parent = t;
			}
			t = child;
		}
		return t.gameObject;
	}

	private static T Add<T> (Transform root, string path) where T : Component
	{
		GameObject go = At (root, path);
		return go.GetComponent<T> () ?? go.AddComponent<T> ();
	}

	private static UIButton Button (Transform root, string path, GameObject target, string handler)
	{
		UIButton button = Add<UIButton> (root, path);
		button.onReleaseEvent.AddTarget (target, handler);
		return button;
	}

	private static Animation Anim (Transform root, string path, params string[] clips)
	{
		Animation anim = Add<Animation> (root, path);
		foreach (string name in clips)
		{
			AnimationClip clip = new AnimationClip ();
			clip.name = name;
			clip.length = 0.5f;
			clip.wrapMode = WrapMode.ClampForever;
			anim.AddClip (clip, name);
			if (anim.clip == null)
			{
				anim.clip = clip;
			}
		}
		return anim;
	}

	private static ParticleSystem Particles (Transform root, string path)
	{
		Add<ParticleSystemRenderer> (root, path);
		return Add<ParticleSystem> (root, path);
	}

	/// <summary>A button with the count badge and the pulse that the start page and UIRoot.BounceInappButton use.</summary>
	private static UIButton Badge (UIButton button)
	{
		Add<UITextField> (button.transform, "notificationsBadge/text");
		Anim (button.transform.parent, button.name, "DailyBtCollectAnim");
		return button;
	}

	private static UIMissionPanel MissionPanel (Transform root, string path)
	{
		UIMissionPanel p = Add<UIMissionPanel> (root, path);
		Transform t = p.transform;
		p.tfDescription = Add<UITextField> (t, "tfDescription");
		p.tfLeft = Add<UITextField> (t, "tfLeft");
		p.tfTotal = Add<UITextField> (t, "tfTotal");
		p.tfPartial = Add<UITextField> (t, "tfPartial");
		p.bgActive = At (t, "bgActive");
		p.bgComplete = At (t, "bgComplete");
		p.check = At (t, "check");
		p.Icon = Add<SpriteRenderer> (t, "Icon");
		p.prizeIcon = Add<SpriteRenderer> (t, "PrizeIcon");
		p.rays = At (t, "PrizeIcon/rays").transform;
		return p;
	}

	/// <summary>The managers, the UI root with the start page, the missions page and the popups they open.</summary>
	private void BuildScene ()
	{
		Transform scene = new GameObject ("Scene").transform;
		scene.gameObject.SetActive (false);

		GameObject game = At (scene, "Game");
		game.AddComponent<TimeManager> ();
		game.AddComponent<SoundsManager> ();
		game.AddComponent<SessionsManager> ();
		game.AddComponent<StrawberryDailyEventsManager> ();
		game.AddComponent<StrawberryPersistentData> ();
		game.AddComponent<StrawberryCoinsServiceManager> ();
		game.AddComponent<StrawberryCloudManager> ();
		game.AddComponent<StrawberryOmniataManager> ();
		game.AddComponent<StrawberryGame> ();
		game.AddComponent<StrawberryIngameSounds> ();
		game.AddComponent<TorroVex.StrawberryTutorialManager> ().handPrefab = EngineLoop.MakePrefab (new GameObject ("Hand"));
		StrawberryShopItemsManager shop = game.AddComponent<StrawberryShopItemsManager> ();
		shop.allCharsBig = At (scene, "AllCharsBig").transform;
		shop.allCharsSmall = At (scene, "AllCharsSmall").transform;
		At (scene, "GooglePlay").AddComponent<GooglePlayServicesManager> ();
		// The feats tell missions and achievements beside them.
		GameObject feats = At (scene, "Feats");
		feats.AddComponent<StrawberryFeats> ();
		feats.AddComponent<StrawberryMissions> ();
		feats.AddComponent<StrawberryAchievements> ();
		At (scene, "DataLoader").AddComponent<StrawberryDataLoader> ();

		Transform root = At (scene, "UI").transform;
		ui = root.gameObject.AddComponent<UIManager> ();
		ui.uiCamera = Add<Camera> (root, "UICamera");
		UIRoot uiRoot = root.gameObject.AddComponent<UIRoot> ();
		UIDatas datas = root.gameObject.AddComponent<UIDatas> ();
		int fruits = Enum.GetValues (typeof (FruitType)).Length;
		datas.fruitSprites = new Sprite[fruits];
		datas.missionIcons = new Sprite[Enum.GetValues (typeof (StrawberryMissions.Class)).Length];

		BuildStartPage (root);
		// The in-game page only lends its counters to the mission panels here.
		GameObject ingame = At (root, "IngamePage");
		ingame.SetActive (false);
		ingame.AddComponent<UIPage> ();
		UIIngamePage ingamePage = ingame.AddComponent<UIIngamePage> ();
		ingamePage.tfScore = Add<UITextField> (ingame.transform, "TopLeftAnchor/Score/tfScore");
		At (ingame.transform, "TopLeftAnchor/Score/ScoreIcon").AddComponent<SpriteRenderer> ();
		ingamePage.tfCoins = Add<UITextField> (ingame.transform, "TopLeftAnchor/Coins/tfCoins");

		UIIngameMissionsPanel panels = Add<UIIngameMissionsPanel> (root, "IngameMissionsPanel");
		panels.panelAnim = Anim (root, "IngameMissionsPanel", "GameMissionPanelAnimEnter", "GameMissionPanelAnimExit");
		panels.missionsPanels = new UIMissionPanel[] { MissionPanel (panels.transform, "Mission1"), MissionPanel (panels.transform, "Mission2"), MissionPanel (panels.transform, "Mission3") };
		panels.packsAnchorAnim = Anim (panels.transform, "PacksAnchor", "stickerPackFruitsPanelEnter", "stickerPackFruitsPanelExit");
		panels.tfPacks = Add<UITextField> (panels.transform, "PacksAnchor/tfPacks");
		panels.missionCompletedFX = Particles (panels.transform, "MissionCompletedFX");
		uiRoot.ingameMissionPanels = panels;

		GameObject page = At (root, "MissionsPage");
		page.AddComponent<UIPage> ();
		missionsPage = page.AddComponent<UIMissionsPage> ();
		missionsPage.counterAnim = Anim (page.transform, "Counter", "stickerPackFruitsPanelEnter", "stickerPackFruitsPanelExit", "counter_inc");
		missionsPage.tfCounter = Add<UITextField> (page.transform, "Counter/tfCounter");
		At (page.transform, "Counter/CounterIcon").AddComponent<SpriteRenderer> ();

		BuildMissionsPopup (root, page);
		Transform notify = Add<UIPopup> (root, "NotifyMissionCompleted").transform;
		Anim (root, "NotifyMissionCompleted", "notify");
		MissionPanel (notify, "MissionPanel");
		notify.gameObject.AddComponent<UINotifyMissionCompleted> ();

		Transform daily = Add<UIPopup> (root, "DailyBonusPopup").transform;
		UIDailyBonusPopup dailyBonus = daily.gameObject.AddComponent<UIDailyBonusPopup> ();
		Button (daily, "PopupElements/CollectButton", daily.gameObject, "Signal_OnCollectButtonRelease");
		dailyBonus.tfDay = Add<UITextField> (daily, "PopupElements/tfDay");
		dailyBonus.tfQuantity = Add<UITextField> (daily, "PopupElements/tfQuantity");
		dailyBonus.prizeIcon = Add<SpriteRenderer> (daily, "PopupElements/PrizeIcon");
		Transform goodLuck = Add<UIPopup> (root, "GoodLuckPopup").transform;
		goodLuck.gameObject.AddComponent<UIGenericPopup> ();
		Button (goodLuck, "TapToCloseButton", goodLuck.gameObject, "Signal_OnTapToCloseRelease");
		Add<UIPopup> (root, "EndTutorialPopup");
		Add<UIPopup> (root, "OneMoreRunPopup");

		scene.gameObject.SetActive (true);
		EngineLoop.Advance (2);
	}

	private void BuildStartPage (Transform root)
	{
		GameObject page = At (root, "StartPage");
		page.AddComponent<UIPage> ();
		Transform t = page.transform;
		startPage = page.AddComponent<UIStartPage> ();
		Button (t, "DownAnchor/PlayButton", page, "Signal_OnPlayRelease");
		startPage.cookbookButton = Button (t, "DownAnchor/CookbookButton", page, "Signal_OnCakesButtonRelease");
		startPage.shopButton = Button (t, "DownAnchor/ShopButton", page, "Signal_OnShopButtonRelease");
		startPage.stickerBookButton = Badge (Button (t, "DownAnchor/StickerBookButton", page, "Signal_OnStickerBookButtonRelease"));
		startPage.videoButton = Button (t, "DownAnchor/VideoAnchor/VideoButton", page, "Signal_OnFreeCoinsButtonRelease").gameObject;
		Anim (t, "DownAnchor/VideoAnchor", "DailyBtCollectAnim");
		startPage.missionsButton = Badge (Button (t, "TopLeftAnchor/MissionsButton", page, "Signal_OnMissionsButtonRelease"));
		startPage.norronorButton = Button (t, "TopLeftAnchor/NorronorButton", page, "Signal_OnNorronorButtonRelease");
		At (t, "TopLeftAnchor/NorronorButton/icon_moregames");
		At (t, "TopLeftAnchor/NorronorButton/icon_norronor");
		startPage.newsButton = Badge (Button (t, "TopLeftAnchor/NewsButton", page, "Signal_OnNewsButtonRelease"));
		At (t, "TopLeftAnchor/NewsButton/icon_news");
		At (t, "TopLeftAnchor/NewsButton/icon_news_gh");
		startPage.highscoresButton = Button (t, "TopLeftAnchor/HighscoresButton", page, "Signal_OnHighscoresButtonRelease");
		startPage.inAppButton = Badge (Button (t, "TopRightAnchor/InAppButton", page, "Signal_OnInAppButtonRelease"));
		startPage.optionsButton = Button (t, "TopRightAnchor/OptionsButton", page, "Signal_OnOptionsButtonRelease");
		startPage.helpButton = Button (t, "TopRightAnchor/HelpButton", page, "Signal_OnHelpRelease");
		startPage.languageSelector = Add<UILanguageSelector> (t, "TopRightAnchor/LanguageSelector");
		At (t, "SpotsBG");
		Anim (t, "TopCenterAnchor/Background/animation_title", "strawberry_title_anim");
		Add<SpriteRenderer> (t, "CenterAnchor/Characters");
		startPage.fxStarsLeft = Particles (t, "CenterAnchor/FxStarsLeft");
		startPage.fxStarsRight = Particles (t, "CenterAnchor/FxStarsRight");
		startPage.fxStarsBottomLeft = Particles (t, "CenterAnchor/FxStarsBottomLeft");
		startPage.fxStarsBottomRight = Particles (t, "CenterAnchor/FxStarsBottomRight");
		startPage.AGLogo = At (t, "DownAnchor/AGLogo");
	}

	private static void BuildMissionsPopup (Transform root, GameObject missionsPage)
	{
		Transform t = Add<UIPopup> (root, "MissionsPopup").transform;
		Anim (root, "MissionsPopup", "MissionPanelEnterAnim", "MissionPanelExitAnim");
		UIMissionsPopup p = t.gameObject.AddComponent<UIMissionsPopup> ();
		p.tfTitle = Add<UITextField> (t, "TopPanel/tfTitle");
		p.tfDescription = Add<UITextField> (t, "TopPanel/tfDescription");
		p.tfTimeLabel = Add<UITextField> (t, "TopPanel/tfTimeLabel");
		p.tfHours = Add<UITextField> (t, "TopPanel/tfHours");
		p.tfMinutes = Add<UITextField> (t, "TopPanel/tfMinutes");
		p.tfSeconds = Add<UITextField> (t, "TopPanel/tfSeconds");
		p.tfMissionsProgress = Add<UITextField> (t, "TopPanel/tfMissionsProgress");
		Add<UITextField> (t, "TopPanel/tfPrizeQuantity1");
		Add<UITextField> (t, "TopPanel/tfPrizeQuantity2");
		p.bar = Add<UINineSlice> (t, "TopPanel/Bar");
		p.bar.width = 3f;
		p.fruitBarIco = Add<SpriteRenderer> (t, "TopPanel/FruitIcon");
		p.prizeAnim1 = Anim (t, "TopPanel/Prize1", "PrizeAnim");
		p.prizeFx1 = Particles (t, "TopPanel/Prize1/Fx").gameObject;
		p.prizeAnim2 = Anim (t, "TopPanel/Prize2", "PrizeAnim");
		p.prizeFx2 = Particles (t, "TopPanel/Prize2/Fx").gameObject;
		p.prizeAnim3 = Anim (t, "TopPanel/Prize3", "PrizeAnim");
		p.prizeFx3 = Particles (t, "TopPanel/Prize3/Fx").gameObject;
		Button (t, "TopPanel/BackButton", missionsPage, "Signal_OnBackRelease");
	}

	/// <summary>The tutorials are over (1 means done); the daily bonus waits for the reward page to allow it.</summary>
	private static void TutorialsDone ()
	{
		foreach (string key in new string[] { "firstTimeTutorial", "cooklabTutorialActive", "ingameTutorialActive", "stickerTutorialActive" })
		{
			EncryptedPlayerPrefs.SetInt (key, 1);
		}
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
	#endregion

	[Fact]
	public void TheDaysThreeMissionsAreGivenOnTheStartPage ()
	{
		TutorialsDone ();
		BuildScene ();

		Assert.Equal ("StartPage", ui.ActivePageName);
		Assert.Equal (new string[] { "easy_first_fruits", "long_first_meters", "run_first_coins" }, Array.ConvertAll (ActiveMissions (), m => m.id));
		Assert.False (StrawberryDailyEventsManager.Instance.HasToGiveDailyMissions);
		Assert.Equal (3, UIRoot.Instance.GetActiveMissionsNumber ());
		Assert.Equal ("3", BadgeText (startPage.missionsButton));
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void MissionsProgressCompleteWithTheirNoticeAndPayTheirReward ()
	{
		TutorialsDone ();
		BuildScene ();
		StrawberryPersistentData data = StrawberryPersistentData.Instance;
		FruitType fruit = StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit ();
		int fruits = data.GetFruitQuantity (fruit);

		// The run tracks each fruit taken (StrawberryPlayer.OnBonusHit).
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.GatherCurrencyForMissions, (int)StrawberryFeats.Currency.Fruits, 12);
		Assert.Equal (12, ActiveMissions ()[0].count);
		Assert.Null (ui.FrontPopup);

		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.GatherCurrencyForMissions, (int)StrawberryFeats.Currency.Fruits, 8);
		Assert.Equal (20, ActiveMissions ()[0].count);
		Assert.Equal ("NotifyMissionCompleted", ui.FrontPopup.name);
		UIMissionPanel notice = ui.FrontPopup.GetComponent<UINotifyMissionCompleted> ().missionPanel;
		Assert.Equal ("20", notice.tfLeft.text);
		Assert.Equal ("Collect fruits", notice.tfDescription.text);
		EngineLoop.AdvanceSeconds (1f);
		Assert.Null (ui.FrontPopup);

		// The missions button; the missions popup's entry pays the reward.
		startPage.missionsButton.Release ();
		Assert.Equal ("MissionsPage", ui.ActivePageName);
		Assert.Equal ("MissionsPopup", ui.FrontPopup.name);
		EngineLoop.AdvanceSeconds (3f);
		Assert.True (ActiveMissions ()[0].rewarded);
		Assert.Equal (fruits + UIIngameMissionsPanel.fruitMissionPrize, data.GetFruitQuantity (fruit));
		Assert.Equal ((fruits + UIIngameMissionsPanel.fruitMissionPrize).ToString (), missionsPage.tfCounter.text);

		ui.FrontPopup.transform.FindChild ("TopPanel/BackButton").GetComponent<UIButton> ().Release ();
		Assert.Equal ("StartPage", ui.ActivePageName);
		Assert.Null (ui.FrontPopup);
		Assert.Equal ("2", BadgeText (startPage.missionsButton));
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void TheDailyBonusOfANewDayGivesThePrizeOfTheStreak ()
	{
		TutorialsDone ();
		EncryptedPlayerPrefs.SetInt ("canShowDailyAfterTutorial", 1);
		// Yesterday was the second day in a row.
		EncryptedPlayerPrefs.SetUtcDate ("ldk", DateTime.UtcNow.AddDays (-1));
		EncryptedPlayerPrefs.SetInt ("dck", 2);
		EncryptedPlayerPrefs.SetInt ("dark", 2);
		BuildScene ();

		Assert.Equal (3, StrawberryDailyEventsManager.Instance.DaysInARow);
		Assert.Equal ("DailyBonusPopup", ui.FrontPopup.name);
		UIDailyBonusPopup popup = ui.FrontPopup.GetComponent<UIDailyBonusPopup> ();
		Assert.Equal ("3", popup.tfDay.text);
		Assert.Equal ("250", popup.tfQuantity.text);

		int coins = StrawberryPersistentData.Instance.GetTotalCoins ();
		popup.transform.FindChild ("PopupElements/CollectButton").GetComponent<UIButton> ().Release ();
		Assert.Equal (coins + 250, StrawberryPersistentData.Instance.GetTotalCoins ());
		Assert.Null (ui.FrontPopup);
		Assert.False (StrawberryDailyEventsManager.Instance.DailyPopupHasToShow);

		// Once a day: the start page shown again the same day offers nothing (after its input lock, the missions and back).
		EngineLoop.AdvanceSeconds (0.5f);
		startPage.missionsButton.Release ();
		ui.FrontPopup.transform.FindChild ("TopPanel/BackButton").GetComponent<UIButton> ().Release ();
		Assert.Equal ("StartPage", ui.ActivePageName);
		Assert.Null (ui.FrontPopup);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void FeatsAndAchievementsProgressAndReachGooglePlay ()
	{
		TutorialsDone ();
		BuildScene ();
		StrawberryAchievements.Instance.AuthenticatePlayServices ();
		EngineLoop.Advance (2);

		// The run tracks each butterfly taken (StrawberryBonus): 2 of the 5 of the butterflies achievement.
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.TakeBoost, (int)StrawberryBonus.Type.Butterfly, 1, false);
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.TakeBoost, (int)StrawberryBonus.Type.Butterfly, 1, false);
		PlayGamesPlugin playGames = UnityEngine.Object.FindObjectOfType<PlayGamesPlugin> ();
		Assert.Equal (40.0, playGames.GetAchievementProgress ("CggI54XC8C0QAhAD"), 3);

		// Coins gathered in runs count for the coins achievement (UIRewardPage) and the day's coins mission (the run).
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.GatherCurrency, (int)StrawberryFeats.Currency.Coins, 500);
		Assert.Equal (100.0, playGames.GetAchievementProgress ("CggI54XC8C0QAhAB"), 3);
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.GatherCurrencyForMissions, (int)StrawberryFeats.Currency.Coins, 10);
		Assert.Equal (10, ActiveMissions ()[2].count);
		Assert.Equal (0.0, playGames.GetAchievementProgress ("CggI54XC8C0QAhAA"), 3);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void TheFirstRunTutorialsEndWithGoodLuckThenTheEndPopupThenTheDailyBonus ()
	{
		// The cook lab's tutorial is over; the run's and the stickers' are not.
		EncryptedPlayerPrefs.SetInt ("firstTimeTutorial", 1);
		EncryptedPlayerPrefs.SetInt ("cooklabTutorialActive", 1);
		BuildScene ();
		TorroVex.StrawberryTutorialManager tutorial = Manager<TorroVex.StrawberryTutorialManager>.Get ();
		// The player takes no part but her inputs here: she doesn't run.
		GameObject playerObject = new GameObject ("Player");
		playerObject.SetActive (false);
		StrawberryGame.Instance.player = playerObject.AddComponent<StrawberryPlayer> ();
		StrawberryGame.Instance.player.enabled = false;
		playerObject.GetComponent<StrawberryCharacter> ().enabled = false;
		playerObject.SetActive (true);

		// The first session's bonus waits for the tutorials; only the play button shows, and one more run is asked for.
		Assert.True (StrawberryDailyEventsManager.Instance.DailyPopupHasToShow);
		Assert.False (startPage.missionsButton.gameObject.activeSelf);
		Assert.Equal ("OneMoreRunPopup", ui.FrontPopup.name);
		ui.PopPopup ();

		// The run's eighth swipe ends its tutorial (StrawberryPlayer): good luck a second later.
		tutorial.gameObject.SendMessage ("FinishIngameTutorial");
		Assert.False (tutorial.ingameTutorialActive);
		EngineLoop.AdvanceSeconds (0.5f);
		Assert.Null (ui.FrontPopup);
		EngineLoop.AdvanceSeconds (0.6f);
		Assert.Equal ("GoodLuckPopup", ui.FrontPopup.name);
		ui.FrontPopup.transform.FindChild ("TapToCloseButton").GetComponent<UIButton> ().Release ();
		Assert.Null (ui.FrontPopup);

		// The sticker book's tutorial ends: the end popup a second later.
		tutorial.FinishStickerTutorial ();
		EngineLoop.AdvanceSeconds (1.1f);
		Assert.Equal ("EndTutorialPopup", ui.FrontPopup.name);
		ui.PopPopup ();

		// The reward page allows the daily bonus once the tutorials are over; the start page offers it.
		tutorial.ShowDailyAfterTutorial ();
		ui.GoToPage ("MissionsPage");
		ui.GoBack ();
		Assert.Equal ("DailyBonusPopup", ui.FrontPopup.name);
		Assert.Equal ("1", ui.FrontPopup.GetComponent<UIDailyBonusPopup> ().tfDay.text);
		Assert.Equal ("", errors.ToString ());
	}
}
