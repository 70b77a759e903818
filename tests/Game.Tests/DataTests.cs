using System;
using UnityEngine;
using TorroVex.Shop;
using Xunit;

/// <summary>
/// The game's data, saves and languages, through the whole main scene as the host builds it: the data read at
/// start, the player's totals kept over a restart, the cloud save restored on a fresh install, the language switch.
/// </summary>
public class DataTests : Game
{
	/// <summary>Signs in to Google Play as the options popup's achievements button does.</summary>
	private void SignIn ()
	{
		Tap ("OptionsButton");
		Tap ("AchievementsButton");
		Tap ("CloseButton");
		Assert.True (StrawberryCloudManager.Instance.CloudRequestDone);
	}

	private static StrawberryPersistentData Data
	{
		get { return StrawberryPersistentData.Instance; }
	}

	private static int[] Fruits ()
	{
		return Array.ConvertAll ((FruitType[])Enum.GetValues (typeof (FruitType)), f => Data.GetFruitQuantity (f));
	}

	private string OptionsText (string path)
	{
		Tap ("OptionsButton");
		string text = UIManager.Instance.FrontPopup.transform.FindChild ("PopupElements/" + path).GetComponent<UITextField> ().text;
		Tap ("CloseButton");
		return text;
	}

	[Fact]
	public void TheGameLoadsItsDataAtStart ()
	{
		Start ();
		StrawberryDataLoader loader = StrawberryDataLoader.Instance;

		Assert.True (ShopUtils.GetFruitsCount () >= 2);
		for (int i = 0; i < ShopUtils.GetFruitsCount (); i++)
		{
			foreach (ItemType type in Enum.GetValues (typeof (ItemType)))
			{
				IShopItem item = loader.GetItemFromFruitype (ShopUtils.GetFruitTypeByIndex (i), type);
				Assert.NotNull (item);
				Assert.Same (item, loader.GetItemFromId (item.id));
			}
		}
		Assert.NotNull (loader.GetPack ("purchase_all_chars"));
		foreach (StrawberryBoostsManager.BoostData boost in StrawberryBoostsManager.Instance.boosts)
		{
			StrawberryDataLoader.Boost data = loader.GetBoost (boost.type);
			Assert.Equal (data.upgradePrices.Length + 1, data.values.Length);
			Assert.NotEqual ("", loader.GetLocaleString (data.name));
		}
		Assert.Equal (loader.saveMeData.maxCount, loader.saveMeData.prices.Length);
		Assert.True (loader.puppyData.activationDistance > 0f);
		Assert.NotEmpty (loader.decks);
		Assert.Equal ("en", loader.GetLocaleCode ());
		Assert.Equal ("Yes", loader.GetLocaleString ("yes"));
		NoErrors ();
	}

	[Fact]
	public void CoinsFruitsAndBestMetersSurviveARestart ()
	{
		Start ();
		// Coins and fruits before the run, so that none of the totals is zero.
		Buy ("coins_small");
		Buy ("purchase_all_chars");
		Tap ("PlayButton");
		for (int i = 0; i < 120 && scene.ui.ActivePageName != "RewardPage"; i++)
		{
			EngineLoop.AdvanceSeconds (1f);
		}
		Assert.Equal ("RewardPage", scene.ui.ActivePageName);
		int coins = Coins;
		int[] fruits = Fruits ();
		int best = Data.GetBestMeters ();
		Assert.True (best > 0);

		Start ();

		Assert.Equal (coins, Coins);
		Assert.Equal (fruits, Fruits ());
		Assert.Equal (best, Data.GetBestMeters ());
		NoErrors ();
	}

	[Fact]
	public void ACloudSaveRestoredOnAFreshInstallGivesBackWhatWasOwned ()
	{
		Start ();
		SignIn ();
		Buy ("purchase_all_chars");
		IShopItem orange = StrawberryDataLoader.Instance.GetItemFromFruitype (FruitType.Orange, ItemType.UnlockFruit);
		Assert.True (orange.owned);
		int[] fruits = Fruits ();
		int packs = Data.GetStickerPacksCount ();

		// Another device: its own prefs, the same Google Play account. Coins bought there before signing in stay.
		Install (PlayGamesPlugin.FilePath);
		Start ();
		Assert.False (StrawberryDataLoader.Instance.GetItemFromId (orange.id).owned);
		Buy ("coins_small");
		int coins = Coins;
		SignIn ();
		Tap ("InAppButton");

		Assert.True (StrawberryDataLoader.Instance.GetItemFromId (orange.id).owned);
		Assert.True (StrawberryDataLoader.Instance.GetPack ("purchase_all_chars").owned);
		Assert.Equal (fruits, Fruits ());
		Assert.Equal (packs, Data.GetStickerPacksCount ());
		Assert.Equal (coins, Coins);
		NoErrors ();
	}

	[Fact]
	public void ChangingTheLanguageChangesTheTexts ()
	{
		Start ();
		// The player chose Spanish in an earlier run; the choice is kept.
		StrawberryDataLoader.Instance.ForceChangeLanguage ("es");
		Start ();
		Assert.Equal ("Para padres", OptionsText ("ForParentButton/buttonText"));

		// The start page's selector as a switch, with what the scene lacks for one (its type, its flags, the call to
		// Initialize): its flag goes back to English.
		UILanguageSelector selector = scene.uiRoot.transform.FindChild ("StartPage").GetComponent<UIStartPage> ().languageSelector;
		selector.SelectorType = UILanguageSelector.Type.SWITCH;
		Transform flags = new GameObject ("FlagStates").transform;
		SceneKit.Sprite (flags, "en");
		SceneKit.Sprite (flags, "es");
		selector.Initialize ();
		selector.transform.FindChild ("FlagButton").GetComponent<UIButton> ().Release ();

		Assert.Equal ("For parents", OptionsText ("ForParentButton/buttonText"));
		Assert.Equal ("en", StrawberryDataLoader.ForcedLang);
		NoErrors ();
	}

	[Fact]
	public void UnknownIdsKeysAndLanguagesGiveNothingOrEnglish ()
	{
		Start ();
		StrawberryDataLoader loader = StrawberryDataLoader.Instance;

		Assert.Null (loader.GetPack ("no_such_pack"));
		Assert.Null (loader.GetItemFromId ("no_such_item"));
		Assert.Equal ("", loader.GetLocaleString ("no_such_key"));
		loader.ChangeLanguage ("pt");
		Assert.Equal ("en", loader.GetLocaleCode ());
		Assert.Equal ("Yes", loader.GetLocaleString ("yes"));
	}

	[Fact]
	public void AShorterRunKeepsTheBestMeters ()
	{
		Start ();
		Data.SetBestMeters (500);
		Data.SetBestMeters (200);
		Assert.Equal (500, Data.GetBestMeters ());
	}
}
