using System;
using System.Collections.Generic;
using TorroVex;
using UnityEngine;
using Xunit;
using Flags = TorroVex.StrawberryBlockFlags;
using State = StrawberryCharacter.State;

/// <summary>
/// The run's jobs through the game's own scripts, on the main scene that the host builds (MainScene.Build):
/// the start page's play button or StrawberryGame.StartGame, the arrow keys through the stand-in's Input, the
/// save-me popup's button. Then the rules the runner rests on: the choice of blocks, the lanes' edges and the
/// input buffer, the late dodge.
/// </summary>
public class RunTests : Game
{
	private readonly StrawberryPlayer player;
	private readonly StrawberryCharacter character;
	private readonly StrawberryTrack track;

	/// <summary>The main scene on a profile past its tutorials (a run is a plain run and a crash offers the save-me).</summary>
	public RunTests ()
	{
		UnityEngine.Random.seed = 7;
		Start ();
		EngineLoop.AdvanceSeconds (0.5f);
		player = scene.game.player;
		character = player.GetComponent<StrawberryCharacter> ();
		track = scene.run.world.track;
	}

	#region Helpers
	/// <summary>A run as the start page starts one, without the start scene: she runs from the next fixed step.</summary>
	private void Run ()
	{
		scene.ui.GoToPage ("IngamePage");
		scene.game.StartGame (false);
		Assert.True (Within (0.1f, () => State.Running == character.GetState ()));
	}

	/// <summary>The next block pushed is the boost's (its bonus in the centre lane, where she runs), and she runs until she rides it.</summary>
	private void Ride (Flags boost, State ride)
	{
		StrawberryBranchData branch = track.GetRootBranchData ();
		branch.wantedFlags = (int)boost;
		branch.invalidFlags = 0;
		Assert.True (Within (12f, () => ride == character.GetState ()));
	}
	#endregion

	#region Jobs
	[Fact]
	public void ARunStartsFromThePlayButtonAndKeepsRunningOnATrackThatExtends ()
	{
		Only ("Meadow");
		Assert.True (SceneKit.Tap ("PlayButton"));
		Assert.Equal ("IngamePage", scene.ui.ActivePageName);
		Assert.Equal (StrawberryGame.GameState.Running, scene.game.GetState ());
		Assert.True (Within (0.1f, () => State.StartScene == character.GetState ()));
		Assert.True (Within (3f, () => State.Running == character.GetState ()));

		EngineLoop.AdvanceSeconds (15f);
		Assert.True (player.GetMeters () > 190f);
		Assert.True (character.IsOnGround ());
		// Built ahead of her by the track's length; cleared behind her but for the block before hers.
		Assert.True (track.track.Length >= player.GetTrackPosition () + track.trackLenght - 1f);
		StrawberryBlock first = (StrawberryBlock)track.GetRootBranchData ().GetFirstBlock ();
		Assert.Same (player.GetActiveBlock ().prevBlockInBranch, first);
		Assert.InRange (UnityEngine.Object.FindObjectsOfType<StrawberryBlock> ().Length, 4, 6);
		NoErrors ();
	}

	[Fact]
	public void SheSwitchesLanesUndoesASwitchJumpsAndSlides ()
	{
		Only ("Meadow");
		Run ();
		SceneKit.Press (KeyCode.RightArrow);
		EngineLoop.AdvanceSeconds (0.3f);
		Assert.Equal (2, character.GetCurrentLane ());
		Assert.Equal (1.5f, player.transform.position.x, 2);

		// Left, and right again while still on the way: back to the lane she left.
		SceneKit.Press (KeyCode.LeftArrow);
		Assert.True (player.transform.position.x < 1.5f);
		SceneKit.Press (KeyCode.RightArrow);
		EngineLoop.AdvanceSeconds (0.3f);
		Assert.Equal (2, character.GetCurrentLane ());
		Assert.Equal (1.5f, player.transform.position.x, 2);

		SceneKit.Press (KeyCode.UpArrow);
		Assert.Equal (State.Jumping, character.GetState ());
		float top = 0f;
		Assert.True (Within (1f, () =>
		{
			top = Mathf.Max (top, player.transform.position.y);
			return character.IsOnGround ();
		}));
		Assert.InRange (top, 1.2f, 1.45f);
		Assert.Equal (State.Running, character.GetState ());

		CapsuleCollider capsule = player.GetComponent<CapsuleCollider> ();
		SceneKit.Press (KeyCode.DownArrow);
		Assert.Equal (State.EvadingDown, character.GetState ());
		Assert.Equal (0.8f, capsule.height, 3);
		EngineLoop.AdvanceSeconds (0.7f);
		Assert.Equal (State.Running, character.GetState ());
		Assert.Equal (1.6f, capsule.height, 3);
		NoErrors ();
	}

