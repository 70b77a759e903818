/*
 * Drives the in-game HUD. Each LateUpdate reads fruits, coins and meters from the player, rewrites
 * any counter that changed, replays its bump animation and advances the slide of the two top
 * anchors. Meters move in steps of kMetersDelta, and the text counts up from the old step to the
 * new one while the meters clip plays. StartAnchorsAnimationOut and StartAnchorsAnimationIn slide
 * the anchors outward and back again, and no new meter step starts while that sequence runs.
 * OnShow seeds the cached values from the player and resets the anchors, and OnDisable zeroes them
 * for the next run.
 */
using UnityEngine;
using System;
using System.Globalization;

[ AddComponentMenu("TorroVex/UI/UIIngamePage") ]
public class UIIngamePage : MonoBehaviour 
{
    /// <summary>
    /// Size of one meter step. The meters target is kept at a multiple of it, so for example 780
    /// meters gives a target of 750.
    /// </summary>
    public const int kMetersDelta = 250;
    
    public UIButton pauseButton;
    
    public GameObject countDownObj;
    public UITextField tfScore;
    public UITextField tfCoins;
    public SpriteRenderer fruitIcon;
    public UICountdown countdown;
    
    public Transform topRightAnchor;
    public Transform topLeftAnchor;

    /// <summary>
    /// Child object named Loading, shown only while the game state is Offgame.
    /// </summary>
    protected GameObject loading;

    private UITextField tfMeters;

    // For the tutorial
    protected StrawberryTutorialManager tutorialManager;

    // score retained between game pauses
    protected int fruits;
    protected Animation fruitsAnim;

    protected int coins;
    protected Animation coinsAnim;

    //score retained between game pauses
    protected int prevMeters;
    /// <summary>
    /// Target of the current meter step, always a multiple of kMetersDelta, or 0; prevMeters is the
    /// value the count-up starts from.
    /// </summary>
    protected int meters;
    /// <summary>
    /// Milliseconds into the meters clip that the text has been advanced to. It moves in 80 ms
    /// steps.
    /// </summary>
    protected int metersAnimTime;
    /// <summary>
    /// True while the meters text still has to count up to meters. It is cleared when the count-up
    /// ends or when the page is disabled.
    /// </summary>
    protected bool updateMetersText;
    protected Animation metersAnim;
    
    /// <summary>
    /// Set while the anchor slide sequence runs. It blocks new meter steps until the slide back in
    /// has finished.
    /// </summary>
    protected bool isNewRecord = false;
    /// <summary>
    /// Pages whose object name ends in WEB have no meters counter and skip all meters handling, and
    /// metersAnim stays null for them.
    /// </summary>
    protected bool isWebPage = false;
    protected int lastBestMeters;

    /// <summary>
    /// Master-clock time at which the current anchor slide began.
    /// </summary>
    private float startAnimTime = -1.0f;
    private float animDuration = 0.5f;
    /// <summary>
    /// Rest positions, captured once in Awake before any slide moves the anchors. The slide in
    /// returns here, and OnShow snaps back here.
    /// </summary>
    private Vector3 startRightAnchorPos = Vector3.zero;
    /// <summary>
    /// Position the current slide starts from.
    /// </summary>
    private Vector3 startRightAnimPosition = Vector3.zero;
    private Vector3 startLeftAnchorPos = Vector3.zero;
    private Vector3 startLeftAnimPosition = Vector3.zero;

    private float rightAnchorX;
    private float leftAnchorX;

    /// <summary>
    /// Which slide is in progress; these are only read while isNewRecord is set.
    /// </summary>
    private bool goingOut = false;
    private bool goingIn = false;

    public UICountdown GetCountdown()
    {
        return countdown;
    }

