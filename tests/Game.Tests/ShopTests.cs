using UnityEngine;
using TorroVex.Shop;
using Xunit;

/// <summary>
/// The shop's jobs in the whole main scene, driven by taps and swipes: the shop page from the start page, its
/// categories, arrows, buy and upgrade buttons; the in-app page's offers; the store's answer to StrawberryGame.
/// </summary>
public class ShopTests : Game
{
	private readonly StrawberryShopItemsManager shop;
	private readonly StrawberryPlayer player;

	public ShopTests ()
	{
		Start ();
		shop = StrawberryShopItemsManager.Instance;
		player = scene.game.player;
	}

	private static void SetCoins (int coins)
	{
		StrawberryPersistentData.Instance.SetTotalCoins (coins);
	}

	private static T Item<T> (string id) where T : class, IShopItem
	{
		return StrawberryDataLoader.Instance.GetItemFromId (id) as T;
	}

	/// <summary>The buy button is refused: the popup that offers coins comes up, and is closed.</summary>
	private void Refused ()
	{
		Assert.Equal ("GoToInAppPopup", scene.ui.FrontPopup.name);
		Tap ("CloseButton");
	}

	/// <summary>Opens the shop from the start page on a category (ShopButton1 dresses .. ShopButton4 boosts).</summary>
	private void OpenShop (int category)
	{
		Tap ("ShopButton");
		Tap ("ShopButton" + category);
		EngineLoop.AdvanceSeconds (0.5f);
	}

	/// <summary>Swipes the shop's items by one: to the next (the next fruit's) or back.</summary>
	private void SwipeItems (bool next)
	{
		SceneKit.Swipe (new Vector3 (next ? 0.7f : -0.7f, 0f, 0f), new Vector3 (next ? -0.7f : 0.7f, 0f, 0f));
	}

	[Fact]
	public void BuyingALockedCharacterUnlocksItsFruitAndGivesItsDress ()
	{
		// The start pack: the strawberry and her dress, worn.
		Assert.True (shop.IsFruitUnlocked (FruitType.Strawberry));
		Assert.True (Item<Dress> ("dress_strawberry").equipped);
		Assert.Equal ("dress_strawberry", player.GetComponentInChildren<StrawberryShopItem> ().id);

		SetCoins (999);
		OpenShop (1);
		SwipeItems (true);
		Assert.Equal ("dress_orange", shop.GetSelectedDress ().id);
		Tap ("BuyButton");
		Assert.Equal (999, Coins);
		Assert.False (shop.IsFruitUnlocked (FruitType.Orange));
		Refused ();

		SetCoins (1500);
		Tap ("BuyButton");
		Assert.Equal (500, Coins);
		Assert.True (shop.IsFruitUnlocked (FruitType.Orange));
		Assert.True (Item<Dress> ("dress_orange").owned);
		Assert.True (Item<Dress> ("dress_orange").equipped);
		Assert.False (Item<Dress> ("dress_strawberry").equipped);
		Assert.False (Item<PuppySkin> ("puppy_orange").locked);
		NoErrors ();
	}

	/// <summary>The arrows go round the character's own dresses; the buy button pays the shown one's price.</summary>
	[Fact]
	public void BuysAnotherDressOfTheCharacterWithCoins ()
	{
		SetCoins (499);
		OpenShop (1);
		Tap ("LeftButton");
		Assert.Equal ("dress_strawberry_2", shop.GetSelectedDress ().id);
		Assert.Equal ("dress_strawberry_2", player.GetComponentInChildren<StrawberryShopItem> ().id);

		Tap ("BuyButton");
		Assert.Equal (499, Coins);
		Assert.False (Item<Dress> ("dress_strawberry_2").owned);
		Refused ();

		SetCoins (600);
		Tap ("BuyButton");
		Assert.Equal (100, Coins);
		Assert.True (Item<Dress> ("dress_strawberry_2").owned);
		Assert.True (Item<Dress> ("dress_strawberry_2").equipped);
		Assert.False (Item<Dress> ("dress_strawberry").equipped);

		Tap ("RightButton");
		Assert.Equal ("dress_strawberry", shop.GetSelectedDress ().id);
		NoErrors ();
	}

	[Fact]
	public void BuysAPuppySkinWithCoins ()
	{
		StrawberryGame.Instance.GiveInApp ("pack_char_orange");
		SetCoins (1499);
		// The puppies open on the selected character's.
		OpenShop (2);
		Assert.Equal ("puppy_orange", shop.GetSelectedPuppySkin ().id);

		Tap ("BuyButton");
		Assert.Equal (1499, Coins);
		Assert.False (Item<PuppySkin> ("puppy_orange").owned);
		Refused ();

		SetCoins (2000);
		Tap ("BuyButton");
		Assert.Equal (500, Coins);
		Assert.True (Item<PuppySkin> ("puppy_orange").owned);
		Assert.True (Item<PuppySkin> ("puppy_orange").equipped);
		Assert.False (Item<PuppySkin> ("puppy_strawberry").equipped);
		NoErrors ();
	}

	[Fact]
	public void BuysAFruitBoxWithCoins ()
	{
		SetCoins (99);
		OpenShop (3);
		Tap ("BuyButton");
		Assert.Equal (99, Coins);
		Assert.Equal (0, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Strawberry));
		Refused ();

