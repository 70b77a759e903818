/*
 * Help popup that fills its title and control hints with localized strings each time it is shown.
 * Its resume button closes it.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIHelpPopup")]
public class UIHelpPopup : MonoBehaviour
{
	public	UIButton	closeButton;
	public	UITextField	tfTitle;
	public  UITextField	tfJump;
	public	UITextField	tfSlide;
	public	UITextField	tfMoveDirections;
	void OnEnable () {
		tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString( "web_help" );
		tfJump.text = StrawberryDataLoader.Instance.GetLocaleString("web_help_arrow_up_jump");
		tfSlide.text = StrawberryDataLoader.Instance.GetLocaleString("web_arrow_down_slide");
		tfMoveDirections.text = StrawberryDataLoader.Instance.GetLocaleString("web_help_arrows_move");
	}
	void Signal_OnResumeButtonRelease( UIButton button ) {
		UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PopPopup();
	}
	
	void Awake () {
		// Raises every child sprite's sorting order by two, inactive ones included.
		SpriteRenderer[] sprites = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
		foreach(SpriteRenderer r in sprites) {
			r.sortingOrder += 2;
		}
		UINineSlice[] nineSlices = gameObject.GetComponentsInChildren<UINineSlice>(true);
		foreach(UINineSlice n in nineSlices) {
			// Nine-slices also move up by two, and ApplyParameters applies the new order.
			n.sortingOrder += 2;
			n.ApplyParameters();
		}
	
	}
}
