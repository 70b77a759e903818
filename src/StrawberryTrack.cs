/*
 * Drives an endless runner's track on top of the generic NeverendingTrack base. StartGame seeds
 * per-run state and gives StartRunning a delegate that pushes opening blocks. Each Update then
 * extends the track one block at a time and steers block choice through the open branch's
 * wantedFlags and invalidFlags bitmasks. Those masks are set by timed bonuses, air-bonus
 * stretches, the best-distance marker, the sticker pack and rainbow and X2 rules. The same Update
 * switches scenery on a timer, drops ambient butterflies and runs a time-ordered queue that sends
 * "StartDoubling" to coins or fruits. QuitGame stores the last scenery and clears pending work for
 * the next run.
 */
using UnityEngine;
using System;

using DALTETEC.Core;
using DALTETEC.Math;
using DALTETEC.Neverending;
using DALTETEC.World;
using DALTETEC.World.Track;
using Manage;
using TorroVex;


[AddComponentMenu("TorroVex/Neverending/StrawberryTrack")]
public class StrawberryTrack : NeverendingTrack<StrawberryWorld, StrawberryEnv, StrawberryBlockData, StrawberryBranchData, StrawberryObjects>
{
	/// <summary>
	/// Paces one group of bonus block flags in game time, limits how many appear per run, and keeps
	/// them out of listed environments.
	/// </summary>
	[System.Serializable]
	public class TimedBonus
	{
		/// <summary>
		/// Block flags OR-ed into one mask; any of them marks a block as carrying this bonus.
		/// </summary>
		public StrawberryBlockFlags[] bonusFlags;
		public StrawberryEnv[] invalidEnvironments;

		/// <summary>
		/// Bounds of the random part of each interval, in the same seconds as the master clock
		/// passed to Initialize and Update.
		/// </summary>
		public float showTimeMin;
		public float showTimeMax;
		public int maxCount;

		/// <summary>
		/// Absolute time of the next timer tick; counter counts ticks so far, and shownCounter
		/// counts built blocks that carried one of the flags.
		/// </summary>
		float nextShowTime;
		int counter;
		int shownCounter;
		/// <summary>
		/// End track position of the latest block with this bonus; Reset compares it with where the
		/// player died.
		/// </summary>
		float lastShownTrackPos;

		public void Initialize(float startGameTime)
		{
			// The first tick comes showTimeMin to showTimeMax after the start.
			nextShowTime = startGameTime + UnityEngine.Random.Range(showTimeMin, showTimeMax);
			counter = 0;
			shownCounter = 0;
			lastShownTrackPos = 0.0f;
		}

		/// <summary>
		/// Called on a continued run, with startGameTime already shifted by the caller. It rebuilds
		/// the next tick from counter, so elapsed ticks are not lost.
		/// </summary>
		public void Reset(float startGameTime, float trackPosBeforeDeath)
		{
			nextShowTime = startGameTime + (showTimeMin + showTimeMax) * 0.5f * counter + UnityEngine.Random.Range(showTimeMin, showTimeMax);
			// A bonus block ending past the death position is taken off shownCounter, so the bonus
			// can be offered again.
			if (trackPosBeforeDeath < lastShownTrackPos)
			{
				shownCounter--;
			}
		}

		public void Update(float startGameTime, float now)
		{
			if (now >= nextShowTime)
			{
				// Ticks are anchored to the start rather than the last tick, so random parts do
				// not pile up. With min 30 and max 40, after the second tick the next is at start
				// + 35 * 2 + a value in 30..40, that is start + 100..110.
				nextShowTime = startGameTime + (showTimeMin + showTimeMax) * 0.5f * ++counter + UnityEngine.Random.Range(showTimeMin, showTimeMax);
			}
		}

		/// <summary>
		/// Called for each new block, so shownCounter counts blocks, not pickups.
		/// </summary>
		public void OnNewBlock(int newBlockFlags, float endTrackPos)
		{
			int blockFlags = 0;
			foreach (StrawberryBlockFlags blockFlag in bonusFlags)
			{
				blockFlags |= (int)blockFlag;
			}

			if ((newBlockFlags & blockFlags) != 0)
			{
				shownCounter++;
				lastShownTrackPos = endTrackPos;
			}
		}

		public int GetAllBonusesMask()
		{
			int mask = 0;
			foreach (StrawberryBlockFlags blockFlag in bonusFlags)
			{
				mask |= (int)blockFlag;
			}
			return mask;
		}

		/// <summary>
		/// Leaves one randomly picked flag out of the mask. When this goes into invalidFlags, only
		/// that one bonus of the group may be generated.
		/// </summary>
		public int GetAllBonusesMaskExceptRandomOne()
		{
			int mask = 0;
			foreach (StrawberryBlockFlags blockFlag in bonusFlags)
			{
				mask |= (int)blockFlag;
			}
			mask &= ~((int)bonusFlags[UnityEngine.Random.Range(0, 1000) % bonusFlags.Length]);
			return mask;
		}

		/// <summary>
		/// Allowed only while fewer than maxCount were shown, more ticks than shows have passed,
		/// and the environment is not excluded. With counter 2, shownCounter 1 and maxCount 3, it
		/// returns true.
		/// </summary>
		public bool CanShowBonus(StrawberryEnv currentEnvironment)
		{
			return !(
				shownCounter >= maxCount ||
				counter <= shownCounter ||
				Array.IndexOf(invalidEnvironments, currentEnvironment) > -1
			);
		}
	}

	/// <summary>
	/// The manager is registered under the generic base type, so the result is cast back to this
	/// class.
	/// </summary>
	public static StrawberryTrack Instance
	{
		get
		{
			return (StrawberryTrack)Manager<NeverendingTrack<StrawberryWorld, StrawberryEnv, StrawberryBlockData, StrawberryBranchData, StrawberryObjects>>.Get();
		}
	}

	protected const int doublingBonusesBufferSize = 32;

