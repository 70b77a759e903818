using UnityEngine;

/// <summary>
/// Runs the player along the track: lanes, jump, slide, ground probe, the rides (butterfly, rainbow
/// bridge, watering can) and the crash. It drives the Rigidbody's velocity in FixedUpdate with its own
/// gravity (the engine's is turned off) and sends StartRunning, EndRunning, OnEndStartScene and OnLanding
/// to the player and the camera.
/// </summary>
[AddComponentMenu("TorroVex/Player/StrawberryCharacter")]
public class StrawberryCharacter : MonoBehaviour
{
	public enum State
	{
		Idle,
		StartScene,
		Running,
		Jumping,
		EvadingDown,
		OnButterfly,
		OnRainbowBridge,
		OnWateringCan,
		ObstacleHit
	}

	public enum Evade
	{
		Left,
		Right,
		Up,
		Down
	}

	/// <summary>Side offsets of the lanes from the track centre, left to right.</summary>
	public static float[] lainTrasversals = { -1.5f, 0.0f, 1.5f };

	public float linearVelocity = 13.3f;
	public LayerMask groundMask;
	public float laneChangeTime = 0.2f;
	public float jumpHeight = 1.4f;
	public float mushroomJumpHeight = 3.0f;
	public float gravity = 40.0f;
	/// <summary>Gravity multiplier after a down swipe in the air, until the landing.</summary>
	public float extraExtraGravity = 3.0f;
	public float slideTime = 0.7f;
	/// <summary>Capsule height while sliding, as a fraction of the standing height.</summary>
	public float slideHeight = 0.5f;
	public float startSceneTime = 2.5f;
	public float butterflyHeight = 4.0f;
	public float butterflyClimbSpeed = 4.0f;

	private const float kProbeHeight = 0.5f;
	private const float kProbeDepth = 50.0f;
	private const float kLandDistance = 0.05f;
	private const float kStickDistance = 0.3f;
	private const float kWalkableUp = 0.59f;
	private const float kOverObstacleDistance = 3.0f;

	protected StrawberryPlayer player;
	protected TrackData trackData;
	protected Rigidbody rb;
	protected CapsuleCollider capsule;
	protected float standingHeight;
	protected Vector3 standingCenter;
	protected State state = State.Idle;
	protected bool startPending;
	protected bool withStartScene;
	/// <summary>Fixed time the start scene or the current slide began.</summary>
	protected float stateTime;
	protected int lane = 1, prevLane = 1;
	/// <summary>-1 while moving to a lane on the left, 1 to the right, 0 once in the lane.</summary>
	protected int evadeDir;
	protected bool evadeUndone;
	protected float trasversal;
	protected float verticalVelocity;
	protected bool grounded;
	protected bool extraExtraG;
	protected bool inSlidePlant;
	protected bool butterflyReached;
	protected Vector3 groundPoint;
	protected Vector3 groundNormal = Vector3.up;
	protected float[] lastEvadeTimes = { -1.0f, -1.0f, -1.0f, -1.0f };
	protected StrawberryRainbowBridge bridge;
	protected StrawberrySpringFlower flower;

	#region Public methods
	public State GetState ()
	{
		return state;
	}

	public bool IsOnGround ()
	{
		return grounded;
	}

	public bool IsOnButterfly ()
	{
		return State.OnButterfly == state;
	}

	public bool IsOnRainbowBridge ()
	{
		return State.OnRainbowBridge == state;
	}

	public bool IsWateringCanActive ()
	{
		return State.OnWateringCan == state;
	}

	public bool IsJumpingFromWateringCan ()
	{
		return State.OnWateringCan == state && verticalVelocity > 0.0f;
	}

	public Vector3 GetGroundPosition ()
	{
		return groundPoint;
	}

	public Vector3 GetLocalGroundPosition ()
	{
		return transform.InverseTransformPoint (groundPoint);
	}

	public Vector3 GetGroundNormal ()
	{
		return groundNormal;
	}

	/// <summary>The lane nearest to where the player is now: 0 left, 1 centre, 2 right.</summary>
	public int GetCurrentLane ()
	{
		int nearest = 0;
		for (int i = 1; i < lainTrasversals.Length; ++i)
		{
			if (Mathf.Abs (lainTrasversals[i] - trasversal) < Mathf.Abs (lainTrasversals[nearest] - trasversal))
			{
				nearest = i;
			}
		}
		return nearest;
	}

