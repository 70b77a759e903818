/*
 * Awake fills three localized texts found at fixed child paths. The back handler plays a click and
 * navigates back. The restore handler asks for in-app purchases to be restored.
 */
using UnityEngine;
/// <summary>
/// Options page: fills its localized texts and handles
/// the back, restore purchases and parents buttons.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIOptionsPage")]
public class UIOptionsPage : MonoBehaviour {
    
    #region Unity_CallBacks
    /// <summary>
    /// Unity's initialization callback.
    /// </summary>
    
    void Awake () {
        // Each child path is looked up relative to this object, and its UITextField is used
        // directly.
        UITextField tutorialText = transform.FindChild("PopupElements/TutorialText").gameObject.GetComponent<UITextField>();
        tutorialText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_tutorialoptiontext");
        
        UITextField restoreButtonText = transform.FindChild("PopupElements/RestoreButton/buttonText").gameObject.GetComponent<UITextField>();
        restoreButtonText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_restorepurchasetext");
        
        UITextField parentsButtonText = transform.FindChild("PopupElements/ForParentButton/buttonText").gameObject.GetComponent<UITextField>();
        parentsButtonText.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_forparentspagetext");
    }
    #endregion
    
    #region Callback_Methods
    private void Signal_OnBackButtonRelease(UIButton button) {

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        UIManager.Instance.GoBack();
    }
    
    private void Signal_OnRestoreButtonRelease(UIButton button) {
        
        InAppPurchase.RestorePurchases();
    }
    
    private void Signal_OnParentsButtonRelease(UIButton button) {
    }
    #endregion
}
