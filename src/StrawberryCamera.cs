/*
 * Drives a chase camera that follows a StrawberryPlayer, rebuilt each frame from OnPreRender
 * through UpdateTransform. Each frame it eases a pivot held in the player's camera frame, turns
 * its orientation toward the track tangent with a speed- and acceleration-limited angular
 * velocity, and places the eye and look-at point from source and target offsets. It then lowers
 * both points and adds random shake. Gameplay event receivers (start of running, butterfly,
 * rainbow bridge, watering can) swap the offsets through timed blends that GetSourceAndTarget
 * advances each frame. StartRunning seeds the pivot, rotation and offsets that this smoothing
 * works from, and Start records the inspector offsets as the defaults that every end event returns
 * to.
 */
using UnityEngine;
using DALTETEC.Math;

[AddComponentMenu("TorroVex/StrawberryCamera")]
public class StrawberryCamera : MonoBehaviour
{
    /// <summary>
    /// The followed player; its camera frame, pivot, track tangent and speed factor feed every
    /// update, and Awake reads its character component.
    /// </summary>
    public StrawberryPlayer player;

    /// <summary>
    /// World-space eye and look-at points from the latest update, before shake is added.
    /// </summary>
    protected Vector3 prevSource, prevTarget;
    /// <summary>
    /// Smoothed camera orientation, integrated from w each update; source and target offsets are
    /// rotated by it.
    /// </summary>
    protected Quaternion prevRotation;
    /// <summary>
    /// Pivot expressed in the player's camera frame and eased toward the current pivot, so the
    /// camera lags behind sideways moves.
    /// </summary>
    protected Vector3 prevLocalPivot;
    protected Vector3 w; // normalized axis scaled by rotation magnitude

    /// <summary>
    /// Vertical drop applied to both eye and look-at point, with its SmoothDamp velocity.
    /// </summary>
    protected float heightOffset, heightVel;
    protected float noiseStrength, noiseStrengthVel;
    protected Vector3 noise = Vector3.zero;
    /// <summary>
    /// Strength the shake eases toward while the current time is at or before noiseEndTime; the
    /// initial -1 means no shake was ever started.
    /// </summary>
    protected float noiseTarget;
    protected float noiseEndTime = -1.0f;

    // interpolation
    protected bool interpolating;
    /// <summary>
    /// Start and end times of the offset blend on the master clock.
    /// </summary>
    protected float t0, t1;
    /// <summary>
    /// Rotation from the starting source-to-target direction to the new one; r0 is identity.
    /// </summary>
    protected Quaternion r0, r1;
    /// <summary>
    /// Length of the source-to-target vector as a ratio of its starting length.
    /// </summary>
    protected float m0, m1;
    protected Vector3 v0;
    protected Vector3 defaultSourceOffset;
    protected Vector3 interpSource;
    protected Vector3 defaultTargetOffset;
    protected Vector3 interpTarget;
    /// <summary>
    /// Offsets actually used in the latest frame; a new blend starts from these, so a blend that
    /// interrupts another continues from what is on screen.
    /// </summary>
    protected Vector3 lastSourceOffset, sourceOffsetAtInterpBegin;
    protected Vector3 lastTargetOffset;

    protected float baseFov;
    protected CameraDustEffect dustFx;
    /// <summary>
    /// Passed by reference to the player's camera-frame query, which reads and updates them; the
    /// camera only keeps them between frames.
    /// </summary>
    protected float currTrasv, trasvVel;

    /// <summary>
    /// Eye position relative to the pivot, in the smoothed camera rotation; Start copies it as the
    /// default.
    /// </summary>
    public Vector3 sourceOffset = new Vector3(0.0f, 2.5f, -4.0f);
    /// <summary>
    /// Look-at point relative to the pivot, in the same rotated space.
    /// </summary>
    public Vector3 targetOffset = new Vector3(0.0f, 2.0f, 0.25f);
    public Vector3 butterflySourceOffset = new Vector3(0.0f, 7.0f, -10.0f);
    public Vector3 butterflyTargetOffset = new Vector3(0.0f, 0.0f, 6.0f);
    public Vector3 rainbowBridgeSourceOffset = new Vector3(0.0f, 2.0f, -4.0f);
    public Vector3 rainbowBridgeTargetOffset = new Vector3(0.0f, 1.0f, 4.0f);
    public Vector3 wateringCanSourceOffset = new Vector3(0.0f, 2.0f, -4.0f);
    public Vector3 wateringCanTargetOffset = new Vector3(0.0f, 1.0f, 4.0f);
    public Vector3 startSceneSourceOffset = new Vector3(-2.0f, 2.0f, -4.5f);
    public Vector3 startSceneTargetOffset = new Vector3(2.0f, 0.0f, 6.0f);
    public Vector3 startSceneSourceOffset2 = new Vector3(-2.0f, 2.0f, -4.5f);
    public Vector3 startSceneTargetOffset2 = new Vector3(2.0f, 0.0f, 6.0f);
    /// <summary>
    /// Caps on angular acceleration and speed in degrees; UpdateTransform converts them to radians
    /// and scales them by the player's speed factor.
    /// </summary>
    public float maxAcceleration = 10.0f;
    public float maxVelocity = 30.0f;
    public float pitchMult = 0.1f;
    /// <summary>
    /// Height the camera drops while the player evades down or is down.
    /// </summary>
    public float evadeDownOffset = 1.5f;

