/*
 * Shows the page-completed reward. OnShow picks a random congratulation title, fills the prize
 * labels and restarts the rays animation, which Update advances every frame by spinning and
 * scaling the rays. Collecting credits a fixed 100 coins, starts the coin animation on the active
 * sticker book page and plays the prize icon animation. After OnPageCompletedEnd records a time,
 * Update pops the popup once the prize clip's length has passed.
 */
using UnityEngine;
using DALTETEC.Math;

public class UIPageCompletedPopup : MonoBehaviour
{
    protected const int pageCompletedPrize = 100;

    public UITextField tfTitle = null;
    public UITextField tfSubtitle = null;
    public UITextField tfPrizeValue = null;
    public UITextField tfCollect = null;
    public SpriteRenderer prizeIcon = null;    
    public GameObject rays = null;
    public UIButton btCollect = null;    

    protected float scale = 0;
    protected float startTime;
    protected Vector3 raysStartScale;
    protected float raysZRotation;
    /// <summary>
    /// A value of -1 means no end time has been recorded yet; OnShow resets it to -1 and
    /// OnPageCompletedEnd sets it.
    /// </summary>
    protected float animTimer = -1;

    private string[] titleStringCodes =
    {
        "popup_cookenforcing_congratulation1",
        "popup_cookenforcing_congratulation2",
        "popup_cookenforcing_congratulation3",
        "popup_cookenforcing_congratulation4",
        "amazing"
    };

    public void OnPageCompletedEnd()
    {
        animTimer = TimeManager.Instance.MasterSource.TotalTime;
    }

    public void UpdateRays()
    {
        float dt = TimeManager.Instance.MasterSource.DeltaTime;
        float timer = TimeManager.Instance.MasterSource.TotalTime;

        // Rays turn
        raysZRotation -= dt * 15.0f;
        rays.transform.eulerAngles = new Vector3(0,0,raysZRotation);
        
        // Once the scale reaches 1 this branch stops running, and the rays stay at their authored
        // scale.
        if (scale < 1)
        {
            // rays scale anim
            scale = DALTETECEasing.EaseOutCubic(timer - startTime, 0, 1, 1.0f);
            scale = Mathf.Clamp01(scale);

            // Scales relative to the scale captured in Awake, so the prefab's own rays scale is
            // the end point of the animation.
            rays.transform.localScale = raysStartScale * scale;
        }
    }

    private void Signal_OnBtCollectRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        // Coins are read before crediting so the animation can count up, for example from 250 to
        // 350.
        int startNumCandies = StrawberryPersistentData.Instance.GetTotalCoins();
        UIStickerBookPage currentPage = Manager<UIManager>.Get().ActivePage.GetComponent<UIStickerBookPage>();
        TorroVex.Stickers.Deck deck = currentPage.GetCurrentDeck();
        // Records that this popup was shown for the deck's current page index.
        deck.SetPageCompletedPopupShown(deck.GetPagesRoot().CurrentPageIndex());
        currentPage.StartPageCompletedCoinsAnim(transform.FindChild("PopupElements/Icon").transform.position, startNumCandies, startNumCandies + pageCompletedPrize);

        StrawberryPersistentData.Instance.SetTotalCoins(startNumCandies + pageCompletedPrize);

        if (StrawberryOmniataManager.Instance != null)
        {
            StrawberryOmniataManager.Instance.TrackStickerEconomy(pageCompletedPrize, StrawberryBonus.Type.Coin, "page_completed");
        }

        prizeIcon.animation.Play();
        // Hiding and disabling the button stops a second collect from crediting the prize again.
        btCollect.gameObject.SetActive(false);
        btCollect.State = UIButton.StateType.Disabled;
    }

    private void Awake()
    {
        raysStartScale = rays.transform.localScale;
    }

    private void OnShow(UIPopup popup)
    {
        btCollect.gameObject.SetActive(true);
        btCollect.State = UIButton.StateType.Normal;

        // Localization        
        int nTextId = Random.Range(0, titleStringCodes.Length);
        tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString(titleStringCodes[nTextId]);
        tfSubtitle.text = StrawberryDataLoader.Instance.GetLocaleString("popup_page_completed");
        tfCollect.text = StrawberryDataLoader.Instance.GetLocaleString("collect");
        tfPrizeValue.text = pageCompletedPrize.ToString();

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayCakeCompleted();

        // set anims        
        startTime = TimeManager.Instance.MasterSource.TotalTime;
        scale = 0.0f;
        animTimer = -1;
    }

    private void Update()
    {
        UpdateRays();

        if (animTimer > 0)
        {
            // Waits the length of the prize icon's clip after the recorded end time before
            // closing.
            if (TimeManager.time - animTimer >= prizeIcon.animation.clip.length)
            {
                UIManager.Instance.PopPopup();    
            }
        }
    }
}
