/*
 * Runs the end-of-run reward screen. OnEnable reads the run's meters, fruits and coins and saves
 * the new totals to persistent data right away. It then plays the intro animation and decides
 * which buttons show and which one pulses. Update waits for the intro to finish, then counts
 * fruits and after them coins up on the labels while pooled icons fly from the run rows to the
 * total rows. When counting is done it may slide in a cake or shop panel, so the counting only
 * animates totals that are already stored. Button signals are ignored while a panel slides, and
 * OnDisable restores the layout and destroys the pooled icons.
 */
using UnityEngine;
using DALTETEC.Math;
using TorroVex.Shop;


[AddComponentMenu("TorroVex/UI/UIRewardPage")]
public class UIRewardPage : MonoBehaviour
{
    public UIButton inAppButton;
    public UIButton playAgainButton;
    public UIButton shopButton;
    public UIButton stickerbookButton;
    public UIButton homeButton;

    public Transform btCookbookBlink;
    public Transform rowsPanel;
    public Transform cakePanel;
    public Transform cakePlaceholder;
    public Transform shopPanel;

    public Animation elementsAnimation;

    /// <summary>
    /// Extra objects that are shown and hidden together with playAgainButton in every branch that
    /// toggles it.
    /// </summary>
    public GameObject[] playAgainButtonPlants;

    protected StrawberryRecipesManager recipesManager;
    protected StrawberryShopItemsManager shopManager;
    protected StrawberryBoostsManager boostsManager;
    protected UITextField tfCurrentFruits;
    protected UITextField tfCurrentCoins;
    protected UITextField tfCurrentMeters;
    protected UITextField tfBestMeters;
    protected UITextField tfTotalFruits;
    protected UITextField tfTotalCoins;
    protected ParticleSystem[] stars;
    /// <summary>
    /// Fruits gathered in the run. This is the target the fruit count-up climbs to.
    /// </summary>
    protected int localCurrentFruits;
    /// <summary>
    /// Fruits counted so far on the run label. The fruit phase ends when this equals
    /// localCurrentFruits.
    /// </summary>
    protected int localFruitsDelta;
    protected int localCurrentCoins;
    protected int localCoinsDelta;
    protected int localCurrentMeters;
    /// <summary>
    /// Total shown in the totals row. It starts from the stored value read before this run's fruits
    /// are added and is incremented in step with localFruitsDelta, so both reach their final values
    /// together.
    /// </summary>
    protected int localTotalFruits;
    protected int localTotalCoins;
    /// <summary>
    /// Phase flags. Fruits count first, then coins. addingMeters is only ever cleared, so it never
    /// holds the end-of-reward block back.
    /// </summary>
    protected bool addingFruits;
    protected bool addingCoins;
    protected bool addingMeters;
    /// <summary>
    /// Makes the end-of-reward block in Update run once per showing. OnShow clears it.
    /// </summary>
    protected bool rewardEnded;
    /// <summary>
    /// World positions captured once in Awake. Icon flights start and end at these points.
    /// </summary>
    protected Vector3 startFruitPosition;
    protected Vector3 endFruitPosition;
    protected Vector3 startCoinsPosition;
    protected Vector3 endCoinsPosition;
    protected Vector3 endMetersPosition;
    protected SpriteRenderer fruitIcon;
    /// <summary>
    /// Fruit type of the selected character, read in OnEnable. It picks both the icon sprite and
    /// the persistent fruit bucket that gets credited.
    /// </summary>
    protected FruitType selectedFruitType;
    protected GameObject fruitIconPrefab;
    protected GameObject coinIconPrefab;

    protected Animation rewardAnim;
    protected string rewardAnimClip;
    protected Animation fruitsAnim;
    protected Animation coinsAnim;

    /// <summary>
    /// Seconds for each half of a pulse. The scale grows over one interval and shrinks over the
    /// next.
    /// </summary>
    private const float blinkInterval = 0.3f;

    /// <summary>
    /// Each timer holds -1 while idle; the code tests them against zero. startCountTimer holds the
    /// time the intro animation ends, and the count-up starts 0.8 s after that.
    /// </summary>
    protected float startCountTimer = -1.0f;
    protected float fruitCountTimer = -1.0f;
    protected float coinsCountTimer = -1.0f;
    protected float metersCountTimer = -1.0f;
    /// <summary>
    /// Seconds per counted unit, set in Update when counting starts from how many items the run
    /// collected.
    /// </summary>
    protected float fruitsCountDt;
    protected float coinsCountDt;

    /// <summary>
    /// Colour given to a run label once its counter has reached its target.
    /// </summary>
    protected Color finishCountColor = new Color(0.8784f, 0.5686f, 0.6867f);

    /// <summary>
    /// Pools of ten flying icons each. OnEnable fills them with clones, OnDisable destroys them,
    /// and an icon counts as free while its object is inactive.
    /// </summary>
    protected AnimatedObject[] animatedFruits = new AnimatedObject[10];
    protected AnimatedObject[] animatedCoins = new AnimatedObject[10];

    /// <summary>
    /// Layout as found in Awake. ResetShift restores it so the offsets measured in InitShift stay
    /// valid for the next showing.
    /// </summary>
    protected Vector3 firstRowsPanelPosition;
    protected Vector3 firstCakePanelPosition;
    protected Vector3 firstShopPanelPosition;
    protected Vector3 startRowsPanelPosition;
    protected Vector3 startPanelPosition;
    protected Vector3 finalPanelPosition;
    /// <summary>
    /// X distance from the cake or shop panel to the rows panel. Moving the panel by it puts the
    /// panel where the rows stood.
    /// </summary>
    protected float cakeShiftOffsetX;
    protected float shopShiftOffsetX;
    /// <summary>
    /// True from StartCakePanelShift or StartShopPanelShift until the slide completes, including
    /// its one-second delay. Every button signal returns early while it is set.
    /// </summary>
    protected bool shiftingPanels = false;
    protected float shiftStartTime = -1.0f;
    protected float shiftTime = 0.5f;
    protected float shiftXChange = 0.0f;
    protected Transform buttonsParent;
    protected Transform shiftingPanel;
    /// <summary>
    /// Set when sticker packs are promoted. It makes the end of the reward open the shop panel in
    /// its packs view and sends the stickerbook button to the packs page.
    /// </summary>
    protected bool goToStickersPacksPage;

    /// <summary>
    /// A negative value turns pulsing off. blinkTarget is the button that pulses.
    /// </summary>
    private float startBlinkTime = -1.0f;
    private Transform blinkTarget;
    private float blinkScale = 1.0f;
    private float startScale = 1.0f;
    private float scaleChange = 0.2f;

    /// <summary>
    /// Shop tab the shop panel and the shop button use, Dress or Boost, chosen in OnEnable.
    /// </summary>
    private UIShopPage.ShopType shopDestination;
    /// <summary>
    /// Time the next flying icon is due. textTimer is the time of the next label refresh. Both
    /// advance in fixed steps so their rate does not depend on frame rate.
    /// </summary>
    protected float addingObjectsTimer = -1.0f;
    protected float textTimer = -1.0f;


    #region Reward

