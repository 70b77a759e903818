using System;
using System.IO;
using TorroVex.Shop;
using UnityEngine;
using Xunit;

/// <summary>
/// The UI framework's page jobs in the whole main scene, driven by taps and keys through the stand-in's Input:
/// pause and resume with the countdown, a page and back, the back key, and the buttons that must not fire.
/// </summary>
[Collection ("Engine")]
public class UITests : IDisposable
{
	private readonly string dataPath = Path.Combine (Path.GetTempPath (), "uitests-" + Guid.NewGuid ().ToString ("N"));
	private readonly StringWriter errors = new StringWriter ();
	private readonly TextWriter standardError = Console.Error;
	private readonly MainScene.Objects scene;

	/// <summary>A player past the tutorials, on the start page once it takes input.</summary>
	public UITests ()
	{
		EngineLoop.Reset ();
		Directory.CreateDirectory (dataPath);
		EngineLoop.PersistentDataPath = dataPath;
		Console.SetError (errors);
		foreach (string key in new string[] { "firstTimeTutorial", "ingameTutorialActive", "stickerTutorialActive", "cooklabTutorialActive" })
		{
			EncryptedPlayerPrefs.SetInt (key, 1);
		}
		scene = MainScene.Build ();
		EngineLoop.AdvanceSeconds (0.5f);
	}

	public void Dispose ()
	{
		EngineLoop.Reset ();
		Console.SetError (standardError);
		Directory.Delete (dataPath, true);
	}

	private static bool Within (float seconds, Func<bool> done)
	{
		for (float t = 0f; !done () && t < seconds; t += 1f / 60f)
		{
			EngineLoop.Step ();
		}
		return done ();
	}

	/// <summary>Taps the button until the page is the one expected (a page ignores taps while it loads).</summary>
	private void TapTo (string button, string page)
	{
		Assert.True (Within (3f, () => scene.ui.ActivePageName == page || (SceneKit.Tap (button) && scene.ui.ActivePageName == page)), button + " to " + page);
	}

	/// <summary>A finger down at from, moved to to, held there (no throw) and lifted; then the scroller settles.</summary>
	private void Drag (Vector3 from, Vector3 to)
	{
		for (int i = 0; i <= 12; i++)
		{
			Vector3 screen = scene.uiCamera.WorldToScreenPoint (Vector3.Lerp (from, to, Mathf.Min (i / 4f, 1f)));
			Input.SetTouches (new Touch { fingerId = 0, phase = i == 0 ? TouchPhase.Began : i == 12 ? TouchPhase.Ended : TouchPhase.Moved, position = screen });
			EngineLoop.Step ();
		}
		EngineLoop.AdvanceSeconds (1.5f);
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
		StrawberryTrack track = scene.run.world.track;
		track.blocks[0].blocks = Array.FindAll ((StrawberryBlock[])track.blocks[0].blocks, block => block.name == "Meadow");
		TapTo ("PlayButton", "IngamePage");
		StrawberryCharacter character = scene.game.player.GetComponent<StrawberryCharacter> ();
		// The day's missions are told in a notice over the page first.
		Assert.True (Within (8f, () => character.GetState () == StrawberryCharacter.State.Running && SceneKit.FindButton ("PauseButton") != null));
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
		Assert.Equal ("", errors.ToString ());
	}

	[Fact]
	public void APageGoesBackToThePageItCameFrom ()
	{
		// The shop's back button goes back through the history and takes the page off it.
		TapTo ("ShopButton", "ShopPage");
		Assert.Equal ("StartPage", scene.ui.PreviousPageName);
		TapTo ("BackButton", "StartPage");
		Assert.Equal ("", scene.ui.PreviousPageName);

		// The in-app page reads the page it came from to go back there.
		TapTo ("ShopButton", "ShopPage");
		TapTo ("PlusButton", "InAppPage");
		TapTo ("BackButton", "ShopPage");
		Assert.Equal ("", errors.ToString ());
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
		Assert.Equal ("", errors.ToString ());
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
		TapTo ("ShopButton", "ShopPage");
		Assert.True (Within (2f, () => SceneKit.Tap ("ShopButton3")));
		EngineLoop.AdvanceSeconds (0.5f);
		Drag (new Vector3 (0.7f, 0f, 0f), new Vector3 (-0.7f, 0f, 0f));
		UIButton buy = scene.uiRoot.transform.FindChild ("ShopPage/ShopElements/CenterAnchor/BuyButton").GetComponent<UIButton> ();
		Assert.True (buy.gameObject.activeInHierarchy && buy.State == UIButton.StateType.Disabled);
		SceneKit.Tap (SceneKit.ScreenPoint (buy));
		EngineLoop.Advance (5);
		Assert.Equal (1000, StrawberryPersistentData.Instance.GetTotalCoins ());
		Assert.Equal (0, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Orange));
		Assert.Equal ("", errors.ToString ());
	}
}
