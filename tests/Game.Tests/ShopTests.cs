using System;
using System.IO;
using UnityEngine;
using TorroVex.Shop;
using Xunit;

/// <summary>
/// The shop's jobs through the game's own scripts: the shop page's and the in-app page's button handlers,
/// StrawberryGame's store callbacks. Each test builds what the main scene held for them.
/// </summary>
[Collection ("Engine")]
public class ShopTests : IDisposable
{
	private readonly string dataPath;
	private readonly StringWriter errors = new StringWriter ();
	private readonly TextWriter standardError = Console.Error;
	private StrawberryShopItemsManager shop;
	private UIManager ui;
	private UIShopPage shopPage;
	private UIInAppPage inAppPage;
	private StrawberryPlayer player;

	public ShopTests ()
	{
		EngineLoop.Reset ();
		dataPath = Path.Combine (Path.GetTempPath (), "shoptests-" + Guid.NewGuid ().ToString ("N"));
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
		return At (root, path).AddComponent<T> ();
	}

	private static void Wire (UIButton button, GameObject target, string handler)
	{
		button.onReleaseEvent.AddTarget (target, handler);
	}

	private static GameObject Prefab (string name)
	{
		return EngineLoop.MakePrefab (new GameObject (name));
	}

	/// <summary>An in-app button as the prefabs hold it.</summary>
	private static GameObject InAppButtonPrefab (UIInAppObject.InAppButtonType type)
	{
		GameObject prefab = Prefab ("InAppButton");
		Transform t = prefab.transform;
		prefab.AddComponent<UINineSlice> ();
		Add<UINineSlice> (t, "BG");
		At (t, "BGRed");
		foreach (string text in new string[] { "InAppTexts/InAppDescription", "InAppTexts/InAppDescriptionYellow", "InAppTitleText" })
		{
			Add<UITextField> (t, text);
			Add<UITextField> (t, text + "/tfStroke");
		}
		Add<UIButton> (t, "ShopPopupButton");
		Add<UITextField> (t, "ShopPopupButton/PriceText");
		At (t, "InAppCheck");
		Add<SpriteRenderer> (t, "InAppIcon");
		Add<UITextField> (t, "BestValue/tfBestValue");
		Add<UITextField> (t, "ComingSoon/tfComingSoon");
		prefab.AddComponent<UIInAppObject> ().buttonType = type;
		return prefab;
	}

	private static UIInAppPage.InAppData InApp (string id, UIInAppObject.InAppButtonType type, bool coinsBuyable)
	{
		return new UIInAppPage.InAppData { id = id, buttonType = type, coinsBuyable = coinsBuyable };
	}

