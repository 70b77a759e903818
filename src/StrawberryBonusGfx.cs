/*
 * Animates a pooled bonus visual with a state machine that UpdateTransform advances; it is
 * registered with BonusesGfxManager while enabled. The state is Disabled on enable and becomes
 * Floating after placement. StartGoingUp lifts and shrinks the visual while following the player,
 * then frees it to the pool. StartDoubling and StartPopping run a 0.65 s bounce and return to
 * Floating. StrawberryBonus_AfterSetupBlockNode jitters the pose and moves the shared shadow, and
 * PoolObject_BeforeRemoving puts the shadow back.
 */
using UnityEngine;
using DALTETEC.Core;
using TorroVex;

[AddComponentMenu("TorroVex/Bonuses/StrawberryBonusGfx")]
[RequireComponent(typeof(StrawberryPoolObject))]
public class StrawberryBonusGfx : IntrusiveListNode<StrawberryBonusGfx>
{
  public struct GfxData
  {
    public float frequency;
    public float amplitude;
    public float angularVelocity;
    public float goingUpAngularVelocity;
    public float goingUpDuration;
  }

  public enum State
  {
    Disabled = 0,
    Floating = 1,
    GoingUp = 2,
    DoublingUpOrPopping = 3,
  }

  public bool  rotateWhileFloating = true;
  public Color fxColor;

  protected State  state;
  protected Vector3 startPosition;
  protected Quaternion startRotation;
  protected Vector3 scaleBeforeGoingUp;
  protected Vector3 prevShadowPos;
  protected float  phase;
  protected float  spawnTime;
  protected Vector3 playerPosAtSpawnTime;
  protected StrawberryPoolObject poolObject;
  protected Transform shadow;
  protected bool fxSpawned;
  
  protected Vector3 startLocalScale;
  protected Vector3 goingUpLinearSpeed;
  
  /// <summary>
  /// Read by StrawberryBonus and StrawberryBonusSounds through IsDoubled to count and voice a
  /// doubled pickup.
  /// </summary>
  protected bool doubleBonusActive;
  protected bool bonusPopping;
  protected float startDoublingTime;
  protected float offsetY; //bonus current offset in Y axis

  public bool IsDoubled ()
  {
    return doubleBonusActive;
  }

