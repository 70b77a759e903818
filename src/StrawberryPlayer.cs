/*
 * Drives the runner's player on top of the generic endless-track player. It turns swipe messages
 * into jumps, slides and lane evades, and a move the character cannot perform yet is buffered and
 * replayed by Update within inputBuffer seconds. Each frame Update ramps speed and difficulty from
 * the time since the run started, while LateUpdate aligns the shadow, reports meters and lane
 * changes, and steps the scripted tutorial by track distance. The collision callbacks and
 * FixedUpdate decide when a frontal contact or a stall becomes an obstacle hit, which then drives
 * the save-me or reward flow. Bonus, butterfly, rainbow, watering-can and slide-plant messages
 * toggle inputs and per-type magnet bits held in shared bitmasks, and EndRunning stores the
 * distance that a save-me restart resumes from.
 */
using UnityEngine;
using System.Collections;
using System;
using DALTETEC.Core;
using DALTETEC.Neverending;
using TorroVex;

/// <summary>
/// Awake fetches this component with GetComponent and most methods use it without a null check, so
/// the attribute keeps it present.
/// </summary>
[RequireComponent(typeof(StrawberryCharacter))]
[AddComponentMenu("TorroVex/Player/StrawberryPlayer")]
public class StrawberryPlayer : NeverendingPlayer<StrawberryWorld, StrawberryEnv, StrawberryBlockData, StrawberryBranchData, StrawberryObjects>
{
	#region Fields
	/// <summary>
	/// The numeric values double as bit positions in disabledInputs and as the ids stored in
	/// lastInputIds.
	/// </summary>
	public enum Input : int { Left = 0, Right = 1, Up = 2, Down = 3 }
	/// <summary>
	/// Seconds during which a press that could not be performed stays eligible to be replayed by
	/// Update.
	/// </summary>
	public float inputBuffer = 0.1f;
	/// <summary>
	/// Layers that OnCollisionEnter treats as obstacles; contacts on any other layer only go
	/// through the character's push resolution.
	/// </summary>
	public LayerMask obstaclesMask;
	public Transform shadow;
	public StrawberryPuppy puppy;
	[NonSerialized] public bool underObstacle = false;
	[NonSerialized] public bool overObstacle = false;
	
	/// <summary>
	/// Track distance between consecutive tutorial steps; LateUpdate advances both tutorial
	/// thresholds by this amount.
	/// </summary>
	private const float kTutorialBlockLen = 20.0f;
	private const float kTutorialBlockOffset = 9.5f;
	/// <summary>
	/// Meters are reported to the feats tracker in multiples of this step.
	/// </summary>
	private const int kMetersTrackingSteps = 4;
	/// <summary>
	/// runningStartTime restarts on every run start and gates the low-velocity check;
	/// runningStartTimeGame survives save-me restarts, shifted by the time spent down, and drives
	/// speed, difficulty and run length.
	/// </summary>
	protected float runningStartTime = -1.0f;
	protected float runningStartTimeGame = -1.0f;
	/// <summary>
	/// Time of the last hit; it is set back to -1 once the reward page opens and at each run start,
	/// so Update opens the page only once.
	/// </summary>
	protected float obstacleHitTime = -1.0f;
	protected GameObject cachedGO;
	protected StrawberryCharacter character;
	protected Vector3 startPos;
	protected Quaternion startRot;
	protected bool isRunning = false;
	protected bool obstacleHit = false;
	/// <summary>
	/// Seconds accumulated by Update since the hit; after a save-me, StartRunning adds them to
	/// runningStartTimeGame so the time spent down is not counted.
	/// </summary>
	protected float obstacleHitTimeAcc = 0f;
	protected string killingObstacle = string.Empty;
	protected int fruitsCount = 0, coinsCount = 0;
	protected float lastRunTime = 0.0f;
	protected float speedFactor = 1.0f;
	protected float halfSpeedFactor = 1.0f;
	protected int difficulty = 0;
	/// <summary>
	/// One bit per StrawberryBonus.Type value, set by ActivateMagnetFor and cleared by
	/// DeactivateMagnetFor.
	/// </summary>
	protected int magnetBonusMask = 0;
	/// <summary>
	/// Pending frontal contact recorded by OnCollisionEnter: when it began, the collider, the evade
	/// moves the obstacle accepts and how long a dodge may take. FixedUpdate and OnCollisionExit
	/// either turn it into a hit or drop it.
	/// </summary>
	protected float obstacleHitCollEnterTime = 0.0f;
	protected Collider obstacleHitColl = null;
	protected StrawberryCharacter.Evade[] obstacleValidEvadeMoves = null;
	protected float obstacleValidEvadeTime;
	protected Vector3 obstacleHitPoint;
	protected Vector3 lastObstacleHitPoint;
	/// <summary>
	/// Set when the forward speed along the track drops to 1 or below; if it stays set for 0.2 s,
	/// FixedUpdate reports a hit.
	/// </summary>
	protected bool lowVelFlag = false;
	protected float lowVelEnterTime = 0.0f;
	/// <summary>
	/// Track position counted as meter zero. After a save-me it is moved back by the meters already
	/// run, so GetMeters continues the distance.
	/// </summary>
	protected float startTrackPos = 0.0f;
	protected bool isSwitchingDresses = false;
	/// <summary>
	/// Parallel arrays that Update sorts together by time, so lastInputIds records which Input each
	/// slot holds; -1 marks an empty slot. Lookups go through Array.IndexOf because the order
	/// changes.
	/// </summary>
	protected float[] lastInputTimes = new float[4];
	protected int[] lastInputIds = new int[4];
	/// <summary>
	/// Bit n set means the Input with value n is ignored by the OnInput handlers.
	/// </summary>
	protected int disabledInputs = 0x0;
	protected GameObject bigButterfly = null;
	/// <summary>
	/// Becomes true once a block with air bonuses is reached during a butterfly ride;
	/// OnBlockChanged ends the ride at the first later block without them.
	/// </summary>
	protected bool encounteredBlockWithAirBonuses = false;
	protected Rigidbody rb;
	protected bool inSlidePlant = false;
	
	protected bool tutorialActive = false;
	protected bool tutorialWaitForInput = false;
	protected Input tutorialWaitInput = Input.Left;
	protected int tutorialCounter = 0;
	/// <summary>
	/// Track position where the next swipe prompt starts; tutorialFreezeTrackLen is where time
	/// stops if that prompt is still unanswered.
	/// </summary>
	protected float tutorialNextTrackLen = 0.0f;
	protected float tutorialFreezeTrackLen = 0.0f;
	
	/// <summary>
	/// Records whether a coin magnet was already on before a boost started, so that ending the
	/// boost leaves it on.
	/// </summary>
	protected bool wasCoinsMagnetActive = false;
	/// <summary>
	/// Countdown, in UI time, before a missions or cake popup may show; a negative value means it
	/// is disarmed.
	/// </summary>
	protected float notifyCakeTimer = -1f;
	
