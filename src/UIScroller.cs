using System.Collections.Generic;
using DALTETEC.Core;
using UnityEngine;

/// <summary>
/// A list whose elements sit under its child "offsetNode", moved by Offset: a touch or the mouse
/// that starts in scrollArea and moves drags it, it keeps the release speed and slows down, then
/// eases to the nearest snap position (Offset = snap index x snapSpace on each axis whose
/// snapSpace is not 0). A tap in the area that did not drag fires onClick with its screen position.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UIScroller")]
public class UIScroller : MonoBehaviour
{
	public enum DragActions
	{
		None,
		DragScroll
	}

	private const int NoPointer = int.MinValue;
	/// <summary>Part of the speed left after one second without a finger.</summary>
	private const float Inertia = 0.05f;
	/// <summary>Below this speed (units per second) it eases to the nearest snap position.</summary>
	private const float SnapSpeed = 1f;
	private const float EaseDuration = 0.3f;

	/// <summary>The visible and touchable area, in this transform's space.</summary>
	public Rect scrollArea = new Rect (-1f, -1f, 2f, 2f);
	public DragActions xDragSets = DragActions.DragScroll;
	public DragActions yDragSets = DragActions.None;
	/// <summary>Offset between two snap positions on each axis; 0 leaves that axis free.</summary>
	public Vector2 mSnapSpace;
	public int snapStartXInterval;
	public int snapEndXInterval;
	public int snapStartYInterval;
	public int snapEndYInterval;
	/// <summary>Fired with this scroller when the nearest X snap index changes under a drag or its inertia.</summary>
	public Signal onSnapXChanged = Signal.Create<UIScroller> ();
	/// <summary>Fired with the screen position of a tap in the area.</summary>
	public Signal onClick = Signal.Create<Vector2> ();

	private Transform offsetNode;
	private readonly List<Transform> elements = new List<Transform> ();
	private Vector2 offset;
	private Vector2 velocity;
	private Rect totalArea;
	private int snapIndexX;
	private int snapIndexY;
	private bool dragging;
	private bool easing;
	private Vector2 easeFrom;
	private Vector2 easeTo;
	private float easeTime;
	private int pointerId = NoPointer;
	private Vector2 pressPosition;
	private Vector2 lastLocal;

	private Transform OffsetNode
	{
		get
		{
			if (offsetNode == null)
			{
				offsetNode = transform.FindChild ("offsetNode");
			}
			return offsetNode;
		}
	}

	public Vector2 Offset
	{
		get { return offset; }
		set { offset = value; }
	}

	public Vector2 OffsetVelocity
	{
		get { return velocity; }
		set { velocity = value; }
	}

	public Vector2 snapSpace
	{
		get { return mSnapSpace; }
		set { mSnapSpace = value; }
	}

	public Rect ScrollArea
	{
		get { return scrollArea; }
	}

	/// <summary>The area the elements cover in the offset node's space, measured by EndAddElements.</summary>
	public Rect TotalArea
	{
		get { return totalArea; }
		set { totalArea = value; }
	}

	/// <summary>
	/// The offsets allowed: between the snap interval's ends on a snapping axis, else those that
	/// keep TotalArea over scrollArea (y min shows the top of the elements, x max their left end).
	/// </summary>
	public Rect OffsetRect
	{
		get
		{
			Vector2 min, max;
			Range (mSnapSpace.x, snapStartXInterval, snapEndXInterval, scrollArea.xMax - totalArea.xMax, scrollArea.xMin - totalArea.xMin, scrollArea.xMin - totalArea.xMin, out min.x, out max.x);
			Range (mSnapSpace.y, snapStartYInterval, snapEndYInterval, scrollArea.yMax - totalArea.yMax, scrollArea.yMin - totalArea.yMin, scrollArea.yMax - totalArea.yMax, out min.y, out max.y);
			return Rect.MinMaxRect (min.x, min.y, max.x, max.y);
		}
	}

