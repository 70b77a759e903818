// Stands in for the game's main scene (scenes are not written): builds its two halves in code and joins them.
using UnityEngine;

public static class MainScene
{
	public sealed class Objects
	{
		public GameObject uiRoot;
		public UIManager ui;
		public Camera uiCamera;
		public StrawberryGame game;
		public RunScene.Objects run;
		public UIScene.Objects uiObjects;
	}

	/// <summary>
	/// The run half first (the managers the UI reads while it wakes), then the UI; the UI manager shows the start
	/// page on the first frame.
	/// </summary>
	public static Objects Build ()
	{
		SceneKit.ResetSlots ();
		// The device lies in the hand as the start page's tilt effect assumes: tilted back by 45 degrees.
		Input.SetAcceleration (new Vector3 (0f, -1f, -1f).normalized);

		RunScene.Objects run = RunScene.Build ();
		UIScene.Objects ui = UIScene.Build ();
		ui.ingamePage.countdown.onCountdownEnd.AddTarget (run.game.player.gameObject, "OnEndCountdown");

		return new Objects
		{
			uiRoot = ui.root,
			ui = ui.ui,
			uiCamera = ui.camera,
			game = run.game,
			run = run,
			uiObjects = ui
		};
	}
}
