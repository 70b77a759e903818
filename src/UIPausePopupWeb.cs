/*
 * Runs the browser variant of the pause popup. Shop, restart and home push the warning popup and
 * hook its OK button to a confirm signal, and resume pops this popup and turns on the in-game
 * countdown. On enable it localizes the arrow-key help labels, and on show it hides the three
 * navigation buttons while a tutorial runs. Pressing Space in Update acts as resume. It has no
 * mission panels or badge pulses.
 */
using UnityEngine;

/// <summary>
/// UI pause popup for browser.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIPausePopupWeb")]
public class UIPausePopupWeb : MonoBehaviour
{
    public UIButton restartButton = null;
    public UIButton shopButton = null;
    public UIButton homeButton = null;
    public UITextField tfArrowUp = null;
    public UITextField tfArrowDown = null;
    public UITextField tfArrowSides = null;

    // --------------------------------------------------------------------
    // signals
    // --------------------------------------------------------------------

    private void Signal_OnShopButtonRelease(UIButton button)
    {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("WarningPopup");
        
        // Takes FrontPopup as the warning popup just pushed; the OK button's release target names
        // the confirming method on that popup's object.
        GameObject go = Manager<UIManager>.Get().FrontPopup.gameObject;
        UIButton okButton = go.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>();
        okButton.onReleaseEvent.AddTarget(go, "Signal_OnGoToShop");

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_shop");
        }
    }    

    private void Signal_OnRestartButtonRelease(UIButton button)
    {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("WarningPopup");        
        
        GameObject go = Manager<UIManager>.Get().FrontPopup.gameObject;
        UIButton okButton = go.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>();
        okButton.onReleaseEvent.AddTarget(go, "Signal_OnRestartGame");

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_restart_game");
        }
    }

    private void Signal_OnHomeButtonRelease(UIButton button)
    {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("WarningPopup");
        
        GameObject go = Manager<UIManager>.Get().FrontPopup.gameObject;
        UIButton okButton = go.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>();
        okButton.onReleaseEvent.AddTarget(go, "Signal_OnGoToStartPage");

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_start_page");
        }
    }

    private void Signal_OnResumeButtonRelease(UIButton button)
    {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PopPopup();

        // The active page's UIIngamePage component is used directly, so resuming expects an
        // in-game page to be underneath.
        UIIngamePage ingamePage = UIManager.Instance.ActivePage.gameObject.GetComponent<UIIngamePage>();
        ingamePage.GetCountdown().gameObject.SetActive(true);
    }

    // --------------------------------------------------------------------
    // events
    // --------------------------------------------------------------------

    private void OnEnable()
    {
        // The labels are refreshed every time the popup is enabled, so they pick up the locale
        // strings current at that moment.
        tfArrowDown.text = StrawberryDataLoader.Instance.GetLocaleString("web_arrow_down_slide");
        tfArrowUp.text = StrawberryDataLoader.Instance.GetLocaleString("web_help_arrow_up_jump");
        tfArrowSides.text = StrawberryDataLoader.Instance.GetLocaleString("web_help_arrows_move");
    }

    private void OnShow(UIPopup popup)
    {
        StrawberryTutorialManager tm = Manager<StrawberryTutorialManager>.Get();
        if (tm != null)
        {
            // Any of the three tutorial flags hides restart, shop and home, and also hides the
            // in-game tutorial. Otherwise, and whenever there is no tutorial manager, all three
            // buttons are shown again, undoing any earlier hide.
            if (tm.firstTimeTutorial || tm.ingameTutorialActive || tm.stickerTutorialActive)
            {
                restartButton.gameObject.SetActive(false);
                shopButton.gameObject.SetActive(false);
                homeButton.gameObject.SetActive(false);

                tm.HideIngameTutorial();
            }
            else
            {
                restartButton.gameObject.SetActive(true);
                shopButton.gameObject.SetActive(true);
                homeButton.gameObject.SetActive(true);
            }
        }
        else
        {
            restartButton.gameObject.SetActive(true);
            shopButton.gameObject.SetActive(true);
            homeButton.gameObject.SetActive(true);
        }
    }

    private void Awake()
    {
        // Adds 2 to every sprite and nine-slice sorting order, including inactive children, so the
        // popup draws above renderers left at their authored orders. Awake runs once, so the
        // offset is applied only once.
        SpriteRenderer[] sprites = gameObject.GetComponentsInChildren<SpriteRenderer>(true);

        for (int i = 0; i < sprites.Length; ++i)
        {
            sprites[i].sortingOrder += 2;
        }

        UINineSlice[] nineSlices = gameObject.GetComponentsInChildren<UINineSlice>(true);

        for (int i = 0; i < nineSlices.Length; ++i)
        {
            nineSlices[i].sortingOrder += 2;
            nineSlices[i].ApplyParameters();
        }
    }

    private void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding Space resumes only
        // once.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Signal_OnResumeButtonRelease(null); // Same as pressing resume button
        }
    }
}