    /// <summary>
    /// Jumps the counters straight to their final values. The totals are read back from persistent
    /// data, which already includes this run because OnEnable saved it, so the labels match what
    /// was stored.
    /// </summary>
    void CompleteReward()
    {
        localCoinsDelta = localCurrentCoins;
        localTotalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        localFruitsDelta = localCurrentFruits;
        localTotalFruits = StrawberryPersistentData.Instance.GetFruitQuantity(selectedFruitType);

        tfCurrentCoins.text = localCoinsDelta.ToString();
        tfCurrentFruits.text = localFruitsDelta.ToString();
        tfTotalCoins.text = localTotalCoins.ToString();
        tfTotalFruits.text = localTotalFruits.ToString();

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
    }

    /// <summary>
    /// Hides every pooled icon and returns all counting timers and flags to idle. Clearing
    /// startCountTimer and the phase flags lets the end-of-reward block in Update fire on the next
    /// frame if it has not run yet. The null checks skip slots whose objects were never made or
    /// have been destroyed.
    /// </summary>
    void ResetReward()
    {
        for (int i = 0; i < animatedCoins.Length; ++i)
        {
            if (null == animatedCoins[i].obj)
            {
                continue;
            }

            animatedCoins[i].obj.SetActive(false);
        }

        for (int i = 0; i < animatedFruits.Length; ++i)
        {
            if (null == animatedFruits[i].obj)
            {
                continue;
            }

            animatedFruits[i].obj.SetActive(false);
        }
        addingCoins = false;
        addingFruits = false;
        addingMeters = false;
        addingObjectsTimer = -1.0f;
        textTimer = -1.0f;
        coinsCountTimer = -1.0f;
        metersCountTimer = -1.0f;
        fruitCountTimer = -1.0f;
        startCountTimer = -1.0f;
        localFruitsDelta = 0;
        localCoinsDelta = 0;
    }

    /// <summary>
    /// One pooled flying icon: its object, its renderer used for fading, and the time its flight
    /// began, or -1 when idle.
    /// </summary>
    public class AnimatedObject 
    {
        public GameObject obj;
        public SpriteRenderer rndr;
        public float startAnimTime;
    };

    /// <summary>
    /// Returns the first slot whose object is inactive, or null when every icon is in flight.
    /// Callers then simply skip that spawn. With a spawn every 0.15 s and 0.5 s flights, about four
    /// icons are in flight at once, so ten slots leave room to spare.
    /// </summary>
    public static AnimatedObject GetFreeAnimatedObject(AnimatedObject[] objectsSet)
    {
        for (int i = 0; i < objectsSet.Length; ++i)
        {
            if (!objectsSet[i].obj.activeInHierarchy)
            {
                return objectsSet[i];
            }
        }

        return null;
    }

    // Return number of active animateable obhjects
    public static int UpdateAnimatedObject(AnimatedObject[] objSet, Vector3 startPosition, Vector3 endPosition,
        float startScale, float middleScale, float endScale, float t)
    {
        // Same flight as the shorter overload, plus a two-stage scale curve. This overload is not
        // called by this page's Update.
        int activeObjects = 0;
        for (int i = 0, l = objSet.Length; i < l; ++i)
        {
            // Update animated object position
            if (objSet[i].obj.activeInHierarchy && objSet[i].startAnimTime > 0.0f)
            {
                ++activeObjects;
                // Elapsed flight time is clamped to [0, t], so backdated or late frames still land
                // on the curve and the end is detected exactly.
                float deltaTime = Mathf.Clamp(TimeManager.Instance.MasterSource.TotalTime - objSet[i].startAnimTime, 0.0f, t);

                float currentPosY = DALTETECEasing.EaseOutCubic(deltaTime, startPosition.y, endPosition.y - startPosition.y, t);
                float currentPosX = DALTETECEasing.EaseOutCubic(deltaTime, startPosition.x, endPosition.x - startPosition.x, t);
                objSet[i].obj.transform.position = new Vector3(currentPosX, currentPosY);

                float currentScale = 1.0f;
                // progress is the fraction of the flight completed, from 0 to 1. Each half of the
                // scale curve is eased over a duration of 0.5 in those same units. For example, at
                // progress 0.75 the icon is halfway from middleScale to endScale.
                float progress = deltaTime / t;
                if (progress <= 0.5f)
                {
                    currentScale = DALTETECEasing.EaseOutCubic(progress, startScale, middleScale - startScale, 0.5f);
                }
                else
                {
                    currentScale = DALTETECEasing.EaseOutCubic(progress - 0.5f, middleScale, endScale - middleScale, 0.5f);
                }

                // Scale is uniform. For example, a start of 1, a middle of 1.5 and an end of 0.5
                // swell the icon during the first half and shrink it during the second.
                objSet[i].obj.transform.localScale = Vector3.one * currentScale;

                // Alpha eases from 1 to 0 over the same duration, so the icon fades out as it
                // arrives.
                objSet[i].rndr.color = new Color(1.0f, 1.0f, 1.0f,
                    DALTETECEasing.EaseInOutCubic(deltaTime, 1.0f, -1.0f, t));

                // Disable it if reached the end position
                if (deltaTime >= t)
                {
                    objSet[i].obj.SetActive(false);
                    objSet[i].startAnimTime = -1.0f;
                }
            }
        }

        return activeObjects;
    }

    /// <summary>
    /// Moves each in-flight icon from startPosition to endPosition along an ease-out cubic over t
    /// seconds and fades it out. Only icons that are active and have a positive start time count as
    /// in flight. The return value is the number of icons still in flight this frame, including any
    /// that finish on it; Update ignores it.
    /// </summary>
    public static int UpdateAnimatedObject(AnimatedObject[] objSet, Vector3 startPosition, Vector3 endPosition, float t)
    {
        int activeObjects = 0;
        for (int i = 0, l = objSet.Length; i < l; ++i)
        {
            // Update animated object position
            if (objSet[i].obj.activeInHierarchy && objSet[i].startAnimTime > 0.0f)
            {
                ++activeObjects;
                float deltaTime = Mathf.Clamp(TimeManager.Instance.MasterSource.TotalTime - objSet[i].startAnimTime, 0.0f, t);

                float currentPosY = DALTETECEasing.EaseOutCubic(deltaTime, startPosition.y, endPosition.y - startPosition.y, t);
                float currentPosX = DALTETECEasing.EaseOutCubic(deltaTime, startPosition.x, endPosition.x - startPosition.x, t);
                objSet[i].obj.transform.position = new Vector3(currentPosX, currentPosY);

                objSet[i].rndr.color = new Color(1.0f, 1.0f, 1.0f, 
                    DALTETECEasing.EaseInOutCubic(deltaTime, 1.0f, -1.0f, t));

                // Disable it if reached the end position
                if (deltaTime >= t)
                {
                    objSet[i].obj.SetActive(false);
                    objSet[i].startAnimTime = -1.0f;
                }
            }
        }

        return activeObjects;
    }
    #endregion

