// Stands in for the UI half of the main scene (built in code, since scenes and prefabs are not written): the UI
// root with the UIManager, its camera, and every page and popup with the children, inspector values and button
// signals their scripts use.
using System;
using TorroVex;
using TorroVex.Shop;
using UnityEngine;
using static SceneKit;

/// <summary>
/// Builds the whole UI tree in code: every page and popup is a child of one root, found by path,
/// with its script fields and button targets wired before the root is activated.
/// </summary>
public static class UIScene
{
	/// <summary>
	/// What Build hands back: the UI root, its UIManager, the UI camera and the in-game page.
	/// </summary>
	public sealed class Objects
	{
		public GameObject root;
		public UIManager ui;
		public Camera camera;
		public UIIngamePage ingamePage;
	}

	/// <summary>Builds the UI under an inactive root, then activates it. The run half must exist already.</summary>
	public static Objects Build ()
	{
		GameObject root = new GameObject ("UIRoot");
		// Everything below is built under this inactive root, so no UI script's Awake runs until
		// the root is activated at the end of Build, after all fields are set.
		root.SetActive (false);
		Transform t = root.transform;
		UIManager ui = root.AddComponent<UIManager> ();
		UIRoot uiRoot = root.AddComponent<UIRoot> ();
		BlankClips (root.GetComponent<StrawberryInterfaceSounds> ());
		root.AddComponent<LogicAreaManager> ();
		root.AddComponent<UIDecorationsManager> ();
		// Fills UIDatas with placeholder sprites and prefabs sized by the game's enums.
		Datas (root.AddComponent<UIDatas> ());

		Camera camera = Add<Camera> (t, "UICamera");
		// An orthographic size of 5 shows 10 world units from top to bottom, from y -5 to y 5. At
		// z -10 the camera sits in front of the UI, which is built near z 0.
		camera.orthographic = true;
		camera.orthographicSize = 5f;
		camera.transform.position = new Vector3 (0f, 0f, -10f);
		ui.uiCamera = camera;

		// Pages are built in a fixed order. MissionsPage must be built before MissionsPopup,
		// because the popup's back button is wired to the page object that MissionsPage returns.
		StartPage (t);
		UIIngamePage ingame = IngamePage (t);
		// The in-game mission panels hang from the UI root rather than from a page, and UIRoot
		// holds the reference to them.
		uiRoot.ingameMissionPanels = IngameMissionsPanel (t);
		// Flash returns the flash component; its fx is the particle system at the child path
		// "SaveMeFlash/Fx" under the same root.
		Flash<UISaveMeFlash> (t, "SaveMeFlash", "AnimEvent_OnSaveMe").fx = Particles (t, "SaveMeFlash/Fx");
		Flash<UIGoToStickerBookFlash> (t, "GoToStickerBookFlash", "AnimEvent_OnJumpToStickerBook").fx = Particles (t, "GoToStickerBookFlash/Fx");
		RewardPage (t);
		ShopPage (t);
		InAppPage (t);
		StickerBookPage (t);
		StickerPacksPage (t);
		CookCategoriesPage (t);
		CookBookPage (t);
		CookLabPage (t);
		GameObject missionsPage = MissionsPage (t);

		PausePopup (t);
		WarningPopup (t);
		HelpPopup (t);
		OptionsPopup (t);
		CreditsPopup (t);
		SaveMePopup (t);
		CakeNotification (t, "NotifyCakeAvail");
		CakeNotification (t, "NotifyCakeAlmostAvail");
		CompleteMissionsPopup (t);
		MissionCompletedNotification (t);
		NewRecordNotification (t);
		MissionsPopup (t, missionsPage);
		GameObject saveMeInApp = Popup (t, "SaveMeInAppPopup", typeof (UISaveMeInAppPopup));
		// When this popup shows, its onShow signal calls Signal_OnShopPopup on the popup's own
		// object.
		saveMeInApp.GetComponent<UIPopup> ().onShow.AddTarget (saveMeInApp, "Signal_OnShopPopup");
		PageCompletedPopup (t);
		DecorationsNotification (t);
		EndTutorialPopup (t);
		SalePopup (t);
		GoToInAppPopup (t);
		GoToShopPopup (t);
		UnlockedPopup (t);
		DailyBonusPopup (t);
		// NotificationPopup passes null for both text codes, unlike the three generic popups after
		// it, which get fixed title and description codes.
		GenericPopup (t, "NotificationPopup", null, null);
		GenericPopup (t, "GoodLuckPopup", "popup_good_luck_title", "popup_good_luck_descr");
		GenericPopup (t, "NoMoreAdsPopup", "popup_no_more_ads_title", "popup_no_more_ads_descr");
		GenericPopup (t, "OneMoreRunPopup", "popup_one_more_run_title", "popup_one_more_run_descr");
		// Built last. RateItPopup reads RateItManager.Instance, so the run half, whose Services
		// object carries RateItManager, must already be built, as the summary on Build requires.
		RateItPopup (t);

		// Activating the root runs Awake on every UI script beneath it at once, after every
		// reference has been assigned.
		root.SetActive (true);
		return new Objects { root = root, ui = ui, camera = camera, ingamePage = ingame };
	}

	static GameObject Page (Transform root, string name, LogicAreaManager.LogicArea area, params Type[] scripts)
	{
		// The page object gets UIPage first. The second Child call with the same name adds the
		// page's own scripts to that same object, which is why callers can read their script from
		// the returned page with GetComponent.
		GameObject page = Child (root, name, typeof (UIPage));
		Child (root, name, scripts);
		// Offgame pages get no UILogicArea. Ingame, Shop, Stickers and Cakes pages each get one
		// that records their area.
		if (area != LogicAreaManager.LogicArea.Offgame)
		{
			page.AddComponent<UILogicArea> ().pageLogicArea = area;
		}
		return page;
	}

	static GameObject Popup (Transform root, string name, params Type[] scripts)
	{
		// Same pattern as Page: UIPopup first, then the popup's own scripts on the same object,
		// with no logic area.
		GameObject popup = Child (root, name, typeof (UIPopup));
		Child (root, name, scripts);
		return popup;
	}

	/// <summary>A button with a hidden count badge and the pulse clip that UIRoot.BounceInappButton and the pages play.</summary>
	static UIButton Badge (UIButton button)
	{
		// Makes the badge text at notificationsBadge/text, then hides its parent, the badge
		// itself, so the count starts invisible.
		Text (button.transform, "notificationsBadge/text").transform.parent.gameObject.SetActive (false);
		// The empty path plays the looping DailyBtCollectAnim clip on the button's own object.
		Anim (button.transform, "", 1f, WrapMode.Loop, "DailyBtCollectAnim");
		return button;
	}

	static UIMissionPanel MissionPanel (Transform parent, string path)
	{
		// Builds one mission panel at path and fills every text, background, check and icon field
		// its script reads; the rays transform sits under the prize icon.
		UIMissionPanel p = Add<UIMissionPanel> (parent, path);
		Transform t = p.transform;
		p.tfDescription = Text (t, "tfDescription");
		p.tfLeft = Text (t, "tfLeft");
		p.tfTotal = Text (t, "tfTotal");
		p.tfPartial = Text (t, "tfPartial");
		p.bgActive = Sprite (t, "bgActive").gameObject;
		p.bgComplete = Sprite (t, "bgComplete").gameObject;
		p.check = Sprite (t, "check").gameObject;
		p.Icon = Sprite (t, "Icon");
		p.prizeIcon = Sprite (t, "PrizeIcon");
		p.rays = Sprite (t, "PrizeIcon/rays").transform;
		return p;
	}

	/// <summary>
	/// Makes a one-axis scroller whose scroll area is centred on its origin. A vertical one covers
	/// x -3 to 3 and y -4 to 4; a horizontal one covers x -3 to 3 and y -1.5 to 1.5.
	/// </summary>
	static UIScroller Scroller (Transform parent, string path, bool vertical, Vector2 snapSpace)
	{
		UIScroller s = Add<UIScroller> (parent, path);
		// The scroller gets an offsetNode child.
		Child (s.transform, "offsetNode");
		s.scrollArea = vertical ? new Rect (-3f, -4f, 6f, 8f) : new Rect (-3f, -1.5f, 6f, 3f);
		// Dragging scrolls along the scroller's own axis only: the x axis for horizontal
		// scrollers, the y axis for vertical ones.
		s.xDragSets = vertical ? UIScroller.DragActions.None : UIScroller.DragActions.DragScroll;
		s.yDragSets = vertical ? UIScroller.DragActions.DragScroll : UIScroller.DragActions.None;
		// snapSpace is the snap step, such as 1.5 units along x for the shop's element scroller or
		// 0.9 along y for the boost list; Vector2.zero is passed by the in-app and recipe
		// scrollers.
		s.snapSpace = snapSpace;
		return s;
	}

