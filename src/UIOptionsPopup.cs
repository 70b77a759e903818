/*
 * Drives the options popup: each time it is enabled it localizes its labels and redraws the music,
 * sound and tutorial icon pairs from the sound and tutorial managers. Each button signal plays a
 * click before acting. The icon objects are found once in Awake by hierarchy path, so OnEnable and
 * the toggle handlers depend on Awake having run first. The toggles flip the shared manager flags
 * and redraw the matching icon pair, while close, block and the Android back key pop the popup.
 */
using UnityEngine;

/// <summary>
/// UI options popup.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIOptionsPopup")]
public class UIOptionsPopup : MonoBehaviour
{
    /// <summary>
    /// Assigned on the component and written in OnEnable, so both fields must be set before the
    /// popup is enabled.
    /// </summary>
    public UITextField tutorialText = null;
    public UITextField versionText = null;

    protected GameObject musicOnIco = null;
    protected GameObject musicOffIco = null;
    protected GameObject soundsOnIco = null;
    protected GameObject soundsOffIco = null;
    protected GameObject tutorialNoIco = null;
    protected GameObject tutorialYesIco = null;
    /// <summary>
    /// Local copy of the combined tutorial state, read from the manager in OnEnable and flipped by
    /// the tutorial button, which then writes it back to the manager rather than rereading the
    /// manager.
    /// </summary>
    protected bool tutorialActive = false;

    private void Awake()
    {
        // Each path must exist under this object: FindChild returns null for a missing child, and
        // reading gameObject from that null then throws during Awake.
        musicOnIco = transform.FindChild("PopupElements/MusicsButton/icon_music").gameObject;
        musicOffIco = transform.FindChild("PopupElements/MusicsButton/icon_music_off").gameObject;
        soundsOnIco = transform.FindChild("PopupElements/SoundsButton/icon_sound_on").gameObject;
        soundsOffIco = transform.FindChild("PopupElements/SoundsButton/icon_sound_off").gameObject;
        tutorialNoIco = transform.FindChild("PopupElements/TutorialButton/icon_tutorial_no").gameObject;
        tutorialYesIco = transform.FindChild("PopupElements/TutorialButton/icon_tutorial_yes").gameObject;
    }

    private void OnEnable()
    {
        tutorialText.text = StrawberryDataLoader.Instance.GetLocaleString("popup_options_tutorialoptiontext");

        // The restore button is optional, and its label is localized only when the path resolves;
        // the parents button below has no such check, so its path must exist.
        Transform restoreTransformTmp = transform.FindChild("PopupElements/RestoreButton/buttonText");
        if (restoreTransformTmp != null)
        {
            UITextField restoreTextUI = restoreTransformTmp.gameObject.GetComponent<UITextField>();
            restoreTextUI.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_restorepurchasetext");
        }

        UITextField forParentButTextUI = transform.FindChild("PopupElements/ForParentButton/buttonText").gameObject.GetComponent<UITextField>();
        forParentButTextUI.text = StrawberryDataLoader.Instance.GetLocaleString("optionscreen_forparentspagetext");
        
        // Each on/off pair is set to opposite states, so exactly one icon of the pair shows.
        musicOnIco.SetActive(SoundsManager.Instance.MusicActive);
        musicOffIco.SetActive(!SoundsManager.Instance.MusicActive);

        soundsOnIco.SetActive(SoundsManager.Instance.SoundsActive);
        soundsOffIco.SetActive(!SoundsManager.Instance.SoundsActive);

        // The tutorial counts as on when either flag is set; for example, cooklab on and ingame
        // off shows the yes icon.
        tutorialActive = Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive || Manager<StrawberryTutorialManager>.Get().ingameTutorialActive;
        tutorialNoIco.SetActive(!tutorialActive);
        tutorialYesIco.SetActive(tutorialActive);

        // always show version
        versionText.gameObject.SetActive(true);
        // The label reads as the localized word, a space, and then the version name reported by
        // AndroidUtils.
        versionText.text = StrawberryDataLoader.Instance.GetLocaleString("version").ToString() + " " + AndroidUtils.GetVersionName();
    }

    // --------------------------------------------------------------------
    // signals
    // --------------------------------------------------------------------

    private void Signal_OnCloseButtonRelease(UIButton button)
    {
        // Closing pops this popup and then requests an interstitial for the options-to-start-page
        // trigger point.
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PopPopup();
        StrawberryChartboostManager.Instance.ShowInterstitial(StrawberryChartboostManager.TriggerPoint.OptionsToStartPage);
    }

    private void Signal_OnBlockButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        // Same as closing but without the interstitial request.
        Manager<UIManager>.Get().PopPopup();
    }

    private void Signal_OnSoundsButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        // The flag is flipped through the manager and the icons are then read back from it, so
        // they show whatever value the manager ends up keeping.
        SoundsManager.Instance.SoundsActive = !SoundsManager.Instance.SoundsActive;
        soundsOnIco.SetActive(SoundsManager.Instance.SoundsActive);
        soundsOffIco.SetActive(!SoundsManager.Instance.SoundsActive);
    }

    private void Signal_OnMusicsButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        // Same flip-then-redraw pattern as the sounds toggle, applied to the music flag and its
        // icon pair.
        SoundsManager.Instance.MusicActive = !SoundsManager.Instance.MusicActive;
        musicOnIco.SetActive(SoundsManager.Instance.MusicActive);
        musicOffIco.SetActive(!SoundsManager.Instance.MusicActive);
    }

    private void Signal_OnInfoButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        const string id = "com.norronor.berryrush.BerryRushActivity";
        // Calls a static method on an Android Java class to open an HTML dialog for a fixed
        // information page; the using block disposes the Java class handle afterwards.
        using (AndroidJavaClass jc = new AndroidJavaClass(id))
        {
            jc.CallStatic("showHtmlDialog", new object[]{ "http://www.games-studio.example/smartphone-information" });
        }
    }

    private void Signal_OnTutorialButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        // Toggles the cached value from OnEnable rather than the manager flags, so any change to
        // those flags made since the popup was enabled is not taken into account.
        tutorialActive = !tutorialActive;

        tutorialNoIco.SetActive(!tutorialActive);
        tutorialYesIco.SetActive(tutorialActive);

        // Turning the tutorial on enables both the cooklab and ingame tutorials at once and marks
        // it unfinished; turning it off marks it finished.
        StrawberryTutorialManager tm = Manager<StrawberryTutorialManager>.Get();
        tm.tutorialFinished = !tutorialActive;
        tm.cooklabTutorialActive = tutorialActive;
        tm.ingameTutorialActive = tutorialActive;
    }

    private void Signal_OnRestorePurchasesRelease(UIButton button)
    {
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
    }

    private void Signal_OnForParentsRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        UIManager.Instance.PushPopup("CreditsPopup");
    }

    private void Signal_OnAchievementsButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryAchievements>.Get().ShowAchievements();
    }

    private void OnAndroidBackButtonRelease()
    {
        // Passes null because the close handler never reads its button argument.
        Signal_OnCloseButtonRelease(null); // Same as pressing close button
    }
}