    #region Blinking button animation
    /// <summary>
    /// Pulses blinkTarget between scale 1.0 and 1.2 with an ease-out sine, one blinkInterval per
    /// half. It does nothing when there is no target, the target is hidden, or pulsing is off.
    /// </summary>
    void UpdateBlinkScale(float now)
    {
        if (blinkTarget == null || !blinkTarget.gameObject.activeInHierarchy)
        {
            return;
        }
        
        if(startBlinkTime < 0.0f)
        {
            return;
        }

        // Example: 0.15 s into a growing half, the scale is 1.0 + 0.2 * sin(π/4) ≈ 1.14.
        float deltaTime = Mathf.Clamp(now - startBlinkTime, 0.0f, blinkInterval);
        blinkScale = DALTETECEasing.EaseOutSine(deltaTime, startScale, scaleChange, blinkInterval);
        // Completing a half reverses scaleChange and starts the next half from the reached scale,
        // so the size swings back and forth between 1.0 and 1.2. On that frame the scale is not
        // written; the next frame resumes from the stored value.
        if (deltaTime >= blinkInterval)
        {
            scaleChange = scaleChange == 0.2f ? -0.2f : 0.2f;
            startScale = blinkScale;
            startBlinkTime = now;
        }
        else
        {
            blinkTarget.transform.localScale = Vector3.one * blinkScale;
        }
    }
    #endregion


    #region Cake panel shift
    /// <summary>
    /// Called once from Awake. It records the editor layout and measures how far the cake and shop
    /// panels sit from the rows panel. For example, rows at x 0 and the cake at x 10 give
    /// cakeShiftOffsetX = -10.
    /// </summary>
    private void InitShift()
    {
        startRowsPanelPosition = firstRowsPanelPosition = rowsPanel.localPosition;
        firstCakePanelPosition = cakePanel.localPosition;
        firstShopPanelPosition = shopPanel.localPosition;

        cakeShiftOffsetX = startRowsPanelPosition.x - cakePanel.localPosition.x;
        shopShiftOffsetX = startRowsPanelPosition.x - shopPanel.localPosition.x;
    }

    /// <summary>
    /// Puts all three panels back where InitShift found them and cancels any slide and the packs
    /// route. OnDisable calls it so the next showing starts from the original layout.
    /// </summary>
    private void ResetShift()
    {
        rowsPanel.localPosition = firstRowsPanelPosition;
        cakePanel.localPosition = firstCakePanelPosition;
        shopPanel.localPosition = firstShopPanelPosition;
        shiftingPanels = false;
        goToStickersPacksPage = false;
    }

    /// <summary>
    /// Starts sliding the cake panel in over the rows for a doable recipe, fills its title and
    /// description from the recipe, and brings back the full button set. The buttons were parented
    /// to cakePanel in OnEnable, so they travel with it.
    /// </summary>
    private void StartCakePanelShift()
    {
        cakePanel.gameObject.SetActive(true);

        // Target x of the cake panel. With the example offsets it moves from 10 to 0 while the
        // rows move from 0 to -10.
        finalPanelPosition = cakePanel.localPosition + cakeShiftOffsetX * Vector3.right;
        startRowsPanelPosition = rowsPanel.localPosition;
        startPanelPosition = cakePanel.localPosition;
        shiftXChange = cakeShiftOffsetX;
        shiftingPanels = true;
        // The slide starts one second from now. Until then UpdatePanelsShift holds the panels at
        // their start positions and buttons ignore taps.
        shiftStartTime = TimeManager.Instance.MasterSource.TotalTime + 1.0f;
        shiftingPanel = cakePanel;
        // text
        cakePanel.FindChild("CakePopupElements/tfTitle").gameObject.GetComponent<UITextField>().text = recipesManager.recipeToShowAfterReward.GetTitle();
        cakePanel.FindChild("CakePopupElements/tfDescription").gameObject.GetComponent<UITextField>().text = recipesManager.recipeToShowAfterReward.GetDescription();

        playAgainButton.gameObject.SetActive(true);
        foreach(GameObject plant in playAgainButtonPlants)
            plant.SetActive(true);
        shopButton.gameObject.SetActive(true);
        homeButton.gameObject.SetActive(true);
        stickerbookButton.gameObject.SetActive(true);
        SetupStickerBookBadgeBtn();
        inAppButton.gameObject.SetActive(true);
        btCookbookBlink.gameObject.SetActive(true);

        // Called after the panel texts are set and the buttons restored, once the recipe has been
        // shown.
        recipesManager.recipeToShowAfterReward.OnShow();

        if(StrawberryOmniataManager.Instance != null)
            StrawberryOmniataManager.Instance.TrackUiPopup("cake_panel");
    }

    /// <summary>
    /// Slides the shop panel in, in one of two modes. With goToStickersPacksPage set, it shows the
    /// packs view. Otherwise it shows the shop view for shopDestination, filled from the promoted
    /// dress item or boost. Both modes use the same offset and one-second delay as the cake slide.
    /// </summary>
    private void StartShopPanelShift()
    {
        if (goToStickersPacksPage)
        {
            shopPanel.gameObject.SetActive(true);

            finalPanelPosition = shopPanel.localPosition + shopShiftOffsetX * Vector3.right;
            startRowsPanelPosition = rowsPanel.localPosition;
            startPanelPosition = shopPanel.localPosition;
            shiftXChange = shopShiftOffsetX;
            shiftingPanels = true;
            shiftStartTime = TimeManager.Instance.MasterSource.TotalTime + 1.0f;
            shiftingPanel = shopPanel;
            // text
            shopPanel.FindChild("ShopPopupElements/tfTitle").gameObject.GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("amazing");
            shopPanel.FindChild("ShopPopupElements/tfDescription").gameObject.GetComponent<UITextField>().text = 
                StrawberryDataLoader.Instance.GetLocaleString(Manager<StrawberryTutorialManager>.Get().stickerTutorialActive
                ? "popup_free_sticker"
                : "popup_sticker_sticker_packs_ready_to_open");

            // Packs mode shows the Packs child and the packs artwork and hides the shop child,
            // suitcase and boost artwork.
            shopPanel.FindChild("Shop").gameObject.SetActive(false);
            shopPanel.FindChild("Packs").gameObject.SetActive(true);
            shopPanel.FindChild("ShopPopupElements/suitcase").gameObject.SetActive(false);
            shopPanel.FindChild("ShopPopupElements/boost_reward").gameObject.SetActive(false);
            shopPanel.FindChild("ShopPopupElements/packs").gameObject.SetActive(true);

            StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();
            // The other buttons come back only when no sticker tutorial or first-time tutorial is
            // running, or when there is no tutorial manager. During the tutorial only the
            // stickerbook button set up in OnEnable stays, so the player is steered to the packs.
            if (null == tutorialManager || (!tutorialManager.stickerTutorialActive && !tutorialManager.firstTimeTutorial))
            {//showing packs means reward tutorial ended
                playAgainButton.gameObject.SetActive(true);
                foreach(GameObject plant in playAgainButtonPlants)
                    plant.SetActive(true);
                shopButton.gameObject.SetActive(true);
                homeButton.gameObject.SetActive(true);
                inAppButton.gameObject.SetActive(true);
                btCookbookBlink.gameObject.SetActive(true);
                StrawberryStickersManager.Instance.OnShowPacksAfterReward();
            }

            if(StrawberryOmniataManager.Instance != null)
                StrawberryOmniataManager.Instance.TrackUiPopup("packs_panel");
        }
        else
        {
            shopPanel.gameObject.SetActive(true);

            finalPanelPosition = shopPanel.localPosition + shopShiftOffsetX * Vector3.right;
            startRowsPanelPosition = rowsPanel.localPosition;
            startPanelPosition = shopPanel.localPosition;
            shiftXChange = shopShiftOffsetX;
            shiftingPanels = true;
            shiftStartTime = TimeManager.Instance.MasterSource.TotalTime + 1.0f;
            shiftingPanel = shopPanel;

            shopPanel.FindChild("Shop").gameObject.SetActive(true);
            shopPanel.FindChild("Packs").gameObject.SetActive(false);
            // Only Dress and Boost are handled. Any other value leaves the panel texts and artwork
            // as they were.
            switch (shopDestination)
            {
                case UIShopPage.ShopType.Dress:
                    // text
                    shopPanel.FindChild("ShopPopupElements/tfTitle").gameObject.GetComponent<UITextField>().text = shopManager.itemToShowAfterReward.GetTitle();
                    shopPanel.FindChild("ShopPopupElements/tfDescription").gameObject.GetComponent<UITextField>().text = shopManager.itemToShowAfterReward.GetDescription();
                    shopPanel.FindChild("ShopPopupElements/suitcase").gameObject.SetActive(true);
                    shopPanel.FindChild("ShopPopupElements/boost_reward").gameObject.SetActive(false);
                    shopPanel.FindChild("ShopPopupElements/packs").gameObject.SetActive(false);
                    shopManager.itemToShowAfterReward.OnShow();
                    break;
                case UIShopPage.ShopType.Boost:
                    // text
                    shopPanel.FindChild("ShopPopupElements/tfTitle").gameObject.GetComponent<UITextField>().text = boostsManager.boostToShowAfterReward.GetTitle();
                    shopPanel.FindChild("ShopPopupElements/tfDescription").gameObject.GetComponent<UITextField>().text = boostsManager.boostToShowAfterReward.GetDescription();
                    shopPanel.FindChild("ShopPopupElements/suitcase").gameObject.SetActive(false);
                    shopPanel.FindChild("ShopPopupElements/boost_reward").gameObject.SetActive(true);
                    shopPanel.FindChild("ShopPopupElements/packs").gameObject.SetActive(false);
                    boostsManager.boostToShowAfterReward.OnShow();
                    break;
            }

            playAgainButton.gameObject.SetActive(true);
            foreach(GameObject plant in playAgainButtonPlants)
                plant.SetActive(true);
            shopButton.gameObject.SetActive(true);
            homeButton.gameObject.SetActive(true);
            stickerbookButton.gameObject.SetActive(true);
            SetupStickerBookBadgeBtn();
            inAppButton.gameObject.SetActive(true);
            btCookbookBlink.gameObject.SetActive(true);

            if(StrawberryOmniataManager.Instance != null)
                StrawberryOmniataManager.Instance.TrackUiPopup("shop_panel");

        }
    }