	/// <summary>A flash over the UI that a clip plays once, sending function half way.</summary>
	static T Flash<T> (Transform root, string name, string function) where T : Component
	{
		// The flash's object carries a SpriteRenderer and the flash script T.
		T flash = Child (root, name, typeof (SpriteRenderer), typeof (T)).GetComponent<T> ();
		// The clip is named after the object (SaveMeFlash gives SaveMeFlashAnim), and the event at
		// 0.5 s calls function on the flash's object.
		Anim (root, name, 1f, name + "Anim").clip.AddEvent (new AnimationEvent { time = 0.5f, functionName = function });
		return flash;
	}

	static void Datas (UIDatas datas)
	{
		// Every per-fruit array has one entry for each FruitType value, so adding a fruit to the
		// enum grows all of them; with n values the special icons run from fruitIcoSpecial0 to
		// fruitIcoSpecial(n-1).
		int fruits = Enum.GetValues (typeof (FruitType)).Length;
		datas.fruitSprites = BlankSprites ("fruit", fruits);
		datas.charSpriteIcons = BlankSprites ("char", fruits);
		datas.puppySpriteIcons = BlankSprites ("puppy", fruits);
		datas.fruitIcoSpecials = new GameObject[fruits];
		for (int i = 0; i < fruits; i++)
		{
			datas.fruitIcoSpecials[i] = Prefab ("fruitIcoSpecial" + i, typeof (SpriteRenderer));
		}
		// One mission icon for each StrawberryMissions.Class value, in enum order.
		datas.missionIcons = BlankSprites ("mission", Enum.GetValues (typeof (StrawberryMissions.Class)).Length);
		datas.bonusCoinSpecialIco = BlankSprite ("bonusCoinSpecial");
	}

	// --------------------------------------------------------------------
	// pages
	// --------------------------------------------------------------------

	static void StartPage (Transform root)
	{
		// The start page is Offgame, so Page gives it no UILogicArea.
		GameObject g = Page (root, "StartPage", LogicAreaManager.LogicArea.Offgame, typeof (UIStartPage));
		UIStartPage p = g.GetComponent<UIStartPage> ();
		Transform t = g.transform;
		// Each Button call wires a release signal to a handler on the page object g, named by the
		// last argument.
		Button (t, "DownAnchor/PlayButton", g, "Signal_OnPlayRelease");
		p.cookbookButton = Button (t, "DownAnchor/CookbookButton", g, "Signal_OnCakesButtonRelease");
		p.shopButton = Button (t, "DownAnchor/ShopButton", g, "Signal_OnShopButtonRelease");
		p.stickerBookButton = Badge (Button (t, "DownAnchor/StickerBookButton", g, "Signal_OnStickerBookButtonRelease"));
		// The page keeps the video button's GameObject, while the pulse clip plays on its anchor.
		p.videoButton = Button (t, "DownAnchor/VideoButtonAnchor/VideoButton", g, "Signal_OnFreeCoinsButtonRelease").gameObject;
		Anim (t, "DownAnchor/VideoButtonAnchor", 1f, "DailyBtCollectAnim");
		p.missionsButton = Badge (Button (t, "TopLeftAnchor/MissionsButton", g, "Signal_OnMissionsButtonRelease"));
		p.norronorButton = Button (t, "TopLeftAnchor/NorronorButton", g, "Signal_OnNorronorButtonRelease");
		Sprite (t, "TopLeftAnchor/NorronorButton/icon_moregames");
		Sprite (t, "TopLeftAnchor/NorronorButton/icon_norronor");
		p.newsButton = Badge (Button (t, "TopLeftAnchor/NewsButton", g, "Signal_OnNewsButtonRelease"));
		Sprite (t, "TopLeftAnchor/NewsButton/icon_news");
		Sprite (t, "TopLeftAnchor/NewsButton/icon_news_gh");
		p.highscoresButton = Button (t, "TopLeftAnchor/HighscoresButton", g, "Signal_OnHighscoresButtonRelease");
		p.inAppButton = Badge (Button (t, "TopRightAnchor/InAppButton", g, "Signal_OnInAppButtonRelease"));
		p.optionsButton = Button (t, "TopRightAnchor/OptionsButton", g, "Signal_OnOptionsButtonRelease");
		p.helpButton = Button (t, "TopRightAnchor/HelpButton", g, "Signal_OnHelpRelease");
		p.languageSelector = Add<UILanguageSelector> (t, "TopRightAnchor/LanguageSelector");
		// The flag button signals the language selector's own object, not the page.
		Button (p.languageSelector.transform, "FlagButton", p.languageSelector.gameObject, "OnFlagClick");

		Child (t, "SpotsBG");
		Anim (t, "TopCenterAnchor/Background/animation_title", 1f, "strawberry_title_anim");
		// A sorting order of 5 draws the characters above sprites left at the default order of 0.
		Sprite (t, "CenterAnchor/Characters").sortingOrder = 5;
		p.fxStarsLeft = Particles (t, "CenterAnchor/FxStarsLeft");
		p.fxStarsRight = Particles (t, "CenterAnchor/FxStarsRight");
		p.fxStarsBottomLeft = Particles (t, "CenterAnchor/FxStarsBottomLeft");
		p.fxStarsBottomRight = Particles (t, "CenterAnchor/FxStarsBottomRight");
		p.AGLogo = Sprite (t, "DownAnchor/AGLogo").gameObject;
	}

	static UIIngamePage IngamePage (Transform root)
	{
		// Ingame area, so this page gets a UILogicArea.
		GameObject g = Page (root, "IngamePage", LogicAreaManager.LogicArea.Ingame, typeof (UIIngamePage));
		UIIngamePage p = g.GetComponent<UIIngamePage> ();
		Transform t = g.transform;
		p.topRightAnchor = Child (t, "TopRightAnchor").transform;
		// The step and score counters each pulse with a 0.3 s clip on their own anchor object.
		Anim (p.topRightAnchor, "Steps", 0.3f, "meters_inc");
		Text (p.topRightAnchor, "Steps/tfValue");
		p.topLeftAnchor = Child (t, "TopLeftAnchor").transform;
		Anim (p.topLeftAnchor, "Score", 0.3f, "counter_inc");
		p.tfScore = Text (p.topLeftAnchor, "Score/tfScore");
		p.fruitIcon = Sprite (p.topLeftAnchor, "Score/ScoreIcon");
		Anim (p.topLeftAnchor, "Coins", 0.3f, "counter_inc");
		p.tfCoins = Text (p.topLeftAnchor, "Coins/tfCoins");
		Sprite (p.topLeftAnchor, "Coins/CoinsIcon");
		p.pauseButton = Button (t, "PauseButton", g, "Signal_OnPauseRelease");
		Sprite (t, "Loading");
		p.countdown = Add<UICountdown> (t, "Countdown");
		p.countdown.textField = Text (p.countdown.transform, "tfCount");
		// countDownObj is the same object as countdown, kept as a GameObject so it can be switched
		// on and off; it starts hidden.
		p.countDownObj = p.countdown.gameObject;
		p.countDownObj.SetActive (false);
		// Returned so that Build can hand it back in Objects.
		return p;
	}

	/// <summary>The mission panels shown over the in-game page (a child of the UI root, not a page).</summary>
	static UIIngameMissionsPanel IngameMissionsPanel (Transform root)
	{
		// Added straight under the UI root, at the same level as the pages.
		UIIngameMissionsPanel p = Add<UIIngameMissionsPanel> (root, "IngameMissionsPanel");
		Transform t = p.transform;
		// The animation sits on the panel's own object. ClampForever holds the last frame of the
		// enter or exit clip once it ends.
		p.panelAnim = Anim (root, "IngameMissionsPanel", 0.5f, WrapMode.ClampForever, "GameMissionPanelAnimEnter", "GameMissionPanelAnimExit");
		// Exactly three mission panels, in the order MissionPanel1 to MissionPanel3.
		p.missionsPanels = new UIMissionPanel[] { MissionPanel (t, "MissionPanel1"), MissionPanel (t, "MissionPanel2"), MissionPanel (t, "MissionPanel3") };
		p.packsAnchorAnim = Anim (t, "PacksAnchor", 0.5f, "stickerPackFruitsPanelEnter", "stickerPackFruitsPanelExit");
		p.tfPacks = Text (t, "PacksAnchor/tfPacks");
		Sprite (t, "PacksAnchor/PacksIcon");
		p.missionCompletedFX = Particles (t, "MissionCompletedFX");
		p.CoinsSprite = BlankSprite ("CoinsSprite");
		p.PacketSprite = BlankSprite ("PacketSprite");
		p.PackIconSprite = BlankSprite ("PackIconSprite");
		return p;
	}