  public void UpdateTransform (GfxData data)
  {
    if (State.Disabled == state)
      return;

    // spawnTime is reset by both PoolObject_AfterPlacing and StartGoingUp, so elapsed restarts for
    // each phase.
    float elapsed = TimeManager.Instance.MasterSource.TotalTime - spawnTime;
    switch (state)
    {
      case StrawberryBonusGfx.State.Floating:
      {
        // The random phase set on placement keeps neighbouring bonuses from bobbing in step.
        float y = Mathf.Cos(phase + elapsed * data.frequency) * data.amplitude;
        transform.position = startPosition + Vector3.up * y + Vector3.up * offsetY;
        if (rotateWhileFloating)
        {
          Quaternion spin = Quaternion.AngleAxis(data.angularVelocity * elapsed, Vector3.up);
          transform.rotation = spin * startRotation;
        }
      }
      break;

      case StrawberryBonusGfx.State.GoingUp:
      {
        // t reaches 1 at goingUpDuration. At 0.8 of the duration, where the visual is freed, t is
        // 0.64, so the scale has shrunk to 0.36 of its value before the rise.
        float t = DALTETEC.Math.DALTETECEasing.EaseInQuad(elapsed, 0.0f, 1.0f, data.goingUpDuration);
        // Only the horizontal part of the player's travel is added, so the visual keeps pace with
        // the runner but ignores jumps.
        Vector3 playerDelta = StrawberryGame.Instance.player.transform.position - playerPosAtSpawnTime;
        playerDelta.y = 0.0f;
        transform.position = startPosition + playerDelta + Vector3.up * offsetY + goingUpLinearSpeed * t;
        transform.localScale = Vector3.Scale(scaleBeforeGoingUp, Vector3.one * (1.0f - Mathf.Clamp01(t)));
        transform.rotation = Quaternion.AngleAxis(data.goingUpAngularVelocity * t, Vector3.up) * startRotation;
        
        // The effect is parented to the camera so it stays in view while the player runs on. It is
        // pooled, so its color is set, not tinted again on each reuse.
        if (!fxSpawned && elapsed >= data.goingUpDuration * 0.8f)
        {
          StrawberryPoolObject fx = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.FxBonusTaken);
          fx.gameObject.GetComponent<ParticleSystem>().startColor = fxColor;
          fx.transform.position = transform.position;
          fx.transform.parent = StrawberryGame.Instance.playerCamera.transform;
          fxSpawned = true;
        }
        
        // EndGoingUp restores the scale before the object is freed, so the next user of the pooled
        // object starts at full size.
        if (elapsed >= data.goingUpDuration * 0.8f)
        {
          gameObject.SendMessage("EndGoingUp");
          poolObject.PoolCollection.Free(poolObject);
        }
      }
      break;

      case StrawberryBonusGfx.State.DoublingUpOrPopping:
      {
        // Seconds since StartDoubling or StartPopping; the bounce lasts 0.65 s.
        float t = TimeManager.Instance.MasterSource.TotalTime - startDoublingTime;
        float y = Mathf.Cos(phase + elapsed * data.frequency) * data.amplitude;
        Quaternion spin = Quaternion.AngleAxis(data.angularVelocity * elapsed, Vector3.up);
        offsetY = (bonusPopping) ? 0.0f : DALTETEC.Math.DALTETECEasing.EaseOutBounce(t, 0.0f, 0.3f, 0.65f);
        // Doubling bounces the scale from 1 to 1.65 and lifts it 0.3; popping grows from 0 to 1.5
        // with no lift.
        float scale = DALTETEC.Math.DALTETECEasing.EaseOutBounce(t, (bonusPopping) ? 0.0f : 1.0f, (bonusPopping) ? 1.5f : 0.65f, 0.65f);
        transform.position = startPosition + Vector3.up * y + Vector3.up * offsetY;
        transform.rotation = spin * startRotation;
        transform.localScale = startLocalScale * scale;
        
        // At the end the final values are set exactly. offsetY stays 0.3 for a doubled bonus, so
        // it keeps floating raised.
        if (t >= 0.65f)
        {
          offsetY = (bonusPopping) ? 0.0f : 0.3f;
          scale = (bonusPopping) ? 1.5f : 1.65f;
          transform.localScale = startLocalScale * scale;
          state = StrawberryBonusGfx.State.Floating;
        }
      }
      break;
    }
  }

  private void PoolObject_AfterPlacing ()
  {
    phase = Random.Range(0.0f, Mathf.PI);
    spawnTime = TimeManager.Instance.MasterSource.TotalTime;
    state = State.Floating;
  }

  /// <summary>
  /// insideUnitCircle is moved from the xy plane to xz, so the offset is horizontal with radius up
  /// to randomDeltaPosition. It is turned into the shadow's frame and applied to both shadow and
  /// visual. prevShadowPos lets the shadow be restored when the visual is removed.
  /// </summary>
  private void StrawberryBonus_AfterSetupBlockNode ()
  {
    // Compute delta position
    Vector3 deltaPosition = (Vector3) Random.insideUnitCircle * BonusesGfxManager.Instance.randomDeltaPosition;
    deltaPosition.z = deltaPosition.y;
    deltaPosition.y = 0.0f;

    if (poolObject.placeholder != null) 
	{
		shadow = poolObject.placeholder.GetComponent<StrawberryBonus>().shadow;
		deltaPosition = shadow.TransformDirection(deltaPosition);
		prevShadowPos = shadow.position;
		shadow.position += deltaPosition;
	}

    startPosition = transform.position + deltaPosition;
    
    // Compute delta rotation
    float deltaRotationDegrees = Random.Range(BonusesGfxManager.Instance.randomDeltaRotation * 0.75f, BonusesGfxManager.Instance.randomDeltaRotation);
    startRotation = transform.rotation * Quaternion.AngleAxis(deltaRotationDegrees, Random.onUnitSphere);

    transform.position = startPosition;
    transform.rotation = startRotation;
  }

  private void PoolObject_BeforeRemoving ()
  {
    if (shadow != null)
      shadow.position = prevShadowPos;
  }

  private void StartGoingUp ()
  {
    spawnTime = TimeManager.Instance.MasterSource.TotalTime;
    startPosition = transform.position;
    startRotation = transform.rotation;
    scaleBeforeGoingUp = transform.localScale;
    

    playerPosAtSpawnTime = StrawberryGame.Instance.player.transform.position;
    goingUpLinearSpeed = Random.onUnitSphere;

    float angle;
    Vector3 axis;
    // A random direction is limited to at most 30 degrees from up and forced upward. It is tipped
    // -60 degrees about the x axis, then scaled per axis by the manager's goingUpLinearSpeed.
    Quaternion.FromToRotation(Vector3.up, goingUpLinearSpeed).ToAngleAxis(out angle, out axis);
    goingUpLinearSpeed = Quaternion.AngleAxis(Mathf.Clamp(angle, -30.0f, 30.0f), axis) * Vector3.up;
    goingUpLinearSpeed.y = Mathf.Abs(goingUpLinearSpeed.y);
    goingUpLinearSpeed = Quaternion.AngleAxis(-60.0f, Vector3.right) * goingUpLinearSpeed;
    goingUpLinearSpeed.Scale(BonusesGfxManager.Instance.goingUpLinearSpeed);

    state = State.GoingUp;
    // Cleared so the taken effect spawns once per rise.
    fxSpawned = false;
  }

  private void EndGoingUp ()
  {
    transform.localScale = scaleBeforeGoingUp;
  }
  
  private void StartDoubling ()
  {
    // Ignored while a bounce is running or the bonus is already doubled; StartPopping guards the
    // same way.
    if (state == State.DoublingUpOrPopping || doubleBonusActive)
      return;

    state = State.DoublingUpOrPopping;
    doubleBonusActive = true;
    bonusPopping = false;
    startDoublingTime = TimeManager.Instance.MasterSource.TotalTime;
  }

  private void StartPopping ()
  {
    if (state == State.DoublingUpOrPopping || bonusPopping)
      return;

    state = State.DoublingUpOrPopping;
    doubleBonusActive = false;
    bonusPopping = true;
    startDoublingTime = TimeManager.Instance.MasterSource.TotalTime;
  }

  private void Awake ()
  {
    poolObject = gameObject.GetComponent<StrawberryPoolObject>();
    startLocalScale = gameObject.transform.localScale;
  }

  private void OnEnable ()
  {
    // Stays Disabled, and is skipped by UpdateTransform, until PoolObject_AfterPlacing starts it
    // floating.
    state = State.Disabled;
    BonusesGfxManager.Instance.AddBonusGfx(this);
  }

  private void OnDisable ()
  {
    // Clears doubling, scale and lift so a reused instance starts plain.
    doubleBonusActive = false;
    bonusPopping = false;

    transform.localScale = startLocalScale;
    offsetY = 0.0f;

    if (BonusesGfxManager.Instance != null)
      BonusesGfxManager.Instance.RemoveBonusGfx(this);
  }
}