    void Awake() 
    {
        isWebPage = name.EndsWith("WEB");
        tfMeters = topRightAnchor.FindChild("Steps/tfValue").GetComponent<UITextField>();
        startRightAnchorPos = topRightAnchor.localPosition;
        startLeftAnchorPos = topLeftAnchor.localPosition;

        tfCoins.text = "0";
        tfScore.text = "0";

        fruits = 0;
        coins = 0;

        // Each bump animation sits on the parent of its text field.
        fruitsAnim = tfScore.transform.parent.animation;
        coinsAnim = tfCoins.transform.parent.animation;

        if (!isWebPage)
        {        
            meters      = 0;
            prevMeters  = 0;
            metersAnim  = tfMeters.transform.parent.animation; 

            // Poses the meters clip at its first frame with speed 0 and then stops it, so the
            // counter shows its starting pose without playing.
            metersAnim.Play("meters_inc");
            metersAnim["meters_inc"].normalizedTime = 0;
            metersAnim["meters_inc"].speed = 0;
            metersAnim.Sample();
            metersAnim.Stop();
        }

        loading = transform.FindChild("Loading").gameObject;
    }

    void LateUpdate()
    {
        float now = TimeManager.Instance.MasterSource.TotalTime;

        UpdateAnchorsAnim(now);

        // Turns the pause button back on once the in-game tutorial is no longer active, since
        // OnShow hides it while the tutorial runs.
        if (tutorialManager != null && !tutorialManager.ingameTutorialActive && !pauseButton.gameObject.activeInHierarchy)
            pauseButton.gameObject.SetActive(true);

        // These locals shadow the fields; the this. fields hold the last values that were shown.
        int fruits = StrawberryGame.Instance.player.GetFruits();
        int coins = StrawberryGame.Instance.player.GetCoins();
        int meters = Mathf.RoundToInt(StrawberryGame.Instance.player.GetMeters());

        if (fruits != this.fruits)
        {
            this.fruits = fruits;
            tfScore.text = this.fruits.ToString(CultureInfo.InvariantCulture);
            // A change to zero only rewrites the text and plays no bump.
            if (this.fruits > 0)
            {
                // Restarts the bump from frame 0 at 2.5x speed, so each quick pickup restarts it.
                fruitsAnim.Play("counter_inc", PlayMode.StopAll);
                AnimationState state = fruitsAnim["counter_inc"];
                state.speed = 2.5f;
                state.normalizedTime = 0;
            }
        }

        if (coins != this.coins)
        {
            this.coins = coins;
            tfCoins.text = this.coins.ToString(CultureInfo.InvariantCulture);
            if (this.coins > 0)
            {
                coinsAnim.Play("counter_inc", PlayMode.StopAll);
                AnimationState state = coinsAnim["counter_inc"];
                state.speed = 2.5f;
                state.normalizedTime = 0;
            }
        }

        // A new step starts only if no slide sequence is running, the page has a meters counter,
        // the previous clip has finished and the player is at least one step past the target.
        // isWebPage is tested before metersAnim because metersAnim is null on web pages. Example:
        // with a target of 500 and the player at 780, 280 >= 250, so prevMeters becomes 500 and
        // the target becomes 780 - 30 = 750.
        if (!isNewRecord && !isWebPage && !metersAnim.isPlaying && ((meters - this.meters) >= kMetersDelta) )
        {
            this.prevMeters = this.meters;
            this.meters = meters - (meters % kMetersDelta);
            tfMeters.text = prevMeters.ToString();
            metersAnim.Play("meters_inc"); 
            metersAnim["meters_inc"].normalizedTime = 0;
            metersAnim["meters_inc"].speed = 1;
            // Resets the count-up clock so the text starts again from prevMeters.
            metersAnimTime = 0;
            updateMetersText = true;
        }

        if (!isWebPage && metersAnim.isPlaying && updateMetersText)
        {
            int animtime = Mathf.RoundToInt(metersAnim["meters_inc"].time * 1000.0f);

            // For the first 60 ms the text stays at prevMeters. After that the clock jumps to 120
            // without changing the text, so the first visible change comes at 200 ms of clip time.
            if (metersAnimTime == 0 && animtime >= 60.0f)
                metersAnimTime = 120;
            else
            if ((animtime - metersAnimTime) >= 80.0f)
            {
                // Each pass moves the clock exactly 80 ms, so a long frame advances the text by
                // one step only. t maps 60 to 540 ms onto 0 to 1. At 200 ms, t = 140/480 ≈ 0.29,
                // so a count from 500 to 750 shows 573. Updates follow at 280, 360, 440 and 520
                // ms, and at 600 ms t clamps to 1.
                metersAnimTime += 80;
                float t = Mathf.InverseLerp(60, 540, metersAnimTime);
                tfMeters.text = Mathf.RoundToInt(Mathf.Lerp(prevMeters, this.meters, t)).ToString();
                if (t >= 1.0f)
                {
                    // Writes the exact target and stops further text updates.
                    tfMeters.text = this.meters.ToString();                    
                    updateMetersText = false;
                }
            }
        }

        loading.SetActive(StrawberryGame.GameState.Offgame == StrawberryGame.Instance.GetState());
    }