	static GameObject MissionsPage (Transform root)
	{
		GameObject g = Page (root, "MissionsPage", LogicAreaManager.LogicArea.Offgame, typeof (UIMissionsPage));
		UIMissionsPage p = g.GetComponent<UIMissionsPage> ();
		// One Animation holds three clips: enter, exit and the counter pulse.
		p.counterAnim = Anim (g.transform, "CounterAnchor", 0.5f, "stickerPackFruitsPanelEnter", "stickerPackFruitsPanelExit", "counter_inc");
		p.tfCounter = Text (g.transform, "CounterAnchor/tfCounter");
		Sprite (g.transform, "CounterAnchor/CounterIcon");
		// Returned so that MissionsPopup can point its back button at this page.
		return g;
	}

	static void RewardPage (Transform root)
	{
		GameObject g = Page (root, "RewardPage", LogicAreaManager.LogicArea.Offgame, typeof (UIRewardPage));
		UIRewardPage p = g.GetComponent<UIRewardPage> ();
		Transform t = g.transform;
		// The rows panel is the same object as the elements animation, so every row built below
		// moves with that animation.
		p.elementsAnimation = Add<Animation> (t, "RewardPopupElements");
		p.rowsPanel = p.elementsAnimation.transform;
		foreach (string row in new string[] { "RewardRow1/tfCurrentMetersLabel", "RewardRow1/tfBestMetersLabel", "RewardRow1/tfCurrentMeters", "RewardRow1/tfBestMeters",
			"RewardRow2/tfCurrentFruits", "RewardRow3/tfCurrentCoins", "ScoreRow4/tfTotalFruits", "ScoreRow5/tfTotalCoins" })
		{
			Text (p.rowsPanel, row);
		}
		Sprite (p.rowsPanel, "RewardRow2/FruitIcon");
		Sprite (p.rowsPanel, "RewardRow3/MoneyIcon1");
		// The icon object gets the counter pulse clip first, then a SpriteRenderer on the same
		// object.
		Anim (p.rowsPanel, "ScoreRow4/FruitIcon", 0.3f, "counter_inc").gameObject.AddComponent<SpriteRenderer> ();
		Anim (p.rowsPanel, "ScoreRow5/MoneyIcon", 0.3f, "counter_inc").gameObject.AddComponent<SpriteRenderer> ();
		NineSlice (p.rowsPanel, "RewardPopupBGDown", 5f, 6f);
		Particles (p.rowsPanel, "Stars1");
		Particles (p.rowsPanel, "Stars2");

		Transform buttons = Child (t, "RewardPopupButtons").transform;
		p.playAgainButton = Button (buttons, "PlayAgainButton", g, "Signal_OnPlayAgainButtonRelease");
		// Two plant sprites that flank the play-again button.
		p.playAgainButtonPlants = new GameObject[] { Sprite (buttons, "PlantLeft").gameObject, Sprite (buttons, "PlantRight").gameObject };
		p.shopButton = Button (buttons, "ShopButton", g, "Signal_OnShopButtonRelease");
		p.homeButton = Button (buttons, "HomeButton", g, "Signal_OnHomeButtonRelease");
		p.inAppButton = Badge (Button (buttons, "InAppButton", g, "Signal_OnInAppButtonRelease"));
		p.stickerbookButton = Badge (Button (buttons, "StickerbookButton", g, "Signal_OnStickerbookButtonRelease"));
		// The page keeps only this button's transform, as btCookbookBlink.
		p.btCookbookBlink = Button (buttons, "CookbookButton", g, "Signal_OnCookLabButtonRelease").transform;

		p.cakePanel = Child (t, "CakePanel").transform;
		// The cake and shop panels start at the same local position, 8 units to the right of the
		// page's origin.
		p.cakePanel.localPosition = new Vector3 (8f, 0f, 0f);
		Text (p.cakePanel, "CakePopupElements/tfTitle");
		Text (p.cakePanel, "CakePopupElements/tfDescription");
		Button (p.cakePanel, "CakePopupElements/CakeButton", g, "Signal_OnCakeButtonRelease");
		p.cakePlaceholder = Child (p.cakePanel, "CakePlaceholder").transform;
		p.shopPanel = Child (t, "ShopPanel").transform;
		p.shopPanel.localPosition = new Vector3 (8f, 0f, 0f);
		Sprite (p.shopPanel, "Shop");
		Sprite (p.shopPanel, "Packs");
		Text (p.shopPanel, "ShopPopupElements/tfTitle");
		Text (p.shopPanel, "ShopPopupElements/tfDescription");
		Sprite (p.shopPanel, "ShopPopupElements/suitcase");
		Sprite (p.shopPanel, "ShopPopupElements/boost_reward");
		Sprite (p.shopPanel, "ShopPopupElements/packs");
	}

	static void ShopPage (Transform root)
	{
		// Shop area, so this page gets a UILogicArea.
		GameObject g = Page (root, "ShopPage", LogicAreaManager.LogicArea.Shop, typeof (UIShopPage));
		UIShopPage p = g.GetComponent<UIShopPage> ();
		Transform t = g.transform;
		Button (t, "TopLeftAnchor/BackButton", g, "Signal_OnBackButtonRelease");
		Text (t, "TopRightAnchor/CoinsElements/tfCoins");
		Button (t, "TopRightAnchor/CoinsElements/PlusButton", g, "Signal_OnMoreCoinsRelease");
		Button (t, "TopRightAnchor/FreeCoinsButton", g, "Signal_OnFreeCoinsButtonRelease");
		Sprite (t, "TopRightAnchor/FruitsElements/FruitIcon");
		Text (t, "TopRightAnchor/FruitsElements/tfFruits");
		Text (t, "TopCenterAnchor/tfItemName");
		Text (t, "TopCenterAnchor/tfItemAllChars");

		Transform center = Child (t, "ShopElements/CenterAnchor").transform;
		Button (t, "ShopElements/LeftAnchor/LeftButton", g, "Signal_OnLeftRelease");
		Button (t, "ShopElements/RightAnchor/RightButton", g, "Signal_OnRightRelease");
		// Each buy button gets a buttonText child on its own transform.
		Text (Button (center, "BuyButton", g, "Signal_OnBuyRelease").transform, "buttonText");
		Sprite (center, "BuyButton/Icon");
		Button (center, "DisabledBuyButton", g, "Signal_DisabledBuyButtonRelease");
		Button (center, "PlayButton", g, "Signal_OnPlayRelease");
		Text (Button (center, "BuyAllCharsButton", g, "Signal_BuyAllCharsButtonRelease").transform, "buttonText");
		Text (Button (center, "BuyInAppCharButton", g, "Signal_BuyInAppCharButtonRelease").transform, "buttonText");
		Particles (center, "FxUIStars/Stars1");
		Particles (center, "FxUIStars/Stars2");
		Particles (center, "ChangeButtonPoof");
		// This group holds a second Buy button and a second in-app character button, which send
		// the same signals as the ones directly under the centre anchor.
		p.BuyButtonsGroup = Child (center, "BuyButtonsGroup");
		Text (Button (p.BuyButtonsGroup.transform, "BuyButton", g, "Signal_OnBuyRelease").transform, "buttonText");
		Text (Button (p.BuyButtonsGroup.transform, "BuyInAppCharButton", g, "Signal_BuyInAppCharButtonRelease").transform, "buttonText");
		p.BuyCharAndPuppyObj = Button (center, "BuyCharAndPuppyButton", g, "Signal_BuyInAppPuppyAndCharButtonRelease").gameObject;
		Text (p.BuyCharAndPuppyObj.transform, "tfPrice");
		Sprite (p.BuyCharAndPuppyObj.transform, "charIcon");
		Sprite (p.BuyCharAndPuppyObj.transform, "puppyIcon");
		p.newTagBigIcon = Sprite (center, "NewTagBig").gameObject;
		p.magnet = Sprite (center, "Magnet").gameObject;
		p.puppiesBaloon = Sprite (t, "ShopElements/PuppiesBaloon").gameObject;
		p.tfPuppiesAbility = Text (t, "ShopElements/PuppiesBaloon/tfAbility");
		p.charIcon = Sprite (t, "ShopElements/PuppiesBaloon/CharIcon");
		p.boxesBaloon = Sprite (t, "ShopElements/BoxesBaloon").transform;
		Sprite (p.boxesBaloon, "FruitIcon");
		Text (p.boxesBaloon, "FruitPrizeText");

		// The horizontal element scroller snaps every 1.5 units along x and reports snap changes
		// and clicks to the shop page.
		UIScroller elements = Scroller (t, "ShopElementsDA/ElementsScroller", false, new Vector2 (1.5f, 0f));
		elements.onSnapXChanged.AddTarget (g, "Signal_ElementsScrollerSnapXChanged");
		elements.onClick.AddTarget (g, "Signal_ScrollerOnClick");
		// The boost list scrolls vertically with a 0.9-unit snap.
		Scroller (t, "BoostPageElements/BoostScroller", true, new Vector2 (0f, 0.9f));
		Sprite (t, "BoostPageElements/scrollbar");
		p.boostObjectPrefab = Prefab ("BoostObject", typeof (UIBoostObject));
		NineSlice (p.boostObjectPrefab.transform, "", 5f, 1.2f);
		UIBoostObject boost = p.boostObjectPrefab.GetComponent<UIBoostObject> ();
		boost.tfName = Text (boost.transform, "tfName");
		boost.tfDescription = Text (boost.transform, "tfDescription");
		boost.tfLevel = Text (boost.transform, "tfLevel");
		boost.tfPrice = Text (boost.transform, "tfPrice");
		// The upgrade button is made through the overload that takes no target.
		boost.upgradeButton = Button (boost.transform, "UpgradeButton");

		Transform toggle = Child (t, "DownAnchor/ShopToggle", typeof (UIToggleButton)).transform;
		// Both arrays are indexed in step: slot i holds ShopButton(i+1) and the NewIcon under it,
		// so slot 0 is ShopButton1.
		p.buttonsInToggle = new UIButton[4];
		p.newIcons = new GameObject[4];
		for (int i = 0; i < 4; i++)
		{
			p.buttonsInToggle[i] = Button (toggle, "ShopButton" + (i + 1), g, "Signal_OnChangePage");
			p.newIcons[i] = Sprite (p.buttonsInToggle[i].transform, "NewIcon").gameObject;
		}
		// The new-clothes icon sits under ShopButton1, the same object as buttonsInToggle[0].
		p.iconNewClothes = Sprite (toggle, "ShopButton1/IconNewClothes").gameObject;
		Child (t, "DownAnchor/ShopToggle_web");

		p.loadingWidget = Child (t, "LoadingWidget", typeof (SpriteRenderer), typeof (Animator));
		p.fingerParticles = Particles (t, "FingerParticles");
		p.newTagPrefab = Prefab ("NewTag", typeof (SpriteRenderer));
		p.comingSoonObj = Prefab ("ComingSoonTag", typeof (SpriteRenderer));
		Text (p.comingSoonObj.transform, "ComingSoonText");
	}

