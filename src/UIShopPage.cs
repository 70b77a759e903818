/*
 * Runs a shop page with four categories (dresses/characters, puppy skins, fruit boxes and boosts).
 * The first three share one horizontal item scroller, and boosts use a separate vertical scroller.
 * A toggle button signal reaches ChangeShopCategory, which clears both scrollers and rebuilds the
 * matching one through an InitScrollerFor… or InitBoostsScroller method. When the scroller's snap
 * changes, waitForScrollerToStop is set, and Update calls OnSnapXChanged only once the scroller
 * has settled, which then applies the new selection. Dress and puppy swaps run as coroutines
 * started on the shop manager; the inCoroutine flag and inCoroutineFrameCounter, updated in
 * LateUpdate, block input and show a loading widget while they run. Coin purchases go through
 * Signal_OnBuyRelease, store packs through InAppUtils or a direct grant in test builds, and bought
 * fruit are counted up by a per-frame animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TorroVex.Shop;

[AddComponentMenu("TorroVex/UI/UIShopPage")]
public class UIShopPage : MonoBehaviour
{
    // Categories
    public enum ShopType
    {
        /// <summary>
        /// These values line up with the indices SetupWantedShopPage uses into buttonsInToggle
        /// (Dress 0, Puppy 1, Fruit 2, Boost 3) and with the ShopButton1 to ShopButton4 names
        /// ChangeShopCategory switches on.
        /// </summary>
        Dress = 0,
        Puppy,
        Fruit,
        Boost
    }

    // Tags types
    // Used in the scroller
    public enum TagTypes
    {
        /// <summary>
        /// AddTag turns tagNew into a newTagPrefab instance placed up and to the left of its item,
        /// and tagComingSoon into a comingSoonObj instance with localized text.
        /// </summary>
        tagNew = 0,
        tagComingSoon
    }

    /// <summary>
    /// The bit index is the int value of the selected character's FruitType: for a fruit whose
    /// value is 3 the mask is 1 &lt;&lt; 3 = 8. CheckNewDressBlink tests that bit and ChangeDress
    /// clears it.
    /// </summary>
    public const string kNewDressesFlags = "ndf"; // Which new dresses the player hasn't seen. 1 flag for each FruitType. Initial value needs to be 0.

    // Prefabs
    public GameObject boostObjectPrefab = null;

    // UI References
    public UIButton[] buttonsInToggle = null;
    /// <summary>
    /// LateUpdate shows it on the third consecutive busy frame and hides it on the third
    /// consecutive idle frame.
    /// </summary>
    public GameObject loadingWidget = null;
    /// <summary>
    /// Entries may be null. Index 1 tracks GetNewPuppiesNumber() &gt; 0 and index 2 tracks
    /// GetNewBoxesNumber() &gt; 0; OnEnable first hides every non-null entry and then sets those
    /// two.
    /// </summary>
    public GameObject[] newIcons = null;
    /// <summary>
    /// Shown for the selected puppy skin or fruit box only while its isNewShopSession is set and
    /// its fruit isn't Strawberry; a snap change hides it until the new selection is applied.
    /// </summary>
    public GameObject newTagBigIcon = null;
    public GameObject puppiesBaloon = null;
    public GameObject comingSoonObj = null;
    public SpriteRenderer charIcon;
    public Transform boxesBaloon = null;
    /// <summary>
    /// Blinked on and off by UpdateNewClothesIconBlinking while newClothesIconBlink is true.
    /// </summary>
    public GameObject iconNewClothes = null;
    public UITextField tfPuppiesAbility = null;
    public GameObject magnet = null;
    /// <summary>
    /// Its children "BuyButton" (coin price) and "BuyInAppCharButton" (store price) are found by
    /// name, so those child names must stay.
    /// </summary>
    public GameObject BuyButtonsGroup = null;
    /// <summary>
    /// Combined character-plus-puppy offer; SetupCharAndPuppyButton fills its price text and its
    /// "charIcon" and "puppyIcon" sprites.
    /// </summary>
    public GameObject BuyCharAndPuppyObj = null;

    /// <summary>
    /// Not serialized, so it is set only from code. InitScrollerForFruits reads it only when the
    /// previous page was "CookBookPage"; otherwise the selected character's fruit is used.
    /// </summary>
    [NonSerialized]
    public FruitType wantedFruitType = FruitType.Strawberry;

    public GameObject newTagPrefab = null;

    /// <summary>
    /// Follows the single touch tracked in lastTouchId; see UpdateFingerParticles.
    /// </summary>
    public ParticleSystem fingerParticles = null;

    /// <summary>
    /// Filled by InitBoostsScroller, and each UIBoostObject also receives this list in InitBoostUI.
    /// ClearBoostScroller destroys the objects and empties it.
    /// </summary>
    protected List<UIBoostObject> boostsUIObjects = new List<UIBoostObject>();

    /// <summary>
    /// These references are resolved in Awake from fixed child paths under this page, so the prefab
    /// hierarchy must keep those names.
    /// </summary>
    protected UIToggleButton toggleButton        = null;
    protected GameObject shopPageElements        = null;
    protected GameObject shopPageDAElements      = null;
    protected GameObject boostPagesElements      = null;
    protected GameObject fruitsElements          = null;
    protected SpriteRenderer fruitIcon           = null;
    protected UITextField tfCoins                = null;
    protected UITextField tfFruits               = null;
    protected UITextField tfBuyButton            = null;
    protected UITextField tfItemName             = null;
    protected UITextField tfAllCharsName         = null;
    protected UITextField tfBuyAllChars          = null;
    protected UIButton btRight                   = null;
    protected UIButton btLeft                    = null;
    protected UIButton btBuyItem                 = null;
    protected UIButton btDisabledBuyItem         = null;
    protected UIButton btPlay                    = null;
    protected UIButton btBuyAllChars             = null;
    protected UIButton btBuyInAppChar            = null;
    protected ParticleSystem[] buyAllCharsFx     = null;
    protected UIScroller boostScroller           = null;
    protected UIScroller elementsScroller        = null;
    /// <summary>
    /// Saved by UpdateCharactersScroller before it clears the scroller and restored by
    /// InitScrollerForCharacters(true), so the rebuilt scroller keeps its scroll position and
    /// motion.
    /// </summary>
    protected Vector2 scrollerPrevOffset         = Vector2.zero;
    protected Vector2 scrollerPrevOffsetVel      = Vector2.zero;
    protected ShopType currentShopType           = ShopType.Dress;
    protected StrawberryShopItemsManager shopManager = null;
    protected StrawberryPlayer playerRef         = null;
    protected StrawberryDress selectedDress      = null;
    protected StrawberryPuppy puppyRef           = null;
    protected StrawberryFruitBox selectedFruitBox= null;
    protected string prevDressId                 = null;
    protected bool puppyWasDisabledOrNotOwned    = false;
    protected string prevSkinId                  = null;
    protected bool inCoroutine                   = false;
    /// <summary>
    /// Trace: busy frames count 1, 2, 3… and the loading widget appears at 3. Idle frames count -1,
    /// -2, -3…, the toggle is re-enabled at -2 and the widget hides at -3. The button handlers
    /// return while the value is above -2, so they need two idle LateUpdates (or OnEnable setting
    /// -2 directly).
    /// </summary>
    protected int inCoroutineFrameCounter        = 0;		// If < 0 we aren't in a coroutine. It's a small helper to display a 'loading' screen after 2 frames of coroutine
    protected List<StrawberryFruitBox> boxes     = null;
    protected List<StrawberryPuppySkin> puppies  = null;
    protected List<StrawberryDress> chars        = null;
    protected ParticleSystem changeButtonPoof    = null;
    /// <summary>
    /// localCurrentFruit is how many bought fruit are still to be counted up, and localTotalFruits
    /// is the total shown in tfFruits during that count.
    /// </summary>
    protected int localCurrentFruit              = 0;
    protected int localTotalFruits               = 0;
    protected bool addingFruit                   = false;
    protected Vector3 startFruitsPosition        = Vector3.zero;
    protected Vector3 endFruitsPosition          = Vector3.zero;
    /// <summary>
    /// Character snaps are 0 or negative (snap -i is character i). Snap 1 is the "all chars" card,
    /// which exists only while the "purchase_all_chars" pack isn't owned.
    /// </summary>
    protected int prevCharacterScrollerSnapX     = 0;
    protected int prevFruitScrollerSnapX         = 0;
    /// <summary>
    /// Set when a snap change is pending. Update clears it once the scroller settles and
    /// OnSnapXChanged has run, and while it is set the buy and more-coins buttons and scroller taps
    /// do nothing.
    /// </summary>
    protected bool waitForScrollerToStop         = false;
    protected int newScrollerSnapX               = 0;
    protected bool playBtnPressed                = false;
    /// <summary>
    /// Both timers stay at -1 until UpdateBuyingFruitAnimation starts a count-up and seeds them
    /// with the current time.
    /// </summary>
    protected float addingFruitsTimer            = -1f;
    protected float fruitsCountTimer             = -1f;
    /// <summary>
    /// Indexed like the scroller items (entry i belongs to item i); null where the item has no tag.
    /// Reallocated with the item count by each InitScrollerFor… method.
    /// </summary>
    protected TagObject[] tagsOnScroller         = null;
    /// <summary>
    /// shopLight is the first child of the "SceneLight"-tagged object. Awake saves its local
    /// rotation; the fruit category sets it to identity and the other categories restore the saved
    /// rotation.
    /// </summary>
    protected Transform sceneLight               = null;
    protected Transform shopLight                = null;
    protected Quaternion shopLightPrevLocalRot   = Quaternion.identity;
    private int prevPuppiesScrollerSnapX         = 0;
    /// <summary>
    /// Blink state: the flag turns blinking on, the timer holds the time of the last toggle, and
    /// the counter counts how many times the icon has been shown.
    /// </summary>
    protected bool newClothesIconBlink           = false;
    protected float newClothesIconBlinkTimer     = -1f;
    protected int newClothesCounter              = 0;

    /// <summary>
    /// Pool of ten flying fruit sprites. OnEnable clones them from FruitIcon,
    /// UpdateBuyingFruitAnimation launches them and OnDisable destroys them.
    /// </summary>
    protected UIRewardPage.AnimatedObject[] animatedFruits = new UIRewardPage.AnimatedObject[10];
    /// <summary>
    /// A value of 1 means the "all chars" card isn't showing. That value is safe because 1 is the
    /// card's own snap, never a character's. Update relies on == 1 to decide whether to watch
    /// selectedDress or the small all-chars card.
    /// </summary>
    protected int prevCharacterScrollerSnapXBeforeAllChars = 1;

    /// <summary>
    /// -1 means no touch is being tracked.
    /// </summary>
    protected int lastTouchId = -1;

    /// <summary>
    /// Moves to the next or previous dress in the shop manager, hides the navigation and buy
    /// buttons while the player swaps to it, and then restores them from the ownership and unlock
    /// state. Run through shopManager.StartCoroutine, and inCoroutine is held true for its whole
    /// run.
    /// </summary>
    private System.Collections.IEnumerator ChangeDress(bool isNext)
    {
        inCoroutine = true;

        // Get the prefab for the new dress
        TorroVex.Shop.Dress dress;
        if (isNext)
            dress = shopManager.GetNextDress();
        else
            dress = shopManager.GetPrevDress();

        // Handle "new dress" icon
        if (newClothesIconBlink)
        {
            // Viewing another dress counts as having seen the new one: for example flags 0b1010
            // with the selected fruit at bit 1 become 0b1000, and the icon stops blinking.
            newClothesIconBlink = false;
            iconNewClothes.SetActive(false);
            int newDressFlags = EncryptedPlayerPrefs.GetInt(kNewDressesFlags, 0);
            newDressFlags &= ~(1 << (int)shopManager.GetSelectedCharacterFruit()); // We've now seen this dress
            EncryptedPlayerPrefs.SetInt(kNewDressesFlags, newDressFlags);
        }

        // Hide buttons while loading
        btRight.gameObject.SetActive(false);
        btLeft.gameObject.SetActive(false);
        btPlay.gameObject.SetActive(false);
        SetBuyButton(false);
        BuyButtonsGroup.SetActive(false);

        // Yielding on the coroutine started on shopManager makes this method wait until
        // SwitchDress has finished loading.
        yield return shopManager.StartCoroutine(playerRef.SwitchDress(dress.id));
        // Arrows appear only when the selected fruit is unlocked, and Play also requires the dress
        // to be owned.
        btRight.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        btLeft.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        btPlay.gameObject.SetActive(dress.owned && shopManager.IsSelectedFruitUnlocked());
        SetBuyButtonForDress();

        if ( dress.owned )
        {
            // prevDressId records only an owned dress of an unlocked fruit. An unowned dress
            // leaves the player model posed in its shop spot through PlaceInShop.
            if (shopManager.IsSelectedFruitUnlocked())
                prevDressId = dress.id;

            // Update the playerRef scroller
            UpdateCharactersScroller();
        }
        else
        {
            StrawberryShopItem playerDress = playerRef.gameObject.GetComponentInChildren<StrawberryShopItem>();
            playerDress.PlaceInShop();
        }

        inCoroutine = false;
    }

    /// <summary>
    /// Starts the "new clothes" blink when the selected character's bit in the flags is set, and
    /// stops it when the bit is clear. The blink start time comes from the master time source,
    /// which UpdateNewClothesIconBlinking reads as well.
    /// </summary>
    private void CheckNewDressBlink()
    {
        int newDressFlags = EncryptedPlayerPrefs.GetInt(kNewDressesFlags, 0);
        int mask = 1 << (int)shopManager.GetSelectedCharacterFruit();
        if ((newDressFlags & mask) == mask)
        {
            // The dress is considered as "new" as long as we don't buy or equip it.
            newClothesIconBlink = true;
            newClothesIconBlinkTimer = TimeManager.Instance.MasterSource.TotalTime;
        }
        else
        {
            // In case we left the game before the icon vanished...
            if (newClothesIconBlink)
            {
                newClothesIconBlink = false;
                iconNewClothes.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Loads the dress the shop manager now has selected after OnSnapXChanged called
    /// CharacterChanged, refreshes the new-dress blink, and restores the buttons once the load is
    /// done. Unlike ChangeDress, it always rebuilds the character scroller afterwards.
    /// </summary>
    private System.Collections.IEnumerator ChangeCharacter()
    {
        inCoroutine = true;

        TorroVex.Shop.Dress dress = shopManager.GetSelectedDress();

        CheckNewDressBlink();
        
        // Hide buttons while loading
        btRight.gameObject.SetActive(false);
        btLeft.gameObject.SetActive(false);
        btPlay.gameObject.SetActive(false);
        SetBuyButton(false);
        BuyButtonsGroup.SetActive(false);

        yield return shopManager.StartCoroutine(playerRef.SwitchDress(dress.id));
        btRight.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        btLeft.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        btPlay.gameObject.SetActive(dress.owned && shopManager.IsSelectedFruitUnlocked());
        SetBuyButtonForDress();

        if ( dress.owned && shopManager.IsSelectedFruitUnlocked() )
            prevDressId = dress.id;

        UpdateCharactersScroller();
        inCoroutine = false;
    }

    // Called when we use the back button, un-select something in a category where we want to stick to the selected element
    // We also force selection in the unlockFruit category if the unlockfruit isn't complete
    private System.Collections.IEnumerator ResetAll()
    {
        // Started from OnDisable on the shop manager, so it keeps running after this component is
        // disabled. A locked fruit is reset before an unowned dress because the dress depends on
        // the selected fruit; the puppy skin is then derived from the (re-)equipped dress.
        inCoroutine = true;

        if (! shopManager.IsSelectedFruitUnlocked() )
        {
            // Reset dress to previous one
            shopManager.ResetShopToLastSelectedFruit();
            yield return shopManager.StartCoroutine(playerRef.SwitchDress(shopManager.GetSelectedDress().id));
        }
        else
        if ( !shopManager.GetSelectedDress().owned )
        {
            // Reset dress to previous one
            shopManager.ResetShopToLastSelectedDress();
            yield return shopManager.StartCoroutine(playerRef.SwitchDress(shopManager.GetSelectedDress().id));
        }

        // Reset puppy to previous skin if they weren't owned
        TorroVex.Shop.Dress selDress = shopManager.GetSelectedDress();
        if (!selDress.equipped)
            selDress.Equip();
        shopManager.UpdateSelPuppySkinFromDress();

        PuppySkin currentPuppySkin = shopManager.GetSelectedPuppySkin();
        // An unowned skin hides the puppy; an owned one is enabled with that skin's id.
        if (! currentPuppySkin.owned)
            yield return shopManager.StartCoroutine(playerRef.puppy.Disable());
        else
            yield return shopManager.StartCoroutine(playerRef.puppy.Enable(currentPuppySkin.id));

        inCoroutine = false;
    }

    /// <summary>
    /// Used when the puppy object was inactive on entering the puppy category: the skin is enabled
    /// first, and only then is the puppy scroller built, which also sets the buy buttons.
    /// </summary>
    private System.Collections.IEnumerator ChangePuppySkin()
    {
        inCoroutine = true;
        PuppySkin skin = shopManager.GetSelectedPuppySkin();

        SetBuyButton(false);
        BuyButtonsGroup.SetActive(false);
        btPlay.gameObject.SetActive(false);
        yield return shopManager.StartCoroutine(playerRef.puppy.Enable(skin.id));
        InitScrollerForPuppies();

        inCoroutine = false;
    }

    /// <summary>
    /// Swaps the player's puppy to the selected skin and moves it to its shop spot if it isn't
    /// there yet. It then shows the buy button with the skin's price only when the skin isn't
    /// owned.
    /// </summary>
    private System.Collections.IEnumerator ChangePlayerPuppySkinAfterScroller()
    {
        inCoroutine = true;
        PuppySkin skin = shopManager.GetSelectedPuppySkin();
        SetBuyButton(false);        
        BuyButtonsGroup.SetActive(false);
        btPlay.gameObject.SetActive(false);

        yield return shopManager.StartCoroutine(playerRef.puppy.Enable(skin.id));

        StrawberryShopItem playerPuppySkin = playerRef.puppy.GetComponentInChildren<StrawberryShopItem>();
        if (!playerPuppySkin.IsInShop())
            playerPuppySkin.GetComponent<StrawberryShopItem>().PlaceInShop();

        SetBuyButton(!skin.owned, skin.price);

        inCoroutine = false;
    }

    private System.Collections.IEnumerator ChangeShopCatAfterCoroutine(UIButton button)
    {
        // Waits one frame at a time until neither this page nor the shop manager is busy, then
        // performs the same category switch Signal_OnChangePage does when idle.
        while (inCoroutine || shopManager.InCoroutines())
        {
            yield return new WaitForEndOfFrame();
        }


        ClearScroller();
        ClearBoostScroller();
        ChangeShopCategory(button);
        waitForScrollerToStop = false;
    }

    private System.Collections.IEnumerator SetupWantedShopPageAfterCoroutine()
    {
        // Also waits for the shop manager to finish unloading assets before applying a requested
        // category.
        while (inCoroutine || shopManager.InCoroutines() || shopManager.IsUnloadingAssets())
        {
            yield return new WaitForEndOfFrame();
        }
        // If we enter the page with a preset, go to this gategory
        SetupWantedShopPage();
    }

    // Using UI Signals

    private void Signal_OnFreeCoinsButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        StrawberryCoinsServiceManager.Instance.OnFreeCoinsSelected();
    }

    private void Signal_BuyAllCharsButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        // Passing true also searches inactive children, so the in-app page is found while hidden.
        // Its category is set before GoToPage so the page opens on Characters.
        Manager<UIManager>.Get().GetComponentsInChildren<UIInAppPage>(true)[0].currentCategory = UIInAppPage.InAppCategories.Characters;
        Manager<UIManager>.Get().GoToPage("InAppPage");
    }

    private void Signal_BuyInAppCharButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        // Only the Dress and Puppy categories choose a pack: the selected unlock fruit's pack for
        // Dress, and the selected puppy skin's pack for Puppy.
        FruitType wantedFruitType = FruitType.Strawberry;
        Pack key = null;
        if (currentShopType == ShopType.Dress)
        {
            wantedFruitType = shopManager.GetSelectedCharacterFruit();
            key = shopManager.GetSelectedUnlockFruit().pack;
        }
        else if (currentShopType == ShopType.Puppy)
        {
            wantedFruitType = shopManager.GetSelectedPuppySkin().fruitType;
            key = shopManager.GetSelectedPuppySkin().pack;
        }

        // In a test build the pack is granted straight away instead of going through a store
        // purchase.
        if (MCUtilsBindings.IsMassiveTestBuild())
        {
            StrawberryGame.Instance.GiveInApp(key.id);
        }
        else
        {
            InAppUtils.PurchaseProduct(key.id);
        }
        UpdateShopUIElements(wantedFruitType);
    }

    private void Signal_BuyInAppPuppyAndCharButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        // Buys the pack that bundles the selected puppy skin with its character.
        Pack pack = shopManager.GetSelectedPuppySkin().packWithCharacter;
        if (MCUtilsBindings.IsMassiveTestBuild())
        {
            StrawberryGame.Instance.GiveInApp(pack.id);
            return;
        }
        InAppUtils.PurchaseProduct(pack.id);
    }
    public void UpdateBuyInapp(TorroVex.Shop.Pack pack)
    {
        // Only non-consumable packs that are now owned change the page; any other pack just
        // refreshes the labels for Strawberry. The item scan picks one of three layouts: character
        // plus puppy, character only, or puppy only.
        bool active = !pack.consumable && pack.owned;
        FruitType fruitType = FruitType.Strawberry;
        if (active)
        {
            bool hasUnlockFruit = false;
            bool hasPuppySkin = false;
            foreach (TorroVex.Shop.IShopItem item in pack.items)
            {
                if (!hasUnlockFruit && item.type == TorroVex.Shop.ItemType.UnlockFruit)
                {
                    hasUnlockFruit = true;
                }
                if (!hasPuppySkin && item.type == TorroVex.Shop.ItemType.PuppySkin)
                {
                    hasPuppySkin = true;
                }
            }
            if (hasUnlockFruit && hasPuppySkin)
            {
                // Character-and-puppy pack: hide the buy buttons and refresh labels for the
                // puppy's fruit.
                SetBuyButton(false);
                fruitType = this.shopManager.GetSelectedPuppySkin().fruitType;
            }
            else if (hasUnlockFruit && !hasPuppySkin)
            {
                // Character-only pack: the same button swap and scroller refresh
                // Signal_OnBuyRelease does after buying a character with coins.
                this.btBuyInAppChar.gameObject.SetActive(false);
                this.btPlay.gameObject.SetActive(true);
                this.changeButtonPoof.gameObject.SetActive(true);
                this.changeButtonPoof.Play();
                if (this.currentShopType == ShopType.Dress)
                {
                    this.UpdateCharactersScroller();
                }
                this.waitForScrollerToStop = false;
                if (this.newIcons[1] != null)
                {
                    this.newIcons[1].SetActive(this.shopManager.GetNewPuppiesNumber() > 0);
                }
                if (this.newIcons[2] != null)
                {
                    this.newIcons[2].SetActive(this.shopManager.GetNewBoxesNumber() > 0);
                }
                fruitType = this.shopManager.GetSelectedCharacterFruit();
            }
            else if (!hasUnlockFruit && hasPuppySkin)
            {
                // Puppy-only pack: play the poof and hide every buy button.
                this.changeButtonPoof.gameObject.SetActive(true);
                this.changeButtonPoof.Play();
                this.SetBuyButton(false, 0);
                this.BuyButtonsGroup.SetActive(false);
                fruitType = this.shopManager.GetSelectedPuppySkin().fruitType;
            }
        }
        this.UpdateShopUIElements(fruitType);
    }


    private void Signal_DisabledBuyButtonRelease(UIButton button)
    {
        // The popup key is built from the lowercased fruit name, e.g. FruitType.Strawberry gives
        // "popup_strawberrynotowned". Other categories show nothing.
        switch (currentShopType)
        {
            case ShopType.Fruit:
                Manager<UIRoot>.Get().ShowNotificationPopup("popup_" + selectedFruitBox.boxData.fruitType.ToString().ToLower() + "notowned");
                break;
            case ShopType.Puppy:
                Manager<UIRoot>.Get().ShowNotificationPopup("popup_" + shopManager.GetSelectedPuppy().fruitType.ToString().ToLower() + "notowned");
                break;
        }
    }


    // SIGNALS
    private void Signal_OnBackButtonRelease(UIButton button)
    {
        // Back is refused while any load runs or during the first idle LateUpdate after one.
        if ( inCoroutine || inCoroutineFrameCounter > -2 || shopManager.InCoroutines() )
            return;

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        UIManager.Instance.GoBack();
    }

    private void Signal_OnMoreCoinsRelease(UIButton button)
    {
        if ( inCoroutine || inCoroutineFrameCounter > -2 || shopManager.InCoroutines() || waitForScrollerToStop )
            return;

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().GetComponentsInChildren<UIInAppPage>(true)[0].currentCategory = UIInAppPage.InAppCategories.Coins;
        Manager<UIManager>.Get().GoToPage("InAppPage");
    }

    private void Signal_OnPlayRelease(UIButton button)
    {
        // playBtnPressed makes the scroller handlers ignore further input and keeps OnDisable from
        // re-enabling the third-person camera.
        waitForScrollerToStop = false;

        playBtnPressed = true;

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().GoToPage("IngamePage");
        // Pops pages until StartPage is directly below the in-game page on the stack.
        while ( ! Manager<UIManager>.Get().PeekPreviousPageFromStack().name.Equals("StartPage"))
            Manager<UIManager>.Get().PopPreviousPageFromStack();

        Manager<StrawberryGame>.Get().StartGame(true);
    }

    // MonoBehaviour
    private void OnEnable()
    {
        // These resets run on every enable, even when this isn't the active page; the full setup
        // below runs only for the active page.
        lastTouchId = -1;

        BuyCharAndPuppyObj.SetActive(false);


        fingerParticles.gameObject.SetActive(true);
        fingerParticles.Stop();

        prevDressId = null;
        prevSkinId = null;

        playBtnPressed = false;

        iconNewClothes.SetActive(false);

        // OnEnable can fire while another page is active, and in that case only the resets above
        // apply.
        if ( null == UIManager.Instance.ActivePage
            || UIManager.Instance.ActivePage.gameObject != gameObject)
            return;

		// Update IAP and data.
        StrawberryGame.Instance.TryRestoreFromCloud();

        boostPagesElements.SetActive(false);

        loadingWidget.SetActive(false);

        waitForScrollerToStop = false;

        // When nothing is loading, the counter jumps straight to -2 so the buttons respond at once
        // instead of waiting two idle frames.
        if (!inCoroutine && !shopManager.InCoroutines() && !shopManager.IsUnloadingAssets())
            inCoroutineFrameCounter = -2;

        // DISABLE third person camera
        StrawberryGame.Instance.DisableCamera();

        // The shop manager is told about entering the shop before any selected item is read from
        // it below.
        shopManager.OnEnterShop();


        btPlay.gameObject.SetActive(false);
        SetBuyButton(false);
        BuyButtonsGroup.SetActive(false);

        btLeft.gameObject.SetActive(false);
        btRight.gameObject.SetActive(false);

        fruitsElements.SetActive(false);
        tfPuppiesAbility.gameObject.SetActive(false);
        magnet.SetActive(false);
        btBuyInAppChar.gameObject.SetActive(false);

        // Setup Shop for current fruit
        UpdateShopUIElements(shopManager.GetSelectedCharacterFruit());

        // If loading is still under way, the requested category is applied later by
        // SetupWantedShopPageAfterCoroutine.
        if (!inCoroutine && !shopManager.InCoroutines() && !shopManager.IsUnloadingAssets())
        {
            // Setup Shop for Wanted Fruit (if requested)
            SetupWantedShopPage();
        }
        else
        {
            shopManager.StartCoroutine(SetupWantedShopPageAfterCoroutine());
        }

        addingFruit = false;
        // The on-screen fruit counter icon is where the flying fruit of a purchase animation end.
        endFruitsPosition = fruitsElements.transform.FindChild("FruitIcon").transform.position;

        for (int i = 0; i < newIcons.Length; ++i)
        {
            if (newIcons[i] != null)
                newIcons[i].SetActive(false);
        }
        newTagBigIcon.SetActive(false);
        puppiesBaloon.SetActive(false);
        tfPuppiesAbility.gameObject.SetActive(false);
        boxesBaloon.gameObject.SetActive(false);
        magnet.SetActive(false);

        // The new-puppy and new-box markers on the category buttons are set after every icon was
        // hidden above.
        if (newIcons[1] != null) {
            newIcons[1].SetActive(shopManager.GetNewPuppiesNumber() > 0);
        }
        if (newIcons[2] != null) {
            newIcons[2].SetActive(shopManager.GetNewBoxesNumber() > 0);
        }

        // Animated fruit objects
        GameObject fruitObject = fruitsElements.transform.FindChild("FruitIcon").gameObject;
        // Each pooled copy draws 10 sorting orders above the source icon, starts hidden, and is
        // named AnimFruit_1 to AnimFruit_10 with a start time of -1.
        for (int i = 0; i < animatedFruits.Length; ++i)
        {
            animatedFruits[i] = new UIRewardPage.AnimatedObject();
            animatedFruits[i].obj = Instantiate(fruitObject) as GameObject;
            animatedFruits[i].rndr = animatedFruits[i].obj.GetComponent<SpriteRenderer>();
            animatedFruits[i].rndr.sortingOrder += 10;
            animatedFruits[i].obj.SetActive(false);
            animatedFruits[i].obj.name = "AnimFruit_" + (i + 1);
            animatedFruits[i].startAnimTime = -1f;
        }
    }

    private void OnDisable()
    {
        // The finger trail is switched off on every disable, whether or not this page is active.
        fingerParticles.gameObject.SetActive(false);
        fingerParticles.Stop();

        if ( null == UIManager.Instance.ActivePage
            || UIManager.Instance.ActivePage.gameObject != gameObject)
            return;

        // Hides the big all-chars card that the Dress category may have left visible.
        if (shopManager != null && shopManager.GetAllCharsBig() != null )
            shopManager.GetAllCharsBig().gameObject.SetActive(false);

        ClearScroller();
        ClearBoostScroller();

        fruitsElements.SetActive(false);

        // Null entries are skipped: the pool may not have been created if OnEnable returned early.
        for ( int i=0; i<animatedFruits.Length; ++i )
        {
            if (animatedFruits[i].obj == null)
                continue;

            DestroyImmediate(animatedFruits[i].obj);
        }

        // Reset indices of selected items in case we don't bought anything from current scroller
        if (shopManager != null)
        {
            // StartCoroutine returns at ResetAll's first yield, so OnExitShop runs right away
            // rather than after the reset has finished.
            shopManager.StartCoroutine(ResetAll());

            shopManager.OnExitShop();
        }

        // When Play was pressed the game takes over the camera, so it is re-enabled only on other
        // exits.
        if (!playBtnPressed && StrawberryGame.Instance != null)
            StrawberryGame.Instance.EnableCamera();

        ClearTagNewArray();
        

        // Re-enable animators
        Animator playerAnimator = playerRef.gameObject.GetComponentInChildren<Animator>();
        if (playerAnimator != null)
            playerAnimator.enabled = true;

        if ( puppyRef != null)
        {
            Animator puppyAnimator = puppyRef.gameObject.GetComponentInChildren<Animator>();
            if ( puppyAnimator != null )
                puppyAnimator.enabled = true;
        }
    }

    private void Signal_OnChangePage(UIButton button)
    {
        // When busy, the switch is deferred rather than dropped, and the clicked button is kept
        // for it.
        if (!inCoroutine && !shopManager.InCoroutines())
        {
            ClearScroller();
            ClearBoostScroller();
            ChangeShopCategory(button);
            waitForScrollerToStop = false;
        }
        else
            shopManager.StartCoroutine(ChangeShopCatAfterCoroutine(button));
    }

    private void Signal_OnRightRelease(UIButton button)
    {
        // Only the Dress category acts on the arrows; puppy and fruit selections change through
        // the scroller.
        if ( inCoroutine || inCoroutineFrameCounter > -2 || shopManager.InCoroutines() )
            return;

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        switch (currentShopType)
        {
            case ShopType.Dress:
                {
                    // Change Dress
                    shopManager.StartCoroutine(ChangeDress(true));
                }
                break;

            case ShopType.Puppy:
                // Don't handle new skins, we'll do it when the scroller stops
                break;

            case ShopType.Fruit:
                // Don't handle new skins, we'll do it when the scroller stops
                break;
        }
    }

    private void Signal_OnLeftRelease(UIButton button)
    {
        if (inCoroutine || inCoroutineFrameCounter > -2 || shopManager.InCoroutines() )
            return;

        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        switch (currentShopType)
        {
            case ShopType.Dress:
                {
                    // Change Dress
                    shopManager.StartCoroutine(ChangeDress(false));
                }
                break;

            case ShopType.Puppy:
                // Don't handle new skins, we'll do it when the scroller stops
                break;

            case ShopType.Fruit:
                // Don't handle new skins, we'll do it when the scroller stops
                break;
        }
    }

    private void Signal_OnBuyRelease(UIButton button)
    {
        // Also refused while a scroller snap is pending, so the purchase always applies to the
        // settled selection.
        if ( inCoroutine || inCoroutineFrameCounter > -2 || shopManager.InCoroutines() || waitForScrollerToStop)
            return;

        int totalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        bool buyIsOk = false;

        switch (currentShopType)
        {
            case ShopType.Dress:
                {
                    int price;
                    // While the character's fruit is locked, the price charged is the unlock price
                    // instead of the dress price.
                    if (!shopManager.IsSelectedFruitUnlocked())
                        price = shopManager.GetSelectedUnlockFruit().price;
                    else
                        price = shopManager.GetSelectedDress().price;

                    if (totalCoins >= price)
                    {
                        buyIsOk = true;
                        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopCash();

                        // This handles the Fruit unlocking as well as the dress
                        bool unlockFruit = !shopManager.IsSelectedFruitUnlocked();
                        if (! shopManager.GetSelectedDress().owned)
                            shopManager.BuySelectedDress();

                        // This adds the pack items to the inventory
                        if ( unlockFruit && shopManager.GetSelectedUnlockFruit().hasPack )
                        {
                            Pack pack = shopManager.GetSelectedUnlockFruit().pack;
                            // Grants the unlock fruit's pack contents through the same path a
                            // store purchase uses, passing false as the second argument.
                            StrawberryGame.Instance.GiveInApp(pack.id, false);
                        }

                        BuyButtonsGroup.SetActive(false);
                        btBuyItem.gameObject.SetActive(false);
                        btPlay.gameObject.SetActive(true);
                        changeButtonPoof.gameObject.SetActive(true);
                        changeButtonPoof.Play();
                        // Owning the dress changes the character card, so the scroller is rebuilt
                        // and the pending snap flag cleared.
                        UpdateCharactersScroller();
                        waitForScrollerToStop = false;

                        if (newIcons[1] != null) {
                            newIcons[1].SetActive(shopManager.GetNewPuppiesNumber() > 0);
                        }
                        if (newIcons[2] != null) {
                            newIcons[2].SetActive(shopManager.GetNewBoxesNumber() > 0);
                        }
                    }
                    else
                    {
                        // Show popup not enough coins
                        chars = shopManager.GetCaractersList();
                        Manager<UIRoot>.Get().ShowNotEnoughCoinsPopup();
                    }
                }
                break;

            case ShopType.Puppy:
                {
                    if (totalCoins >= shopManager.GetSelectedPuppySkin().price)
                    {
                        buyIsOk = true;
                        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopCash();
                        shopManager.BuySelectedPuppySkin();
                        changeButtonPoof.gameObject.SetActive(true);
                        changeButtonPoof.Play();
                        SetBuyButton(false);
                        BuyButtonsGroup.SetActive(false);
                    }
                    else
                    {
                        Manager<UIRoot>.Get().ShowNotEnoughCoinsPopup();
                    }
                }
                break;

            case ShopType.Fruit:
                {
                    if (totalCoins >= selectedFruitBox.boxData.price)
                    {
                        buyIsOk = true;
                        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopCash();
                        // Started before BuySelectedFruitBox so the count-up reads the fruit
                        // quantity held before this purchase and adds the box quantity on top.
                        StartFruitBoughtAnimation(selectedFruitBox.boxData.quantity);
                        shopManager.BuySelectedFruitBox(selectedFruitBox);
                        // Fruit boxes can be bought again, so the buy button stays up with the
                        // same price.
                        SetBuyButton(true, selectedFruitBox.boxData.price);
                    }
                    else
                    {
                        Manager<UIRoot>.Get().ShowNotEnoughCoinsPopup();
                    }
                }
                break;
        }

        tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();

        // The cash sound already played on success, so the plain click plays only when nothing was
        // bought.
        if (buyIsOk == false)
            Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
    }


    private void Signal_ElementsScrollerSnapXChanged(UIScroller scroller)
    {
        // Snap changes caused by loading, or after Play was pressed, are not treated as a user
        // selection.
        if (inCoroutine || shopManager.InCoroutines() || playBtnPressed)
            return;

        waitForScrollerToStop = true;
        // Only the target snap is recorded here; Update applies it in OnSnapXChanged once the
        // scroller has settled.
        newScrollerSnapX = scroller.snapX;
        newTagBigIcon.SetActive(false);
    }

    // Update methods
    private void RefreshAdsVideoButton()
    {

        // On the dress page, if we have video ads, we want to display the button. If not we want to display the "More Coins"button
        // We also want to disable the button if we don't have coins
        bool dressPageAndCanWatchAds = (StrawberryCoinsServiceManager.Instance.IsFreeCoinsVideoAvailable()) && (currentShopType == ShopType.Dress);

    }

    // Getters
    public ShopType GetCurrentShopType()
    {
        return currentShopType;
    }

    private void OnSnapXChanged()
    {
		// Each category returns early when the settled snap equals the previous one. Snaps are
		// negated item indices, so snap -2 selects item 2 and refreshes the labels for the fruit
		// at index 2.
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopScrollerChange();

        bool refreshButtons = true;

        switch (currentShopType)
        {
            case ShopType.Dress:
                if (prevCharacterScrollerSnapX == newScrollerSnapX)
                    return;

                // A positive snap can only be 1, the all-chars card, since the character
                // scroller's end interval is at most 1.
                if ( newScrollerSnapX > 0 ) // All Chars card
                {
                    refreshButtons = false;
                    prevCharacterScrollerSnapXBeforeAllChars = prevCharacterScrollerSnapX;
                    StrawberryShopItem playerDress = playerRef.gameObject.GetComponentInChildren<StrawberryShopItem>();
                    playerDress.gameObject.SetActive(false);

                    // The big card sits 0.6 units above the player's dress in the dress's local
                    // space, at 0.9 scale, while the dress itself is hidden.
                    shopManager.GetAllCharsBig().transform.position = playerDress.transform.TransformPoint(Vector3.up*0.6f);
                    shopManager.GetAllCharsBig().transform.localScale = Vector3.one*0.9f;
                    shopManager.GetAllCharsBig().gameObject.SetActive(true);

                    tfItemName.gameObject.SetActive(false);
                    tfAllCharsName.gameObject.SetActive(true);

                    // "All Chars" text
                    tfAllCharsName.text = StrawberryDataLoader.Instance.GetLocaleString("store_characters_allcharactersdesc");
                    btLeft.gameObject.SetActive(false);
                    btRight.gameObject.SetActive(false);
                    btPlay.gameObject.SetActive(false);
                    btDisabledBuyItem.gameObject.SetActive(false);
                    btBuyItem.gameObject.SetActive(false);
                    btBuyAllChars.gameObject.SetActive(true);
                    BuyButtonsGroup.SetActive(false);

                    // Play FX
                    foreach (ParticleSystem ps in buyAllCharsFx)
                    {
                        ps.gameObject.SetActive(true);
                        ps.Play();
                    }
                }
                else
                {
					bool changeDress = true;
                    // Leaving the all-chars card: the hidden dress is shown again (searched with
                    // inactive children included) and the big card is hidden.
                    if ( prevCharacterScrollerSnapX > 0) // All Chars card
					{
                        StrawberryShopItem playerDress = playerRef.gameObject.GetComponentsInChildren<StrawberryShopItem>(true)[0];
                        playerDress.gameObject.SetActive(true);
                        shopManager.GetAllCharsBig().gameObject.SetActive(false);

                        // If we return to the card shown before the all chars card, keep the current dress and only restore the buttons.
                        if (newScrollerSnapX == prevCharacterScrollerSnapXBeforeAllChars )
                        {
                            changeDress = false;
                            btRight.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
                            btLeft.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
                            SetBuyButtonForDress();
                            btPlay.gameObject.SetActive(shopManager.GetSelectedDress().owned && shopManager.IsSelectedFruitUnlocked());
                        }

                        // Reset to the "not on all-chars card" value that Update checks.
                        prevCharacterScrollerSnapXBeforeAllChars = 1;
                    }

					if ( changeDress == true )
					{

	                    // The shop manager takes a non-negative character index, hence the negated
	                    // snap.
	                    shopManager.CharacterChanged(-newScrollerSnapX);
	                    selectedDress = shopManager.GetSelectedCharacter();
	                    shopManager.StartCoroutine(ChangeCharacter());
					}
                }
                prevCharacterScrollerSnapX = newScrollerSnapX;
                break;

            case ShopType.Puppy:
                if (prevPuppiesScrollerSnapX == newScrollerSnapX)
                    return;

                // The shop manager's puppy selection is updated before the skin swap reads it.
                shopManager.PuppyChanged(-newScrollerSnapX);
                shopManager.StartCoroutine(ChangePlayerPuppySkinAfterScroller());
                prevPuppiesScrollerSnapX = newScrollerSnapX;
                newTagBigIcon.SetActive(shopManager.GetSelectedPuppySkin().isNewShopSession && shopManager.GetSelectedPuppySkin().fruitType != FruitType.Strawberry);
                break;

            case ShopType.Fruit:
                if (prevFruitScrollerSnapX == newScrollerSnapX)
                    return;

                shopManager.BoxChanged(-newScrollerSnapX);
                // Clones the newly selected box into the centered display spot, replacing the
                // previous clone.
                UpdateFruitBoxTransform(shopManager.GetSelectedFruitBox().gameObject.GetComponent<StrawberryShopItem>());
                prevFruitScrollerSnapX = newScrollerSnapX;
                newTagBigIcon.SetActive(shopManager.GetSelectedBox().isNewShopSession && shopManager.GetSelectedBox().fruitType != FruitType.Strawberry);
                break;
        }

        // Skipped on the all-chars card, whose buttons and name were set above.
        if ( refreshButtons )
            UpdateShopUIElements(ShopUtils.GetFruitTypeByIndex(-newScrollerSnapX));
    }

    //set the buy button for each state of dress: not bought, soldout etc...
    void SetBuyButtonForDress()
    {
        // Chooses the dress buy UI. Store buttons appear only for a locked, not coming-soon fruit
        // that has a pack: a buyable one gets the coin-plus-store group and an unbuyable one only
        // the store button. Otherwise a plain buy button is shown when the dress is unowned or its
        // fruit is locked.
        BuyButtonsGroup.SetActive(false);
        btBuyInAppChar.gameObject.SetActive(false);

        TorroVex.Shop.Dress selDress = shopManager.GetSelectedDress();
        // For an unlocked fruit this holds the dress price; for a locked fruit it holds the
        // fruit's unlock price.
        int unlockprice = shopManager.IsSelectedFruitUnlocked() ? selDress.price : shopManager.GetUnlockPrice();
        TorroVex.Shop.UnlockFruit unlockFruit = shopManager.GetSelectedUnlockFruit();
        bool showPackButtons = !unlockFruit.owned && !unlockFruit.comingSoon && unlockFruit.hasPack;
        bool showBuyButton = (!selDress.owned || !shopManager.IsSelectedFruitUnlocked()) && !showPackButtons;


        if (showPackButtons)
        {
            if (unlockFruit.buyable)
            {
                showBuyButton = false;
                BuyButtonsGroup.SetActive(true);
                BuyButtonsGroup.transform.FindChild("BuyButton").GetComponentsInChildren<UITextField>(true)[0].text = unlockprice.ToString();
                InAppUtils.Product p = InAppUtils.GetProductFromName(unlockFruit.pack.id);
                // "---" is shown when the store has no product for the pack id.
                if (p != null)
                {
                    BuyButtonsGroup.transform.FindChild("BuyInAppCharButton").GetComponentsInChildren<UITextField>(true)[0].text = p.price;
                }
                else
                {
                    BuyButtonsGroup.transform.FindChild("BuyInAppCharButton").GetComponentsInChildren<UITextField>(true)[0].text = "---";
                }
            }
            else
            {
                btBuyInAppChar.gameObject.SetActive(showPackButtons);
                InAppUtils.Product p = InAppUtils.GetProductFromName(unlockFruit.pack.id);
                if (p != null)
                {
                    btBuyInAppChar.transform.GetComponentInChildren<UITextField>().text = p.price;
                }
                else
                {
                    btBuyInAppChar.transform.GetComponentInChildren<UITextField>().text = "---";
                }
            }
        }

        // Runs in every branch so the plain buy button is hidden whenever a store layout replaces
        // it.
        SetBuyButton(showBuyButton, unlockprice);
    }
    /// <summary>
    /// Every call first stops and hides the all-chars sparkle effects and the all-chars button,
    /// then decides by category whether the plain, disabled or combined buy button shows.
    /// </summary>
    private void SetBuyButton(bool active, int price = 0)
    {
        foreach (ParticleSystem ps in buyAllCharsFx)
        {
            ps.Stop();
            ps.Clear();
            ps.gameObject.SetActive(false);
        }
        btBuyAllChars.gameObject.SetActive(false);
        BuyCharAndPuppyObj.SetActive(active);
        bool activeButtonItem = active;
        bool buyButtonDisabled = false;

        if (active == true)
        {
            // A negative price is shown as "-".
            tfBuyButton.text = price >= 0 ? price.ToString() : "-";

            switch (currentShopType)
            {
                case ShopType.Fruit:
                    {
                        BuyCharAndPuppyObj.SetActive(false);
                        BuyButtonsGroup.SetActive(false);
                        btBuyInAppChar.gameObject.SetActive(false);
                        // Fruit boxes of a coming-soon fruit get no buy button, and boxes of a
                        // locked fruit get the disabled one.
                        activeButtonItem = !shopManager.IsFruitComingSoon(selectedFruitBox.fruitType);
                        buyButtonDisabled = !shopManager.IsFruitUnlocked(selectedFruitBox.fruitType);
                        break;
                    }

                case ShopType.Puppy:
                {
                        BuyButtonsGroup.SetActive(false);
                        btBuyInAppChar.gameObject.SetActive(false);
                        // Puppy skins never use the plain buy button. A locked, not coming-soon
                        // fruit shows the combined character-plus-puppy offer, and an unlocked
                        // fruit with an unowned skin shows the coin-plus-store group.
                        activeButtonItem = false;
                        buyButtonDisabled = !shopManager.IsFruitUnlocked(shopManager.GetSelectedPuppySkin().fruitType);
                        BuyCharAndPuppyObj.SetActive(buyButtonDisabled && !shopManager.IsFruitComingSoon(shopManager.GetSelectedPuppySkin().fruitType));
                        if(!buyButtonDisabled && !shopManager.GetSelectedPuppySkin().owned )
                        {
                            BuyButtonsGroup.SetActive(true);
                        }
                        // activeInHierarchy also depends on the parent objects, so the combined
                        // offer counts only when it is really visible.
                        if (BuyCharAndPuppyObj.activeInHierarchy)
                        {
                            SetupCharAndPuppyButton();
                        }
                        else
                        {
                            InAppUtils.Product p = InAppUtils.GetProductFromName(shopManager.GetSelectedPuppySkin().packId);
                            if (p != null)
                            {
                                BuyButtonsGroup.transform.FindChild("BuyInAppCharButton").GetComponentsInChildren<UITextField>(true)[0].text = p.price;
                            }
                            else
                            {
                                BuyButtonsGroup.transform.FindChild("BuyInAppCharButton").GetComponentsInChildren<UITextField>(true)[0].text = "---";
                            }
                            BuyButtonsGroup.transform.FindChild("BuyButton").GetComponentsInChildren<UITextField>(true)[0].text = shopManager.GetSelectedPuppySkin().price.ToString();
                        }
                        break;
                    }

                case ShopType.Dress:
                    {
                        BuyCharAndPuppyObj.SetActive(false);
                        // A dress gets a buy button only when it is unowned and its fruit isn't
                        // coming soon.
                        activeButtonItem = !shopManager.IsFruitComingSoon(shopManager.GetSelectedDress().fruitType) && ! shopManager.GetSelectedDress().owned;
                        break;
                    }

                default:
                    buyButtonDisabled = false;
                    break;
            }

            // The plain button gives way to the combined offer whenever the offer is visible. The
            // Disabled state only changes how the button looks and responds.
            btBuyItem.gameObject.SetActive(activeButtonItem && !BuyCharAndPuppyObj.activeInHierarchy);
            btBuyItem.State = buyButtonDisabled ? UIButton.StateType.Disabled : UIButton.StateType.Enabled;
        }
        else
        {
            // On the inactive path activeButtonItem is false, so this always hides the plain
            // button.
            btBuyItem.gameObject.SetActive(activeButtonItem && !BuyCharAndPuppyObj.activeInHierarchy);
        }

        // The disabled-look button is a separate object, shown only when a buy button is wanted
        // but its fruit is locked.
        btDisabledBuyItem.gameObject.SetActive(activeButtonItem && buyButtonDisabled && !BuyCharAndPuppyObj.activeInHierarchy);
    }
    private void SetupCharAndPuppyButton()
    {
        // The offer text is the store price of the skin's pack that includes the character, or
        // "---" when the store has no such product.
        InAppUtils.Product p = InAppUtils.GetProductFromName(shopManager.GetSelectedPuppySkin().packWithCharacterId);
        if (p != null)
        {
            BuyCharAndPuppyObj.transform.GetComponentInChildren<UITextField>().text = p.price;
        }
        else
        {
            BuyCharAndPuppyObj.transform.GetComponentInChildren<UITextField>().text = "---";
        }

        FruitType wantedFruitType = shopManager.GetSelectedPuppySkin().fruitType;
        SpriteRenderer charSprite = BuyCharAndPuppyObj.transform.FindChild("charIcon").GetComponent<SpriteRenderer>();
        charSprite.sprite = Manager<UIDatas>.Get().GetCharSpriteIcon(wantedFruitType);
        // Huckleberry's character icon is drawn at sorting order 7 and every other character's at
        // 5.
        charSprite.sortingOrder = wantedFruitType == FruitType.Huckleberry ? 7 : 5;
        BuyCharAndPuppyObj.transform.FindChild("puppyIcon").GetComponent<SpriteRenderer>().sprite = Manager<UIDatas>.Get().GetPuppySpriteIcon(wantedFruitType);
    }

    /// <summary>
    /// Update fruit, coin .., and item name / not owned text etc. 
    /// </summary>
    private void UpdateShopUIElements(FruitType selectedFruit)
    {
        // Every balloon, name field and magnet is hidden first, so each category shows only what
        // its own case turns on.
        puppiesBaloon.SetActive(false);
        tfPuppiesAbility.gameObject.SetActive(false);
        boxesBaloon.gameObject.SetActive(false);
        magnet.SetActive(false);
        fruitIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruit);
        tfFruits.text = StrawberryPersistentData.Instance.GetFruitQuantity(selectedFruit).ToString();
        tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
        tfItemName.gameObject.SetActive(false);
        tfAllCharsName.gameObject.SetActive(false);
        bool itemNameVisible = false;

        switch (currentShopType)
        {
            case ShopType.Boost:
                itemNameVisible = false;
                break;

            case ShopType.Dress:
                {
                    if (selectedDress != null)
                    {
                        // Locale key is the lowercased fruit name plus "_char". With no selected
                        // dress (while the scroller is rebuilt) the all-chars text shows instead.
                        tfItemName.text = StrawberryDataLoader.Instance.GetLocaleString(selectedDress.fruitType.ToString().ToLower() + "_char");
                    }

                    itemNameVisible = selectedDress != null;
                    tfAllCharsName.gameObject.SetActive(!itemNameVisible);
                    break;
                }

            case ShopType.Fruit:
                {
                    itemNameVisible = false;
                    if (selectedFruitBox != null)
                    {
                        // The balloon shows the selected box's fruit sprite and the quantity it
                        // contains.
                        boxesBaloon.gameObject.SetActive(true);
                        boxesBaloon.FindChild("FruitIcon").GetComponent<SpriteRenderer>().sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitBox.boxData.fruitType);
                        boxesBaloon.FindChild("FruitPrizeText").GetComponent<UITextField>().text = selectedFruitBox.boxData.quantity.ToString();
                        newTagBigIcon.SetActive(shopManager.GetSelectedBox().isNewShopSession && shopManager.GetSelectedBox().fruitType != FruitType.Strawberry);
                        tfAllCharsName.gameObject.SetActive(false);
                    }

                    break;
                }

            case ShopType.Puppy:
                {
                    FruitType wantedFruitType = shopManager.GetSelectedPuppySkin().fruitType;
                    if (shopManager.GetSelectedPuppySkin() != null)
                    {
                        tfItemName.text = StrawberryDataLoader.Instance.GetLocaleString(wantedFruitType.ToString().ToLower() + "_puppy");
                    }

                    itemNameVisible = shopManager.GetSelectedPuppySkin() != null;
                    newTagBigIcon.SetActive(shopManager.GetSelectedPuppySkin().isNewShopSession && wantedFruitType != FruitType.Strawberry);

                    puppiesBaloon.SetActive(true);
                    tfPuppiesAbility.gameObject.SetActive(!shopManager.IsFruitComingSoon(wantedFruitType));
                    magnet.SetActive(tfPuppiesAbility.gameObject.activeSelf);
                    // A locked fruit that isn't coming soon shows the generic "shop_char_puppy"
                    // text; otherwise the key is "puppies_doubler_descr_" plus the lowercased
                    // fruit name.
                    if (!shopManager.IsFruitUnlocked(wantedFruitType) && !shopManager.IsFruitComingSoon(wantedFruitType))
                    {
                        tfPuppiesAbility.text = StrawberryDataLoader.Instance.GetLocaleString("shop_char_puppy");
                    }
                    else
                    {
                        tfPuppiesAbility.text = StrawberryDataLoader.Instance.GetLocaleString("puppies_doubler_descr_" + wantedFruitType.ToString().ToLower());
                    }
                    charIcon.sprite = Manager<UIDatas>.Get().GetCharSpriteIcon(wantedFruitType);
                    tfAllCharsName.gameObject.SetActive(false);

                    break;
                }
        }

        tfItemName.gameObject.SetActive(itemNameVisible);
    }

    // Selects the shop category requested before entering the page
    private void SetupWantedShopPage()
    {
		// Acts only when this is the active page. Picks the toggle button for the requested
		// category and activates it, which leads to ChangeShopCategory, then resets the request to
		// Dress so a later entry without a request opens on dresses.
		if ( null != UIManager.Instance.ActivePage
    	    && UIManager.Instance.ActivePage.gameObject == gameObject)
           {
            // Go to the category requested earlier

                    switch ( Manager<UIDatas>.Get().wantedShopPage )
                    {
                        case ShopType.Dress:
                            toggleButton.firstActive = buttonsInToggle[0];
                            break;
                        case ShopType.Boost:
                            toggleButton.firstActive = buttonsInToggle[3];
                            break;
                        case ShopType.Puppy:
                            toggleButton.firstActive = buttonsInToggle[1];
                            break;
                        case ShopType.Fruit:
                            toggleButton.firstActive = buttonsInToggle[2];
                            break;
        
                        default:
                            break;
                    }
                    toggleButton.SetActiveButton(toggleButton.firstActive);
        
                    Manager<UIDatas>.Get().wantedShopPage = ShopType.Dress;

        }

    }

    // Change UI when switching categories
    private void ChangeShopCategory(UIButton button)
    {
        // Behavior is keyed on the button's name: ShopButton1 for dresses, 2 for puppies, 3 for
        // fruit boxes and 4 for boosts. The boost button swaps the whole shop element group for
        // the boost group.
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayShopToggleCategory();

        string omniataPageID = String.Empty;

        newTagBigIcon.SetActive(false);

        boostPagesElements.SetActive(button.name.Equals("ShopButton4"));
        shopPageElements.SetActive(!button.name.Equals("ShopButton4"));
        shopPageDAElements.SetActive(shopPageElements.activeInHierarchy);

        fruitsElements.SetActive(button.name.Equals("ShopButton3"));

        btLeft.gameObject.SetActive(button.name.Equals("ShopButton1"));
        btRight.gameObject.SetActive(button.name.Equals("ShopButton1"));

        boostScroller.gameObject.SetActive(button.name.Equals("ShopButton4"));

        btPlay.gameObject.SetActive(false);

        switch (button.name)
        {
            case "ShopButton1":
                {
                    // Dresses animate the player and freeze the puppy, puppies do the opposite,
                    // and fruit and boosts freeze both.
                    playerRef.gameObject.GetComponentInChildren<Animator>().enabled = true;
                    if (puppyRef != null)
                    {
                        Animator puppyAnimator = puppyRef.gameObject.GetComponentInChildren<Animator>();
                        if (puppyAnimator != null)
                        {
                            puppyAnimator.enabled = false;
                        }
                    }
                    shopLight.localRotation = shopLightPrevLocalRot;
                    omniataPageID = "shop_character";

                    // Keeps the dress held on first entry to this category, so a later reset has
                    // something to return to.
                    if (prevDressId == null)
                        prevDressId = shopManager.GetSelectedDress().id;

                    // Aligns the shop manager's indices with the selected fruit before the
                    // character scroller is built from them.
                    shopManager.SetIndicesToSelectedFruit();
                    InitScrollerForCharacters();
                    SetBuyButtonForDress();
                }
                break;

            case "ShopButton2":
                {
                    playerRef.gameObject.GetComponentInChildren<Animator>().enabled = false;
                    if (puppyRef != null)
                    {
                        Animator puppyAnimator = puppyRef.gameObject.GetComponentInChildren<Animator>();
                        if (puppyAnimator != null)
                        {
                            puppyAnimator.enabled = true;
                        }
                    }

                    shopManager.GetAllCharsBig().gameObject.SetActive(false);
                    shopLight.localRotation = shopLightPrevLocalRot;
                    omniataPageID = "shop_puppy";

					// If the puppy is already visible, its skin is swapped and the scroller built
					// right away; otherwise ChangePuppySkin enables it first and builds the
					// scroller when done.
					if ( playerRef.puppy.gameObject.activeInHierarchy )
					{
						shopManager.StartCoroutine(ChangePlayerPuppySkinAfterScroller());
						InitScrollerForPuppies();
					}
					else
	                    shopManager.StartCoroutine(ChangePuppySkin());
                }
                break;

            case "ShopButton3":
                {
                    playerRef.gameObject.GetComponentInChildren<Animator>().enabled = false;
                    if (puppyRef != null)
                    {
                        Animator puppyAnimator = puppyRef.gameObject.GetComponentInChildren<Animator>();
                        if (puppyAnimator != null)
                        {
                            puppyAnimator.enabled = false;
                        }
                    }

                    shopManager.GetAllCharsBig().gameObject.SetActive(false);
                    shopLight.localRotation = Quaternion.identity;
                    omniataPageID = "shop_fruit";
                    InitScrollerForFruits();
                    // selectedFruitBox was set by InitScrollerForFruits through
                    // UpdateFruitBoxTransform.
                    SetBuyButton(true, selectedFruitBox.boxData.price);
                }
                break;

            case "ShopButton4":
                {
                    playerRef.gameObject.GetComponentInChildren<Animator>().enabled = false;
                    if (puppyRef != null)
                    {
                        Animator puppyAnimator = puppyRef.gameObject.GetComponentInChildren<Animator>();
                        if (puppyAnimator != null)
                        {
                            puppyAnimator.enabled = false;
                        }
                    }

                    shopManager.GetAllCharsBig().gameObject.SetActive(false);
                    shopLight.localRotation = shopLightPrevLocalRot;
                    omniataPageID = "shop_boost";

                    StrawberryBoostsManager.Instance.OnEnterBoostsCategory();
                    InitBoostsScroller();
                }
                break;
        }

        // The category id is reported to the tracking manager only when that manager exists.
        if ( StrawberryOmniataManager.Instance != null )
            StrawberryOmniataManager.Instance.TrackUiMenu(omniataPageID);

        // Labels follow the fruit at the scroller's current snap, converted from the negated snap
        // to an index.
        UpdateShopUIElements(ShopUtils.GetFruitTypeByIndex(-elementsScroller.snapX));
    }

    // Remove a tag from the list for a specific Fruit type
    private void DestroyTagByFruit(FruitType fruitType)
    {
        // Destroys the tag at the fruit's scroller index, if there is one, and refreshes the
        // new-puppies marker.
        int fruitIndex = ShopUtils.GetIndexFromFruitType(fruitType);
        if (tagsOnScroller != null && tagsOnScroller[fruitIndex] != null)
        {
            if (tagsOnScroller[fruitIndex] != null)
                DestroyImmediate(tagsOnScroller[fruitIndex].tagObj);
            tagsOnScroller[fruitIndex] = null;
        }

        newIcons[1].SetActive(shopManager.GetNewPuppiesNumber() > 0);
    }

    // Add a coming soon or a new tag at a specific index (which is fruitIndex essentially)
    // Get appropriately localized content
    private void AddTag(TagTypes tagType, int index)
    {
        // The tag offset is left x, up y and forward z: a "new" tag gets (-0.4, 1.1, -2) and a
        // coming-soon tag (0, 0.2, -2). tagsOnScroller must already be allocated with more than
        // index entries.
        TagObject tagObj = null;
        Vector3 offset = Vector3.zero;
        float x = 0.0f;
        float y = 1.1f;
        float z = -2f;
        switch (tagType)
        {
            case TagTypes.tagNew:
                x = 0.4f;
                y = 1.1f;
                offset = Vector3.left * x + Vector3.up * y + Vector3.forward * z;
                tagObj = new TagObject((GameObject)Instantiate(newTagPrefab), offset);
                break;

            case TagTypes.tagComingSoon:
                x = 0.0f;
                y = 0.2f;
                offset = Vector3.left * x + Vector3.up * y + Vector3.forward * z;
                tagObj = new TagObject((GameObject)Instantiate(comingSoonObj), offset);
				UITextField uiTextField = tagObj.tagObj.transform.FindChild("ComingSoonText").GetComponent<UITextField>();
                uiTextField.text = StrawberryDataLoader.Instance.GetLocaleString("shop_coming_soon");
				// The text is refreshed right after being set so the new string is shown.
				uiTextField.UpdateText();
                break;
        }
        tagObj.tagObj.SetActive(true);
        tagsOnScroller[index] = tagObj;
    }

    // Boost Scroller handling
    private void InitBoostsScroller()
    {
        // Each boost is placed one step further down, with step = (nine-slice height - 0.3) ×
        // vertical UI scale. For example, a height of 1.3 at scale 1 puts three boosts at y = 0,
        // -1 and -2. The area is padded 0.2 at both ends and snapY runs from 0 to count - 1.
        currentShopType = UIShopPage.ShopType.Boost;
        StrawberryBoostsManager.BoostData[] boostsData = StrawberryBoostsManager.Instance.boosts;
        float boostObjectHeight = (boostObjectPrefab.GetComponent<UINineSlice>().height - 0.3f) * UIManager.Instance.GetScaling(boostScroller.transform.lossyScale, UILayoutAndScaling.ScalingType.Both).y;

        boostScroller.BeginAddElements();

        for (int i = 0, l = boostsData.Length; i < l; ++i)
        {
            UIBoostObject boostUIObj = (Instantiate(boostObjectPrefab) as GameObject).GetComponent<UIBoostObject>();
            boostUIObj.InitBoostUI(boostsData[i], boostsUIObjects);
            boostUIObj.transform.position = boostScroller.transform.TransformPoint(new Vector3(0f, i * -boostObjectHeight));
            boostScroller.AddElement(boostUIObj.transform);

            boostsUIObjects.Add(boostUIObj);
        }

        boostScroller.EndAddElements();

        Rect totalAreaRect = boostScroller.TotalArea;
        totalAreaRect.yMin -= 0.2f;
        totalAreaRect.yMax += 0.2f;
        boostScroller.TotalArea = totalAreaRect;
        boostScroller.snapStartYInterval = 0;
        boostScroller.snapEndYInterval = boostsData.Length - 1;
        boostScroller.snapY = 0;
    }

    // Character Scroller handling
    private void InitScrollerForCharacters( bool updatingScroller )
    {
        // Would have been better to check if we changed category (to prevent spamming the screen with taps), but this saves a little bit of memory
        if (elementsScroller.NumberOfElements > 0 && currentShopType == ShopType.Dress && !updatingScroller )
            return;

        currentShopType    = UIShopPage.ShopType.Dress;
        SetBuyButtonForDress();
        btPlay.gameObject.SetActive(shopManager.GetSelectedDress().owned && shopManager.IsSelectedFruitUnlocked());
        if (btPlay.gameObject.activeInHierarchy)
        {
            btDisabledBuyItem.gameObject.SetActive(false);
        }
        // Cleared while the items are reattached, then set again after EndAddElements.
        selectedDress      = null;
        chars              = shopManager.GetCaractersList();

        // The snap interval is collapsed to 0 while elements are added and widened only
        // afterwards.
        elementsScroller.snapStartXInterval = 0;
        elementsScroller.snapEndXInterval = 0;
        ClearTagNewArray();
        tagsOnScroller = new TagObject[chars.Count];

        elementsScroller.BeginAddElements();
        
        // The all-chars card is added only while that pack isn't owned. It sits one snap space to
        // the left of character 0, which is snap 1.
        bool purchaseAllCharsDone = StrawberryDataLoader.Instance.GetPack("purchase_all_chars").owned;

        if (purchaseAllCharsDone == false)
        {
            // Add "all chars" card before characters
            Transform allCharsSmall = shopManager.GetAllCharsSmall();

            allCharsSmall.transform.position = elementsScroller.transform.TransformPoint(new Vector3(-elementsScroller.snapSpace.x, elementsScroller.ScrollArea.center.y, 0f));

            allCharsSmall.gameObject.SetActive(true);
            elementsScroller.AddElement(allCharsSmall);
        }

        // Add all characters
        for (int i = 0; i < chars.Count; ++i)
        {
            chars[i].gameObject.SetActive(true);
            // Character i is attached as scroller item i; only coming-soon characters get a tag.
            chars[i].GetComponent<StrawberryShopItem>().AttachToScroller(elementsScroller, i);

            // Add tag
            if (shopManager.IsFruitComingSoon(chars[i].fruitType))
                AddTag(TagTypes.tagComingSoon, i);
            else
                tagsOnScroller[i] = null;
        }

        elementsScroller.EndAddElements();

        selectedDress = shopManager.GetSelectedCharacter();

        // For example, 5 characters give a snap range of -4 to 1, or -4 to 0 once the all-chars
        // pack is owned.
        elementsScroller.snapStartXInterval = -chars.Count + 1;
        elementsScroller.snapEndXInterval = purchaseAllCharsDone ? 0 : 1;

        // Snap is the negated index of the selected character's fruit; it is also stored as the
        // previous snap so OnSnapXChanged doesn't treat it as a change.
        int fruitIndex = -ShopUtils.GetIndexFromFruitType(shopManager.GetSelectedCharacterFruit());
        elementsScroller.snapX = fruitIndex;
        prevCharacterScrollerSnapX = fruitIndex;
        prevCharacterScrollerSnapXBeforeAllChars = 1;
        
        if ( updatingScroller )
        {
            // A rebuild puts back the offset and velocity saved in UpdateCharactersScroller.
            elementsScroller.Offset = scrollerPrevOffset;
            elementsScroller.OffsetVelocity = scrollerPrevOffsetVel;
        }

        btRight.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());
        btLeft.gameObject.SetActive(shopManager.IsSelectedFruitUnlocked());

        // The player's dress goes to its shop spot and the new-dress blink is checked for the
        // selected character.
        playerRef.GetComponentInChildren<StrawberryShopItem>().PlaceInShop();

		CheckNewDressBlink();
    }

    private void InitScrollerForCharacters()
    {
        InitScrollerForCharacters(false);
    }

    private void UpdateCharactersScroller()
    {
        // selectedDress must be set; it is detached and unparented before the scroller is cleared.
        if (selectedDress.GetComponent<StrawberryShopItem>().IsInScroller())
            selectedDress.GetComponent<StrawberryShopItem>().DetachFromScroller();
        selectedDress.transform.parent = null;

        scrollerPrevOffset = elementsScroller.Offset;
        scrollerPrevOffsetVel = elementsScroller.OffsetVelocity;

        ClearScroller();

        // Placeholder used to access the original dress state
        StrawberryDress originalDress = playerRef.transform.GetComponentInChildren<StrawberryDress>();
        // Clones the player's current dress, tags the clone "PlayerDressUI" and copies the shop
        // item id across, before the shop manager rebuilds the character list around
        // selectedDress.
        StrawberryDress shopItemsDressHolder = (StrawberryDress)Instantiate(originalDress);
        shopItemsDressHolder.gameObject.tag = "PlayerDressUI";
        shopItemsDressHolder.gameObject.GetComponent<StrawberryShopItem>().id = originalDress.gameObject.GetComponent<StrawberryShopItem>().id;

        shopManager.UpdateCharactersList(selectedDress);
        InitScrollerForCharacters(true);
    }

    // Puppy scroller handling
    private void InitScrollerForPuppies()
    {
        // Ignored when the puppy scroller is already built.
        if (elementsScroller.NumberOfElements > 0 && currentShopType == ShopType.Puppy)
            return;

        currentShopType = UIShopPage.ShopType.Puppy;
        puppies = shopManager.GetPuppiesList();
        // Sized to the puppy count and filled by the shop manager; a non-null entry i marks skin i
        // as unlocked for this scan.
        IShopItem[] unlockedItems = new IShopItem[puppies.Count];
        shopManager.GetUnlockedItemsByType(TorroVex.Shop.ItemType.PuppySkin, ref unlockedItems);

        ClearTagNewArray();
        tagsOnScroller = new TagObject[puppies.Count];

        elementsScroller.snapStartXInterval = 0;
        elementsScroller.snapEndXInterval = 0;

        elementsScroller.BeginAddElements();

        for (int i = 0; i < puppies.Count; ++i)
        {
            puppies[i].gameObject.SetActive(true);
            puppies[i].GetComponent<StrawberryShopItem>().AttachToScroller(elementsScroller, i);

            if (unlockedItems[i] != null)
            {
                // An unlocked Strawberry skin gets OnRemovedFromShop and no tag; other unlocked
                // skins get a "new" tag and coming-soon skins a coming-soon tag.
                if (unlockedItems[i].fruitType == FruitType.Strawberry)
                {
                    // Strawberry skin is already in, so don't show a tag
                    unlockedItems[i].OnRemovedFromShop();
                    tagsOnScroller[i] = null;
                }
                else
                {
                    // Add tag
                    AddTag(TagTypes.tagNew, i);
                }
            }
            else if (shopManager.IsFruitComingSoon(puppies[i].fruitType))
            {
                // Add tag
                AddTag(TagTypes.tagComingSoon, i);
            }
            else
            {
                tagsOnScroller[i] = null;
            }
        }

        elementsScroller.EndAddElements();

        elementsScroller.snapStartXInterval = -puppies.Count + 1;
        elementsScroller.snapEndXInterval = 0;

        // Snap is the negated index of the selected skin.
        int fruitIndex = -shopManager.GetPuppySkinIndex();
        elementsScroller.snapX = fruitIndex;
        prevPuppiesScrollerSnapX = fruitIndex;

        SetBuyButton(!shopManager.GetSelectedPuppySkin().owned, shopManager.GetSelectedPuppySkin().price);

        UpdatePuppyTransform();
        UpdateShopUIElements(ShopUtils.GetFruitTypeByIndex(-elementsScroller.snapX));
    }

    private void UpdatePuppyTransform()
    {
        // Puts whichever object carries the "PuppySkin" tag into its shop spot; nothing happens if
        // none is found.
        GameObject tempPuppy = GameObject.FindGameObjectWithTag("PuppySkin");        

        if (tempPuppy != null)
            tempPuppy.GetComponent<StrawberryShopItem>().PlaceInShop();
    }

    // Fruit Scroller handling
    private void InitScrollerForFruits()
    {
        if (elementsScroller.NumberOfElements > 0 && currentShopType == ShopType.Fruit)
            return;

        // Coming from the cookbook opens on the fruit that page asked for; otherwise the box of
        // the selected character's fruit is used.
        FruitType fruitType = Manager<UIManager>.Get().PreviousPageName.Equals("CookBookPage") ? wantedFruitType : shopManager.GetSelectedCharacterFruit();

        currentShopType = ShopType.Fruit;

        elementsScroller.snapStartXInterval = 0;
        elementsScroller.snapEndXInterval = 0;

        elementsScroller.BeginAddElements();

        boxes = shopManager.GetFruitBoxes();
        IShopItem[] unlockedFruits = new IShopItem[boxes.Count];
        shopManager.GetUnlockedItemsByType(TorroVex.Shop.ItemType.FruitBox, ref unlockedFruits);

        ClearTagNewArray();
        tagsOnScroller = new TagObject[boxes.Count];

        for (int i = 0; i < boxes.Count; ++i)
        {
            boxes[i].gameObject.SetActive(true);
            StrawberryShopItem fruitBox = boxes[i].GetComponent<StrawberryShopItem>();
            fruitBox.AttachToScroller(elementsScroller, i);

            // Move selected fruit box in place.
            if (fruitBox.GetComponent<StrawberryFruitBox>().fruitType == fruitType )
            {
                UpdateFruitBoxTransform(fruitBox);
            }

            if (unlockedFruits[i] != null)
            {
                // Same tagging rule as the puppy scroller: Strawberry is removed from the shop
                // list without a tag.
                if (unlockedFruits[i].fruitType == FruitType.Strawberry)
                {
                    // Strawberry skin is already in, so don't show a tag
                    unlockedFruits[i].OnRemovedFromShop();
                    tagsOnScroller[i] = null;
                }
                else
                {
                    // Add tag
                    AddTag(TagTypes.tagNew, i);
                }
            }
            else if (shopManager.IsFruitComingSoon(boxes[i].fruitType))
            {
                // Add tag
                AddTag(TagTypes.tagComingSoon, i);
            }
            else
            {
                tagsOnScroller[i] = null;
            }
        }

        elementsScroller.EndAddElements();

        elementsScroller.snapStartXInterval = -boxes.Count + 1;
        elementsScroller.snapEndXInterval = 0;
        // The snap is set directly and then eased to, so the scroller lands on the selected box.
        elementsScroller.snapX = -ShopUtils.GetIndexFromFruitType(fruitType);
        prevFruitScrollerSnapX = elementsScroller.snapX;

        elementsScroller.easeToSnapX(elementsScroller.snapX);
    }

    // Move the box which is selected to the center
    private void UpdateFruitBoxTransform(StrawberryShopItem box)
    {
        // Only one centered clone exists at a time: the old clone is destroyed, the new one gets
        // the source box's data, and its position becomes the starting point of the fruit purchase
        // animation.
        if (selectedFruitBox != null)
        {
            DestroyImmediate(selectedFruitBox.gameObject);
            selectedFruitBox = null;
        }
        StrawberryShopItem boxClone = box.Clone();
        boxClone.PlaceInShop();
        selectedFruitBox = boxClone.GetComponent<StrawberryFruitBox>();
        selectedFruitBox.boxData = box.GetComponent<StrawberryFruitBox>().boxData;

        SetBuyButton(true, selectedFruitBox.boxData.price);
        
        // OnRemovedFromShop is called on the source box's data, not on the clone.
        box.GetComponent<StrawberryFruitBox>().boxData.OnRemovedFromShop();

        startFruitsPosition = boxClone.transform.position;
    }

    // General Scroller handling
    private void ClearScroller()
    {
        // Does nothing on an empty scroller. Otherwise each category detaches and hides its own
        // items, and the scroller is reset to zero offset and velocity.
        if (elementsScroller.NumberOfElements == 0)
            return;

        ClearTagNewArray();

        switch (currentShopType)
        {
            case ShopType.Dress:
                {
                    // Destroy "all chars" card
                    if (shopManager.GetAllCharsSmall() != null)
                    {
                        shopManager.GetAllCharsSmall().transform.parent = null;
                        shopManager.GetAllCharsSmall().gameObject.SetActive(false);
                    }

					// The player's dress was hidden while the all-chars card was showing, so it is
					// shown again before the scroller is torn down.
					if ( prevCharacterScrollerSnapX > 0) // All Chars card
					{
                        StrawberryShopItem playerDress = playerRef.gameObject.GetComponentsInChildren<StrawberryShopItem>(true)[0];
                        playerDress.gameObject.SetActive(true);
					}

                    if (playerRef != null)
                    {
                        StrawberryShopItem playerDress = playerRef.GetComponentInChildren<StrawberryShopItem>();
                        if (playerDress != null && playerDress.IsInShop() )
                            playerDress.RemoveFromShop();
                    }

                    if (elementsScroller != null)
                    {
                        // Passing true also finds inactive dress items; the puppy case below
                        // searches active items only.
                        StrawberryShopItem[] scrollerDress = elementsScroller.gameObject.GetComponentsInChildren<StrawberryShopItem>(true);
                        for (int i = 0; i < scrollerDress.Length; ++i)
                        {
                            if (scrollerDress[i] == null)
                                continue;

                            if (scrollerDress[i].IsInScroller())
                                scrollerDress[i].DetachFromScroller();
                            scrollerDress[i].gameObject.SetActive(false);
                        }
                    }
                    break;
                }

            case ShopType.Puppy:
                {
                    if (puppyRef != null)
                    {
                        StrawberryShopItem puppySkin = puppyRef.GetComponentInChildren<StrawberryShopItem>();
                        if (puppySkin != null && puppySkin.IsInShop() )
                            puppySkin.RemoveFromShop();
                    }

                    if (elementsScroller != null)
                    {
                        StrawberryShopItem[] scrollerItems = elementsScroller.gameObject.GetComponentsInChildren<StrawberryShopItem>();
                        for (int i = 0; i < scrollerItems.Length; ++i)
                        {
                            if (scrollerItems[i] == null)
                                continue;

                            scrollerItems[i].DetachFromScroller();
                            scrollerItems[i].gameObject.SetActive(false);
                        }
                    }
                    break;
                }

            case ShopType.Fruit:
                {
                    if (shopManager != null)
                    {
                        List<StrawberryFruitBox> fruitBoxes = shopManager.GetFruitBoxes();
                        for (int i = 0; i < fruitBoxes.Count; ++i)
                        {
                            if (fruitBoxes[i] == null)
                                continue;

                            fruitBoxes[i].GetComponent<StrawberryShopItem>().DetachFromScroller();
                            fruitBoxes[i].gameObject.SetActive(false);
                        }
                    }

                    // The centered fruit box is a clone, so it is destroyed rather than hidden.
                    if (selectedFruitBox != null)
                    {
                        DestroyImmediate(selectedFruitBox.gameObject);
                        selectedFruitBox = null;
                    }
                    break;
                }
        }

        if (elementsScroller != null)
        {
            elementsScroller.Offset = Vector2.zero;
            elementsScroller.OffsetVelocity = Vector2.zero;
            // Applies the zeroed offset right away.
            elementsScroller.UpdateScroller(0f, false);
        }
    }

    // BoostScroller handling
    private void ClearBoostScroller()
    {
        // Does nothing on an empty boost scroller; otherwise every boost object is destroyed and
        // the vertical snap range collapsed to 0.
        if (boostScroller.NumberOfElements == 0)
            return;

        for (int i = 0; i < boostsUIObjects.Count; ++i)
        {
            UIBoostObject boostObj = boostsUIObjects[i];
            DestroyImmediate(boostObj.gameObject);
            boostsUIObjects[i] = null;
        }

        boostsUIObjects.Clear();

        boostScroller.snapStartYInterval = 0;
        boostScroller.snapEndYInterval = 0;
        boostScroller.Offset = Vector2.zero;
        boostScroller.OffsetVelocity = Vector2.zero;
        boostScroller.UpdateScroller(0f, false);
    }

    // Destroy the tagsOnScroller and their holder
    private void ClearTagNewArray()
    {
        // Destroys the tag objects but keeps the array; each InitScrollerFor… method allocates a
        // new one afterwards.
        if (tagsOnScroller != null)
        {
            for (int i = 0; i < tagsOnScroller.Length; ++i)
            {
                if (tagsOnScroller[i] != null)
                    DestroyImmediate(tagsOnScroller[i].tagObj);
                tagsOnScroller[i] = null;
            }
        }
    }

    private void StartFruitBoughtAnimation(int fruitsNumber)
    {
        // Reads the stored quantity and the fruit sprite for the pool; the count-up starts on the
        // next UpdateBuyingFruitAnimation.
        localTotalFruits = StrawberryPersistentData.Instance.GetFruitQuantity(selectedFruitBox.boxData.fruitType);
        for (int i = 0; i < animatedFruits.Length; ++i)
        {
            animatedFruits[i].obj.GetComponent<SpriteRenderer>().sprite = Manager<UIDatas>.Get().GetFruitSprite(selectedFruitBox.fruitType);
        }
        localCurrentFruit = fruitsNumber;
        addingFruit = false;
    }

    private void UpdateBuyingFruitAnimation()
    {
        // Count-up trace for 50 fruit: the first frame at time t seeds both timers to t and adds
        // nothing. A frame at t + 0.05 adds 20, 20 and then 10 as the counter timer steps to t +
        // 0.06, so the count finishes.
        if (localCurrentFruit > 0)
        {
            float time = TimeManager.Instance.MasterSource.TotalTime;
            if (addingFruit == false)
            {
                fruitsCountTimer = time;
                addingFruitsTimer = time;
                addingFruit = true;
                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
            }
            while (localCurrentFruit > 0 && fruitsCountTimer < time)
            {
                // At most 20 fruit are added per 0.02 s of elapsed time.
                localTotalFruits += Mathf.Min(20, localCurrentFruit);
                localCurrentFruit = Mathf.Max(0, localCurrentFruit - 20);
                fruitsCountTimer += 0.02f;
            }
            // When the count reaches zero the reward sound stops and the buy button is reset for
            // another purchase.
            if (localCurrentFruit == 0)
            {
                addingFruit = false;
                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
				SetBuyButton(true, selectedFruitBox.boxData.price);
            }
            tfFruits.text = localTotalFruits.ToString();
            // One flying fruit is launched per 0.1 s of elapsed time. When the pool has no free
            // object that slot is skipped, but the timer still advances.
            while (addingFruitsTimer < time)
            {
                UIRewardPage.AnimatedObject anObj = UIRewardPage.GetFreeAnimatedObject(animatedFruits);
                if (anObj != null)
                {
                    anObj.obj.SetActive(true);
                    anObj.obj.transform.position = startFruitsPosition;
                    anObj.startAnimTime = addingFruitsTimer;
                }
                addingFruitsTimer += 0.1f;
            }
        }
        // Runs every frame, even with no purchase under way, so flying fruit keep moving from the
        // box to the counter, with 0.5 as the last argument.
        UIRewardPage.UpdateAnimatedObject(animatedFruits, startFruitsPosition, endFruitsPosition, 0.5f);
    }


    void Awake()
    {

        // All references are looked up once here, so the page's child paths and the "Player" and
        // "SceneLight" tags must exist before this component wakes.
        shopManager = Manager<StrawberryShopItemsManager>.Get();

        shopPageElements = transform.FindChild("ShopElements").gameObject;
        shopPageDAElements = transform.FindChild("ShopElementsDA").gameObject;
        boostPagesElements = transform.FindChild("BoostPageElements").gameObject;
        fruitsElements = transform.FindChild("TopRightAnchor/FruitsElements").gameObject;

        fruitIcon = fruitsElements.transform.FindChild("FruitIcon").GetComponent<SpriteRenderer>();
        tfFruits = transform.FindChild("TopRightAnchor/FruitsElements/tfFruits").GetComponent<UITextField>();
        tfCoins = transform.FindChild("TopRightAnchor/CoinsElements/tfCoins").GetComponent<UITextField>();
        tfItemName = transform.FindChild("TopCenterAnchor/tfItemName").GetComponent<UITextField>();
        tfAllCharsName = transform.FindChild("TopCenterAnchor/tfItemAllChars").GetComponent<UITextField>();

        boostScroller = transform.FindChild("BoostPageElements/BoostScroller").GetComponent<UIScroller>();
        elementsScroller = transform.FindChild("ShopElementsDA/ElementsScroller").GetComponent<UIScroller>();
        btRight = transform.FindChild("ShopElements/RightAnchor/RightButton").GetComponent<UIButton>();
        btLeft = transform.FindChild("ShopElements/LeftAnchor/LeftButton").GetComponent<UIButton>();
        btBuyItem = transform.FindChild("ShopElements/CenterAnchor/BuyButton").GetComponent<UIButton>();
        btDisabledBuyItem = transform.FindChild("ShopElements/CenterAnchor/DisabledBuyButton").GetComponent<UIButton>();
        btPlay = transform.FindChild("ShopElements/CenterAnchor/PlayButton").GetComponent<UIButton>();
        btBuyAllChars = transform.FindChild("ShopElements/CenterAnchor/BuyAllCharsButton").GetComponent<UIButton>();
        btBuyInAppChar = transform.FindChild("ShopElements/CenterAnchor/BuyInAppCharButton").GetComponent<UIButton>();
        tfBuyButton = btBuyItem.transform.FindChild("buttonText").GetComponent<UITextField>();
        btBuyInAppChar.gameObject.SetActive(false);

        // Get all animated sparkling FX for the buy all characters button
        buyAllCharsFx = transform.FindChild("ShopElements/CenterAnchor/FxUIStars").gameObject.GetComponentsInChildren<ParticleSystem>(true);

        // Initialize visibility
        tfItemName.gameObject.SetActive(false);
        tfAllCharsName.gameObject.SetActive(false);
        foreach (ParticleSystem ps in buyAllCharsFx)
        {
            // Sparkle effects draw at sorting order 16, and the poof below at one above the buy
            // button's sprite.
            ps.renderer.sortingOrder = 16;
            ps.gameObject.SetActive(false);
        }

        tfBuyAllChars = btBuyAllChars.GetComponentsInChildren<UITextField>(true)[0];
        tfBuyAllChars.text = StrawberryDataLoader.Instance.GetLocaleString("store_characters_allcharactersbutton");
        int changeButtonPoofSort = btBuyItem.GetComponentInChildren<SpriteRenderer>().sortingOrder + 1;
        changeButtonPoof = transform.FindChild("ShopElements/CenterAnchor/ChangeButtonPoof").GetComponent<ParticleSystem>();
        changeButtonPoof.renderer.sortingOrder = changeButtonPoofSort;
        changeButtonPoof.gameObject.SetActive(false);
        ParticleSystem[] changeButtonPoofPSs = changeButtonPoof.transform.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < changeButtonPoofPSs.Length; ++i)
            changeButtonPoofPSs[i].renderer.sortingOrder = changeButtonPoofSort;

        playerRef = GameObject.FindGameObjectWithTag("Player").GetComponent<StrawberryPlayer>();
        puppyRef = playerRef.puppy;

        sceneLight = GameObject.FindGameObjectWithTag("SceneLight").transform;
        shopLight = sceneLight.GetChild(0);
        shopLightPrevLocalRot = shopLight.localRotation;

        // Deactivate boosts scroller bar
        boostScroller.transform.parent.FindChild("scrollbar").gameObject.SetActive(false);

        // The web toggle is always hidden here, and ShopToggle is the toggle used for categories.
        transform.FindChild("DownAnchor/ShopToggle_web").gameObject.SetActive(false);
        toggleButton = transform.FindChild("DownAnchor/ShopToggle").GetComponent<UIToggleButton>();
    }

    // Relative to where the item scroller has moved, find out if we have really switched the scroller item, and pass it for the snapX action
    private void Signal_ScrollerOnClick(Vector2 screenPos)
    {
        // Turns a tap on the item scroller into a snap target, and ignores taps while loading,
        // after Play or while a snap is already pending.
        if ( inCoroutine || shopManager.InCoroutines() || playBtnPressed || waitForScrollerToStop )
            return;

        if (elementsScroller.xDragSets == UIScroller.DragActions.DragScroll || elementsScroller.yDragSets == UIScroller.DragActions.DragScroll)
        {
            Vector3 pos = transform.InverseTransformPoint(UIManager.Instance.UICamera.ScreenToWorldPoint(screenPos));
            if (elementsScroller.xDragSets == UIScroller.DragActions.DragScroll)
            {
                // Example: with snapSpace.x = 2 and offset 0, a tap at x = -2 gives snap 1 (the
                // all-chars card) and a tap at x = 4 gives snap -2. The result is clamped to the
                // scroller's interval.
                int currentSnapX = Mathf.RoundToInt((-pos.x + elementsScroller.Offset.x) / elementsScroller.snapSpace.x);

                // Map to boundaries
                currentSnapX = Mathf.Clamp(currentSnapX, elementsScroller.snapStartXInterval, elementsScroller.snapEndXInterval);
                if (currentSnapX == elementsScroller.snapX)
                    return;

                // Eases to the tapped card and lets Update apply it once the scroller settles,
                // just as after a drag.
                elementsScroller.easeToSnapX(currentSnapX);
                waitForScrollerToStop = true;
                newScrollerSnapX = elementsScroller.snapX;
            }
        }
    }

    private void UpdateTagsOnScrollerPosition()
    {
        if (elementsScroller.NumberOfElements < 0)
            return;

        // The boost category has no tags.
        if (tagsOnScroller == null || currentShopType == ShopType.Boost)
            return;

        for (int i = 0; i < tagsOnScroller.Length; ++i)
        {
            Vector3 position = Vector3.zero;
            Vector3 offset = Vector3.zero;
            if (tagsOnScroller[i] != null)
            {
                switch (currentShopType)
                {
                    case ShopType.Dress:
                    default:
                        {
                            // Each tag follows its item's position, converted through the UI
                            // camera, plus the tag's stored offset and a per-category shift: -0.3
                            // in x for puppies and -0.2 for fruit boxes.
                            position = UIManager.Instance.UICamera.WorldToViewportPoint(chars[i].transform.position);
                            break;
                        }

                    case ShopType.Puppy:
                        {
                            position = UIManager.Instance.UICamera.WorldToViewportPoint(puppies[i].transform.position);
                            offset = new Vector3(-0.3f, 0, 0);
                            break;
                        }

                    case ShopType.Fruit:
                        {
                            position = UIManager.Instance.UICamera.WorldToViewportPoint(boxes[i].transform.position);
                            offset = new Vector3(-0.2f, 0, 0);
                            break;
                        }
                }

                position = Manager<UIManager>.Get().UICamera.ViewportToWorldPoint(position);
                tagsOnScroller[i].tagObj.transform.position = position + tagsOnScroller[i].offset + offset;
            }
        }
    }

    private void UpdateNewClothesIconBlinking()
    {
        if (newClothesIconBlink)
        {
            float currTime = TimeManager.Instance.MasterSource.TotalTime;
            // The hidden gap is 1.5 s when the show count is a multiple of 3, and 0.33 s
            // otherwise. Starting from 0, the icon waits 1.5 s, then blinks three times at 0.33 s
            // intervals, then pauses 1.5 s again.
            float nextTime = (!iconNewClothes.activeInHierarchy && (newClothesCounter % 3) == 0) ? 1.5f : 0.33f;
            if ((currTime - newClothesIconBlinkTimer) > nextTime)
            {
                newClothesIconBlinkTimer = currTime;
                iconNewClothes.SetActive(!iconNewClothes.activeSelf);
                if (iconNewClothes.activeInHierarchy)
                    ++newClothesCounter;
            }
        }
    }

    // Hack for allowing the mouse wheel to scroll on windows
    private void UpdateBoostScrollerFromMouseWheel()
    {
        if (boostScroller.gameObject.activeInHierarchy)
        {
            // Each wheel unit moves the boost list by 2 units in y.
            boostScroller.Offset = new Vector2(boostScroller.Offset.x, boostScroller.Offset.y - Input.GetAxis("Mouse ScrollWheel") * 2f);
        }
    }

    private void UpdateFingerParticles()
    {
        // Update particles
        for (int i = 0; i < Input.touchCount; ++i)
        {
            // Only finger ids 0 to 3 are considered, and only one finger drives the trail at a
            // time.
            Touch touch = Input.GetTouch(i);
            if (touch.fingerId < 0 || touch.fingerId >= 4)
                continue;

            switch (touch.phase)
            {
                case TouchPhase.Moved:
                    if (touch.fingerId == lastTouchId)
                        fingerParticles.transform.position = UIManager.Instance.UICamera.ScreenToWorldPoint(touch.position);
                    break;
                case TouchPhase.Began:
                    // A new touch takes the trail only when no finger is tracked, and the trail
                    // stops only when that same finger ends or is cancelled.
                    if (lastTouchId == -1)
                    {
                        Vector3 uiPos = UIManager.Instance.UICamera.ScreenToWorldPoint(touch.position);
                        fingerParticles.transform.position = uiPos;
                        fingerParticles.Play();

                        lastTouchId = touch.fingerId;
                    }
                    break;
                case TouchPhase.Stationary:
                    break;
                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    if (touch.fingerId == lastTouchId)
                    {
                        fingerParticles.Stop();
                        lastTouchId = -1;
                    }
                    break;
            }
        }
    }

    void Update()
    {
        // Tags and blinking update before the snap check, and the fruit animation runs last in
        // every frame.
        UpdateFingerParticles();
        UpdateTagsOnScrollerPosition();
        UpdateNewClothesIconBlinking();

        // Scroller xDragSets position has been updated (for tween)
        if (waitForScrollerToStop)
        {
            // If we're changing pages
            if (inCoroutine || shopManager.InCoroutines() || shopManager.IsUnloadingAssets())
            {
                waitForScrollerToStop = false;
                return;
            }

            Vector3 tempWorldItemPosition = Vector3.zero;
            switch (currentShopType)
            {
                case ShopType.Dress:
                    // While the all-chars card is active, the watched item is the small card
                    // instead of the selected dress.
                    tempWorldItemPosition = prevCharacterScrollerSnapXBeforeAllChars == 1 ? selectedDress.transform.position : shopManager.GetAllCharsSmall().transform.position;
                    break;
                case ShopType.Puppy:
                    tempWorldItemPosition = shopManager.GetSelectedPuppy().transform.position;
                    break;
                case ShopType.Fruit:
                    tempWorldItemPosition = shopManager.GetSelectedFruitBox().transform.position;
                    break;
            }

            // Settle test: not dragging, squared velocity below 80, and the watched item's local x
            // either at least 55% of the snap space away (another card has taken the center) or
            // within 45% with easing finished. With a snap space of 2 those limits are 1.1 and
            // 0.9.
            float offsetVelocity = elementsScroller.OffsetVelocity.sqrMagnitude;
            float selectedItemPos = elementsScroller.transform.InverseTransformPoint(tempWorldItemPosition).x;
            float offsetMax = 80.0f;
            float limitUpper = elementsScroller.mSnapSpace.x * 0.55f;
            float limitLower = elementsScroller.mSnapSpace.x * 0.45f;

            if (elementsScroller.IsDragging == false && offsetVelocity < offsetMax)
            {
                if (Mathf.Abs(selectedItemPos) >= limitUpper || (Mathf.Abs(selectedItemPos) <= limitLower && elementsScroller.IsEasing == false))
                {
                    OnSnapXChanged();
                    waitForScrollerToStop = false;
                }
            }
        }

        // Update Popups and others
        UpdateBuyingFruitAnimation();
    }

    private void LateUpdate()
    {
        // Loading widget and delay between buttons
        if (inCoroutine || shopManager.InCoroutines())
        {
            // The category toggle is disabled while anything loads, and re-enabled only from the
            // second idle frame on.
            if(toggleButton.enabled)
            {
                toggleButton.enabled = false;
            }

            if ( inCoroutineFrameCounter < 0 )
                inCoroutineFrameCounter = 0;

            inCoroutineFrameCounter ++;

            // The animation is restarted from its first frame and evaluated at once, so the widget
            // shows its start pose on the frame it appears.
            if ( !loadingWidget.activeInHierarchy && inCoroutineFrameCounter > 2 )
            {
                loadingWidget.SetActive(true);
                Animator loadingAnim = loadingWidget.GetComponent<Animator>();
                loadingAnim.Play("strawberry_loading_anim", 0, 0.0f);
                loadingAnim.Update(0.0f);
            }
            
        }
        else
        {
            // The counter is first reset to 0 when coming from busy frames and then decremented,
            // so idle frames count -1, -2, -3….
            if(!toggleButton.enabled && inCoroutineFrameCounter < -1)
            {
                toggleButton.enabled = true;
            }

            if ( inCoroutineFrameCounter > 0 )
                inCoroutineFrameCounter = 0;

            inCoroutineFrameCounter --;

            if (loadingWidget.activeSelf && inCoroutineFrameCounter < -2)
            {
                loadingWidget.SetActive(false);
            }
        }
    }

    private void UpdateCoins()
    {
        // Refreshes the coin label from the stored total.
        tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
    }

    private void OnAndroidBackButtonRelease()
    {
        // The Android back key behaves like the on-screen back button, including its busy checks.
        Signal_OnBackButtonRelease(null);
    }

    // structure to stock the new tag and his position offset
    public class TagObject
    {
        /// <summary>
        /// Holds a tag instance and the offset AddTag chose. UpdateTagsOnScrollerPosition adds the
        /// offset to the item's position every frame, and ClearTagNewArray or DestroyTagByFruit
        /// destroys the instance.
        /// </summary>
        public GameObject tagObj;
        public Vector3 offset;
        public TagObject(GameObject _tagObj, Vector3 _offset)
        {
            tagObj = _tagObj;
            offset = _offset;
        }
    }
}
