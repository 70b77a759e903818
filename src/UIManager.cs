using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one page at a time and a stack of popups over it, all found by GameObject name among its
/// children; routes touches and the mouse to the UIButtons of the front popup (or of the active
/// page when no popup is up) and the back key to the front popup, else the active page.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UIManager")]
public class UIManager : Manager<UIManager>
{
	internal struct Pointer
	{
		public int id;
		public TouchPhase phase;
		public Vector2 position;
	}

	private const int MouseId = -1;
	/// <summary>Width over height of the screen the UI was laid out for.</summary>
	private const float ReferenceAspect = 640f / 960f;

	public Camera uiCamera;
	public LayerMask uiLayers = 1 << 31;
	/// <summary>While set, no button, scroller or back key takes input.</summary>
	public bool disableInputs;

	private UIPage activePage;
	private readonly List<UIPage> history = new List<UIPage> ();
	private readonly List<UIPopup> popups = new List<UIPopup> ();
	private readonly List<string> popupQueue = new List<string> ();
	private readonly Dictionary<int, UIButton> pressed = new Dictionary<int, UIButton> ();
	private readonly Collider2D[] hits = new Collider2D[16];
	private TimeSource uiTimeSource;
	private int runningCountdowns;
	private bool gamePaused;

	public static UIManager Instance
	{
		get { return Get (); }
	}

	/// <summary>Pixels per inch of the screen (160 when the device does not tell).</summary>
	public static float screenDpi
	{
		get { return Screen.dpi > 0f ? Screen.dpi : 160f; }
	}

	/// <summary>The UI clock: it keeps running while the game's clock is paused.</summary>
	public TimeSource UITimeSource
	{
		get
		{
			if (uiTimeSource == null)
			{
				uiTimeSource = TimeManager.Instance.CreateSource ();
			}
			return uiTimeSource;
		}
	}

	public Camera UICamera
	{
		get { return uiCamera; }
	}

	public UIPage ActivePage
	{
		get { return activePage; }
	}

	public string ActivePageName
	{
		get { return activePage != null ? activePage.name : ""; }
	}

	public string PreviousPageName
	{
		get { return history.Count > 0 ? history[history.Count - 1].name : ""; }
	}

	public UIPopup FrontPopup
	{
		get { return popups.Count > 0 ? popups[popups.Count - 1] : null; }
	}

	protected override void Awake ()
	{
		base.Awake ();
		foreach (UIPage page in GetComponentsInChildren<UIPage> (true))
		{
			page.gameObject.SetActive (false);
		}
		foreach (UIPopup popup in GetComponentsInChildren<UIPopup> (true))
		{
			popup.gameObject.SetActive (false);
		}
	}

	private void Start ()
	{
		if (activePage == null)
		{
			GoToPage ("StartPage");
		}
	}

	// --------------------------------------------------------------------
	// pages
	// --------------------------------------------------------------------

	/// <summary>
	/// Hides the active page (OnHide, then OnDisable) and shows the named one: the history already
	/// holds the old page and ActivePage is the new one when its OnEnable runs; OnShow comes last.
	/// Asked for the page the history ends with, it goes back there as GoBack does.
	/// </summary>
	public void GoToPage (string pageName)
	{
		UIPage page = Find<UIPage> (pageName);
		if (page == activePage)
		{
			return;
		}
		if (page == PeekPreviousPageFromStack ())
		{
			GoBack ();
			return;
		}
		if (activePage != null)
		{
			history.Add (activePage);
		}
		ShowPage (page);
	}

	/// <summary>Shows the page that the last GoToPage left, dropping it from the history.</summary>
	public void GoBack ()
	{
		UIPage page = PopPreviousPageFromStack ();
		if (page != null)
		{
			ShowPage (page);
		}
	}

	/// <summary>The page GoBack would show, or null when the history is empty.</summary>
	public UIPage PeekPreviousPageFromStack ()
	{
		return history.Count > 0 ? history[history.Count - 1] : null;
	}

	/// <summary>Drops the last page of the history without showing it.</summary>
	public UIPage PopPreviousPageFromStack ()
	{
		UIPage page = PeekPreviousPageFromStack ();
		if (page != null)
		{
			history.RemoveAt (history.Count - 1);
		}
		return page;
	}

	private void ShowPage (UIPage page)
	{
		UIPage old = activePage;
		if (old != null)
		{
			old.SendMessage ("OnHide", old, SendMessageOptions.DontRequireReceiver);
			old.gameObject.SetActive (false);
		}
		activePage = page;
		page.gameObject.SetActive (true);
		page.SendMessage ("OnShow", page, SendMessageOptions.DontRequireReceiver);
	}

	// --------------------------------------------------------------------
	// popups
	// --------------------------------------------------------------------