	/// <summary>Fixed time the evade last began, -1 if never in this run.</summary>
	public float GetLastEvadeTime (Evade evade)
	{
		return lastEvadeTimes[(int)evade];
	}

	public bool CanJump ()
	{
		return grounded && (State.Running == state || State.EvadingDown == state);
	}

	public void Jump ()
	{
		Launch (jumpHeight);
		lastEvadeTimes[(int)Evade.Up] = Time.fixedTime;
	}

	public void JumpOnMushroom ()
	{
		Launch (mushroomJumpHeight);
	}

	public bool CanEvadeDown ()
	{
		return CanJump ();
	}

	/// <summary>Slides for slideTime, longer while something is overhead or inside a slide plant.</summary>
	public void EvadeDown ()
	{
		if (State.EvadingDown != state)
		{
			state = State.EvadingDown;
			SetSliding (true);
		}
		stateTime = Time.fixedTime;
		lastEvadeTimes[(int)Evade.Down] = Time.fixedTime;
	}

	public void EnableExtraExtraG ()
	{
		extraExtraG = true;
	}

	public bool CanEvadeLeft ()
	{
		return lane > 0 && CanChangeLane ();
	}

	public bool CanEvadeRight ()
	{
		return lane < lainTrasversals.Length - 1 && CanChangeLane ();
	}

	public void EvadeLeft ()
	{
		prevLane = lane--;
		StartEvade (-1);
	}

	public void EvadeRight ()
	{
		prevLane = lane++;
		StartEvade (1);
	}

	public bool IsEvadingLeftAndCanUndo ()
	{
		return -1 == evadeDir && !evadeUndone;
	}

	public bool IsEvadingRightAndCanUndo ()
	{
		return 1 == evadeDir && !evadeUndone;
	}

	/// <summary>Turns the lane change in progress back to the lane it left; it cannot be undone again.</summary>
	public void UndoEvadeLeftOrRight ()
	{
		int target = prevLane;
		prevLane = lane;
		lane = target;
		StartEvade (-evadeDir);
		evadeUndone = true;
	}

	/// <summary>
	/// A contact the player does not treat as an obstacle: a fall onto something walkable stops the fall,
	/// a side face met while changing lanes sends the player back to the lane she came from.
	/// </summary>
	public void ResolveCollision (Vector3 normal, Vector3 relativeVelocity)
	{
		if (Vector3.Dot (relativeVelocity, normal) <= 0.0f)
		{
			return;
		}
		if (normal.y >= kWalkableUp)
		{
			verticalVelocity = Mathf.Max (verticalVelocity, 0.0f);
		}
		else if (Vector3.Dot (normal, transform.right) * evadeDir < -0.5f && !evadeUndone)
		{
			UndoEvadeLeftOrRight ();
		}
	}
	#endregion

	#region Private methods
	protected bool CanChangeLane ()
	{
		return State.Running == state || State.Jumping == state || State.EvadingDown == state || State.OnButterfly == state;
	}

	protected void StartEvade (int dir)
	{
		evadeDir = dir;
		evadeUndone = false;
		lastEvadeTimes[(int)(dir < 0 ? Evade.Left : Evade.Right)] = Time.fixedTime;
		GameObject butterfly = player.GetBigButterfly ();
		if (State.OnButterfly == state && null != butterfly)
		{
			butterfly.SendMessage (dir < 0 ? "OnEvadeLeft" : "OnEvadeRight");
		}
	}

	protected void Launch (float height)
	{
		EndSlide ();
		state = State.Jumping;
		grounded = false;
		extraExtraG = false;
		verticalVelocity = Mathf.Sqrt (2.0f * gravity * height);
	}

	protected void SetSliding (bool sliding)
	{
		capsule.height = sliding ? standingHeight * slideHeight : standingHeight;
		capsule.center = sliding ? standingCenter - Vector3.up * (standingHeight * (1.0f - slideHeight) * 0.5f) : standingCenter;
	}

