/*
 * Fills the credits popup's title and info text from locale strings each time it is enabled, and
 * closes it with a click from either the back button or the Android back key.
 */
using UnityEngine;

/// <summary>
/// UI parents page popup.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIParentsPagePopup")]
public class UIParentsPagePopup : MonoBehaviour
{
    public UITextField tfTitle = null;
    public UITextField tfTitleStroke = null;
    public UITextField tfInfo = null;

    private void OnEnable()
    {
        tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString("credits");
        // The stroke field gets the same text so that the outline layer matches the title.
        tfTitleStroke.text = tfTitle.text;

        tfInfo.text = StrawberryDataLoader.Instance.GetLocaleString("credits_info");
    }

    // --------------------------------------------------------------------
    // signals
    // --------------------------------------------------------------------

    private void Signal_OnBackRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        UIManager.Instance.PopPopup();
    }

    private void OnAndroidBackButtonRelease()
    {
        Signal_OnBackRelease(null); // Same as pressing back button
    }
}