	[Fact]
	public void SheAndThePuppyCollectFruitsAndCoins ()
	{
		Only ("Meadow");
		Run ();
		EngineLoop.AdvanceSeconds (10f);

		// A meadow has coins in the centre lane, where she runs, and fruits in the side lanes: those of the
		// right lane are the puppy's, who runs at her right; those of the left lane nobody takes.
		StrawberryBlock passed = (StrawberryBlock)player.GetActiveBlock ().prevBlockInBranch;
		foreach (StrawberryBonus bonus in passed.GetBonuses ())
		{
			if (!bonus.IsAirBonus ())
			{
				Assert.Equal (bonus.transform.localPosition.x < 0f, bonus.gameObject.activeSelf);
			}
		}
		Assert.True (player.GetCoins () >= 20);
		Assert.True (player.GetFruits () >= 3);
		NoErrors ();
	}

	[Fact]
	public void SheRidesTheButterflyTheRainbowBridgeAndTheWateringCan ()
	{
		Only ("Meadow", "Boosts");
		Run ();
		EngineLoop.AdvanceSeconds (5f);

		// The butterfly takes her up over the fruits shown in the air, and puts her down a block after them.
		Ride (Flags.BonusButterfly, State.OnButterfly);
		int fruits = player.GetFruits ();
		Assert.True (Within (2f, () => player.transform.position.y > 3.9f));
		Assert.True (Within (20f, () => State.Running == character.GetState ()));
		Assert.True (player.GetFruits () >= fruits + 10);
		Assert.True (Within (2f, () => character.IsOnGround ()));
		Assert.True (Within (2f, () => UnityEngine.Object.FindObjectsOfType<StrawberryBigButterfly> ().Length == 0));

		// Over the bridge she can't change lanes, and the magnet brings her the coins of the side lanes.
		Ride (Flags.BonusRainbow, State.OnRainbowBridge);
		int coins = player.GetCoins ();
		Assert.True (Within (3f, () => player.transform.position.y > 4f));
		SceneKit.Press (KeyCode.LeftArrow);
		Assert.Equal (1, character.GetCurrentLane ());
		Assert.True (Within (5f, () => State.Running == character.GetState ()));
		Assert.True (player.GetCoins () >= coins + 10);
		Assert.True (Within (2f, () => character.IsOnGround ()));
		Assert.Empty (UnityEngine.Object.FindObjectsOfType<StrawberryRainbowBridge> ());

		// The spring flower throws her along its coins, each worth the boost's value.
		Ride (Flags.BonusWateringCan, State.OnWateringCan);
		coins = player.GetCoins ();
		Assert.True (Within (3f, () => State.Running == character.GetState ()));
		Assert.True (player.GetCoins () >= coins + 10 * (int)StrawberryBoostsManager.Instance.GetBoostValue (StrawberryBonus.Type.WateringCan));
		Assert.True (Within (2f, () => character.IsOnGround ()));
		Assert.Empty (UnityEngine.Object.FindObjectsOfType<StrawberrySpringFlower> ());
		NoErrors ();
	}

	[Fact]
	public void SheCrashesOnAnObstacle ()
	{
		Only ("Wall");
		Run ();
		Assert.True (Within (3f, () => player.HasCollidedWithObstacle ()));
		Assert.Equal (State.ObstacleHit, character.GetState ());
		Assert.Equal ("Wall", player.GetLastKillingObstacle ());
		Assert.Equal ("NotifySaveMe", scene.ui.FrontPopup.name);
		float meters = player.GetMeters ();
		EngineLoop.AdvanceSeconds (1f);
		Assert.Equal (meters, player.GetMeters ());
		NoErrors ();
	}

