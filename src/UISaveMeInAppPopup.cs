/*
 * Opens the shop on its coins category from the save-me in-app popup, pops this popup whenever the
 * active page is not InAppPage, and passes the back button on to the active page.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UISaveMeInAppPopup")]
public class UISaveMeInAppPopup : MonoBehaviour
{
    void Signal_OnShopPopup(UIPopup popup)
    {
        // Takes the first UIInAppPage, including inactive ones, so the page opens on coins.
        Manager<UIManager>.Get().GetComponentsInChildren<UIInAppPage>(true)[0].currentCategory = UIInAppPage.InAppCategories.Coins;
        UIManager.Instance.GoToPage("InAppPage");
    }

    void Update()
    {
        // Runs every frame, so PopPopup is called on each frame the active page is anything but
        // InAppPage.
        if (!UIManager.Instance.ActivePageName.Equals("InAppPage"))
        {
            UIManager.Instance.PopPopup();
        }
    }

    void OnAndroidBackButtonRelease()
    {
        // Send OnAndroidBackButtonRelease to current active page
        Manager<UIManager>.Get().ActivePage.SendMessage("OnAndroidBackButtonRelease", SendMessageOptions.DontRequireReceiver);
    }
}