    /// <summary>
    /// Each frame while a slide runs, moves the sliding panel with an ease-in cubic and keeps the
    /// rows panel exactly shiftXChange further along, so the two keep their spacing and the rows
    /// move out as the panel moves in. Both y values stay at their recorded starts and z is forced
    /// to 0.
    /// </summary>
    private void UpdatePanelsShift(float now)
    {
        if (shiftingPanels)
        {
            float deltaTime = now - shiftStartTime;
            if (deltaTime < shiftTime)
            {
                // During the one-second delay deltaTime is negative. Mathf.Max pins it to zero,
                // which keeps the panel at its start.
                float panelPosition = DALTETECEasing.EaseInCubic(Mathf.Max(0.0f, deltaTime), startPanelPosition.x, shiftXChange, shiftTime);
                shiftingPanel.localPosition = new Vector3(panelPosition, startPanelPosition.y, 0.0f);
                rowsPanel.localPosition = new Vector3(panelPosition + shiftXChange, startRowsPanelPosition.y, 0.0f);
            }
            else
            {
                // On the first frame at or past shiftTime the panels snap to their exact final x
                // and the slide flag clears, which lets button signals act again.
                shiftingPanel.localPosition = new Vector3(finalPanelPosition.x, startPanelPosition.y, 0.0f);
                rowsPanel.localPosition = new Vector3(finalPanelPosition.x + shiftXChange, startRowsPanelPosition.y, 0.0f);
                shiftingPanels = false;
            }
        }
    }
    #endregion
    /// <summary>
    /// Places the recipe's single cake model in cakePlaceholder at half size and the local origin,
    /// then shows it.
    /// </summary>
    private void SingleCakeLoaded()
    {
        UICake cake = recipesManager.GetSingleRecipe();
        float scale = 0.5f;
        cake.transform.parent = cakePlaceholder;
        cake.transform.localScale = Vector3.one * scale;
        cake.transform.localPosition = Vector3.zero;
        cake.Show();
    }

    /// <summary>
    /// Shows the count of unopened sticker packs on the stickerbook badge, adding one when a
    /// sticker was taken in the last run. For example, 2 stored packs plus a taken sticker show
    /// "3". The badge hides at zero. The button animation is stopped first and replayed only when
    /// there is something to open and the sticker tutorial is not running.
    /// </summary>
    private void SetupStickerBookBadgeBtn()
    {
        int numberOfPacks = StrawberryPersistentData.Instance.GetStickerPacksCount();
        if(StrawberryStickersManager.Instance.HasTakenStickerLastRun())
            numberOfPacks++;
        stickerbookButton.gameObject.animation.Stop();
        stickerbookButton.transform.FindChild("notificationsBadge").gameObject.SetActive(numberOfPacks > 0);
        stickerbookButton.transform.FindChild("notificationsBadge/text").GetComponent<UITextField>().text = numberOfPacks.ToString();
        
        if(!Manager<StrawberryTutorialManager>.Get().stickerTutorialActive && numberOfPacks > 0)
            stickerbookButton.gameObject.animation.Play();
    }

    #region Unity Callbacks

