using DALTETEC.Core;
using UnityEngine;

/// <summary>
/// The resume countdown: activating it stops the game's clock and counts three seconds down on
/// the UI clock; then it deactivates, the game's clock runs again and onCountdownEnd fires.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UICountdown")]
public class UICountdown : MonoBehaviour
{
	private const float Duration = 3f;

	/// <summary>Shows the whole seconds left.</summary>
	public UITextField textField;
	public Signal onCountdownEnd = Signal.Create<UICountdown> ();

	private float startTime;

	private void OnEnable ()
	{
		UIManager ui = UIManager.Instance;
		startTime = ui.UITimeSource.TotalTime;
		ui.SetCountdownRunning (true);
		Update ();
	}

	private void OnDisable ()
	{
		// Also runs when the scene is torn down, after the managers may be gone.
		UIManager ui = UIManager.Instance;
		if (ui != null && TimeManager.Instance != null)
		{
			ui.SetCountdownRunning (false);
		}
	}

	private void Update ()
	{
		float left = Duration - (UIManager.Instance.UITimeSource.TotalTime - startTime);
		if (left > 0f)
		{
			textField.text = Mathf.CeilToInt (left).ToString ();
			return;
		}
		gameObject.SetActive (false);
		onCountdownEnd.Invoke (this);
	}
}
