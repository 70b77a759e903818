/*
 * Shows one reward from an opened sticker pack (a decoration, a sticker or a bonus) as a pooled
 * object that flies to its slot and then idles there. Each Init method sets up the sprite, rays
 * and text for its reward, grants decorations and not-yet-owned stickers to the player, and calls
 * InitMovement to plan a two-leg flight from the start point through the mid point to the end
 * point while scaling up from zero. Update plays that flight after an optional delay, sounds when
 * it begins, and on arrival adds a BoxCollider2D whose presence ends the flight; Rotate then loops
 * a slow wobble and bob. The pool calls OnRequested and OnFreed around each use, and these share a
 * static sorting counter so newer stickers draw on top.
 */
using UnityEngine;
using DALTETEC.Pool;
using TorroVex.Stickers;
using Action = System.Action;

/// <summary>
/// When in CardsOut mode, the station sticker stamper is not visible, it isn't possible to re-create the starting point
/// of the stickers at this point, so the solution below has the stickers singing around the view the player sees every
/// time on the same starting point.
/// </summary>

public class UIStickerFromPack : IntrusiveListNode<UIStickerFromPack>, IPoolObject<UIStickerFromPack>
{
    // IPoolObject

    protected Pool<UIStickerFromPack> pool;
    protected bool isUsed;
    protected uint instanceID;
    /// <summary>
    /// Makes the card-out sound play once per use; OnFreed resets it.
    /// </summary>
    protected bool soundPlayed;

    public Pool<UIStickerFromPack> Pool
    {
        get { return pool; }
        set { pool = value; }
    }

    public bool IsUsed
    {
        get { return isUsed; }
        set { isUsed = value; }
    }

    public uint InstanceID
    {
        get { return instanceID; }
        set { instanceID = value; }
    }

    public void OnInstantiation()
    {
        // Every Init method uses this cached renderer.
        spriteRenderer = transform.FindChild("stickerSprite").gameObject.GetComponent<SpriteRenderer>();
    }

    public void OnRequested()
    {
        // Shared counter: the first live sticker gets 20, the next 21, and so on; OnFreed steps it
        // back.
        spriteRenderer.sortingOrder = sortingOrder++;
    }

    public void OnFreed()
    {
        if (box != null)
        {
            // Removing the collider returns the object to the moving state for its next use.
            Destroy(box);
            box = null;
        }
        if (sticker != null)
        {
            // Unloads the sprite that InitWithSticker loaded from the deck.
            Resources.UnloadAsset(spriteRenderer.sprite);
            spriteRenderer.sprite = null;
        }
        decoration = null;
        sticker = null;
        stickerBonus = null;
        soundPlayed = false;
        sortingOrder--;
    }

    protected SpriteRenderer spriteRenderer;
    public Transform background;
    public UITextField stickerTextfield;
    public GameObject stickerRays;
    protected StickerDecoration decoration;
    protected Sticker sticker;
    protected UIStickerPacksPage.StickerBonus stickerBonus;
    /// <summary>
    /// Shared by all instances and starting at 20.
    /// </summary>
    private static int sortingOrder = 20;
    /// <summary>
    /// Offset from the sprite's bounds centre to this object's origin, in local space, used to
    /// centre the artwork.
    /// </summary>
    protected Vector3 pivot;
    protected float startMovingTime;
    /// <summary>
    /// Flight path: start, turning and end points.
    /// </summary>
    protected Vector3 p0, p1, p2;
    protected BoxCollider2D box;
    /// <summary>
    /// Scales at those points: zero, half of s2, and s2.
    /// </summary>
    protected Vector3 s0, s1, s2;
    /// <summary>
    /// Idle poses around the slot rotation, cycled by Rotate.
    /// </summary>
    protected Quaternion[] wobblePoses = new Quaternion[3];
    protected Quaternion r0, r1, r2;
    /// <summary>
    /// Idle vertical offsets, matched to wobblePoses by index.
    /// </summary>
    protected Vector3[] bobOffsets = new Vector3[3];
    protected int wobbleIndex;
    /// <summary>
    /// Time at which the current one-second idle segment began.
    /// </summary>
    protected float wobbleSegmentStart;
    /// <summary>
    /// Whether the reward was already owned before this pack granted it.
    /// </summary>
    protected bool isDouble;
    protected int startCounterValue;
    protected int endCounterValue;
    protected bool picked = true;