    /// <summary>
    /// Called when the page is shown. It clears rewardEnded so the end-of-reward block can run
    /// again, loads the cake model if a valid recipe is pending, and hides both slide-in panels
    /// until the end of the reward.
    /// </summary>
    void OnShow(UIPage page)
    {
        rewardEnded = false;
        if (recipesManager.recipeToShowAfterReward.IsValid())
            SingleCakeLoaded();
        cakePanel.gameObject.SetActive(false);
        shopPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets up a fresh reward screen each time this page becomes the active page. The steps are:
    /// labels and button parent, icon pools, run values, saving, the intro animation, choosing the
    /// promotion branch, tracking, and the badge.
    /// </summary>
    void OnEnable()
    {
        // Discard opening for other pages that could get it's OnEnable called through DontDestroyOnLoad
        if (UIManager.Instance.ActivePage == null || UIManager.Instance.ActivePage.gameObject != gameObject)
        {
            return;
        }

        // Dress is the default shop tab. The dress and boost branches below may overwrite
        // shopDestination, but wantedShopPage keeps this value until the shop button sets it.
        shopDestination = UIShopPage.ShopType.Dress;
        Manager<UIDatas>.Get().wantedShopPage = shopDestination;

        transform.FindChild("RewardPopupElements/RewardRow1/tfCurrentMetersLabel").GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("current");
        transform.FindChild("RewardPopupElements/RewardRow1/tfBestMetersLabel").GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("best");

        // The buttons start parented to the page at its origin. The promotion branches below may
        // move them onto a panel that slides in. The true argument makes the search include
        // inactive children.
        buttonsParent.parent = transform;
        buttonsParent.localPosition = Vector3.zero;
        UILayoutAndScaling[] layouts = buttonsParent.GetComponentsInChildren<UILayoutAndScaling>(true);
        for (int i = 0; i < layouts.Length; ++i)
        {
            layouts[i].enabled = false;
        }

        selectedFruitType = Manager<StrawberryShopItemsManager>.Get().GetSelectedCharacterFruit();
        fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitType);
        // The run-row fruit icon is the template the ten fruit clones copy. Its sprite was set on
        // the line above, so the clones use the selected fruit.
        fruitIconPrefab = transform.FindChild ("RewardPopupElements/RewardRow2/FruitIcon").gameObject;

        transform.FindChild ("RewardPopupElements/ScoreRow4/FruitIcon").GetComponent<SpriteRenderer>().sprite = fruitIcon.sprite;

        for (int i = 0; i < animatedFruits.Length; ++i)
        {
            animatedFruits[i] = new AnimatedObject();

            animatedFruits[i].obj = Instantiate(fruitIconPrefab) as GameObject;

            animatedFruits[i].rndr = animatedFruits[i].obj.GetComponent<SpriteRenderer> ();

            animatedFruits[i].obj.SetActive(false);

            animatedFruits[i].obj.name = "AnimFruit_" + (i + 1);

            animatedFruits[i].startAnimTime = -1.0f;
        }

        for(int i = 0; i < animatedCoins.Length; ++i)
        {
            animatedCoins[i] = new AnimatedObject();
            
            // coinIconPrefab is the totals-row money icon, found in Awake.
            animatedCoins[i].obj = Instantiate(coinIconPrefab) as GameObject;
            
            animatedCoins[i].rndr = animatedCoins[i].obj.GetComponent<SpriteRenderer> ();
            
            animatedCoins[i].obj.SetActive(false);
            
            animatedCoins[i].obj.name = "AnimCoin_" + (i + 1);
            
            animatedCoins[i].startAnimTime = -1.0f;
        }

        // Meters are rounded to whole numbers for display and for the best-distance record.
        localCurrentMeters = Mathf.RoundToInt(StrawberryGame.Instance.player.GetMeters());
        StrawberryPersistentData.Instance.SetBestMeters(localCurrentMeters);
        // The run values are read before the stored totals below. localTotalFruits and
        // localTotalCoins therefore hold the old totals, which the count-up climbs from.
        localCurrentFruits = StrawberryGame.Instance.player.GetFruits();
        localFruitsDelta = 0;
        localCurrentCoins = StrawberryGame.Instance.player.GetCoins();
        localCoinsDelta = 0;
        localTotalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        localTotalFruits = StrawberryPersistentData.Instance.GetFruitQuantity (selectedFruitType);

        tfBestMeters.text = StrawberryPersistentData.Instance.GetBestMeters().ToString();
        tfCurrentMeters.text = localCurrentMeters.ToString();
        tfCurrentFruits.text = localFruitsDelta.ToString();
        tfCurrentCoins.text = localCoinsDelta.ToString();
        tfTotalFruits.text = localTotalFruits.ToString();
        tfTotalCoins.text = localTotalCoins.ToString();
        tfCurrentFruits.ApplyParameters();
        tfCurrentCoins.ApplyParameters();

        // Persistence is updated and saved now, before any counting is shown. Leaving the page
        // mid-animation or tapping to skip does not change what is credited.
        StrawberryPersistentData.Instance.SetFruitQuantity(selectedFruitType, localTotalFruits + localCurrentFruits);
        StrawberryPersistentData.Instance.SetTotalCoins(localTotalCoins + localCurrentCoins);

        StrawberryPersistentData.Instance.Save(StrawberryDataLoader.Instance.GetSyncData());
        
        for (int i = 0; i < stars.Length; ++i)
        {
            stars[i].Play();
        }

        // The intro clip starts from its first frame at 1.2x speed, and Sample poses it at once.
        // The count-up is then timed from the end of the scaled clip. For example, a 2.4 s clip
        // ends after 2.0 s, and counting starts 0.8 s later.
        rewardAnim.Play(rewardAnimClip);
        rewardAnim[rewardAnimClip].speed = 1.2f;
        rewardAnim[rewardAnimClip].normalizedTime = 0;
        rewardAnim.Sample();
        startCountTimer = TimeManager.Instance.MasterSource.TotalTime + rewardAnim[rewardAnimClip].length / rewardAnim[rewardAnimClip].speed;

        stickerbookButton.transform.localScale = Vector3.one;
        inAppButton.transform.localScale = Vector3.one;
        inAppButton.transform.localScale = Vector3.one;
        btCookbookBlink.transform.localScale = Vector3.one;

        StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();
        btCookbookBlink.transform.localScale = Vector3.one;
        shopButton.transform.localScale = Vector3.one;

        StrawberryStickersManager stickerManager = StrawberryStickersManager.Instance;

        // Branches are tried in priority order. Each one except the last hides the normal buttons,
        // pulses one button, and for promotions moves the button group onto the panel that will
        // slide in, centring it at x 0. During the cook-lab part of the first-time tutorial, only
        // the cookbook button shows and it pulses.
        if(tutorialManager != null && tutorialManager.firstTimeTutorial && tutorialManager.cooklabTutorialActive)
        {
            playAgainButton.gameObject.SetActive(false);
            foreach(GameObject plant in playAgainButtonPlants)
                plant.SetActive(false);
            shopButton.gameObject.SetActive(false);
            inAppButton.gameObject.SetActive(false);
            btCookbookBlink.gameObject.SetActive(true);

            homeButton.gameObject.SetActive(false);
            stickerbookButton.gameObject.SetActive(false);

            blinkTarget = btCookbookBlink;
            startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
        }
        else if (tutorialManager != null && tutorialManager.stickerTutorialActive)
        {
            Manager<StrawberryTutorialManager>.Get().GiveTutorialPack();

            playAgainButton.gameObject.SetActive(false);
            foreach(GameObject plant in playAgainButtonPlants)
                plant.SetActive(false);
            shopButton.gameObject.SetActive(false);
            inAppButton.gameObject.SetActive(false);

            stickerbookButton.gameObject.SetActive(true);
            SetupStickerBookBadgeBtn();
            homeButton.gameObject.SetActive(false);
            btCookbookBlink.gameObject.SetActive(false);
            
            buttonsParent.parent = shopPanel;
            Vector3 stickerBookBtnPos = buttonsParent.localPosition;
            stickerBookBtnPos.x = 0.0f;
            buttonsParent.localPosition = stickerBookBtnPos;
            
            blinkTarget = stickerbookButton.transform;
            startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
            // This flag makes the end of the reward slide in the packs view and sends the
            // stickerbook button to the packs page.
            goToStickersPacksPage = true;

            StrawberryOmniataManager.Instance.TrackTutorial("reward_sticker");
        }
        else if (recipesManager.recipeToShowAfterReward.IsValidAndDoable())
        {
            playAgainButton.gameObject.SetActive(false);
            foreach(GameObject plant in playAgainButtonPlants)
                plant.SetActive(false);
            shopButton.gameObject.SetActive(false);
            inAppButton.gameObject.SetActive(false);
            btCookbookBlink.gameObject.SetActive(false);

            homeButton.gameObject.SetActive(false);
            stickerbookButton.gameObject.SetActive(false);
            
            buttonsParent.parent = cakePanel;
            Vector3 cakeBtnPos = buttonsParent.localPosition;
            cakeBtnPos.x = 0.0f;
            buttonsParent.localPosition = cakeBtnPos;

            blinkTarget = btCookbookBlink;
            startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
        }
        else if(stickerManager.ShouldShowPacksAfterReward())
        {
            playAgainButton.gameObject.SetActive(false);
            foreach(GameObject plant in playAgainButtonPlants)
                plant.SetActive(false);
            shopButton.gameObject.SetActive(false);
            inAppButton.gameObject.SetActive(false);

            stickerbookButton.gameObject.SetActive(true);
            SetupStickerBookBadgeBtn();
            homeButton.gameObject.SetActive(false);
            btCookbookBlink.gameObject.SetActive(false);
            
            buttonsParent.parent = shopPanel;
            Vector3 stickerBookBtnPos = buttonsParent.localPosition;
            stickerBookBtnPos.x = 0.0f;
            buttonsParent.localPosition = stickerBookBtnPos;
            
            blinkTarget = stickerbookButton.transform;
            startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
            goToStickersPacksPage = true;
        }
        else if (shopManager.itemToShowAfterReward.IsValidAndBuyable())
        {
            playAgainButton.gameObject.SetActive(false);
            foreach(GameObject plant in playAgainButtonPlants)
                plant.SetActive(false);
            shopButton.gameObject.SetActive(false);
            inAppButton.gameObject.SetActive(false);
            btCookbookBlink.gameObject.SetActive(false);

            homeButton.gameObject.SetActive(false);
            stickerbookButton.gameObject.SetActive(false);

            buttonsParent.parent = shopPanel;
            Vector3 shopBtnPos = buttonsParent.localPosition;
            shopBtnPos.x = 0.0f;
            buttonsParent.localPosition = shopBtnPos;

            blinkTarget = shopButton.transform;
            shopDestination = UIShopPage.ShopType.Dress;
            startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
        }
        else if (boostsManager.boostToShowAfterReward.IsValidAndBuyable())
        {
            playAgainButton.gameObject.SetActive(false);
            foreach(GameObject plant in playAgainButtonPlants)
                plant.SetActive(false);
            shopButton.gameObject.SetActive(false);
            inAppButton.gameObject.SetActive(false);
            btCookbookBlink.gameObject.SetActive(false);

            homeButton.gameObject.SetActive(false);
            stickerbookButton.gameObject.SetActive(false);

            buttonsParent.parent = shopPanel;
            Vector3 shopBtnPos = buttonsParent.localPosition;
            shopBtnPos.x = 0.0f;
            buttonsParent.localPosition = shopBtnPos;

            blinkTarget = shopButton.transform;
            shopDestination = UIShopPage.ShopType.Boost;
            startBlinkTime = TimeManager.Instance.MasterSource.TotalTime;
        }
        else
        {
            playAgainButton.gameObject.SetActive(true);
            foreach(GameObject plant in playAgainButtonPlants)
                plant.SetActive(true);
            shopButton.gameObject.SetActive(true);
            inAppButton.gameObject.SetActive(true);
            btCookbookBlink.gameObject.SetActive(true);
            homeButton.gameObject.SetActive(true);
            stickerbookButton.gameObject.SetActive(true);
            SetupStickerBookBadgeBtn();

            blinkTarget = null;
            startBlinkTime = -1.0f;
        }

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackUiMenu("reward");

            // The run summary combines the spawn counts from the bonus manager with the collected
            // values. The skin id is sent only when that skin is owned; otherwise it stays empty.
            int coinsSpawned = BonusesManager.Instance.GetSpawnCount(StrawberryBonus.Type.Coin);
            int fruitsSpawned = BonusesManager.Instance.GetSpawnCount(StrawberryBonus.Type.Fruit);
            
            string killingObstacle = StrawberryGame.Instance.player.GetLastKillingObstacle();
            string selectedPuppySkin = string.Empty;
            PuppySkin puppySkin = StrawberryShopItemsManager.Instance.GetSelectedPuppySkin();
            if (puppySkin.owned)
            {
                selectedPuppySkin = puppySkin.id;
            }

            int runTime = Mathf.RoundToInt(StrawberryGame.Instance.player.GetLastRunTime());
                            
            bool lastRunStickerTaken = StrawberryStickersManager.Instance.HasTakenStickerLastRun();

            StrawberryOmniataManager.Instance.TrackRun(
                StrawberryShopItemsManager.Instance.GetSelectedDress().id,
                localCurrentCoins,
                coinsSpawned,
                localCurrentMeters,
                localCurrentFruits,
                fruitsSpawned,
                killingObstacle,
                selectedPuppySkin,
                runTime,
                lastRunStickerTaken);

            StrawberryDataLoader.Instance.SaveData();
        }
        // The badge is refreshed once more after every branch, including branches that hid the
        // stickerbook button.
        SetupStickerBookBadgeBtn();
        Debug.Log ("@#@#@###@#@#@#@#@#@#@#@#@#@#@#@#@#@#@ tutorialManager.firstTimeTutorial: " + tutorialManager.firstTimeTutorial
						   + " tutorialManager.stickerTutorialActive: " + tutorialManager.stickerTutorialActive
						   + " tutorialManager.canShowDailyAfterTutorial: " + tutorialManager.canShowDailyAfterTutorial);
						   
