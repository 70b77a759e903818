using UnityEngine;

/// <summary>
/// A radio group of the UIButtons under it: the released one becomes the active one (looks
/// Pressed, the others Normal). While this component is disabled its buttons take no input.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UIToggleButton")]
public class UIToggleButton : MonoBehaviour
{
	public UIButton firstActive;

	private UIButton[] buttons;

	private void Awake ()
	{
		buttons = GetComponentsInChildren<UIButton> (true);
		foreach (UIButton button in buttons)
		{
			button.onReleaseEvent.AddTarget (gameObject, "UIToggleButton_OnRelease");
		}
	}

	/// <summary>Makes the button the active one by firing its release signal, as a tap on it does.</summary>
	public void SetActiveButton (UIButton button)
	{
		button.Release ();
	}

	private void UIToggleButton_OnRelease (UIButton button)
	{
		foreach (UIButton b in buttons)
		{
			b.State = b == button ? UIButton.StateType.Pressed : UIButton.StateType.Normal;
		}
	}
}