	protected bool startingFromSaveMe = false;
	protected float metersBeforeDeath = 0.0f;
	protected float trackPosBeforeDeath = 0.0f;
	/// <summary>
	/// Save-me restarts within the current run; it is incremented on each save-me start and reset
	/// on a fresh start.
	/// </summary>
	protected int saveMeCounter = 0;
	protected bool disableJumpOverEvent = false;
	protected int prevMeters = 0;
	protected int prevLane = 0;
	#endregion

	#region Private methods
	/// <summary>
	/// The coin magnet state is sampled before activation; sampled afterwards it would always read
	/// true, and DisableAllMagnetsForBoosts would never turn the coin magnet off.
	/// </summary>
	private void EnableAllMagnetsForBoosts() {
		BonusesManager.Instance.SetMagnetTarget(transform);
		wasCoinsMagnetActive = IsMagnetActiveFor(StrawberryBonus.Type.Coin);
		ActivateMagnetFor(StrawberryBonus.Type.Fruit);
		ActivateMagnetFor(StrawberryBonus.Type.Coin);
		ActivateMagnetFor(StrawberryBonus.Type.StickerPack);
	}

	private void DisableAllMagnetsForBoosts() {
		DeactivateMagnetFor(StrawberryBonus.Type.Fruit);
		// A coin magnet that was active before the boost stays on; the flag is then cleared for
		// the next boost.
		if (!wasCoinsMagnetActive) {
			DeactivateMagnetFor(StrawberryBonus.Type.Coin);
		}
		wasCoinsMagnetActive = false;
		DeactivateMagnetFor(StrawberryBonus.Type.StickerPack);
		BonusesManager.Instance.SetMagnetTarget(null);
	}
	
	private void DisableInput(Input input) {
		// Disabling also clears any buffered press of that input, so Update cannot replay it.
		// Example: Down has value 3 and sets bit 0x8.
		disabledInputs |= 1 << (((int)input) & 0x1F);
		SetLastInputTime(input, -1.0f);
	}
	
	private void EnableInput(Input input) {
		disabledInputs &= ~(1 << (((int)input) & 0x1F));
	}
	
	/// <summary>
	/// Enables only the awaited input and slows time to a multiplier of 0.1 over the given
	/// duration; EndWaitForInput reverses both.
	/// </summary>
	private void WaitForInput(Input input, float duration) {
		tutorialWaitForInput = true;
		tutorialWaitInput = input;
		EnableInput(input);
		TimeManager.Instance.MasterSource.PlaySloMo(0.1f, duration);
	}
	
	private void WaitForInput(Input input) {
		WaitForInput(input, 0.2f);
	}
	
	private void EndWaitForInput() {
		TimeManager.Instance.MasterSource.StopSloMo();
		// A multiplier of zero, set when LateUpdate froze the tutorial, is raised to 0.001 before
		// the slow-motion call back to 1.0.
		if (TimeManager.Instance.MasterSource.TimeMultiplier < float.Epsilon) {
			TimeManager.Instance.MasterSource.TimeMultiplier = 0.001f;
		}
		TimeManager.Instance.MasterSource.PlaySloMo(1.0f, 0.2f);
		DisableInput(tutorialWaitInput);
		tutorialWaitForInput = false;
		Manager<StrawberryTutorialManager>.Get().ActionDone();
		
		// Eight answered prompts, matching counters 0 through 7 in LateUpdate's switch, complete
		// the tutorial.
		++tutorialCounter;
		if (tutorialCounter == 8) {
			tutorialActive = false;
			gameObject.SendMessage("OnTutorialEnd");
			
			Manager<StrawberryTutorialManager>.Get().gameObject.SendMessage("FinishIngameTutorial");
		}
	}
	
	private void SetLastInputTime(Input input, float now) {
		// IndexOf finds the slot holding this input's id, because Update's sort moves the ids
		// between slots.
		lastInputTimes[Array.IndexOf(lastInputIds, (int)input)] = now;
	}
	
	private float GetLastInputTime(Input input) {
		return lastInputTimes[Array.IndexOf(lastInputIds, (int)input)];
	}
	#endregion

	#region Public methods
	public void EnableLeftRightInputs() {
		EnableInput(Input.Left);
		EnableInput(Input.Right);
	}
	
	public void DisableLeftRightInputs() {
		DisableInput(Input.Left);
		DisableInput(Input.Right);
	}
	
	public void EnableAllInputs() {
		EnableInput(Input.Left);
		EnableInput(Input.Right);
		EnableInput(Input.Up);
		EnableInput(Input.Down);
	}
	
	public void DisableAllInputs() {
		DisableInput(Input.Left);
		DisableInput(Input.Right);
		DisableInput(Input.Up);
		DisableInput(Input.Down);
	}
	
	/// <summary>
	/// The first prompt comes at track position 29.5 and the time freeze at 33.0. All inputs stay
	/// disabled until WaitForInput enables the awaited one.
	/// </summary>
	public void ActivateTutorial() {
		tutorialActive = true;
		tutorialWaitForInput = false;
		tutorialCounter = 0;
		tutorialNextTrackLen = 29.5f;
		tutorialFreezeTrackLen = 33.0f;
		DisableInput(Input.Down);
		DisableInput(Input.Left);
		DisableInput(Input.Right);
		DisableInput(Input.Up);
		gameObject.SendMessage("OnTutorialBegin");
	}
	
	public bool IsTutorialActive() {
		return tutorialActive;
	}
	
	public override int GetDifficulty() {
		return difficulty;
	}
	
	public bool IsMagnetActiveFor(StrawberryBonus.Type bonusType) {
		// Reports false while the player is down after a hit, whatever bits are set. Example: a
		// type with value 2 tests mask 0x4.
		if (obstacleHit) {
			return false;
		}
		
		int bonusMask = 0x1 << (int)bonusType;
		return bonusMask == (magnetBonusMask & bonusMask);
	}
	
	public void ActivateMagnetFor(StrawberryBonus.Type bonusType) {
		int bonusMask = 0x1 << (int)bonusType;
		magnetBonusMask |= bonusMask;
	}
	
	public void DeactivateMagnetFor(StrawberryBonus.Type bonusType) {
		int bonusMask = 0x1 << (int)bonusType;
		magnetBonusMask &= ~bonusMask;
	}
	
	public bool IsWateringCanActive() {
		return character.IsWateringCanActive();
	}
	
	public float GetSpeedFactor() {
		return speedFactor;
	}
	
	public float GetHalfSpeedFactor() {
		return halfSpeedFactor;
	}
	
	public float GetSpeed() {
		return character.linearVelocity*speedFactor;
	}
	
	public bool HasCollidedWithObstacle() {
		return obstacleHit;
	}
	