	/// <summary>The scene objects that the shop and the in-app store run with; the game has given its start pack.</summary>
	private void BuildScene ()
	{
		Transform scene = new GameObject ("Scene").transform;
		scene.gameObject.SetActive (false);

		// Managers.
		GameObject game = At (scene, "Game");
		game.AddComponent<TimeManager> ();
		game.AddComponent<SoundsManager> ();
		game.AddComponent<StrawberryDataLoader> ();
		game.AddComponent<StrawberryFeats> ();
		shop = game.AddComponent<StrawberryShopItemsManager> ();
		shop.allCharsBig = At (scene, "AllCharsBig").transform;
		shop.allCharsSmall = At (scene, "AllCharsSmall").transform;
		StrawberryBoostsManager boosts = game.AddComponent<StrawberryBoostsManager> ();
		boosts.boosts = new StrawberryBoostsManager.BoostData[] { new StrawberryBoostsManager.BoostData { type = StrawberryBonus.Type.DoubleFruits } };
		StrawberryGame strawberryGame = game.AddComponent<StrawberryGame> ();
		game.AddComponent<StrawberryIngameSounds> ();

		// The shop's items: every dress of the data, one puppy skin and fruit box per fruit.
		foreach (FruitType fruitType in new FruitType[] { FruitType.Strawberry, FruitType.Orange, FruitType.Cherry })
		{
			string fruit = fruitType.ToString ().ToLower ();
			foreach (string id in FruitType.Cherry == fruitType ? new string[] { "dress_cherry" } : new string[] { "dress_" + fruit, "dress_" + fruit + "_2" })
			{
				GameObject dress = At (scene, "ShopItems/" + id);
				StrawberryShopItem dressItem = dress.AddComponent<StrawberryShopItem> ();
				dressItem.type = ItemType.Dress;
				dressItem.id = id;
				dress.AddComponent<StrawberryDress> ().fruitType = fruitType;
			}
			GameObject skin = At (scene, "ShopItems/puppy_" + fruit);
			skin.AddComponent<StrawberryShopItem> ().type = ItemType.PuppySkin;
			skin.AddComponent<StrawberryPuppySkin> ().fruitType = fruitType;
			GameObject box = At (scene, "ShopItems/box_" + fruit);
			box.AddComponent<StrawberryShopItem> ().type = ItemType.FruitBox;
			box.AddComponent<StrawberryFruitBox> ().fruitType = fruitType;
		}

		// The player and her puppy (beside her): they only wear the dress and skin here, they don't run.
		GameObject playerObject = At (scene, "Player");
		playerObject.tag = "Player";
		player = playerObject.AddComponent<StrawberryPlayer> ();
		player.enabled = false;
		playerObject.GetComponent<StrawberryCharacter> ().enabled = false;
		playerObject.AddComponent<Animator> ();
		GameObject puppyObject = At (scene, "Puppy");
		puppyObject.tag = "Puppy";
		player.puppy = puppyObject.AddComponent<StrawberryPuppy> ();
		player.puppy.enabled = false;
		strawberryGame.player = player;
		At (scene, "SceneLight/ShopLight");
		At (scene, "SceneLight").tag = "SceneLight";

		// UI.
		Transform uiRoot = At (scene, "UI").transform;
		uiRoot.gameObject.AddComponent<UIRoot> ();
		ui = uiRoot.gameObject.AddComponent<UIManager> ();
		ui.uiCamera = Add<Camera> (uiRoot, "UICamera");
		UIDatas datas = uiRoot.gameObject.AddComponent<UIDatas> ();
		datas.fruitSprites = new Sprite[9];
		datas.charSpriteIcons = new Sprite[9];
		datas.puppySpriteIcons = new Sprite[9];
		Add<UIPopup> (uiRoot, "GoToInAppPopup");
		Add<UIPopup> (uiRoot, "UnlockedPopup");
		Add<UIPage> (uiRoot, "StartPage");
		BuildShopPage (At (uiRoot, "ShopPage").transform);
		BuildInAppPage (At (uiRoot, "InAppPage").transform);

		scene.gameObject.SetActive (true);
		// Starts: the registry fills, the start pack is given; the player puts on her dress.
		EngineLoop.Advance (2);
		player.ResetGraphics ();
		EngineLoop.Advance (2);
	}