	static void InAppPage (Transform root)
	{
		// Shop area, as on the shop page.
		GameObject g = Page (root, "InAppPage", LogicAreaManager.LogicArea.Shop, typeof (UIInAppPage));
		UIInAppPage p = g.GetComponent<UIInAppPage> ();
		Transform t = g.transform;
		Button (t, "TopLeftAnchor/BackButton", g, "Signal_OnBackButtonRelease");
		Child (t, "TopRightAnchor/CoinsElements/PlusButton");
		Text (t, "TopRightAnchor/CoinsElements/tfCoins");
		p.tfPacks = Text (t, "PacksCounter/tfPacks");
		Child (t, "InAppToggle", typeof (UIToggleButton));
		// InAppButton1 to InAppButton4 all send one signal, so the page handles every section
		// change in a single handler.
		for (int i = 1; i <= 4; i++)
		{
			Button (t, "InAppToggle/InAppButton" + i, g, "Signal_OnChangeInAppSection");
		}
		foreach (string name in new string[] { "InAppScrollerChars", "InAppScroller", "InAppScrollerStickers", "InAppScrollerPuppies" })
		{
			// Four vertical scrollers with no snap step, each raised 2 units.
			Scroller (t, name, true, Vector2.zero).transform.localPosition = new Vector3 (0f, 2f, 0f);
		}
		// One button prefab for each offer size. The big Premium prefab also gets a BG nine-slice
		// and a hidden BGRed sprite.
		p.BigInAppButtonPrefab = InAppButtonPrefab ("BigInAppButton", UIInAppObject.InAppButtonType.Premium);
		NineSlice (p.BigInAppButtonPrefab.transform, "BG", 5f, 2f);
		Sprite (p.BigInAppButtonPrefab.transform, "BGRed").gameObject.SetActive (false);
		p.CharInAppButtonPrefab = InAppButtonPrefab ("CharInAppButton", UIInAppObject.InAppButtonType.Character);
		p.MedInAppButtonPrefab = InAppButtonPrefab ("MedInAppButton", UIInAppObject.InAppButtonType.Pack);
		p.InAppButtonPrefab = InAppButtonPrefab ("InAppButton", UIInAppObject.InAppButtonType.Small);

		// Offer lists per section. The Mistery entry has an empty id, which InApp turns into the
		// "mistery" icon; the two booleans are bestValue and coinsBuyable.
		p.inAppsChars = new UIInAppPage.InAppData[] {
			InApp (UIInAppObject.InAppButtonType.Premium, "purchase_all_chars", FruitType.Strawberry, true, false),
			InApp (UIInAppObject.InAppButtonType.Character, "pack_char_orange", FruitType.Orange, false, false),
			InApp (UIInAppObject.InAppButtonType.Character, "pack_char_cherry", FruitType.Cherry, false, false),
			InApp (UIInAppObject.InAppButtonType.Mistery, "", FruitType.Strawberry, false, false) };
		p.inAppsCoins = new UIInAppPage.InAppData[] {
			InApp (UIInAppObject.InAppButtonType.Small, "coins_small", FruitType.Strawberry, false, false),
			InApp (UIInAppObject.InAppButtonType.Small, "coins_big", FruitType.Strawberry, true, false) };
		p.inAppsStickerPacks = new UIInAppPage.InAppData[] {
			InApp (UIInAppObject.InAppButtonType.Pack, "stickerpacks_small", FruitType.Strawberry, false, true),
			InApp (UIInAppObject.InAppButtonType.SpecialPack, "stickerpacks_big", FruitType.Strawberry, true, false) };
		p.inAppsPuppy = new UIInAppPage.InAppData[] {
			InApp (UIInAppObject.InAppButtonType.Puppy, "pack_puppy_orange", FruitType.Orange, false, false),
			InApp (UIInAppObject.InAppButtonType.Puppy, "pack_puppy_cherry", FruitType.Cherry, false, false) };
		p.inAppsPuppyAndChars = new UIInAppPage.InAppData[] {
			InApp (UIInAppObject.InAppButtonType.PuppyAndChar, "pack_char_puppy_orange", FruitType.Orange, false, false),
			InApp (UIInAppObject.InAppButtonType.PuppyAndChar, "pack_char_puppy_cherry", FruitType.Cherry, false, false) };
	}

	static UIInAppPage.InAppData InApp (UIInAppObject.InAppButtonType type, string id, FruitType fruit, bool bestValue, bool coinsBuyable)
	{
		// The icon sprite is named after the id, so "coins_small" gives the sprite "coins_small";
		// only an empty id falls back to "mistery".
		return new UIInAppPage.InAppData { icon = BlankSprite (id == "" ? "mistery" : id), id = id, buttonType = type, fruitType = fruit, bestValue = bestValue, coinsBuyable = coinsBuyable };
	}

	/// <summary>An in-app offer's button prefab: its height on its own nine-slice (a big one has it on BG).</summary>
	static GameObject InAppButtonPrefab (string name, UIInAppObject.InAppButtonType type)
	{
		// The prefab root carries the sprite, the nine-slice and the offer script together.
		GameObject prefab = Prefab (name, typeof (SpriteRenderer), typeof (UINineSlice), typeof (UIInAppObject));
		Transform t = prefab.transform;
		prefab.GetComponent<UINineSlice> ().height = 1.2f;
		UIInAppObject o = prefab.GetComponent<UIInAppObject> ();
		o.buttonType = type;
		Text (t, "InAppTexts/InAppDescription/tfStroke");
		Text (t, "InAppTexts/InAppDescription");
		// Only Premium buttons get the yellow description and the title text, each with its stroke
		// child.
		if (type == UIInAppObject.InAppButtonType.Premium)
		{
			Text (t, "InAppTexts/InAppDescriptionYellow/tfStroke");
			Text (t, "InAppTexts/InAppDescriptionYellow");
			Text (t, "InAppTitleText/tfStroke");
			Text (t, "InAppTitleText");
		}
		// The buy button signals the prefab's own object, so each spawned copy handles its own
		// purchase.
		Text (Button (t, "ShopPopupButton", prefab, "Signal_OnBuyInAppRelease").transform, "PriceText");
		Sprite (t, "InAppCheck");
		Sprite (t, "InAppIcon");
		Text (t, "BestValue/tfBestValue");
		Text (t, "ComingSoon/tfComingSoon");
		o.coinsIcon = Sprite (t, "CoinsIcon").gameObject;
		o.smallSaleTag = Sprite (t, "SmallSaleTag").gameObject;
		o.bigSaleTag = Sprite (t, "BigSaleTag").gameObject;
		return prefab;
	}

