using UnityEngine;
using DALTETEC.Pool;
using TorroVex.Stickers;

/// <summary>
/// A decoration of the sticker book: a copy in the decorations scroller, one being dragged, or one placed on the
/// page (PlacedIndex is then its entry in the decoration's placed list, else -1). Pooled by the book page's
/// PoolCollection: every copy of one decoration has its prototype's OriginalID. Its button's press and release go
/// to the book page.
/// </summary>
public class UIStickerDecoration : IntrusiveListNode<UIStickerDecoration>, IPoolCollectionObject
{
	/// <summary>Sorting orders above the page's elements (question marks included) come first.</summary>
	protected const int kAbovePageOrder = 26;
	/// <summary>Seconds per unit of scale of ScaleTo by default.</summary>
	protected const float kScaleTime = 0.5f;

	public UIStickerBookPage bookPage;
	public int decorationIndex;

	protected int baseSortingOrder;
	protected bool scaling;
	protected float targetScale;
	protected float scaleTime;
	protected Vector3 velocity;
	protected bool hideWhenScaled;

	public uint OriginalID { get; set; }

	public int PlacedIndex { get; set; }

	public SpriteRenderer spriteRenderer { get; private set; }

	public StickerDecoration decoration
	{
		get { return bookPage.GetDecorationByIndex (decorationIndex); }
	}

	public bool IsInScroller
	{
		get { return GetComponentInParent<UIScroller> () != null; }
	}

	public void SetSortingOderOffset (int sortingOrderOffset)
	{
		spriteRenderer.sortingOrder = baseSortingOrder + kAbovePageOrder + sortingOrderOffset;
	}

	/// <summary>
	/// Eases the (uniform) scale to scale at timePerUnit seconds per unit of scale, moving by velocity per second
	/// meanwhile; hideWhenScaled deactivates it at the end (a copy flying back to the scroller).
	/// </summary>
	public void ScaleTo (float scale, float timePerUnit = kScaleTime, Vector3 velocity = default(Vector3), bool hideWhenScaled = false)
	{
		scaling = true;
		targetScale = scale;
		scaleTime = timePerUnit;
		this.velocity = velocity;
		this.hideWhenScaled = hideWhenScaled;
	}

	/// <summary>A new decoration dropped on the page shows the full sprite; in the scroller, the ghost when none is left to place.</summary>
	public void CheckForNewDecorationPlaced (bool inScroller)
	{
		if (PlacedIndex < 0)
		{
			spriteRenderer.sprite = inScroller && decoration.numPlaceable <= 0 ? decoration.ghostSprite : decoration.sprite;
		}
	}

	void Awake ()
	{
		spriteRenderer = GetComponent<SpriteRenderer> ();
		baseSortingOrder = spriteRenderer.sortingOrder;
	}

	void Start ()
	{
		UIButton button = GetComponent<UIButton> ();
		button.onPressEvent.AddTarget (gameObject, "Signal_OnDecorationPressed");
		button.onReleaseEvent.AddTarget (gameObject, "Signal_OnDecorationReleased");
	}

	void OnEnable ()
	{
		PlacedIndex = -1;
		scaling = false;
		transform.localScale = Vector3.one;
	}

	void Update ()
	{
		if (!scaling)
		{
			return;
		}
		float dt = TimeManager.deltaTime;
		transform.position += velocity * dt;
		float scale = Mathf.MoveTowards (transform.localScale.x, targetScale, dt / scaleTime);
		transform.localScale = Vector3.one * scale;
		if (scale == targetScale)
		{
			scaling = false;
			if (hideWhenScaled)
			{
				gameObject.SetActive (false);
			}
		}
	}

	void Signal_OnDecorationPressed (UIButton button)
	{
		if (IsInScroller)
		{
			bookPage.OnScrollerDecorationPressed (button, this);
		}
		else
		{
			bookPage.OnPageDecorationPressed (button, this);
		}
	}

	void Signal_OnDecorationReleased (UIButton button)
	{
		bookPage.OnScrollerDecorationReleased (button);
	}
}