    protected void InitMovement(Vector3 startPosition, Vector3 midPosition, Vector3 endPosition, Quaternion rot, float timeOffset)
    {
        // timeOffset staggers launches; until it has elapsed, Update holds the object at p0 with
        // zero scale.
        startMovingTime = TimeManager.time + timeOffset;
        p0 = startPosition;
        p1 = midPosition; p2 = endPosition;
        // The caller sets s2 before this runs; with s2 = (1,1,1), s1 = (0.5,0.5,0.5).
        s0 = Vector3.zero; s1 = (s0 + s2) * 0.5f;
        transform.position = p0;
        transform.localScale = s0;
        // Two poses tilt 8 degrees about x and turn 6 degrees either way about y on top of the
        // slot rotation; the third pose is the slot rotation itself.
        wobblePoses[0] = Quaternion.Euler(-8.0f, -6.0f, 0.0f) * rot; wobblePoses[1] = Quaternion.Euler(-8.0f, 6.0f, 0.0f) * rot; wobblePoses[2] = rot;
        bobOffsets[0] = Vector3.up * (-0.075f); bobOffsets[1] = Vector3.up * 0.0f; bobOffsets[2] = Vector3.up * (0.075f);
        wobbleIndex = 0;
    }
    protected void Rotate()
    {
        // wobbleSegmentStart marks the start of the current one-second segment; Mathf.Clamp01 holds the pose at
        // the segment end if a frame runs long.
        float t = TimeManager.time - wobbleSegmentStart;
        // Cycles from pose 0 to 1 to 2 and back to 0, one second per step, bobbing between -0.075
        // and +0.075 units while it turns.
        transform.position = p2 + Vector3.Lerp(bobOffsets[wobbleIndex], bobOffsets[(wobbleIndex + 1) % 3], Mathf.Clamp01(t));
        transform.localRotation = Quaternion.Slerp(wobblePoses[wobbleIndex], wobblePoses[(wobbleIndex + 1) % 3], Mathf.Clamp01(t));
        if (t >= 1.0f)
        {
            wobbleIndex = (wobbleIndex + 1) % 3;
            // Advances the start by exactly one second so leftover time carries over: a start of
            // 10.0 and a frame at 11.2 give a new start of 11.0, and t = 0.3 at 11.3.
            wobbleSegmentStart = TimeManager.time - t + 1.0f;
        }
    }