    protected void UpdateFieldOfView()
    {
        // Keeps the horizontal view angle equal to what baseFov gives on a 2:3 screen by changing
        // the vertical fov. Example: baseFov 60 on 16:9 gives ratio 0.375, tangent 0.577 × 0.375 =
        // 0.217, and a new fov of about 24.4 degrees.
        float aspect = (float)camera.pixelWidth / (float)camera.pixelHeight;
        // Screens already at 2:3 keep baseFov unchanged.
        if (Mathf.Abs(aspect - (2.0f / 3.0f)) > 1e-3)
        {
            // tangent of half the base camera fov
            float tanHalfFov = Mathf.Tan(baseFov * 0.5f * Mathf.Deg2Rad);
            // new XY ratio
            float ratio = (2.0f / 3.0f) / aspect;
            // new fov tangent
            float newTanHalfFov = tanHalfFov * ratio;
            // new Y fov
            camera.fieldOfView = (Mathf.Atan(newTanHalfFov) * 2.0f * Mathf.Rad2Deg);
        }
    }

    /// <summary>
    /// Starts a timed blend in which the eye moves linearly to newSource, while the
    /// source-to-target vector turns from its current direction to the new one and scales from its
    /// current length to the new one.
    /// </summary>
    protected void InterpolateTo(Vector3 newSource, Vector3 newTarget, float duration)
    {
        interpolating = true;
        interpSource = newSource;
        interpTarget = newTarget;
        t0 = TimeManager.Instance.MasterSource.TotalTime;
        t1 = t0 + duration;
        sourceOffsetAtInterpBegin = lastSourceOffset;
        v0 = lastTargetOffset - lastSourceOffset;
        Vector3 v1 = newTarget - newSource;
        r0 = Quaternion.identity; r1 = Quaternion.FromToRotation(v0, v1);
        // Example: a current vector of length 4 and a new one of length 8 give m1 = 2.
        m0 = 1.0f; m1 = v1.magnitude / v0.magnitude;
    }
    /// <summary>
    /// Returns this frame's offsets: either the fixed ones, or the blend at the elapsed fraction of
    /// its duration.
    /// </summary>
    protected void GetSourceAndTarget(out Vector3 source, out Vector3 target)
    {
        if (interpolating)
        {
            float t = TimeManager.Instance.MasterSource.TotalTime;
            float lt = (t - t0) / (t1 - t0);
            // Once time is up the blend's end offsets become the fixed ones, and this frame still
            // returns the blend at fraction 1, which equals them.
            if (lt >= 1.0f)
            {
                sourceOffset = interpSource; targetOffset = interpTarget;
                interpolating = false;
            }
            lt = Mathf.Clamp01(lt);
            Quaternion qt = Quaternion.Slerp(r0, r1, lt);
            // Example: m1 = 2 at fraction 0.5 gives mt = 1.5, so a 4-unit vector is drawn 6 units
            // long.
            float mt = m0 + (m1 - m0) * lt;
            source = Vector3.Lerp(sourceOffsetAtInterpBegin, interpSource, lt);
            target = source + qt * v0 * mt;
        }
        else
        {
            source = sourceOffset;
            target = targetOffset;
        }
    }