	static void StickerBookPage (Transform root)
	{
		// Stickers area, as on the sticker packs page.
		GameObject g = Page (root, "StickerBookPage", LogicAreaManager.LogicArea.Stickers, typeof (UIStickerBookPage));
		UIStickerBookPage p = g.GetComponent<UIStickerBookPage> ();
		Transform t = g.transform;
		p.backBtn = Button (t, "TopLeftAnchor/BackButton", g, "Signal_OnBackButtonRelease");
		p.stickerBtn = Button (t, "DownAnchor/StickerButton", g, "Signal_OnBtGoToStickerPacksRelease");
		// The pack count is shown on a badge inside the sticker button.
		p.tfStickerPackNum = Text (p.stickerBtn.transform, "PacksBadge/tfPacks");
		p.tfTitle = Text (t, "TopCenterAnchor/tfTitle");
		// The page keeps the coins panel's transform. Its enter and exit clips sit on the panel,
		// and its money icon pulses on its own.
		p.coins = Anim (t, "TopRightAnchor/Coins", 0.5f, "stickerPackFruitsPanelEnter", "stickerPackFruitsPanelExit").transform;
		Anim (p.coins, "Elements/money", 0.3f, "counter_inc").gameObject.AddComponent<SpriteRenderer> ();
		Text (p.coins, "Elements/tfCoins");

		p.indexObject = Child (t, "IndexObject");
		// The deck index scrolls vertically with a 1.2-unit snap.
		p.indexScroller = Scroller (p.indexObject.transform, "IndexScroller", true, new Vector2 (0f, 1.2f));
		p.indexElementPrefab = IndexElementPrefab ();
		p.decorationsObject = Child (t, "Decorations");
		// The book lays its decorations one snap step apart (rightward here); snap index i brings the i-th of the decks' five to the middle.
		p.decorationsScroller = Scroller (p.decorationsObject.transform, "DecorationsScroller", false, new Vector2 (-1.2f, 0f));
		// With five decorations per deck, the snap indices run from 0 to 4.
		p.decorationsScroller.snapEndXInterval = 4;
		p.decorationsScroller.transform.localPosition = new Vector3 (0f, -3.5f, 0f);
		p.pagesElementsObj = Child (t, "PagesElements");
		p.pageIndicator = Add<UIPageIndicators> (p.pagesElementsObj.transform, "PageIndicator");
		p.pageIndicator.indicator = Prefab ("PageDot", typeof (SpriteRenderer));
		p.pageIndicator.normalSprite = BlankSprite ("PageDot");
		p.pageIndicator.selectedSprite = BlankSprite ("PageDotSelected");
		p.pageArea = Add<BoxCollider2D> (p.pagesElementsObj.transform, "PageArea");
		// The page ends above the decorations' scroller: a decoration dropped on the scroller leaves the page.
		p.pageArea.size = new Vector2 (6f, 6.4f);
		p.changePageArea = Add<BoxCollider2D> (p.pagesElementsObj.transform, "ChangePageArea");
		// The change-page area is 0.6 units taller than the 6.4-unit page area.
		p.changePageArea.size = new Vector2 (6f, 7f);
		p.loadingObj = Sprite (t, "Loading").gameObject;
		p.pagePlaceholder = Child (t, "CenterAnchor/PagePlaceholder").transform;
		p.pageAnimated = Anim (t, "CenterAnchor/PageAnimated", 0.5f, "PageTurn");
		// The page-turn mesh draws with the stickers/pageTurn material loaded from Resources.
		p.pageAnimated.gameObject.AddComponent<MeshRenderer> ().sharedMaterial = (Material)Resources.Load ("stickers/pageTurn", typeof (Material));
		p.tfTap = Text (t, "CenterAnchor/tfTap");
		p.stickerTapFx = Particles (t, "CenterAnchor/StickerTapFx");
		p.fingerParticles = Particles (t, "FingerParticles");
	}

	/// <summary>A deck's row of the sticker book index: its own button is selected on press, normal on release.</summary>
	static GameObject IndexElementPrefab ()
	{
		GameObject prefab = Prefab ("IndexElement", typeof (UIStickerIndexObject));
		Transform t = prefab.transform;
		UIStickerIndexObject o = prefab.GetComponent<UIStickerIndexObject> ();
		// The empty path puts the button on the prefab root. Release sends Signal_OnButtonRelease,
		// and the press event added next sends Signal_OnButtonSelected.
		o.btElement = Button (t, "", prefab, "Signal_OnButtonRelease");
		o.btElement.onPressEvent.AddTarget (prefab, "Signal_OnButtonSelected");
		o.tfName = Text (t, "tfName");
		o.icon = Sprite (t, "icon");
		o.plant = Sprite (t, "plant");
		o.notification = Sprite (t, "notification").gameObject;
		o.loading = Sprite (t, "loading").gameObject;
		Sprite (t, "ProgressBar/BgSelected");
		Sprite (t, "ProgressBar/BgNormal");
		NineSlice (t, "ProgressBar/BarFill", 2f, 0.2f);
		NineSlice (t, "ProgressBar/BarBG", 2f, 0.2f);
		return prefab;
	}

