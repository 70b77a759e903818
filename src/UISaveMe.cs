/*
 * Runs the save-me popup. OnShow fills in the meters, takes the price from the player's save-me
 * counter, resets the time bar and shows either the video node or the coin button. Update then
 * shrinks the bar from the notification timer. A coin buy or a successful video sets saveMeBought,
 * hides the mission panels, turns on UISaveMeFlash and pops the popup; too few coins opens
 * SaveMeInAppPopup instead. OnDisable sends Omniata tracking from the flags set during the show,
 * and UINotification_OnRemoveFromStack reads saveMeBought to decide whether to push MissionsPopup.
 */
using TorroVex.Shop;
using System.Globalization;
using UnityEngine;

[RequireComponent(typeof(UINotification))]
[AddComponentMenu("TorroVex/UI/UISaveMe")]
public class UISaveMe : MonoBehaviour
{
    public UITextField tfSaveMePrice;
    public UITextField tfSaveMePriceWithVideo;
    public UINineSlice barFill;
    public UITextField tfBestMeters;
    public UITextField tfCurrentMeters;
    public GameObject saveMeButton;
    public GameObject videoNode;

    protected UINotification uiNotif;
    protected int saveMePrice;

    // For Omniata tracks
    protected bool doNotTrack;
    /// <summary>
    /// Save-me number reported to tracking: the counter plus one, so the first offer is 1.
    /// </summary>
    protected int trackCount;
    protected bool trackClicked;
    protected bool trackInAppPurch;
    protected bool saveMeBought;
    protected bool saveMeWithVideo;
    /// <summary>
    /// Last bar scale written by Update; OnDisable splits the wait time with it.
    /// </summary>
    protected float timebarScaleX = 1.0f;
   
    //Events of UISaveMe
    void Signal_OnBuyRelease(UIButton button)
    {
        // Taps are ignored while the in-game countdown object is active.
        if (Manager<UIManager>.Get().ActivePage.GetComponent<UIIngamePage>().countDownObj.activeInHierarchy)
            return;

        int ownerCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        int playerCoins = StrawberryGame.Instance.player.GetCoins();
        int finalPrice = saveMePrice;

        // The third test means the two balances together cover the price. Example: price 100,
        // owner 60, player 50 passes only this test.
        if (ownerCoins >= finalPrice || playerCoins >= finalPrice || ownerCoins >= (finalPrice - playerCoins))
        {
            if (ownerCoins >= finalPrice)
            {
                ownerCoins -= finalPrice;
            }
            else
            {
                // In that example the player goes to -50, so the 50 shortfall comes off the owner,
                // leaving owner 10 and player 0.
                playerCoins -= finalPrice;
                if (playerCoins < 0)
                {
                    ownerCoins += playerCoins;
                    playerCoins = 0;
                }
            }
            doNotTrack = false;
            trackClicked = true;
            saveMeBought = true;

            // Both balances are written back, including one that did not change.
            StrawberryPersistentData.Instance.SetTotalCoins(ownerCoins);
            StrawberryGame.Instance.player.SetCoins(playerCoins);

            UIRoot.Instance.ingameMissionPanels.DisableAll();
            UISaveMeFlash.Instance.gameObject.SetActive(true);
            UIManager.Instance.PopPopup();
        }
        else
        {
            // Restarting the timer keeps the notification from running out while the in-app popup
            // is open.
            uiNotif.ResetTime();

            // doNotTrack makes OnDisable skip tracking. trackInAppPurch stays set so that a later
            // tracked disable can report whether Pack.hasDonePurchase, cleared here, has since
            // become true.
            doNotTrack = true;
            trackInAppPurch = true;
            Pack.hasDonePurchase = false;
            UIManager.Instance.PushPopup("SaveMeInAppPopup");
        }
    }

    void Signal_OnWatchVideoForSaveMe(UIButton button)
    {
        if (Manager<UIManager>.Get().ActivePage.GetComponent<UIIngamePage>().countDownObj.activeInHierarchy)
            return;

        // Time is paused only when an ad can actually play, so the callback resumes it only if it
        // is paused.
        if (StrawberryCoinsServiceManager.Instance.AreVideoAdsAvailable())
        {
            TimeManager.Instance.MasterSource.Pause();
        }

        StrawberryCoinsServiceManager.Instance.WatchVideoForCallback((bool success) =>
        {
            if (TimeManager.Instance.MasterSource.IsPaused)
            {
                TimeManager.Instance.MasterSource.Resume();
            }

            if (success)
            {
                StrawberryCoinsServiceManager.Instance.IncreaseVideoCounter();

                saveMeBought = true;
                saveMeWithVideo = true;
                UIRoot.Instance.ingameMissionPanels.DisableAll();
                UISaveMeFlash.Instance.gameObject.SetActive(true);
                UIManager.Instance.PopPopup();

                // A video save does not set trackClicked, so OnDisable records no coin virtual
                // purchase for it.
                StrawberryOmniataManager.Instance.TrackVideoAds(true, 0);
            }
            else
            {
                StrawberryOmniataManager.Instance.TrackVideoAds(false, 0);

                uiNotif.ResetTime();
            }
        });
    }

    void Awake()
    {
        trackInAppPurch = false;
    }