    /// <summary>
    /// Always starts from the rest positions, wherever the anchors are now. It also sets
    /// isNewRecord, which lets UpdateAnchorsAnim run and holds back meter steps until the slide in
    /// completes.
    /// </summary>
    public void StartAnchorsAnimationOut()
    {
        startRightAnimPosition = startRightAnchorPos;
        startLeftAnimPosition = startLeftAnchorPos;

        startAnimTime = TimeManager.Instance.MasterSource.TotalTime;

        isNewRecord = true;
        goingOut = true;
    }

    /// <summary>
    /// Starts from wherever the anchors are now, so it can follow a partly finished slide out,
    /// which it ends; the anchors slide back to their rest positions.
    /// </summary>
    public void StartAnchorsAnimationIn()
    {
        startRightAnimPosition = topRightAnchor.localPosition;
        startLeftAnimPosition = topLeftAnchor.localPosition;

        startAnimTime = TimeManager.Instance.MasterSource.TotalTime;
        
        goingOut = false;
        goingIn = true;
    }

    /// <summary>
    /// Does nothing unless isNewRecord is set. Elapsed time is clamped to 0..animDuration, so the
    /// frame that passes the end writes the final position before the flag clears. The slide out
    /// passes x offsets of +3 and -3; the slide in passes rest minus start so that it ends at rest.
    /// y is kept and z is set to 0.
    /// </summary>
    private void UpdateAnchorsAnim(float now)
    {
        if (isNewRecord)
        {
            if (goingOut)
            {
                float animTime = Mathf.Clamp(now - startAnimTime, 0, animDuration);
                rightAnchorX = DALTETEC.Math.DALTETECEasing.EaseInCubic(animTime, startRightAnimPosition.x, 3.0f, animDuration);
                leftAnchorX = DALTETEC.Math.DALTETECEasing.EaseInCubic(animTime, startLeftAnimPosition.x, -3.0f, animDuration);

                topRightAnchor.localPosition = new Vector3(rightAnchorX, topRightAnchor.localPosition.y, 0.0f);
                topLeftAnchor.localPosition = new Vector3(leftAnchorX, topLeftAnchor.localPosition.y, 0.0f);
                if (animTime >= animDuration)
                {
                    animTime = -1.0f;
                    goingOut = false;
                }
            }

            if (goingIn)
            {
                float animTime = Mathf.Clamp(now - startAnimTime, 0, animDuration);
                rightAnchorX = DALTETEC.Math.DALTETECEasing.EaseInCubic(animTime, startRightAnimPosition.x, startRightAnchorPos.x - startRightAnimPosition.x, animDuration);
                leftAnchorX = DALTETEC.Math.DALTETECEasing.EaseInCubic(animTime, startLeftAnimPosition.x, startLeftAnchorPos.x - startLeftAnimPosition.x, animDuration);
                
                topRightAnchor.localPosition = new Vector3(rightAnchorX, topRightAnchor.localPosition.y, 0.0f);
                topLeftAnchor.localPosition = new Vector3(leftAnchorX, topLeftAnchor.localPosition.y, 0.0f);
                if (animTime >= animDuration)
                {
                    animTime = -1.0f;
                    goingIn = false;
                    // Finishing the slide in ends the whole sequence, which lets meter steps start
                    // again.
                    isNewRecord = false;
                }
            }
        }
    }