	static void StickerPacksPage (Transform root)
	{
		GameObject g = Page (root, "StickerPacksPage", LogicAreaManager.LogicArea.Stickers, typeof (UIStickerPacksPage));
		UIStickerPacksPage p = g.GetComponent<UIStickerPacksPage> ();
		Transform t = g.transform;
		// A full-area swipe button that signals both press and release to the page.
		UIButton swipe = Area (t, "SwipeButton", g, "Signal_OnSwipeBtnRelease");
		swipe.onPressEvent.AddTarget (g, "Signal_OnSwipeBtnPressed");
		p.backBtn = Button (t, "TopLeftAnchor/BackButton", g, "Signal_OnBackButtonRelease");
		p.packsCounterAnim = Anim (t, "TopLeftAnchor/PacksCounter", 0.5f, "PacksCounterAnim");
		p.tfPacksCounter = Text (t, "TopLeftAnchor/PacksCounter/tfPacksCounter");
		// The plus button here and the go-to-buy-stickers button further down send the same
		// Signal_BtPlusStickersRelease.
		p.morePacksBtn = Button (t, "TopLeftAnchor/PacksCounter/MorePacksButton", g, "Signal_BtPlusStickersRelease");
		p.collectBtn = Button (t, "DownAnchor/btCollect", g, "Signal_OnCollectButtonRelease");
		p.tfCollect = Text (p.collectBtn.transform, "tfCollect");
		// Sell sends the same signal as Collect, so one page handler serves both buttons.
		p.sellBtn = Button (t, "DownAnchor/btSell", g, "Signal_OnCollectButtonRelease");
		p.tfSell = Text (p.sellBtn.transform, "tfSell");
		p.tfDescription = Text (t, "DownAnchor/tfDescription");
		p.tfNoMoreStickers = Text (t, "CenterAnchor/tfNoMoreStickers");
		p.tfGoToBuyStickers = Text (Button (t, "CenterAnchor/GoToBuyStickersButton", g, "Signal_BtPlusStickersRelease").transform, "tfGoToBuyStickers");

		Anim (t, "TopRightAnchor/Coins", 0.5f, "stickerPackFruitsPanelEnter", "stickerPackFruitsPanelExit");
		// The coin and fruit counters keep their Elements child, while the enter and exit clips
		// play on the parent panels.
		p.coinsCounter = Child (t, "TopRightAnchor/Coins/Elements").transform;
		Anim (p.coinsCounter, "money", 0.3f, "counter_inc").gameObject.AddComponent<SpriteRenderer> ();
		p.tfCoins = Text (p.coinsCounter, "tfCoins");
		Button (p.coinsCounter, "PlusButton", g, "Signal_BtPlusCoinsRelease");
		Anim (t, "TopRightAnchor/Fruits", 0.5f, "stickerPackFruitsPanelEnter", "stickerPackFruitsPanelExit");
		p.fruitsCounter = Child (t, "TopRightAnchor/Fruits/Elements").transform;
		Anim (p.fruitsCounter, "FruitIcon", 0.3f, "counter_inc").gameObject.AddComponent<SpriteRenderer> ();
		p.tfFruits = Text (p.fruitsCounter, "tfFruits");

		Transform center = Child (t, "CenterAnchor").transform;
		p.packsAnchor = Child (center, "PacksAnchor").transform;
		p.rays = Sprite (center, "Rays");
		p.fxPoof = Particles (center, "FxPoof");
		p.StartPoint = Child (center, "StartPoint").transform;
		p.MidPoint = Child (center, "MidPoint").transform;
		// The mid point sits 1 unit up and 1 unit toward the camera.
		p.MidPoint.localPosition = new Vector3 (0f, 1f, -1f);
		p.EndPoints = new Transform[5];
		for (int i = 0; i < p.EndPoints.Length; i++)
		{
			p.EndPoints[i] = Child (center, "EndPoint" + i).transform;
			// Five end points 1.2 units apart in a row: i = 0 gives x -2.4, i = 2 gives x 0 and i
			// = 4 gives x 2.4. The z of -0.1 * i puts each later point 0.1 closer to the camera at
			// z -10.
			p.EndPoints[i].localPosition = new Vector3 ((i - 2) * 1.2f, -1f, -0.1f * i);
		}

		p.pack = Add<UIStickerPack> (center, "Pack");
		Transform pack = p.pack.transform;
		// The enter/exit clip sits on the Pack object itself, while the closed-pack and opening
		// clips sit on the PackModel and PackOpening children.
		p.pack.enterExitAnimation = Anim (center, "Pack", 0.5f, "sticker_pack_anim_exit");
		p.pack.packAnimation = Anim (pack, "PackModel", 0.5f, "EnteringPack", "IdleClosedLoopPack");
		Child (pack, "PackModel/joint01/joint02", typeof (MeshRenderer));
		p.pack.packOpeningAnimation = Anim (pack, "PackOpening", 0.5f, "Open");
		Child (pack, "PackOpening/cardpack_top", typeof (MeshRenderer));
		p.pack.openPackFx = Particles (pack, "OpenPackFx");
		Anim (pack, "OpenPackFx", 0.5f, "OpenPackFxAnim");

		p.sellTag = Child (t, "SellTag");
		Anim (p.sellTag.transform, "PriceTag", 0.5f, "SellTagAnim");
		Text (p.sellTag.transform, "PriceTag/tfPrice");
		Sprite (p.sellTag.transform, "PriceTag/money_big");
	}

	static void CookCategoriesPage (Transform root)
	{
		GameObject g = Page (root, "CookCategoriesPage", LogicAreaManager.LogicArea.Cakes, typeof (UICookCategoriesPage));
		UICookCategoriesPage p = g.GetComponent<UICookCategoriesPage> ();
		p.backButton = Button (g.transform, "TopLeftAnchor/BackButton", g, "Signal_OnBackButtonRelease");
		// One button per CookbookTypes name, in enum order, each at "CenterAnchor/" plus the name
		// plus "Button"; all of them send Signal_OnCategoryButtonRelease.
		p.categoryButtons = Array.ConvertAll (Enum.GetNames (typeof (StrawberryRecipesManager.CookbookTypes)),
			name => Button (g.transform, "CenterAnchor/" + name + "Button", g, "Signal_OnCategoryButtonRelease"));
	}

	static void CookBookPage (Transform root)
	{
		GameObject g = Page (root, "CookBookPage", LogicAreaManager.LogicArea.Cakes, typeof (UICookBook));
		UICookBook p = g.GetComponent<UICookBook> ();
		Transform t = g.transform;
		p.backButton = Button (t, "TopLeftAnchor/BackButton", g, "Signal_OnBackButtonRelease");
		Button (t, "TopRightAnchor/ShopButton", g, "Signal_OnShopButtonRelease");
		Child (t, "TopRightAnchor/CoinsElements/PlusButton");
		Text (t, "TopRightAnchor/CoinsElements/tfCoins");
		Sprite (t, "UpAnchor/Icons/flower_cookbook");
		p.tutorialPlaceholder = Child (t, "TutorialPlaceholder").transform;
		p.loadingWidget = Child (t, "LoadingWidget", typeof (SpriteRenderer), typeof (Animator));
		Scroller (t, "RecipeScroller", false, Vector2.zero);

		// The recipe prefab is assigned to the page's field and kept locally for wiring.
		GameObject recipe = p.uiRecipePrefab = Prefab ("RecipeElement", typeof (UICookBookRecipe));
		Transform r = recipe.transform;
		UICookBookRecipe o = recipe.GetComponent<UICookBookRecipe> ();
		NineSlice (r, "CakePopupElements/PopupBG", 3f, 4f);
		Button (r, "Cake/CakeButton");
		o.cakePlaceholder = Child (r, "Cake/CakePlaceholder").transform;
		o.glow = Sprite (r, "Glow").gameObject;
		o.branches = Child (r, "Branches").transform;
		o.buttons = Child (r, "Buttons").transform;
		o.fruitButton = Button (r, "Buttons/FruitButton");
		// Three ingredient slots, Ingredient0 to Ingredient2, each with an icon and a count text
		// at the same index.
		o.ingredientIcons = new SpriteRenderer[3];
		o.ingredientTexts = new UITextField[3];
		for (int i = 0; i < 3; i++)
		{
			o.ingredientIcons[i] = Sprite (r, "Branches/Ingredient" + i + "/Icon");
			o.ingredientTexts[i] = Text (r, "Branches/Ingredient" + i + "/tfCount");
		}
	}

	static void CookLabPage (Transform root)
	{
		GameObject g = Page (root, "CookLabPage", LogicAreaManager.LogicArea.Cakes, typeof (UICookLabPage));
		UICookLabPage p = g.GetComponent<UICookLabPage> ();
		Transform t = g.transform;
		Button (t, "TopLeftAnchor/BackButton", g, "Signal_OnBackButtonRelease");
		Button (t, "TopRightAnchor/HomeButton", g, "Signal_OnHomeButtonRelease");
		Child (t, "TopRightAnchor/CoinsElements/PlusButton");
		Text (t, "TopRightAnchor/CoinsElements/tfCoins");
		Sprite (t, "TopRightAnchor/CoinsElements/money");
		// The photo, OK, restart and undo buttons share this anchor.
		p.animatedAnchor = Child (t, "DownAnchor/AnimatedAnchor").transform;
		Button (p.animatedAnchor, "PhotoButton", g, "Signal_PhotoButtonRelease");
		Button (p.animatedAnchor, "OkButton", g, "Signal_OkRelease");
		Button (p.animatedAnchor, "RestartButton", g, "Signal_OnRestartRelease");
		Button (p.animatedAnchor, "UnDoButton", g, "Signal_OnUnDoRelease");
		p.plantRight = Sprite (t, "DownAnchor/PlantRight").gameObject;
		p.plantRightMirrored = Sprite (t, "DownAnchor/PlantRightMirrored").gameObject;
		p.title_photo = Sprite (t, "TopCenterAnchor/TitlePhoto").gameObject;

		Transform layout = Child (t, "CenterLayoutAnchor").transform;
		p.btSell = Button (layout, "SellButton", g, "Signal_OnSellRelease");
		Text (p.btSell.transform, "tfSell");
		Button (layout, "PlayButton", g, "Signal_OnPlayButtonRelease");
		p.tfCakeText1 = Text (layout, "tfCakeText1");
		p.tfCakeText2 = Text (layout, "tfCakeText2");
		Add<Animation> (layout, "Coins");
		Text (layout, "Coins/CoinsText");
		Sprite (layout, "Coins/money_big");

		Sprite (t, "Flash");
		Sprite (t, "CenterAnchor/Rays");
		Sprite (t, "CenterAnchor/Glow");
		Particles (t, "CenterAnchor/Stars1");
		Particles (t, "CenterAnchor/Stars2");
		Child (t, "CakePlaceholder");
		p.fingerParticles = Particles (t, "FingerParticles");
	}

	// --------------------------------------------------------------------
	// popups
	// --------------------------------------------------------------------

