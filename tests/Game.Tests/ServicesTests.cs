using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using TorroVex.Shop;
using Xunit;

/// <summary>
/// Analytics, ads and Google Play through the game's own scripts: the start page, the store's answer to
/// StrawberryGame, the feats' events reaching the achievements, the cloud manager on sign-in. The stand-ins
/// are only read or told what the player did (watched a video, paid).
/// </summary>
[Collection ("Engine")]
public class ServicesTests : IDisposable
{
	private readonly string dataPath;
	private readonly StringWriter errors = new StringWriter ();
	private readonly TextWriter standardError = Console.Error;
	private UIManager ui;
	private UIStartPage startPage;

	public ServicesTests ()
	{
		EngineLoop.Reset ();
		dataPath = Path.Combine (Path.GetTempPath (), "servicestests-" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dataPath);
		EngineLoop.PersistentDataPath = dataPath;
		Console.SetError (errors);
	}

	public void Dispose ()
	{
		EngineLoop.Reset ();
		Console.SetError (standardError);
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
		Add<UITextField> (button.transform, "notificationsBadge/text");
		Anim (button.transform.parent, button.name, "DailyBtCollectAnim");
		return button;
	}

	private static void Anim (Transform root, string path, string clipName)
	{
		if (At (root, path).GetComponent<Animation> () != null)
		{
			return;
		}
		AnimationClip clip = new AnimationClip ();
		clip.name = clipName;
		clip.length = 0.5f;
		Add<Animation> (root, path).AddClip (clip, clipName);
	}

	private static ParticleSystem Particles (Transform root, string path)
	{
		Add<ParticleSystemRenderer> (root, path);
		return Add<ParticleSystem> (root, path);
	}

	/// <summary>The managers, the services, the feats and the UI root with its start page; tutorials are over.</summary>
	private void BuildScene (bool withRewardPage = false)
	{
		foreach (string key in new string[] { "firstTimeTutorial", "cooklabTutorialActive", "ingameTutorialActive", "stickerTutorialActive" })
		{
			EncryptedPlayerPrefs.SetInt (key, 1);
		}
		Transform scene = new GameObject ("Scene").transform;
		scene.gameObject.SetActive (false);

		GameObject game = At (scene, "Game");
		foreach (Type type in new Type[] { typeof (TimeManager), typeof (SoundsManager), typeof (SessionsManager), typeof (StrawberryDailyEventsManager),
			typeof (StrawberryPersistentData), typeof (StrawberryCloudManager), typeof (StrawberryGame), typeof (StrawberryIngameSounds) })
		{
			game.AddComponent (type);
		}
		game.AddComponent<TorroVex.StrawberryTutorialManager> ().handPrefab = EngineLoop.MakePrefab (new GameObject ("Hand"));
		StrawberryShopItemsManager shop = game.AddComponent<StrawberryShopItemsManager> ();
		shop.allCharsBig = At (scene, "AllCharsBig").transform;
		shop.allCharsSmall = At (scene, "AllCharsSmall").transform;
		GameObject services = At (scene, "Services");
		foreach (Type type in new Type[] { typeof (StrawberryOmniataManager), typeof (StrawberryAppsFlyerManager), typeof (StrawberryChartboostManager), typeof (StrawberryCoinsServiceManager) })
		{
			services.AddComponent (type);
		}
		At (scene, "GooglePlay").AddComponent<GooglePlayServicesManager> ();
		GameObject feats = At (scene, "Feats");
		feats.AddComponent<StrawberryFeats> ();
		feats.AddComponent<StrawberryMissions> ();
		feats.AddComponent<StrawberryAchievements> ();
		At (scene, "DataLoader").AddComponent<StrawberryDataLoader> ();

		Transform root = At (scene, "UI").transform;
		ui = root.gameObject.AddComponent<UIManager> ();
		ui.uiCamera = Add<Camera> (root, "UICamera");
		root.gameObject.AddComponent<UIRoot> ();
		UIDatas datas = root.gameObject.AddComponent<UIDatas> ();
		datas.fruitSprites = new Sprite[Enum.GetValues (typeof (FruitType)).Length];
		datas.missionIcons = new Sprite[Enum.GetValues (typeof (StrawberryMissions.Class)).Length];
		BuildStartPage (root);
		if (withRewardPage)
		{
			BuildRunEnd (scene, root);
		}

		scene.gameObject.SetActive (true);
		EngineLoop.Advance (2);
	}