    // Called when the page is shown, when the UI Manager has finished all animations
    private void OnShow(UIPage page)
    {
        if (StrawberryOmniataManager.Instance != null) StrawberryOmniataManager.Instance.TrackUiMenu("ingame");

        StrawberryChartboostManager.Instance.LockInterstitials();
        
        // Snaps the anchors to rest and clears isNewRecord, which drops any slide left running
        // when the page was last shown.
        topRightAnchor.localPosition = startRightAnchorPos;
        topLeftAnchor.localPosition = startLeftAnchorPos;

        isNewRecord = false;

        lastBestMeters = StrawberryPersistentData.Instance.GetBestMeters();

        tutorialManager = Manager<StrawberryTutorialManager>.Get();
        if (tutorialManager != null)
        {
            // The pause button is hidden while the in-game tutorial runs; LateUpdate shows it
            // again afterwards.
            pauseButton.gameObject.SetActive(!tutorialManager.ingameTutorialActive);
			
            if(StrawberryOmniataManager.Instance != null){
                StrawberryOmniataManager.Instance.TrackTutorial("start");
                if(!tutorialManager.stickerTutorialActive) {
                    StrawberryOmniataManager.Instance.TrackTutorial("run");
                }
            }
        }

        loading.SetActive(false);

        // Set active the sprite of the fruit of the active character
        fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(Manager<StrawberryShopItemsManager>.Get().GetSelectedCharacterFruit());


        // initialize animations
        fruitsAnim.Play("counter_inc", PlayMode.StopAll);
        // Poses the fruit and coin bumps at frame 0 with speed 0, so they stay still until the
        // first change.
        AnimationState fruitsState = fruitsAnim["counter_inc"];
        fruitsState.speed = 0;
        fruitsState.normalizedTime = 0;
        fruitsAnim.Sample();

        coinsAnim.Play("counter_inc", PlayMode.StopAll);
        AnimationState coinsState = coinsAnim["counter_inc"];
        coinsState.speed = 0;
        coinsState.normalizedTime = 0;
        coinsAnim.Sample();

        // Seeds the cache from the player so that LateUpdate reacts only to later changes. Meters
        // are rounded down to a step: 620 gives a target of 500, and the next step starts once the
        // player reaches 750.
        fruits = StrawberryGame.Instance.player.GetFruits();
        coins = StrawberryGame.Instance.player.GetCoins();
        meters = Mathf.RoundToInt(StrawberryGame.Instance.player.GetMeters());
        meters = meters - (meters % kMetersDelta);
		prevMeters = meters;

        if (!isWebPage)
        {
            metersAnim.Play("meters_inc");
            metersAnim["meters_inc"].normalizedTime = 0;
            metersAnim["meters_inc"].speed = 0;
            metersAnim.Sample();
            metersAnim.Stop();
        }
    }

    // Called when the page is disabled, after hide animation has finished
    private void OnDisable()
    {
        // restart lockwall timer so that when a new off-game screen is being shown
        if (StrawberryChartboostManager.Instance != null)
            StrawberryChartboostManager.Instance.UnlockInterstitials();

        // Remove tutorial elements, we have the score elements preinstanced
        StrawberryTutorialManager tutManager = Manager<StrawberryTutorialManager>.Get();

        // Tutorial elements are removed only while the in-game tutorial is still active.
        if (null != tutManager && tutManager.ingameTutorialActive)
        {
            tutManager.RemoveTutorialElements();
        }

        if (null != tfCoins)
        {
            // If we disabled in remote notification situation, there may be no tfCoins arround
            tfCoins.text    = "0";
            tfScore.text    = "0";
        }
        // Clears this run's counters and any count-up still pending.
        fruits              = 0;
        coins               = 0;
        meters              = 0;
        prevMeters          = 0;
        updateMetersText    = false;
    }

    private void Signal_OnPauseRelease(UIButton button)
    {
        Manager<UIManager>.Get().PushPopup("PausePopup");

		if(StrawberryOmniataManager.Instance != null) StrawberryOmniataManager.Instance.TrackUiPopup("pause");
    }
    
    private void OnAndroidBackButtonRelease()
    {
        // Back pauses the game while the pause button is visible. During the in-game tutorial it
        // opens the quit dialog instead, and otherwise it does nothing.
        if (pauseButton.gameObject.activeInHierarchy)
        {
            Signal_OnPauseRelease(pauseButton);
        }
        else
        if (tutorialManager != null && tutorialManager.ingameTutorialActive)
        {
            Manager<UIRoot>.Get().Android_OpenQuitDialog();
        }
    }
}