	[Fact]
	public void ACrashJustPastTheBestDistanceBringsTheHudBackToItsPlace ()
	{
		// She runs past the walls of the centre lane in the left one, and steps back into it as the record is told.
		StrawberryPersistentData.Instance.SetBestMeters (85);
		Only ("Wall");
		Run ();
		Transform anchor = scene.uiObjects.ingamePage.topRightAnchor;
		float rest = anchor.localPosition.x;
		SceneKit.Press (KeyCode.LeftArrow);
		Assert.True (Within (10f, () => scene.ui.IsPopupInStack ("NotifyNewRecord")));
		SceneKit.Press (KeyCode.RightArrow);

		// The save-me offer comes while the HUD still slides out, and brings it back.
		Assert.True (Within (0.4f, () => player.HasCollidedWithObstacle ()));
		Assert.Equal ("NotifySaveMe", scene.ui.FrontPopup.name);
		EngineLoop.AdvanceSeconds (1f);
		Assert.Equal (rest, anchor.localPosition.x, 3);
		NoErrors ();
	}

	[Fact]
	public void SaveMeContinuesTheRunWithItsMeters ()
	{
		Only ("Wall");
		StrawberryPersistentData.Instance.SetTotalCoins (500);
		Run ();
		Assert.True (Within (3f, () => player.HasCollidedWithObstacle ()));
		float meters = player.GetMeters ();

		Only ("Meadow");
		// With a video to watch, the coins' button is the one beside the video's.
		Assert.True (Within (2f, () => SceneKit.FindButton ("BuyButton") != null || SceneKit.FindButton ("SaveMeButton") != null));
		Assert.True (SceneKit.Tap ("BuyButton") || SceneKit.Tap ("SaveMeButton"));
		Assert.Equal (400, Coins);
		// The flash plays, then the track is built again and she runs on from where her meters were.
		Assert.True (Within (5f, () => State.Running == character.GetState ()));
		Assert.Equal (1, player.GetSaveMeCounter ());
		Assert.InRange (player.GetMeters (), meters, meters + 1f);
		EngineLoop.AdvanceSeconds (3f);
		Assert.True (player.GetMeters () > meters + 35f);
		Assert.False (player.HasCollidedWithObstacle ());
		Assert.Equal ("IngamePage", scene.ui.ActivePageName);
		NoErrors ();
	}

	[Fact]
	public void SaveMeWithTooFewCoinsOpensTheCoinPacksWhoseBackReturnsToTheOffer ()
	{
		Only ("Wall");
		InAppUtils.SetProduct ("coins_small", "0,99 €", 0.99m, "EUR");
		Run ();
		Assert.True (Within (3f, () => player.HasCollidedWithObstacle ()));
		Assert.True (Within (2f, () => SceneKit.FindButton ("BuyButton") != null || SceneKit.FindButton ("SaveMeButton") != null));
		Assert.True (SceneKit.Tap ("BuyButton") || SceneKit.Tap ("SaveMeButton"));
		Assert.Equal ("SaveMeInAppPopup", scene.ui.FrontPopup.name);

		// The popup only marks the visit: the in-app page's coin packs and back button take taps under it.
		UIButton pack = scene.uiRoot.transform.FindChild ("InAppPage/InAppScroller").GetComponentInChildren<UIInAppObject> ().buyButton;
		Assert.True (Within (3f, () => SceneKit.Buttons ().Contains (pack) && !UIRoot.Instance.IsInputLocked ()));
		SceneKit.Tap (SceneKit.ScreenPoint (pack));
		Assert.Equal ("coins_small", InAppUtils.CompletePendingPurchase (true));
		Assert.Equal (1000, Coins);
		Tap ("BackButton");
		Assert.Equal ("IngamePage", scene.ui.ActivePageName);
		Assert.Equal ("NotifySaveMe", scene.ui.FrontPopup.name);
		NoErrors ();
	}