    protected void UpdateTransform(float dt)
    {
        // Nothing moves without a player or when the frame time is zero.
        if (null == player || dt < float.Epsilon)
        {
            return;
        }

        // Half the frame time, which is the factor of the quaternion integration step below.
        float interpolatePivotMult = 0.5f * dt;
        float rdt = 1.0f / dt;

        // Interpolate
        Matrix4x4 currFrame = player.GetCameraFrame(ref currTrasv, ref trasvVel, dt);
        Vector3 currPivot = player.GetCameraPivot(currTrasv);
        Vector3 localPivot = currFrame.GetFastInverse().MultiplyPoint3x4(currPivot);
        float interpolationValue;
        {
            // Special states ease the pivot faster so the camera keeps up with their motion.
            if (character.IsOnRainbowBridge())
            {
                interpolationValue = 6.0f; //maximum of OnRainbowBridge AnimStart - AnimEnd
            }
            else if (character.IsOnButterfly())
            {
                interpolationValue = 6.0f; //maximum of OnButterfly AnimStart - AnimEnd
            }
            else if (character.IsWateringCanActive())
            {
                interpolationValue = 3f; //estimated time of OnWateringCan AnimStart - AnimEnd
            }
            else
            {
                interpolationValue = 1f;
            }
        }
        // At 60 fps with rate 1 and speed factor 1, the pivot closes about 1.7 percent of the gap
        // per frame; at rate 6 it closes about 10 percent.
        prevLocalPivot = Vector3.Lerp(prevLocalPivot, localPivot, dt * interpolationValue * player.GetSpeedFactor());
        // Turns the smoothed local pivot back into world space with the current frame, so the lag
        // is measured in the player's frame rather than in world space.
        currPivot = currFrame.MultiplyPoint3x4(prevLocalPivot);
        // Rotation
        Vector3 w1 = player.gameObject.GetComponent<TrackData>().TokenTangent;
        // Falls back to the player's facing when the track tangent is near zero.
        if (w1.sqrMagnitude < DALTETEC.Math.DALTETECMath.SqrEpsilon)
        {
            w1 = player.transform.forward;
        }
        // Horizontal part of the tangent; the pitch between it and the tangent is adjusted by
        // pitchMult before the tangent is rebuilt.
        Vector3 w1a = new Vector3(w1.x, 0.0f, w1.z);
        w1.Normalize(); w1a.Normalize();
        Quaternion pitch = Quaternion.FromToRotation(w1a, w1);
        if (Quaternion.Dot(pitch, pitch) > float.Epsilon) // in the case of Vector3.up it may be Identity
        {
            pitch.w *= pitchMult;
            w1 = pitch * w1a;
        }
        Quaternion targetRotation = Quaternion.LookRotation(w1, Vector3.up);
        // Rotation still needed to go from the smoothed orientation to the desired one.
        Quaternion d = targetRotation * Quaternion.Inverse(prevRotation);
        // Quaternion to angular velocity
        float mag;
        Vector3 axis;
        d.ToAngleAxis(out mag, out axis);
        // ToAngleAxis returns degrees. The desired angular velocity is the remaining angle divided
        // by the frame time, capped at maxVelocity and converted to radians, and w2 is the change
        // from the current w needed to reach it.
        Vector3 w2 = axis * Mathf.Min(maxVelocity * player.GetSpeedFactor(), mag * rdt) * Mathf.Deg2Rad - w;
        // Validate change in axis
        if (w2.x * w.x < 0.0f)
        {
            // When the needed change on an axis opposes the current spin on that axis, that spin
            // drops to zero at once and the change becomes the full desired value, so a reversal
            // does not first slow down under the acceleration cap; y and z below follow the same
            // rule.
            w2.x += w.x; w.x = 0.0f;
        }
        if (w2.y * w.y < 0.0f)
        {
            w2.y += w.y; w.y = 0.0f;
        }
        if (w2.z * w.z < 0.0f)
        {
            w2.z += w.z; w.z = 0.0f;
        }
        // The per-frame velocity change becomes an angular acceleration.
        w2 *= rdt;
        // Clamp excess velocity
        float acc = Mathf.Min(maxAcceleration * player.GetSpeedFactor() * Mathf.Deg2Rad, w2.NormalizeRetMag(ref w2));
        Vector3 impulse = w2 * acc * dt;
        w += impulse;

        // Update rotation
        Quaternion w3 = new Quaternion(w.x, w.y, w.z, 0.0f) * prevRotation;
        // With the next two lines this is the first-order step q plus half dt times (w, 0) times
        // q, followed by renormalising to a unit quaternion.
        w3.ScaleBy(interpolatePivotMult, ref w3);
        prevRotation.Add(w3, ref prevRotation);
        prevRotation.Normalize(ref prevRotation);
        // Update positions
        GetSourceAndTarget(out lastSourceOffset, out lastTargetOffset);
        prevSource = currPivot + prevRotation * lastSourceOffset;
        prevTarget = currPivot + prevRotation * lastTargetOffset;
        // Do not adjust height on these states
        if (player.IsEvadingDown() || player.IsDown())
        {
            // Eases the drop toward evadeDownOffset over about 0.4 s while down and 0.2 s while
            // evading, at no more than 8 units per second.
            heightOffset = Mathf.SmoothDamp(heightOffset, evadeDownOffset, ref heightVel, player.IsDown() ? 0.4f : 0.2f, 8.0f, dt);
        }
        else
        {
            heightOffset = Mathf.SmoothDamp(heightOffset, 0.0f, ref heightVel, 0.2f, 8.0f, dt);
        }
        // Lowering both points by the same amount moves the camera down without tilting it.
        prevSource.y -= heightOffset; prevTarget.y -= heightOffset;

        // Update noise
        float time = TimeManager.Instance.MasterSource.TotalTime;
        if (time <= noiseEndTime)
        {
            // Shake builds quickly while active and fades more slowly once its end time has
            // passed.
            noiseStrength = Mathf.SmoothDamp(noiseStrength, noiseTarget, ref noiseStrengthVel, 0.15f, 6.0f, dt);
        }
        else
        {
            noiseStrength = Mathf.SmoothDamp(noiseStrength, 0.0f, ref noiseStrengthVel, 0.3f, 3.0f, dt);
        }
        if (noiseStrength > 0.0f)
        {
            // Each frame picks a random direction and moves about 8·dt of the way toward it, which
            // gives a smooth wandering offset; at zero strength the offset resets.
            Vector3 target_noise = Random.onUnitSphere;
            noise += (target_noise - noise) * 8.0f * dt;
        }
        else
        {
            noise = Vector3.zero;
        }

        // Set final transform
        transform.position = prevSource + noise * noiseStrength;
        // The look-at point carries no shake, so shake moves only the eye and turns the view
        // slightly.
        transform.LookAt(prevTarget, Vector3.up);
    }

