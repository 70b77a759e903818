/*
 * Sets fixed description and prize text on Awake, and closes itself by popping the top popup with
 * a click sound when its collect button is released.
 */
using UnityEngine;

public class UICompletePagePopup : MonoBehaviour
{
	public UITextField 		tfDescr;
	public UITextField 		tfPrizeValue;
	public SpriteRenderer 	prizeIcon;

	private void Signal_OnBtCollectRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		// direct notification from button entity 
		Debug.Log("CLOSING POPUP");
		UIManager.Instance.PopPopup();
	}

	void Awake()
	{
		tfDescr.text = "Complete page and get";
		tfPrizeValue.text = "999";
	}
};