    void OnShow(UIPopup popup)
    {
        if (UIManager.Instance.IsPopupInStack("NotifyMissionCompleted"))
        {
            UIManager.Instance.RemovePopupFromStack("NotifyMissionCompleted");
        }
        
        if (UIManager.Instance.IsPopupInStack("NotifyNewRecord"))
        {
            UIManager.Instance.RemovePopupFromStack("NotifyNewRecord");
            UIManager.Instance.ActivePage.GetComponent<UIIngamePage>().StartAnchorsAnimationIn();
        }

        // Hidden at once and set again at the end, after the video checks.
        videoNode.SetActive(false);

        tfCurrentMeters.text = Mathf.RoundToInt(StrawberryGame.Instance.player.GetMeters()).ToString();
        tfBestMeters.text = StrawberryPersistentData.Instance.GetBestMeters().ToString();

        transform.FindChild("TopPanel/Meters/tfCurrentMetersLabel").GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("current");
        transform.FindChild("TopPanel/Meters/tfBestMetersLabel").GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("best");

        uiNotif = gameObject.GetComponent<UINotification>();

        timebarScaleX = 1.0f;
        barFill.transform.localScale = Vector3.one;

        // The price array is indexed by the save-me counter, so the counter must stay below its
        // length. A maxCount of 0 makes the save free.
        if (StrawberryDataLoader.Instance.saveMeData.maxCount > 0)
            saveMePrice = StrawberryDataLoader.Instance.saveMeData.prices[StrawberryGame.Instance.player.GetSaveMeCounter()];
        else
            saveMePrice = 0;
        tfSaveMePrice.text = (saveMePrice).ToString(CultureInfo.InvariantCulture);
        tfSaveMePriceWithVideo.text = saveMePrice.ToString(CultureInfo.InvariantCulture);

        doNotTrack = false;
        trackCount = StrawberryGame.Instance.player.GetSaveMeCounter() + 1;
        trackClicked = false;

        // Lets the mission panels react only when this is shown as the NotifySaveMe popup.
        if(UIManager.Instance.IsPopupInStack("NotifySaveMe"))
        {
            UIRoot.Instance.ingameMissionPanels.OnShowSaveMeOrMissions();
        }


        bool hasVideo = StrawberryCoinsServiceManager.Instance.IsFreeCoinsVideoAvailable() && StrawberryCoinsServiceManager.Instance.IsSaveMeFreeCoinsVideoAvailable();
        videoNode.SetActive(hasVideo);
        saveMeButton.SetActive(!hasVideo);
    }

    void OnNotificationExit()
    {
        if (!UIRoot.Instance.ingameMissionPanels.WillPlayMissionsReward())
        {
            UIRoot.Instance.ingameMissionPanels.PlayExitAnim();
        }
    }

    void UINotification_OnRemoveFromStack()
    {
        // MissionsPopup is pushed only for a declined save on the in-game page with no other popup
        // open and a mission reward waiting. The flag is cleared either way for the next show.
        if (!saveMeBought
            && null == UIManager.Instance.FrontPopup
            && "IngamePage" == UIManager.Instance.ActivePageName
            && UIRoot.Instance.ingameMissionPanels.WillPlayMissionsReward())
        {
            UIManager.Instance.PushPopup("MissionsPopup");
            UIManager.Instance.FrontPopup.gameObject.GetComponent<UIMissionsPopup>().PlayEnteringAnimation();
        }
        saveMeBought = false;
    }

    void OnDisable()
    {
        if(UIManager.Instance.IsPopupInStack("NotifySaveMe"))
        {
            UIRoot.Instance.ingameMissionPanels.OnHideSaveMeOrMissions();
        }

        // No tracking happens once the player has been sent to the in-app popup, or when the page
        // is no longer IngamePage.
        if (!doNotTrack && UIManager.Instance.ActivePageName == "IngamePage")
        {
            if (StrawberryOmniataManager.Instance != null)
            {
                // With a waitTime of 5 and a bar scale of 0.4, spentTime is 3 and remainingTime is
                // 2.
                float spentTime     = StrawberryDataLoader.Instance.saveMeData.waitTime * (1-timebarScaleX);
                float remainingTime = StrawberryDataLoader.Instance.saveMeData.waitTime * timebarScaleX;

                StrawberryOmniataManager.Instance.TrackSaveMe( trackCount, trackClicked, (Pack.hasDonePurchase && trackInAppPurch), saveMeWithVideo, remainingTime, spentTime);
                if (trackClicked)
                {
                    StrawberryOmniataManager.Instance.TrackVirtualPurchase("save_me", CurrencyType.Coins, saveMePrice, string.Empty);
                }
            }

            trackInAppPurch = false;
        }

        // Cleared so that the video flag from this show does not carry into the next one.
        saveMeWithVideo = false;
    }

    void Update()
    {
        // The bar shrinks as the timer value grows; a value of 0.25 gives a scale of 0.75.
        timebarScaleX = 1.0f-uiNotif.GetNotificationDurationTime();
        barFill.transform.localScale = new Vector3( timebarScaleX, 1, 1 );
    }

    void OnAndroidBackButtonRelease()
    {
    }
}
