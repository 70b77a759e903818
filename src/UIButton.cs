using DALTETEC.Core;
using UnityEngine;

/// <summary>
/// A button hit-tested on its 2D collider by the UIManager: a touch or mouse press on it fires
/// onPressEvent, the release over it fires onReleaseEvent; both pass the button.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UIButton")]
public class UIButton : MonoBehaviour
{
	/// <summary>Only Disabled (alias Disable) stops input; the other names are looks of an enabled button.</summary>
	public enum StateType
	{
		Normal,
		Pressed,
		Disabled,
		Enabled = Normal,
		Default = Normal,
		Auto = Normal,
		Disable = Disabled
	}

	public Signal onPressEvent = Signal.Create<UIButton> ();
	public Signal onReleaseEvent = Signal.Create<UIButton> ();
	/// <summary>Pixels added around the collider at start (left, right, top, bottom).</summary>
	public RectOffset resizeOffset = new RectOffset ();
	/// <summary>Screen position of the pointer that pressed the button, followed until release.</summary>
	public Vector2 mouseOrTouchPosition;
	/// <summary>Finger that pressed the button (-1 for the mouse).</summary>
	public int touchFingerId = -1;

	[SerializeField]
	private StateType state = StateType.Normal;

	public StateType State
	{
		get { return state; }
		set { state = value; }
	}

	private void Start ()
	{
		if (resizeOffset.horizontal == 0 && resizeOffset.vertical == 0)
		{
			return;
		}
		BoxCollider2D box = GetComponent<BoxCollider2D> ();
		Camera cam = UIManager.Instance.UICamera;
		// World units per pixel, taken into the collider's local scale.
		float unit = (cam.ScreenToWorldPoint (Vector3.right) - cam.ScreenToWorldPoint (Vector3.zero)).magnitude;
		Vector3 scale = transform.lossyScale;
		box.size += new Vector2 (resizeOffset.horizontal * unit / scale.x, resizeOffset.vertical * unit / scale.y);
		box.offset += new Vector2 ((resizeOffset.right - resizeOffset.left) * 0.5f * unit / scale.x, (resizeOffset.top - resizeOffset.bottom) * 0.5f * unit / scale.y);
	}

	internal bool TakesInput ()
	{
		if (!enabled || state == StateType.Disabled)
		{
			return false;
		}
		UIToggleButton toggle = GetComponentInParent<UIToggleButton> ();
		return (toggle == null || toggle.enabled) && UIManager.Instance.TakesInput (transform);
	}

	internal void Press (int pointerId, Vector2 position)
	{
		touchFingerId = pointerId;
		mouseOrTouchPosition = position;
		onPressEvent.Invoke (this);
	}

	/// <summary>Fires the release signal, as a release over the button does.</summary>
	public void Release ()
	{
		onReleaseEvent.Invoke (this);
	}
}