	/// <summary>Setting it jumps to that snap position.</summary>
	public int snapX
	{
		get { return snapIndexX; }
		set
		{
			snapIndexX = value;
			offset.x = value * mSnapSpace.x;
			velocity.x = 0f;
			easing = false;
		}
	}

	public int snapY
	{
		get { return snapIndexY; }
		set
		{
			snapIndexY = value;
			offset.y = value * mSnapSpace.y;
			velocity.y = 0f;
			easing = false;
		}
	}

	/// <summary>The added elements still active under the offset node.</summary>
	public int NumberOfElements
	{
		get { return elements.FindAll (e => e != null && e.parent == OffsetNode && e.gameObject.activeSelf).Count; }
	}

	public bool IsDragging
	{
		get { return dragging; }
	}

	public bool IsEasing
	{
		get { return easing; }
	}

	/// <summary>Forgets the elements added before and puts the offset back to zero.</summary>
	public void BeginAddElements ()
	{
		elements.Clear ();
		offset = velocity = Vector2.zero;
		easing = dragging = false;
		UpdateScroller (0f, false);
	}

	/// <summary>Puts the element under the offset node where it stands.</summary>
	public void AddElement (Transform element)
	{
		element.parent = OffsetNode;
		elements.Add (element);
	}

	public void AddElement (Transform element, Vector3 localScale)
	{
		AddElement (element);
		element.localScale = localScale;
	}

	/// <summary>Measures TotalArea around the active elements and their renderers.</summary>
	public void EndAddElements ()
	{
		Bounds area = new Bounds ();
		bool any = false;
		foreach (Transform e in elements)
		{
			if (e == null || !e.gameObject.activeSelf)
			{
				continue;
			}
			List<Vector3> points = new List<Vector3> { e.position };
			foreach (Renderer r in e.GetComponentsInChildren<Renderer> ())
			{
				points.Add (r.bounds.min);
				points.Add (r.bounds.max);
			}
			foreach (Vector3 p in points)
			{
				Vector3 local = OffsetNode.InverseTransformPoint (p);
				if (any)
				{
					area.Encapsulate (local);
				}
				else
				{
					area = new Bounds (local, Vector3.zero);
					any = true;
				}
			}
		}
		totalArea = Rect.MinMaxRect (area.min.x, area.min.y, area.max.x, area.max.y);
	}

	/// <summary>Sets snapX and eases the offset to it.</summary>
	public void easeToSnapX (int x)
	{
		snapIndexX = x;
		EaseTo (new Vector2 (x * mSnapSpace.x, offset.y));
	}

	/// <summary>
	/// Moves the offset by deltaTime of easing or inertia (only when move is set and no finger
	/// drags it), then places the offset node; (0, false) applies a new Offset at once.
	/// </summary>
	public void UpdateScroller (float deltaTime, bool move)
	{
		if (move && !dragging)
		{
			if (easing)
			{
				easeTime += deltaTime;
				float t = Mathf.Clamp01 (easeTime / EaseDuration);
				offset = Vector2.Lerp (easeFrom, easeTo, 1f - (1f - t) * (1f - t) * (1f - t));
				easing = t < 1f;
			}
			else
			{
				offset += velocity * deltaTime;
				velocity *= Mathf.Pow (Inertia, deltaTime);
				// Only an axis that drags or snaps is kept in OffsetRect.
				Rect r = OffsetRect;
				if ((xDragSets == DragActions.DragScroll || mSnapSpace.x != 0f) && (offset.x < r.xMin || offset.x > r.xMax))
				{
					offset.x = Mathf.Clamp (offset.x, r.xMin, r.xMax);
					velocity.x = 0f;
				}
				if ((yDragSets == DragActions.DragScroll || mSnapSpace.y != 0f) && (offset.y < r.yMin || offset.y > r.yMax))
				{
					offset.y = Mathf.Clamp (offset.y, r.yMin, r.yMax);
					velocity.y = 0f;
				}
				UpdateSnap ();
				Vector2 snapped = new Vector2 (snapIndexX * mSnapSpace.x, snapIndexY * mSnapSpace.y);
				if (mSnapSpace.x == 0f)
				{
					snapped.x = offset.x;
				}
				if (mSnapSpace.y == 0f)
				{
					snapped.y = offset.y;
				}
				if (velocity.magnitude < SnapSpeed && snapped != offset)
				{
					EaseTo (snapped);
				}
			}
		}
		Transform node = OffsetNode;
		node.localPosition = new Vector3 (offset.x, offset.y, node.localPosition.z);
	}

