/*
 * Runs the sticker book screen: an index of decks, a deck's pages with swipe paging, decorations
 * dragged from a horizontal scroller onto the page, and a tap-for-coins sequence when a pending
 * sticker is attached. OnShow resets state and either builds the index or starts GoToDeck, which
 * builds the pages, places saved decorations and runs AttachSticker inline if a sticker is
 * pending. Update polls touches every frame: the first finger drives page swipes, the finger
 * holding a decoration button may turn the press into a drag, and the drag finger moves and drops
 * the decoration. Decoration instances are pooled per scroller template, and placed ones carry a
 * PlacedIndex of zero or more. OnHide tears down pages, pool and index elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;
using DALTETEC.Pool;
using TorroVex.Stickers;

public class UIStickerBookPage : MonoBehaviour
{
	public static bool DraggingDecoration;
	/// <summary>
	/// Static, so it is shared by every instance; OnHide clears it.
	/// </summary>
	public static bool PickingSticker = false;

	public UIButton stickerBtn;
	public UIButton backBtn;
	public UITextField tfTitle;
	
	public GameObject indexElementPrefab;
	public UIScroller indexScroller;
	public UIScroller decorationsScroller;
    public UITextField tfStickerPackNum;

	public ParticleSystem fingerParticles;

	public GameObject loadingObj;
	public GameObject pagesElementsObj;
	public GameObject indexObject;
	public GameObject decorationsObject;
	public Transform pagePlaceholder;

	public UIPageIndicators pageIndicator;
	public BoxCollider2D pageArea;
	public BoxCollider2D changePageArea;

	public Transform coins;

	public UITextField tfTap;

	public Animation pageAnimated;
	
	[NonSerialized]
	public bool isLoading = false;
    public ParticleSystem stickerTapFx;

	/// <summary>
	/// Filled by the stickers manager in OnShow; InitIndexScroller makes one index element per
	/// deck, in this order.
	/// </summary>
	protected List<Deck> decks = new List<Deck>();
	/// <summary>
	/// Every index element ever built; OnHide destroys them all immediately and empties the list.
	/// </summary>
	protected List<UIStickerIndexObject> IndexElementsList = new List<UIStickerIndexObject>();

	protected Deck currentDeck;
	
	/// <summary>
	/// Base sorting order for page elements, scroller decorations and decoration templates.
	/// </summary>
	protected int pageElementsBaseSortingOrder = 10;
	
	/// <summary>
	/// Decorations gathered from every deck in OnShow; the position in this list becomes each
	/// template's decorationIndex.
	/// </summary>
	protected List<StickerDecoration> stickerDecorations = new List<StickerDecoration>();

	/// <summary>
	/// Created once and re-initialized on every OnShow; each template in decorationsForScrollerInit
	/// keys its own set of instances.
	/// </summary>
	protected PoolCollection<UIStickerDecoration> decorationsPool = null;
	/// <summary>
	/// Set when the tracked touch begins inside changePageArea; only then can its release turn the
	/// page.
	/// </summary>
	protected bool changePageOnMouseUp = false;
	/// <summary>
	/// Screen x where the tracked touch began; the release compares against it to get swipe length
	/// and direction.
	/// </summary>
	protected float startTouchX = -10f;

	/// <summary>
	/// The instance under the finger. From the scroller it is a new pooled copy; from the page it
	/// is the placed instance itself.
	/// </summary>
	protected UIStickerDecoration draggedDecoration = null;
	protected Vector3 draggedDecorationStartPos = Vector3.zero;
	/// <summary>
	/// Finger that moves and drops draggedDecoration; -1 when nothing is dragged.
	/// </summary>
	protected int draggedDecoFingerId = -1;
	/// <summary>
	/// Screen offset from the touch to the decoration's screen position, kept so the item does not
	/// jump under the finger.
	/// </summary>
	protected Vector3 draggedDecorationOffset = Vector3.zero;
	/// <summary>
	/// fingerId of the touch driving swipes and finger particles; -1 means none is tracked and the
	/// next touch to begin takes over.
	/// </summary>
	protected int lastTouchId = -1;

	/// <summary>
	/// While set, Update pins decorationsScroller.Offset to lockScrollerOffset on every moved or
	/// stationary touch frame.
	/// </summary>
	protected bool lockScroller = false;
	protected Vector2 lockScrollerOffset;
    protected Vector2 scrollerOffsetForTutorial;
    /// <summary>
    /// While set, Update pins the scroller every frame, touches or not; EndDragDecoration clears
    /// it.
    /// </summary>
    protected bool lockScrollerForTutorial = false;

	/// <summary>
	/// Sticker waiting to be stuck. OnShow reads it to choose between the index and the sticker's
	/// own deck and page.
	/// </summary>
	protected Sticker stickerToAttach = null;

	/// <summary>
	/// A pressed decoration button not yet turned into a drag; Update checks the pressing finger's
	/// movement against it.
	/// </summary>
	protected UIButton scrollerDecoPressedBtn = null;
	protected UIStickerDecoration scrollerDecoPressed = null;
	protected Vector2 scrollerDecoPressedPos;
	protected int scrollerDecoFingerId = -1;
	protected float scrollerDecoPressedTimestamp = 0;
	/// <summary>
	/// Chooses which movement check Update applies: direction for scroller items, hold time for
	/// placed items.
	/// </summary>
	protected bool scrollerDecoFromScroller = false;
	
	/// <summary>
	/// Lets UpdateLoading stop re-enabling index elements once every deck has loaded.
	/// </summary>
	protected bool indexScrollerAllLoaded = false;
	
	protected UITextField tfCoins = null;
	protected Transform baseCoin = null;
	/// <summary>
	/// Clone of baseCoin that flies to the counter after each tap in AttachSticker; exists only
	/// while a sticker is pending.
	/// </summary>
	protected Transform movingCoin = null;
	/// <summary>
	/// Flight target; captured from baseCoin when the clone is made. AttachSticker overwrites its
	/// z.
	/// </summary>
	protected Vector3 movingCoinEndPos;
	
	/// <summary>
	/// One template per entry in stickerDecorations, never shown itself; it keys the pool and is
	/// cloned for the scroller and the page.
	/// </summary>
	protected List<UIStickerDecoration> decorationsForScrollerInit = new List<UIStickerDecoration>();
	/// <summary>
	/// The instance shown in the scroller for each template, in the same order.
	/// </summary>
	protected List<UIStickerDecoration> decorationsInScroller = new List<UIStickerDecoration>();

	/// <summary>
	/// Decorations on the current page. PlaceDecorationsOnCurrentPage recounts it, and placing or
	/// removing adjusts it by one.
	/// </summary>
	protected int decorationsCountOnPage = 0;
	/// <summary>
	/// Limit on decorations per page; at this count new ones cannot be dragged from the scroller.
	/// </summary>
	protected const int kMaxDecorationsOnPage = 10;
	/// <summary>
	/// Coin count shown during the tap sequence. OnShow seeds it from the sticker packs page and
	/// each counted tap adds one.
	/// </summary>
	protected int fakeTotalCoins = 0;

	/// <summary>
	/// Set while ChangePage animates; blocks another page change and the back and sticker pack
	/// buttons.
	/// </summary>
	protected bool isChangingPage = false;
	/// <summary>
	/// Shared material of the page-turn renderer; ChangePage fades its _TintColor alpha.
	/// </summary>
	protected Material pageMaterial;
	protected string pageClip;
	
	/// <summary>
	/// Ten coin flyers for the page-completed count-up, created in OnEnable and destroyed in
	/// OnDisable.
	/// </summary>
	protected UIRewardPage.AnimatedObject[] animatedObjs = new UIRewardPage.AnimatedObject[10];
	/// <summary>
	/// Saved decoration positions are in this transform's local space; placing converts world to
	/// local and restoring converts back.
	/// </summary>
	protected Transform centerAnchor = null;

    /// <summary>
    /// Tutorial state taken at OnShow. While set, the back and sticker buttons stay hidden, and
    /// either button's release exits to the start page.
    /// </summary>
    protected bool tutorialWasActive = false;

	public bool IsAttachingSticker()
	{
		// True only while a sticker is set and still flagged; AttachSticker clears the flag at its
		// end.
		return stickerToAttach != null && stickerToAttach.toBeAttached;
	}
	
	public int CurrentDecorationsCountOnPage()
	{
		return decorationsCountOnPage;
	}

	public int MaxDecorationsOnPage()
	{
		return kMaxDecorationsOnPage;
	}
	
	public Deck GetCurrentDeck()
	{
		return currentDeck;
	}

	/// <summary>
	/// Only stores the sticker. OnShow must run afterwards for it to matter, since it then opens
	/// the sticker's deck on the sticker's page.
	/// </summary>
	public void GoAttachSticker(Sticker sticker)
	{
		stickerToAttach = sticker;
	}
	
	/// <summary>
	/// index is the decorationIndex given in InitDecorationsScroller, i.e. the position in
	/// stickerDecorations.
	/// </summary>
	public StickerDecoration GetDecorationByIndex(int index)
	{
		return stickerDecorations[index];
	}
	
	/// <summary>
	/// Records a press on a scroller item; whether it becomes a drag is decided later in Update by
	/// CheckMovementForScrollerDecoration. Ignored while a drag or another press is pending. At the
	/// page limit it shows the limit popup and alert sound once, then refuses the press.
	/// </summary>
	public void OnScrollerDecorationPressed(UIButton button, UIStickerDecoration decoration)
	{
		if (null != draggedDecoration || null != scrollerDecoPressedBtn) return;
		
		if (CurrentDecorationsCountOnPage() >= MaxDecorationsOnPage()) {
			if (!Manager<UIManager>.Get().IsPopupInStack("NotifyDecorationsPopup")) {
				Manager<UIManager>.Get().PushPopup("NotifyDecorationsPopup");
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayAlertDecorations();
			}
			return;
		}

		// Freezes the scroller at its current offset so finger movement does not scroll it while
		// the press is being judged.
		lockScroller = true;
		lockScrollerOffset = decorationsScroller.Offset;
		decorationsScroller.OffsetVelocity = Vector2.zero;

		scrollerDecoPressedBtn = button;
		scrollerDecoPressed = decoration;
		scrollerDecoPressedPos = button.mouseOrTouchPosition;
		scrollerDecoFingerId = button.touchFingerId;
		scrollerDecoPressedTimestamp = TimeManager.time;
		scrollerDecoFromScroller = true;
	}

	/// <summary>
	/// Same bookkeeping as a scroller press, minus the limit check and scroller lock, since a
	/// placed item is moved rather than added. The flag sends Update to the hold-time check.
	/// </summary>
	public void OnPageDecorationPressed(UIButton button, UIStickerDecoration decoration)
	{
		if (null != draggedDecoration || null != scrollerDecoPressedBtn) return;

		scrollerDecoPressedBtn = button;
		scrollerDecoPressed = decoration;
		scrollerDecoPressedPos = button.mouseOrTouchPosition;
		scrollerDecoFingerId = button.touchFingerId;
		scrollerDecoPressedTimestamp = TimeManager.time;
		scrollerDecoFromScroller = false;
	}
	
	/// <summary>
	/// Unlocks the scroller on any release, but clears the press only when it comes from the
	/// recorded button. After the press became a drag, the recorded button is already null, so
	/// nothing else changes.
	/// </summary>
	public void OnScrollerDecorationReleased(UIButton button)
	{
		lockScroller = false;
		if (button != scrollerDecoPressedBtn) return;
		
		scrollerDecoPressedBtn = null;
		scrollerDecoPressed    = null;
		return;
	}
	
	/// <summary>
	/// Starts a drag. From the scroller it takes a new pooled copy at the item's position, so the
	/// scroller keeps its item, and gives it the next sorting offset for this deck and page. From
	/// the page it drags the placed instance. Both are shown at scale 1.2, and the offset keeps the
	/// touch point fixed relative to the sprite; Update adds it back each move.
	/// </summary>
	public UIStickerDecoration BeginToDragDecoration(UIButton button, UIStickerDecoration decoration, bool isFromScroller)
	{
		draggedDecoration = isFromScroller ? decorationsPool.Instantiate(decoration) : decoration;
		
		if (isFromScroller) {
			draggedDecoration.transform.position = decoration.transform.position;
			lockScroller = true;
			lockScrollerOffset = decorationsScroller.Offset;
			decorationsScroller.OffsetVelocity = Vector2.zero;
			
			draggedDecoration.SetSortingOderOffset(StrawberryStickersManager.Instance.GetNextSortingOrderOffset(currentDeck.id, currentDeck.GetPagesRoot().CurrentPageIndex()));
		}
		
		draggedDecoration.gameObject.GetComponent<SpriteRenderer>().sprite = decoration.decoration.sprite;
		draggedDecoration.ScaleTo(1.2f);

		draggedDecorationStartPos = draggedDecoration.transform.position;
		draggedDecorationOffset = UIManager.Instance.UICamera.WorldToScreenPoint(draggedDecoration.transform.position) - (Vector3)button.mouseOrTouchPosition;

		return draggedDecoration;
	}

	public bool IsDraggingDecoration()
	{
		return draggedDecoration != null;
	}

	/// <summary>
	/// Expects draggedDecoration to be set. Ending a drag during the sticker tutorial unpins the
	/// scroller and finishes the tutorial.
	/// </summary>
	public void EndDragDecoration()
	{
		draggedDecoration.ScaleTo(1.0f);
		draggedDecoration = null;
		draggedDecoFingerId = -1;

		if (Manager<StrawberryTutorialManager>.Get().stickerTutorialActive) {
			lockScrollerForTutorial = false;
			Manager<StrawberryTutorialManager>.Get().FinishStickerTutorial();
		}
	}

	private void InitMovingCoin()
	{
		// Sorting order 60 keeps the coin above the sticker, which AttachSticker raises to 59.
		movingCoin = (Transform)Instantiate(baseCoin);
		movingCoinEndPos = baseCoin.position;
		SpriteRenderer movingCoinSpriteRenderer = movingCoin.gameObject.GetComponent<SpriteRenderer>();
		movingCoinSpriteRenderer.sortingOrder = 60;
		movingCoin.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Called from OnHide only when the coin exists.
	/// </summary>
	private void DestroyMovingCoin()
	{
		Destroy(movingCoin.gameObject);
		movingCoin = null;
	}

	/// <summary>
	/// Builds one index element per deck, stacked downward by snapSpace.y: element i sits at y = -i
	/// * snapSpace.y, so the third is at -2 * snapSpace.y. Decks not done yet start disabled with
	/// no icon or name; UpdateLoading fills them in later. Each element's release is routed to
	/// Signal_OnDeckRelease by method name.
	/// </summary>
	private void InitIndexScroller()
	{
		indexScrollerAllLoaded = false;
		indexScroller.BeginAddElements();
		int i = 0;

		foreach (Deck deck in decks) {
			UIStickerIndexObject indexElem = (Instantiate(indexElementPrefab) as GameObject).GetComponent<UIStickerIndexObject>();
			indexElem.deck = deck;
			if (deck.isDone) {
				indexElem.icon.sprite = deck.icon;
				indexElem.tfName.text = StrawberryDataLoader.Instance.GetLocaleString(deck.title);
				indexElem.SetState(UIStickerIndexObject.IndexElemStates.Normal);
			} else {
				indexElem.icon.sprite = null;
				indexElem.tfName.text = string.Empty;
				indexElem.SetState(UIStickerIndexObject.IndexElemStates.Disabled);
			}

			indexElem.transform.position = indexScroller.transform.TransformPoint(new Vector3(0.0f, i * -indexScroller.snapSpace.y, 0.0f));
            IndexElementsList.Add(indexElem);
			indexScroller.AddElement(indexElem.transform, Vector3.one);

			indexElem.btElement.onReleaseEvent.AddTarget(base.gameObject, "Signal_OnDeckRelease");
			
			++i;
		}

		indexScroller.EndAddElements();
		
		// Starts at the low y end of the scroller's range, at rest, and refreshes it at once.
		indexScroller.Offset = new Vector2(0, indexScroller.OffsetRect.min.y);
		indexScroller.OffsetVelocity = Vector2.zero;
		indexScroller.UpdateScroller(0f, false);
	}
	
	/// <summary>
	/// Runs every frame from Update, but only while the index is visible. It refreshes the sticker
	/// bar of every done deck, then, until every deck has loaded, re-enables disabled elements
	/// whose decks have finished. The flag is set first and cleared by any disabled element whose
	/// deck is still loading, so the scan repeats next frame.
	/// </summary>
	private void UpdateLoading()
	{
		if (!indexObject.activeInHierarchy) {
			return;
		}

		UIStickerIndexObject[] indexObjs = indexScroller.gameObject.GetComponentsInChildren<UIStickerIndexObject>();
		foreach (UIStickerIndexObject indexObj in indexObjs) {
			if (indexObj.deck.isDone) {
				indexObj.UpdateIndexStickerBar();
			}
		}

		if (indexScrollerAllLoaded) return;
		
		indexScrollerAllLoaded = true;
		foreach (UIStickerIndexObject indexObj in indexObjs) {
			if (indexObj.GetState() == UIStickerIndexObject.IndexElemStates.Disabled) {
				if (indexObj.deck.isDone) {
					indexObj.tfName.text = StrawberryDataLoader.Instance.GetLocaleString(indexObj.deck.title);
					indexObj.SetState(UIStickerIndexObject.IndexElemStates.Normal);
					indexObj.btElement.State = UIButton.StateType.Normal;
					indexObj.icon.gameObject.SetActive(true);
					indexObj.icon.sprite = indexObj.deck.icon;
				} else {
					indexScrollerAllLoaded = false;
				}
			}
		}
	}

	/// <summary>
	/// Handed to the stickers manager as the callback of OnEnterStickersBook. The first pass builds
	/// a hidden template per decoration: a sprite, a 0.9 by 0.9 box collider, a button and layer
	/// 31. It registers each template with the pool. The second pass takes one pooled instance per
	/// template into the scroller, placed leftward by snapSpace.x per index.
	/// </summary>
	private void InitDecorationsScroller()
	{
		int decorationIndex = 0;
		foreach (StickerDecoration decoration in stickerDecorations) {
			GameObject decoGameObj = new GameObject(decoration.id, new System.Type[]{typeof(SpriteRenderer)});
			UIStickerDecoration uiDecoration = decoGameObj.AddComponent<UIStickerDecoration>();
			uiDecoration.bookPage = this;
			uiDecoration.decorationIndex = decorationIndex++;
			BoxCollider2D collider = decoGameObj.AddComponent<BoxCollider2D>();
			collider.size = new Vector2(0.9f, 0.9f);
			UIButton button = decoGameObj.AddComponent<UIButton>();
			button.resizeOffset = new RectOffset(0, 0, 0, 0);
			decoGameObj.layer = 31;
			decoGameObj.GetComponent<SpriteRenderer>().sortingOrder = pageElementsBaseSortingOrder;

			decorationsPool.RegisterInstance(uiDecoration, decoration.numOwn + 2); // with 2 extra elements in the pool just in case
			decorationsForScrollerInit.Add(uiDecoration);
		}
		
		decorationsScroller.BeginAddElements();
		
		decorationIndex = 0;
		foreach (UIStickerDecoration decoration in decorationsForScrollerInit) {
			UIStickerDecoration uiDecoration = decorationsPool.Instantiate(decoration);
			StickerDecoration decDeco = decoration.decoration;
			// A decoration with nothing left to place shows its ghost sprite and a disabled
			// button.
			bool isPlaceable = decDeco.numPlaceable > 0;
			uiDecoration.GetComponent<SpriteRenderer>().sprite = isPlaceable ? decDeco.sprite : decDeco.ghostSprite;
			uiDecoration.GetComponent<SpriteRenderer>().sortingOrder = pageElementsBaseSortingOrder;
			uiDecoration.GetComponent<UIButton>().State = isPlaceable ? UIButton.StateType.Normal : UIButton.StateType.Disabled;
			
			uiDecoration.transform.position = decorationsScroller.transform.TransformPoint(new Vector3(decorationIndex * -decorationsScroller.snapSpace.x, 0.0f, 0.0f));
			decorationsScroller.AddElement(uiDecoration.transform, Vector3.one);
			decorationsInScroller.Add(uiDecoration);
			
			++decorationIndex;
		}
		
		decorationsScroller.EndAddElements();
		
		
		// Only after EndAddElements, so the scroller's offset range covers every element.
		SetDecorationScrollerOnMaxOwned();
		
		// GoToDeck's own placement finds no templates while this list is empty, so the current
		// page is filled here if its pages already exist.
		if (currentDeck != null && currentDeck.GetPagesRoot() != null) {
			PlaceDecorationsOnCurrentPage();
		}

		StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();
		// During the sticker tutorial the scroller stays pinned until the tutorial drag ends.
		if (tutorialManager.stickerTutorialActive) {
			lockScroller = true;
			lockScrollerOffset = decorationsScroller.Offset;
			decorationsScroller.OffsetVelocity = Vector2.zero;
			lockScrollerForTutorial = true;
		}
	}
	
	/// <summary>
	/// Brings every scroller item, including inactive ones, back in step with numPlaceable after a
	/// drop may have changed it.
	/// </summary>
	private void UpdateScrollerElements()
	{
		if (null == decorationsScroller) return;
		
		UIStickerDecoration[] uiDecorations = decorationsScroller.GetComponentsInChildren<UIStickerDecoration>(true);
		foreach (UIStickerDecoration uiDecoration in uiDecorations) {
			uiDecoration.GetComponent<UIButton>().State = uiDecoration.decoration.numPlaceable > 0 ? UIButton.StateType.Normal : UIButton.StateType.Disabled;
			uiDecoration.GetComponent<SpriteRenderer>().sprite = uiDecoration.decoration.numPlaceable > 0 ? uiDecoration.decoration.sprite : uiDecoration.decoration.ghostSprite;
		}
	}
	
	/// <summary>
	/// A scroller press decides on the first movement past 0.025 inch (at 320 dpi, 8 px, compared
	/// squared as 64). Angle from up minus 90 ranges over -90 to 90; at -40 or less the swipe is
	/// within 50 degrees of straight up and starts a drag. Delta (0, 20) gives -90 and drags; (20,
	/// 0) gives 0 and only releases the scroller so it can scroll. Either way the press is cleared.
	/// </summary>
	private void CheckMovementForScrollerDecoration(Vector2 delta, int fingerId)
	{
		float minDelta = 0.025f * UIManager.screenDpi;
		minDelta *= minDelta;
		if (delta.sqrMagnitude < minDelta) return;
		
		lockScroller = false;
		float upAngle = Vector2.Angle(Vector2.up, delta) - 90.0f;
		if (upAngle <= -40.0f) {
			BeginToDragDecoration(scrollerDecoPressedBtn, scrollerDecoPressed, true);
			draggedDecoFingerId = fingerId;
			
			// Taking the last placeable copy turns the scroller item into its ghost right away;
			// UpdateScrollerElements re-syncs it on drop.
			if (scrollerDecoPressed.decoration.numPlaceable == 1) {
				scrollerDecoPressedBtn.State = UIButton.StateType.Disabled;
				scrollerDecoPressed.GetComponent<SpriteRenderer>().sprite = scrollerDecoPressed.decoration.ghostSprite;
			}
		}
		
		scrollerDecoPressedBtn = null;
		scrollerDecoPressed = null;
	}
	
	/// <summary>
	/// A placed item becomes a drag once held for 0.067 s within 0.2 inch of the press (32 px at
	/// 160 dpi). Moving farther first cancels the press. It is only checked on moved or stationary
	/// touch frames, so a finger lifted before 0.067 s never drags.
	/// </summary>
	private void CheckMovementForPageDecoration(Vector2 delta, int fingerId)
	{
		float minDelta = 0.2f * UIManager.screenDpi;
		float sqrMinDelta = minDelta * minDelta;
		float deltaTime = TimeManager.time - scrollerDecoPressedTimestamp;

		if (deltaTime >= 0.067f) {
			if (delta.sqrMagnitude <= sqrMinDelta) {
				BeginToDragDecoration(scrollerDecoPressedBtn, scrollerDecoPressed, false);
				draggedDecoFingerId = fingerId;
			}

			scrollerDecoPressedBtn = null;
			scrollerDecoPressed    = null;
		}
	}
	
	/// <summary>
	/// Settles a drop on the page area. Allowed on the page: a placed item's saved position moves,
	/// or a new item is placed, stored and counted. Otherwise (off the page, or a new item at the
	/// limit) a placed item is removed from storage and the count, and a shrinking copy is sent
	/// toward the scroller while the dragged instance goes back to the pool. The scroller lock is
	/// then released and scroller states re-synced.
	/// </summary>
	private void UpdateDraggedDecorationOnMouseUp()
	{
		if (null != draggedDecoration) {
			Vector3 draggedDecoPos = draggedDecoration.transform.position;
			bool posIsOnSticker = pageArea.OverlapPoint(draggedDecoPos);
			bool isNewDecoration = -1 == draggedDecoration.PlacedIndex;
			// Moving an already placed item is always allowed; only new items are held to
			// kMaxDecorationsOnPage.
			bool canPlaceDecoration = !isNewDecoration || decorationsCountOnPage < kMaxDecorationsOnPage;

			if (canPlaceDecoration && posIsOnSticker) {
				// Stored relative to centerAnchor so PlaceDecorationsOnCurrentPage can restore it
				// in the same place.
				Vector2 placedDecoPos = centerAnchor.InverseTransformPoint(draggedDecoration.transform.position);
				if (draggedDecoration.PlacedIndex >= 0) {
					draggedDecoration.decoration.Move(draggedDecoration.PlacedIndex, placedDecoPos);
				} else {
					draggedDecoration.CheckForNewDecorationPlaced(false);
					draggedDecoration.PlacedIndex = draggedDecoration.decoration.Place(currentDeck.id, currentDeck.GetPagesRoot().CurrentPageIndex(), placedDecoPos);
					decorationsCountOnPage++;
				}
			} else if (posIsOnSticker && !isNewDecoration) {
				draggedDecoration.transform.position = draggedDecorationStartPos;
			} else {
				if (draggedDecoration.PlacedIndex >= 0) {
                    Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShrinkingDecoration();
                    decorationsCountOnPage--;
					int draggedPlacedIndex = draggedDecoration.PlacedIndex;
					draggedDecoration.PlacedIndex = -1;
					draggedDecoration.decoration.Remove(draggedPlacedIndex);
					// Removing a placement shifts later ones of the same decoration down: with 0,
					// 1 and 2 placed and 1 removed, the one at 2 becomes 1. Every placed item then
					// re-reads its sorting offset for its index.
					foreach (UIStickerDecoration uiDecoration in decorationsForScrollerInit) {
						bool isSameId = uiDecoration.decorationIndex == draggedDecoration.decorationIndex;
						IntrusiveList<UIStickerDecoration> decorations = decorationsPool.GetActiveList(uiDecoration);
						for (UIStickerDecoration decoIt = decorations.Head; decoIt != null; decoIt = decoIt.next) {
							if (isSameId && decoIt.PlacedIndex > draggedPlacedIndex) {
								--decoIt.PlacedIndex;
							}
							if (decoIt.PlacedIndex > -1) {
								decoIt.SetSortingOderOffset(decoIt.decoration.GetSortingOrderOffset(decoIt.PlacedIndex));
							}
						}
					}
				}

				// Start the animation that puts the decoration back in the scroller	
				Vector3 decorationsScrollerElementPosition = GetDecorationsScrollerElementPositionFromId(draggedDecoration.OriginalID);
				// The copy carries the dragged sprite, scale and sorting order, so the shrink
				// starts exactly where the item was dropped.
				UIStickerDecoration fakeDecoration = decorationsPool.Instantiate(draggedDecoration.OriginalID);

				Vector3 originalPosition = draggedDecoration.transform.position;
				fakeDecoration.transform.position = originalPosition;
				Vector3 startPosition = originalPosition;

				Vector3 originalScale = draggedDecoration.transform.localScale;
				fakeDecoration.transform.localScale =  originalScale;
				Vector3 startScale = originalScale;

				SpriteRenderer fakeDecorationRdr = fakeDecoration.spriteRenderer;
				SpriteRenderer realDecorationRdr = draggedDecoration.spriteRenderer;
				fakeDecorationRdr.sprite = realDecorationRdr.sprite;
				fakeDecorationRdr.sortingOrder = realDecorationRdr.sortingOrder;
				fakeDecoration.ScaleTo(0, 0.333f / startScale.x, Vector3.up * (decorationsScrollerElementPosition.y - startPosition.y) * 3f, true);

				
				draggedDecoration.transform.position = decorationsScrollerElementPosition;
				
				// draggedDecoration is cleared here, so EndDragDecoration below only runs for
				// drops that stay on the page.
				decorationsPool.Free(draggedDecoration);
				draggedDecoration = null;
				draggedDecoFingerId = -1;
			}
			
			if (draggedDecoration != null) {
				EndDragDecoration();
			}
			
			draggedDecoration = null;
			lockScroller = false;
			UpdateScrollerElements();
		}
	}

	/// <summary>
	/// Finds the scroller item, inactive ones included, with the given OriginalID; returns the zero
	/// vector when none matches.
	/// </summary>
	private Vector3 GetDecorationsScrollerElementPositionFromId(uint id)
	{
		UIStickerDecoration[] uiDecorations = decorationsScroller.GetComponentsInChildren<UIStickerDecoration>(true);
		foreach (UIStickerDecoration uiDecoration in uiDecorations) {
			if (uiDecoration.OriginalID.Equals(id)) {
				return uiDecoration.transform.position;
			}
		}

		return Vector3.zero;
	}


	/// <summary>
	/// Runs the stick-the-sticker sequence on the current page. It finds the pending sticker's UI,
	/// shows it above the page and pops it in around its own center. Taps on the page then pay one
	/// coin each, with a coin flight and counter bump. It then restores the sticker, closes the
	/// coin panel, marks the sticker attached, and may open the page-completed popup and the drag
	/// tutorial.
	/// </summary>
	private IEnumerator AttachSticker(UIDeckPagesRoot pageRoot)
	{
		UIDeckPage page = pageRoot.pages[pageRoot.CurrentPageIndex()];
		int stickerIndex = 0;
		foreach (UIDeckSticker uiSticker in page.stickers) {
			if (uiSticker.sticker == stickerToAttach) {
				break;
			}
			++stickerIndex;
		}
		
		UIDeckSticker stickerToAttachUI = page.stickers[stickerIndex];
		stickerToAttachUI.SetMissing(false);
		SpriteRenderer stickerSpriteRndr = stickerToAttachUI.gameObject.GetComponent<SpriteRenderer>();
		int prevSortingOrder = stickerSpriteRndr.sortingOrder;
		stickerSpriteRndr.sortingOrder = 59;

		Vector3 baseScale = Vector3.one;

		Quaternion tapStartRot = tfTap.transform.localRotation;
		
		Rect stickerRect = stickerToAttach.stickerRect;
		Bounds stickerBounds = stickerSpriteRndr.sprite.bounds;
		Vector3 origin = stickerBounds.min;
		// Center of the sticker's rect inside its sprite: rect values are scaled by 0.01 and y is
		// measured down from the sprite's top. With bounds min (-1, -1), height 2 and rect center
		// (50, 30), the result is (-0.5, 0.7). A zero-width rect falls back to the bounds center.
		Vector3 center = stickerRect.width > DALTETECMath.Epsilon ?
			origin + new Vector3(stickerRect.center.x * 0.01f, stickerBounds.size.y - stickerRect.center.y * 0.01f, 0f) :
			stickerBounds.center;
		stickerToAttachUI.transform.position += Vector3.forward * 0.01f;

		Vector3 movingCoinStartPos = stickerToAttachUI.transform.TransformPoint(center);
		movingCoinStartPos.z = movingCoinEndPos.z = stickerToAttachUI.transform.position.z;

		// Temporary pivot at that center; the sticker is reparented under it so scaling the pivot
		// scales the sticker around the rect center, not its own origin.
		Transform scaleAroundCenter = new GameObject("scaleAroundCenter").GetComponent<Transform>();
		scaleAroundCenter.parent = stickerToAttachUI.transform.parent;
		scaleAroundCenter.position = movingCoinStartPos;
		scaleAroundCenter.localScale = baseScale;
		
		Vector3 prevLocalPos = stickerToAttachUI.transform.localPosition;
		Vector3 prevLocalScale = stickerToAttachUI.transform.localScale;
		Vector3 prevWorldPos = stickerToAttachUI.transform.position;
		stickerToAttachUI.transform.parent = scaleAroundCenter;
		// World position and local scale are reapplied after reparenting so the sticker does not
		// move or resize.
		stickerToAttachUI.transform.position = prevWorldPos;
		stickerToAttachUI.transform.localScale = prevLocalScale;

		if (Manager<StrawberryTutorialManager>.Get().stickerTutorialActive) {
			Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.TapToAttach, scaleAroundCenter.position, Vector3.zero);
		}

		const float animTime = 1f;
		float t = 0;
		while (t < animTime) {
			// One-second pop-in: the pivot eases from scale 2 down to 1 while the tap label
			// bounces from 0 to 1.
			scaleAroundCenter.localScale = baseScale * DALTETECEasing.EaseOutQuad(t, 2f, -1f, animTime);
			tfTap.transform.localScale = Vector3.one * DALTETECEasing.EaseOutBounce(t, 0f, 1f, animTime);
	
			t += TimeManager.deltaTime;
			yield return null;
		}
		scaleAroundCenter.localScale = baseScale;

        stickerTapFx.transform.position = scaleAroundCenter.position;

		const float tapAnimStartTime = 3f;
		bool tutActive = Manager<StrawberryTutorialManager>.Get().stickerTutorialActive;
		int coinsCounter = 0;
		t = 0;
		bool goingUp = true;
		float goingUpTime = 0f;
		// Lasts at least three seconds and, in the tutorial, until five taps have been counted.
		while (t < tapAnimStartTime || tutActive && coinsCounter < 5) {
			
			float tapScale = 1f + Mathf.Sin(t * 10f) * 0.1f;
			float tapRot = Mathf.Sin(t * 10f) * 3f;
			tfTap.transform.localScale = Vector3.one * tapScale;
			tfTap.transform.localRotation = tapStartRot * Quaternion.AngleAxis(tapRot, Vector3.forward);

			// goingUp starts true, so the first flight runs with the coin still hidden.
			// goingUpTime advances at 0.6 times real time over 0.1, so each flight takes about
			// 0.17 s, bumping the sticker to 1.1 and moving the coin from the sticker to the
			// counter.
			if (goingUp) {
				float scale = 1.1f;
				float coinPos = 1f;
				if (goingUpTime < 0.1f) {
					scale = DALTETECEasing.EaseInQuad(goingUpTime, 1f, 0.100000024f, 0.1f);
					coinPos = DALTETECEasing.EaseInOutSine(goingUpTime, 0f, 1f, 0.1f);
				} else {
					goingUp = false;
					goingUpTime = 0f;
					movingCoin.gameObject.SetActive(false);
				}
				scaleAroundCenter.localScale = baseScale * scale;
				movingCoin.position = Vector3.Lerp(movingCoinStartPos, movingCoinEndPos, coinPos);
				
				if (goingUp) {
					goingUpTime += TimeManager.deltaTime * 0.6f;
				}
			}
			
			// check if the page was tapped
			bool clickOnSticker = false;
			// Only touches that begin this frame inside pageArea count; other phases and mouse
			// input are ignored.
			int i = 0;
			int touchCount = UnityEngine.Input.touchCount;
			for(; i < touchCount; ++i) {
				Touch touch = UnityEngine.Input.GetTouch(i);
				if (touch.phase != TouchPhase.Began) {
					continue;
				}

				if (pageArea.OverlapPoint(UIManager.Instance.UICamera.ScreenToWorldPoint(touch.position))) {
					clickOnSticker = true;
					break;
				}
			}

			// Taps during a flight are not counted; each counted tap adds one coin to persistent
			// data and one to the shown counter.
			if (!goingUp && clickOnSticker) {
				++coinsCounter;
                StrawberryPersistentData.Instance.IncrementTotalCoins();
                UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayToStick();
				++fakeTotalCoins;
				tfCoins.text = fakeTotalCoins.ToString();
				baseCoin.animation.Play();
				goingUp = true;
				movingCoin.gameObject.SetActive(true);
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayRewardOneShot();
                stickerTapFx.Play();
			}

			yield return null;
		
			t += TimeManager.deltaTime;
		}

        if (StrawberryOmniataManager.Instance != null)
            StrawberryOmniataManager.Instance.TrackStickerEconomy(coinsCounter, StrawberryBonus.Type.Coin, "taptap");

		movingCoin.gameObject.SetActive(false);

        stickerTapFx.Play();
        scaleAroundCenter.localScale = baseScale;
		// Back under the original parent with the saved local position and scale, then the pivot
		// is destroyed.
		stickerToAttachUI.transform.parent = scaleAroundCenter.parent;
		stickerToAttachUI.transform.localPosition = prevLocalPos;
		stickerToAttachUI.transform.localScale = prevLocalScale;
		Destroy(scaleAroundCenter.gameObject);
		scaleAroundCenter = null;
		stickerSpriteRndr.sortingOrder = prevSortingOrder;
		
		stickerToAttachUI.transform.localScale = Vector3.one;
		
		Animation coinsAnim = coins.animation;
		coinsAnim.Rewind("stickerPackFruitsPanelExit");
		coinsAnim.Play("stickerPackFruitsPanelExit");
		coinsAnim.Sample();
		
		// The tap label shrinks over 0.5 s; Max clamps any negative bounce value to zero.
		t = 0;
		while (t < 0.5f) {
			tfTap.transform.localScale = Vector3.one * Mathf.Max(0f, DALTETECEasing.EaseInBounce(t, 1f, -1f, 0.5f));
			yield return null;
			t += TimeManager.deltaTime;
		}
		tfTap.transform.localRotation = tapStartRot;
		tfTap.gameObject.SetActive(false);

		stickerToAttach.toBeAttached = false;
		// The popup is checked here because GoToDeck skips it while a sticker is pending.
		bool pageCompleted = pageRoot.pages[pageRoot.CurrentPageIndex()].IsCompletedPage();
		if (pageCompleted && !currentDeck.PageCompletedPopupShown(pageRoot.CurrentPageIndex())) {
			Manager<UIManager>.Get().PushPopup("PageCompletedPopup");
		}
		
		if (StrawberryOmniataManager.Instance != null)
			StrawberryOmniataManager.Instance.TrackSticker(pageCompleted, stickerToAttach.id, (stickerToAttach.isSpecial ? "special" : "standard"));

		StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();
		if (tutorialManager.stickerTutorialActive) {
			// Default start is the scroller's height at x 0. Any placeable item within 5 percent
			// of Screen.width of x 0 replaces it, the last match winning. The hand then goes
			// straight down to y -1.
			Vector3 startPos = Vector3.up*decorationsScroller.transform.position.y, finalPos = Vector3.down;
			
			for (int j = 0; j < decorationsInScroller.Count; ++j) {
				if (decorationsInScroller[j].decoration.numPlaceable > 0) {
					if (decorationsInScroller[j].transform.position.x < Screen.width*0.5f*0.1f) {
						if (decorationsInScroller[j].transform.position.x > -Screen.width*0.5f*0.1f) {
							startPos = decorationsInScroller[j].transform.position;
						}
					}
				}
			}

			finalPos.x = startPos.x;
			
			tutorialManager.RemoveTutorialElements();
			tutorialManager.StartTutorialAction(StrawberryTutorialManager.TutorialActions.DragStickerDecoration, startPos, finalPos);
		}
	}
	
	/// <summary>
	/// Loads a deck's pages and shows the given page, hiding the index and both buttons meanwhile.
	/// Pages are created with a true argument unless a sticker is pending. When one is pending,
	/// AttachSticker runs inline before the buttons return, and the page-completed popup is left to
	/// it.
	/// </summary>
	private IEnumerator GoToDeck(Deck deck, int pageToGo)
	{
		isLoading = true;
		currentDeck = deck;
		loadingObj.SetActive(true);
		indexObject.SetActive(false);

		stickerBtn.gameObject.SetActive(false);
		backBtn.gameObject.SetActive(false);

		yield return StartCoroutine(currentDeck.CreatePages(stickerToAttach == null || !stickerToAttach.toBeAttached));
		UIDeckPagesRoot pageRoot = currentDeck.GetPagesRoot();
		// The page root is reset to the origin at unit scale under the placeholder.
		pageRoot.transform.parent = pagePlaceholder;
		pageRoot.transform.position = Vector3.zero;
		pageRoot.transform.localScale = Vector3.one;
		
		pageRoot.SetPagesElementsOrder(pageElementsBaseSortingOrder);
		pageRoot.GoToPage(pageToGo);

		if (stickerToAttach == null && pageRoot.pages[pageRoot.CurrentPageIndex()].IsCompletedPage() && !currentDeck.PageCompletedPopupShown(pageRoot.CurrentPageIndex())) {
			Manager<UIManager>.Get().PushPopup("PageCompletedPopup");
		}
		
		pageIndicator.InitIndicators(pageRoot.pages.Length);
		pageIndicator.SetSelected(pageRoot.CurrentPageIndex());
		
		PlaceDecorationsOnCurrentPage();
		
		loadingObj.SetActive(false);
		pagesElementsObj.SetActive(true);
		decorationsObject.SetActive(true);

		if (stickerToAttach != null && stickerToAttach.toBeAttached) {
			yield return StartCoroutine(AttachSticker(pageRoot));
		}

		// Buttons come back only when the tutorial was not active at OnShow.
		stickerBtn.gameObject.SetActive(!tutorialWasActive);
		backBtn.gameObject.SetActive(!tutorialWasActive);

		stickerBtn.State = UIButton.StateType.Normal;
		backBtn.State = UIButton.StateType.Normal;
		
		isLoading = false;
		
	}
	
	/// <summary>
	/// Drops placed decorations and pages and shows the index. Index elements are rebuilt only when
	/// the scroller's offsetNode child is missing or empty.
	/// </summary>
	private void GoToIndex()
	{
		ClearPlacedDecorations();

		if (currentDeck != null) {
			currentDeck.DestroyPages();
		}
		
		indexObject.SetActive(true);
		pagesElementsObj.SetActive(false);
		decorationsObject.SetActive(false);
		
		Transform offsetNode = indexScroller.transform.FindChild("offsetNode");
		if (null == offsetNode || offsetNode.childCount <= 0) {
			InitIndexScroller();
		}
	}
	
	/// <summary>
	/// Page changes need the deck view showing, with no load, page turn, drag or popup in progress.
	/// </summary>
	private bool CanChangePage()
	{
		if (isChangingPage || loadingObj.activeInHierarchy) return false;
		bool activeIndexObj = indexObject.activeInHierarchy;
		bool draggingDecoration = (draggedDecoration != null);
		bool noPopUpOnStack = UIManager.Instance.FrontPopup == null;
		
		return !activeIndexObj && !draggingDecoration && noPopUpOnStack && !isLoading;
	}
	
	/// <summary>
	/// True when the point lies inside any collider under the current page's object.
	/// </summary>
	private bool DecorationIsOnSticker(Vector3 dPos)
	{
		Collider2D[] pageColliders = currentDeck.GetPagesRoot().pages[currentDeck.GetPagesRoot().CurrentPageIndex()].GetComponentsInChildren<Collider2D>();
		foreach (Collider2D pc in pageColliders) {
			if (pc.OverlapPoint(dPos)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// dir 1 is the next page, -1 the previous. At a deck edge it moves to the neighbouring deck,
	/// but only if that deck exists and is done; otherwise it returns without animating. The turn
	/// lasts 0.5 s of counted time; loading another deck pauses the count because time only
	/// advances after the inner coroutine returns.
	/// </summary>
	private IEnumerator ChangePage(int dir)
	{
		int pageIndex = currentDeck.GetPagesRoot().CurrentPageIndex();
		int lastPageIndex = currentDeck.GetPagesRoot().pages.Length - 1;
		Deck nextDeck = null;

		if (dir > 0 && pageIndex == lastPageIndex) {
			nextDeck = currentDeck.next;
			if (nextDeck == null || !nextDeck.isDone) {
				yield break;
			}
		}
		if (dir < 0 && pageIndex == 0) {
			nextDeck = currentDeck.prev;
			if (nextDeck == null || !nextDeck.isDone) {
				yield break;
			}
		}
		
		isChangingPage = true;
		
		// Forward starts untinted with the clip at its start; backward starts fully tinted with
		// the clip at its end, playing in reverse.
		float alpha = dir > 0 ? 0f : 1f;
		float prevAlpha = alpha;
		float time = 0f;
		float animTime = dir > 0 ? 0f : 1f;
		float animDelta = dir > 0 ? 0f : -1f;
		pageMaterial.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, alpha));
		pageAnimated.gameObject.SetActive(true);
		pageAnimated.Play();
		pageAnimated[pageClip].speed = 0f;
		pageAnimated[pageClip].normalizedTime = animTime;
		pageAnimated.Sample();
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayPageTurn();

		while (time < 0.5f) {
			prevAlpha = alpha;
			bool switchPage = false;

			// Forward: alpha rises as time / 0.1, so the page switches near 0.1 s; animDelta
			// becomes 1, and the clip runs at 2.5 per second, reaching its end about 0.4 s later.
			// Alpha falls back to 0 between 0.4 and 0.5 s.
			if (dir > 0) {
				bool fadingIn = animDelta < 1f;
				alpha = fadingIn ?
					DALTETECEasing.EaseNone(time, 0f, 1f, 0.1f) :
					DALTETECEasing.EaseNone(Mathf.Max(0f, time - 0.4f), 1f, -1f, 0.1f);
				if (fadingIn && prevAlpha < 1f && alpha >= 1f) {
					animDelta = 1f;
					switchPage = true;
				}
			} else {
				bool fadingOut = animDelta < 0f;
				alpha = fadingOut ?
					DALTETECEasing.EaseNone(Mathf.Max(0f, time - 0.4f), 1f, -1f, 0.1f) :
					DALTETECEasing.EaseNone(time, 0f, 1f, 0.1f);
				if (fadingOut && prevAlpha >= 1f && alpha < 1f) {
					animDelta = 0f;
					switchPage = true;
				}
			}

			if (switchPage) {
				if (nextDeck == null) {
					currentDeck.GetPagesRoot().GoToNextPage(dir);
					pageIndicator.SetSelected(currentDeck.GetPagesRoot().CurrentPageIndex());
					PlaceDecorationsOnCurrentPage();
				} else {
					// Crossing into another deck drops this deck's pages and decorations, shows an
					// interstitial, and opens the new deck on its first page going forward or its
					// last going back.
					currentDeck.DestroyPages();
					ClearPlacedDecorations();
					StrawberryChartboostManager.Instance.ShowInterstitial(StrawberryChartboostManager.TriggerPoint.StickerCharTransition);
					int firstPage = dir > 0 ? 0 : nextDeck.pagesCount - 1;
					yield return StartCoroutine(GoToDeck(nextDeck, firstPage));
				}
			}

			yield return null;

			float dt = TimeManager.deltaTime;
			// The alpha is clamped only when applied, so the switch tests above see the raw value.
			pageMaterial.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, Mathf.Clamp01(alpha)));
			animTime += animDelta * (dt / 0.4f);
			pageAnimated[pageClip].normalizedTime = Mathf.Clamp01(animTime);
			time += dt;
		}

		pageAnimated.Stop();
		pageAnimated.gameObject.SetActive(false);
		isChangingPage = false;
	}

	/// <summary>
	/// Rebuilds the current page's decorations from saved data. Each template is asked for its
	/// placements on this deck and page; the array is passed by ref for reuse, and only the
	/// returned count is read. Each placement gets a pooled instance with its sorting offset, full
	/// sprite, a position mapped from centerAnchor space with z 0, and its saved index.
	/// </summary>
	private void PlaceDecorationsOnCurrentPage()
	{
		ClearPlacedDecorations();
		
		int currentPageIndex = currentDeck.GetPagesRoot().CurrentPageIndex();

		decorationsCountOnPage = 0;
		StickerDecoration.PlacedDecoration[] placedDecorations = null;
		foreach (UIStickerDecoration dc in decorationsForScrollerInit) {
			int count = dc.decoration.GetPlacedDecorations(currentDeck.id, currentPageIndex, ref placedDecorations);
			for (int i = 0; i < count; ++i) {
				UIStickerDecoration uiDecoration = decorationsPool.Instantiate(dc);
				uiDecoration.SetSortingOderOffset(placedDecorations[i].sortingOrderOffset);
				uiDecoration.GetComponent<SpriteRenderer>().sprite = uiDecoration.decoration.sprite;
				Vector3 pos = centerAnchor.TransformPoint(placedDecorations[i].position.x, placedDecorations[i].position.y, 0f);
				pos.z = 0f;
				uiDecoration.transform.position = pos;
				uiDecoration.PlacedIndex = placedDecorations[i].index;
			}
			decorationsCountOnPage+= count;
		}
	}
	
	/// <summary>
	/// Scrolls so the item with the most copies left to place is centered. The scan runs from the
	/// end with a strict comparison, so ties go to the later item: counts 3, 5, 5 pick index 2.
	/// With nothing placeable the scroller goes to the low end of its range. The result is clamped
	/// to the scroller's range.
	/// </summary>
	private void SetDecorationScrollerOnMaxOwned()
	{
		if (null == decorationsScroller) return;
		
		int maxOwnedIndex = -1;
		int maxOwnedCount = 0;
		for (int i = decorationsInScroller.Count - 1; i >= 0; --i) {
			if (maxOwnedCount < decorationsInScroller[i].decoration.numPlaceable) {
				maxOwnedCount = decorationsInScroller[i].decoration.numPlaceable;
				maxOwnedIndex = i;
			}
		}
		float newOffsetX = maxOwnedIndex >= 0 ? -decorationsScroller.transform.InverseTransformPoint(decorationsInScroller[maxOwnedIndex].transform.position).x : decorationsScroller.OffsetRect.min.x;
		newOffsetX = Mathf.Clamp(newOffsetX, decorationsScroller.OffsetRect.xMin, decorationsScroller.OffsetRect.xMax);
		decorationsScroller.Offset = new Vector2(newOffsetX, 0f);
		decorationsScroller.OffsetVelocity = Vector2.zero;
		decorationsScroller.UpdateScroller(0f, false);
	}
	
	/// <summary>
	/// Returns only placed instances (PlacedIndex above -1) to the pool, leaving the scroller's own
	/// instances. next is read before freeing, so the walk does not depend on the freed node's
	/// link.
	/// </summary>
	private void ClearPlacedDecorations()
	{
		foreach (UIStickerDecoration uiDecoration in decorationsForScrollerInit) {
			UIStickerDecoration decoIt = decorationsPool.GetActiveList(uiDecoration).Head;
			while (decoIt != null) {
				UIStickerDecoration decoration = decoIt;
				decoIt = decoIt.next;
				if (decoration.PlacedIndex > -1) {
					decorationsPool.Free(decoration);
				}
			}
		}
	}
	
	// -------------------------------------------------------------------------------------------------------------------

	private void Signal_OnBackButtonRelease(UIButton button)
	{
		// Back is ignored while loading, turning a page, dragging, or while the sticker tutorial
		// runs. Otherwise it tries in order: leave the tutorial flow for the start page; return to
		// the sticker packs page if its stack is not empty; leave the index for the start page; or
		// go from a deck's pages back to the index, dropping any pending sticker.
		if (isLoading || isChangingPage || IsDraggingDecoration() || Manager<StrawberryTutorialManager>.Get().stickerTutorialActive) return;
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		if (tutorialWasActive) {
			tutorialWasActive = false;
			if (stickerToAttach != null) {
				stickerToAttach.toBeAttached = false;
			}
			GoToIndex();

            StrawberryChartboostManager.Instance.ShowInterstitial(StrawberryChartboostManager.TriggerPoint.StickerbookToStartPage);
            Manager<UIManager>.Get().GoToPage("StartPage");
        } else if (UIRoot.Instance.GetComponentsInChildren<UIStickerPacksPage>(true)[0].StackSize > 0) {
            UIManager.Instance.GoToPage("StickerPacksPage");
        } else if (indexObject.activeInHierarchy) {
            StrawberryChartboostManager.Instance.ShowInterstitial(StrawberryChartboostManager.TriggerPoint.StickerbookToStartPage);
            Manager<UIManager>.Get().GoToPage("StartPage");
        } else {
            if (stickerToAttach != null) {
                stickerToAttach.toBeAttached = false;
            }
            stickerToAttach = null;
            GoToIndex();
        }
		// The decoration limit popup is closed whichever way the page is left.
		if (Manager<UIManager>.Get().IsPopupInStack("NotifyDecorationsPopup")) {
			Manager<UIManager>.Get().RemovePopupFromStack("NotifyDecorationsPopup");
		}
	}
	
	private void Signal_OnBtGoToStickerPacksRelease(UIButton button)
	{
		// Same guards as back. After the tutorial flow it goes to the start page; otherwise both
		// branches open the sticker packs page.
		if (isLoading || isChangingPage || IsDraggingDecoration() || Manager<StrawberryTutorialManager>.Get().stickerTutorialActive) return;

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		if (tutorialWasActive) {
			tutorialWasActive = false;
			if (stickerToAttach != null) {
				stickerToAttach.toBeAttached = false;
			}
			GoToIndex();
			Manager<UIManager>.Get().GoToPage("StartPage");
		} else if (UIRoot.Instance.GetComponentsInChildren<UIStickerPacksPage>(true)[0].StackSize > 0) {
			UIManager.Instance.GoToPage("StickerPacksPage");
		} else {
			UIManager.Instance.GoToPage("StickerPacksPage");
		}
		if (Manager<UIManager>.Get().IsPopupInStack("NotifyDecorationsPopup")) {
			Manager<UIManager>.Get().RemovePopupFromStack("NotifyDecorationsPopup");
		}
	}
	
	private void Signal_OnDeckRelease(UIButton button)
	{
		// The index tap ends the tracked touch here, so particles stop and the next touch is
		// tracked afresh.
		fingerParticles.Stop();
		lastTouchId = -1;
		
		if (isLoading) return;
		
		// The deck comes from the index element holding the released button; locked decks do
		// nothing.
		Deck deck = button.gameObject.GetComponentInParent<UIStickerIndexObject>().deck;
		if (!deck.isDone) {
			return;
		}
		
		StartCoroutine(GoToDeck(deck, 0));
	}

	// -------------------------------------------------------------------------------------------------------------------

	private void OnShow(UIPage page)
	{
        // A cloud restore is attempted only when no sticker is waiting to be attached.
        if (stickerToAttach == null) {
            StrawberryGame.Instance.TryRestoreFromCloud();
        }
        
        tutorialWasActive = Manager<StrawberryTutorialManager>.Get().stickerTutorialActive;
		// Cancels any page-completed count-up left from the last visit.
		addingIcoFlyers = false;
		stickerTapFx.Stop();
		lastTouchId = -1;
		fakeTotalCoins = Manager<UIRoot>.Get().transform.FindChild("StickerPacksPage").GetComponent<UIStickerPacksPage>().GetFakeCoins();

		loadingObj.SetActive(false);
		indexObject.SetActive(true);
		pagesElementsObj.SetActive(false);
		
		// The pool object is created once and reused; Initialize runs on every show.
		if (null == decorationsPool) decorationsPool = new PoolCollection<UIStickerDecoration>();
		decorationsPool.Initialize();
		
		StrawberryStickersManager.Instance.OnEnterStickersBook(InitDecorationsScroller);
		
		StrawberryStickersManager.Instance.GetAllDecks(decks);
		tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString("sticker_book_title");
        tfStickerPackNum.text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();
        tfStickerPackNum.transform.parent.gameObject.SetActive((StrawberryPersistentData.Instance.GetStickerPacksCount() > 0));

		stickerDecorations.Clear();
		foreach (Deck deck in decks) {
			deck.GetAllDecorations(stickerDecorations);
		}

		// With a sticker pending, the coin panel is reset by sampling its exit clip and then its
		// enter clip. The moving coin is made, and the tap label starts at scale zero for
		// AttachSticker to pop in. The sticker's own deck and page then load.
		if (stickerToAttach != null) {
			coins.gameObject.SetActive(true);

			Animation coinsAnim = coins.animation;
			coinsAnim.Rewind("stickerPackFruitsPanelExit");
			coinsAnim.Play("stickerPackFruitsPanelExit");
			coinsAnim.Sample();
			InitMovingCoin();
			coinsAnim.Rewind("stickerPackFruitsPanelEnter");
			coinsAnim.Play("stickerPackFruitsPanelEnter");
			coinsAnim.Sample();
			
			tfTap.gameObject.SetActive(true);
			tfTap.text = StrawberryDataLoader.Instance.GetLocaleString("popup_stick_the_sticker");
			tfTap.transform.localScale = UnityEngine.Vector3.zero;

			tfCoins.text = fakeTotalCoins.ToString();
			
			StartCoroutine(GoToDeck(StrawberryStickersManager.Instance.GetDeckById(stickerToAttach.deckId), stickerToAttach.pageIndex));
		} else {
			coins.gameObject.SetActive(false);
			tfTap.gameObject.SetActive(false);
			InitIndexScroller();
		}
		
		fingerParticles.gameObject.SetActive(true);
		fingerParticles.Stop();
		decorationsObject.SetActive(false);

		stickerBtn.State = UIButton.StateType.Normal;
		backBtn.State = UIButton.StateType.Normal;

		// Buttons stay hidden for the whole visit when the tutorial was active at show time.
		stickerBtn.gameObject.SetActive(!tutorialWasActive);
		backBtn.gameObject.SetActive(!tutorialWasActive);
	}
	
	private void OnHide(UIPage page)
	{
		// Tears down everything OnShow and the scroller callback built: pages, placed decorations,
		// every remaining pooled instance, the pool itself, both decoration lists and the index
		// elements.
		PickingSticker = false;

		if (currentDeck != null && currentDeck.GetPagesRoot() != null) {
			currentDeck.DestroyPages();
		}
		
		ClearPlacedDecorations();
		
		int decoScrollerDecorationsCount = decorationsForScrollerInit.Count;
		if (decoScrollerDecorationsCount > 0) {
			foreach (UIStickerDecoration uiDecoration in decorationsForScrollerInit) {
				UIStickerDecoration decoIt = decorationsPool.GetActiveList(uiDecoration).Head;
				while (decoIt != null) {
					UIStickerDecoration decoration = decoIt;
					decoIt = decoIt.next;
					// Scroller instances are detached from the scroller before going back to the
					// pool.
					if (decoration.IsInScroller) {
                        decoration.transform.parent = null;
					}
					decorationsPool.Free(decoration);
				}
			}
			decorationsPool.Destroy();
		}
		decorationsForScrollerInit.Clear();
		decorationsInScroller.Clear();
		
		StrawberryStickersManager.Instance.OnExitFromStickersBook();

		int totalElements = IndexElementsList.Count;
		for (int i = 0; i < totalElements; ++i) {
			DestroyImmediate(IndexElementsList[i].gameObject);
		}
		IndexElementsList.Clear();

		// The moving coin made in OnShow for a pending sticker is destroyed even when Back has
		// dropped that sticker since.
		if (movingCoin != null) {
			DestroyMovingCoin();
			stickerToAttach = null;
		}
    }

	/// <summary>
	/// Seconds between counter steps in the page-completed count-up.
	/// </summary>
	protected float addingIcoFlyersDt = 0.15f;

	protected Vector3 startIcoFlyersPos = Vector3.zero;
	protected Vector3 endIcoFlyersPos = Vector3.zero;
	protected float icoFlyersCountTimer = -1f;
	protected float addingIcoFlyersEndTimer = -1f;

	/// <summary>
	/// Starts the page-completed coin count-up from startValue to endValue, with coin flyers
	/// launched from startPos. The sticker button is disabled and back is hidden until Update sees
	/// the count finished for over a second with PageCompletedPopup in front. The start z is moved
	/// by -0.5 before use.
	/// </summary>
	public void StartPageCompletedCoinsAnim(Vector3 startPos, int startValue, int endValue)
	{
		coins.gameObject.SetActive (true);

		Animation coinsAnim = coins.animation;
		coinsAnim.Play("stickerPackFruitsPanelEnter");

		// All the count-up timers share this start time.
		float sTime = TimeManager.Instance.MasterSource.TotalTime;

		addingIcoFlyers = true;
		incrementIcoFlyersValue = 0;
		textTimer = sTime;
		startIcoFlyersValue = startValue;
		tfCoins.text = startIcoFlyersValue.ToString ();
		startIcoFlyersPos = startPos;
	
		endIcoFlyersValue = endValue;
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();

		startIcoFlyersPos.z -= 0.5f;

		icoFlyersCountTimer = sTime;
		addingIcoFlyersTimer = sTime;
		addingIcoFlyersEndTimer = -1f;

		stickerBtn.State = UIButton.StateType.Disabled;
		backBtn.gameObject.SetActive(false);
	}

	/// <summary>
	/// Catch-up step for the count-up, driven by the master clock. The counter advances up to 5 per
	/// tick of addingIcoFlyersDt, e.g. 20 to 33 goes 25, 30, 33 over three ticks. Until the end
	/// value, a flyer launches every 0.15 s into a free slot; with no free slot that launch is
	/// skipped and the timer still moves on. Reaching the end shows the final value, records the
	/// end time and stops the reward sound.
	/// </summary>
	private void UpdateAddingIcoFlyers()
	{	
		float sTime = TimeManager.Instance.MasterSource.TotalTime;
		
		// The count timer starts equal to the current time, so the first step comes on the next
		// tick, not on the starting frame.
		while (startIcoFlyersValue + incrementIcoFlyersValue < endIcoFlyersValue && (icoFlyersCountTimer < sTime && addingIcoFlyersEndTimer < 0f)) {
			incrementIcoFlyersValue += Mathf.Min(5, endIcoFlyersValue - (startIcoFlyersValue + incrementIcoFlyersValue));
			icoFlyersCountTimer += addingIcoFlyersDt;
		}
		
		if (startIcoFlyersValue + incrementIcoFlyersValue >= endIcoFlyersValue && addingIcoFlyersEndTimer < 0f) {
			tfCoins.text = endIcoFlyersValue.ToString ();
			addingIcoFlyersEndTimer = sTime;
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
		} else if (addingIcoFlyersEndTimer < 0f) {
			while (addingIcoFlyersTimer <= sTime) {
				UIRewardPage.AnimatedObject animObj = UIRewardPage.GetFreeAnimatedObject(animatedObjs);			
				if (animObj != null) {
					animObj.obj.SetActive(true);
					animObj.obj.transform.position = startIcoFlyersPos;
					animObj.startAnimTime = addingIcoFlyersTimer;
				}
				addingIcoFlyersTimer += 0.15f;
			}
		}
		
		// The shown number refreshes at most every 0.066 s, replaying the counter bump animation
		// at 1.25 speed each time.
		if (textTimer < sTime && addingIcoFlyersEndTimer < 0f) {
			while (textTimer <= sTime) {
				textTimer += 0.066f;
			}		
			tfCoins.text = (startIcoFlyersValue + incrementIcoFlyersValue).ToString ();
			Animation anim = coins.FindChild("Elements/money").gameObject.animation;
			anim.Play("counter_inc", PlayMode.StopAll);
			AnimationState aState = anim["counter_inc"];
			aState.speed = 1.25f;
			aState.normalizedTime = 0.0f;
		}
	}

    /// <summary>
    /// Ten flyer coins are cloned from coinIconPrefab, which Awake sets to the counter's coin
    /// before OnEnable runs. They are drawn at sorting order 120, hidden, and given startAnimTime
    /// -1.
    /// </summary>
    void OnEnable()
	{
		lockScrollerForTutorial = false;

		for (int i = 0; i < animatedObjs.Length; ++i) {
			animatedObjs[i] = new UIRewardPage.AnimatedObject();
			animatedObjs[i].obj = Instantiate(coinIconPrefab) as GameObject;
			animatedObjs[i].rndr = animatedObjs[i].obj.GetComponent<SpriteRenderer>();
			animatedObjs[i].rndr.sortingOrder = 120;
			animatedObjs[i].obj.SetActive(false);
			animatedObjs[i].obj.name = "AnimCoin_" + (i+1);
			animatedObjs[i].startAnimTime = -1f;
		}
	}
	
	void OnDisable()
	{
		// Each flyer is destroyed on disable; OnEnable makes a fresh set.
		for (int i = 0; i < animatedObjs.Length; ++i) {
			if (null == animatedObjs[i].obj) continue;
			Destroy(animatedObjs[i].obj);
		}
	}

    protected GameObject coinIconPrefab;
	protected int startIcoFlyersValue;
	protected int endIcoFlyersValue;
	protected int incrementIcoFlyersValue;
	protected float addingIcoFlyersTimer;
	protected Animation coinsAnim;
	protected Animation coinsPanelAnim;
    protected bool addingIcoFlyers;
    protected float textTimer;
	
	/// <summary>
	/// Caches the coin panel parts and centerAnchor by child path. The page-turn renderer is set to
	/// sorting order 60 and the loading renderers to 61. The turn's shared material and clip name
	/// are kept for ChangePage.
	/// </summary>
	void Awake()
	{
		tfCoins = coins.FindChild("Elements/tfCoins").GetComponent<UITextField>();
		baseCoin = coins.FindChild("Elements/money");
		centerAnchor = transform.FindChild("CenterAnchor");
		addingIcoFlyers = false;
		coinIconPrefab = baseCoin.gameObject;

		pageAnimated.gameObject.SetActive(false);
		// Only the first renderer, inactive ones included, is used for the page turn.
		Renderer pageAnimatedRenderer = pageAnimated.gameObject.GetComponentsInChildren<Renderer>(true)[0];
		pageAnimatedRenderer.sortingOrder = 60;
		pageMaterial = pageAnimatedRenderer.sharedMaterial;
		pageClip = pageAnimated.clip.name;

		Renderer[] loadingRenderers = loadingObj.gameObject.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer rndr in loadingRenderers) rndr.sortingOrder = 61;
	}
	
	/// <summary>
	/// Runs, in order, the count-up, the tutorial scroller pin, index loading, and then every
	/// touch.
	/// </summary>
	private void Update()
	{
		if (addingIcoFlyers) {
			UpdateAddingIcoFlyers();
			endIcoFlyersPos = coinIconPrefab.transform.position;
			endIcoFlyersPos.z = startIcoFlyersPos.z;
			UIRewardPage.UpdateAnimatedObject(animatedObjs, startIcoFlyersPos, endIcoFlyersPos, 0.5f);
			// The count-up is closed one second after reaching its end, and only once
			// PageCompletedPopup is in front. Back returns only when the sticker packs stack is
			// empty.
			if (addingIcoFlyersEndTimer > 0f && TimeManager.Instance.MasterSource.TotalTime - addingIcoFlyersEndTimer > 1f && UIManager.Instance.FrontPopup != null  && UIManager.Instance.FrontPopup.name.Equals("PageCompletedPopup")) {
				addingIcoFlyersEndTimer = -1f;
				addingIcoFlyers = false;
				backBtn.gameObject.SetActive (UIRoot.Instance.GetComponentsInChildren<UIStickerPacksPage>(true)[0].StackSize <= 0);
				backBtn.State = UIButton.StateType.Normal;
				stickerBtn.State = UIButton.StateType.Normal;

				UIManager.Instance.FrontPopup.gameObject.GetComponent<UIPageCompletedPopup>().OnPageCompletedEnd();

				Animation coinsAnim = coins.animation;
				coinsAnim.Rewind("stickerPackFruitsPanelExit");
				coinsAnim.Play("stickerPackFruitsPanelExit");
				coinsAnim.Sample();
			}
		}
		
		if (lockScrollerForTutorial) {
			lockScroller = true;
			decorationsScroller.Offset = lockScrollerOffset;
			decorationsScroller.OffsetVelocity = Vector2.zero;
		}

		UpdateLoading();

		for (int i = 0; i < Input.touchCount; ++i) {
			Touch touchPoint = Input.GetTouch(i);
			switch (touchPoint.phase) {
			case TouchPhase.Began:
				// Only a touch that begins while none is tracked drives swipes and particles;
				// later fingers are skipped here.
				if (-1 == lastTouchId) {
					startTouchX = touchPoint.position.x;
					Vector3 touchWPos = UIManager.Instance.UICamera.ScreenToWorldPoint(touchPoint.position);
					changePageOnMouseUp = changePageArea.OverlapPoint(touchWPos);
					fingerParticles.transform.position = touchWPos;
					fingerParticles.Play();
					lastTouchId = touchPoint.fingerId;
				}
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (touchPoint.fingerId == lastTouchId) {
					fingerParticles.transform.position = UIManager.Instance.UICamera.ScreenToWorldPoint(touchPoint.position);
				}
				// A pending press is judged by its own finger, which may differ from the tracked
				// swipe finger.
				if (null != scrollerDecoPressedBtn && touchPoint.fingerId == scrollerDecoFingerId) {
					Vector2 delta = touchPoint.position - scrollerDecoPressedPos;
					if (scrollerDecoFromScroller) {
						CheckMovementForScrollerDecoration(delta, touchPoint.fingerId);
					} else {
						CheckMovementForPageDecoration(delta, touchPoint.fingerId);
					}
				}
				if (lockScroller) {
					decorationsScroller.Offset = lockScrollerOffset;
				}
				if (null != draggedDecoration && touchPoint.fingerId == draggedDecoFingerId) {
					draggedDecoration.transform.position = UIManager.Instance.UICamera.ScreenToWorldPoint(touchPoint.position + (Vector2)draggedDecorationOffset);
				}
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				if (touchPoint.fingerId == lastTouchId) {
					float minChangePageDelta = 0.2f * UIManager.screenDpi;
					// A swipe turns the page when it started in the change-page area and spans at
					// least 0.2 inch (32 px at 160 dpi). dir is the sign of start minus end, so a
					// leftward swipe gives 1, the next page.
					if (changePageOnMouseUp && CanChangePage() && minChangePageDelta <= Mathf.Abs(startTouchX - touchPoint.position.x)) {
						changePageOnMouseUp = false;
						int dir = System.Math.Sign(startTouchX - touchPoint.position.x);
						StartCoroutine(ChangePage(dir));
					}
						
					fingerParticles.Stop();
					lastTouchId = -1;
				}
				
				// Releasing or cancelling the drag finger drops the decoration where it is.
				if (touchPoint.fingerId == draggedDecoFingerId) {
					UpdateDraggedDecorationOnMouseUp();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Pausing or quitting force-finishes the sticker tutorial.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if (paused) {

			Manager<StrawberryTutorialManager>.Get().ForceFinishStickerTutorialOnQuit();
		}
	}

	void OnApplicationQuit()
	{

		Manager<StrawberryTutorialManager>.Get().ForceFinishStickerTutorialOnQuit();
	}

	/// <summary>
	/// The device back key acts only when the on-screen back button is visible and enabled, so it
	/// is inert during loading and the count-up.
	/// </summary>
	private void OnAndroidBackButtonRelease()
	{
		if (backBtn.gameObject.activeInHierarchy && backBtn.State == UIButton.StateType.Normal) {
			Signal_OnBackButtonRelease(backBtn);
		}
	}
}
