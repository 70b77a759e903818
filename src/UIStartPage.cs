/*
 * Runs the start menu page. OnEnable resets the title animation, starts the four star particle
 * systems drawn just behind the character sprite, switches off the game camera and sets up a
 * tilt-driven parallax, and OnDisable undoes these steps. OnShow chooses which buttons appear from
 * tutorial flags in encrypted prefs, refreshes the sticker, mission and news badges, and queues
 * the daily bonus, one-more-run and sale popups. Each Signal_ handler returns at once while UIRoot
 * reports input locked; otherwise it plays a click and then opens a page, pushes a popup or calls
 * a service. Update eases the parallax every frame and keeps the free-coins video button animating
 * while it is visible.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIStartpage")]
public class UIStartPage : MonoBehaviour {

    public UIButton cookbookButton;
    public UIButton optionsButton;
    public UIButton norronorButton;
    public UIButton newsButton;
    public UIButton shopButton;
    public UIButton inAppButton;
    public UIButton highscoresButton;
    public UIButton helpButton;
    public UIButton stickerBookButton;
    public UIButton missionsButton;
    public ParticleSystem fxStarsRight;
    public ParticleSystem fxStarsLeft;
    public ParticleSystem fxStarsBottomRight;
    public ParticleSystem fxStarsBottomLeft;
    public GameObject AGLogo;
    public GameObject rightBerry;
    public GameObject leftBerry;
    public UILanguageSelector languageSelector;
    public GameObject videoButton;
    public SpriteRenderer gameLogoSpriteRenderer;
    /// <summary>
    /// Found by path in OnEnable and kept so OnDisable can rewind and hide the same object;
    /// OnDisable checks it for null first.
    /// </summary>
    private GameObject title;

	/// <summary>
	/// Shows the news button enabled only when there is at least one news item. The unread badge is
	/// visible only when the unread count is above zero. For example, 5 total and 2 unread gives an
	/// enabled button with badge "2", while 0 total disables the button and hides the badge
	/// whatever the unread count is.
	/// </summary>
	public void UpdateNewsfeedButton() {
		int total = NorronorNewsManager.Instance.TotalNews;
		int newNews = NorronorNewsManager.Instance.UnreadNews;
		Transform newsBT = newsButton.transform;
		if (total > 0) {
			newsBT.gameObject.GetComponent<UIButton>().State = UIButton.StateType.Default;
			newsBT.FindChild("notificationsBadge").gameObject.SetActive(newNews > 0);
			if (newNews > 0) {
				newsBT.FindChild("notificationsBadge/text").GetComponent<UITextField>().text = newNews.ToString();
			}
		} else {
			newsBT.gameObject.GetComponent<UIButton>().State = UIButton.StateType.Disabled;
			newsBT.FindChild("notificationsBadge").gameObject.SetActive(false);
		}
		// The two icons follow the button state, so exactly one of them is active: the normal icon
		// when enabled, the icon_news_gh variant when disabled.
		newsBT.transform.FindChild("icon_news").gameObject.SetActive(newsBT.gameObject.GetComponent<UIButton>().State != UIButton.StateType.Disabled);
		newsBT.transform.FindChild("icon_news_gh").gameObject.SetActive(newsBT.gameObject.GetComponent<UIButton>().State == UIButton.StateType.Disabled);
	}

    protected bool blinkActive;
    protected bool tutorialWasActive;
    /// <summary>
    /// Parallax state: accAtStart is the reference gravity direction, prevAcc and prevRot are
    /// smoothed copies of the accelerometer and the rotation it implies, and viewVec is the vector
    /// that rotation is applied to.
    /// </summary>
    Vector3 accAtStart, prevAcc, viewVec;
    Quaternion prevRot;
    Transform parallaxPos, parallaxNeg0, parallaxNeg1;
    /// <summary>
    /// Stored in OnEnable so TopCenterAnchor is offset from its layout position instead of
    /// drifting, and written back in OnDisable.
    /// </summary>
    Vector3 parallaxNeg0StartPos;
    Vector2 parallaxOffset = Vector2.zero;
    
    /// <summary>
    /// The parent of videoButton is toggled, not the button itself, because the parent also owns
    /// the DailyBtCollectAnim animation driven in Update. It is shown only when a free-coins video
    /// is available and neither the first-time nor the sticker tutorial is running.
    /// </summary>
    private void RefreshAdsVideoButton() {
        bool showVideoButton = StrawberryCoinsServiceManager.Instance.IsFreeCoinsVideoAvailable() && !Manager<StrawberryTutorialManager>.Get().firstTimeTutorial && !Manager<StrawberryTutorialManager>.Get().stickerTutorialActive;
        videoButton.transform.parent.gameObject.SetActive(showVideoButton);
    }

    /// <summary>
    /// The badge text is always set to the pack count, but the badge is visible only for a count
    /// above zero. The missions button animation plays only when missions are active and the
    /// sticker tutorial is not.
    /// </summary>
    public void UpdatePacksCounter() {
        stickerBookButton.transform.FindChild("notificationsBadge/text").GetComponent<UITextField>().text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();
        stickerBookButton.transform.FindChild("notificationsBadge").gameObject.SetActive(StrawberryPersistentData.Instance.GetStickerPacksCount() > 0);
        if (UIRoot.Instance.GetActiveMissionsNumber() > 0 && !Manager<StrawberryTutorialManager>.Get().stickerTutorialActive) {
            missionsButton.gameObject.animation.Play();
        }
    }

    private void Signal_OnPlayRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().GoToPage("IngamePage");
        Manager<StrawberryGame>.Get().StartGame(true);
    }
    private void Signal_OnCakesButtonRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;
        
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().GoToPage("CookCategoriesPage");
    }
    private void Signal_OnMissionsButtonRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().GoToPage("MissionsPage");
    }
    private void Signal_OnShopButtonRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().GoToPage("ShopPage");
    }
    private void Signal_OnStickerBookButtonRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().GoToPage("StickerBookPage");
    }
    private void Signal_OnInAppButtonRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        // The true argument includes inactive objects, so the hidden in-app page is still found
        // and told to open on the Characters category before GoToPage shows it. At least one
        // UIInAppPage must exist under the UIManager.
        Manager<UIManager>.Get().GetComponentsInChildren<UIInAppPage>(true)[0].currentCategory = UIInAppPage.InAppCategories.Characters;
        Manager<UIManager>.Get().GoToPage("InAppPage");
    }
    private void Signal_OnHelpRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("HelpPopup");
    }
    private void Signal_OnOptionsButtonRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PushPopup("OptionsPopupWeb");
		// Analytics tracking is skipped when no tracking manager instance exists, so the popup
		// still opens.
		if(StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiPopup("options");
		}
    }
    private void Signal_OnNewsButtonRelease(UIButton button) {
		if (Manager<UIRoot>.Get().IsInputLocked()) return;
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		MCUtilsBindings.ShowBoard();
		// Refreshed right after the board opens so the button and badge reflect the news manager's
		// current counts.
		UpdateNewsfeedButton();
    }
    private void Signal_OnNorronorButtonRelease(UIButton button) {
		if (Manager<UIRoot>.Get().IsInputLocked()) return;
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Application.OpenURL("http://www.moregames.example");
		MCUtilsBindings.ShowMoreGames();
    }
	private void Signal_OnHighscoresButtonRelease(UIButton button) {
		if(Manager<UIRoot>.Get().IsInputLocked()) return;
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        // Needs an object tagged NorronorAPI in the scene, and passes it a freshly constructed
        // HighscoreData.
        GameObject.FindGameObjectWithTag("NorronorAPI").GetComponent<NorronorAPIManager>().ShowHighscores(new NorronorAPIManager.HighscoreData());
        Debug.Log("SHOW HIGHSCORES");
	}
    private void Signal_OnFreeCoinsButtonRelease(UIButton button) {
        if (Manager<UIRoot>.Get().IsInputLocked()) return;
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        StrawberryCoinsServiceManager.Instance.OnFreeCoinsSelected();
    }

    void OnEnable() {
        title = transform.FindChild("TopCenterAnchor/Background/animation_title").gameObject;
        // Play, then normalizedTime 0, then Sample poses the title on its first frame before it is
        // activated, so it always starts the animation from the beginning.
        title.animation.Play("strawberry_title_anim", PlayMode.StopAll);
        title.animation["strawberry_title_anim"].normalizedTime = 0;
        title.animation.Sample();
        title.SetActive(true);

        videoButton.transform.parent.animation["DailyBtCollectAnim"].normalizedTime = 0;
        videoButton.transform.parent.animation.Sample();

        // The stars sort one below the Characters sprite so they draw behind it, and all four
        // systems share that order.
        fxStarsLeft.renderer.sortingOrder = transform.FindChild("CenterAnchor/Characters").GetComponent<SpriteRenderer>().sortingOrder - 1;
        fxStarsBottomLeft.renderer.sortingOrder = fxStarsRight.renderer.sortingOrder = fxStarsBottomRight.renderer.sortingOrder = fxStarsLeft.renderer.sortingOrder;

        fxStarsLeft.gameObject.SetActive(true);
        fxStarsLeft.Play();
        fxStarsRight.gameObject.SetActive(true);
        fxStarsRight.Play();
        fxStarsBottomLeft.gameObject.SetActive(true);
        fxStarsBottomLeft.Play();
        fxStarsBottomRight.gameObject.SetActive(true);
        fxStarsBottomRight.Play();

        // The game camera stays off while this page is enabled; OnDisable turns it back on.
        StrawberryGame.Instance.DisableCamera();
        
        accAtStart = new Vector3(0, -1, -1).normalized;
        // Starting prevAcc at the reference direction means the first smoothed rotation begins at
        // identity and does not jump.
        prevAcc = accAtStart;
        prevRot = Quaternion.identity;
        viewVec = Vector3.forward;
        parallaxOffset = Vector2.zero;

        parallaxPos = transform.FindChild("SpotsBG");
        parallaxNeg0 = transform.FindChild("TopCenterAnchor");
        parallaxNeg0StartPos = parallaxNeg0.localPosition;
        parallaxNeg1 = transform.FindChild("CenterAnchor");
        // A lerp of 60 gives a factor of min(1, 60 * deltaTime), which is 1 at 60 fps, so the
        // layers snap straight to the current tilt on enable instead of easing in.
        UpdateParallax(60);
    }

    void OnDisable() {
        // Each reference is null-checked before use, so disabling still runs when the game
        // singleton or these objects are missing.
        if (StrawberryGame.Instance != null) {
            StrawberryGame.Instance.EnableCamera();
        }

        if (fxStarsLeft != null) {
            fxStarsLeft.gameObject.SetActive(false);
            fxStarsLeft.Stop();
            fxStarsRight.gameObject.SetActive(false);
            fxStarsRight.Stop();
            fxStarsBottomLeft.gameObject.SetActive(false);
            fxStarsBottomLeft.Stop();
            fxStarsBottomRight.gameObject.SetActive(false);
            fxStarsBottomRight.Stop();
        }

        if (title != null) {
            title.animation.Play("strawberry_title_anim", PlayMode.StopAll);
            title.animation["strawberry_title_anim"].normalizedTime = 0;
            title.animation.Sample();
            title.SetActive(false);
        }

        if (parallaxNeg0 != null) {
            parallaxNeg0.localPosition = parallaxNeg0StartPos;
        }
    }
    void OnShow(UIPage page) {
        // Cloud restore is attempted every time the page is shown, before any button or popup
        // decisions are made.
        StrawberryGame.Instance.TryRestoreFromCloud();

		if(StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiMenu("start_page");
		}
        
        // Hidden first; RefreshAdsVideoButton below shows it again only if a video is available
        // and no tutorial is active.
        videoButton.transform.parent.gameObject.SetActive(false);
        
        // isStarting is true when firstTimeTutorial is 0 or below, or when stickerTutorialActive
        // is not above 0. Only when the first is above 0 and the second is above 0 is it false,
        // and the main buttons shown.
        bool isStarting = ((EncryptedPlayerPrefs.GetInt("firstTimeTutorial", 0) <= 0) || !(EncryptedPlayerPrefs.GetInt("stickerTutorialActive", 0) > 0));

        languageSelector.gameObject.SetActive(false);

        cookbookButton.gameObject.SetActive(!isStarting);
        newsButton.gameObject.SetActive(!isStarting);
        inAppButton.gameObject.SetActive(!isStarting);
        stickerBookButton.gameObject.SetActive(!isStarting);
        missionsButton.gameObject.SetActive(!isStarting);
        optionsButton.gameObject.SetActive(!isStarting);
        norronorButton.gameObject.SetActive(!isStarting);
        shopButton.gameObject.SetActive(!isStarting);
        // Help and highscores are hidden whatever the tutorial state.
        helpButton.gameObject.SetActive(false);
        highscoresButton.gameObject.SetActive(false);
                
        AGLogo.SetActive(false);
        RefreshAdsVideoButton();
		UpdateNewsfeedButton();
		// The news button's state and badge are refreshed first, then the button itself is hidden
		// on this page.
		newsButton.gameObject.SetActive(false);

        UIRoot uiRoot = Manager<UIRoot>.Get();

        uiRoot.ShowDailyBonusPopup();
        // Daily missions are handed out before the missions badge is computed, so the count shown
        // includes them.
        uiRoot.GiveDailyMissions();

        stickerBookButton.transform.FindChild("notificationsBadge/text").GetComponent<UITextField>().text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();
        stickerBookButton.transform.FindChild("notificationsBadge").gameObject.SetActive(StrawberryPersistentData.Instance.GetStickerPacksCount() > 0);
        // The badge animations are stopped here and restarted below only when there is something
        // to draw attention to and the sticker tutorial is not running.
        stickerBookButton.gameObject.animation.Stop();

        missionsButton.transform.FindChild("notificationsBadge/text").GetComponent<UITextField>().text = UIRoot.Instance.GetActiveMissionsNumber().ToString();
        missionsButton.transform.FindChild("notificationsBadge").gameObject.SetActive(uiRoot.GetActiveMissionsNumber() > 0);
        missionsButton.gameObject.animation.Stop();

        if (uiRoot.GetActiveMissionsNumber() > 0 && !Manager<StrawberryTutorialManager>.Get().stickerTutorialActive) {
            missionsButton.gameObject.animation.Play();
        }
        if (StrawberryPersistentData.Instance.GetStickerPacksCount() > 0 && !Manager<StrawberryTutorialManager>.Get().stickerTutorialActive) {
            stickerBookButton.gameObject.animation.Play();
        }

        //one more run
        UIManager uiManager = Manager<UIManager>.Get();
        // The one-more-run popup appears only while the sticker tutorial is active and the cooklab
        // tutorial is not.
        if (!Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive && Manager<StrawberryTutorialManager>.Get().stickerTutorialActive)
        {
            uiManager.PushPopup("OneMoreRunPopup");            
        }
        
        TorroVex.Shop.Pack pack = StrawberryDataLoader.Instance.GetPack("purchase_all_chars");
        int sp = pack.activeSpecialOffer;
        bool showSalePopup = EncryptedPlayerPrefs.GetBool("sop", false);
        // The sale popup needs the main buttons shown, the all-characters pack not owned, an offer
        // index of 0 or more and the "sop" flag set. For example, sp = -1 gives no popup, sp = 0
        // shows it with InitPopup(false), and sp = 2 shows it with InitPopup(true).
        if (!isStarting && !pack.owned && (sp >= 0) && showSalePopup)
        {
            uiManager.PushPopup("SalePopup");
            // FrontPopup is read right after PushPopup, so it must be the sale popup just pushed.
            uiManager.FrontPopup.GetComponent<UISalesPopup>().InitPopup(sp > 0);
        }
        uiRoot.BounceInappButton(inAppButton);

    }

    public void OnLanguageChanged() {
        
    }

    /// <summary>
    /// Smooths the accelerometer, turns its deviation from accAtStart into a rotation and applies
    /// that rotation to the forward vector scaled by 2.5. Only x and y are kept, clamped to length
    /// 1. The final offset then lies in x [-0.2, 0.2] and y [-0.25, 0.05]. For example, with dir.x
    /// = 0.3 the x offset is -clamp(0.6) * 0.25 = -0.15, and with dir.y = -1 the y offset is
    /// clamp(-1.2) = -1, times 0.25, giving -0.25.
    /// </summary>
    private void UpdateParallax(float lerp) {
        float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
        prevAcc = Vector3.Lerp(prevAcc, Input.acceleration, 16 * deltaTime);
        prevRot = Quaternion.Slerp(prevRot, Quaternion.FromToRotation(accAtStart, prevAcc), Mathf.Min(1, 30 * deltaTime));

        Vector3 dir = prevRot * viewVec * 2.5f;
        dir.Set(dir.x, dir.y, 0);
        Vector2 v = Vector2.ClampMagnitude(dir, 1);
        v = new Vector2(-Mathf.Clamp(v.x * 2, -0.8f, 0.8f), Mathf.Clamp(v.y * 1.2f, -1, 0.2f) ) * 0.25f;

        parallaxOffset = Vector2.Lerp(parallaxOffset, v, Mathf.Min(1f, lerp * deltaTime));

        // Three layers give depth. SpotsBG moves with the offset, CenterAnchor moves the full
        // amount the opposite way, and TopCenterAnchor moves half that amount the opposite way
        // from its stored start.
        parallaxPos.localPosition = parallaxOffset;
        parallaxNeg0.localPosition = parallaxNeg0StartPos - (Vector3)parallaxOffset * 0.5f;
        parallaxNeg1.localPosition = -parallaxOffset;
    }

    private void Update() {
        // A lerp of 16 gives a factor of about 0.27 per frame at 60 fps, so the layers ease toward
        // the tilt target instead of snapping.
        UpdateParallax(16);
        // Restarts the collect animation whenever it has finished, so it loops for as long as the
        // video button is in the active hierarchy.
        if (videoButton.transform.parent.gameObject.activeInHierarchy && !videoButton.transform.parent.animation.isPlaying) {
            videoButton.transform.parent.animation.Play("DailyBtCollectAnim");
        }
    }

    void Awake() {
		// The more-games button always shows the norronor icon on this page.
		transform.FindChild("TopLeftAnchor/NorronorButton/icon_moregames").gameObject.SetActive(false);
        transform.FindChild("TopLeftAnchor/NorronorButton/icon_norronor").gameObject.SetActive(true);
    }
}
