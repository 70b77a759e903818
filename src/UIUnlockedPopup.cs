/*
 * Popup component with two handlers. Close plays a click and pops the popup stack; cookbook does
 * the same and then goes to CookCategoriesPage. The Android back button calls close with a null
 * button, which that handler never reads.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIUnlockedPopup")]
public class UIUnlockedPopup : MonoBehaviour 
{
    public UIButton cakeButton;
    public UIButton resumeButton;

	void OnEnable() 
	{
	}

	private void Signal_OnCloseRelease(UIButton button) 
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<UIManager>.Get().PopPopup();
	}

	private void Signal_OnCookbookRelease(UIButton button) 
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().GoToPage("CookCategoriesPage");
	}
	
	
	void OnAndroidBackButtonRelease() 
	{
		Signal_OnCloseRelease(null);
	}
}