	/// <summary>
	/// Puts the named popup in front: it is in the stack before it activates, and the popup it
	/// covers is hidden and deactivated until it is in front again. One already in the stack is
	/// brought to the front.
	/// </summary>
	public UIPopup PushPopup (string popupName)
	{
		if (BringPopupToFront (popupName))
		{
			return FrontPopup;
		}
		UIPopup popup = Find<UIPopup> (popupName);
		HidePopup (FrontPopup);
		popups.Add (popup);
		UpdateGamePause ();
		popup.gameObject.SetActive (true);
		popup.SendMessage ("OnEnter", popup, SendMessageOptions.DontRequireReceiver);
		ShowPopup (popup);
		return popup;
	}

	/// <summary>Pushes the popup now when no popup is up, else once the stack has emptied; each call gives one showing.</summary>
	public void EnqueuePopup (string popupName)
	{
		if (popups.Count == 0)
		{
			PushPopup (popupName);
		}
		else
		{
			popupQueue.Add (popupName);
		}
	}

	/// <summary>Removes the front popup; the one under it is shown again.</summary>
	public void PopPopup ()
	{
		UIPopup popup = FrontPopup;
		if (popup != null)
		{
			RemovePopup (popup);
		}
	}

	/// <summary>Removes the named popup from wherever it is in the stack.</summary>
	public void RemovePopupFromStack (string popupName)
	{
		UIPopup popup = popups.Find (p => p.name == popupName);
		if (popup != null)
		{
			RemovePopup (popup);
		}
	}

	/// <summary>Raises a popup of the stack to the front; false when it is not in the stack.</summary>
	public bool BringPopupToFront (string popupName)
	{
		UIPopup popup = popups.Find (p => p.name == popupName);
		if (popup == null)
		{
			return false;
		}
		if (popup != FrontPopup)
		{
			HidePopup (FrontPopup);
			popups.Remove (popup);
			popups.Add (popup);
			popup.gameObject.SetActive (true);
			ShowPopup (popup);
		}
		return true;
	}

	public bool IsPopupInStack (string popupName)
	{
		return popups.Exists (p => p.name == popupName);
	}

	// The popup leaves the stack before its handlers run, so they already see the new front popup.
	private void RemovePopup (UIPopup popup)
	{
		bool wasFront = popup == FrontPopup;
		popups.Remove (popup);
		popup.onRemoveFromStack.Invoke (popup);
		HidePopup (popup);
		UpdateGamePause ();
		UIPopup front = FrontPopup;
		if (wasFront && front != null && !front.gameObject.activeSelf)
		{
			front.gameObject.SetActive (true);
			ShowPopup (front);
		}
	}

	private void ShowPopup (UIPopup popup)
	{
		popup.SendMessage ("OnShow", popup, SendMessageOptions.DontRequireReceiver);
		popup.onShow.Invoke (popup);
	}

	private void HidePopup (UIPopup popup)
	{
		if (popup != null && popup.gameObject.activeSelf)
		{
			popup.SendMessage ("OnHide", popup, SendMessageOptions.DontRequireReceiver);
			popup.gameObject.SetActive (false);
		}
	}

	// --------------------------------------------------------------------
	// game pause
	// --------------------------------------------------------------------

	// The game's clock stops while a popup marked pauseGame is in the stack or a resume countdown
	// runs, and runs again after the last of them; a pause made by someone else is left alone.
	private void UpdateGamePause ()
	{
		bool pause = runningCountdowns > 0 || popups.Exists (p => p.pauseGame);
		TimeSource master = TimeManager.Instance.MasterSource;
		if (pause && !gamePaused && !master.IsPaused)
		{
			master.Pause ();
			gamePaused = true;
		}
		else if (!pause && gamePaused)
		{
			gamePaused = false;
			master.Resume ();
		}
	}

	internal void SetCountdownRunning (bool running)
	{
		runningCountdowns += running ? 1 : -1;
		UpdateGamePause ();
	}

	// --------------------------------------------------------------------
	// input
	// --------------------------------------------------------------------

	private void Update ()
	{
		if (popups.Count == 0 && popupQueue.Count > 0)
		{
			string popupName = popupQueue[0];
			popupQueue.RemoveAt (0);
			PushPopup (popupName);
		}

		if (disableInputs)
		{
			pressed.Clear ();
			return;
		}

		if (Input.GetKeyUp (KeyCode.Escape))
		{
			Component target = FrontPopup != null ? (Component)FrontPopup : activePage;
			if (target != null)
			{
				target.SendMessage ("OnAndroidBackButtonRelease", SendMessageOptions.DontRequireReceiver);
			}
		}

		foreach (Pointer p in ReadPointers ())
		{
			UIButton button;
			switch (p.phase)
			{
			case TouchPhase.Began:
				button = GetFirstButtonUnder (p.position);
				if (button != null)
				{
					pressed[p.id] = button;
					button.Press (p.id, p.position);
				}
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (pressed.TryGetValue (p.id, out button) && button != null)
				{
					button.mouseOrTouchPosition = p.position;
				}
				break;
			case TouchPhase.Ended:
				if (pressed.TryGetValue (p.id, out button))
				{
					pressed.Remove (p.id);
					if (button != null && button == GetFirstButtonUnder (p.position))
					{
						button.mouseOrTouchPosition = p.position;
						button.Release ();
					}
				}
				break;
			default:
				pressed.Remove (p.id);
				break;
			}
		}
	}