	private void BuildShopPage (Transform page)
	{
		page.gameObject.AddComponent<UIPage> ();
		shopPage = page.gameObject.AddComponent<UIShopPage> ();
		GameObject target = page.gameObject;

		Add<SpriteRenderer> (page, "TopRightAnchor/FruitsElements/FruitIcon");
		Add<UITextField> (page, "TopRightAnchor/FruitsElements/tfFruits");
		Add<UITextField> (page, "TopRightAnchor/CoinsElements/tfCoins");
		Add<UITextField> (page, "TopCenterAnchor/tfItemName");
		Add<UITextField> (page, "TopCenterAnchor/tfItemAllChars");
		UIScroller boostScroller = Add<UIScroller> (page, "BoostPageElements/BoostScroller");
		boostScroller.mSnapSpace = new Vector2 (0f, 1f);
		At (page, "BoostPageElements/BoostScroller/offsetNode");
		At (page, "BoostPageElements/scrollbar");
		UIScroller elements = Add<UIScroller> (page, "ShopElementsDA/ElementsScroller");
		elements.mSnapSpace = new Vector2 (2f, 0f);
		elements.onSnapXChanged.AddTarget (target, "Signal_ElementsScrollerSnapXChanged");
		At (page, "ShopElementsDA/ElementsScroller/offsetNode");
		Wire (Add<UIButton> (page, "ShopElements/RightAnchor/RightButton"), target, "Signal_OnRightRelease");
		Wire (Add<UIButton> (page, "ShopElements/LeftAnchor/LeftButton"), target, "Signal_OnLeftRelease");
		Wire (Add<UIButton> (page, "ShopElements/CenterAnchor/BuyButton"), target, "Signal_OnBuyRelease");
		Add<UITextField> (page, "ShopElements/CenterAnchor/BuyButton/buttonText");
		Add<SpriteRenderer> (page, "ShopElements/CenterAnchor/BuyButton/sprite");
		Wire (Add<UIButton> (page, "ShopElements/CenterAnchor/DisabledBuyButton"), target, "Signal_DisabledBuyButtonRelease");
		Wire (Add<UIButton> (page, "ShopElements/CenterAnchor/PlayButton"), target, "Signal_OnPlayRelease");
		Wire (Add<UIButton> (page, "ShopElements/CenterAnchor/BuyAllCharsButton"), target, "Signal_BuyAllCharsButtonRelease");
		Add<UITextField> (page, "ShopElements/CenterAnchor/BuyAllCharsButton/text");
		Wire (Add<UIButton> (page, "ShopElements/CenterAnchor/BuyInAppCharButton"), target, "Signal_BuyInAppCharButtonRelease");
		Add<UITextField> (page, "ShopElements/CenterAnchor/BuyInAppCharButton/text");
		At (page, "ShopElements/CenterAnchor/FxUIStars");
		Add<ParticleSystem> (page, "ShopElements/CenterAnchor/ChangeButtonPoof");
		Add<ParticleSystemRenderer> (page, "ShopElements/CenterAnchor/ChangeButtonPoof");
		At (page, "DownAnchor/ShopToggle_web");
		shopPage.buttonsInToggle = new UIButton[4];
		for (int i = 0; i < 4; i++)
		{
			shopPage.buttonsInToggle[i] = Add<UIButton> (page, "DownAnchor/ShopToggle/ShopButton" + (i + 1));
			Wire (shopPage.buttonsInToggle[i], target, "Signal_OnChangePage");
		}
		At (page, "DownAnchor/ShopToggle").AddComponent<UIToggleButton> ();

		shopPage.loadingWidget = At (page, "LoadingWidget");
		shopPage.loadingWidget.AddComponent<Animator> ();
		shopPage.newIcons = new GameObject[] { At (page, "NewIcons/Dress"), At (page, "NewIcons/Puppy"), At (page, "NewIcons/Fruit"), At (page, "NewIcons/Boost") };
		shopPage.newTagBigIcon = At (page, "NewTagBigIcon");
		shopPage.puppiesBaloon = At (page, "PuppiesBaloon");
		shopPage.charIcon = Add<SpriteRenderer> (page, "PuppiesBaloon/CharIcon");
		shopPage.boxesBaloon = At (page, "BoxesBaloon").transform;
		Add<SpriteRenderer> (page, "BoxesBaloon/FruitIcon");
		Add<UITextField> (page, "BoxesBaloon/FruitPrizeText");
		shopPage.iconNewClothes = At (page, "IconNewClothes");
		shopPage.tfPuppiesAbility = Add<UITextField> (page, "PuppiesAbility");
		shopPage.magnet = At (page, "Magnet");
		shopPage.BuyButtonsGroup = At (page, "ShopElements/CenterAnchor/BuyButtonsGroup");
		Wire (Add<UIButton> (page, "ShopElements/CenterAnchor/BuyButtonsGroup/BuyButton"), target, "Signal_OnBuyRelease");
		Add<UITextField> (page, "ShopElements/CenterAnchor/BuyButtonsGroup/BuyButton/text");
		Wire (Add<UIButton> (page, "ShopElements/CenterAnchor/BuyButtonsGroup/BuyInAppCharButton"), target, "Signal_BuyInAppCharButtonRelease");
		Add<UITextField> (page, "ShopElements/CenterAnchor/BuyButtonsGroup/BuyInAppCharButton/text");
		shopPage.BuyCharAndPuppyObj = At (page, "ShopElements/CenterAnchor/BuyCharAndPuppy");
		Wire (Add<UIButton> (page, "ShopElements/CenterAnchor/BuyCharAndPuppy"), target, "Signal_BuyInAppPuppyAndCharButtonRelease");
		Add<UITextField> (page, "ShopElements/CenterAnchor/BuyCharAndPuppy/text");
		Add<SpriteRenderer> (page, "ShopElements/CenterAnchor/BuyCharAndPuppy/charIcon");
		Add<SpriteRenderer> (page, "ShopElements/CenterAnchor/BuyCharAndPuppy/puppyIcon");
		shopPage.fingerParticles = Add<ParticleSystem> (page, "FingerParticles");

		shopPage.newTagPrefab = Prefab ("NewTag");
		shopPage.comingSoonObj = Prefab ("ComingSoonTag");
		Add<UITextField> (shopPage.comingSoonObj.transform, "ComingSoonText");

		GameObject row = Prefab ("BoostRow");
		row.AddComponent<UINineSlice> ();
		UIBoostObject boostRow = row.AddComponent<UIBoostObject> ();
		boostRow.tfName = Add<UITextField> (row.transform, "tfName");
		boostRow.tfDescription = Add<UITextField> (row.transform, "tfDescription");
		boostRow.tfLevel = Add<UITextField> (row.transform, "tfLevel");
		boostRow.tfPrice = Add<UITextField> (row.transform, "UpgradeButton/tfPrice");
		boostRow.upgradeButton = Add<UIButton> (row.transform, "UpgradeButton");
		shopPage.boostObjectPrefab = row;
	}