	/// <summary>
	/// Spacing, in track length, between ambient butterfly spawns, used with the same anchored
	/// schedule as TimedBonus.
	/// </summary>
	public float butterfliesMinDelta = 120.0f;
	public float butterfliesMaxDelta = 150.0f;
	/// <summary>
	/// Multiplier on player speed for how fast doubling spreads along a batch.
	/// </summary>
	public float bonusDoublingPropagationSpeed = 10.0f;
	public float envChangeTimeMin = 30.0f;
	public float envChangeTimeMax = 40.0f;
	/// <summary>
	/// How far ahead of the player the junction cap sits once fully eased in.
	/// </summary>
	public float junctionCapDistance = 20.0f;

	public LayerMask butterfliesGround;
	public StrawberryEnv startingEnv;
	public TimedBonus[] timedBonuses;

	public Transform bestMetersGraphics;
	public ParticleSystem bestMetersFx;

	/// <summary>
	/// Gates all per-frame track work in Update; set by StartGame and cleared by QuitGame.
	/// </summary>
	protected bool isRunning;

	protected int butterfliesCounter;
	protected float nextButterfliesTrackPos;

	protected int doublingBonusesQueueSize;
	/// <summary>
	/// Parallel scratch arrays: positions and bonuses at the same index. They are sorted together
	/// by position and doubled in size when full.
	/// </summary>
	protected float[] doublingBonusesTrackDist = new float[doublingBonusesBufferSize];
	protected StrawberryBonus[] doublingBonusesBuffer = new StrawberryBonus[doublingBonusesBufferSize];
	/// <summary>
	/// Pending doubling: each entry pairs a bonus with the time it should start doubling. Update
	/// consumes it from the front, and only the first doublingBonusesQueueSize entries are live.
	/// </summary>
	protected DALTETEC.Core.Tuple<StrawberryBonus, float>[] doublingBonusesQueue = new DALTETEC.Core.Tuple<StrawberryBonus, float>[doublingBonusesBufferSize];

	/// <summary>
	/// Number of StrawberryEnv names, set in Start; environment ids are treated as 0..envCnt-1 and
	/// stepped modulo this.
	/// </summary>
	protected int envCnt;

	protected float startGameTime;
	protected float prevEnvChangeTime;
	protected float nextEnvChangeTime;
	protected int envChangeCounter;

	/// <summary>
	/// Cap object returned by the new environment's junction placement; positioned every frame
	/// until QuitGame drops it.
	/// </summary>
	protected GameObject junctionCap;
	protected float junctionCapMinTrackPos;

	/// <summary>
	/// Air-bonus stretch state: length still to skip, length still to show (negative or zero means
	/// inactive), and whether the previous block showed them.
	/// </summary>
	protected float showAirBonusesSkipLen = -1.0f;
	protected float showAirBonusesTrackLen = -1.0f;
	protected bool wasShowingAirBonuses;

	/// <summary>
	/// Scenery id at the last quit; -1 before any quit. With -1, the start step 1..envCnt-2 gives
	/// 0..envCnt-3.
	/// </summary>
	protected int lastEnvOnQuit = -1;
	/// <summary>
	/// Blocks left during which X2 bonus blocks are barred after one appeared.
	/// </summary>
	protected int disableX2BonusBlocksCounter;

	protected StrawberryBlock tutorialBlock;
	protected bool buildingTutorial;
	protected bool tutorialActive;
	protected bool tutorialWasActiveAtStart;
	protected int tutorialBlockCounter;

	protected int rainbowRelaxBlocksCounter;
	/// <summary>
	/// Track lengths still to cover: bonuses hidden at the start, and fruit or coin doubling in
	/// progress.
	/// </summary>
	protected float beginningTrackLen;
	protected float fruitsDoublingTrackLen;
	protected float coinsDoublingTrackLen;

	protected StrawberryPuppy playerPuppy;
	protected StrawberryBonus nearestCoinToPlayer;
	protected float prevPlayerDistFromCoin;

	protected bool stickerPackShown;
	protected int bestMetersBlocksCount;
	protected bool checkBestMeters = true;
	protected float bestMetersFxHeight;

	protected int missionToShowIdx = -1;

	/// <summary>
	/// One-element array reused for ExtendTrack; newBlocks[0] holds the block added this frame.
	/// </summary>
	protected NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData>[] newBlocks = new NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData>[1];

	public int GetMissionToShowIndex()
	{
		return missionToShowIdx;
	}

	public void OnNotificationClosed()
	{
		// Zero ends the bonus-free opening stretch on the next built block.
		beginningTrackLen = 0.0f;
	}