	public bool IsEvadingDown() {
		return StrawberryCharacter.State.EvadingDown == character.GetState();
	}
	
	public bool IsDown() {
		return StrawberryCharacter.State.ObstacleHit == character.GetState();
	}
	
	public Vector3 GetCameraPivot(float currentTrasversal) {
		// On the track, butterfly, rainbow and watering-can rides follow the rigidbody. Otherwise
		// the pivot is the spline point at the given lateral offset, at the character's ground
		// height, so jumps do not lift it.
		if (trackData.IsOnToken && isRunning) {
			if (character.IsOnButterfly() || character.IsOnRainbowBridge() || character.IsWateringCanActive()) {
				return rb.position;
			} else {
				Vector3 pos = Vector3.zero, tangent = Vector3.zero;
				trackData.Token.TrackBranch.EvaluateAt(trackData.TrackPosition, currentTrasversal, out pos, out tangent);
				pos.y = character.GetGroundPosition().y;
				return pos;
			}
		} else {
			return transform.position;
		}
	}
	
	public Matrix4x4 GetCameraFrame(ref float initialTrasversal, ref float initialVelocity) {
		// The first camera frame sits on the token; the lateral offset starts at 80% of the
		// player's with zero velocity, ready for the smoothing overload.
		if (trackData.IsOnToken && isRunning) {
			initialTrasversal = trackData.Trasversal*0.8f;
			initialVelocity = 0.0f;
			return Matrix4x4.TRS(trackData.TokenPosition, Quaternion.LookRotation(trackData.TokenTangent, Vector3.up), Vector3.one);
		} else {
			return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
		}
	}
	
	public Matrix4x4 GetCameraFrame(ref float currentTrasversal, ref float trasversalVelocity, float dt) {
		if (trackData.IsOnToken && isRunning) {
			// The lateral offset eases toward 80% of the player's (smoothing time 0.08 s, maximum
			// speed 80), and the frame is the spline point and tangent at that offset.
			currentTrasversal = Mathf.SmoothDamp(currentTrasversal, trackData.Trasversal*0.8f, ref trasversalVelocity, 0.08f, 80f, dt);
			Vector3 pos = Vector3.zero, tangent = Vector3.zero;
			trackData.Token.TrackBranch.EvaluateAt(trackData.TrackPosition, currentTrasversal, out pos, out tangent);
			return Matrix4x4.TRS(pos, Quaternion.LookRotation(tangent, Vector3.up), Vector3.one);
		} else {
			return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
		}
	}
	
	public float GetMeters() {
		// Returns zero until trackData exists.
		return null == trackData ? 0.0f : trackData.TrackPosition - startTrackPos;
	}
	
	public float GetStartTrackPosition() {
		return startTrackPos;
	}
	
	public float GetStartTrackPositionBeforeStartRunning(bool fromSaveMe) {
		// Example: a save-me after 120 meters gives 5 - 120 = -115.
		return 5.0f
			   - (fromSaveMe ? metersBeforeDeath : 0.0f);
	}
	
	public float GetMetersBeforeDeath() {
		return metersBeforeDeath;
	}
	
	public float GetTrackPosBeforeDeath() {
		return trackPosBeforeDeath;
	}

	public int GetFruits() {
		return fruitsCount;
	}

	public void SetFruits(int fruits) {
		fruitsCount = fruits;
	}

	public int GetCoins() {
		return coinsCount;
	}
	
	public void SetCoins(int coins) {
		coinsCount = coins;
	}
	
	public float GetLastRunTime() {
		return lastRunTime;
	}
	
	public string GetLastKillingObstacle() {
		return killingObstacle;
	}
	
	public bool IsSwitchingDresses() {
		return isSwitchingDresses;
	}
	
	public GameObject GetBigButterfly() {
		return bigButterfly;
	}
	
	public void ResetGraphics() {
		// Applies the selected dress through a coroutine and enables the selected puppy skin only
		// when it is owned; otherwise the puppy is hidden.
		TorroVex.Shop.Dress item = StrawberryShopItemsManager.Instance.GetSelectedDress();
		TorroVex.Shop.PuppySkin itemPuppySkin = StrawberryShopItemsManager.Instance.GetSelectedPuppySkin();
		StartCoroutine(SwitchDress(item.id));
		if(itemPuppySkin.owned) {
			puppy.StartCoroutine(puppy.Enable(itemPuppySkin.id));
		} else {
			puppy.gameObject.SetActive(false);
		}
	}
	
	public void OnEndCountdown() {
	}
	
	public float GetTimePassedSinceObstacleHit() {
		return obstacleHitTimeAcc;
	}
	
	public int GetSaveMeCounter() {
		return saveMeCounter;
	}
	
	public bool ShouldDisableJumpOverEvent() {
		return disableJumpOverEvent;
	}
	#endregion
	
	#region Client events
	// StrawberryGame
	private void StartGame(StrawberryGame.StartGameFlags flags) {
		// Clears the input buffers and enables every input. Save-me restarts increment
		// saveMeCounter, while fresh starts reset it, and the count is passed to the coins service
		// when that exists.
		for (int i = 0; i < 4; ++i) {
			lastInputTimes[i] = -1.0f;
			lastInputIds[i] = i;
		}
		disabledInputs = 0x0;
		startingFromSaveMe = (flags & StrawberryGame.StartGameFlags.FromSaveMe) == StrawberryGame.StartGameFlags.FromSaveMe;
		
		// A start with the start scene prepares the dress for it; a plain fresh start arms the
		// notification timer at 0.5 s.
		if ((flags & StrawberryGame.StartGameFlags.WithStartScene) == StrawberryGame.StartGameFlags.WithStartScene) {
			GetComponentInChildren<StrawberryShopItem>().SetupForStartScene();
		} else if (!startingFromSaveMe) {
			notifyCakeTimer = 0.5f;
		}
		
		if (startingFromSaveMe) {
			++saveMeCounter;
		} else {
			saveMeCounter = 0;
		}
		if (null != StrawberryCoinsServiceManager.Instance) {
			StrawberryCoinsServiceManager.Instance.SetSaveMeVideoCounter(saveMeCounter);
		}
	}
	// StrawberryGame end
	