        // tutorialManager is dereferenced here without the null checks used by the branches above.
        if (!tutorialManager.firstTimeTutorial && !tutorialManager.stickerTutorialActive && !tutorialManager.canShowDailyAfterTutorial)
		{
			tutorialManager.ShowDailyAfterTutorial();
		}
        Manager<UIRoot>.Get().BounceInappButton(inAppButton);
    }

    /// <summary>
    /// Tears down what OnEnable built, under the same active-page guard. Resetting runs before
    /// destruction, because ResetReward deactivates the icon objects that are then destroyed.
    /// </summary>
    void OnDisable()
    {
        // Discard opening for other pages that could get it's OnEnable called through DontDestroyOnLoad
        if (UIManager.Instance.ActivePage == null || UIManager.Instance.ActivePage.gameObject != gameObject)            
        {
            return;
        }

        rewardAnim.Stop();

        ResetReward();
        ResetShift();
        // Run labels go back to white because finishCountColor may have been applied during the
        // last showing.
        tfCurrentFruits.color = Color.white;
        tfCurrentCoins.color = Color.white;

        for (int i = 0; i < animatedCoins.Length; ++i)
        {
            if (null == animatedCoins[i].obj)
            {
                continue;
            }

            DestroyImmediate(animatedCoins[i].obj);
        }
        
        for (int i = 0; i < animatedFruits.Length; ++i)
        {
            if (null == animatedFruits[i].obj)
            {
                continue;
            }
            DestroyImmediate(animatedFruits[i].obj);
        }
    }

    #endregion

    #region Signals
    /// <summary>
    /// Each signal handler below returns at once while a panel slides, so taps during the slide and
    /// its delay do nothing. This one quits the game, loads the single recipe's ingredients as the
    /// current recipe, and opens the cook lab.
    /// </summary>
    void Signal_OnCakeButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        Manager<StrawberryGame>.Get().QuitGame();
        Manager<StrawberryRecipesManager>.Get().UpdateIngredients(recipesManager.GetSingleRecipe().GetIngredients());
        Manager<StrawberryRecipesManager>.Get().SetCurrentRecipe(recipesManager.GetSingleRecipe());

        Manager<UIManager>.Get().GoToPage("CookLabPage");
    }

    void Signal_OnShopButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        // The shop, in-app, stickerbook and home handlers unload the single cake model before
        // leaving. The cake and play-again handlers do not.
        if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
            Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        // Passes the tab chosen in OnEnable, Dress or Boost, to the shop page.
        Manager<UIDatas>.Get().wantedShopPage = shopDestination;
        Manager<UIManager>.Get().GoToPage("ShopPage");
    }

    void Signal_OnInAppButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
            Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        // Takes the first UIInAppPage under the manager, including inactive ones, and sets it to
        // the Characters category before navigating there.
        Manager<UIManager>.Get().GetComponentsInChildren<UIInAppPage>(true)[0].currentCategory = UIInAppPage.InAppCategories.Characters;
        Manager<UIManager>.Get().GoToPage("InAppPage");
    }

    void Signal_OnPlayAgainButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        // The finished game is quit before a new run starts, and the in-game page is opened before
        // StartGame is called.
        Manager<StrawberryGame>.Get().QuitGame();

        Manager<UIManager>.Get().GoToPage("IngamePage");
        Manager<StrawberryGame>.Get().StartGame(false);
    }

    void Signal_OnCookLabButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        // If the promoted recipe has already been shown, the cookbook button opens the cook lab on
        // that recipe, the same way the cake button does. Otherwise it unloads the cake model and
        // opens the recipe categories.
        if (recipesManager.recipeToShowAfterReward.HasBeenShown())
        {
            Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
            Manager<StrawberryGame>.Get().QuitGame();
            Manager<StrawberryRecipesManager>.Get().UpdateIngredients(recipesManager.GetSingleRecipe().GetIngredients());
            Manager<StrawberryRecipesManager>.Get().SetCurrentRecipe(recipesManager.GetSingleRecipe());
            Manager<UIManager>.Get().GoToPage("CookLabPage");
        }
        else
        {			
			
			if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
				Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
          
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
			Manager<StrawberryGame>.Get().QuitGame();
			Manager<UIManager>.Get().GoToPage("CookCategoriesPage");
        }
    }

    void Signal_OnStickerbookButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
            Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
        
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        // The packs route is used once: the flag is cleared after navigating, so a later tap on
        // the stickerbook opens the sticker book.
        if(goToStickersPacksPage)
            EncryptedPlayerPrefs.SetInt("swp", 0);//show packs as swiped - since we want to avoid swiping now
        Manager<UIManager>.Get().GoToPage(goToStickersPacksPage ? "StickerPacksPage" : "StickerBookPage");
        goToStickersPacksPage = false;
    }

    void Signal_OnHomeButtonRelease(UIButton button)
    {
        if (shiftingPanels)
        {
            return;
        }

        if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
            Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
        
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<StrawberryGame>.Get().QuitGame();
        Manager<UIManager>.Get().GoToPage("StartPage");
        // The interstitial is requested after navigation to the start page, at the
        // RewardToStartPage trigger point.
        StrawberryChartboostManager.Instance.ShowInterstitial(StrawberryChartboostManager.TriggerPoint.RewardToStartPage);
    }
    #endregion

    /// <summary>
    /// Caches the managers and scene references once. Icon positions are converted with
    /// TransformPoint on the children's world positions, so they depend on the page transform at
    /// that moment. selectedFruitType is still at its default here, and OnEnable sets the real
    /// sprite.
    /// </summary>
    void Awake()
    {
        recipesManager = StrawberryRecipesManager.Instance;
        shopManager = StrawberryShopItemsManager.Instance;
        boostsManager = StrawberryBoostsManager.Instance;
        tfCurrentFruits = transform.FindChild ("RewardPopupElements/RewardRow2/tfCurrentFruits").GetComponent<UITextField>();
        tfCurrentCoins = transform.FindChild ("RewardPopupElements/RewardRow3/tfCurrentCoins").GetComponent<UITextField>();
        tfCurrentMeters = transform.FindChild("RewardPopupElements/RewardRow1/tfCurrentMeters").GetComponent<UITextField>();
        tfBestMeters = transform.FindChild("RewardPopupElements/RewardRow1/tfBestMeters").GetComponent<UITextField>();
        tfTotalFruits = transform.FindChild ("RewardPopupElements/ScoreRow4/tfTotalFruits").GetComponent<UITextField>();
        tfTotalCoins = transform.FindChild ("RewardPopupElements/ScoreRow5/tfTotalCoins").GetComponent<UITextField>();
        stars = gameObject.GetComponentsInChildren<ParticleSystem>();
        fruitIcon = transform.FindChild ("RewardPopupElements/RewardRow2/FruitIcon").GetComponent<SpriteRenderer>();
        fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitType);
        fruitIconPrefab = transform.FindChild ("RewardPopupElements/RewardRow2/FruitIcon").gameObject;
        coinIconPrefab = transform.FindChild ("RewardPopupElements/ScoreRow5/MoneyIcon").gameObject ;
        startFruitPosition = transform.TransformPoint (transform.FindChild ("RewardPopupElements/RewardRow2/FruitIcon").transform.position);
        endFruitPosition = transform.TransformPoint (transform.FindChild ("RewardPopupElements/ScoreRow4/FruitIcon").transform.position);
        startCoinsPosition = transform.TransformPoint (transform.FindChild ("RewardPopupElements/RewardRow3/MoneyIcon1").transform.position);
        endCoinsPosition = transform.TransformPoint (transform.FindChild ("RewardPopupElements/ScoreRow5/MoneyIcon").transform.position);

        // Each particle system is drawn one sorting order above the lower background nine-slice,
        // so the stars appear over it.
        for(int i = 0; i < stars.Length; ++i)
            stars[i].renderer.sortingOrder = transform.FindChild ("RewardPopupElements/RewardPopupBGDown").GetComponent<UINineSlice>().sortingOrder + 1;

        rewardAnim = transform.FindChild ("RewardPopupElements").GetComponent<Animation>();
        rewardAnimClip = "strawberry_reward_anim";
        fruitsAnim = transform.FindChild ("RewardPopupElements/ScoreRow4/FruitIcon").animation;
        coinsAnim = transform.FindChild ("RewardPopupElements/ScoreRow5/MoneyIcon").animation;
        buttonsParent = transform.FindChild("RewardPopupButtons");

        // InitShift must run after rowsPanel, cakePanel and shopPanel are in their editor
        // positions, because it records them as the layout to restore.
        InitShift();
    }

    /// <summary>
    /// Each frame: advance any slide and pulse, start the count-up once the intro has finished,
    /// count fruits and then coins while spawning flying icons, end the reward once, and let a
    /// touch skip to the final values.
    /// </summary>
    void Update()
    {
        float now = TimeManager.Instance.MasterSource.TotalTime;

        UpdatePanelsShift(now);
        UpdateBlinkScale(now);
        // A 0.8 s pause after the intro, then counting starts. Fruit counting, icon spawning and
        // label refreshes all begin from now.
        if (startCountTimer > 0.0f && now - startCountTimer > 0.8f) 
        {
            startCountTimer = -1.0f;

            addingFruits = true;
            fruitCountTimer = now;
            addingObjectsTimer = now;
            textTimer = now;
            // Time per unit shrinks as the amount grows: 0.024 s at 10 or fewer items and 0.008 s
            // at 200 or more. For example, 105 fruits give InverseLerp = 0.5 and 0.016 s per
            // fruit, about 1.7 s in total.
            fruitsCountDt = Mathf.Lerp(0.024f, 0.008f, Mathf.Clamp01(Mathf.InverseLerp(10.0f, 200.0f, localCurrentFruits)));
            coinsCountDt = Mathf.Lerp(0.024f, 0.008f, Mathf.Clamp01(Mathf.InverseLerp(10.0f, 200.0f, localCurrentCoins)));

			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
        }

        // Count up fruits
        if (addingFruits) 
        {
            // Catch-up loop: it counts every unit whose scheduled time has passed. A long frame
            // advances the count by several units, so the total duration does not depend on frame
            // rate.
            while(localFruitsDelta < localCurrentFruits && fruitCountTimer < now)
            {
                ++localTotalFruits;
                ++localFruitsDelta;
                fruitCountTimer += fruitsCountDt;
            }

            // All fruits counted
            if(localFruitsDelta == localCurrentFruits)
            {
                fruitCountTimer = -1.0f;
                coinsCountTimer = now;
                addingObjectsTimer = now;
                textTimer = now;
                addingFruits = false;
                addingCoins = true;
                
                // Show updated values
                tfCurrentFruits.text = localFruitsDelta.ToString();
                tfTotalFruits.text = localTotalFruits.ToString();

                tfCurrentFruits.color = finishCountColor;
            }

            // Spawns one fruit icon per 0.15 s step that has passed. Start times are backdated to
            // their step, so icons spawned together in a long frame sit at different points along
            // the path. A full pool skips the spawn, but the step still advances.
            while(addingObjectsTimer <= now)
            {
                AnimatedObject freeObject = GetFreeAnimatedObject(animatedFruits);
                if (freeObject != null)
                {
                    freeObject.obj.SetActive(true);
                    freeObject.obj.transform.position = startFruitPosition;
                    freeObject.startAnimTime = addingObjectsTimer;
                }

                addingObjectsTimer += 0.15f;
            }

            // fruit label animation
            if(textTimer < now)
            {
                while(textTimer <= now)
                {
                    textTimer += 0.066f;//rndom anim 2-3 frames
                }
                
                tfCurrentFruits.text = localFruitsDelta.ToString();
                tfTotalFruits.text = localTotalFruits.ToString();

                // Replays the bump animation on the totals-row fruit icon from its start at 1.25x
                // speed with each refresh.
                fruitsAnim.Play("counter_inc", PlayMode.StopAll);
                AnimationState state = fruitsAnim["counter_inc"];
                state.speed = 1.25f;
                state.normalizedTime = 0.0f;
            }
        }

        // Update animated fruits postion
        UpdateAnimatedObject(animatedFruits, startFruitPosition, endFruitPosition, 0.5f);

        // Count up coins
        if (addingCoins)
        {
            while(localCoinsDelta < localCurrentCoins && coinsCountTimer < now)
            {
                ++localCoinsDelta;
                ++localTotalCoins;
                coinsCountTimer += coinsCountDt;
            }

            // All coins counted
            if(localCoinsDelta == localCurrentCoins)
            {
                coinsCountTimer = -1.0f;
                metersCountTimer = now;
                addingCoins = false;
                addingMeters = false;

                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayRewardAccomplished();

                // Show updated values
                tfCurrentCoins.text = localCoinsDelta.ToString();
                tfTotalCoins.text = localTotalCoins.ToString();

                tfCurrentFruits.color = finishCountColor;
                tfCurrentFruits.ApplyParameters();

                tfCurrentCoins.color = finishCountColor;
                tfCurrentCoins.ApplyParameters();
            }

            // Coin icons reuse the shared spawn timer, which was reset to now when the fruit phase
            // ended, so they start right away.
            while(addingObjectsTimer <= now)
            {
                AnimatedObject freeObject = GetFreeAnimatedObject(animatedCoins);
                if (freeObject != null)
                {
                    freeObject.obj.SetActive(true);
                    freeObject.obj.transform.position = startCoinsPosition;
                    freeObject.startAnimTime = addingObjectsTimer;
                }

                addingObjectsTimer += 0.15f;
            }

            // coin label animation
            if(textTimer < now)
            {
                while(textTimer <= now)
                {
                    textTimer += 0.066f;//rndom anim 2-3 frames
                }

                tfCurrentCoins.text = localCoinsDelta.ToString();
                tfTotalCoins.text = localTotalCoins.ToString();

                coinsAnim.Play("counter_inc", PlayMode.StopAll);
                AnimationState state = coinsAnim["counter_inc"];
                state.speed = 1.25f;
                state.normalizedTime = 0.0f;
            }
        }

        // Update animated coins postion
        UpdateAnimatedObject(animatedCoins, startCoinsPosition, endCoinsPosition, 0.5f);

        // All done, reward ended
        if(!rewardEnded &&
           startCountTimer < 0.0f &&
           !addingCoins &&
           !addingFruits &&
           !addingMeters)
        {

            if(null != StrawberryFeats.Instance)
            {
                if(localCurrentCoins > 0)
                    StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.GatherCurrency, (int)StrawberryFeats.Currency.Coins, localCurrentCoins);
                    
				if(localCurrentFruits > 0)
                    StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.GatherCurrency, (int)StrawberryFeats.Currency.Fruits, localCurrentFruits);
            }
            
            Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();

            if (recipesManager.recipeToShowAfterReward.IsValidAndDoable())
            {
                StartCakePanelShift();
            }
            else if (shopManager.itemToShowAfterReward.IsValidAndBuyable() || boostsManager.boostToShowAfterReward.IsValidAndBuyable() || 
                goToStickersPacksPage)
            {
                StartShopPanelShift();
            }

            rewardEnded = true;
        }

        // Only fingers 0 to 3 are considered. Ending any touch after the intro clip has reached
        // its end jumps straight to the final numbers and idles the counters, and the
        // end-of-reward block then runs on the next frame.
        for (int i = 0; i < Input.touchCount; ++i)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.fingerId < 0 || touch.fingerId >= 4)
            {
                continue;
            }

            switch (touch.phase)
            {
                case TouchPhase.Ended:
                    // This return exits Update entirely. Because the touch loop is the last step,
                    // it only skips the remaining touches for this frame.
                    if(elementsAnimation["strawberry_reward_anim"].normalizedTime < 1.0f)
                        return;//wait a while to allow user see ended animation - especially for hurry bonus
                    tfCurrentFruits.color = finishCountColor;
                    tfCurrentFruits.ApplyParameters();
                    tfCurrentCoins.color = finishCountColor;
                    tfCurrentCoins.ApplyParameters();
                    CompleteReward ();
                    ResetReward();
                    break;
                default:
                    break;
            }
        }
    }
    #region Android
    /// <summary>
    /// Back goes home only while the play-again button is visible, which means no promotion or
    /// tutorial is holding it hidden. Otherwise it opens the quit dialog.
    /// </summary>
    private void OnAndroidBackButtonRelease()
    {
        if (playAgainButton.gameObject.activeInHierarchy)
        {
            Signal_OnHomeButtonRelease(null);
        }
        else
        {
            Manager<UIRoot>.Get().Android_OpenQuitDialog();
        }
    }
    #endregion
}
