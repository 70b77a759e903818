/*
 * Sets the loading label to the localized please_wait string each time the object is enabled.
 */
using UnityEngine;

[ AddComponentMenu("TorroVex/UI/UILoadingPopup") ]
public class UILoadingPopup : MonoBehaviour {

	public UITextField  loadingText;

	void OnEnable(){
		loadingText.text = StrawberryDataLoader.Instance.GetLocaleString("please_wait");
	}

}