	// StrawberryCharacter
	private void StartRunning() {
		// Runs when the character starts running; it activates the tutorial if the tutorial
		// manager requests it.
		if (Manager<StrawberryTutorialManager>.Get().ingameTutorialActive) {
			ActivateTutorial();
		}
		
		magnetBonusMask = 0;
		wasCoinsMagnetActive = false;
		isRunning = true;
		runningStartTime = TimeManager.Instance.MasterSource.TotalTime;
		// After a save-me, runningStartTimeGame moves forward by the time spent down, so speed and
		// difficulty resume where they were.
		if (!startingFromSaveMe) {
			runningStartTimeGame = TimeManager.Instance.MasterSource.TotalTime;
		} else {
			runningStartTimeGame += obstacleHitTimeAcc;
		}
		obstacleHit = false;
		obstacleHitTime = -1.0f;
		// Counts, speed ramps and difficulty carry over across a save-me.
		if (!startingFromSaveMe) {
			fruitsCount = 0;
			coinsCount = 0;
			speedFactor = 1.0f;
			halfSpeedFactor = 1.0f;
			difficulty = 0;
			prevMeters = 0;
		}
		underObstacle = false;
		overObstacle = false;
		disableJumpOverEvent = false;
		prevLane = 1;
		lowVelFlag = false;
		inSlidePlant = false;
		// trackData is reset and base.LateUpdate refreshes it before TrackPosition is read.
		// Example: resuming at track position 10 after 120 m gives startTrackPos -110, so
		// GetMeters reports 120.
		trackData.ResetData();
		base.LateUpdate();
		startTrackPos = trackData.TrackPosition - (startingFromSaveMe ? metersBeforeDeath : 0.0f);
		obstacleHitColl = null;
	}
	
	private void OnBlockChanged(GameObject self) {
		// Registered only during a butterfly ride. The ride ends at the first block without air
		// bonuses that follows one with them; blocks before the first air-bonus block do nothing.
		StrawberryBlock activeBlockAux = activeBlock as StrawberryBlock;
		encounteredBlockWithAirBonuses |= activeBlockAux.HasAirBonuses();
		if (encounteredBlockWithAirBonuses && !activeBlockAux.HasAirBonuses()) {
			gameObject.SendMessage("OnButterflyEnd");
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnButterflyEnd");
		}
	}
	
	private void EndRunning() {
		StrawberryShopItem shopItem = GetComponentInChildren<StrawberryShopItem>();
		if (shopItem.IsSetuppedForStartScene()) {
			shopItem.EndStartScene();
		}
		// Meters and position are captured before ResetData clears the track data, so a save-me
		// restart can resume from them.
		metersBeforeDeath = GetMeters();
		trackPosBeforeDeath = trackData.TrackPosition;
		trackData.ResetData();
		isRunning = false;
		runningStartTime = -1.0f;
		tutorialActive = false;
		tutorialWaitForInput = false;
	}
	
	private void QuitGame(StrawberryGame.QuitGameFlags flags) {
		UIManager.Instance.RemovePopupFromStack("NotifyCakeAlmostAvail");
		UIManager.Instance.RemovePopupFromStack("NotifyCakeAvail");
		UIManager.Instance.RemovePopupFromStack("NotifyCompleteMissions");
		// The save-me popup is kept when quitting into save-me.
		if (0x0 == (flags & StrawberryGame.QuitGameFlags.ToSaveMe)) {
			UIManager.Instance.RemovePopupFromStack("NotifySaveMe");
		}
		transform.position = startPos;
		transform.rotation = startRot;
		inSlidePlant = false;
		// Unhooks an active butterfly ride and clears its state along with the stripes.
		if (null != bigButterfly) {
			onBlockChanged.RemoveTarget(gameObject);
			bigButterfly.GetComponent<StrawberryBigButterfly>().OnQuitGame();
			bigButterfly = null;
			encounteredBlockWithAirBonuses = false;
			BonusesManager.Instance.RemoveButterflyStripes();
		}
	}
	
	/// <summary>
	/// Restarts both run clocks so the start scene does not count toward speed or the stall check,
	/// and arms the notifications almost at once.
	/// </summary>
	private void OnEndStartScene() {
		GetComponentInChildren<StrawberryShopItem>().EndStartScene();
		runningStartTime = TimeManager.Instance.MasterSource.TotalTime;
		runningStartTimeGame = runningStartTime;
		lowVelFlag = false;
		notifyCakeTimer = 0.01f;
	}
	
	private void OnTutorialEnd() {
		EnableAllInputs();
		StrawberryTrack.Instance.OnTutorialEnd();
	}

	private void OnInputUp() {
		// Ignored while the player is down or the input is disabled. A jump that cannot start yet
		// is buffered, and a buffered Down is cancelled because the newer press wins.
		if (obstacleHit || (disabledInputs & (1 << (int)Input.Up)) == (1 << (int)Input.Up)) {
			return;
		}
		
		if (tutorialWaitForInput && tutorialWaitInput == Input.Up) {
			EndWaitForInput();
		}

		if (character.CanJump()) {
			character.Jump();
		} else {
			SetLastInputTime(Input.Up, TimeManager.Instance.MasterSource.TotalTime);
		}
		SetLastInputTime(Input.Down, -1.0f);
	}
		
	private void OnInputDown() {
		// Mirrors OnInputUp for sliding, cancelling any buffered Up.
		if (obstacleHit || (disabledInputs & (1 << (int)Input.Down)) == (1 << (int)Input.Down)) {
			return;
		}
		
		if (tutorialWaitForInput && tutorialWaitInput == Input.Down) {
			EndWaitForInput();
		}

		if (character.CanEvadeDown()) {
			character.EvadeDown();
		} else {
			// Mid-air, extra gravity is enabled to bring the character down while the slide waits
			// in the buffer.
			if (!character.IsOnGround()) {
				character.EnableExtraExtraG();
			}
			SetLastInputTime(Input.Down, TimeManager.Instance.MasterSource.TotalTime);
		}
		SetLastInputTime(Input.Up, -1.0f);
	}
		
	private void OnInputLeft() {
		if (obstacleHit || (disabledInputs & (1 << (int)Input.Left)) == (1 << (int)Input.Left)) {
			return;
		}
		
		if (tutorialWaitForInput && tutorialWaitInput == Input.Left) {
			EndWaitForInput();
		}

		// A Left during a right evade that can still be undone reverses that evade instead of
		// starting a new one.
		if (character.IsEvadingRightAndCanUndo()) {
			character.UndoEvadeLeftOrRight();
		} else if (character.CanEvadeLeft()) {
			character.EvadeLeft();
		} else {
			SetLastInputTime(Input.Left, TimeManager.Instance.MasterSource.TotalTime);
		}
		SetLastInputTime(Input.Right, -1.0f);
	}
		
	private void OnInputRight() {
		if (obstacleHit || (disabledInputs & (1 << (int)Input.Right)) == (1 << (int)Input.Right)) {
			return;
		}
		
		if (tutorialWaitForInput && tutorialWaitInput == Input.Right) {
			EndWaitForInput();
		}

		// Mirror of OnInputLeft: a Right reverses an undoable left evade first.
		if (character.IsEvadingLeftAndCanUndo()) {
			character.UndoEvadeLeftOrRight();
		} else if (character.CanEvadeRight()) {
			character.EvadeRight();
		} else {
			SetLastInputTime(Input.Right, TimeManager.Instance.MasterSource.TotalTime);
		}
		SetLastInputTime(Input.Left, -1.0f);
	}
	