    // decoration
    public void InitWithDecoration(StickerDecoration _decoration, Vector3 startPosition, Vector3 midPosition, Transform endTr, float timeOffset)
    {
        // Clearing the other two reward fields keeps the Has checks mutually exclusive.
        decoration = _decoration; sticker = null; stickerBonus = null;
        stickerTextfield.gameObject.SetActive(false);
        stickerRays.SetActive(false);
        // Removes fruit icons left under the renderer by an earlier bonus use.
        ClearStickerIcons();
        spriteRenderer.enabled = true;
        spriteRenderer.sprite = StrawberryStickersManager.Instance.GetDeckById(decoration.deckId).LoadDecoration(decoration);
        spriteRenderer.transform.localScale = Vector3.one * 1.5f;
        spriteRenderer.transform.localPosition = Vector3.zero;
        background.localScale = (Vector3.one) * 1.5f;
        s2 = Vector3.one;
        InitMovement(startPosition, midPosition, endTr.position, endTr.localRotation, timeOffset);
        // Read before GiveToPlayer, so it reflects ownership before this grant.
        isDouble = decoration.numOwn > 0;
        decoration.GiveToPlayer();
    }
    // sticker
    public void InitWithSticker(Sticker _sticker, Vector3 startPosition, Vector3 midPosition, Transform endTr, float timeOffset)
    {
        decoration = null; sticker = _sticker; stickerBonus = null;
        stickerTextfield.gameObject.SetActive(false);
        // Rays show only for special stickers.
        stickerRays.SetActive(_sticker.isSpecial);
        stickerRays.transform.localScale = Vector3.one * 0.25f;
        // The renderer's offset and scale are reset before pivot is measured, so the previous
        // use's layout does not skew the bounds.
        spriteRenderer.transform.localPosition = Vector3.zero;
        spriteRenderer.transform.localScale = Vector3.one;
        Deck stickerDeck = StrawberryStickersManager.Instance.GetDeckById(sticker.deckId);
        ClearStickerIcons();

        spriteRenderer.enabled = true;
        spriteRenderer.sprite = stickerDeck.LoadSprite(sticker);
        pivot = -transform.InverseTransformPoint(spriteRenderer.bounds.center);
        float dimensionLimit = 150.0f;
        float maxHeightLimit = 200.0f;

        // Stickers without a stored rect are fitted by the whole sprite, at 100 pixels per unit: a
        // 3 by 1 unit sprite (300 by 100 pixels) gets factor min(1, 0.5, 2) = 0.5.
        if (sticker.stickerRect.width <= float.Epsilon) //for sticker saved before the new logic
        {
            float factor = Mathf.Min(1.0f, Mathf.Min(dimensionLimit / (spriteRenderer.sprite.bounds.size.x * 100), maxHeightLimit / (spriteRenderer.sprite.bounds.size.y * 100)));
            spriteRenderer.transform.localScale = Vector3.one * factor;
            spriteRenderer.transform.localPosition = pivot * factor;
        }
        else
        {
            // Fits the rect within 150 by 200 pixels without enlarging it. The position then adds
            // the scaled pivot and a shift that brings the rect's centre to the origin; the shift
            // is measured in pixels from the sprite's centre with y flipped, converted to units by
            // 0.01 and scaled by factor. Example: a 400-pixel-wide sprite with rect x 100 and
            // width 100 gives 200 − 100 − 50 = 50 pixels.
            float factor = Mathf.Min(1.0f, Mathf.Min(dimensionLimit / sticker.stickerRect.width, maxHeightLimit / sticker.stickerRect.height));

            spriteRenderer.transform.localPosition = new Vector3(pivot.x * spriteRenderer.sprite.bounds.size.x * 100 * factor, pivot.y * spriteRenderer.sprite.bounds.size.y * 100 * factor, 0) +
                (factor * 0.01f) * new Vector3(spriteRenderer.sprite.bounds.size.x * 50 - sticker.stickerRect.x - sticker.stickerRect.width * 0.5f, (-1.0f * (spriteRenderer.sprite.bounds.size.y * 50 - sticker.stickerRect.y - sticker.stickerRect.height * 0.5f)), 0);


            spriteRenderer.transform.localScale = Vector3.one * factor;
        }

        background.localScale = (Vector3.one) * 1.5f;
        s2 = Vector3.one;
        InitMovement(startPosition, midPosition, endTr.position, endTr.localRotation, timeOffset);
        // Stickers already owned are shown as doubles and not granted again.
        isDouble = sticker.owned;
        if (!isDouble)
        {
            sticker.GiveToPlayer();
        }
    }

    private void ClearStickerIcons()
    {
        int numChildren = spriteRenderer.transform.childCount;
        if (numChildren > 0)
        {
            // Iterating backwards keeps the remaining indices valid however Destroy removes the
            // children.
            for (int i = numChildren - 1; i >= 0; --i)
            {
                Destroy(spriteRenderer.transform.GetChild(i).gameObject);
            }
        }
    }

