/*
 * Trackside pickup: on setup it records its position along the track and lays a shadow on the
 * ground below. While a magnet is active for its type, or once it has been pulled, it eases itself
 * and its visual instance toward a target. When a collider tagged Puppy or Player enters its
 * trigger, it builds a BonusHit, sends it as OnBonusHit to the player, sends OnBonusTaken to its
 * own object and deactivates. OnBonusTaken spawns a pooled rising copy of the visual for most
 * types and sends it StartGoingUp. ResetBonus restores the cached positions so the same object can
 * be reused.
 */
using UnityEngine;
using DALTETEC.Core;
using TorroVex;

[AddComponentMenu("TorroVex/Bonuses/StrawberryBonus")]
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(StrawberryPlaceholder))]
public class StrawberryBonus : IntrusiveListNode<StrawberryBonus>
{
  /// <summary>
  /// The values are cast to int and passed to TrackEvent, so renumbering them changes what gets
  /// tracked.
  /// </summary>
  public enum Type
  {
    Fruit = 0,
    DoubleFruits = 1,
    Butterfly = 2,
    Coin = 3,
    Rainbow = 4,
    WateringCan = 5,
    StickerPack = 6,
  }

  /// <summary>
  /// Decides the increment in BonusHit, the branch taken in OnBonusTaken, and whether the player's
  /// magnet applies.
  /// </summary>
  public StrawberryBonus.Type type;
  public Transform shadow;
  /// <summary>
  /// Layers hit by the downward ray that places the shadow.
  /// </summary>
  public LayerMask shadowGround;

  /// <summary>
  /// increment is 2 for a doubled Fruit or Coin, 1 for an undoubled one, and 0 for every other
  /// type.
  /// </summary>
  public struct BonusHit
  {
    public StrawberryBonus.Type type;
    public int  increment;
    public bool fromMagnet;
    public bool doubled;
  }

  /// <summary>
  /// sqRadius is compared with a squared distance, so a radius of 3 is passed as 9.
  /// inverseMovementDuration scales elapsed time so the pull finishes after one duration.
  /// </summary>
  public struct MagnetData
  {
    public StrawberryPlayer player;
    public Transform        targetTranform;
    public float            sqRadius;
    public float            inverseMovementDuration;
    public float            currentTime;
  }

  /// <summary>
  /// Cached in Awake from the required component; GetInstance gives the pooled visual that is
  /// moved, read and notified.
  /// </summary>
  protected StrawberryPlaceholder placeholder;
  protected Vector3 startPlaceholderLocalPosition;
  protected Vector3 startShadowLocalPosition;
  protected Quaternion startShadowLocalRotation;
  protected float   startMagnetTime;
  /// <summary>
  /// -1 matches no configuration, so the first setup after a reset always recomputes the shadow.
  /// </summary>
  protected int     lastConfIndex = -1;
  /// <summary>
  /// Once set, the pull continues even if the player's magnet no longer covers this type; only
  /// ResetBonus clears it.
  /// </summary>
  protected bool    magnetActivated;
  protected Vector3 startMagnetPoint = Vector3.zero;
  protected Vector3 startPlaceholderMagnetPoint = Vector3.zero;
  protected bool    isAirBonus;
  protected float   trackPos;

  public bool IsAirBonus ()
  {
    return isAirBonus;
  }
  
  public float GetTrackPosition ()
  {
    return trackPos;
  }
  
  public StrawberryPoolObject GetBonusInstance ()
  {
    return placeholder.GetInstance();
  }

  /// <summary>
  /// The pulled positions are undone by restoring the placeholder and shadow to the values cached
  /// in Awake and AfterSetupBlockNode. SetActive(true) re-registers the bonus through OnEnable.
  /// </summary>
  public void ResetBonus ()
  {
    magnetActivated = false;
    startMagnetPoint = Vector3.zero;
    startMagnetTime = 0.0f;
    gameObject.SetActive(true);
    if (placeholder != null)
      placeholder.transform.localPosition = startPlaceholderLocalPosition;
    shadow.localPosition = startShadowLocalPosition;
    shadow.localRotation = startShadowLocalRotation;
    lastConfIndex = -1;
  }