	private void OnLanding() {
		// Re-enables the jump-over event that a mushroom bounce turned off.
		disableJumpOverEvent = false;
	}
	
	private void OnObstacleHit(Vector3 hitPoint) {
		obstacleHit = true;
		obstacleHitTime = TimeManager.Instance.MasterSource.TotalTime;
		obstacleHitTimeAcc = 0.0f;
		
		StrawberryGame.Instance.gameObject.GetComponent<StrawberryIngameSounds>().PlayJingle();
		StrawberryGame.Instance.playerCamera.StartNoise(0.8f, 0.3f);
			
		// The collider stored by the collision code names the killing obstacle. The
		// seven-character Unity suffix "(Clone)" is stripped, so "Rock(Clone)" becomes "Rock".
		StrawberryObstacle obstacle = null == obstacleHitColl ? null : obstacleHitColl.gameObject.GetComponentInParents<StrawberryObstacle>();
		killingObstacle = ((null == obstacle) ? string.Empty : obstacle.name);
		if (killingObstacle.EndsWith("(Clone)")) {
			killingObstacle = killingObstacle.Substring(0, killingObstacle.Length - 7);
		}
		
		// Save-me is offered while the counter is below the configured maximum and outside the
		// first-time and sticker tutorials, with the best distance saved first. Otherwise the
		// mission panels close and the missions reward popup plays if there is one.
		bool isFirstTimeTutorialActive = Manager<StrawberryTutorialManager>.Get().firstTimeTutorial || Manager<StrawberryTutorialManager>.Get().stickerTutorialActive;
		if (saveMeCounter < StrawberryDataLoader.Instance.saveMeData.maxCount && !isFirstTimeTutorialActive) {
			if (StrawberryPersistentData.Instance.GetBestMeters() < GetMeters()) {
				StrawberryPersistentData.Instance.SetBestMeters((int)GetMeters());
			}
			UIManager.Instance.PushPopup("NotifySaveMe");
			UIRoot.Instance.ingameMissionPanels.OnShowSaveMeFirstTime();
			if (null != StrawberryOmniataManager.Instance) {
				StrawberryOmniataManager.Instance.TrackUiPopup(OmniataIds.Popup_SaveMe);
			}
		} else {
			UIRoot.Instance.ingameMissionPanels.OnShowSaveMeFirstTime();
			UIRoot.Instance.ingameMissionPanels.gameObject.SetActive(false);
			if (UIRoot.Instance.ingameMissionPanels.WillPlayMissionsReward()) {
				UIManager.Instance.PushPopup("MissionsPopup");
				UIManager.Instance.FrontPopup.gameObject.GetComponent<UIMissionsPopup>().PlayEnteringAnimation();
			} else {
				UIRoot.Instance.ingameMissionPanels.DisableAll();
			}
		}
	}
	