	private void BuildInAppPage (Transform page)
	{
		page.gameObject.AddComponent<UIPage> ();
		inAppPage = page.gameObject.AddComponent<UIInAppPage> ();
		inAppPage.tfPacks = Add<UITextField> (page, "TopRightAnchor/PacksElements/tfPacks");
		At (page, "TopRightAnchor/CoinsElements/PlusButton");
		Add<UITextField> (page, "TopRightAnchor/CoinsElements/tfCoins");
		foreach (string scroller in new string[] { "InAppScrollerChars", "InAppScroller", "InAppScrollerStickers", "InAppScrollerPuppies" })
		{
			Add<UIScroller> (page, scroller);
			At (page, scroller + "/offsetNode");
		}
		for (int i = 1; i <= 4; i++)
		{
			Wire (Add<UIButton> (page, "InAppToggle/InAppButton" + i), page.gameObject, "Signal_OnChangeInAppSection");
		}
		At (page, "InAppToggle").AddComponent<UIToggleButton> ();

		inAppPage.BigInAppButtonPrefab = InAppButtonPrefab (UIInAppObject.InAppButtonType.Premium);
		inAppPage.CharInAppButtonPrefab = InAppButtonPrefab (UIInAppObject.InAppButtonType.Character);
		inAppPage.MedInAppButtonPrefab = InAppButtonPrefab (UIInAppObject.InAppButtonType.Pack);
		inAppPage.InAppButtonPrefab = InAppButtonPrefab (UIInAppObject.InAppButtonType.Small);
		inAppPage.inAppsChars = new UIInAppPage.InAppData[] { InApp ("purchase_all_chars", UIInAppObject.InAppButtonType.Premium, false) };
		inAppPage.inAppsCoins = new UIInAppPage.InAppData[] { InApp ("coins_small", UIInAppObject.InAppButtonType.Small, false) };
		inAppPage.inAppsStickerPacks = new UIInAppPage.InAppData[] { InApp ("stickerpacks_small", UIInAppObject.InAppButtonType.Pack, true) };
		inAppPage.inAppsPuppy = new UIInAppPage.InAppData[0];
		inAppPage.inAppsPuppyAndChars = new UIInAppPage.InAppData[0];
		// Opens on the coins, away from the characters' first-visit animation.
		inAppPage.currentCategory = UIInAppPage.InAppCategories.Coins;
	}

	private static void SetCoins (int coins)
	{
		StrawberryPersistentData.Instance.SetTotalCoins (coins);
	}

	private static int Coins
	{
		get { return StrawberryPersistentData.Instance.GetTotalCoins (); }
	}

	private static T Item<T> (string id) where T : class, IShopItem
	{
		return StrawberryDataLoader.Instance.GetItemFromId (id) as T;
	}

	private UIButton ShopButton (string path)
	{
		return shopPage.transform.FindChild (path).GetComponent<UIButton> ();
	}

	/// <summary>Opens the shop on a category (ShopButton1 dresses .. ShopButton4 boosts) and lets its loads end.</summary>
	private void OpenShop (int category)
	{
		ui.GoToPage ("ShopPage");
		EngineLoop.Advance (5);
		ShopButton ("DownAnchor/ShopToggle/ShopButton" + category).Release ();
		EngineLoop.Advance (5);
	}