		SetCoins (150);
		Tap ("BuyButton");
		Assert.Equal (50, Coins);
		Assert.Equal (10, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Strawberry));
		NoErrors ();
	}

	[Fact]
	public void LeavingTheShopEquipsTheOwnedCharacterChosen ()
	{
		StrawberryGame.Instance.GiveInApp ("pack_char_orange");
		Assert.True (Item<Dress> ("dress_orange").equipped);
		OpenShop (1);
		SwipeItems (false);
		Assert.Equal ("dress_strawberry", shop.GetSelectedDress ().id);

		Tap ("BackButton");
		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		Assert.True (Item<Dress> ("dress_strawberry").equipped);
		Assert.False (Item<Dress> ("dress_orange").equipped);
		Assert.Equal (3, EncryptedPlayerPrefs.GetInt ("dress_strawberry_state", 0));
		Assert.Equal ("dress_strawberry", player.GetComponentInChildren<StrawberryShopItem> ().id);
		NoErrors ();
	}

	/// <summary>The dress's two materials share one texture: its mip bias, changed for the shop, is the game's again after.</summary>
	[Fact]
	public void LeavingTheShopGivesTheDressItsGameLookBack ()
	{
		Texture2D texture = new Texture2D (1, 1, TextureFormat.RGBA32, false);
		Material[] materials = { (Material)Resources.Load ("dress_a", typeof (Material)), (Material)Resources.Load ("dress_b", typeof (Material)) };
		System.Array.ForEach (materials, m => m.mainTexture = texture);
		player.GetComponentInChildren<StrawberryShopItem> ().GetComponent<Renderer> ().sharedMaterials = materials;
		OpenShop (1);
		Assert.Equal (-1f, texture.mipMapBias);

		Tap ("BackButton");
		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		Assert.Equal (0f, texture.mipMapBias);
		NoErrors ();
	}

	[Fact]
	public void UpgradesABoostWithCoins ()
	{
		SetCoins (300);
		OpenShop (4);
		UIBoostObject row = scene.uiRoot.GetComponentInChildren<UIBoostObject> ();
		StrawberryBoostsManager.BoostData boost = StrawberryBoostsManager.Instance.boosts[0];

		SceneKit.Tap (SceneKit.ScreenPoint (row.upgradeButton));
		Assert.Equal (50, Coins);
		Assert.Equal (2, boost.GetLevel ());
		Assert.Equal ("2", row.tfLevel.text);
		Assert.Equal ("500", row.tfPrice.text);

		SceneKit.Tap (SceneKit.ScreenPoint (row.upgradeButton));
		Assert.Equal (50, Coins);
		Assert.Equal (2, boost.GetLevel ());
		Assert.Equal ("GoToInAppPopup", scene.ui.FrontPopup.name);
		NoErrors ();
	}

	[Fact]
	public void TheBoostOfferAfterARunLeavesTwoSessionsBetweenShows ()
	{
		// Coins for any boost's first upgrade; the fourth session in a row without a visit to the boosts offers one.
		SetCoins (300);
		StrawberryBoostsManager boosts = StrawberryBoostsManager.Instance;
		bool[] offered = new bool[7];
		for (int session = 0; session < offered.Length; session++)
		{
			// Each run's start (StrawberryGame's OnStartGame); the reward page shows the offer that holds.
			boosts.SendMessage ("OnStartGame");
			offered[session] = boosts.boostToShowAfterReward.IsValidAndBuyable ();
			if (offered[session])
			{
				boosts.boostToShowAfterReward.OnShow ();
			}
		}
		Assert.Equal (new bool[] { false, false, false, true, false, false, true }, offered);
		NoErrors ();
	}

	/// <summary>Opens the in-app page from the start page on a section (InAppButton2 coins, InAppButton3 sticker packs); gives the first offer's buy button.</summary>
	private UIButton OpenInApp (string section, string scroller)
	{
		Tap ("InAppButton");
		Tap (section);
		UIButton buy = scene.uiRoot.transform.FindChild ("InAppPage/" + scroller).GetComponentInChildren<UIInAppObject> ().buyButton;
		Assert.Same (buy, UIManager.Instance.GetFirstButtonUnder (SceneKit.ScreenPoint (buy)));
		return buy;
	}

	[Fact]
	public void BuysAPackWithCoinsOnTheInAppPage ()
	{
		SetCoins (500);
		SceneKit.Tap (SceneKit.ScreenPoint (OpenInApp ("InAppButton3", "InAppScrollerStickers")));

		Assert.Equal (200, Coins);
		Assert.Equal (3, StrawberryPersistentData.Instance.GetStickerPacksCount (StrawberryStickersManager.StickerPackType.Small));
		NoErrors ();
	}

	[Fact]
	public void ARealMoneyPurchaseGivesThePackOnlyOncePaid ()
	{
		InAppUtils.SetProduct ("coins_small", "0,99 €", 0.99m, "EUR");
		UIButton buy = OpenInApp ("InAppButton2", "InAppScroller");
		Assert.Equal ("0,99 €", buy.GetComponentInChildren<UITextField> ().text);
		SceneKit.Tap (SceneKit.ScreenPoint (buy));
		EngineLoop.Advance (60);
		Assert.Equal (0, Coins);

		Assert.Equal ("coins_small", InAppUtils.CompletePendingPurchase (true));
		Assert.Equal (1000, Coins);
		Assert.Equal (0, EncryptedPlayerPrefs.GetInt ("user_hacked_purchases", 0));
		Assert.Null (InAppUtils.CompletePendingPurchase (true));
		Assert.Equal (1000, Coins);
		NoErrors ();
	}

	[Fact]
	public void APurchaseThatFailsValidationMarksThePlayer ()
	{
		InAppUtils.SetProduct ("coins_small", "0,99 €", 0.99m, "EUR");
		SceneKit.Tap (SceneKit.ScreenPoint (OpenInApp ("InAppButton2", "InAppScroller")));
		InAppUtils.CompletePendingPurchase (false);

		Assert.Equal (1, EncryptedPlayerPrefs.GetInt ("user_hacked_purchases", 0));
		Assert.Equal (1000, Coins);
		NoErrors ();
	}
}