	private void Update ()
	{
		UpdateDrag ();
		UpdateScroller (UIManager.Instance.UITimeSource.DeltaTime, true);
	}

	private void UpdateDrag ()
	{
		UIManager ui = UIManager.Instance;
		if (ui.disableInputs || !ui.TakesInput (transform))
		{
			pointerId = NoPointer;
			dragging = false;
			return;
		}
		foreach (UIManager.Pointer p in UIManager.ReadPointers ())
		{
			Vector2 local = transform.InverseTransformPoint (ui.ScreenToWorld (p.position));
			if (pointerId == NoPointer)
			{
				if (p.phase == TouchPhase.Began && scrollArea.Contains (local))
				{
					pointerId = p.id;
					pressPosition = p.position;
					lastLocal = local;
				}
				continue;
			}
			if (p.id != pointerId)
			{
				continue;
			}
			switch (p.phase)
			{
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (!dragging && (p.position - pressPosition).magnitude > 0.05f * UIManager.screenDpi)
				{
					dragging = true;
					easing = false;
					lastLocal = local;
					ui.CancelPress (p.id);
				}
				if (dragging)
				{
					Drag (local - lastLocal, ui.UITimeSource.DeltaTime);
					lastLocal = local;
				}
				break;
			case TouchPhase.Ended:
				if (!dragging)
				{
					onClick.Invoke (p.position);
				}
				pointerId = NoPointer;
				dragging = false;
				break;
			default:
				pointerId = NoPointer;
				dragging = false;
				break;
			}
		}
	}

	private void Drag (Vector2 delta, float deltaTime)
	{
		if (xDragSets != DragActions.DragScroll)
		{
			delta.x = 0f;
		}
		if (yDragSets != DragActions.DragScroll)
		{
			delta.y = 0f;
		}
		offset += delta;
		if (deltaTime > 0f)
		{
			velocity = Vector2.Lerp (velocity, delta / deltaTime, 0.5f);
		}
		UpdateSnap ();
	}

	private void EaseTo (Vector2 target)
	{
		easeFrom = offset;
		easeTo = target;
		easeTime = 0f;
		easing = true;
		velocity = Vector2.zero;
	}

	private void UpdateSnap ()
	{
		if (mSnapSpace.y != 0f)
		{
			snapIndexY = Nearest (offset.y, mSnapSpace.y, snapStartYInterval, snapEndYInterval);
		}
		if (mSnapSpace.x != 0f)
		{
			int x = Nearest (offset.x, mSnapSpace.x, snapStartXInterval, snapEndXInterval);
			if (x != snapIndexX)
			{
				snapIndexX = x;
				onSnapXChanged.Invoke (this);
			}
		}
	}

	private static int Nearest (float offset, float space, int start, int end)
	{
		return Mathf.Clamp (Mathf.RoundToInt (offset / space), Mathf.Min (start, end), Mathf.Max (start, end));
	}

	// On a snapping axis, the snap interval's ends; else the offsets [lo, hi] that keep the
	// elements over the whole area, or only the one lining up their starts when they are shorter.
	private static void Range (float space, int start, int end, float lo, float hi, float startAligned, out float min, out float max)
	{
		if (space != 0f)
		{
			min = Mathf.Min (start * space, end * space);
			max = Mathf.Max (start * space, end * space);
		}
		else if (hi < lo)
		{
			min = max = startAligned;
		}
		else
		{
			min = lo;
			max = hi;
		}
	}
}
