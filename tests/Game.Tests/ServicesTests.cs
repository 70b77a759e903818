using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Analytics, ads and Google Play in the whole main scene: the start page, a run to its reward page, the store's
/// answer to StrawberryGame, the feats' events reaching the achievements, the cloud manager on sign-in. The
/// stand-ins are only read or told what the player did (watched a video, paid).
/// </summary>
public class ServicesTests : Game
{
	public ServicesTests ()
	{
		Start ();
	}

	private static Dictionary<string, string> LastEvent (string name)
	{
		List<UnitySdkOmniataImplementation.TrackedEvent> found = UnityEngine.Object.FindObjectOfType<UnitySdkOmniataImplementation> ().Find (name);
		Assert.NotEmpty (found);
		return found[found.Count - 1].parameters;
	}

	[Fact]
	public void TheStartPageVisitIsTracked ()
	{
		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		Assert.Equal ("start_page", LastEvent (OmniataIds.Evt_UiMenu)[OmniataIds.Param_Menu]);
		NoErrors ();
	}

	[Fact]
	public void ARunsEndIsTrackedWithItsResults ()
	{
		// A track of walls: she crashes, the save-me offer runs out, the reward page shows.
		Only ("Wall");
		Tap ("PlayButton");
		Assert.True (Within (20f, () => scene.ui.ActivePageName == "RewardPage"));

		Dictionary<string, string> run = LastEvent (OmniataIds.Evt_Run);
		Assert.Equal (StrawberryShopItemsManager.Instance.GetSelectedDress ().id, run[OmniataIds.Param_Character]);
		Assert.Equal (StrawberryPersistentData.Instance.GetBestMeters ().ToString (), run[OmniataIds.Param_DistanceCovered]);
		Assert.Equal ("Wall", run[OmniataIds.Param_KillingObstacle]);
		// The save-me offer ran out: its whole wait went by.
		Dictionary<string, string> saveMe = LastEvent (OmniataIds.Evt_SaveMe);
		Assert.InRange (float.Parse (saveMe[OmniataIds.Param_SaveMeTimePassed], CultureInfo.InvariantCulture), 3.4f, 3.5f);
		Assert.InRange (float.Parse (saveMe[OmniataIds.Param_SaveMeTimeRemaining], CultureInfo.InvariantCulture), 0f, 0.1f);
		EngineLoop.SendApplicationPause (true);
		Assert.Equal ("1", LastEvent (OmniataIds.Evt_SessionEnd)[OmniataIds.Param_NumRuns]);
		NoErrors ();
	}

	[Fact]
	public void AFreeCoinsVideoGivesItsCoinsOnlyWhenWatched ()
	{
		StrawberryCoinsServiceManager coinsService = StrawberryCoinsServiceManager.Instance;
		AdNetwork ads = coinsService.GetComponent<AdNetwork> ();
		int coins = Coins;
		Tap ("VideoButton");
		Assert.True (ads.IsVideoPlaying);
		ads.FinishVideo (false);
		Assert.Equal (coins, Coins);
		Assert.Equal ("0", LastEvent (OmniataIds.Evt_VideoAds)[OmniataIds.Param_VideoAdsCompleted]);

		Tap ("VideoButton");
		ads.FinishVideo (true);
		Assert.Equal (coins + coinsService.freeCoinsPerVideo, Coins);
		Dictionary<string, string> watched = LastEvent (OmniataIds.Evt_VideoAds);
		Assert.Equal ("1", watched[OmniataIds.Param_VideoAdsCompleted]);
		Assert.Equal (coinsService.freeCoinsPerVideo.ToString (), watched[OmniataIds.Param_Coins]);
		NoErrors ();
	}

	[Fact]
	public void APaidPurchaseIsTrackedAndEndsInterstitials ()
	{
		InAppUtils.SetProduct ("coins_small", "0,99 €", 0.99m, "EUR");
		Assert.False (StrawberryChartboostManager.Instance.IsPurchaser);

		// The game asks the store; the player pays.
		Buy ("coins_small");

		Dictionary<string, string> revenue = LastEvent (OmniataIds.Evt_Purchase);
		Assert.Equal ("coins_small", revenue[OmniataIds.Param_ProductId]);
		Assert.Equal ("EUR", revenue[OmniataIds.Param_CurrencyCode]);
		Assert.Equal ("" + 0.99m, revenue[OmniataIds.Param_Total]);
		UnitySdkAppsFlyerImplementation.TrackedEvent appsFlyer = UnityEngine.Object.FindObjectOfType<UnitySdkAppsFlyerImplementation> ().events[0];
		Assert.Equal ("InAppPurchase", appsFlyer.name);
		Assert.Equal ("EUR", appsFlyer.currencyCode);
		Assert.True (StrawberryChartboostManager.Instance.IsPurchaser);
		NoErrors ();
	}

	[Fact]
	public void AchievementsReachPlayGamesAfterSignIn ()
	{
		// The first achievement: one cupcake baked.
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.Bake, 0);
		Assert.Equal (0.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAA"));

		StrawberryAchievements.Instance.AuthenticatePlayServices ();

		Assert.True (GooglePlayServicesManager.Instance.IsLoggedIn);
		Assert.Equal (100.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAA"));
		NoErrors ();
	}

	[Fact]
	public void TheCloudSaveMovesToSavedGamesAndIsReadBack ()
	{
		PlayGames.WriteCloudSave (Encoding.ASCII.GetBytes ("saved progress"));

		StrawberryAchievements.Instance.AuthenticatePlayServices ();
		Assert.True (StrawberryCloudManager.Instance.CloudRequestDone);
		Assert.Equal ("saved progress", PlayerPrefs.GetString ("__sync__", ""));
		GooglePlayServicesManager.Instance.DeleteCloudSave (deleted => Assert.True (deleted));

		// The next start reads it from the saved games.
		Start ();
		PlayerPrefs.DeleteKey ("__sync__");
		StrawberryAchievements.Instance.AuthenticatePlayServices ();
		Assert.True (StrawberryCloudManager.Instance.iCloudIsEnabled);
		Assert.Equal ("saved progress", PlayerPrefs.GetString ("__sync__", ""));
		NoErrors ();
	}

	[Fact]
	public void AFreshInstallUploadsNothingWhileTheCloudSaveWaitsToBeRestored ()
	{
		// The account's saved game, read at sign-in on a fresh install: it waits under __sync__ until a page restores it.
		PlayGames.SignIn (signedIn => { });
		PlayGames.WriteSavedGame ("save", Encoding.ASCII.GetBytes ("saved progress"), written => { });
		Install (PlayGamesPlugin.FilePath);
		Start ();
		StrawberryAchievements.Instance.AuthenticatePlayServices ();

		// A run ends (the reward page saves) before any page that restores the saved game shows.
		Only ("Wall");
		Tap ("PlayButton");
		Assert.True (Within (20f, () => scene.ui.ActivePageName == "RewardPage"));
		PlayGames.ReadSavedGame ("save", (read, bytes) => Assert.Equal ("saved progress", Encoding.ASCII.GetString (bytes)));
		NoErrors ();
	}

	[Fact]
	public void AchievementProgressMadeSignedOutReachesPlayGamesAfterARestart ()
	{
		// The first cupcake, baked signed out; the game saves its state, then starts again.
		StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.Bake, 0);
		StrawberryDataLoader.Instance.SaveData ();

		Start ();
		StrawberryAchievements.Instance.AuthenticatePlayServices ();
		Assert.Equal (100.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAA"));
		NoErrors ();
	}
}