	/// <summary>Swipes the shop's scroller to the item of the fruit, as a drag that stops there does.</summary>
	private void ScrollTo (FruitType fruitType)
	{
		UIScroller scroller = shopPage.transform.FindChild ("ShopElementsDA/ElementsScroller").GetComponent<UIScroller> ();
		scroller.easeToSnapX (-ShopUtils.GetIndexFromFruitType (fruitType));
		scroller.onSnapXChanged.Invoke (scroller);
		EngineLoop.Advance (40);
	}
	#endregion

	[Fact]
	public void StartPackGivesStrawberryAndItsDress ()
	{
		BuildScene ();

		Assert.True (shop.IsFruitUnlocked (FruitType.Strawberry));
		Assert.False (shop.IsFruitUnlocked (FruitType.Orange));
		Assert.True (Item<Dress> ("dress_strawberry").equipped);
		Assert.Equal ("dress_strawberry", shop.GetSelectedDress ().id);
		Assert.Equal ("dress_strawberry", player.GetComponentInChildren<StrawberryShopItem> ().id);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void BuyingALockedCharacterUnlocksItsFruitAndGivesItsDress ()
	{
		BuildScene ();
		SetCoins (999);
		OpenShop (1);
		ScrollTo (FruitType.Orange);
		Assert.Equal ("dress_orange", shop.GetSelectedDress ().id);

		UIButton buy = ShopButton ("ShopElements/CenterAnchor/BuyButtonsGroup/BuyButton");
		buy.Release ();
		Assert.Equal (999, Coins);
		Assert.False (shop.IsFruitUnlocked (FruitType.Orange));
		Assert.Equal ("GoToInAppPopup", ui.FrontPopup.name);

		SetCoins (1500);
		buy.Release ();
		Assert.Equal (500, Coins);
		Assert.True (shop.IsFruitUnlocked (FruitType.Orange));
		Assert.True (Item<Dress> ("dress_orange").owned);
		Assert.True (Item<Dress> ("dress_orange").equipped);
		Assert.False (Item<Dress> ("dress_strawberry").equipped);
		Assert.False (Item<PuppySkin> ("puppy_orange").locked);
		Assert.Equal ("", errors.ToString ());
	}

	/// <summary>The arrows go round the character's own dresses; the buy button pays the shown one's price.</summary>
	[Fact]
	public void BuysAnotherDressOfTheCharacterWithCoins ()
	{
		BuildScene ();
		SetCoins (499);
		OpenShop (1);
		ShopButton ("ShopElements/LeftAnchor/LeftButton").Release ();
		EngineLoop.Advance (5);
		Assert.Equal ("dress_strawberry_2", shop.GetSelectedDress ().id);
		Assert.Equal ("dress_strawberry_2", player.GetComponentInChildren<StrawberryShopItem> ().id);

		UIButton buy = ShopButton ("ShopElements/CenterAnchor/BuyButton");
		buy.Release ();
		Assert.Equal (499, Coins);
		Assert.False (Item<Dress> ("dress_strawberry_2").owned);
		Assert.Equal ("GoToInAppPopup", ui.FrontPopup.name);

		SetCoins (600);
		buy.Release ();
		Assert.Equal (100, Coins);
		Assert.True (Item<Dress> ("dress_strawberry_2").owned);
		Assert.True (Item<Dress> ("dress_strawberry_2").equipped);
		Assert.False (Item<Dress> ("dress_strawberry").equipped);

		ShopButton ("ShopElements/RightAnchor/RightButton").Release ();
		EngineLoop.Advance (5);
		Assert.Equal ("dress_strawberry", shop.GetSelectedDress ().id);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void BuysAPuppySkinWithCoins ()
	{
		BuildScene ();
		StrawberryGame.Instance.GiveInApp ("pack_char_orange");
		SetCoins (1499);
		OpenShop (2);
		ScrollTo (FruitType.Orange);
		Assert.Equal ("puppy_orange", shop.GetSelectedPuppySkin ().id);

		UIButton buy = ShopButton ("ShopElements/CenterAnchor/BuyButtonsGroup/BuyButton");
		buy.Release ();
		Assert.Equal (1499, Coins);
		Assert.False (Item<PuppySkin> ("puppy_orange").owned);

		SetCoins (2000);
		buy.Release ();
		Assert.Equal (500, Coins);
		Assert.True (Item<PuppySkin> ("puppy_orange").owned);
		Assert.True (Item<PuppySkin> ("puppy_orange").equipped);
		Assert.False (Item<PuppySkin> ("puppy_strawberry").equipped);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void BuysAFruitBoxWithCoins ()
	{
		BuildScene ();
		SetCoins (99);
		OpenShop (3);

		UIButton buy = ShopButton ("ShopElements/CenterAnchor/BuyButton");
		buy.Release ();
		Assert.Equal (99, Coins);
		Assert.Equal (0, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Strawberry));

		SetCoins (150);
		buy.Release ();
		Assert.Equal (50, Coins);
		Assert.Equal (10, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Strawberry));
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void LeavingTheShopEquipsTheOwnedCharacterChosen ()
	{
		BuildScene ();
		StrawberryGame.Instance.GiveInApp ("pack_char_orange");
		Assert.True (Item<Dress> ("dress_orange").equipped);
		OpenShop (1);
		ScrollTo (FruitType.Strawberry);

		ui.GoToPage ("StartPage");
		EngineLoop.Advance (5);

		Assert.True (Item<Dress> ("dress_strawberry").equipped);
		Assert.False (Item<Dress> ("dress_orange").equipped);
		Assert.Equal (3, EncryptedPlayerPrefs.GetInt ("dress_strawberry_state", 0));
		Assert.Equal ("dress_strawberry", player.GetComponentInChildren<StrawberryShopItem> ().id);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void UpgradesABoostWithCoins ()
	{
		BuildScene ();
		SetCoins (300);
		OpenShop (4);
		UIBoostObject row = shopPage.GetComponentInChildren<UIBoostObject> ();
		StrawberryBoostsManager.BoostData boost = StrawberryBoostsManager.Instance.boosts[0];

		row.upgradeButton.Release ();
		Assert.Equal (50, Coins);
		Assert.Equal (2, boost.GetLevel ());
		Assert.Equal ("2", row.tfLevel.text);
		Assert.Equal ("500", row.tfPrice.text);

		row.upgradeButton.Release ();
		Assert.Equal (50, Coins);
		Assert.Equal (2, boost.GetLevel ());
		Assert.Equal ("GoToInAppPopup", ui.FrontPopup.name);
		Assert.Equal ("", errors.ToString ());
	}

	private UIButton InAppButton (string scroller)
	{
		return inAppPage.transform.FindChild (scroller).GetComponentInChildren<UIInAppObject> ().buyButton;
	}

	[Fact]
	public void BuysAPackWithCoinsOnTheInAppPage ()
	{
		BuildScene ();
		SetCoins (500);
		inAppPage.currentCategory = UIInAppPage.InAppCategories.Stickerpacks;
		ui.GoToPage ("InAppPage");
		EngineLoop.Advance (2);

		InAppButton ("InAppScrollerStickers").Release ();

		Assert.Equal (200, Coins);
		Assert.Equal (3, StrawberryPersistentData.Instance.GetStickerPacksCount (StrawberryStickersManager.StickerPackType.Small));
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void ARealMoneyPurchaseGivesThePackOnlyOncePaid ()
	{
		BuildScene ();
		InAppUtils.SetProduct ("coins_small", "0,99 €", 0.99m, "EUR");
		ui.GoToPage ("InAppPage");
		EngineLoop.Advance (2);

		UIButton buy = InAppButton ("InAppScroller");
		Assert.Equal ("0,99 €", buy.GetComponentInChildren<UITextField> ().text);
		buy.Release ();
		EngineLoop.Advance (60);
		Assert.Equal (0, Coins);

		Assert.Equal ("coins_small", InAppUtils.CompletePendingPurchase (true));
		Assert.Equal (1000, Coins);
		Assert.Equal (0, EncryptedPlayerPrefs.GetInt ("user_hacked_purchases", 0));
		Assert.Null (InAppUtils.CompletePendingPurchase (true));
		Assert.Equal (1000, Coins);
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void APurchaseThatFailsValidationMarksThePlayer ()
	{
		BuildScene ();
		ui.GoToPage ("InAppPage");
		EngineLoop.Advance (2);

		InAppButton ("InAppScroller").Release ();
		InAppUtils.CompletePendingPurchase (false);

		Assert.Equal (1, EncryptedPlayerPrefs.GetInt ("user_hacked_purchases", 0));
		Assert.Equal (1000, Coins);
		Assert.Equal ("", errors.ToString ());
	}
}