	public void StartDoublingFruits()
	{
		StartDoublingBonuses(StrawberryBonus.Type.Fruit, StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.DoubleFruits), ref fruitsDoublingTrackLen);
	}

	public void ShowAirBonuses()
	{
		// The skip length is two seconds of travel at the current speed. At speed 15, the first 30
		// units of blocks ahead stay plain.
		showAirBonusesSkipLen = ((StrawberryPlayer)player).GetSpeed() * 2.0f;
		showAirBonusesTrackLen = StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.Butterfly);
		wasShowingAirBonuses = false;

		// Starts at the block after the player's. Whatever length is left after the existing
		// blocks is consumed block by block in Update as new ones are built.
		StrawberryBlock currentBlock = (StrawberryBlock)player.GetActiveBlock().nextBlocksInBranch[0];
		while (currentBlock != null)
		{
			float blockLen = currentBlock.GetEndTrackPosition(0) - currentBlock.GetBeginTrackPosition();
			if (showAirBonusesSkipLen <= 0.0f)
			{
				if (!wasShowingAirBonuses)
				{
					Vector3 startPos;
					Quaternion startRot;
					// Start stripes go at anchor 0 of the block before the first one showing air
					// bonuses.
					currentBlock.prevBlockInBranch.GetAnchor(0, out startPos, out startRot);
					BonusesManager.Instance.PlaceButterflyStripesAtStart(startPos, startRot);
				}
				wasShowingAirBonuses = true;

				currentBlock.ShowAirBonuses();
				showAirBonusesTrackLen -= blockLen;
				if (showAirBonusesTrackLen <= 0.0f)
				{
					break;
				}
			}
			else
			{
				showAirBonusesSkipLen -= blockLen;
			}

			currentBlock = (StrawberryBlock)currentBlock.nextBlocksInBranch[0];
		}
	}

	public StrawberryBranchData GetRootBranchData()
	{
		return openBranches[0];
	}

	public void ActivateTutorial()
	{
		buildingTutorial = true;
		tutorialActive = true;
		tutorialWasActiveAtStart = true;
		tutorialBlockCounter = 0;
	}

	/// <summary>
	/// Runs the same timer seeding StartGame skips while the tutorial is built, so timed bonuses
	/// and scenery changes count from the tutorial's end.
	/// </summary>
	public void OnTutorialEnd()
	{
		tutorialActive = false;

		// Initialize timed bonuses
		startGameTime = TimeManager.Instance.MasterSource.TotalTime;
		prevEnvChangeTime = startGameTime;
		nextEnvChangeTime = startGameTime + UnityEngine.Random.Range(envChangeTimeMin, envChangeTimeMax);
		envChangeCounter = 0;
		foreach (TimedBonus timedBonus in timedBonuses)
		{
			timedBonus.Initialize(startGameTime);
		}
	}

	public void PlayBestMetersFx()
	{
		Vector3 pos;
		Vector3 dir;
		// Lane offset 0 gives the centre of the root branch at the player's position. The effect
		// keeps its height from Start and is parented to the player so it travels along.
		track.GetRootBranch().EvaluateAt(player.GetTrackPosition(), 0.0f, out pos, out dir);

		bestMetersFx.transform.position = pos + Vector3.up * bestMetersFxHeight;
		bestMetersFx.transform.rotation = Quaternion.LookRotation(dir);
		bestMetersFx.transform.parent = player.transform;
		bestMetersFx.Play();
	}

	public bool ShouldShowStickerPack()
	{
		StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();
		bool stickerTutorialActive = tutorialManager.stickerTutorialActive;

		return !(
			tutorialWasActiveAtStart ||
			stickerTutorialActive ||
			stickerPackShown
		);
	}

	void StartGame(StrawberryGame.StartGameFlags flags)
	{
		// The run continues after a save-me when the FromSaveMe bit is set in flags. Such a
		// continuation keeps the tutorial, notification, sticker and timer state of the run.
		bool secondPartInit = ((int)StrawberryGame.StartGameFlags.FromSaveMe == ((int)flags & (int)StrawberryGame.StartGameFlags.FromSaveMe));

		beginningTrackLen = 0.0f;
		fruitsDoublingTrackLen = 0.0f;
		coinsDoublingTrackLen = 0.0f;
		checkBestMeters = true;
		bestMetersBlocksCount = 0;
		bestMetersGraphics.gameObject.SetActive(false);
		missionToShowIdx = -1;

		if (!secondPartInit)
		{
			stickerPackShown = false;

			StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();
			if (tutorialManager.ingameTutorialActive)
			{
				ActivateTutorial();
			}
			else
			{
				bool recipeToShow = StrawberryRecipesManager.Instance.recipeToShowAfterReward.IsValid();
				bool missionToShow = StrawberryMissions.Instance.ShouldShowNotificationAtStart(recipeToShow, out missionToShowIdx);

				if (recipeToShow || missionToShow)
				{
					// 60 units of bonus-free LEVEL_1 track leave room for the recipe or mission
					// notification.
					beginningTrackLen = 60.0f;
				}
			}
			((StrawberryWorldData)worlds[0]).BeforePlaying();
		}
		
		isRunning = true;

		butterfliesCounter = 0;
		nextButterfliesTrackPos = UnityEngine.Random.Range(butterfliesMinDelta, butterfliesMaxDelta);

		rainbowRelaxBlocksCounter = 0;

		// LEVEL_6 blocks are barred from the start and allowed only by the sticker-pack rule in
		// Update.
		int invalidFlags = (int)StrawberryBlockFlags.LEVEL_6;

		// Initialize timed bonuses
		if (!secondPartInit)
		{
			startGameTime = TimeManager.Instance.MasterSource.TotalTime;
			prevEnvChangeTime = startGameTime;
			nextEnvChangeTime = startGameTime + UnityEngine.Random.Range(envChangeTimeMin, envChangeTimeMax);
			envChangeCounter = 0;

			foreach (TimedBonus timedBonus in timedBonuses)
			{
				if (!buildingTutorial)
				{
					timedBonus.Initialize(startGameTime);
				}
				// On a fresh start every timed bonus is barred until Update decides per block; a
				// continued run keeps just LEVEL_6 here.
				invalidFlags |= timedBonus.GetAllBonusesMask();
			}
		}
		else
		{
			float timePassedSinceObstacleHit = ((StrawberryPlayer)player).GetTimePassedSinceObstacleHit();
			// Moving all anchors by the time since the obstacle hit pauses scenery and bonus
			// schedules over the interruption.
			startGameTime += timePassedSinceObstacleHit;
			prevEnvChangeTime += timePassedSinceObstacleHit;
			nextEnvChangeTime += timePassedSinceObstacleHit;

			float trackPosBeforeDeath = ((StrawberryPlayer)player).GetTrackPosBeforeDeath();
			foreach (TimedBonus timedBonus in timedBonuses)
			{
				timedBonus.Reset(startGameTime, trackPosBeforeDeath);
			}
		}
		showAirBonusesTrackLen = -1.0f;
		wasShowingAirBonuses = false;

		int prevEnv = lastEnvOnQuit;
		int currentEnv = prevEnv;
		if (!secondPartInit)
		{
			// Random.Range with ints excludes the maximum, so the step is 1..envCnt-2 and the
			// scenery differs from the last quit. With envCnt 8, the step is 1 to 6.
			currentEnv = (currentEnv + UnityEngine.Random.Range(1, envCnt - 1)) % envCnt;
			// The starting scenery is never FromTree or FastRiver. Stepping forward also skips the
			// scenery used at the last quit.
			if (currentEnv == (int)StrawberryEnv.FromTree || currentEnv == (int)StrawberryEnv.FastRiver)
			{
				do
				{
					currentEnv = (currentEnv + 1) % envCnt;
				}
				while (currentEnv == prevEnv || currentEnv == (int)StrawberryEnv.FromTree || currentEnv == (int)StrawberryEnv.FastRiver);
			}
		}

		playerPuppy = ((StrawberryPlayer)player).puppy;
		nearestCoinToPlayer = null;
		if (buildingTutorial)
		{
			// The delegate pushes one block per call. Tutorial layers go in order until all are
			// used, then ordinary blocks with the start invalidFlags.
			StartRunning((StrawberryEnv)currentEnv, () =>
			{
				if (buildingTutorial)
				{
					PushBlock(currentSet, tutorialBlock, tutorialBlock.data.GetTutorialLayerIndex(tutorialBlockCounter), openBranches[0]);
					tutorialBlockCounter++;
					buildingTutorial = (tutorialBlockCounter < tutorialBlock.data.GetTutorialLayersCount());
				}
				else
				{
					PushBlock(currentSet, openBranches[0], 1, invalidFlags);
				}
			});
		}
		else
		{
			float playerStartTrackPos = ((StrawberryPlayer)player).GetStartTrackPositionBeforeStartRunning(secondPartInit);

			StartRunning((StrawberryEnv)currentEnv, () =>
			{
				StrawberryBranchData branch = openBranches[0];
				NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData> pushedBlock = PushBlock(currentSet, branch, 1, invalidFlags);

				// Opening blocks inside beginningTrackLen have their bonuses hidden. Otherwise,
				// with the puppy active and no coin tracked, the first coin ahead is looked up.
				if (beginningTrackLen > 0.0f)
				{
					float len = pushedBlock.GetEndTrackPosition(0) - pushedBlock.GetBeginTrackPosition();
					beginningTrackLen -= len;

					((StrawberryBlock)pushedBlock).HideBonuses();
				}
				else if (playerPuppy != null && playerPuppy.gameObject.activeInHierarchy && pushedBlock.prevBlockInBranch != null && nearestCoinToPlayer == null)
				{
					// Find nearest coin to player
					nearestCoinToPlayer = FindNearestBonusToPlayer(StrawberryBonus.Type.Coin, (StrawberryBlock)pushedBlock);
					if (nearestCoinToPlayer != null)
					{
						prevPlayerDistFromCoin = nearestCoinToPlayer.GetTrackPosition() - player.GetTrackPosition();
					}
				}

				UpdateBestMeters(branch, playerStartTrackPos);
			});
		}

		// These masks govern blocks built by Update after StartRunning.
		openBranches[0].wantedFlags = (beginningTrackLen > 0.0f) ? (int)StrawberryBlockFlags.LEVEL_1 : 0;
		openBranches[0].invalidFlags = invalidFlags;
		((StrawberryBlock)openBranches[0].GetFirstBlock()).HideBonuses();
	}

	void QuitGame(StrawberryGame.QuitGameFlags flags)
	{
		buildingTutorial = false;
		tutorialActive = false;
		tutorialWasActiveAtStart = false;

		if (openBranches.Count > 0)
		{
			// Stored so the next StartGame picks a different scenery.
			lastEnvOnQuit = (int)openBranches[0].currentEnvData.id;
		}
		EndRunning();

		foreach (StrawberryEnvData environment in environments)
		{
			if (environment.IsInitialized())
			{
				environment.QuitGame();
			}
		}

		if (junctionCap != null)
		{
			junctionCap.SetActive(false);
			junctionCap = null;
		}

		bestMetersGraphics.gameObject.SetActive(false);
		bestMetersFx.Stop();
		bestMetersFx.Clear();
		bestMetersFx.transform.parent = null;

		// Dropping the queue cancels doubling that has not started yet.
		doublingBonusesQueueSize = 0;
		isRunning = false;
	}

	/// <summary>
	/// Adds at most one tutorial layer per call, on the last branch whose end is within trackLenght
	/// of the player. It returns whether layers remain, and returns false without pushing when that
	/// branch's last block is its first. The counter passed in is the field itself, so the
	/// post-increment advances it.
	/// </summary>
	protected bool ExtendTutorialTrack(ref int tutorialBlockCounter)
	{
		for (int i = openBranches.Count - 1; i >= 0; --i)
		{
			StrawberryBranchData branch = openBranches[i];
			NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData> last = branch.GetLastBlock();
			if (null == last || player.GetTrackPosition() > last.GetMaxEndTrackPosition() - trackLenght)
			{
				if (null == last || last != branch.GetFirstBlock())
				{
					PushBlock(0, tutorialBlock, tutorialBlock.data.GetTutorialLayerIndex(tutorialBlockCounter++), branch);
					return (tutorialBlockCounter < tutorialBlock.data.GetTutorialLayersCount());
				}
				return false;
			}
		}
		return (tutorialBlockCounter < tutorialBlock.data.GetTutorialLayersCount());
	}

	protected override void SwitchEnvironmentOnBranch(StrawberryBranchData branch, StrawberryEnv environment)
	{
		// The environment data is looked up by id before the base switch; it stays null if no
		// entry matches.
		branch.currentEnvData = null;
		foreach (StrawberryEnvData env in environments)
		{
			if (env.id == environment)
			{
				branch.currentEnvData = env;
				break;
			}
		}

		base.SwitchEnvironmentOnBranch(branch, environment);

		// Set invalid flags for timed bonuses
		foreach (TimedBonus timedBonus in timedBonuses)
		{
			// Flags are only OR-ed in here, so a bonus barred by one environment stays barred
			// until another step clears it.
			if (Array.IndexOf(timedBonus.invalidEnvironments, environment) > -1)
			{
				branch.invalidFlags |= timedBonus.GetAllBonusesMask();
			}
		}
	}

	protected void UpdateAmbientButterflies()
	{
		// Schedule keyed on built track length, anchored like TimedBonus; the butterfly counter
		// advances even on Trunk, where nothing spawns.
		if (track.Length >= nextButterfliesTrackPos)
		{
			float pos = nextButterfliesTrackPos;
			++butterfliesCounter;
			nextButterfliesTrackPos = (butterfliesMinDelta + butterfliesMaxDelta) * 0.5f * butterfliesCounter + UnityEngine.Random.Range(butterfliesMinDelta, butterfliesMaxDelta);

			if (openBranches[0].GetCurrentEnvironment() == StrawberryEnv.Trunk)
			{
				return;
			}

			int lane = UnityEngine.Random.Range(0, 1000) % StrawberryCharacter.lainTrasversals.Length;
			Vector3 position;
			Vector3 tangent;
			track.GetRootBranch().EvaluateAt(pos, StrawberryCharacter.lainTrasversals[lane], out position, out tangent);

			RaycastHit hitInfo;
			// A ray from 10 units above, 20 long, snaps the spawn onto butterfliesGround. On flat
			// ground, right crossed with up gives forward (0,0,1) as the facing.
			if (Physics.Raycast(position + Vector3.up * 10.0f, -Vector3.up, out hitInfo, 20.0f, butterfliesGround))
			{
				position = hitInfo.point;
				tangent = Vector3.Cross(Vector3.right, hitInfo.normal);
			}

			StrawberryPoolObject butterflies = (StrawberryPoolObject)Instantiate(StrawberryObjects.Butterflies);
			butterflies.transform.position = position;
			butterflies.transform.LookAt(position + tangent);
			butterflies.gameObject.SendMessage("OnButterfliesPlaced", pos);
		}
	}

	protected void UpdateEnvChange()
	{
		// While the player is hit, no switch happens and the cap stays still.
		if (((StrawberryPlayer)player).HasCollidedWithObstacle())
		{
			return;
		}

		float now = TimeManager.Instance.MasterSource.TotalTime;
		if (now >= nextEnvChangeTime)
		{
			StrawberryBranchData branch = openBranches[0];
			int prevEnv = (int)branch.GetCurrentEnvironment();
			int currentEnv = prevEnv;
			// Steps 1..envCnt-2 from the current scenery, as at game start, so the scenery always
			// changes.
			currentEnv = (currentEnv + UnityEngine.Random.Range(1, envCnt - 1)) % envCnt;
			// While air bonuses, butterflies or a rainbow are active, FromTree is stepped past,
			// never landing back on the current scenery.
			if (showAirBonusesTrackLen > 0.0f || BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Butterfly) || BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Rainbow))
			{
				if (currentEnv == (int)StrawberryEnv.FromTree)
				{
					do
					{
						currentEnv = (currentEnv + 1) % envCnt;
					}
					while (currentEnv == prevEnv);
				}
			}

			// Captured before the switch, which replaces branch.currentEnvData. The old scenery
			// closes at the last block, and the new one opens there and returns the cap and its
			// minimum track position.
			StrawberryEnvData prevEnvData = branch.currentEnvData;
			SwitchEnvironmentOnBranch(branch, (StrawberryEnv)currentEnv);
			prevEnvData.PlaceJunctionEnd((StrawberryBlock)branch.GetLastBlock());
			junctionCap = branch.currentEnvData.PlaceJunctionBegin((StrawberryBlock)branch.GetLastBlock(), out junctionCapMinTrackPos);

			prevEnvChangeTime = nextEnvChangeTime;
			nextEnvChangeTime = startGameTime + (envChangeTimeMin + envChangeTimeMax) * 0.5f * ++envChangeCounter + UnityEngine.Random.Range(envChangeTimeMin, envChangeTimeMax);
		}

		if (junctionCap != null)
		{
			float junctionTimeDelta = now - prevEnvChangeTime;
			float junctionTimeLeft = nextEnvChangeTime - now;
			float junctionT = 1.0f;
			// For a second after a switch and a second before the next one, junctionT is eased
			// from the clamped time; otherwise it is 1.
			if (junctionTimeDelta < 1.0f)
			{
				junctionT = DALTETECEasing.EaseNone(System.Math.Max(junctionTimeDelta, 0.0f), 1.5f, -0.5f, 1.0f);
			}
			else if (junctionTimeLeft < 1.0f)
			{
				junctionT = DALTETECEasing.EaseNone(System.Math.Max(junctionTimeLeft, 0.0f), 1.5f, -0.5f, 1.0f);
			}

			Vector3 junctionCapPosition;
			Vector3 junctionCapTangent;
			// The cap sits junctionCapDistance * junctionT ahead of the player, but never before
			// the junction's own minimum position.
			track.GetRootBranch().EvaluateAt(Mathf.Max(junctionCapMinTrackPos, player.GetTrackPosition() + junctionCapDistance * junctionT), 0.0f, out junctionCapPosition, out junctionCapTangent);
			junctionCap.transform.position = junctionCapPosition;
			junctionCap.transform.LookAt(junctionCapPosition + junctionCapTangent, Vector3.up);
		}
	}

	protected void UpdateTimedBonuses()
	{
		float now = TimeManager.Instance.MasterSource.TotalTime;

		foreach (TimedBonus timedBonus in timedBonuses)
		{
			timedBonus.Update(startGameTime, now);
		}
	}

	/// <summary>
	/// Collects visible, non-air bonuses of one type with positions in [trackPosBegin,
	/// trackPosEnd), appending at bufferIndex. Full buffers double, for example 32 to 64, and the
	/// caller passes the count to EnqueueDoublingBonuses.
	/// </summary>
	protected void FillDoublingBonuses(StrawberryBlock block, StrawberryBonus.Type bonusesType, float trackPosBegin, float trackPosEnd, ref int bufferIndex)
	{
		StrawberryBonus[] bonuses = block.GetBonuses();
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (!(bonus.gameObject.activeInHierarchy && bonus.type == bonusesType && !bonus.IsAirBonus()))
			{
				continue;
			}

			float bonusPos = bonus.GetTrackPosition();
			if (bonusPos >= trackPosBegin && bonusPos < trackPosEnd)
			{
				if (bufferIndex == doublingBonusesBuffer.Length)
				{
					Array.Resize(ref doublingBonusesTrackDist, bufferIndex * 2);
					Array.Resize(ref doublingBonusesBuffer, bufferIndex * 2);
				}
				doublingBonusesTrackDist[bufferIndex] = bonusPos;
				doublingBonusesBuffer[bufferIndex] = bonus;
				bufferIndex++;
			}
		}
	}

	protected void EnqueueDoublingBonuses(int bufferCount, float propagationSpeedMult)
	{
		if (bufferCount == 0)
		{
			return;
		}

		float playerPos = player.GetTrackPosition();
		float speed = ((StrawberryPlayer)player).GetSpeed();

		// Sorts positions with their bonuses so index 0 is the nearest.
		Array.Sort(doublingBonusesTrackDist, doublingBonusesBuffer, 0, bufferCount);
		float firstBonusPos = doublingBonusesTrackDist[0];

		// The first bonus is due one second before the player reaches it at current speed. Player
		// at 100, bonus at 150, speed 25: two seconds ahead, so now + 1.
		float bonusTime = TimeManager.time - 1.0f + (firstBonusPos - playerPos) / speed;

		int index = 0;
		// The batch goes in as one block before the first queued entry due later than the batch's
		// first time.
		for (; index < doublingBonusesQueueSize; index++)
		{
			if (doublingBonusesQueue[index].Second > bonusTime)
			{
				break;
			}
		}
		int insertIndex = index;

		// The queue grows to hold the batch.
		if (doublingBonusesQueueSize + bufferCount > doublingBonusesQueue.Length)
		{
			Array.Resize(ref doublingBonusesQueue, doublingBonusesQueueSize + bufferCount);
		}

		if (insertIndex < doublingBonusesQueueSize)
		{
			int count = doublingBonusesQueueSize - insertIndex;
			// The tail is shifted back by bufferCount from the end, so nothing is overwritten.
			for (int i = 1; i <= count; i++)
			{
				doublingBonusesQueue[doublingBonusesQueueSize + bufferCount - i] = doublingBonusesQueue[doublingBonusesQueueSize - i];
			}
		}
		doublingBonusesQueueSize += bufferCount;

		// Later bonuses follow at distance / (speed * mult). With speed 25 and mult 1.2, a bonus
		// 12 units past the first starts 0.4 s after it.
		float invSpeed = 1.0f / (speed * propagationSpeedMult);
		for (index = 0; index < bufferCount; index++)
		{
			doublingBonusesQueue[insertIndex + index] = new DALTETEC.Core.Tuple<StrawberryBonus, float>(
				doublingBonusesBuffer[index],
				bonusTime + (doublingBonusesTrackDist[index] - firstBonusPos) * invSpeed
			);
		}
	}

	protected void StartDoublingBonuses(StrawberryBonus.Type bonusesType, float trackLen, ref float counterTrackLen)
	{
		float playerPos = StrawberryGame.Instance.player.GetTrackPosition();
		StrawberryBlock block = (StrawberryBlock)openBranches[0].GetFirstBlock();
		// Length is counted from the first block's start, so the part of that block behind the
		// player is added back. trackLen 50, player 110, block begins 100: 60. Two 40-unit blocks
		// leave -20, and the walk stops.
		counterTrackLen = trackLen + (playerPos - block.GetBeginTrackPosition());
		int bufferIndex = 0;
		while (block != null)
		{
			float trackPosEnd = block.GetEndTrackPosition(0);

			FillDoublingBonuses(block, bonusesType, playerPos, trackPosEnd, ref bufferIndex);
			
			counterTrackLen -= trackPosEnd - block.GetBeginTrackPosition();
			block = (counterTrackLen <= 0.0f) ? null : (StrawberryBlock)block.nextBlocksInBranch[0];
		}

		// Coins spread at 1.05 times speed and other types at 1.2.
		EnqueueDoublingBonuses(bufferIndex, (bonusesType == StrawberryBonus.Type.Coin) ? 1.05f : 1.2f);
		
		// A positive remainder means the built blocks ran out first; Update keeps doubling on new
		// blocks until it reaches 0.
		counterTrackLen = Mathf.Max(0.0f, counterTrackLen);
	}

	/// <summary>
	/// Returns the bonus of this block with the smallest track position at or past the player,
	/// among visible non-air ones, or null.
	/// </summary>
	protected StrawberryBonus FindNearestBonusToPlayer(StrawberryBonus.Type type, StrawberryBlock newBlock)
	{
		StrawberryBonus[] bonuses = newBlock.GetBonuses();
		int index = -1;
		int idx = 0;
		float minPos = float.MaxValue;
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (bonus.gameObject.activeInHierarchy && bonus.type == type && !bonus.IsAirBonus())
			{
				float bonusPos = bonus.GetTrackPosition();
				if (bonusPos >= player.GetTrackPosition() && bonusPos < minPos)
				{
					index = idx;
					minPos = bonusPos;
				}
			}
			idx++;
		}

		return (index > -1) ? bonuses[index] : null;
	}

	protected void UpdateBestMeters(StrawberryBranchData openBranch, float playerStartTrackPos)
	{
		float bestMeters = StrawberryPersistentData.Instance.GetBestMeters();
		// Built track length beyond the player's starting position, compared with the stored best
		// distance.
		float printedTrackLen = track.Length - playerStartTrackPos;
		if (checkBestMeters && bestMeters > 0.0f && bestMetersBlocksCount == 0)
		{
			float distanceToEnd = bestMeters - printedTrackLen;
			// Once per run, when the record lies 0 to 20 units past the built end, 2 blocks are
			// marked; at 20 to 40, 3. Best 500 and built 485 give 15, so 2 blocks.
			if (distanceToEnd >= 0.0 && distanceToEnd < 20.0f)
			{
				bestMetersBlocksCount = 2;
			}
			else if (distanceToEnd >= 20.0f && distanceToEnd < 40.0f)
			{
				bestMetersBlocksCount = 3;
			}

			if (bestMetersBlocksCount > 0)
			{
				checkBestMeters = false;
			}
		}

		bool bestMetersActive = bestMetersGraphics.gameObject.activeInHierarchy;
		// The marker is placed once built track passes the record, at start position plus best
		// distance.
		if (bestMetersBlocksCount > 0 && !bestMetersActive && printedTrackLen > bestMeters)
		{
			Vector3 metersShowPoint;
			Vector3 tangent;
			track.GetRootBranch().EvaluateAt(playerStartTrackPos + bestMeters, 0.0f, out metersShowPoint, out tangent);
			bestMetersGraphics.gameObject.SetActive(true);
			bestMetersGraphics.position = metersShowPoint;
			bestMetersGraphics.rotation = Quaternion.LookRotation(tangent);
			bestMetersActive = true;
		}

		// The marker and effect go away once the player is 10 past the record.
		if (bestMetersActive && ((StrawberryPlayer)player).GetMeters() > (bestMeters + 10.0f))
		{
			bestMetersGraphics.gameObject.SetActive(false);
			bestMetersFx.Stop();
			bestMetersFx.Clear();
			bestMetersFx.transform.parent = null;
		}

		// The marked blocks are forced to LEVEL_1, one per call.
		if (bestMetersBlocksCount > 0)
		{
			--bestMetersBlocksCount;
			openBranch.wantedFlags = (int)StrawberryBlockFlags.LEVEL_1;
		}
	}

	void Start()
	{
		envCnt = Enum.GetNames(typeof(StrawberryEnv)).Length;

		if (UIPreloader.isHighQuality)
		{
			Debug.Log("Extending track 2 blocks");
			// High quality builds 40 more units ahead and pushes the far clip plane out by 20.
			trackLenght += 40.0f;
			StrawberryGame.Instance.playerCamera.camera.farClipPlane += 20.0f;
		}

		Initialize(0);

		tutorialBlock = ((StrawberryBlocksSet)blocks[0]).GetTutorialBlock();

		bestMetersGraphics.gameObject.SetActive(false);
		// The effect height is taken from its scene position and reused each time it plays.
		bestMetersFxHeight = bestMetersFx.transform.position.y;
	}

	void Update()
	{
		if (isRunning)
		{
			if (playerPuppy != null && playerPuppy.gameObject.activeInHierarchy)
			{
				if (nearestCoinToPlayer != null)
				{
					// A tracked coin that is gone or passed is dropped; the search then walks
					// forward from the player's block to the first block with a coin ahead.
					if (!nearestCoinToPlayer.gameObject.activeInHierarchy || player.GetTrackPosition() >= nearestCoinToPlayer.GetTrackPosition())
					{
						nearestCoinToPlayer = null;
					}
				}

				if (null == nearestCoinToPlayer)
				{
					StrawberryBlock block = (StrawberryBlock)player.GetActiveBlock();
					while (block != null && null == nearestCoinToPlayer)
					{
						nearestCoinToPlayer = FindNearestBonusToPlayer(StrawberryBonus.Type.Coin, block);
						if (nearestCoinToPlayer != null)
						{
							prevPlayerDistFromCoin = nearestCoinToPlayer.GetTrackPosition() - player.GetTrackPosition();
						}
						block = (StrawberryBlock)block.nextBlocksInBranch[0];
					}
				}
			}

			ClearBranches();

			if (buildingTutorial)
			{
				buildingTutorial = ExtendTutorialTrack(ref tutorialBlockCounter);

				if (!buildingTutorial)
				{
					// With the tutorial built, LEVEL_6 is barred again.
					openBranches[0].invalidFlags |= (int)StrawberryBlockFlags.LEVEL_6;
				}
			}

			if (!buildingTutorial && ExtendTrack(newBlocks) > 0)
			{
				StrawberryBranchData branch = openBranches[0];
				StrawberryBlock newBlock = (StrawberryBlock)newBlocks[0];

				// Decided before this block is consumed, so the block that ends an air stretch
				// still gets the end stripes.
				bool isShowingAirBonuses = showAirBonusesTrackLen > 0.0f;
				if (isShowingAirBonuses)
				{
					float blockLen = newBlock.GetEndTrackPosition(0) - newBlock.GetBeginTrackPosition();
					if (showAirBonusesSkipLen <= 0.0f)
					{
						if (!wasShowingAirBonuses)
						{
							Vector3 startPos;
							Quaternion startRot;
							newBlock.prevBlockInBranch.GetAnchor(0, out startPos, out startRot);
							BonusesManager.Instance.PlaceButterflyStripesAtStart(startPos, startRot);
						}
						newBlock.ShowAirBonuses();
						showAirBonusesTrackLen -= blockLen;
					}
					else
					{
						showAirBonusesSkipLen -= blockLen;
					}

					// Air stretches force LEVEL_1, both while showing and on the block after they
					// end.
					branch.wantedFlags = (int)StrawberryBlockFlags.LEVEL_1;
				}
				if (wasShowingAirBonuses && !isShowingAirBonuses)
				{
					branch.wantedFlags = (int)StrawberryBlockFlags.LEVEL_1;
					Vector3 endPos;
					Quaternion endRot;
					StrawberryBlock lastBlock = (StrawberryBlock)branch.GetLastBlock();
					// End stripes go at anchor 0 of the block before the last.
					lastBlock.prevBlockInBranch.GetAnchor(0, out endPos, out endRot);
					BonusesManager.Instance.PlaceButterflyStripesAtEnd(endPos, endRot);
				}
				wasShowingAirBonuses = isShowingAirBonuses;

				if (beginningTrackLen > 0.0f)
				{
					float len = newBlock.GetEndTrackPosition(0) - newBlock.GetBeginTrackPosition();
					beginningTrackLen -= len;
					newBlock.HideBonuses();
					branch.wantedFlags = (beginningTrackLen > 0.0f) ? (int)StrawberryBlockFlags.LEVEL_1 : 0;
				}
				if (playerPuppy != null && playerPuppy.gameObject.activeInHierarchy && nearestCoinToPlayer == null)
				{
					// Find nearest coin to player
					nearestCoinToPlayer = FindNearestBonusToPlayer(StrawberryBonus.Type.Coin, newBlock);
					if (nearestCoinToPlayer != null)
					{
						prevPlayerDistFromCoin = nearestCoinToPlayer.GetTrackPosition() - player.GetTrackPosition();
					}
				}

				float playerStartTrackPos = ((StrawberryPlayer)player).GetStartTrackPosition();

				int x2BonusFlags = (int)StrawberryBlockFlags.BonusX2;
				int rainbowFlags = (int)StrawberryBlockFlags.BonusRainbow;
				int currentNewBlockFlags = newBlock.GetActiveCofiguration().flags;

				if (x2BonusFlags == (currentNewBlockFlags & x2BonusFlags))
				{
					// An X2 block bars X2 from the next 6 blocks, counted down in the X2 filter
					// below.
					disableX2BonusBlocksCounter = 6;
				}

				// While any of these hold, every timed bonus is barred for the next block.
				bool timedBonusesBarred =
					tutorialActive ||
					isShowingAirBonuses ||
					bestMetersBlocksCount > 0 ||
					((StrawberryPlayer)player).IsWateringCanActive() ||
					((StrawberryBlock)player.GetActiveBlock()).HasAirBonuses() ||
					BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Butterfly) ||
					BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.DoubleFruits) ||
					BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.WateringCan);

				// Timed objectives/objects
				foreach (TimedBonus timedBonus in timedBonuses)
				{
					// Counted before the check, so a bonus on this block counts against maxCount
					// for the next one.
					timedBonus.OnNewBlock(currentNewBlockFlags, newBlock.GetEndTrackPosition(0));
					if (timedBonusesBarred || !timedBonus.CanShowBonus(branch.GetCurrentEnvironment()))
					{
						branch.invalidFlags |= timedBonus.GetAllBonusesMask();
					}
					else
					{
						branch.invalidFlags |= timedBonus.GetAllBonusesMaskExceptRandomOne();
					}
				}

				// Set relax state after rainbow ends
				if (rainbowFlags == (currentNewBlockFlags & rainbowFlags))
				{
					// Relax length is the rainbow boost value over 20, rounded; a value of 100
					// gives 5 blocks of LEVEL_1 while a rainbow is in the world.
					rainbowRelaxBlocksCounter = Mathf.RoundToInt(StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.Rainbow) / 20.0f);
				}
				bool rainbowActive = BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Rainbow);
				if (BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Butterfly) || (rainbowActive && rainbowRelaxBlocksCounter > 0))
				{
					if (rainbowActive)
					{
						rainbowRelaxBlocksCounter--;
					}
					branch.wantedFlags = (int)StrawberryBlockFlags.LEVEL_1;
				}

				// X2 filter
				if (disableX2BonusBlocksCounter > 0)
				{
					disableX2BonusBlocksCounter--;
					branch.invalidFlags |= x2BonusFlags;
				}

				const int forceLevel6Flags = (int)StrawberryBlockFlags.LEVEL_6;
				// Once built track reaches the sticker distance past the player's start, LEVEL_6
				// is unbarred and wanted for one block. ShouldShowStickerPack then returns false,
				// and later blocks bar it.
				if (ShouldShowStickerPack() && track.Length >= StrawberryStickersManager.Instance.GetStickerDistance() + playerStartTrackPos)
				{
					branch.invalidFlags &= ~forceLevel6Flags;
					branch.wantedFlags = (int)StrawberryBlockFlags.LEVEL_6;
					stickerPackShown = true;
				}
				else
				{
					branch.invalidFlags |= (int)StrawberryBlockFlags.LEVEL_6;
					branch.wantedFlags &= ~forceLevel6Flags;
				}

				if (fruitsDoublingTrackLen > 0.0f)
				{
					// Continues a doubling stretch on each new block, taking bonuses from the
					// player onward and shrinking the remaining length by the block's length.
					int bufferIndex = 0;
					float trackPosBegin = newBlock.GetBeginTrackPosition();
					float trackPosEnd = newBlock.GetEndTrackPosition(0);
					float playerTrackPos = player.GetTrackPosition();

					FillDoublingBonuses(newBlock, StrawberryBonus.Type.Fruit, playerTrackPos, trackPosEnd, ref bufferIndex);
					EnqueueDoublingBonuses(bufferIndex, 1.2f);

					fruitsDoublingTrackLen -= (trackPosEnd - trackPosBegin);
					fruitsDoublingTrackLen = Mathf.Max(0.0f, fruitsDoublingTrackLen);
				}

				if (coinsDoublingTrackLen > 0.0f)
				{
					int bufferIndex = 0;
					float trackPosBegin = newBlock.GetBeginTrackPosition();
					float trackPosEnd = newBlock.GetEndTrackPosition(0);
					float playerTrackPos = player.GetTrackPosition();

					FillDoublingBonuses(newBlock, StrawberryBonus.Type.Coin, playerTrackPos, trackPosEnd, ref bufferIndex);
					EnqueueDoublingBonuses(bufferIndex, 1.05f);

					coinsDoublingTrackLen -= (trackPosEnd - trackPosBegin);
					coinsDoublingTrackLen = Mathf.Max(0.0f, coinsDoublingTrackLen);
				}

				UpdateBestMeters(branch, playerStartTrackPos);
			}

			if (!buildingTutorial)
			{
				UpdateEnvChange();
			}

			UpdateAmbientButterflies();
			if (!buildingTutorial)
			{
				UpdateTimedBonuses();

				// Try doubling coins while running and close to coin
				if (playerPuppy != null && coinsDoublingTrackLen <= 0.0f && nearestCoinToPlayer != null && TimeManager.time >= playerPuppy.GetNextDoublingTime() && !((StrawberryPlayer)player).IsDown())
				{
					float distFromCoin = nearestCoinToPlayer.GetTrackPosition() - player.GetTrackPosition();
					float bonusesActivationDist = StrawberryDataLoader.Instance.puppyData.activationDistance * ((StrawberryPlayer)player).GetSpeedFactor();
					// Fires when the distance crosses the activation distance from above. With 10,
					// a distance of 12 last frame and 9 now triggers it.
					if (prevPlayerDistFromCoin > bonusesActivationDist && distFromCoin <= bonusesActivationDist)
					{
						playerPuppy.IncrementNextDoublingTime();

						playerPuppy.gameObject.SendMessage("OnPuppyBark");

						// Doubles from the coin onward for the puppy's doubling length.
						StartDoublingBonuses(StrawberryBonus.Type.Coin, distFromCoin + StrawberryDataLoader.Instance.puppyData.doublingLength, ref coinsDoublingTrackLen);
					}
					prevPlayerDistFromCoin = distFromCoin;
				}
			}
		}

		if (doublingBonusesQueueSize > 0)
		{
			float now = TimeManager.Instance.MasterSource.TotalTime;
			int index = 0;
			// Entries are consumed from the front while due, which relies on the queue being
			// ordered by time.
			while (index < doublingBonusesQueueSize && now >= doublingBonusesQueue[index].Second)
			{
				StrawberryPoolObject objToDouble = doublingBonusesQueue[index++].First.GetBonusInstance();
				if (objToDouble != null)
				{
					objToDouble.gameObject.SendMessage("StartDoubling");
				}
			}

			if (index > 0)
			{
				doublingBonusesQueueSize -= index;
				// Live entries left are moved down to index 0.
				for (int i = 0; i < doublingBonusesQueueSize; i++)
				{
					doublingBonusesQueue[i] = doublingBonusesQueue[i + index];
				}
			}
		}
	}
}