	static void PausePopup (Transform root)
	{
		GameObject g = Popup (root, "PausePopup", typeof (UIPausePopup));
		// Setting pauseGame marks this popup as one that pauses the game while shown.
		g.GetComponent<UIPopup> ().pauseGame = true;
		UIPausePopup p = g.GetComponent<UIPausePopup> ();
		Transform e = Child (g.transform, "PopupElements").transform;
		Button (e, "ResumeButton", g, "Signal_OnResumeButtonRelease");
		Button (e, "HelpButton", g, "Signal_OnHelpButtonRelease");
		Button (e, "AchievementsButton", g, "Signal_OnAchievementsButtonRelease");
		p.cookbookButton = Button (e, "CakesButton", g, "Signal_OnCakesButtonRelease");
		p.restartButton = Button (e, "RestartButton", g, "Signal_OnRestartButtonRelease");
		p.shopButton = Button (e, "ShopButton", g, "Signal_OnShopButtonRelease");
		p.homeButton = Button (e, "HomeButton", g, "Signal_OnHomeButtonRelease");
		p.inAppButton = Badge (Button (e, "InAppButton", g, "Signal_OnInAppButtonRelease"));
		p.stickerbookButton = Badge (Button (e, "StickerbookButton", g, "Signal_OnStickerbookButtonRelease"));
		// Three mission panels under Missions, which the pause script does not keep in fields.
		for (int i = 1; i <= 3; i++)
		{
			MissionPanel (e, "Missions/MissionPanel" + i);
		}
		NineSlice (e, "PopupBG", 5f, 7f);
	}

	static void WarningPopup (Transform root)
	{
		GameObject g = Popup (root, "WarningPopup", typeof (UIWarningPopup));
		// The block button and Cancel send the same signal; the OK button has no target.
		Area (g.transform, "BlockButton", g, "Signal_OnResumeButtonRelease");
		Button (g.transform, "PopupElements/OkButton");
		Button (g.transform, "PopupElements/CancelButton", g, "Signal_OnResumeButtonRelease");
		Text (g.transform, "PopupElements/WarningText");
	}

	static void HelpPopup (Transform root)
	{
		GameObject g = Popup (root, "HelpPopup", typeof (UIHelpPopup));
		UIHelpPopup p = g.GetComponent<UIHelpPopup> ();
		Button (g.transform, "PopupElements/CloseButton", g, "Signal_OnResumeButtonRelease");
		p.tfTitle = Text (g.transform, "PopupElements/tfTitle");
		p.tfJump = Text (g.transform, "PopupElements/tfJump");
		p.tfSlide = Text (g.transform, "PopupElements/tfSlide");
		p.tfMoveDirections = Text (g.transform, "PopupElements/tfMoveDirections");
		NineSlice (g.transform, "PopupElements/PopupBG", 5f, 6f);
	}

	static void OptionsPopup (Transform root)
	{
		// The options popup object is named OptionsPopupWeb.
		GameObject g = Popup (root, "OptionsPopupWeb", typeof (UIOptionsPopup));
		UIOptionsPopup p = g.GetComponent<UIOptionsPopup> ();
		Transform e = Child (g.transform, "PopupElements").transform;
		Area (g.transform, "BlockButton", g, "Signal_OnBlockButtonRelease");
		Button (e, "CloseButton", g, "Signal_OnCloseButtonRelease");
		Button (e, "InfoButton", g, "Signal_OnInfoButtonRelease");
		Button (e, "AchievementsButton", g, "Signal_OnAchievementsButtonRelease");
		Button (e, "MusicsButton", g, "Signal_OnMusicsButtonRelease");
		Sprite (e, "MusicsButton/icon_music");
		Sprite (e, "MusicsButton/icon_music_off");
		Button (e, "SoundsButton", g, "Signal_OnSoundsButtonRelease");
		Sprite (e, "SoundsButton/icon_sound_on");
		Sprite (e, "SoundsButton/icon_sound_off");
		Button (e, "TutorialButton", g, "Signal_OnTutorialButtonRelease");
		Sprite (e, "TutorialButton/icon_tutorial_no");
		Sprite (e, "TutorialButton/icon_tutorial_yes");
		Text (Button (e, "RestoreButton", g, "Signal_OnRestorePurchasesRelease").transform, "buttonText");
		Text (Button (e, "ForParentButton", g, "Signal_OnForParentsRelease").transform, "buttonText");
		p.tutorialText = Text (e, "TutorialText");
		p.versionText = Text (e, "VersionText");
	}

	static void CreditsPopup (Transform root)
	{
		// The credits popup uses the UIParentsPagePopup script.
		GameObject g = Popup (root, "CreditsPopup", typeof (UIParentsPagePopup));
		UIParentsPagePopup p = g.GetComponent<UIParentsPagePopup> ();
		p.tfTitle = Text (g.transform, "PopupElements/tfTitle");
		p.tfTitleStroke = Text (g.transform, "PopupElements/tfTitle/tfStroke");
		p.tfInfo = Text (g.transform, "PopupElements/tfInfo");
		Button (g.transform, "PopupElements/BackButton", g, "Signal_OnBackRelease");
	}

	/// <summary>A notification popup: UINotification drives its clip by hand, from 0 to the exit at 1.65 s to its end.</summary>
	static GameObject Notification (Transform root, string name, params Type[] scripts)
	{
		GameObject g = Popup (root, name, scripts);
		// UINotification is added to the popup object itself, so every notification has UIPopup,
		// its own scripts and UINotification on one object.
		Child (root, name, typeof (UINotification));
		// A 2 s clip named after the popup, such as NotifySaveMeAnim.
		Anim (root, name, 2f, name + "Anim");
		return g;
	}

	static void SaveMePopup (Transform root)
	{
		GameObject g = Notification (root, "NotifySaveMe", typeof (UISaveMe));
		// isSaveMe marks this notification as the save-me one.
		g.GetComponent<UINotification> ().isSaveMe = true;
		UISaveMe p = g.GetComponent<UISaveMe> ();
		Transform t = Child (g.transform, "TopPanel").transform;
		Text (t, "Meters/tfCurrentMetersLabel");
		Text (t, "Meters/tfBestMetersLabel");
		p.tfCurrentMeters = Text (t, "Meters/tfCurrentMeters");
		p.tfBestMeters = Text (t, "Meters/tfBestMeters");
		p.barFill = NineSlice (t, "TimeBar/BarFill", 3f, 0.3f);
		p.saveMeButton = Button (t, "SaveMeButton", g, "Signal_OnBuyRelease").gameObject;
		p.tfSaveMePrice = Text (t, "SaveMeButton/tfPrice");
		// The video node holds a second buy button with its own price text, beside the button that
		// watches a video.
		p.videoNode = Child (t, "VideoNode");
		Button (t, "VideoNode/BuyButton", g, "Signal_OnBuyRelease");
		p.tfSaveMePriceWithVideo = Text (t, "VideoNode/BuyButton/tfPrice");
		Button (t, "VideoNode/VideoButton", g, "Signal_OnWatchVideoForSaveMe");
	}

	static void CakeNotification (Transform root, string name)
	{
		GameObject g = Notification (root, name);
		// Cake notifications add no script of their own, only the placeholder their UINotification
		// shows the cake in.
		g.GetComponent<UINotification> ().cakePlaceholder = Child (g.transform, "TopPanel/CakePlaceholder").transform;
	}

	static void CompleteMissionsPopup (Transform root)
	{
		GameObject g = Notification (root, "NotifyCompleteMissions", typeof (UICompleteMissionsPopup));
		UICompleteMissionsPopup p = g.GetComponent<UICompleteMissionsPopup> ();
		p.missionPanel = MissionPanel (g.transform, "TopPanel/MissionPanel");
		p.prizes = Sprite (g.transform, "TopPanel/Prizes");
		p.rays = Sprite (g.transform, "TopPanel/Rays").transform;
		p.CoinsSprite = BlankSprite ("CoinsSprite");
		p.PacketSprite = BlankSprite ("PacketSprite");
	}

	static void MissionCompletedNotification (Transform root)
	{
		// Built with Popup rather than Notification, so it has no UINotification; its 2 s clip
		// holds its last frame.
		GameObject g = Popup (root, "NotifyMissionCompleted", typeof (UINotifyMissionCompleted));
		Anim (root, "NotifyMissionCompleted", 2f, WrapMode.ClampForever, "MissionCompletedAnim");
		MissionPanel (g.transform, "TopPanel/MissionPanel");
	}

