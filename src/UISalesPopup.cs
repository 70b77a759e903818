/*
 * Sets up a sale popup as either a big or small sale and handles its buttons; every dismissal,
 * including the back button, plays a click and pops the popup, and the shop button then opens the
 * in-app page.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UISalesPopup")]
public class UISalesPopup : MonoBehaviour
{
	public UITextField tfText;

	public GameObject bigSalesIcon;

	public GameObject smallSalesIcon;

	public void InitPopup(bool bigSale)
	{
		tfText.text = StrawberryDataLoader.Instance.GetLocaleString((!bigSale) ? "popup_special_offer_sale" : "popup_special_offer_big_sale");
		// Exactly one of the two icons is shown, matching the text chosen above.
		bigSalesIcon.SetActive(bigSale);
		smallSalesIcon.SetActive(!bigSale);
	}

	private void OnShow(UIPopup popup)
	{
		// Clears the stored "sop" flag as soon as the popup is displayed.
		EncryptedPlayerPrefs.SetBool("sop", false);
	}

	private void Signal_OnCloseRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<UIManager>.Get().PopPopup();
	}

	private void Signal_OnBlockButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<UIManager>.Get().PopPopup();
	}

	private void Signal_OnShopRelease(UIButton button)
	{
		UIManager uiManager = Manager<UIManager>.Get();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		uiManager.PopPopup();
		uiManager.GoToPage("InAppPage");
	}

	private void OnAndroidBackButtonRelease()
	{
		Signal_OnCloseRelease(null);
	}
}