  /// <summary>
  /// The track position is refreshed on every call, but the shadow is only rebuilt when confIndex
  /// differs from the last one.
  /// </summary>
  public void AfterSetupBlockNode (int confIndex)
  {
    TokensManager.TokenHit hitInfo = new TokensManager.TokenHit();
    TokensManager.Instance.GetToken(transform.position, ref hitInfo);
    trackPos = hitInfo.token.TrackBranch.GetTrackPosition(hitInfo.token, hitInfo.longitudinal);

    if (confIndex == lastConfIndex)
      return;

    lastConfIndex = confIndex;
    RaycastHit hit;
    // The ray starts 1 unit above the pivot and runs 10 units down, so it finds ground up to 9
    // units below the bonus.
    if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 10.0f, shadowGround))
    {
      Vector3 forward = transform.forward;
      Vector3 normal = hit.normal;
      // The double cross product projects forward onto the ground plane. With normal (0,1,0) and
      // forward (0,0,1), the first cross gives (1,0,0) and the second gives (0,0,1) again.
      forward = Vector3.Cross(Vector3.Cross(normal, forward), normal).normalized;
      // Lifting 0.05 along the normal keeps the shadow just above the surface.
      shadow.position = hit.point + normal * 0.05f;
      shadow.rotation = Quaternion.LookRotation(forward, normal);
      // Cached so ResetBonus can put the shadow back after a magnet pull moves it.
      startShadowLocalPosition = shadow.localPosition;
      startShadowLocalRotation = shadow.localRotation;
    }

    // The visual reacts by adding its random offset and moving the shadow to match.
    placeholder.GetInstance().gameObject.SendMessage("StrawberryBonus_AfterSetupBlockNode");
  }

  public void UpdateMagnet (StrawberryBonus.MagnetData data)
  {
    if (!data.player.IsMagnetActiveFor(type) && !magnetActivated)
		return;

    Vector3 targetPosition = data.targetTranform.position;
    Vector3 originalPosition = transform.position;
	Vector3 playerDelta = targetPosition - originalPosition;
	// Nothing moves until the target comes within the radius, even while the magnet is on.
	bool activate = playerDelta.sqrMagnitude <= data.sqRadius;
	if (!activate)
		return;

	// On the first frame inside the radius, the start points and time are recorded; each later
	// frame interpolates from them.
	if (!magnetActivated) 
	{
		magnetActivated = true;
		startMagnetPoint = originalPosition;
		startPlaceholderMagnetPoint = placeholder.GetInstance().transform.position;
        startMagnetTime = data.currentTime;
  	}

	Vector3 updatePosition = targetPosition;
	// The visual is aimed 0.6 units above the target rather than at it.
	Vector3 updatePlaceholderPosition = targetPosition + Vector3.up * 0.6f;

	// With a duration of 0.5, inverseMovementDuration is 2, so 0.25 s after activation t is 0.5
	// before easing. Vector3.Lerp clamps t, so the bonus rests on the target once the duration has
	// passed.
	float t = (data.currentTime - startMagnetTime) * data.inverseMovementDuration;
	t = DALTETEC.Math.DALTETECEasing.EaseInOutQuint(t, 0.0f, 1.0f, 1.0f);
	transform.position = Vector3.Lerp(startMagnetPoint, updatePosition, t);
	placeholder.GetInstance().transform.position = Vector3.Lerp(startPlaceholderMagnetPoint, updatePlaceholderPosition, t);

	RaycastHit hit;
	// The ray is cast from the position before this frame's move, so the shadow trails the bonus
	// by one update.
	if (Physics.Raycast(originalPosition + Vector3.up, Vector3.down, out hit, 10.0f, shadowGround)) 
	{
		Vector3 forward = transform.forward;
		Vector3 normal = hit.normal;
		forward = Vector3.Cross(Vector3.Cross(normal, forward), normal).normalized;
		shadow.rotation = Quaternion.LookRotation(forward, normal);
		shadow.position = hit.point + normal * 0.05f;
	}
  }

  /// <summary>
  /// Only Fruit and Coin can count double. Their state is read from the StrawberryBonusGfx on the
  /// visual instance.
  /// </summary>
  protected void FillBonusHitFromTrigger (out BonusHit hit)
  {
    hit = new BonusHit();
    hit.type = type;
    hit.fromMagnet = false;
    switch (type)
    {
      case Type.Fruit:
      case Type.Coin:
      {
        hit.doubled = placeholder.GetInstance().gameObject.GetComponent<StrawberryBonusGfx>().IsDoubled();
        hit.increment = hit.doubled ? 2 : 1;
      }
      break;

      default:
        hit.increment = 0;
        hit.doubled = false;
        break;
    }
  }

  /// <summary>
  /// Same as the trigger version, but a missing visual instance counts as not doubled instead of
  /// being dereferenced.
  /// </summary>
  protected void FillBonusHitFromMagnet (out BonusHit hit)
  {
    hit = new BonusHit();
    hit.type = type;
    hit.fromMagnet = true;
    switch (type)
    {
      case Type.Fruit:
      case Type.Coin:
      {
        hit.doubled = (null == placeholder.GetInstance()) ? false : placeholder.GetInstance().gameObject.GetComponent<StrawberryBonusGfx>().IsDoubled();
        hit.increment = hit.doubled ? 2 : 1;
      }
      break;

      default:
        hit.increment = 0;
        hit.doubled = false;
        break;
    }
  }

  /// <summary>
  /// Reached through SendMessage from OnTriggerEnter. Every type except Rainbow spawns a pooled
  /// copy that takes the visual's transform and receives StartGoingUp with the type.
  /// StrawberryBonusGfx and StrawberryBonusSounds on the copy react to that message.
  /// </summary>
  private void OnBonusTaken (bool fromMagnet)
  {
    switch (type)
    {
      case Type.Fruit:
      {
        StrawberryPoolObject copy = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusFruit);
        copy.transform.position = placeholder.GetInstance().transform.position;
        copy.transform.rotation = placeholder.GetInstance().transform.rotation;
        copy.transform.localScale = placeholder.GetInstance().transform.localScale;
        copy.gameObject.SendMessage("StartGoingUp", type);
      }
      break;

      case Type.DoubleFruits:
      {
        //ADD PLAYER STATISTICS AFTER TAKEN DOUBLE BONUS TRACKED
        StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.TakeBoost, (int) type, 1, false);

        StrawberryPoolObject copy = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusDoubleFruits);
        copy.transform.position = placeholder.GetInstance().transform.position;
        copy.transform.rotation = placeholder.GetInstance().transform.rotation;
        copy.transform.localScale = placeholder.GetInstance().transform.localScale;
        copy.gameObject.SendMessage("StartGoingUp", type);
        // Besides the rising copy, this starts fruit doubling on the track.
        StrawberryTrack.Instance.StartDoublingFruits();
      }
      break;

      case Type.Butterfly:
      {        
        StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.TakeBoost, (int) type, 1, false);
        StrawberryPoolObject copy = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusButterfly);
        copy.transform.position = placeholder.GetInstance().transform.position;
        copy.transform.rotation = placeholder.GetInstance().transform.rotation;
        copy.transform.localScale = placeholder.GetInstance().transform.localScale;
        copy.gameObject.SendMessage("StartGoingUp", type);
        // Taking a butterfly reveals the air bonuses on the track.
        StrawberryTrack.Instance.ShowAirBonuses();
      }
      break;

      case Type.WateringCan:
      {
        //ADD PLAYER STATISTICS AFTER WATERING CAN TAKEN BONUS TRACKED
        StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.TakeBoost, (int) type, 1, false);
        StrawberryPoolObject copy = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusWateringCan);
        copy.transform.position = placeholder.GetInstance().transform.position;
        copy.transform.rotation = placeholder.GetInstance().transform.rotation;
        copy.transform.localScale = placeholder.GetInstance().transform.localScale;
        copy.gameObject.SendMessage("StartGoingUp", type);
      }
      break;
      
      case Type.Rainbow:
      {
        //ADD PLAYER STATISTICS AFTER TAKEN RAINBOW BONUS TRACKED
        StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.TakeBoost, (int) type, 1, false);
      }
      // Rainbow only records the event; no rising copy is spawned.
      break;
      
      case Type.Coin:
      {
        StrawberryPoolObject coin = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusCoin);
        coin.transform.position = placeholder.GetInstance().transform.position;
        coin.transform.rotation = placeholder.GetInstance().transform.rotation;
        coin.transform.localScale = placeholder.GetInstance().transform.localScale;
        coin.gameObject.SendMessage("StartGoingUp", type);
      }
      break;
      
      case Type.StickerPack:
      {
        StrawberryPoolObject copy = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.BonusStickerPack);
        copy.transform.position = placeholder.GetInstance().transform.position;
        copy.transform.rotation = placeholder.GetInstance().transform.rotation;
        copy.transform.localScale = placeholder.GetInstance().transform.localScale;
        copy.gameObject.SendMessage("StartGoingUp", type);
        
        StrawberryStickersManager.Instance.OnStickerTaken();
        
        StrawberryPoolObject fx = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.FxBonusPackTaken);
        // The burst is placed at the bonus itself, not at the visual instance.
        fx.transform.position = transform.position;
      }
      break;
    }
  }

  /// <summary>
  /// Assumes a StrawberryBlock and StrawberryBlockObject exist among the parents. The bonus is an
  /// air bonus when its block layer is named "AirBonuses".
  /// </summary>
  private void Awake ()
  {
    placeholder = gameObject.GetComponent<StrawberryPlaceholder>();
    startPlaceholderLocalPosition = placeholder.transform.localPosition;

    StrawberryBlock block = gameObject.GetComponentInParents<StrawberryBlock>();
    StrawberryBlockObject blockObject = gameObject.GetComponentInParents<StrawberryBlockObject>();
    isAirBonus = ("AirBonuses" == block.data.layers[blockObject.blockLayer]);
  }

  /// <summary>
  /// Registration follows the active state, so ResetBonus's SetActive(true) and the
  /// SetActive(false) on pickup add and remove the bonus.
  /// </summary>
  private void OnEnable ()
  {
    BonusesManager.Instance.AddBonus(this);
  }

  private void OnDisable ()
  {
    // Guards against the manager no longer existing when this object is disabled.
    if (BonusesManager.Instance != null)
      BonusesManager.Instance.RemoveBonus(this);
  }

  /// <summary>
  /// The magnet flag chooses which fill runs, which sets fromMagnet in the hit.
  /// </summary>
  private void OnTriggerEnter (Collider collider)
  {
    BonusHit hit;
    if (magnetActivated)
      FillBonusHitFromMagnet(out hit);
    else
      FillBonusHitFromTrigger(out hit);

    //hit object was puppy
    if (collider.gameObject.CompareTag("Puppy"))
    {
      if (type != Type.Butterfly) //ignore Butterfly on player's side, it's processed in Puppy
      {
        // A Puppy pickup is credited to the game's player object, not to the collider that touched
        // the bonus.
        StrawberryGame.Instance.player.gameObject.SendMessage("OnBonusHit", hit);
        gameObject.SendMessage("OnBonusTaken", false, SendMessageOptions.DontRequireReceiver);
        // Deactivating removes the bonus from BonusesManager through OnDisable.
        gameObject.SetActive(false);
      }
    }
    else if (collider.gameObject.CompareTag("Player")) //hit object was player
    {
      collider.gameObject.SendMessage("OnBonusHit", hit);
      gameObject.SendMessage("OnBonusTaken", false, SendMessageOptions.DontRequireReceiver);
      gameObject.SetActive(false);
    }
  }
}
