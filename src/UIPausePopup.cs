/*
 * Runs the in-game pause popup. Most navigation buttons do not act directly: they push the warning
 * popup and hook its OK button to a named confirm signal on that popup. Resume pops this popup and
 * turns on the in-game countdown. OnShow hides the navigation buttons and mission panels during a
 * tutorial, fills mission data and sets up the notification badges. LateUpdate then updates the
 * mission rays and loops the pulse animation on the sticker book and in-app buttons by hand, using
 * UI time.
 */
using UnityEngine;

/// <summary>
/// UI pause popup.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIPausePopup")]
public class UIPausePopup : MonoBehaviour
{
    public UIButton cookbookButton = null;
    public UIButton restartButton = null;
    public UIButton inAppButton = null;
    public UIButton shopButton = null;
    public UIButton homeButton = null;
    public UIButton stickerbookButton = null;

    /// <summary>
    /// Collected in Awake from active children only, because the overload that includes inactive
    /// children is not used here; OnShow needs at least one panel, since it reaches the panels'
    /// parent through index 0.
    /// </summary>
    protected UIMissionPanel[] missionsPanels;

    /// <summary>
    /// Set in OnShow; while true, LateUpdate steps that button's pulse clip every frame.
    /// </summary>
    private bool stickerBtnHasToPulse;
    private bool inappBtnHasToPulse;

    // --------------------------------------------------------------------
    // signals
    // --------------------------------------------------------------------

    private void Signal_OnShopButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("WarningPopup");

        // FrontPopup is taken to be the warning popup just pushed. Its OK button gets a release
        // target that names a method on that popup's object, so confirming runs that method, while
        // this handler only opens the warning.
        GameObject go = Manager<UIManager>.Get().FrontPopup.gameObject;
        UIButton okButton = go.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>();
        okButton.onReleaseEvent.AddTarget(go, "Signal_OnGoToShop");

        // Tracking is skipped when the tracking manager has no instance.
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

    private void Signal_OnCakesButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("WarningPopup");

        GameObject go = Manager<UIManager>.Get().FrontPopup.gameObject;
        UIButton okButton = go.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>();
        okButton.onReleaseEvent.AddTarget(go, "Signal_OnGoToCategoriesPage");

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_categories");
        }
    }

    private void Signal_OnInAppButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("WarningPopup");

        GameObject go = Manager<UIManager>.Get().FrontPopup.gameObject;
        UIButton okButton = go.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>();
        okButton.onReleaseEvent.AddTarget(go, "Signal_OnGoToInAppPage");

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_inapp_page");
        }
    }

    private void Signal_OnStickerbookButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("WarningPopup");

        GameObject go = Manager<UIManager>.Get().FrontPopup.gameObject;
        UIButton okButton = go.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>();
        okButton.onReleaseEvent.AddTarget(go, "Signal_OnGoToInStickerBookPage");

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_go_to_inapp_page");
        }
    }

    private void Signal_OnResumeButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PopPopup();

        // Only an in-game active page gets its countdown turned on; other pages are left
        // unchanged.
        UIIngamePage ingamePage = UIManager.Instance.ActivePage.gameObject.GetComponent<UIIngamePage>();
        if (ingamePage != null)
        {
            ingamePage.GetCountdown().gameObject.SetActive(true);
        }
    }

    private void Signal_OnHelpButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("HelpPopup");
    }

    private void Signal_OnAchievementsButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryAchievements>.Get().ShowAchievements();
    }

    private void OnShow(UIPopup popup)
    {
        StrawberryTutorialManager tm = Manager<StrawberryTutorialManager>.Get();
        // A null tutorial manager counts as no tutorial, so every button stays visible.
        bool hasToHide = tm != null && (tm.firstTimeTutorial || tm.ingameTutorialActive || tm.stickerTutorialActive);

        if (hasToHide)
        {
            // The in-game tutorial is hidden while the pause popup covers it.
            tm.HideIngameTutorial();
        }

        cookbookButton.gameObject.SetActive(!hasToHide);
        restartButton.gameObject.SetActive(!hasToHide);
        shopButton.gameObject.SetActive(!hasToHide);
        inAppButton.gameObject.SetActive(!hasToHide);
        homeButton.gameObject.SetActive(!hasToHide);
        stickerbookButton.gameObject.SetActive(!hasToHide);
        // The mission panels are toggled through their shared parent, reached from the first
        // panel.
        missionsPanels[0].transform.parent.gameObject.SetActive(!hasToHide);

        Manager<UIRoot>.Get().FillMissionData(missionsPanels);

        // show sticker book and inapp buttons pulsing depending on what there's new in the store        
        int toBeUnlockedStickersCount = StrawberryPersistentData.Instance.GetStickerPacksCount();
        if (StrawberryStickersManager.Instance.HasTakenStickerLastRun())
        {
            toBeUnlockedStickersCount++;
        }
        stickerBtnHasToPulse = toBeUnlockedStickersCount > 0;
        stickerbookButton.transform.FindChild("notificationsBadge").gameObject.SetActive(stickerBtnHasToPulse);
        stickerbookButton.transform.FindChild("notificationsBadge/text").GetComponent<UITextField>().text = toBeUnlockedStickersCount.ToString();
        // rewind it
        stickerbookButton.animation["DailyBtCollectAnim"].speed = 0;
        stickerbookButton.animation.Stop();
        stickerbookButton.animation["DailyBtCollectAnim"].time = 0;
        stickerbookButton.animation.Sample();

        Manager<UIRoot>.Get().BounceInappButton(inAppButton);
        // Read after BounceInappButton, so the pulse follows whatever badge state that call leaves
        // active.
        inappBtnHasToPulse = inAppButton.transform.FindChild("notificationsBadge").gameObject.activeInHierarchy;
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

        missionsPanels = transform.GetComponentsInChildren<UIMissionPanel>();
    }

    private void LateUpdate()
    {
        for (int i = 0; i < missionsPanels.Length; ++i)
        {
            missionsPanels[i].UpdateRays();
        }

        // The UI time source drives both pulses, so they advance at that source's pace instead of
        // the Animation component's own clock.
        float timeDelta = UIManager.Instance.UITimeSource.DeltaTime;
        if (stickerBtnHasToPulse)
        {
            stickerbookButton.animation["DailyBtCollectAnim"].time += timeDelta;
            // When the time reaches the clip length it wraps to 0 and drops the overshoot: with a
            // length of 1.0, a time of 0.98 plus 0.03 gives 1.01, which restarts at 0.
            if (stickerbookButton.animation["DailyBtCollectAnim"].time >= stickerbookButton.animation["DailyBtCollectAnim"].length)
            {
                stickerbookButton.animation["DailyBtCollectAnim"].time = 0;
            }
            // Sample applies the clip at its new time, since the speed of 0 set in OnShow keeps
            // the clip from moving by itself.
            stickerbookButton.animation.Sample();
        }
        if (inappBtnHasToPulse)
        {
            // The in-app pulse uses the same manual step-and-wrap as the sticker button, driven by
            // the same UI delta.
            inAppButton.animation["DailyBtCollectAnim"].time += timeDelta;
            if (inAppButton.animation["DailyBtCollectAnim"].time >= inAppButton.animation["DailyBtCollectAnim"].length)
            {
                inAppButton.animation["DailyBtCollectAnim"].time = 0;
            }
            inAppButton.animation.Sample();
        }
    }

    private void OnAndroidBackButtonRelease()
    {
        // Passes null because the resume handler does not read its button argument.
        Signal_OnResumeButtonRelease(null); // Same as pressing resume button
    }
}