	/// <summary>A pointer that a scroller has taken for a drag no longer releases the button it pressed.</summary>
	internal void CancelPress (int pointerId)
	{
		pressed.Remove (pointerId);
	}

	/// <summary>This frame's touches or, when there are none, the left mouse button (id MouseId).</summary>
	internal static List<Pointer> ReadPointers ()
	{
		List<Pointer> pointers = new List<Pointer> ();
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; ++i)
			{
				Touch touch = Input.GetTouch (i);
				pointers.Add (new Pointer { id = touch.fingerId, phase = touch.phase, position = touch.position });
			}
			return pointers;
		}
		Vector2 mouse = Input.mousePosition;
		if (Input.GetMouseButtonDown (0))
		{
			pointers.Add (new Pointer { id = MouseId, phase = TouchPhase.Began, position = mouse });
		}
		else if (Input.GetMouseButton (0))
		{
			pointers.Add (new Pointer { id = MouseId, phase = TouchPhase.Moved, position = mouse });
		}
		if (Input.GetMouseButtonUp (0))
		{
			pointers.Add (new Pointer { id = MouseId, phase = TouchPhase.Ended, position = mouse });
		}
		return pointers;
	}

	/// <summary>
	/// Whether what lies under this transform takes input now: the front popup's children, or,
	/// with no popup up, the active page's and those outside every page and popup. A popup with
	/// no button of its own (a notification, SaveMeInAppPopup) leaves the active page's taking it.
	/// </summary>
	public bool TakesInput (Transform t)
	{
		for (; t != null; t = t.parent)
		{
			UIPopup popup = t.GetComponent<UIPopup> ();
			if (popup != null)
			{
				return popup == FrontPopup;
			}
			UIPage page = t.GetComponent<UIPage> ();
			if (page != null)
			{
				return page == activePage && (popups.Count == 0 || FrontPopup.GetComponentInChildren<UIButton> () == null);
			}
		}
		return popups.Count == 0;
	}

	internal Vector2 ScreenToWorld (Vector2 screenPos)
	{
		return uiCamera.ScreenToWorldPoint (new Vector3 (screenPos.x, screenPos.y, 0f));
	}

	/// <summary>
	/// The front-most button that takes input under a screen point, or null: the deepest in the
	/// hierarchy, then the nearest to the camera.
	/// </summary>
	public UIButton GetFirstButtonUnder (Vector2 screenPos)
	{
		UIButton best = null;
		int bestDepth = -1;
		int count = Physics2D.OverlapPointNonAlloc (ScreenToWorld (screenPos), hits, uiLayers);
		for (int i = 0; i < count; ++i)
		{
			UIButton button = hits[i].GetComponent<UIButton> ();
			if (button == null || !button.TakesInput ())
			{
				continue;
			}
			int depth = 0;
			for (Transform t = button.transform.parent; t != null; t = t.parent)
			{
				++depth;
			}
			if (depth > bestDepth || (depth == bestDepth && button.transform.position.z < best.transform.position.z))
			{
				best = button;
				bestDepth = depth;
			}
		}
		return best;
	}

	public bool IsButtonUnder (Vector2 screenPos)
	{
		return GetFirstButtonUnder (screenPos) != null;
	}

	// --------------------------------------------------------------------
	// layout
	// --------------------------------------------------------------------

	/// <summary>
	/// The scale that keeps a UI element laid out for the reference aspect fitting this screen. The
	/// UI camera keeps the height, so the factors follow the aspect ratio against the reference.
	/// </summary>
	public Vector3 GetScaling (UILayoutAndScaling.ScalingType type)
	{
		float aspect = (float)Screen.width / Screen.height / ReferenceAspect;
		float s;
		switch (type)
		{
		case UILayoutAndScaling.ScalingType.Stretch:
			return new Vector3 (aspect, 1f, 1f);
		case UILayoutAndScaling.ScalingType.Banners:
		case UILayoutAndScaling.ScalingType.Both:
			s = aspect;
			break;
		case UILayoutAndScaling.ScalingType.Balance:
			s = Mathf.Sqrt (aspect);
			break;
		default:
			s = Mathf.Min (aspect, 1f);
			break;
		}
		return new Vector3 (s, s, 1f);
	}

	/// <summary>GetScaling expressed in the space of a parent with this lossy scale.</summary>
	public Vector3 GetScaling (Vector3 lossyScale, UILayoutAndScaling.ScalingType type)
	{
		Vector3 s = GetScaling (type);
		return new Vector3 (s.x / lossyScale.x, s.y / lossyScale.y, s.z / lossyScale.z);
	}

	private T Find<T> (string objectName) where T : Component
	{
		return System.Array.Find (GetComponentsInChildren<T> (true), c => c.name == objectName);
	}
}
