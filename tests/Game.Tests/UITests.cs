using System;
using TorroVex.Shop;
using UnityEngine;
using Xunit;

/// <summary>
/// The UI framework's page jobs in the whole main scene, driven by taps and keys through the stand-in's Input:
/// pause and resume with the countdown, a page and back, the back key, the options' tutorial button, and the buttons
/// that must not fire.
/// </summary>
public class UITests : Game
{
	public UITests ()
	{
		Start ();
	}

	private float Meters
	{
		get { return scene.game.player.GetMeters (); }
	}

	private static bool ClockPaused
	{
		get { return TimeManager.Instance.MasterSource.IsPaused && Time.timeScale == 0f; }
	}

	/// <summary>Plays from the start page on a track of plain meadow (nothing to crash into) until she runs.</summary>
	private void StartRun ()
	{
		Only ("Meadow");
		Tap ("PlayButton");
		StrawberryCharacter character = scene.game.player.GetComponent<StrawberryCharacter> ();
		// The day's missions are told in a notice over the page first.
		Assert.True (Within (8f, () => character.GetState () == StrawberryCharacter.State.Running && scene.ui.FrontPopup == null));
	}

	[Fact]
	public void PauseStopsTheRunAndResumeRunsItAgainAfterTheCountdown ()
	{
		StartRun ();
		Assert.True (SceneKit.Tap ("PauseButton"));
		Assert.Equal ("PausePopup", scene.ui.FrontPopup.name);
		float meters = Meters;
		EngineLoop.AdvanceSeconds (1f);
		Assert.True (ClockPaused);
		Assert.Equal (meters, Meters);

		Assert.True (SceneKit.Tap ("ResumeButton"));
		Assert.Null (scene.ui.FrontPopup);
		GameObject countdown = scene.uiObjects.ingamePage.countDownObj;
		EngineLoop.AdvanceSeconds (2.8f);
		Assert.True (countdown.activeSelf && ClockPaused);
		Assert.Equal (meters, Meters);

		Assert.True (Within (0.5f, () => !countdown.activeSelf));
		EngineLoop.AdvanceSeconds (1f);
		Assert.False (ClockPaused);
		Assert.True (Meters > meters + 5f);
		NoErrors ();
	}

	[Fact]
	public void APageGoesBackToThePageItCameFrom ()
	{
		// The shop's back button goes back through the history and takes the page off it.
		Tap ("ShopButton");
		Assert.Equal ("ShopPage", scene.ui.ActivePageName);
		Assert.Equal ("StartPage", scene.ui.PreviousPageName);
		Tap ("BackButton");
		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		Assert.Equal ("", scene.ui.PreviousPageName);

		// The in-app page reads the page it came from to go back there.
		Tap ("ShopButton");
		Assert.Equal ("ShopPage", scene.ui.ActivePageName);
		Tap ("PlusButton");
		Assert.Equal ("InAppPage", scene.ui.ActivePageName);
		Tap ("BackButton");
		Assert.Equal ("ShopPage", scene.ui.ActivePageName);
		// Then the shop's back button goes back past it, to the page the shop was opened from.
		Tap ("BackButton");
		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		NoErrors ();
	}

	[Fact]
	public void TheBackKeyGoesToTheFrontPopupElseToTheActivePage ()
	{
		StartRun ();
		// The in-game page pauses; then the pause popup in front takes the key and resumes (the page would pause again).
		SceneKit.Press (KeyCode.Escape);
		Assert.Equal ("PausePopup", scene.ui.FrontPopup.name);
		SceneKit.Press (KeyCode.Escape);
		Assert.Null (scene.ui.FrontPopup);
		Assert.True (scene.uiObjects.ingamePage.countDownObj.activeSelf);
		NoErrors ();
	}

	[Fact]
	public void TheOptionsTutorialButtonTurnsTheTutorialsOnUnfinishedAndOffFinished ()
	{
		TorroVex.StrawberryTutorialManager tutorials = Manager<TorroVex.StrawberryTutorialManager>.Get ();
		Assert.True (SceneKit.Tap ("OptionsButton"));
		Assert.True (SceneKit.Tap ("TutorialButton"));
		Assert.True (tutorials.cooklabTutorialActive && tutorials.ingameTutorialActive && !tutorials.tutorialFinished);
		Assert.True (SceneKit.Tap ("TutorialButton"));
		Assert.True (!tutorials.cooklabTutorialActive && !tutorials.ingameTutorialActive && tutorials.tutorialFinished);
		NoErrors ();
	}

	[Fact]
	public void AButtonUnderAPopupOrDisabledTakesNoTap ()
	{
		// The options popup's block button lies over the start page's shop button: it takes the tap and closes the popup.
		Vector2 shop = SceneKit.ScreenPoint (SceneKit.FindButton ("ShopButton"));
		Assert.True (SceneKit.Tap ("OptionsButton"));
		Assert.Equal ("OptionsPopupWeb", scene.ui.FrontPopup.name);
		SceneKit.Tap (shop);
		Assert.Null (scene.ui.FrontPopup);
		Assert.Equal ("StartPage", scene.ui.ActivePageName);

		// A locked fruit's box (the orange one, next to the strawberry's) has its buy button disabled: a tap buys nothing.
		StrawberryPersistentData.Instance.SetTotalCoins (1000);
		Tap ("ShopButton");
		Assert.Equal ("ShopPage", scene.ui.ActivePageName);
		Tap ("ShopButton3");
		EngineLoop.AdvanceSeconds (0.5f);
		SceneKit.Swipe (new Vector3 (0.7f, 0f, 0f), new Vector3 (-0.7f, 0f, 0f));
		UIButton buy = scene.uiRoot.transform.FindChild ("ShopPage/ShopElements/CenterAnchor/BuyButton").GetComponent<UIButton> ();
		Assert.True (buy.gameObject.activeInHierarchy && buy.State == UIButton.StateType.Disabled);
		SceneKit.Tap (SceneKit.ScreenPoint (buy));
		EngineLoop.Advance (5);
		Assert.Equal (1000, StrawberryPersistentData.Instance.GetTotalCoins ());
		Assert.Equal (0, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Orange));
		NoErrors ();
	}
}
