using UnityEngine;

//With this class, when the tutorial ends, the user is sent back 
//to the start page if he/she presses one of the popup buttons.

[AddComponentMenu("TorroVex/UI/UIEndTutorialPopup")]
public class UIEndTutorialPopup : MonoBehaviour
{
	public UITextField tfTitle;
	public UITextField tfDescription;
	
	private void OnEnter( UIPopup popup ) {
		tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString("recipe_sell_awesome");
		tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("popup_end_tutorial_description");
	}

	private void OnAndroidBackButtonRelease() {
		Signal_OnCloseRelease(null);
	}
	
	private void Signal_OnCloseRelease( UIButton button ) {
		UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		UIManager uiManager= UIManager.Instance;
		uiManager.PopPopup();
				
		// Clears every stored previous page so that going back from the start page cannot return
		// into the finished tutorial.
		while(uiManager.PeekPreviousPageFromStack() != null) { // This function return null if there is not a stack
			uiManager.PopPreviousPageFromStack();
		}
		
		// The page change comes last, after the popup and the page stack are both cleared.
		uiManager.GoToPage("StartPage");		
	}
	
	/// <summary>
	/// Same behaviour as the close button: pressing the area behind the popup also ends the
	/// tutorial and leads to the start page.
	/// </summary>
	void Signal_OnBlockButtonRelease( UIButton button ) {
		UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		UIManager uiManager = UIManager.Instance;
		uiManager.PopPopup();

		
		while(uiManager.PeekPreviousPageFromStack() != null) { // This function return null if there is not a stack
			uiManager.PopPreviousPageFromStack();
		}
		
		uiManager.GoToPage("StartPage");
	}
	
}