	private void BuildStartPage (Transform root)
	{
		GameObject page = At (root, "StartPage");
		page.AddComponent<UIPage> ();
		Transform t = page.transform;
		startPage = page.AddComponent<UIStartPage> ();
		startPage.cookbookButton = Button (t, "DownAnchor/CookbookButton", page, "Signal_OnCakesButtonRelease");
		startPage.shopButton = Button (t, "DownAnchor/ShopButton", page, "Signal_OnShopButtonRelease");
		startPage.stickerBookButton = Button (t, "DownAnchor/StickerBookButton", page, "Signal_OnStickerBookButtonRelease");
		startPage.videoButton = Button (t, "DownAnchor/VideoAnchor/VideoButton", page, "Signal_OnFreeCoinsButtonRelease").gameObject;
		Anim (t, "DownAnchor/VideoAnchor", "DailyBtCollectAnim");
		startPage.missionsButton = Button (t, "TopLeftAnchor/MissionsButton", page, "Signal_OnMissionsButtonRelease");
		startPage.norronorButton = Button (t, "TopLeftAnchor/NorronorButton", page, "Signal_OnNorronorButtonRelease");
		At (t, "TopLeftAnchor/NorronorButton/icon_moregames");
		At (t, "TopLeftAnchor/NorronorButton/icon_norronor");
		startPage.newsButton = Button (t, "TopLeftAnchor/NewsButton", page, "Signal_OnNewsButtonRelease");
		At (t, "TopLeftAnchor/NewsButton/icon_news");
		At (t, "TopLeftAnchor/NewsButton/icon_news_gh");
		startPage.highscoresButton = Button (t, "TopLeftAnchor/HighscoresButton", page, "Signal_OnHighscoresButtonRelease");
		startPage.inAppButton = Button (t, "TopRightAnchor/InAppButton", page, "Signal_OnInAppButtonRelease");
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

	/// <summary>What the reward page reads at the end of a run: the player, the run's managers and the page itself.</summary>
	private static void BuildRunEnd (Transform scene, Transform root)
	{
		GameObject game = At (scene, "Game");
		game.AddComponent<StrawberryStickersManager> ();
		game.AddComponent<StrawberryRecipesManager> ();
		game.AddComponent<StrawberryBoostsManager> ().boosts = new StrawberryBoostsManager.BoostData[0];
		game.AddComponent<BonusesManager> ().butterflyStripesEnd = EngineLoop.MakePrefab (new GameObject ("Stripes"));
		GameObject playerObject = At (scene, "Player");
		playerObject.tag = "Player";
		StrawberryPlayer player = playerObject.AddComponent<StrawberryPlayer> ();
		player.enabled = false;
		playerObject.GetComponent<StrawberryCharacter> ().enabled = false;
		playerObject.AddComponent<Animator> ();
		player.puppy = At (scene, "Puppy").AddComponent<StrawberryPuppy> ();
		player.puppy.enabled = false;
		game.GetComponent<StrawberryGame> ().player = player;

		GameObject page = At (root, "RewardPage");
		page.AddComponent<UIPage> ();
		UIRewardPage reward = page.AddComponent<UIRewardPage> ();
		Transform rows = At (page.transform, "RewardPopupElements").transform;
		Anim (page.transform, "RewardPopupElements", "strawberry_reward_anim");
		reward.elementsAnimation = rows.GetComponent<Animation> ();
		reward.rowsPanel = rows;
		foreach (string row in new string[] { "RewardRow1/tfCurrentMetersLabel", "RewardRow1/tfBestMetersLabel", "RewardRow1/tfCurrentMeters", "RewardRow1/tfBestMeters",
			"RewardRow2/tfCurrentFruits", "RewardRow3/tfCurrentCoins", "ScoreRow4/tfTotalFruits", "ScoreRow5/tfTotalCoins" })
		{
			Add<UITextField> (rows, row);
		}
		foreach (string icon in new string[] { "RewardRow2/FruitIcon", "RewardRow3/MoneyIcon1", "ScoreRow4/FruitIcon", "ScoreRow5/MoneyIcon" })
		{
			Add<SpriteRenderer> (rows, icon);
		}
		Anim (rows, "ScoreRow4/FruitIcon", "counter_inc");
		Anim (rows, "ScoreRow5/MoneyIcon", "counter_inc");
		Add<UINineSlice> (rows, "RewardPopupBGDown");
		Particles (rows, "Stars1");
		Transform buttons = At (page.transform, "RewardPopupButtons").transform;
		reward.playAgainButton = Button (buttons, "PlayAgainButton", page, "Signal_OnPlayAgainButtonRelease");
		reward.playAgainButtonPlants = new GameObject[] { At (buttons, "PlantLeft") };
		reward.shopButton = Button (buttons, "ShopButton", page, "Signal_OnShopButtonRelease");
		reward.homeButton = Button (buttons, "HomeButton", page, "Signal_OnHomeButtonRelease");
		reward.inAppButton = Button (buttons, "InAppButton", page, "Signal_OnInAppButtonRelease");
		reward.stickerbookButton = Button (buttons, "StickerbookButton", page, "Signal_OnStickerbookButtonRelease");
		reward.btCookbookBlink = Button (buttons, "CookbookButton", page, "Signal_OnCookLabButtonRelease").transform;
		reward.cakePanel = At (page.transform, "CakePanel").transform;
		reward.cakePlaceholder = At (reward.cakePanel, "CakePlaceholder").transform;
		reward.shopPanel = At (page.transform, "ShopPanel").transform;
	}

	private static Dictionary<string, string> LastEvent (string name)
	{
		List<UnitySdkOmniataImplementation.TrackedEvent> found = UnityEngine.Object.FindObjectOfType<UnitySdkOmniataImplementation> ().Find (name);
		Assert.NotEmpty (found);
		return found[found.Count - 1].parameters;
	}

	private static PlayGamesPlugin PlayGames
	{
		get { return UnityEngine.Object.FindObjectOfType<PlayGamesPlugin> (); }
	}
	#endregion

	[Fact]
	public void TheStartPageVisitIsTracked ()
	{
		BuildScene ();

		Assert.Equal ("StartPage", ui.ActivePageName);
		Assert.Equal ("start_page", LastEvent (OmniataIds.Evt_UiMenu)[OmniataIds.Param_Menu]);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void ARunsEndIsTrackedWithItsResults ()
	{
		BuildScene (true);
		StrawberryGame.Instance.StartGame (false);
		EngineLoop.Advance (2);
		StrawberryGame.Instance.QuitGame ();
		ui.GoToPage ("RewardPage");
		EngineLoop.Advance (2);

		Dictionary<string, string> run = LastEvent (OmniataIds.Evt_Run);
		Assert.Equal (StrawberryShopItemsManager.Instance.GetSelectedDress ().id, run[OmniataIds.Param_Character]);
		Assert.Equal ("0", run[OmniataIds.Param_DistanceCovered]);
		EngineLoop.SendApplicationPause (true);
		Assert.Equal ("1", LastEvent (OmniataIds.Evt_SessionEnd)[OmniataIds.Param_NumRuns]);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void AFreeCoinsVideoGivesItsCoinsOnlyWhenWatched ()
	{
		BuildScene ();
		StrawberryCoinsServiceManager coinsService = StrawberryCoinsServiceManager.Instance;
		AdNetwork ads = coinsService.GetComponent<AdNetwork> ();
		int coins = StrawberryPersistentData.Instance.GetTotalCoins ();
		EngineLoop.AdvanceSeconds (1f);
		Assert.True (startPage.videoButton.activeInHierarchy);

		startPage.videoButton.GetComponent<UIButton> ().Release ();
		Assert.True (ads.IsVideoPlaying);
		ads.FinishVideo (false);
		Assert.Equal (coins, StrawberryPersistentData.Instance.GetTotalCoins ());
		Assert.Equal ("0", LastEvent (OmniataIds.Evt_VideoAds)[OmniataIds.Param_VideoAdsCompleted]);

		startPage.videoButton.GetComponent<UIButton> ().Release ();
		ads.FinishVideo (true);
		Assert.Equal (coins + coinsService.freeCoinsPerVideo, StrawberryPersistentData.Instance.GetTotalCoins ());
		Dictionary<string, string> watched = LastEvent (OmniataIds.Evt_VideoAds);
		Assert.Equal ("1", watched[OmniataIds.Param_VideoAdsCompleted]);
		Assert.Equal (coinsService.freeCoinsPerVideo.ToString (), watched[OmniataIds.Param_Coins]);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void APaidPurchaseIsTrackedAndEndsInterstitials ()
	{
		BuildScene ();
		InAppUtils.SetProduct ("coins_small", "0,99 €", 0.99m, "EUR");
		Assert.False (StrawberryChartboostManager.Instance.IsPurchaser);

		// The game asks the store; the player pays.
		InAppUtils.PurchaseProduct ("coins_small");
		InAppUtils.CompletePendingPurchase (true);

		Dictionary<string, string> revenue = LastEvent (OmniataIds.Evt_Purchase);
		Assert.Equal ("coins_small", revenue[OmniataIds.Param_ProductId]);
		Assert.Equal ("EUR", revenue[OmniataIds.Param_CurrencyCode]);
		Assert.Equal ("" + 0.99m, revenue[OmniataIds.Param_Total]);
		UnitySdkAppsFlyerImplementation.TrackedEvent appsFlyer = UnityEngine.Object.FindObjectOfType<UnitySdkAppsFlyerImplementation> ().events[0];
		Assert.Equal ("InAppPurchase", appsFlyer.name);
		Assert.Equal ("EUR", appsFlyer.currencyCode);
		Assert.True (StrawberryChartboostManager.Instance.IsPurchaser);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void AchievementsReachPlayGamesAfterSignIn ()
	{
		BuildScene ();
		// The first achievement: one cupcake baked.
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.Bake, 0);
		Assert.Equal (0.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAA"));

		StrawberryAchievements.Instance.AuthenticatePlayServices ();

		Assert.True (GooglePlayServicesManager.Instance.IsLoggedIn);
		Assert.Equal (100.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAA"));
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void TheCloudSaveMovesToSavedGamesAndIsReadBack ()
	{
		BuildScene ();
		PlayGames.WriteCloudSave (Encoding.ASCII.GetBytes ("saved progress"));

		StrawberryAchievements.Instance.AuthenticatePlayServices ();
		Assert.True (StrawberryCloudManager.Instance.CloudRequestDone);
		Assert.Equal ("saved progress", PlayerPrefs.GetString ("__sync__", ""));
		GooglePlayServicesManager.Instance.DeleteCloudSave (deleted => Assert.True (deleted));

		// The next start reads it from the saved games.
		EngineLoop.Reset ();
		BuildScene ();
		PlayerPrefs.DeleteKey ("__sync__");
		StrawberryAchievements.Instance.AuthenticatePlayServices ();
		Assert.True (StrawberryCloudManager.Instance.iCloudIsEnabled);
		Assert.Equal ("saved progress", PlayerPrefs.GetString ("__sync__", ""));
		Assert.Equal ("", errors.ToString ());
	}
}
