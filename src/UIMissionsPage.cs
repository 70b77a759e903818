using UnityEngine;

/// <summary>
/// The missions page: it shows the missions popup with the mission panels over it, and the
/// rewards of completed missions count up into its counter.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIMissionsPage")]
public class UIMissionsPage : MonoBehaviour
{
	public Animation counterAnim;
	public UITextField tfCounter;

	// Called when the page is shown, when the UI Manager has finished all animations
	private void OnShow(UIPage page)
	{
		counterAnim.gameObject.SetActive(false);

		// The panels are filled now and shown by the popup while it is in the stack; its enter
		// animation then starts paying the rewards.
		UIIngameMissionsPanel panels = UIRoot.Instance.ingameMissionPanels;
		panels.OnShowSaveMeFirstTime();
		panels.gameObject.SetActive(false);

		UIManager.Instance.PushPopup("MissionsPopup");
		UIManager.Instance.FrontPopup.GetComponent<UIMissionsPopup>().PlayEnteringAnimation();
	}

	private void OnHide(UIPage page)
	{
		UIManager.Instance.RemovePopupFromStack("MissionsPopup");
		UIRoot.Instance.ingameMissionPanels.DisableAll();
	}

	private void Signal_OnBackRelease(UIButton button)
	{
		UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.GoBack();
	}
}
