using UnityEngine;

//With this class, when the user wants to sell a cake, the popup shows up and the user can 
//sell cakes going to the ShopPage by pressing the ShopButton
//Close and blockButton go to de the previous state if the user presses one of them.

[AddComponentMenu("TorroVex/UI/UIGoToShopPopup")]
public class UIGoToShopPopup : MonoBehaviour
{
	
	// private:
	private UIManager uiManager;
	private UIRoot uiRoot;
	private UIShopPage.ShopType nextShopType;
	
	void OnEnable(){
		uiManager = UIManager.Instance;
		uiRoot = UIRoot.Instance;
		//This button when you pop up
		UIButton shopButton = transform.FindChild("PopupElements/ShopButton").GetComponent<UIButton>();
		//It's necessary to make a explicit reset to this button to put it in the correct mode
		shopButton.State = UIButton.StateType.Normal;
		
	}
	
	// public:
	public void SetNextShopType(UIShopPage.ShopType type) { nextShopType = type; }
	
	void Signal_OnCloseRelease( UIButton button ) {
		uiRoot.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		uiManager.PopPopup();
	}
		
	void Signal_OnBlockButtonRelease( UIButton button ) {
		UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.PopPopup();
	}
		
	void Signal_OnShopRelease( UIButton button ) {
		uiRoot.GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		// Stored before changing page so that the shop page can read which type to open.
		UIDatas.instance.wantedShopPage = nextShopType;
		
		uiManager.PopPopup();	
		uiManager.GoToPage("ShopPage");
	}

	private void OnAndroidBackButtonRelease(){
		Signal_OnCloseRelease(null);
	}
}