	protected void EndSlide ()
	{
		if (State.EvadingDown != state)
		{
			return;
		}
		state = State.Running;
		SetSliding (false);
		if (player.underObstacle)
		{
			player.underObstacle = false;
			StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.SlideUnderObstacle, 0, 1);
		}
	}

	protected void EnterRide (State ride)
	{
		SetSliding (false);
		state = ride;
		extraExtraG = false;
	}

	protected void LeaveRide (State ride)
	{
		if (ride == state)
		{
			state = State.Running;
			verticalVelocity = 0.0f;
		}
	}

	protected bool IsRiding ()
	{
		return State.OnButterfly == state || State.OnRainbowBridge == state || State.OnWateringCan == state;
	}

	protected void ProbeGround ()
	{
		Vector3 pos = rb.position;
		bool wasGrounded = grounded;
		RaycastHit hit;
		grounded = false;
		if (Physics.Raycast (pos + Vector3.up * kProbeHeight, Vector3.down, out hit, kProbeDepth, groundMask))
		{
			groundPoint = hit.point;
			groundNormal = hit.normal;
			// A fall lands a step early rather than sinking into the ground.
			float reach = wasGrounded ? kStickDistance : Mathf.Max (kLandDistance, -verticalVelocity * Time.fixedDeltaTime);
			grounded = !IsRiding () && verticalVelocity <= 0.0f && pos.y - hit.point.y <= reach;
		}
		else
		{
			groundPoint = new Vector3 (pos.x, groundPoint.y, pos.z);
		}
		if (grounded && !wasGrounded && State.Idle != state)
		{
			Land ();
		}
	}

	protected void Land ()
	{
		extraExtraG = false;
		if (State.Jumping == state)
		{
			state = State.Running;
		}
		// Checked before OnLanding, which clears the player's flag set by a mushroom bounce.
		if (player.overObstacle && !player.ShouldDisableJumpOverEvent ())
		{
			StrawberryFeats.Instance.TrackEvent (StrawberryFeats.Event.JumpOverObstacle, 0, 1);
		}
		player.overObstacle = false;
		gameObject.SendMessage ("OnLanding");
	}

	protected void BeginRunning ()
	{
		state = withStartScene ? State.StartScene : State.Running;
		stateTime = Time.fixedTime;
		gameObject.SendMessage ("StartRunning");
		StrawberryGame.Instance.playerCamera.gameObject.SendMessage ("StartRunning");
	}

	protected void UpdateState (Vector3 pos, float now)
	{
		RaycastHit hit;
		switch (state)
		{
		case State.StartScene:
			if (now - stateTime >= startSceneTime)
			{
				state = State.Running;
				gameObject.SendMessage ("OnEndStartScene");
				StrawberryGame.Instance.playerCamera.FinishStartScene ();
			}
			break;
		case State.EvadingDown:
			if (Physics.Raycast (pos + Vector3.up * 0.1f, Vector3.up, out hit, standingHeight, player.obstaclesMask))
			{
				player.underObstacle = true;
			}
			else if (!inSlidePlant && now - stateTime >= slideTime)
			{
				EndSlide ();
			}
			break;
		case State.Jumping:
			if (Physics.Raycast (pos, Vector3.down, out hit, kOverObstacleDistance, player.obstaclesMask))
			{
				player.overObstacle = true;
			}
			break;
		}
	}

	protected float GetVerticalVelocity (Vector3 pos, float now, float dt)
	{
		switch (state)
		{
		case State.OnButterfly:
			float rideY = groundPoint.y + butterflyHeight;
			if (!butterflyReached && Mathf.Abs (rideY - pos.y) < 0.05f)
			{
				// Once on the butterfly the player may change lanes to take the air bonuses.
				butterflyReached = true;
				player.EnableLeftRightInputs ();
			}
			return Mathf.Clamp ((rideY - pos.y) / dt, -butterflyClimbSpeed, butterflyClimbSpeed);
		case State.OnRainbowBridge:
			return (bridge.GetHeight (now) - pos.y) / dt;
		case State.OnWateringCan:
			return (flower.GetHeight (now) - pos.y) / dt;
		}
		if (grounded)
		{
			rb.position = new Vector3 (pos.x, groundPoint.y, pos.z);
			return 0.0f;
		}
		return verticalVelocity - gravity * (extraExtraG ? extraExtraGravity : 1.0f) * dt;
	}
	#endregion

	#region Client events
	// StrawberryGame
	private void StartGame (StrawberryGame.StartGameFlags flags)
	{
		withStartScene = StrawberryGame.StartGameFlags.WithStartScene == (flags & StrawberryGame.StartGameFlags.WithStartScene);
		// The player and the camera are told on the next fixed step, once every StartGame receiver
		// (the track building itself, the player reading the flags) has run.
		startPending = true;
		for (int i = 0; i < lastEvadeTimes.Length; ++i)
		{
			lastEvadeTimes[i] = -1.0f;
		}
	}

	private void QuitGame (StrawberryGame.QuitGameFlags flags)
	{
		startPending = false;
		SetSliding (false);
		lane = prevLane = 1;
		evadeDir = 0;
		trasversal = lainTrasversals[lane];
		verticalVelocity = 0.0f;
		extraExtraG = false;
		inSlidePlant = false;
		bridge = null;
		flower = null;
		rb.velocity = Vector3.zero;
		if (State.Idle != state)
		{
			state = State.Idle;
			gameObject.SendMessage ("EndRunning");
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage ("EndRunning");
		}
	}
	// StrawberryGame end

	// StrawberryPlayer
	private void OnObstacleHit (Vector3 hitPoint)
	{
		state = State.ObstacleHit;
		evadeDir = 0;
	}

	private void OnButterflyStart ()
	{
		EnterRide (State.OnButterfly);
		butterflyReached = false;
	}

	private void OnButterflyEnd ()
	{
		if (State.OnButterfly == state)
		{
			state = State.Running;
			verticalVelocity = 0.0f;
		}
		player.EnableLeftRightInputs ();
	}

	private void OnRainbowBridgeStart (StrawberryRainbowBridge rainbowBridge)
	{
		EnterRide (State.OnRainbowBridge);
		bridge = rainbowBridge;
	}

	private void OnRainbowBridgeEnd ()
	{
		LeaveRide (State.OnRainbowBridge);
		bridge = null;
	}

	private void OnWateringCanStart (StrawberrySpringFlower springFlower)
	{
		EnterRide (State.OnWateringCan);
		flower = springFlower;
	}

	private void OnWateringCanEnd ()
	{
		LeaveRide (State.OnWateringCan);
		flower = null;
	}
	// StrawberryPlayer end

	// StrawberrySlidePlant
	private void OnSlidePlantStart ()
	{
		inSlidePlant = true;
	}

	private void OnSlidePlantJump ()
	{
		inSlidePlant = false;
		Launch (jumpHeight);
	}

	private void OnSlidePlantExit ()
	{
		inSlidePlant = false;
	}
	// StrawberrySlidePlant end
	#endregion

	#region Cached methods
	private void Start ()
	{
		// Read here rather than in Awake: RequireComponent adds this before StrawberryPlayer.
		player = GetComponent<StrawberryPlayer> ();
		trackData = GetComponent<TrackData> ();
		rb = GetComponent<Rigidbody> ();
		rb.useGravity = false;
		capsule = GetComponent<CapsuleCollider> ();
		standingHeight = capsule.height;
		standingCenter = capsule.center;
		groundPoint = transform.position;
	}

	private void FixedUpdate ()
	{
		// A fall the physics stopped (on top of something that is not ground) starts again from rest.
		if (verticalVelocity < 0.0f && rb.velocity.y > verticalVelocity)
		{
			verticalVelocity = rb.velocity.y;
		}
		ProbeGround ();
		if (startPending)
		{
			startPending = false;
			BeginRunning ();
		}
		if (State.Idle == state)
		{
			return;
		}

		float dt = Time.fixedDeltaTime, now = Time.fixedTime;
		Vector3 pos = rb.position;
		// The track frame comes from the last projection (TrackData): the centre line point and direction.
		Vector3 fwd = trackData.IsOnToken ? trackData.TokenTangent : transform.forward;
		fwd.y = 0.0f;
		fwd.Normalize ();
		Vector3 right = Vector3.Cross (Vector3.up, fwd);
		trasversal = trackData.IsOnToken ? Vector3.Dot (pos - trackData.TokenPosition, right) : lainTrasversals[lane];

		UpdateState (pos, now);

		bool moving = State.StartScene != state && State.ObstacleHit != state;
		float forward = 0.0f, lateral = 0.0f;
		if (moving)
		{
			forward = linearVelocity * player.GetSpeedFactor ();
			float toLane = lainTrasversals[lane] - trasversal;
			float maxLateral = (lainTrasversals[1] - lainTrasversals[0]) / laneChangeTime;
			lateral = Mathf.Clamp (toLane / dt, -maxLateral, maxLateral);
			if (Mathf.Abs (toLane) < 0.01f)
			{
				evadeDir = 0;
			}
			rb.rotation = Quaternion.LookRotation (fwd, Vector3.up);
		}
		verticalVelocity = GetVerticalVelocity (pos, now, dt);
		rb.velocity = fwd * forward + right * lateral + Vector3.up * verticalVelocity;
	}
	#endregion
}