    // UI effects
    public void StartNoise(float strength, float duration)
    {
        // While a shake is still running, the stronger target is kept, and the end time is always
        // reset to now plus duration. Example: a running target of 0.5 followed by StartNoise(0.3,
        // 0.2) keeps 0.5 and ends 0.2 s from now.
        noiseTarget = (TimeManager.Instance.MasterSource.TotalTime < noiseEndTime) ? Mathf.Max(noiseTarget, strength) : strength;
        noiseEndTime = TimeManager.Instance.MasterSource.TotalTime + duration;
    }
    public void EndNoise()
    {
        // Acts only once some shake has set an end time; moving that end time to now hands the
        // strength over to the decay branch.
        if (noiseEndTime > 0.0f)
        {
            noiseEndTime = TimeManager.Instance.MasterSource.TotalTime;
        }
    }
    public void FinishStartScene()
    {
        // Blends back to the default offsets over one second.
        InterpolateTo(defaultSourceOffset, defaultTargetOffset, 1.0f);
    }

    // Event receptors: match those from StrawberryPlayer.cs
    private void StartGame(StrawberryGame.StartGameFlags flags)
    {
        // Remembered for StartRunning, which chooses the start-scene offsets from it.
        showStartScene = (flags & StrawberryGame.StartGameFlags.WithStartScene) == StrawberryGame.StartGameFlags.WithStartScene;
    }
    /// <summary>
    /// Snaps all smoothing state to the player's current frame so the first update starts at rest:
    /// no pivot lag, rotation along the frame's forward axis, and no spin, drop or shake.
    /// </summary>
    private void StartRunning()
    {
        Matrix4x4 currFrame;
        Vector3 currPivot;
        currFrame = player.GetCameraFrame(ref currTrasv, ref trasvVel);
        currPivot = player.GetCameraPivot(currTrasv);
        Matrix4x4 currFrameFastInverse = currFrame.GetFastInverse();
        Vector3 localPivot = currFrameFastInverse.MultiplyPoint3x4(currPivot);
        prevLocalPivot = localPivot;
        currPivot = currFrame.MultiplyPoint3x4(prevLocalPivot);
        Quaternion targetRotation;
        targetRotation = Quaternion.LookRotation(currFrame.GetZAxis(), Vector3.up);
        sourceOffset = lastSourceOffset = showStartScene ? startSceneSourceOffset : defaultSourceOffset;
        targetOffset = lastTargetOffset = showStartScene ? startSceneTargetOffset : defaultTargetOffset;
        // Without an active puppy, the sideways start-scene shift is removed so the shot stays
        // centred on the pivot.
        if (showStartScene && !player.puppy.gameObject.activeInHierarchy)
        {
            sourceOffset.x = targetOffset.x = 0.0f; lastSourceOffset.x = lastTargetOffset.x = 0.0f;
        }
        prevSource = currPivot + targetRotation * sourceOffset;
        prevTarget = currPivot + targetRotation * targetOffset;
        heightOffset = 0.0f;
        prevRotation = targetRotation;
        noiseStrength = 0.0f;
        w.Set(0.0f, 0.0f, 0.0f);
        transform.position = prevSource + noise * noiseStrength;
        transform.LookAt(prevTarget, Vector3.up);
        // Initialize dust effect
        dustFx = gameObject.GetComponent<CameraDustEffect>();
        if (null != dustFx)
        {
            // The dust effect is started with the camera briefly at its default gameplay pose, and
            // then the intro pose is restored.
            Vector3 savedPosition = transform.position;
            Quaternion savedRotation = transform.rotation;
            transform.position = currPivot + targetRotation * defaultSourceOffset;
            transform.LookAt(currPivot + targetRotation * defaultTargetOffset, Vector3.up);
            dustFx.PlayDust(StrawberryTrack.Instance.GetRootBranchData().currentEnvData.dustType);
            transform.position = savedPosition;
            transform.rotation = savedRotation;
        }
        // Initialize intro interpolation
        if (showStartScene)
        {
            // The second intro shot follows the same puppy rule and is reached over 1.5 s;
            // FinishStartScene later blends to the defaults.
            Vector3 s2 = startSceneSourceOffset2;
            Vector3 t2 = startSceneTargetOffset2;
            if (!player.puppy.gameObject.activeInHierarchy)
            {
                s2.x = t2.x = 0.0f;
            }
            InterpolateTo(s2, t2, 1.5f);
        }
        else
        {
            // Clears any blend left over from an earlier run.
            interpolating = false;
        }
    }
    private void EndRunning()
    {
        if (null != dustFx)
        {
            dustFx.StopAnyDust();
        }
    }