	static void NewRecordNotification (Transform root)
	{
		GameObject g = Popup (root, "NotifyNewRecord", typeof (UINotifyNewRecord));
		Anim (g.transform, "TopAnchor", 2f, WrapMode.ClampForever, "NewRecordAnim");
		UITextField title = g.GetComponent<UINotifyNewRecord> ().tfNewRecordTitle = Text (g.transform, "TopAnchor/tfNewRecordTitle");
		// The stroke text is a child of the title.
		Text (title.transform, "tfStroke");
	}

	static void DecorationsNotification (Transform root)
	{
		GameObject g = Popup (root, "NotifyDecorationsPopup", typeof (UINotifyDecorations));
		Anim (g.transform, "TopAnchor", 2f, "DecorationsAnim");
		g.GetComponent<UINotifyDecorations> ().tfDescription = Text (g.transform, "TopAnchor/tfDescription");
	}

	/// <summary>The missions popup over the in-game and missions pages; its back button leaves the missions page.</summary>
	static void MissionsPopup (Transform root, GameObject missionsPage)
	{
		GameObject g = Popup (root, "MissionsPopup", typeof (UIMissionsPopup));
		// ClampForever holds the popup on the last frame of its enter or exit clip.
		Anim (root, "MissionsPopup", 0.5f, WrapMode.ClampForever, "MissionPanelEnterAnim", "MissionPanelExitAnim");
		UIMissionsPopup p = g.GetComponent<UIMissionsPopup> ();
		Transform t = g.transform;
		p.tfTitle = Text (t, "TopPanel/tfTitle");
		p.tfDescription = Text (t, "TopPanel/tfDescription");
		p.tfTimeLabel = Text (t, "TopPanel/tfTimeLabel");
		p.tfHours = Text (t, "TopPanel/tfHours");
		p.tfMinutes = Text (t, "TopPanel/tfMinutes");
		p.tfSeconds = Text (t, "TopPanel/tfSeconds");
		p.tfMissionsProgress = Text (t, "TopPanel/tfMissionsProgress");
		Text (t, "TopPanel/tfPrizeQuantity1");
		Text (t, "TopPanel/tfPrizeQuantity2");
		p.bar = NineSlice (t, "TopPanel/ProgressBar/Bar", 3f, 0.3f);
		p.fruitBarIco = Sprite (t, "TopPanel/ProgressBar/FruitIcon");
		// Three prizes, each with its own PrizeAnim clip and particle object.
		p.prizeAnim1 = Anim (t, "TopPanel/Prize1", 0.5f, "PrizeAnim");
		p.prizeFx1 = Particles (t, "TopPanel/Prize1/Fx").gameObject;
		p.prizeAnim2 = Anim (t, "TopPanel/Prize2", 0.5f, "PrizeAnim");
		p.prizeFx2 = Particles (t, "TopPanel/Prize2/Fx").gameObject;
		p.prizeAnim3 = Anim (t, "TopPanel/Prize3", 0.5f, "PrizeAnim");
		p.prizeFx3 = Particles (t, "TopPanel/Prize3/Fx").gameObject;
		// The back button sends its signal to the missions page, not to the popup.
		Button (t, "TopPanel/BackButton", missionsPage, "Signal_OnBackRelease");
	}

	static void PageCompletedPopup (Transform root)
	{
		GameObject g = Popup (root, "PageCompletedPopup", typeof (UIPageCompletedPopup));
		UIPageCompletedPopup p = g.GetComponent<UIPageCompletedPopup> ();
		Transform e = Child (g.transform, "PopupElements").transform;
		p.tfTitle = Text (e, "tfTitle");
		p.tfSubtitle = Text (e, "tfSubtitle");
		p.tfPrizeValue = Text (e, "tfPrizeValue");
		p.prizeIcon = Sprite (e, "Icon");
		Anim (e, "Icon", 1f, "PrizeIconAnim");
		p.rays = Sprite (e, "Rays").gameObject;
		p.btCollect = Button (e, "BtCollect", g, "Signal_OnBtCollectRelease");
		p.tfCollect = Text (p.btCollect.transform, "tfCollect");
	}

	static void EndTutorialPopup (Transform root)
	{
		GameObject g = Popup (root, "EndTutorialPopup", typeof (UIEndTutorialPopup));
		UIEndTutorialPopup p = g.GetComponent<UIEndTutorialPopup> ();
		Area (g.transform, "BlockButton", g, "Signal_OnBlockButtonRelease");
		Button (g.transform, "PopupElements/CloseButton", g, "Signal_OnCloseRelease");
		p.tfTitle = Text (g.transform, "PopupElements/tfTitle");
		p.tfDescription = Text (g.transform, "PopupElements/tfDescription");
	}

	static void SalePopup (Transform root)
	{
		GameObject g = Popup (root, "SalePopup", typeof (UISalesPopup));
		UISalesPopup p = g.GetComponent<UISalesPopup> ();
		Area (g.transform, "BlockButton", g, "Signal_OnBlockButtonRelease");
		Button (g.transform, "PopupElements/CloseButton", g, "Signal_OnCloseRelease");
		Button (g.transform, "PopupElements/ShopButton", g, "Signal_OnShopRelease");
		p.tfText = Text (g.transform, "PopupElements/tfText");
		p.bigSalesIcon = Sprite (g.transform, "PopupElements/BigSaleIcon").gameObject;
		p.smallSalesIcon = Sprite (g.transform, "PopupElements/SmallSaleIcon").gameObject;
	}

	static void GoToInAppPopup (Transform root)
	{
		GameObject g = Popup (root, "GoToInAppPopup", typeof (UIGoToInAppPopup));
		Area (g.transform, "BlockButton", g, "Signal_OnBlockButtonRelease");
		Button (g.transform, "PopupElements/InAppButton", g, "Signal_OnInAppRelease");
		Button (g.transform, "PopupElements/CloseButton", g, "Signal_OnCloseRelease");
	}

	static void GoToShopPopup (Transform root)
	{
		GameObject g = Popup (root, "GoToShopPopup", typeof (UIGoToShopPopup));
		Area (g.transform, "BlockButton", g, "Signal_OnBlockButtonRelease");
		Button (g.transform, "PopupElements/ShopButton", g, "Signal_OnShopRelease");
		Button (g.transform, "PopupElements/CloseButton", g, "Signal_OnCloseRelease");
	}

	static void UnlockedPopup (Transform root)
	{
		GameObject g = Popup (root, "UnlockedPopup", typeof (UIUnlockedPopup));
		Button (g.transform, "PopupElements/CookbookButton", g, "Signal_OnCookbookRelease");
		Button (g.transform, "PopupElements/CloseButton", g, "Signal_OnCloseRelease");
	}

	static void DailyBonusPopup (Transform root)
	{
		GameObject g = Popup (root, "DailyBonusPopup", typeof (UIDailyBonusPopup));
		UIDailyBonusPopup p = g.GetComponent<UIDailyBonusPopup> ();
		Button (g.transform, "PopupElements/CollectButton", g, "Signal_OnCollectButtonRelease");
		p.tfDay = Text (g.transform, "PopupElements/tfDay");
		p.tfQuantity = Text (g.transform, "PopupElements/tfQuantity");
		p.prizeIcon = Sprite (g.transform, "PopupElements/PrizeIcon");
		p.coinsSprite = BlankSprite ("CoinsSprite");
		p.packSprite = BlankSprite ("PacketSprite");
	}

	/// <summary>A title and a description (the texts of these codes) over turning rays, closed by a tap anywhere on it.</summary>
	static void GenericPopup (Transform root, string name, string titleTextCode, string descrTextCode)
	{
		GameObject g = Popup (root, name, typeof (UIGenericPopup));
		UIGenericPopup p = g.GetComponent<UIGenericPopup> ();
		// The codes may be null, as they are for NotificationPopup.
		p.titleTextCode = titleTextCode;
		p.descrTextCode = descrTextCode;
		Area (g.transform, "TapToCloseButton", g, "Signal_OnTapToCloseRelease");
		p.tfTitle = Text (g.transform, "PopupElements/tfTitle");
		p.tfDescription = Text (g.transform, "PopupElements/tfDescription");
		p.Rays = Sprite (g.transform, "PopupElements/Rays").transform;
	}

	/// <summary>The rating request; its buttons signal the RateItManager.</summary>
	static void RateItPopup (Transform root)
	{
		// A popup with no script of its own.
		GameObject g = Popup (root, "RateItPopup");
		// Needs the RateItManager from the run half already built.
		GameObject rateIt = RateItManager.Instance.gameObject;
		Button (g.transform, "PopupElements/RateButton", rateIt, "Signal_OnRateRelease");
		Button (g.transform, "PopupElements/LaterButton", rateIt, "Signal_OnLaterRelease");
	}
}