    // bonus
    public void InitWithBonus(UIStickerPacksPage.StickerBonus _stickerBonus, Vector3 startPosition, Vector3 midPosition, Transform endTr, float timeOffset)
    {
        decoration = null; sticker = null; stickerBonus = _stickerBonus;
        stickerTextfield.gameObject.SetActive(true);
        stickerTextfield.text = _stickerBonus.bonusValue.ToString();
        // Puts the value text just above the rays.
        stickerTextfield.sortingOrder = stickerRays.GetComponent<SpriteRenderer>().sortingOrder + 1;
        stickerRays.SetActive(true);
        stickerRays.transform.localScale = Vector3.one * 0.15f;
        ClearStickerIcons();
        // Coins use the renderer's own sprite; fruit bonuses hide it and attach a cloned icon as
        // its child, which ClearStickerIcons removes on the next Init.
        if (stickerBonus.bonusType == StrawberryBonus.Type.Coin)
        {
            spriteRenderer.enabled = true;
            spriteRenderer.sprite = Manager<UIDatas>.Get().bonusCoinSpecialIco;
        }
        else
        {
            spriteRenderer.enabled = false;
            GameObject fruitSprite = Manager<UIDatas>.Get().GetFruitIcoSpecial(stickerBonus.fruitType);
            GameObject clonedIco = (GameObject)Object.Instantiate(fruitSprite);
            clonedIco.transform.parent = spriteRenderer.transform;
            clonedIco.transform.localPosition = Vector3.zero;
            clonedIco.transform.localRotation = Quaternion.identity;
            // With the 1.4 scaling below, the fruit icon ends up at 0.65 × 1.4 = 0.91.
            clonedIco.transform.localScale = Vector3.one * 0.65f;
        }
        pivot = -transform.InverseTransformPoint(spriteRenderer.bounds.center);
        float scalingFactor = stickerBonus.bonusType == StrawberryBonus.Type.Coin ? 0.75f : 1.4f;
        spriteRenderer.transform.localScale = Vector3.one * scalingFactor;
        spriteRenderer.transform.localPosition = -Vector3.up * 0.2f;

        background.localScale = (Vector3.one) * 1.5f;
        s2 = Vector3.one;
        InitMovement(startPosition, midPosition, endTr.position, endTr.localRotation, timeOffset);
        // Bonuses are never shown as doubles and are not granted here.
        isDouble = false;

    }
    public bool HasDecoration()
    {
        return (decoration != null);
    }
    public bool HasSticker()
    {
        return (sticker != null);
    }
    public bool HasStickerBonus()
    {
        return (stickerBonus != null);
    }
    public StickerDecoration GetDecoration()
    {
        return decoration;
    }
    public Sticker GetSticker()
    {
        return sticker;
    }
    public UIStickerPacksPage.StickerBonus GetStickerBonus()
    {
        return stickerBonus;
    }
    public bool IsDouble()
    {
        return isDouble;
    }
    public int StartCounterValue
    {
        get { return startCounterValue; }
        set { startCounterValue = value; }
    }
    public int EndCounterValue
    {
        get { return endCounterValue; }
        set { endCounterValue = value; }
    }
    public bool Picked
    {
        get { return picked; }
        set { picked = value; }
    }
    public bool isMoving
    {
        // True from Init until arrival adds the collider, including during the launch delay.
        get { return null == box; }
    }

    void OnEnable()
    {
        // Restarts the idle segment on re-enable so time spent disabled is not carried into t;
        // otherwise the wobble would step one segment per frame until it caught up.
        if (box != null)
            wobbleSegmentStart = TimeManager.time;
    }

	void Update()
	{
		if (null == box)
		{
			// Time is scaled by 3, so each leg lasts a third of a second and the whole flight two
			// thirds; t stays negative until the delay ends.
			float t = (TimeManager.time - startMovingTime) * 3.0f;
            // Plays at the moment the delay elapses.
            if (!soundPlayed && t >= 0.0f)
            {
                soundPlayed = true;
                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayCardOut();
            }
			if (t <= 1.0f)
			{
				// A negative t clamps to 0, which holds the object at p0 with zero scale during
				// the delay.
				t = DALTETEC.Math.DALTETECEasing.EaseInQuad(Mathf.Clamp01(t), 0.0f, 1.0f, 1.0f);
				transform.position = Vector3.Lerp(p0, p1, t);
				transform.localScale = Vector3.Lerp(s0, s1, t);
			}
			else if (t <= 2.0f)
			{
				t = DALTETEC.Math.DALTETECEasing.EaseOutQuad(Mathf.Clamp01(t - 1.0f), 0.0f, 1.0f, 1.0f);
				transform.position = Vector3.Lerp(p1, p2, t);
				// Rotation eases from the current rotation toward the slot pose, and the arrival
				// branch then snaps it there exactly.
				transform.localScale = Vector3.Lerp(s1, s2, t); transform.localRotation = Quaternion.Lerp(transform.localRotation, wobblePoses[2], t);
			}
			else
			{
				transform.position = p2;
				transform.localScale = s2; transform.localRotation = wobblePoses[2];
				// Runs once: adding the collider flips isMoving to false, and wobbleSegmentStart starts the wobble
				// from this moment.
				box = gameObject.AddComponent<BoxCollider2D>();
				// The collider matches the background's rendered size.
				box.size = background.renderer.bounds.size;
                wobbleSegmentStart = TimeManager.time;
			}
		}
		else
		{
			Rotate();
		}
        if (sticker != null)
        {
            // Rays spin at 45 degrees per second, only while a sticker is shown.
            stickerRays.transform.localRotation = Quaternion.AngleAxis(TimeManager.Instance.MasterSource.TotalTime * 45.0f, Vector3.forward);
        }
	}

    void OnDestroy()
    {
        // Tells the pool that this instance has been destroyed.
        pool.OnDestroyed(this);
    }
}
