using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TorroVex.Shop;
using Xunit;

/// <summary>
/// The game's data, saves and languages, through the whole main scene as the host builds it: the data read at
/// start, the player's totals kept over a restart, the cloud save restored on a fresh install, the language switch.
/// </summary>
[Collection ("Engine")]
public class DataTests : IDisposable
{
	private readonly List<string> dataPaths = new List<string> ();
	private readonly StringWriter errors = new StringWriter ();
	private readonly TextWriter standardError = Console.Error;
	private MainScene.Objects scene;

	public DataTests ()
	{
		Console.SetError (errors);
	}

	public void Dispose ()
	{
		EngineLoop.Reset ();
		Console.SetError (standardError);
		foreach (string path in dataPaths)
		{
			Directory.Delete (path, true);
		}
	}

	#region Game
	/// <summary>A new install: an empty persistent data folder, holding only the given files of another one.</summary>
	private string Install (params string[] files)
	{
		string path = Path.Combine (Path.GetTempPath (), "datatests-" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (path);
		foreach (string file in files)
		{
			File.Copy (file, Path.Combine (path, Path.GetFileName (file)));
		}
		dataPaths.Add (path);
		return path;
	}

	/// <summary>The game starts on that data, the tutorials over, and waits until the start page takes taps.</summary>
	private void Start (string dataPath)
	{
		EngineLoop.Reset ();
		EngineLoop.PersistentDataPath = dataPath;
		foreach (string key in new string[] { "firstTimeTutorial", "cooklabTutorialActive", "ingameTutorialActive", "stickerTutorialActive" })
		{
			EncryptedPlayerPrefs.SetInt (key, 1);
		}
		scene = MainScene.Build ();
		EngineLoop.AdvanceSeconds (0.5f);
	}

	private void Tap (string button)
	{
		Assert.True (SceneKit.Tap (button), button);
		EngineLoop.AdvanceSeconds (0.5f);
	}

	/// <summary>Signs in to Google Play as the options popup's achievements button does.</summary>
	private void SignIn ()
	{
		Tap ("OptionsButton");
		Tap ("AchievementsButton");
		Tap ("CloseButton");
		Assert.True (StrawberryCloudManager.Instance.CloudRequestDone);
	}

	private static void Buy (string product)
	{
		InAppUtils.PurchaseProduct (product);
		InAppUtils.CompletePendingPurchase (true);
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
	#endregion

	[Fact]
	public void TheGameLoadsItsDataAtStart ()
	{
		Start (Install ());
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
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void CoinsFruitsAndBestMetersSurviveARestart ()
	{
		string install = Install ();
		Start (install);
		// Coins and fruits before the run, so that none of the totals is zero.
		Buy ("coins_small");
		Buy ("purchase_all_chars");
		Tap ("PlayButton");
		for (int i = 0; i < 120 && scene.ui.ActivePageName != "RewardPage"; i++)
		{
			EngineLoop.AdvanceSeconds (1f);
		}
		Assert.Equal ("RewardPage", scene.ui.ActivePageName);
		int coins = Data.GetTotalCoins ();
		int[] fruits = Fruits ();
		int best = Data.GetBestMeters ();
		Assert.True (best > 0);

		Start (install);

		Assert.Equal (coins, Data.GetTotalCoins ());
		Assert.Equal (fruits, Fruits ());
		Assert.Equal (best, Data.GetBestMeters ());
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void ACloudSaveRestoredOnAFreshInstallGivesBackWhatWasOwned ()
	{
		string first = Install ();
		Start (first);
		SignIn ();
		Buy ("purchase_all_chars");
		IShopItem orange = StrawberryDataLoader.Instance.GetItemFromFruitype (FruitType.Orange, ItemType.UnlockFruit);
		Assert.True (orange.owned);
		int[] fruits = Fruits ();
		int packs = Data.GetStickerPacksCount ();

		// Another device: its own prefs, the same Google Play account. Coins bought there before signing in stay.
		Start (Install (PlayGamesPlugin.FilePath));
		Assert.False (StrawberryDataLoader.Instance.GetItemFromId (orange.id).owned);
		Buy ("coins_small");
		int coins = Data.GetTotalCoins ();
		SignIn ();
		Tap ("InAppButton");

		Assert.True (StrawberryDataLoader.Instance.GetItemFromId (orange.id).owned);
		Assert.True (StrawberryDataLoader.Instance.GetPack ("purchase_all_chars").owned);
		Assert.Equal (fruits, Fruits ());
		Assert.Equal (packs, Data.GetStickerPacksCount ());
		Assert.Equal (coins, Data.GetTotalCoins ());
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void ChangingTheLanguageChangesTheTexts ()
	{
		string install = Install ();
		Start (install);
		// The player chose Spanish in an earlier run; the choice is kept.
		StrawberryDataLoader.Instance.ForceChangeLanguage ("es");
		Start (install);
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
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void UnknownIdsKeysAndLanguagesGiveNothingOrEnglish ()
	{
		Start (Install ());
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
		Start (Install ());
		Data.SetBestMeters (500);
		Data.SetBestMeters (200);
		Assert.Equal (500, Data.GetBestMeters ());
	}
}