	[Fact]
	public void TheRunEndsOnTheRewardPageWithItsTakings ()
	{
		Only ("Meadow");
		Run ();
		EngineLoop.AdvanceSeconds (6f);
		Only ("Wall");
		Assert.True (Within (10f, () => player.HasCollidedWithObstacle ()));
		int meters = Mathf.RoundToInt (player.GetMeters ());
		Assert.True (player.GetCoins () > 0 && player.GetFruits () > 0);

		// The save-me offer runs out (the missions popup may add the prize of a mission she completed to her
		// takings); the reward page banks them.
		StrawberryPersistentData data = StrawberryPersistentData.Instance;
		int bankedCoins = 0, bankedFruits = 0;
		Assert.True (Within (10f, () =>
		{
			if ("RewardPage" == scene.ui.ActivePageName)
			{
				return true;
			}
			bankedCoins = data.GetTotalCoins ();
			bankedFruits = data.GetFruitQuantity (TorroVex.Shop.FruitType.Strawberry);
			return false;
		}));
		Assert.Equal (bankedCoins + player.GetCoins (), data.GetTotalCoins ());
		Assert.Equal (bankedFruits + player.GetFruits (), data.GetFruitQuantity (TorroVex.Shop.FruitType.Strawberry));
		Assert.Equal (meters, data.GetBestMeters ());

		// Home, once the page's panels have come in (a tap before that is ignored).
		Assert.True (Within (8f, () =>
		{
			SceneKit.Tap ("HomeButton");
			return "StartPage" == scene.ui.ActivePageName;
		}));
		Assert.Equal (StrawberryGame.GameState.Offgame, scene.game.GetState ());
		NoErrors ();
	}
	#endregion

	#region Rules
	[Fact]
	public void BlocksAreChosenByEnvironmentWantedAndInvalidFlagsAndDifficulty ()
	{
		const int obstacles = (int)(Flags.ObstacleOnLeft | Flags.ObstacleOnCenter | Flags.ObstacleOnRight);
		Only ("Meadow");
		Run ();
		// She has run 11 s: the difficulty (seconds run) lets the bar (from 10) come.
		EngineLoop.AdvanceSeconds (11f);
		track.blocks[0].blocks = allBlocks;
		StrawberryBranchData branch = track.GetRootBranchData ();
		Assert.Contains ("Bar(Clone)", Push (branch, obstacles, 0, 40));

		// A new run starts at difficulty 0: only the hurdle has all of the wanted flags.
		scene.game.QuitGame ();
		Run ();
		branch = track.GetRootBranchData ();
		Assert.Equal (new string[] { "Hurdle(Clone)" }, Push (branch, obstacles, 0, 20));
		// No block with an invalid flag: with obstacles in the centre lane barred, meadows and boosts only.
		foreach (string name in Push (branch, 0, (int)Flags.ObstacleOnCenter, 40))
		{
			Assert.Contains (name, new string[] { "Meadow(Clone)", "Boosts(Clone)" });
		}
		// A block of another environment is never chosen.
		StrawberryBlock garden = Array.Find (allBlocks, block => "Garden" == block.name);
		garden.data.environments = Array.FindAll ((StrawberryEnv[])Enum.GetValues (typeof (StrawberryEnv)), env => env != branch.GetCurrentEnvironment ());
		Assert.DoesNotContain ("Garden(Clone)", Push (branch, (int)Flags.ObstacleOnCenter, 0, 30));
		garden.data.environments = new StrawberryEnv[] { branch.GetCurrentEnvironment () };
		Assert.Contains ("Garden(Clone)", Push (branch, (int)Flags.ObstacleOnCenter, 0, 30));
		// Wanted flags that no block has are given up rather than stopping the track.
		branch.wantedFlags = (int)Flags.Relax;
		Assert.NotNull (track.PushBlock (0, branch, 1, 0));
		NoErrors ();
	}

	/// <summary>The names of count blocks pushed one by one with these flags (the branch's wanted, the given invalid).</summary>
	private string[] Push (StrawberryBranchData branch, int wanted, int invalid, int count)
	{
		SortedSet<string> names = new SortedSet<string> ();
		for (int i = 0; i < count; i++)
		{
			branch.wantedFlags = wanted;
			names.Add (track.PushBlock (0, branch, 1, invalid).name);
		}
		string[] result = new string[names.Count];
		names.CopyTo (result);
		return result;
	}