	private void OnBonusHit(StrawberryBonus.BonusHit hit) {
		// Fruit and coin hits add the increment and report it for missions. Boost types spawn
		// their object at the player's ground-level position and send a start message to the
		// player and the camera.
		switch (hit.type) {
			case StrawberryBonus.Type.Fruit:
				fruitsCount += hit.increment;
				StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.GatherCurrencyForMissions, (int)StrawberryFeats.Currency.Fruits, hit.increment);
				break;
			case StrawberryBonus.Type.Coin:
				coinsCount += hit.increment;
				StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.GatherCurrencyForMissions, (int)StrawberryFeats.Currency.Coins, hit.increment);
				break;
			case StrawberryBonus.Type.Butterfly:
			{
				gameObject.SendMessage("OnButterflyStart");
				StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnButterflyStart");
				Transform butterfly = StrawberryTrack.Instance.Instantiate(StrawberryObjects.BigButterfly).transform;
				Vector3 pos = transform.position;
				pos.y = 0.0f;
				butterfly.transform.position = pos;
				butterfly.transform.rotation = transform.rotation;
				bigButterfly = butterfly.gameObject;
				encounteredBlockWithAirBonuses = false;
				break;
			}
			case StrawberryBonus.Type.Rainbow:
			{
				Vector3 pos = transform.position;
				pos.y = 0.0f;
				StrawberryRainbowBridge bridge = StrawberryTrack.Instance.Instantiate(StrawberryObjects.RainbowBridge).gameObject.GetComponent<StrawberryRainbowBridge>();
				float rainbowTimer = StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.Rainbow);
				// The last argument derives from the boost value and speed: a value of 10 with
				// speedFactor 1.5 gives 10 * 3 / (40 * 1.5) = 0.5.
				bridge.Spawn(pos, transform.rotation, rainbowTimer, rainbowTimer*(3.0f/(40.0f*speedFactor)));
				gameObject.SendMessage("OnRainbowBridgeStart", bridge);
				StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnRainbowBridgeStart");
				break;
			}
			case StrawberryBonus.Type.WateringCan:
			{
				Vector3 pos = transform.position;
				pos.y = 0.0f;
				StrawberrySpringFlower springFlower = StrawberryTrack.Instance.Instantiate(StrawberryObjects.SpringFlower).gameObject.GetComponent<StrawberrySpringFlower>();
				springFlower.Spawn(pos, transform.rotation);
				gameObject.SendMessage("OnWateringCanStart", springFlower);
				StrawberryGame.Instance.playerCamera.gameObject.SendMessage("OnWateringCanStart");
				break;
			}
		}
	}
	
	private void OnRainbowBridgeStart(StrawberryRainbowBridge bridge) {
		// Inputs stay locked and magnets stay on for the length of the bridge; OnRainbowBridgeEnd
		// restores both.
		DisableAllInputs();
		EnableAllMagnetsForBoosts();
	}
	
	private void OnRainbowBridgeEnd() {
		DisableAllMagnetsForBoosts();
		EnableAllInputs();
	}
	// StrawberryBonus end

	// StrawberryBigButterfly
	private void OnButterflyStart() {
		DisableAllInputs();
		// Subscribes to block changes so that OnBlockChanged can end the ride.
		onBlockChanged.AddTarget(gameObject, "OnBlockChanged");
		EnableAllMagnetsForBoosts();
	}
	
	private void OnJumpsOnButterfly() {
	}
	
	private void OnButterflyEnd() {
		// Only Up and Down are re-enabled here; Left and Right keep whatever state they had.
		DisableAllMagnetsForBoosts();
		onBlockChanged.RemoveTarget(gameObject);
		bigButterfly.SendMessage("OnPlayerJumpsOffButterfly");
		bigButterfly = null;
		EnableInput(Input.Up);
		EnableInput(Input.Down);
		BonusesManager.Instance.RemoveButterflyStripes();
	}
	// StrawberryBigButterfly end

	// StrawberrySlidePlant
	private void OnSlidePlantStart() {
		// Entering a slide plant forces a slide the same way a Down press does, buffering it if it
		// cannot start yet. inSlidePlant suppresses collision handling and the stall check.
		inSlidePlant = true;
		lowVelFlag = false;
		if (character.CanEvadeDown()) {
			character.EvadeDown();
		} else {
			if (!character.IsOnGround()) {
				character.EnableExtraExtraG();
			}
			SetLastInputTime(Input.Down, TimeManager.Instance.MasterSource.TotalTime);
		}
		
		if (null != puppy && puppy.gameObject.activeInHierarchy) {
			puppy.gameObject.SendMessage("OnSlidePlantStart");
		}

		StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.TakeSlidePlant, 0, 1);
	}
	
	private void OnSlidePlantJump() {
		if (null != puppy && puppy.gameObject.activeInHierarchy) {
			puppy.gameObject.SendMessage("OnSlidePlantJump");
		}
	}
	
	private void OnSlidePlantExit() {
		inSlidePlant = false;
	}
	// StrawberrySlidePlant end
	
	// StrawberryMushroom
	private void OnJumpOnMushroom() {
		// A mushroom bounce awards one coin through the normal OnBonusHit path and spawns a rising
		// coin 0.3 above the player. The jump-over event stays off until OnLanding.
		StrawberryBonus.BonusHit hit;
		hit.doubled = false;
		hit.fromMagnet = false;
		hit.type = StrawberryBonus.Type.Coin;
		hit.increment = 1;
		gameObject.SendMessage("OnBonusHit", hit);
		
		GameObject coin = StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusCoin).gameObject;
		coin.transform.position = rb.position + Vector3.up*0.3f;
		if (hit.doubled) {
			coin.transform.localScale *= 1.5f;
		}
		coin.SendMessage("PoolObject_AfterPlacing");
		coin.SendMessage("StrawberryBonus_AfterSetupBlockNode");
		coin.SendMessage("StartGoingUp", StrawberryBonus.Type.Coin);
		disableJumpOverEvent = true;
	}
	// StrawberryMushroom end
	
	// StrawberryWateringCan
	private void OnWateringCanStart() {
		// Locks inputs and plays slow motion at 0.9 / halfSpeedFactor, queues a hold at that rate,
		// then eases back to 1.0. Example: halfSpeedFactor 1.5 gives 0.6.
		lowVelFlag = false;
		DisableInput(Input.Up);
		DisableInput(Input.Down);
		DisableInput(Input.Left);
		DisableInput(Input.Right);
		float mult = 0.9f/halfSpeedFactor;
		TimeManager.Instance.MasterSource.PlaySloMo(mult, 0.12f);
		TimeManager.Instance.MasterSource.QueueSloMo(mult, 0.3f);
		TimeManager.Instance.MasterSource.QueueSloMo(1.0f, 0.4f);
		EnableAllMagnetsForBoosts();
	}
	
	private void OnWateringCanEnd() {
		// Ignored after the run has ended.
		if (!isRunning) {
			return;
		}
		DisableAllMagnetsForBoosts();
		EnableInput(Input.Up);
		EnableInput(Input.Down);
		EnableInput(Input.Left);
		EnableInput(Input.Right);
	}
	// StrawberryWateringCan end
	#endregion

	#region Cached methods
	private void Awake() {
		// Caches the components and the start pose; QuitGame restores the player to startPos and
		// startRot.
		base.Awake();
		cachedGO = gameObject;
		character = gameObject.GetComponent<StrawberryCharacter>();
		startPos = transform.position;
		startRot = transform.rotation;
		for (int i = 0; i < 4; ++i) {
			lastInputTimes[i] = -1.0f;
			lastInputIds[i] = i;
		}
		rb = rigidbody;
	}
	
	private void Start() {
		ResetGraphics();
	}
	
	private void Update() {
		if (!isRunning) {
			return;
		}

		// Counts down only while no popup is in front. On expiry, a pending mission takes priority
		// over a cake popup.
		if (null == UIManager.Instance.FrontPopup && notifyCakeTimer >= 0f)
		{
			notifyCakeTimer -= UIManager.Instance.UITimeSource.DeltaTime;
			if (notifyCakeTimer < 0f)
			{
				if (StrawberryTrack.Instance.GetMissionToShowIndex() > -1)
				{
					UIManager.Instance.PushPopup("NotifyCompleteMissions");
				}
				else if(StrawberryRecipesManager.Instance.recipeToShowAfterReward.IsValid())
				{
					if (StrawberryRecipesManager.Instance.recipeToShowAfterReward.almostAvail)
					{
						UIManager.Instance.PushPopup("NotifyCakeAlmostAvail");
					}
					else
					{
						UIManager.Instance.PushPopup("NotifyCakeAvail");
					}
				}
			}
		}

		float time = TimeManager.Instance.MasterSource.TotalTime;
		// speedFactor grows 0.008 per second up to 2.2 and halfSpeedFactor grows 0.004 per second
		// up to 1.6, both reaching their caps after 150 s; difficulty is whole seconds, clamped to
		// 100.
		speedFactor = Mathf.Min(2.2f, 1.0f + (time - runningStartTimeGame)*0.008f);
		halfSpeedFactor = Mathf.Min(1.6f, 1.0f + (time - runningStartTimeGame)*0.004f);
		difficulty = Mathf.Clamp(Mathf.FloorToInt(time - runningStartTimeGame), 0, 100);
		
		if (obstacleHit) {
			obstacleHitTimeAcc += TimeManager.Instance.MasterSource.DeltaTime;
			// After a hit, the reward page opens once 2 s have passed and no save-me, missions or
			// in-app popup or flash is showing. Resetting obstacleHitTime to -1 stops it from
			// opening twice.
			if (obstacleHitTime > 0.0f &&
					time > obstacleHitTime + 2.0f &&
					!Manager<UIManager>.Get().IsPopupInStack("NotifySaveMe") &&
					!Manager<UIManager>.Get().IsPopupInStack("MissionsPopup") &&
					!Manager<UIManager>.Get().IsPopupInStack("SaveMeInAppPopup") &&
					!UISaveMeFlash.Instance.gameObject.activeInHierarchy) {
				lastRunTime = TimeManager.Instance.MasterSource.TotalTime - runningStartTimeGame;
				Manager<UIManager>.Get().GoToPage("RewardPage");
				obstacleHitTime = -1.0f;
				RateItManager.Instance.OnRunFinished();
			}
			return;
		}

		// Sorting by time puts the cleared (-1) slots first, so buffered presses are replayed
		// oldest first.
		Array.Sort<float, int>(lastInputTimes, lastInputIds);
		for (int i = 0; i < 4; ++i) {
			float lastTime = lastInputTimes[i];
			Input input = (Input)lastInputIds[i];
			if (lastTime >= 0.0f) {
				switch (input) {
				case Input.Up:
					// A buffered press within inputBuffer is retried every frame until the move
					// becomes possible, and dropped once older. Example: pressed at 5.00 with a
					// 0.1 buffer, it is retried until 5.10.
					if (time <= lastTime + inputBuffer) {
						if (character.CanJump()) {
							character.Jump();
							lastInputTimes[i] = -1.0f;
						}
					} else {
						lastInputTimes[i] = -1.0f;
					}
					break;
				case Input.Down:
					if (time <= lastTime + inputBuffer) {
						if (character.CanEvadeDown()) {
							character.EvadeDown();
							lastInputTimes[i] = -1.0f;
						}
					} else {
						lastInputTimes[i] = -1.0f;
					}
					break;
				case Input.Left:
					if (time <= lastTime + inputBuffer) {
						if (character.CanEvadeLeft()) {
							character.EvadeLeft();
							lastInputTimes[i] = -1.0f;
						}
					} else {
						lastInputTimes[i] = -1.0f;
					}
					break;
				case Input.Right:
					if (time <= lastTime + inputBuffer) {
						if (character.CanEvadeRight()) {
							character.EvadeRight();
							lastInputTimes[i] = -1.0f;
						}
					} else {
						lastInputTimes[i] = -1.0f;
					}
					break;
				}
			}
		}
	}
	
	private void LateUpdate() {
		base.LateUpdate();
		// The double cross product removes the part of fwd along the ground normal, so the shadow
		// lies flat on slopes.
		Vector3 fwd = (trackData.IsOnToken && isRunning) ? trackData.TokenTangent : transform.forward;
		Vector3 up = (isRunning) ? character.GetGroundNormal() : Vector3.up;
		fwd = Vector3.Cross(Vector3.Cross(up, fwd), up).normalized;
		shadow.rotation = Quaternion.LookRotation(fwd, up);
		// Raised 0.006 along the normal so it sits just above the ground.
		shadow.localPosition = character.GetLocalGroundPosition() + up*0.006f;
		
		if (isRunning) {
			// Meters are rounded down to a multiple of 4, and only gains are reported. Example:
			// 9.6 m rounds to 10 and becomes 8.
			int meters = Mathf.RoundToInt(GetMeters()); meters -= meters % kMetersTrackingSteps;
			if (meters - prevMeters > 0) {
				StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.MetersForMissions, character.GetCurrentLane(), meters - prevMeters);
			}
			prevMeters = meters;
		
			int currLane = character.GetCurrentLane();
			if (prevLane != currLane) {
				StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.LaneChange, 0, 1);
				prevLane = currLane;
			}
		}
		
		if (tutorialActive) {
			float tracklen = GetTrackPosition();
			// Each time the track position passes the threshold, the prompt for the current
			// counter starts: 0-1 up, 2-3 down, 4 and 7 right, 5-6 left. The threshold advances 20
			// per step, with 2 removed after prompt 1 and added back after prompt 3.
			if (tracklen >= tutorialNextTrackLen) {
				switch (tutorialCounter) {
				case 0:
				case 1:
					Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.SwipeUp);
					WaitForInput(Input.Up);
					break;
				case 2:
				case 3:
					Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.SwipeDown);
					WaitForInput(Input.Down);
					break;
				case 4:
				case 7:
					Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.SwipeRight);
					WaitForInput(Input.Right);
					break;
				case 5:
				case 6:
					Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.SwipeLeft);
					WaitForInput(Input.Left);
					break;
				}
				tutorialNextTrackLen += kTutorialBlockLen;
				if (tutorialCounter == 1) {
					tutorialNextTrackLen -= 2.0f;
				}
				if (tutorialCounter == 3) {
					tutorialNextTrackLen += 2.0f;
				}
			}
			
			// If the prompt is still unanswered here, time stops until the input arrives. The
			// counter is checked both before and after the answer, so the freeze offsets follow
			// the same prompts as the prompt threshold.
			if (tracklen >= tutorialFreezeTrackLen) {
				if (tutorialWaitForInput) {
					TimeManager.Instance.MasterSource.StopSloMo();
				    TimeManager.Instance.MasterSource.TimeMultiplier = 0.0f;
				}
				tutorialFreezeTrackLen += kTutorialBlockLen;
				if ((tutorialWaitForInput && 1 == tutorialCounter) ||
					(!tutorialWaitForInput && 2 == tutorialCounter)) {
					tutorialFreezeTrackLen -= 2.0f;
				}
				if ((tutorialWaitForInput && 3 == tutorialCounter) ||
					(!tutorialWaitForInput && 4 == tutorialCounter)) {
					tutorialFreezeTrackLen += 2.0f;
				}
			}
		}
	}
	
	private void OnCollisionEnter(Collision collision) {
		if (!isRunning || inSlidePlant) {
			return;
		}
		
		// Uses the contact normal that points most upward.
		Vector3 normal = collision.contacts[0].normal.normalized;
		for (int i = 1, count = collision.contacts.Length; i < count; ++i) {
			if (collision.contacts[i].normal.y > normal.y) {
				normal = collision.contacts[i].normal;
			}
		}
		
		bool fwdCollision = isRunning && !obstacleHit;
		int layerMask = 0x1 << collision.gameObject.layer;
		// True for layers outside the character's ground mask.
		bool considerFwdCollision = 0 == (layerMask & (int)character.groundMask);
		
		if (0 != ((int)obstaclesMask & layerMask)) {
			lastObstacleHitPoint = collision.contacts[0].point;
			float up = Vector3.Dot(normal, Vector3.up);
			// Steep obstacle faces (up at most 0.59 on non-ground layers, or between -0.01 and 0.2
			// on any layer) are tested for a crash. Flatter ones count as landing on top, where a
			// mushroom bounces the player.
			if ((0.59f >= up && considerFwdCollision) || (0.2f >= up && -0.01f <= up)) {
				float forward = Vector3.Dot(normal, transform.forward);
				// Here forward is the cosine between the normal and the run direction. At -0.8 or below,
				// the face points back at the player, so the contact is stored as a pending crash
				// instead of being resolved as a push.
				if ((0.0f >= forward && considerFwdCollision) || -0.4f >= forward) {
					fwdCollision = false;
					// Only the first such contact is stored while none is pending; on ground-mask
					// layers, a character jumping from the watering can is exempt.
					if (-0.8f >= forward && !obstacleHit && null == obstacleHitColl) {
						if (considerFwdCollision || !character.IsJumpingFromWateringCan()) {
							obstacleHitCollEnterTime = Time.fixedTime;
							obstacleHitColl = collision.collider;
							obstacleHitPoint = lastObstacleHitPoint;
							obstacleValidEvadeMoves = null;
							// The default evade window is 0.15 s, replaced by the obstacle's own
							// moves and time when it has a StrawberryObstacle.
							obstacleValidEvadeTime = 0.15f;
							StrawberryObstacle obstacle = obstacleHitColl.gameObject.GetComponentInParents<StrawberryObstacle>();
							if (null != obstacle) {
								obstacleValidEvadeMoves = obstacle.validEvadeMoves;
								obstacleValidEvadeTime = obstacle.evadeTime;
							}
						}
					}
				}
			} else {
				if (considerFwdCollision || 0.65f <= up) {
					fwdCollision = false;
				}
				StrawberryMushroom mushroom = collision.gameObject.GetComponent<StrawberryMushroom>();
				if (null != mushroom) {
					StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.JumpOnObstacle, (int)(activeBlock as StrawberryBlock).GetActiveEnvironment(), 1);
					character.JumpOnMushroom();
					gameObject.SendMessage("OnJumpOnMushroom");
					if (null != puppy && puppy.gameObject.activeInHierarchy) {
						puppy.gameObject.SendMessage("OnJumpOnMushroom");
					}
					collision.gameObject.SendMessage("OnJumpOnMushroom");
				}
			}
		}

		// Contacts not handled as a crash or a top landing, including every non-obstacle layer,
		// are resolved by the character as a push.
		if (fwdCollision) {
			character.ResolveCollision(normal, collision.relativeVelocity);
		}
	}
	
	private void OnCollisionExit(Collision collision) {
		if (!isRunning) {
			return;
		}
		
		// When the pending contact ends, it becomes a hit unless an accepted evade started no more
		// than 0.15 s before it and the contact lasted within the window; either way, the pending
		// contact is cleared.
		if (collision.collider == obstacleHitColl) {
			float lastDodgeTime = 0.0f;
			if (null != obstacleValidEvadeMoves) {
				foreach (StrawberryCharacter.Evade evade in obstacleValidEvadeMoves) {
					lastDodgeTime = Mathf.Max(lastDodgeTime, character.GetLastEvadeTime(evade));
				}
			}
			float timeInColl = Time.fixedTime - obstacleHitCollEnterTime;
			// Example: contact at 10.00, evade at 9.90 and exit at 10.10 with a 0.15 window; 9.90
			// is not below 9.85 and 0.10 is not above 0.15, so no hit.
			if (lastDodgeTime < obstacleHitCollEnterTime - 0.15f || timeInColl > obstacleValidEvadeTime) {
				if (!obstacleHit && !tutorialActive) {
					gameObject.SendMessage("OnObstacleHit", obstacleHitPoint);
					obstacleHitColl.gameObject.SendMessage("OnPlayerHit", SendMessageOptions.DontRequireReceiver);
				}
			}
			obstacleHitColl = null;
		}
	}
	
	private void FixedUpdate() {
		if (!isRunning) {
			return;
		}
		// Skips steps while physics time is frozen.
		if (Time.fixedDeltaTime < float.Epsilon) {
			return;
		}
		
		// Forward speed along the track tangent.
		float vel = Vector3.Dot(rb.velocity, trackData.TokenTangent);
		// A stall of at least 0.2 s counts as a hit at the last obstacle contact. It arms only 0.2
		// s after running starts and outside the start scene, rainbow, slide plant, watering can
		// and tutorial, and clears once speed exceeds 1.
		if (lowVelFlag) {
			if (vel > 1.0f) {
				lowVelFlag = false;
			} else if (!obstacleHit && Time.fixedTime - lowVelEnterTime >= 0.2f && !tutorialActive) {
				gameObject.SendMessage("OnObstacleHit", lastObstacleHitPoint);
				if (null != obstacleHitColl) {
					obstacleHitColl.gameObject.SendMessage("OnPlayerHit", SendMessageOptions.DontRequireReceiver);
				}
			}
		} else {
			float time = TimeManager.Instance.MasterSource.TotalTime - runningStartTime;
			if (time > 0.2f && vel <= 1.0f && StrawberryCharacter.State.StartScene != character.GetState() && !character.IsOnRainbowBridge() && !inSlidePlant && !character.IsWateringCanActive() && !tutorialActive) {
				lowVelFlag = true;
				lowVelEnterTime = Time.fixedTime;
			}
		}

		// While the contact lasts, a missing accepted evade, an expired window, or moving backward
		// faster than 1 fires the hit here; otherwise the contact stays pending.
		if (null != obstacleHitColl) {
			float lastDodgeTime = 0.0f;
			if (null != obstacleValidEvadeMoves) {
				foreach (StrawberryCharacter.Evade evade in obstacleValidEvadeMoves) {
					lastDodgeTime = Mathf.Max(lastDodgeTime, character.GetLastEvadeTime(evade));
				}
			}
			float timeInColl = Time.fixedTime - obstacleHitCollEnterTime;
			if (lastDodgeTime < obstacleHitCollEnterTime - 0.15f || timeInColl > obstacleValidEvadeTime || vel < -1.0f) {
				if (!obstacleHit && !tutorialActive) {
					gameObject.SendMessage("OnObstacleHit", obstacleHitPoint);
					obstacleHitColl.gameObject.SendMessage("OnPlayerHit", SendMessageOptions.DontRequireReceiver);
				}
				obstacleHitColl = null;
			}
		}
	}
	#endregion

	#region Coroutines
	public IEnumerator SwitchDress(string dress) {
		// Same dress: nothing changes. Otherwise the old dress is destroyed immediately and the
		// new one is a clone of a known shop item or comes from an additively loaded scene named
		// by the id and found by its PlayerDress tag.
		isSwitchingDresses = true;
		if (null == cachedGO) {
			isSwitchingDresses = false;
			yield break;
		}
		
		StrawberryDress currDress = GetComponentInChildren<StrawberryDress>();
		if (null != currDress && currDress.gameObject.GetComponent<StrawberryShopItem>().id == dress) {
			isSwitchingDresses = false;
			yield break;
		}
		if (null != currDress) {
			DestroyImmediate(currDress.gameObject, true);
			currDress = null;
		}
		
		yield return new WaitForEndOfFrame();
		
		StrawberryShopItem shopItem;
		if (StrawberryShopItemsManager.Instance.TryGetShopItem(dress, out shopItem)) {
			shopItem = shopItem.Clone();
			// The tag is set on clones too, so both paths leave the dress under the PlayerDress
			// tag.
			shopItem.gameObject.tag = "PlayerDress";
			shopItem.gameObject.SetActive(true);
		} else {
			AsyncOperation loadOp = Application.LoadLevelAdditiveAsync(dress);
			yield return loadOp;
			
			GameObject newSkin = GameObject.FindGameObjectWithTag("PlayerDress");
			shopItem = newSkin.GetComponent<StrawberryShopItem>();
			shopItem.id = dress;
		}
		
		// isSwitchingDresses is cleared only after the dress is attached, and at each early exit.
		shopItem.gameObject.GetComponent<StrawberryDress>().AttachToPlayer();
		isSwitchingDresses = false;
	}
	#endregion
}
