using UnityEngine;

//With this class, when the app wants to sell coins, the popup shows up and the user can 
//buy coins going to the InAppPage by pressing the InAppButton
//Close and blockButton go to de the previous state if the user presses one of them.

[AddComponentMenu("TorroVex/UI/UIGoToInAppPopup")]
public class UIGoToInAppPopup : MonoBehaviour
{
	public	UIButton	inAppButton;
	public	UIButton	resumeButton;
	
	private UIManager uiManager;
	private UIRoot uiRoot;
	/// <summary>
	/// Static, so the category must be set before the popup opens and stays set for later openings.
	/// </summary>
	public static UIInAppPage.InAppCategories categoryToGo;
	
	/// <summary>
	/// Cached on enable, so the close and in-app handlers need the popup to have been enabled
	/// first.
	/// </summary>
	private void OnEnable(){
		uiManager = UIManager.Instance;
		uiRoot = UIRoot.Instance;
	}
	
	void Signal_OnCloseRelease( UIButton button ) {
		uiRoot.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		uiManager.PopPopup();
	}
		
	void Signal_OnBlockButtonRelease( UIButton button ) {
		UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PopPopup();
	}
		
	void Signal_OnInAppRelease( UIButton button ) {		
		uiRoot.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		uiManager.PopPopup();		
		// Takes the first in-app page, including an inactive one, so the category is set before
		// the page is shown.
		UIInAppPage inAppPage = UIManager.Instance.GetComponentsInChildren<UIInAppPage>(true)[0];
		inAppPage.currentCategory = categoryToGo;
		
		uiManager.GoToPage("InAppPage");
	}

	private void OnAndroidBackButtonRelease(){
		Signal_OnCloseRelease(null);
	}

}