    private void OnButterflyStart()
    {
        // The blend gets shorter as the player speeds up: a speed factor of 2 gives 0.8 s.
        InterpolateTo(butterflySourceOffset, butterflyTargetOffset, 1.6f / player.GetSpeedFactor());
    }
    private void OnButterflyEnd()
    {
        InterpolateTo(defaultSourceOffset, defaultTargetOffset, 1.6f / player.GetSpeedFactor());
    }
    private void OnRainbowBridgeStart()
    {
        InterpolateTo(rainbowBridgeSourceOffset, rainbowBridgeTargetOffset, 1.6f / player.GetSpeedFactor());
    }
    private void OnRainbowBridgeEnd()
    {
        InterpolateTo(defaultSourceOffset, defaultTargetOffset, 1.6f / player.GetSpeedFactor());
    }

    private void OnSlidePlantStart()
    {
    }
    private void OnSlidePlantJump()
    {
    }
    private void OnSlidePlantEnd()
    {
    }

    private void OnWateringCanStart()
    {
        InterpolateTo(wateringCanSourceOffset, wateringCanTargetOffset, 1.6f / player.GetSpeedFactor());
    }
    private void OnWateringCanEnd()
    {
        InterpolateTo(defaultSourceOffset, defaultTargetOffset, 1.6f / player.GetSpeedFactor());
    }

    private void Awake()
    {
        // Cached for the state checks in UpdateTransform.
        character = player.gameObject.GetComponent<StrawberryCharacter>();
        // The inspector fov serves as the 2:3 reference for UpdateFieldOfView.
        baseFov = camera.fieldOfView;
        UpdateFieldOfView();
    }

    private void Start()
    {
        // Defaults are taken here from the inspector values; every end event and FinishStartScene
        // return to them.
        lastSourceOffset = defaultSourceOffset = sourceOffset;
        lastTargetOffset = defaultTargetOffset = targetOffset;
    }

    private void OnPreRender()
    {
        // Skips the update while the fixed time step is near zero.
        if (Time.fixedDeltaTime < float.Epsilon)
        {
            return;
        }
        // Runs before this camera renders, so the pose reflects the latest player state for that
        // frame.
        UpdateTransform(TimeManager.Instance.MasterSource.DeltaTime);
    }

    protected StrawberryCharacter character;
    protected bool showStartScene;
}