	[Fact]
	public void DoubleFruitsTakenAsOftenAsTheTrackLetsThemComeAtTheTopLevelDoubleTheFruitsAhead ()
	{
		StrawberryBoostsManager.BoostData boost = Array.Find (StrawberryBoostsManager.Instance.boosts, b => StrawberryBonus.Type.DoubleFruits == b.type);
		int coins = 10000;
		while (boost.IsUpgradable ())
		{
			boost.Upgrade (ref coins);
		}
		Only ("Meadow", "Boosts");
		Run ();
		// The boosts' block with the double-fruits bonus in every block the track lets have it (one in seven),
		// while the first still doubles: the fruits ahead of her are queued to double twice over.
		bool doubled = false;
		for (float t = 0f; t < 30f; t += 1f / 60f)
		{
			track.GetRootBranchData ().wantedFlags |= (int)Flags.BonusX2;
			EngineLoop.Step ();
			doubled |= Array.Exists (UnityEngine.Object.FindObjectsOfType<StrawberryBonusGfx> (), gfx => gfx.IsDoubled ());
		}
		Assert.True (doubled);
		NoErrors ();
	}

	[Fact]
	public void LanesEndAtTheTrackEdgesAndAPressThatComesTooEarlyWaitsATenthOfASecond ()
	{
		Only ("Meadow");
		Run ();
		for (int i = 0; i < 2; i++)
		{
			SceneKit.Press (KeyCode.LeftArrow);
			EngineLoop.AdvanceSeconds (0.3f);
		}
		Assert.Equal (0, character.GetCurrentLane ());
		Assert.Equal (-1.5f, player.transform.position.x, 2);
		for (int i = 0; i < 3; i++)
		{
			SceneKit.Press (KeyCode.RightArrow);
			EngineLoop.AdvanceSeconds (0.3f);
		}
		Assert.Equal (2, character.GetCurrentLane ());
		Assert.Equal (1.5f, player.transform.position.x, 2);

		// Up in the air: pressed less than a tenth of a second before the landing, she jumps again on landing;
		// pressed at the top of the jump, it is forgotten by then.
		SceneKit.Press (KeyCode.UpArrow);
		Assert.True (Within (1f, () => player.rigidbody.velocity.y < 0f && player.transform.position.y < 0.8f));
		Input.SetKey (KeyCode.UpArrow, true);
		EngineLoop.Step ();
		Assert.False (character.IsOnGround ());
		Input.SetKey (KeyCode.UpArrow, false);
		EngineLoop.AdvanceSeconds (0.15f);
		Assert.Equal (State.Jumping, character.GetState ());
		Assert.True (player.rigidbody.velocity.y > 0f);
		Assert.True (Within (1f, () => player.rigidbody.velocity.y < 0f));
		SceneKit.Press (KeyCode.UpArrow);
		Assert.True (Within (1f, () => character.IsOnGround ()));
		EngineLoop.Advance (3);
		Assert.Equal (State.Running, character.GetState ());
		NoErrors ();
	}

	[Fact]
	public void AWallMetWhileAlreadyLeavingItsLaneIsNoCrash ()
	{
		Only ("Wall");
		Run ();
		// The first wall stands 12 m into the first block, she starts at 5: she leaves the centre lane a
		// moment before she meets it.
		Assert.True (Within (1f, () => player.GetTrackPosition () >= 10.6f));
		Input.SetKey (KeyCode.LeftArrow, true);
		EngineLoop.Step ();
		Input.SetKey (KeyCode.LeftArrow, false);
		// The wall's face (at 11.5, she is 0.35 thick) holds her up until she is past its edge (at -0.6), then
		// she runs on.
		float held = 0f;
		Assert.True (Within (0.5f, () =>
		{
			Vector3 position = player.transform.position;
			held = position.x > -0.95f ? position.z : held;
			return position.x <= -0.95f;
		}));
		Assert.InRange (held, 11.1f, 11.16f);
		EngineLoop.AdvanceSeconds (1f);
		Assert.False (player.HasCollidedWithObstacle ());
		Assert.True (player.GetTrackPosition () > 20f);
		NoErrors ();
	}
	#endregion
}
