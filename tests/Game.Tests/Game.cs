using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The base of every test class: the game as the program joins it (MainScene.Build) on a fresh install of its
/// own, with what it writes to stderr captured, and the steps that drive it through the stand-in's Input.
/// </summary>
public abstract class Game : IDisposable
{
	protected readonly StringWriter errors = new StringWriter ();
	private readonly TextWriter standardError = Console.Error;
	private readonly List<string> installs = new List<string> ();
	protected MainScene.Objects scene;
	/// <summary>The blocks of the track's set, as the scene holds them.</summary>
	protected StrawberryBlock[] allBlocks;

	protected Game ()
	{
		Console.SetError (errors);
		Install ();
	}

	public void Dispose ()
	{
		EngineLoop.Reset ();
		Console.SetError (standardError);
		installs.ForEach (path => Directory.Delete (path, true));
	}

	/// <summary>A new install: nothing runs, an empty persistent data folder holds only the given files of the one before.</summary>
	protected void Install (params string[] files)
	{
		EngineLoop.Reset ();
		scene = null;
		string path = Path.Combine (Path.GetTempPath (), "gametests-" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (path);
		foreach (string file in files)
		{
			File.Copy (file, Path.Combine (path, Path.GetFileName (file)));
		}
		installs.Add (path);
		EngineLoop.PersistentDataPath = path;
	}

	/// <summary>
	/// Starts the game (again after a start: the engine forgets everything and reads the saved prefs), the
	/// tutorials over unless told otherwise, and waits until the start page takes taps.
	/// </summary>
	protected void Start (bool tutorialsDone = true)
	{
		if (scene != null)
		{
			EngineLoop.Reset ();
		}
		foreach (string key in tutorialsDone ? new string[] { "firstTimeTutorial", "cooklabTutorialActive", "ingameTutorialActive", "stickerTutorialActive" } : new string[0])
		{
			EncryptedPlayerPrefs.SetInt (key, 1);
		}
		scene = MainScene.Build ();
		allBlocks = (StrawberryBlock[])scene.run.world.track.blocks[0].blocks;
		EngineLoop.AdvanceSeconds (0.5f);
	}

	/// <summary>From now on the track is made of these blocks of its set only.</summary>
	protected void Only (params string[] names)
	{
		scene.run.world.track.blocks[0].blocks = Array.FindAll (allBlocks, block => Array.IndexOf (names, block.name) >= 0);
	}

	/// <summary>Runs frames until done holds or the time is up; tells whether it holds.</summary>
	protected static bool Within (float seconds, Func<bool> done)
	{
		for (float t = 0f; !done () && t < seconds; t += 1f / 60f)
		{
			EngineLoop.Step ();
		}
		return done ();
	}

	/// <summary>Taps the named button once it takes taps (a page just shown locks its input a moment), and lets it act.</summary>
	protected static void Tap (string button)
	{
		Assert.True (Within (3f, () => SceneKit.FindButton (button) != null && !UIRoot.Instance.IsInputLocked ()), button);
		SceneKit.Tap (button);
		EngineLoop.Advance (5);
	}

	protected void TapAt (Vector3 world)
	{
		SceneKit.Tap ((Vector2)scene.uiCamera.WorldToScreenPoint (world));
	}

	protected static int Coins
	{
		get { return StrawberryPersistentData.Instance.GetTotalCoins (); }
	}

	protected static PlayGamesPlugin PlayGames
	{
		get { return UnityEngine.Object.FindObjectOfType<PlayGamesPlugin> (); }
	}

	/// <summary>The player buys the product and pays (the store stand-in completes a purchase only on a test's call).</summary>
	protected static void Buy (string product)
	{
		InAppUtils.PurchaseProduct (product);
		InAppUtils.CompletePendingPurchase (true);
	}

	protected void NoErrors ()
	{
		Assert.Equal ("", errors.ToString ());
	}
}
