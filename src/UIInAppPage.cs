/*
 * Builds and runs the in-app store page: four scrollers (characters, coins, sticker packs,
 * puppies) filled with purchase buttons made from serialized InAppData arrays. Awake flattens
 * those arrays into one inApps array with an index range per section. Initialize creates one
 * button per entry the first time OnShow runs, and inAppButtons stays index-aligned with inApps so
 * UpdateInappButtons and the purchase signal handlers can map a button back to its pack id. OnShow
 * refreshes ownership and availability every time the page appears. On the first visit to the
 * characters or puppies section, that scroller eases from top to bottom over two seconds with its
 * buttons disabled until it ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorroVex.Shop;
using DALTETEC.Math;

/// <summary>
/// Component for the in-app page. The Signal_ methods are bound by name as button callbacks, and
/// OnShow and OnAndroidBackButtonRelease are entry points with no caller in this class.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIInAppPage")]
public class UIInAppPage : MonoBehaviour
{
    /// <summary>
    /// Encrypted prefs flag that reads true, through the default passed to GetBool, until the
    /// characters first-visit easing finishes; Update then stores false.
    /// </summary>
    private const string kFirstTimeCharsScrollKey = "firstTimeInAppPage";
    /// <summary>
    /// Same kind of flag for the puppies section, cleared when its easing finishes.
    /// </summary>
    private const string kFirstTimePuppiesScrollKey = "ftps";

    /// <summary>
    /// The order of these values matters. Signal_OnChangeInAppSection turns the last digit of a
    /// toggle button name into an index, so InAppButton1 to InAppButton4 map to Characters, Coins,
    /// Stickerpacks and Puppies, matching the names OnShow looks up.
    /// </summary>
    public enum InAppCategories
    {
        Characters,
        Coins,
        Stickerpacks,
        Puppies,
    }

    /// <summary>
    /// One configurable store entry. When iconPref is set it is used instead of icon, id is the
    /// pack id looked up in the data loader and passed to purchases, and fruitType drives the
    /// character and puppy availability checks.
    /// </summary>
    [System.Serializable]
    public class InAppData
    {
        public Sprite icon;
        public GameObject iconPref;
        public string id;
        /// <summary>
        /// Picks the prefab, the section loop that accepts the entry, and the ownership rules
        /// applied in UpdateInappButtons.
        /// </summary>
        public UIInAppObject.InAppButtonType buttonType;
        public FruitType fruitType;
        public bool bestValue;
        /// <summary>
        /// Makes AddInAppButtonToScroller show the coin icon and the pack's currency price, and
        /// wire the coin purchase handler instead of the store one.
        /// </summary>
        public bool coinsBuyable;
    }

    /// <summary>
    /// Sticker pack counter. Its parent object is shown only in the sticker packs section, and its
    /// text is refreshed after every purchase.
    /// </summary>
    public UITextField tfPacks;

    /// <summary>
    /// Not serialized, so it starts as Characters unless other code sets it before OnShow.
    /// </summary>
    [System.NonSerialized]
    public InAppCategories currentCategory;

    /// <summary>
    /// Premium entries use the big prefab and character, puppy and mystery entries the char prefab.
    /// In AddInAppButtonToScroller, Small entries use InAppButtonPrefab and every other type uses
    /// the medium one.
    /// </summary>
    public GameObject BigInAppButtonPrefab;
    public GameObject MedInAppButtonPrefab;
    public GameObject CharInAppButtonPrefab;
    public GameObject InAppButtonPrefab;

    /// <summary>
    /// Source lists that Awake concatenates into inApps. The first inAppsChars entry is reused at
    /// the start of the puppies section, and the last one is reused there too when its type is
    /// Mistery.
    /// </summary>
    public InAppData[] inAppsChars;
    public InAppData[] inAppsCoins;
    public InAppData[] inAppsStickerPacks;
    public InAppData[] inAppsPuppy;
    public InAppData[] inAppsPuppyAndChars;

    /// <summary>
    /// Found by path in Initialize, so UpdateCoins and the coin text in OnShow need Initialize to
    /// have run first.
    /// </summary>
    protected UITextField tfCoins;

    protected float lastButtonHeight;
    /// <summary>
    /// Running vertical cursor for the centre of the next button, in scroller units growing
    /// downwards. It is reset to 0 at the start of each section.
    /// </summary>
    protected float nextY;

    /// <summary>
    /// First-visit easing state. The start time comes from the UI time source. While the flag is
    /// true, Update drives the offset and LateUpdate and section switches leave it alone.
    /// </summary>
    protected float charsStartEasingTime                        = -1f;
    protected bool  charsScrollerIsEasing                       = false;
    protected float puppiesStartEasingTime                      = -1f;
    protected bool  puppiesScrollerIsEasing                     = false;
    /// <summary>
    /// One saved offset shared by the characters and puppies scrollers, so switching between those
    /// two sections carries the last offset across.
    /// </summary>
    protected Vector2 charsOrPuppiesLastOffset = Vector2.zero;

    protected bool initialized = false;

    /// <summary>
    /// Subtracted at every step, so consecutive button centres are the scaled height minus this gap
    /// apart, and neighbouring buttons overlap by the gap.
    /// </summary>
    protected float offsetYBetweenInAppButtons = 0.2f;
    /// <summary>
    /// Added to the characters and puppies scroller limits when they are snapped.
    /// </summary>
    protected const float offsetScrollerCharsOnY = 0.2f;

    /// <summary>
    /// Flattened entries in section order, built by Awake. Every index range below points into it.
    /// </summary>
    protected InAppData[] inApps;

    /// <summary>
    /// Parallel to inApps: slot i holds the button for inApps[i], or null for a mystery entry that
    /// was skipped or destroyed. Every add path appends in inApps order, and the handlers walk the
    /// list with a shared index to recover the pack id.
    /// </summary>
    protected List<UIInAppObject> inAppButtons = new List<UIInAppObject>();

    protected UIScroller inAppScrollerPacks;
    protected UIScroller inAppScrollerChars;
    protected UIScroller inAppScrollerPuppies;
    protected UIScroller inAppScrollerCoins;

    /// <summary>
    /// Half-open ranges into inApps: characters are [0, firstCoinsIndex), coins are
    /// [firstCoinsIndex, lastCoinsIndex), and sticker packs are [firstStickerPacksIndex,
    /// lastStickerPacksIndex). Puppies are [firstPuppiesIndex, lastPuppiesIndex), and
    /// puppy-and-character entries run from lastPuppiesIndex to the end.
    /// </summary>
    protected int firstCoinsIndex;
    protected int lastCoinsIndex;

    protected int firstStickerPacksIndex;
    protected int lastStickerPacksIndex;

    protected int firstPuppiesIndex;
    protected int lastPuppiesIndex;

    //==========================================================================
    public void UpdatePacks()
    {
        // Reads the count from persistent data on every call; nothing is cached here.
        tfPacks.text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();
    }

    public void UpdateCoins()
    {
        // Needs tfCoins, which is assigned only in Initialize.
        tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
    }

    //==========================================================================
    public void UpdateInappButtons()
    {
        // Walks every entry and needs inAppButtons to have the same length and order as inApps;
        // only the Mistery branch checks for a null button.
        for (int i=0;i<inApps.Length;i++)
        {
            // A mystery entry is removed for good once the pack purchase_all_chars is owned.
            // Otherwise it shows as coming soon with no cost, check or best-value badge and a
            // disabled button. Its slot is kept, now null, so later indices stay aligned.
            if (UIInAppObject.InAppButtonType.Mistery == inApps[i].buttonType)
            {
                if (null != inAppButtons[i])
                {
                    if (StrawberryDataLoader.Instance.GetPack("purchase_all_chars").owned)
                    {
                        // Once the slot is null, later passes skip it through the null check
                        // above.
                        Destroy(inAppButtons[i].gameObject);
                        inAppButtons[i] = null;
                    }
                    else
                    {
                        inAppButtons[i].SetComingSoon(true);
                        inAppButtons[i].inAppCost.gameObject.SetActive(false);
                        inAppButtons[i].inAppCheck.SetActive(false);
                        inAppButtons[i].SetBestValue(false);
                        inAppButtons[i].buyButton.State = UIButton.StateType.Disabled;
                    }
                }
                continue;
            }
            
            // An empty id leaves currentPack and the store product null and canBuyWithCoins false,
            // so the entry cannot be bought.
            bool          isIAPAvaible         = !string.IsNullOrEmpty(inApps[i].id);
            Pack          currentPack          =  isIAPAvaible ? StrawberryDataLoader.Instance.GetPack(inApps[i].id) : null;
            InAppUtils.Product productFromName = (isIAPAvaible && null!=currentPack) ? InAppUtils.GetProductFromName(currentPack.id) : null;
            // True when the massive test build is on or the pack allows currency purchase, but
            // only if there is an id.
            bool  canBuyWithCoins                = ( MCUtilsBindings.IsMassiveTestBuild() || (null!=currentPack && currentPack.buyableWithCurrency) ) && isIAPAvaible;

            // A matching store product puts its store price on the button and makes the entry
            // purchasable whatever the coin rule above decided.
            if (null != productFromName)
            {
                inAppButtons[i].SetInAppCost(productFromName.price);
                canBuyWithCoins = true;
            }

            // Consumable packs can be bought again, so purchasability alone sets the state:
            // Pressed when purchasable, otherwise Disabled.
            if (null != currentPack && currentPack.consumable)
            {
                inAppButtons[i].buyButton.State = canBuyWithCoins ? UIButton.StateType.Pressed : UIButton.StateType.Disabled;
            }
            else
            {
                StrawberryShopItemsManager storeManager     = StrawberryShopItemsManager.Instance;
                StrawberryDataLoader       persistantManager= StrawberryDataLoader.Instance;
            
                // isChar is true for a character-like entry whose fruit is marked coming soon;
                // isUnlock is true when that fruit is unlocked.
                bool puppyOrPuppyAndChar                    =   inApps[i].buttonType == UIInAppObject.InAppButtonType.Puppy 
                                                            ||  inApps[i].buttonType == UIInAppObject.InAppButtonType.PuppyAndChar;

                bool isChar                                 =   (inApps[i].buttonType == UIInAppObject.InAppButtonType.Character ||  puppyOrPuppyAndChar) 
                                                            &&  storeManager.IsFruitComingSoon(inApps[i].fruitType);

                bool isUnlock                               =   (inApps[i].buttonType == UIInAppObject.InAppButtonType.Character ||  puppyOrPuppyAndChar) 
                                                            &&  storeManager.IsFruitUnlocked(inApps[i].fruitType);

                // The puppy skin item is looked up only for the two puppy types.
                bool isPuppySkinOwned                       =   puppyOrPuppyAndChar && persistantManager.GetItemFromFruitype(inApps[i].fruitType, ItemType.PuppySkin).owned;
                
                // Owned when the pack itself is owned, or for a Character with an unlocked fruit,
                // a PuppyAndChar with both an unlocked fruit and the skin, or a Puppy with just
                // the skin. Operator precedence makes each line its own && group.
                bool isOwned                                =   null!=currentPack && currentPack.owned
                                                            ||  inApps[i].buttonType == UIInAppObject.InAppButtonType.Character  && isUnlock
                                                            ||  inApps[i].buttonType == UIInAppObject.InAppButtonType.PuppyAndChar && isUnlock && isPuppySkinOwned
                                                            ||  inApps[i].buttonType == UIInAppObject.InAppButtonType.Puppy && isPuppySkinOwned;

                // Example: an unlocked Character with a purchasable pack counts as owned, so its
                // button is disabled, the check is shown and the cost is hidden. A coming-soon one
                // is disabled with neither check nor cost.
                inAppButtons[i].buyButton.State             =   !canBuyWithCoins || isOwned || isChar ? UIButton.StateType.Disabled : UIButton.StateType.Pressed;
                inAppButtons[i].inAppCheck.SetActive(isOwned);
                inAppButtons[i].inAppCost.gameObject.SetActive(!isOwned && !isChar);

                // The coming-soon label is updated only for the three character-like types.
                if (inApps[i].buttonType == UIInAppObject.InAppButtonType.Character || inApps[i].buttonType == UIInAppObject.InAppButtonType.Puppy || inApps[i].buttonType == UIInAppObject.InAppButtonType.PuppyAndChar)
                {
                    inAppButtons[i].SetComingSoon(isChar);
                }

                // Puppy and PuppyAndChar buttons of one fruit share a slot in the puppies
                // scroller, and these two rules are exact complements. Coming soon shows the Puppy
                // button. Otherwise PuppyAndChar shows when the skin is owned or the fruit is
                // locked, and Puppy shows only for an unlocked fruit without the skin.
                if (puppyOrPuppyAndChar)
                {
                    if (inApps[i].buttonType == UIInAppObject.InAppButtonType.PuppyAndChar)
                    {
                        inAppButtons[i].gameObject.SetActive(!isChar && (isPuppySkinOwned || !isUnlock) );
                    }
                    else
                    {
                        inAppButtons[i].gameObject.SetActive(isChar || (!isPuppySkinOwned && isUnlock) );
                    }
                }
            }
        }
    }

    //==========================================================================
    private void AddBigInAppButtonToScroller(int index, float scaling, UIScroller scr)
    {
        // Premium button. The height is read from the BG child of the new copy. The first button
        // is centred at cursor 0, and later ones first move down half a height. Example with
        // height 2, scaling 1 and gap 0.2: first centre 0, cursor 0.8, next centre 1.8, cursor
        // 2.6.
        Transform InAppObj = (Instantiate(BigInAppButtonPrefab) as GameObject).transform;
        
        float buttonHeight = InAppObj.FindChild("BG").GetComponent<UINineSlice>().height;
        if (nextY > 0)
            nextY += buttonHeight * 0.5f * scaling;

        InAppObj.name           = "InAppButton" + (index + 1);
        UIInAppObject comp      = InAppObj.GetComponent<UIInAppObject>();
        comp.buttonType         = inApps[index].buttonType;
        comp.SetInAppIcon( inApps[index].icon );
        // Title and descriptions come from fixed keys, not from the entry's id.
        comp.SetInAppText("premium_pack_title", "premium_pack_white_description", "premium_pack_yellow_description");
        comp.SetBestValue( inApps[index].bestValue );

        // Setting callback to the button.
        comp.buyButton.onReleaseEvent.AddTarget(gameObject, "Signal_OnInAppButtonRelease");

        // Setting button position.
        InAppObj.position = inAppScrollerChars.transform.TransformPoint(new Vector3(0.0f, -nextY, 0.0f));
        // The position above is taken from inAppScrollerChars's transform for every target
        // scroller; the element is then handed to scr.
        scr.AddElement(InAppObj);

        // Appended in the same call that adds the element to the scroller, which keeps
        // inAppButtons aligned with inApps.
        inAppButtons.Add(comp);

        // Precondition: the id must resolve to a pack, because its fields are read without a null
        // check. While the pack is unowned and has special offers, an activeSpecialOffer above 0
        // shows the big tag, exactly 0 shows the small tag, and either case swaps BG for BGRed.
        Pack peronalizedLicensePack     = StrawberryDataLoader.Instance.GetPack(inApps[index].id);
        bool isOwnedPeronalizedLicense  = !peronalizedLicensePack.consumable && peronalizedLicensePack.owned;

        if(null != comp.bigSaleTag)
        {
            comp.bigSaleTag.SetActive(!peronalizedLicensePack.owned && peronalizedLicensePack.hasSpecialOffers && peronalizedLicensePack.activeSpecialOffer > 0);
        }
        if (null != comp.smallSaleTag)
        {
            comp.smallSaleTag.SetActive(!peronalizedLicensePack.owned && peronalizedLicensePack.hasSpecialOffers && peronalizedLicensePack.activeSpecialOffer == 0);
        }
        if(!peronalizedLicensePack.owned && peronalizedLicensePack.hasSpecialOffers && peronalizedLicensePack.activeSpecialOffer >= 0)
        {
            InAppObj.FindChild("BG").gameObject.SetActive(false);
            InAppObj.FindChild("BGRed").gameObject.SetActive(true);
        }

        // Outside the massive test build the button starts disabled. UpdateInappButtons, which
        // OnShow calls after Initialize, sets the final state for this entry.
        if (!MCUtilsBindings.IsMassiveTestBuild() || isOwnedPeronalizedLicense)
        {
            comp.buyButton.State = UIButton.StateType.Disabled;
        }

        // Moves the cursor to this button's bottom minus the gap, ready for the next call.
        nextY += buttonHeight * 0.5f * scaling - offsetYBetweenInAppButtons * scaling;
    }

    //==========================================================================
    private UIInAppObject AddCharInAppButtonToScroller(int index, float scaling, UIScroller scr)
    {
        // Adds a character, puppy, puppy-and-character or mystery button and returns it so callers
        // can hide it.
        bool isMistery = UIInAppObject.InAppButtonType.Mistery == inApps[index].buttonType;

        // Unlike the big button, the height is read from the prefab itself before instantiating.
        float buttonHeight = CharInAppButtonPrefab.GetComponent<UINineSlice>().height;
        if (nextY > 0)
            nextY += buttonHeight * 0.5f * scaling;

        Transform InAppObj = (Instantiate(CharInAppButtonPrefab) as GameObject).transform;
        UIInAppObject comp = InAppObj.GetComponent<UIInAppObject>();

        InAppObj.name           = "InAppButton" + (index + 1);
        comp.buttonType         = inApps[index].buttonType;

        if (null != inApps[index].iconPref) comp.SetInAppIconFromPrefab(inApps[index].iconPref);
        else                                comp.SetInAppIcon(inApps[index].icon);

        // Description key: the lower-cased fruit name gets a suffix or prefix by type, so a fruit
        // type named X gives x_char, x_puppy or char_puppy_x. A mystery entry falls to the last
        // branch and gets the fixed mystery key.
        if(inApps[index].buttonType == UIInAppObject.InAppButtonType.Character)
        {
            comp.SetInAppDesc(isMistery ? "store_mystery_character" : (inApps[index].fruitType).ToString().ToLower()+"_char");
        }
        else if(inApps[index].buttonType == UIInAppObject.InAppButtonType.Puppy)
        {
            comp.SetInAppDesc(isMistery ? "store_mystery_character" : (inApps[index].fruitType).ToString().ToLower()+"_puppy");
        }
        else
        {
            comp.SetInAppDesc(isMistery ? "store_mystery_character" : "char_puppy_" + (inApps[index].fruitType).ToString().ToLower());
        }

        // Mystery buttons get no release callback, so pressing one can never start a purchase.
        if (isMistery)
        {
            comp.buyButton.State = UIButton.StateType.Disabled;
        }

        if (!isMistery)
        {
            comp.buyButton.State = UIButton.StateType.Pressed;

            comp.SetBestValue( inApps[index].bestValue );

            // Setting callback to the button.
            comp.buyButton.onReleaseEvent.AddTarget(gameObject, "Signal_OnInAppButtonRelease");

            // The button is disabled outside the massive test build, when a non-consumable pack is
            // owned, when the fruit is coming soon, or when there is no id. UpdateInappButtons
            // revisits this state later.
            if(!string.IsNullOrEmpty(inApps[index].id))
            {
                Pack currentPack    = StrawberryDataLoader.Instance.GetPack(inApps[index].id);
                bool isOwnedChar    = null!=currentPack && !currentPack.consumable && currentPack.owned;
                bool isComingSoon   = Manager<StrawberryShopItemsManager>.Get().IsFruitComingSoon( inApps[index].fruitType );
                
                if (!MCUtilsBindings.IsMassiveTestBuild() || isOwnedChar || isComingSoon)
                {
                    comp.buyButton.State = UIButton.StateType.Disabled;
                }
            }
            else
            {
                comp.buyButton.State = UIButton.StateType.Disabled;
            }
        }

        // Setting button position.
        InAppObj.position = inAppScrollerChars.transform.TransformPoint(new Vector3(0.0f, -nextY, 0.0f));

        scr.AddElement(InAppObj);

        inAppButtons.Add(comp);

        // Same cursor step as the big button, using the char prefab height.
        nextY += buttonHeight * 0.5f * scaling - offsetYBetweenInAppButtons * scaling;

        return comp;
    }

    //==========================================================================
    private void AddInAppButtonToScroller(int index, float scaling, UIScroller scr)
    {
        // Coins and sticker-pack buttons: Small entries use the small prefab and all other types
        // the medium one.
        GameObject prefab = inApps[index].buttonType == UIInAppObject.InAppButtonType.Small ? InAppButtonPrefab : MedInAppButtonPrefab;

        // Precondition: with coinsBuyable set, currentPack must exist, because its currency price
        // is read below.
        Pack currentPack        = StrawberryDataLoader.Instance.GetPack(inApps[index].id);
        bool isOwnedPack        = null!=currentPack && !currentPack.consumable && currentPack.owned;

        float buttonHeight      = prefab.GetComponent<UINineSlice>().height;
        if (nextY > 0) nextY    += buttonHeight * 0.5f * scaling;

        Transform InAppObj      = (Instantiate(prefab) as GameObject).transform;
        UIInAppObject comp      = InAppObj.GetComponent<UIInAppObject>();

        InAppObj.name           = "InAppButton" + (index + 1);
        comp.buttonType         = inApps[index].buttonType;

        if (null != inApps[index].iconPref) comp.SetInAppIconFromPrefab(inApps[index].iconPref, 0.9f);
        else                                comp.SetInAppIcon(inApps[index].icon, 0.9f);

        // The description key is built from the id: an id p gives store_p_desc.
        comp.SetInAppDesc("store_" + inApps[index].id + "_desc");
        comp.SetBestValue( inApps[index].bestValue );

        if (null != comp.coinsIcon)
        {
            comp.coinsIcon.SetActive(inApps[index].coinsBuyable);
        }

        // Coin-buyable entries show the pack's currency price now. Others get a store price later
        // from UpdateInappButtons when a product is found.
        if(inApps[index].coinsBuyable)
        {
            comp.SetInAppCost( currentPack.currencyPrice.ToString() );
        }

        // The handler is chosen once here: coin entries deduct coins locally, and the others go
        // through the store purchase path.
        comp.buyButton.onReleaseEvent.AddTarget(gameObject, inApps[index].coinsBuyable ? "Signal_OnInAppButtonWithCoinsRelease" :"Signal_OnInAppButtonRelease");

        // Setting button position.
        InAppObj.position       = inAppScrollerChars.transform.TransformPoint(new Vector3(0.0f, -nextY, 0.0f));

        scr.AddElement(InAppObj);

        inAppButtons.Add(comp);

        if (!MCUtilsBindings.IsMassiveTestBuild() || isOwnedPack)
        {
            comp.buyButton.State = UIButton.StateType.Disabled;
        }

        nextY += buttonHeight * 0.5f * scaling - offsetYBetweenInAppButtons * scaling;
    }

    //==========================================================================
    private void Initialize()
    {
        // Runs once, from OnShow. Hides the plus button beside the coin counter and finds the
        // counter and the four scrollers by fixed child paths, so renaming those children breaks
        // it.
        GameObject button = transform.FindChild("TopRightAnchor/CoinsElements/PlusButton").gameObject;
        button.SetActive(false);

        tfCoins = (transform.FindChild("TopRightAnchor/CoinsElements/tfCoins")).GetComponent<UITextField>();

        inAppScrollerChars = transform.FindChild("InAppScrollerChars").GetComponent<UIScroller>();
        inAppScrollerCoins = transform.FindChild("InAppScroller").GetComponent<UIScroller>();
        inAppScrollerPacks = transform.FindChild("InAppScrollerStickers").GetComponent<UIScroller>();
        inAppScrollerPuppies = transform.FindChild("InAppScrollerPuppies").GetComponent<UIScroller>();

        // Vertical part of the stretch scaling, applied to every button height and gap.
        float scaling = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.Stretch).y;

        inAppScrollerChars.BeginAddElements();
        // Each branch appends exactly one inAppButtons slot: a button, or null for the mystery
        // entry when purchase_all_chars is owned. This keeps the list aligned with inApps; an
        // entry of any other type in this range would append nothing.
        for (int i = 0; i < firstCoinsIndex; i++)
        {
            UIInAppObject.InAppButtonType btnType = inApps[i].buttonType;
            if (btnType == UIInAppObject.InAppButtonType.Premium)
            {
                AddBigInAppButtonToScroller(i, scaling, inAppScrollerChars);
            }
            else if (btnType == UIInAppObject.InAppButtonType.Character)
            {
                AddCharInAppButtonToScroller(i, scaling, inAppScrollerChars);
            }
            else if (btnType == UIInAppObject.InAppButtonType.Mistery)
            {
                if (StrawberryDataLoader.Instance.GetPack("purchase_all_chars").owned)
                {
                    inAppButtons.Add(null);
                }
                else
                {
                    AddCharInAppButtonToScroller(i, scaling, inAppScrollerChars);
                }
            }
        }
        inAppScrollerChars.EndAddElements();

        // Coins.
        nextY = 0;
        inAppScrollerCoins.BeginAddElements();
        // Only Small entries are added in the coins range, under the same alignment rule.
        for (int i=firstCoinsIndex;i<lastCoinsIndex;i++)
        {
            UIInAppObject.InAppButtonType btnType = inApps[i].buttonType;
            if (btnType == UIInAppObject.InAppButtonType.Small)
            {
                AddInAppButtonToScroller(i, scaling, inAppScrollerCoins);
            }
        }
        inAppScrollerCoins.EndAddElements();

        // Sticker packs.
        nextY = 0;
        inAppScrollerPacks.BeginAddElements();
        // The sticker packs range accepts the Pack and SpecialPack types.
        for (int i = firstStickerPacksIndex; i < lastStickerPacksIndex; i++)
        {
            UIInAppObject.InAppButtonType btnType = inApps[i].buttonType;
            if (btnType == UIInAppObject.InAppButtonType.Pack || btnType == UIInAppObject.InAppButtonType.SpecialPack)
            {
                AddInAppButtonToScroller(i, scaling, inAppScrollerPacks);
            }
        }
        inAppScrollerPacks.EndAddElements();

        // Puppies.
        StrawberryShopItemsManager store = StrawberryShopItemsManager.Instance;
        nextY = 0;
        // -1 means no Premium button has been placed yet. After the first Premium button, it
        // records the cursor just below that button.
        float posYChars = -1f;
        inAppScrollerPuppies.BeginAddElements();
        // The puppies range holds the reused first character entry, then the puppies, then the
        // mystery entry if there is one. A Puppy button starts hidden when its fruit is neither
        // unlocked nor coming soon.
        for (int i = firstPuppiesIndex; i < lastPuppiesIndex; i++)
        {
            UIInAppObject.InAppButtonType btnType = inApps[i].buttonType;

            switch (btnType)
            {
                case UIInAppObject.InAppButtonType.Premium:
                    AddBigInAppButtonToScroller(i, scaling, inAppScrollerPuppies);
                    if(posYChars < 0)   posYChars = nextY;
                    break;
                case UIInAppObject.InAppButtonType.Mistery:
                    if (StrawberryDataLoader.Instance.GetPack("purchase_all_chars").owned)
                    {
                        inAppButtons.Add(null);
                    }
                    else
                    {
                        AddCharInAppButtonToScroller(i, scaling, inAppScrollerPuppies);
                    }
                    break;
                case UIInAppObject.InAppButtonType.Puppy:
                {
                    UIInAppObject buttonComp = AddCharInAppButtonToScroller(i, scaling, inAppScrollerPuppies);
                    if (!store.IsFruitUnlocked(inApps[i].fruitType) && !store.IsFruitComingSoon(inApps[i].fruitType))
                    {
                        buttonComp.gameObject.SetActive(false);
                    }
                }
                    break;
            }
        }
        // Rewinds the cursor so PuppyAndChar buttons are laid out from the same spot as the Puppy
        // buttons. Both use CharInAppButtonPrefab, so the i-th of each gets the same slot. If no
        // Premium entry was placed, the cursor starts at -1.
        nextY = posYChars;
        for (int i = lastPuppiesIndex; i < inApps.Length; i++)
        {
            UIInAppObject.InAppButtonType btnType = inApps[i].buttonType;
            if (btnType == UIInAppObject.InAppButtonType.PuppyAndChar)
            {
                UIInAppObject buttonComp = AddCharInAppButtonToScroller(i, scaling, inAppScrollerPuppies);
                // Starts hidden exactly when the matching Puppy button would be visible at
                // creation, so only one of the pair shows.
                if (store.IsFruitUnlocked(inApps[i].fruitType) || store.IsFruitComingSoon(inApps[i].fruitType))
                {
                    buttonComp.gameObject.SetActive(false);
                }
            }
        }
        inAppScrollerPuppies.EndAddElements();

        // Returning visitors, whose flag is already false, start each scroller snapped near its
        // bottom limit and seed the shared saved offset. When both flags are false the puppies
        // offset, written last, wins.
        if (!EncryptedPlayerPrefs.GetBool(kFirstTimeCharsScrollKey, true))
        {
            inAppScrollerChars.Offset = new Vector2(0f, inAppScrollerChars.OffsetRect.min.y + offsetScrollerCharsOnY);
            inAppScrollerChars.OffsetVelocity = Vector2.zero;
            inAppScrollerChars.UpdateScroller(0, false);

            charsOrPuppiesLastOffset = inAppScrollerChars.Offset;
        }
        if (!EncryptedPlayerPrefs.GetBool(kFirstTimePuppiesScrollKey, true))
        {
            inAppScrollerPuppies.Offset = new Vector2(0f, inAppScrollerPuppies.OffsetRect.min.y + offsetScrollerCharsOnY);
            inAppScrollerPuppies.OffsetVelocity = Vector2.zero;
            inAppScrollerPuppies.UpdateScroller(0, false);

            charsOrPuppiesLastOffset = inAppScrollerPuppies.Offset;
        }
    }

    //==========================================================================
    private void CheckFirstTimeScrollChars()
    {
        // First visit: jump the scroller past its top, disable the character buttons until the
        // easing in Update ends, and record the start time. Later visits just snap near the bottom
        // limit.
        if (EncryptedPlayerPrefs.GetBool(kFirstTimeCharsScrollKey, true))
        {
            // Change the offset of characters scroller
            inAppScrollerChars.Offset = new Vector2(0f, inAppScrollerChars.OffsetRect.max.y + offsetScrollerCharsOnY);
            inAppScrollerChars.OffsetVelocity = Vector2.zero;
            inAppScrollerChars.UpdateScroller(0, false);

            // The character buttons are the first firstCoinsIndex slots of inAppButtons; null
            // mystery slots are skipped.
            int numCharInApps = firstCoinsIndex;
            for (int i=0;i<numCharInApps;i++)
            {
                UIInAppObject inAppButton = inAppButtons[i];

                if (null == inAppButton)
                {
                    continue;
                }

                inAppButton.buyButton.State = UIButton.StateType.Disabled;
            }

            // Store easing params for later
            charsScrollerIsEasing   = true;
            charsStartEasingTime    = UIManager.Instance.UITimeSource.TotalTime;
        }
        else
        {
            inAppScrollerChars.Offset = new Vector2(0f, inAppScrollerChars.OffsetRect.min.y + offsetScrollerCharsOnY);
            inAppScrollerChars.OffsetVelocity = Vector2.zero;
            inAppScrollerChars.UpdateScroller(0, false);
        }
    }

    //==========================================================================
    private void CheckFirstTimeScrollPuppies()
    {
        // Same as the characters version, but it disables every slot from firstPuppiesIndex to the
        // end of inAppButtons, which also covers the puppy-and-character buttons.
        if (EncryptedPlayerPrefs.GetBool(kFirstTimePuppiesScrollKey, true))
        {
            // Change the offset of puppies scroller
            inAppScrollerPuppies.Offset = new Vector2(0f, inAppScrollerPuppies.OffsetRect.max.y + offsetScrollerCharsOnY);
            inAppScrollerPuppies.OffsetVelocity = Vector2.zero;
            inAppScrollerPuppies.UpdateScroller(0, false);

            int numInApps = inAppButtons.Count;
            for (int i = firstPuppiesIndex; i < numInApps; i++)
            {
                UIInAppObject inAppButton = inAppButtons[i];

                if (null == inAppButton)
                {
                    continue;
                }

                inAppButton.buyButton.State = UIButton.StateType.Disabled;
            }

            // Store easing params for later
            puppiesScrollerIsEasing = true;
            puppiesStartEasingTime = UIManager.Instance.UITimeSource.TotalTime;
        }
        else
        {
            inAppScrollerPuppies.Offset = new Vector2(0f, inAppScrollerPuppies.OffsetRect.min.y + offsetScrollerCharsOnY);
            inAppScrollerPuppies.OffsetVelocity = Vector2.zero;
            inAppScrollerPuppies.UpdateScroller(0, false);
        }
    }

    //==========================================================================
    void OnShow(UIPage page)
    {
        // Builds inApps here if Awake has not run yet, because Initialize and UpdateInappButtons
        // index into it.
        if (null == inApps)
        {
            Awake();
        }

        // Stores true under key eis whenever purchase_all_chars has an activeSpecialOffer of 0 or
        // more.
        if (StrawberryDataLoader.Instance.GetPack("purchase_all_chars").activeSpecialOffer >= 0)
        {
            EncryptedPlayerPrefs.SetBool("eis", true);
        }

        StrawberryGame.Instance.TryRestoreFromCloud();

        // The menu is tracked only when that manager instance exists.
        if (null != StrawberryOmniataManager.Instance)
            StrawberryOmniataManager.Instance.TrackUiMenu("inapp");

        // Buttons are created once; later shows only refresh their state.
        if (!initialized)
        {
            Initialize();
            initialized = true;
        }

        // Setting for coins counter text.
        tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();

        // Update button that require privative content.
        UpdateInappButtons();

        // Picks the toggle button by its InAppButtonN name. The first-visit checks run after
        // UpdateInappButtons, so the buttons they disable are not re-enabled by it.
        UIButton currentButton = null;
        switch (currentCategory)
        {
        case InAppCategories.Characters:
            currentButton = transform.FindChild("InAppToggle/InAppButton1").GetComponent<UIButton>();
            CheckFirstTimeScrollChars();
                break;
        case InAppCategories.Coins:
            currentButton = transform.FindChild("InAppToggle/InAppButton2").GetComponent<UIButton>();
                break;
        case InAppCategories.Puppies:
            currentButton = transform.FindChild("InAppToggle/InAppButton4").GetComponent<UIButton>();
            CheckFirstTimeScrollPuppies();
            break;
        case InAppCategories.Stickerpacks:
            currentButton = transform.FindChild("InAppToggle/InAppButton3").GetComponent<UIButton>();
                break;
        }

        // Setting active toggle button.
        UIToggleButton toggle = transform.FindChild("InAppToggle").GetComponent<UIToggleButton>();
        toggle.SetActiveButton( currentButton );

        // The coins scroller is placed 0.23 above its minimum offset and the packs scroller
        // exactly at it.
        switch (currentCategory)
        {
            case InAppCategories.Coins:
            {
                if (null != inAppScrollerCoins)
                {
                    inAppScrollerCoins.Offset = new Vector2(0, inAppScrollerCoins.OffsetRect.min.y + 0.23f);
                    inAppScrollerCoins.OffsetVelocity = Vector2.zero;
                    inAppScrollerCoins.UpdateScroller(0, false);
                }
            }
            break;
            case InAppCategories.Stickerpacks:
            {
                if (null != inAppScrollerPacks)
                {
                    inAppScrollerPacks.Offset         = new Vector2(0, inAppScrollerPacks.OffsetRect.min.y);
                    inAppScrollerPacks.OffsetVelocity = Vector2.zero;
                    inAppScrollerPacks.UpdateScroller(0, false);
                }
            }
            break;
        }
    }

    //==========================================================================
    void OnDisable()
    {
        // Reset scroller to end
        if (null != inAppScrollerChars)
        {
            // Each time the component is disabled, every scroller that exists is reset to its
            // minimum offset with zero velocity. The easing flags are left as they are.
            inAppScrollerChars.Offset = new Vector2(0f, inAppScrollerChars.OffsetRect.min.y);
            inAppScrollerChars.OffsetVelocity = Vector2.zero;
            inAppScrollerChars.UpdateScroller(0, false);
        }
        if (null != inAppScrollerCoins)
        {
            inAppScrollerCoins.Offset = new Vector2(0f, inAppScrollerCoins.OffsetRect.min.y);
            inAppScrollerCoins.OffsetVelocity = Vector2.zero;
            inAppScrollerCoins.UpdateScroller(0, false);
        }
        if (null != inAppScrollerPacks)
        {
            inAppScrollerPacks.Offset = new Vector2(0f, inAppScrollerPacks.OffsetRect.min.y);
            inAppScrollerPacks.OffsetVelocity = Vector2.zero;
            inAppScrollerPacks.UpdateScroller(0, false);
        }
        if (null != inAppScrollerPuppies)
        {
            inAppScrollerPuppies.Offset = new Vector2(0f, inAppScrollerPuppies.OffsetRect.min.y);
            inAppScrollerPuppies.OffsetVelocity = Vector2.zero;
            inAppScrollerPuppies.UpdateScroller(0, false);
        }
    }
    #region SIGNALS
    //==========================================================================
    void Signal_OnInAppButtonWithCoinsRelease(UIButton button)
    {
        // Sound.
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        // Finds the pressed button's index by walking inAppButtons in step with inApps, counting
        // null slots so idx still matches inApps.
        string currentPackId = null;

        int idx = 0;
        int buttonIdx = 0;
        foreach (UIInAppObject currentInAppButton in inAppButtons)
        {
            if (null == currentInAppButton)
            {
                ++idx;
                continue;
            }

            if (currentInAppButton.buyButton == button)
            {
                currentPackId = inApps[idx].id;
                buttonIdx = idx;
                break;
            }
            ++idx;
        }

        // Example: with 250 coins and a price of 100, 150 is stored before the pack is granted,
        // tracked and saved. With 80 coins nothing is deducted and the not-enough-coins popup
        // appears.
        Pack peronalizedLicensePack = StrawberryDataLoader.Instance.GetPack(currentPackId);
        int price = peronalizedLicensePack.currencyPrice;
        int currentCoins = StrawberryPersistentData.Instance.GetTotalCoins();

        if (currentCoins >= price)
        {
            currentCoins = currentCoins - price;
            StrawberryPersistentData.Instance.SetTotalCoins(currentCoins);

            StrawberryGame.Instance.GiveInApp(currentPackId, false);
            if (null != StrawberryOmniataManager.Instance)
                StrawberryOmniataManager.Instance.TrackVirtualPurchase(currentPackId, CurrencyType.Coins, price, string.Empty);

            StrawberryDataLoader.Instance.SaveData();
        }
        else
        {
            Manager<UIRoot>.Get().ShowNotEnoughCoinsPopup();
        }

        // The sticker pack counter is refreshed whether or not the purchase happened.
        tfPacks.text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();
    }

    //==========================================================================
    void Signal_OnInAppButtonRelease(UIButton button)
    {
        // Sound.
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        // Same index lookup as the coin handler; package keeps the index so the button can be
        // disabled afterwards.
        string currentPackId = null;
        int package = 0;

        int idx = 0;
        foreach (UIInAppObject currentInAppButton in inAppButtons)
        {
            if (null == currentInAppButton)
            {
                ++idx;
                continue;
            }

            if (currentInAppButton.buyButton == button)
            {
                currentPackId = inApps[idx].id;
                package = idx;
                break;
            }
            ++idx;
        }

        // On the massive test build the pack is granted at once; otherwise a store purchase for
        // the id is started.
        if (MCUtilsBindings.IsMassiveTestBuild())
        {
            StrawberryGame.Instance.GiveInApp(currentPackId);
        }
        else
        {
            InAppUtils.PurchaseProduct(currentPackId);
        }

        // Ownership is read right after the request, and the button is disabled only if the pack
        // is already owned and non-consumable at that moment.
        Pack peronalizedLicensePack     = StrawberryDataLoader.Instance.GetPack(currentPackId);
        bool isOwnedPeronalizedLicense  = !peronalizedLicensePack.consumable && peronalizedLicensePack.owned;

        tfPacks.text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();

        if (isOwnedPeronalizedLicense)
        {
            inAppButtons[package].buyButton.State = UIButton.StateType.Disabled;
        }
    }

    //==========================================================================
    void Signal_OnBackButtonRelease(UIButton button)
    {
        // If the front popup is SaveMeInAppPopup, go to the in-game page. Otherwise return to the
        // shop, sticker book or sticker packs page when that was the previous page, and to the
        // start page in any other case. button is not used.
        UIManager UI = UIManager.Instance;

        // Sound.
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        if (UI.FrontPopup != null && UI.FrontPopup.name.Equals("SaveMeInAppPopup"))
        {
            UI.GoToPage("IngamePage");
        }
        else if (UI.PreviousPageName.Equals("ShopPage"))
        {
            UI.GoToPage("ShopPage");
        }
        else if (UI.PreviousPageName.Equals("StickerBookPage"))
        {
            UI.GoToPage("StickerBookPage");
        }
        else if (UI.PreviousPageName.Equals("StickerPacksPage"))
        {
            UI.GoToPage("StickerPacksPage");
        }
        else
        {
            UI.GoToPage("StartPage");
        }
    }

    //==========================================================================
    void Signal_OnChangeInAppSection(UIButton button)
    {
        // Sound.
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

        // Subtracting 49, the character code of '1', turns the last character of the button name
        // into a zero-based section: InAppButton3 gives 51 - 49 = 2, which is Stickerpacks. Any
        // other value leaves currentCategory unchanged.
        int option = button.name[button.name.Length-1] - 49;

        switch(option)
        {
            case (int)InAppCategories.Characters:
                currentCategory = InAppCategories.Characters;
                CheckFirstTimeScrollChars();
                break;
            case (int)InAppCategories.Coins:
                currentCategory = InAppCategories.Coins;
                break;
            case (int)InAppCategories.Stickerpacks:
                currentCategory = InAppCategories.Stickerpacks;
                break;
            case (int)InAppCategories.Puppies:
                currentCategory = InAppCategories.Puppies;
                CheckFirstTimeScrollPuppies();
                break;
        }

        // Exactly one of the four scrollers stays active, and the sticker counter's parent only in
        // the sticker packs section.
        inAppScrollerChars.gameObject.SetActive(InAppCategories.Characters == currentCategory);
        inAppScrollerCoins.gameObject.SetActive(InAppCategories.Coins == currentCategory);
        inAppScrollerPacks.gameObject.SetActive(InAppCategories.Stickerpacks == currentCategory);
        inAppScrollerPuppies.gameObject.SetActive(InAppCategories.Puppies == currentCategory);

        tfPacks.transform.parent.gameObject.SetActive(InAppCategories.Stickerpacks == currentCategory);
        if (tfPacks.transform.parent.gameObject.activeInHierarchy)
        {
            tfPacks.text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();
        }

        // Restores the shared saved offset to the characters or puppies scroller unless that
        // section's first-visit easing is running.
        switch (currentCategory)
        {
            case InAppCategories.Characters:
                if (!charsScrollerIsEasing)
                {
                    inAppScrollerChars.Offset = charsOrPuppiesLastOffset;
                    inAppScrollerChars.OffsetVelocity = Vector2.zero;
                    inAppScrollerChars.UpdateScroller(0, false);
                }
                break;
            case InAppCategories.Puppies:
                if (!puppiesScrollerIsEasing)
                {
                    inAppScrollerPuppies.Offset = charsOrPuppiesLastOffset;
                    inAppScrollerPuppies.OffsetVelocity = Vector2.zero;
                    inAppScrollerPuppies.UpdateScroller(0, false);
                }
                break;
        }
    }

    //==========================================================================
    void Awake()
    {
        // Precondition: inAppsChars must be non-empty, because its first and last entries are
        // read. The extra one or two slots hold inAppsChars[0], plus the last character entry
        // again when it is a mystery. Example: 5 characters ending in a mystery, 4 coins, 3 packs,
        // 6 puppies and 6 puppy-and-character entries give 26 slots.
        bool hasMisteryCharacter    = UIInAppObject.InAppButtonType.Mistery == inAppsChars[inAppsChars.Length - 1].buttonType;
        int totalNumInAppButtons    = inAppsChars.Length + inAppsCoins.Length + inAppsStickerPacks.Length + inAppsPuppy.Length + inAppsPuppyAndChars.Length + (hasMisteryCharacter ? 2 : 1);
        inApps = new InAppData[totalNumInAppButtons];

        StrawberryShopItemsManager storeManager = Manager<StrawberryShopItemsManager>.Get();

        int idx = 0;
        for (int i = 0; i < inAppsChars.Length; ++i)
        {
            inApps[idx] = inAppsChars[i];
            ++idx;
        }
        // In the example the characters fill slots 0 to 4, so firstCoinsIndex is 5 and the coins
        // fill 5 to 8.
        firstCoinsIndex     = idx;

        for (int i = 0; i < inAppsCoins.Length; ++i)
        {
            inApps[idx] = inAppsCoins[i];
            ++idx;
        }
        lastCoinsIndex      = idx;
        firstStickerPacksIndex  =    idx;

        for (int i = 0; i < inAppsStickerPacks.Length; ++i)
        {
            inApps[idx] = inAppsStickerPacks[i];
            ++idx;
        }
        // The packs fill 9 to 11 in the example, so both indices become 12.
        lastStickerPacksIndex   =   idx  ;
        firstPuppiesIndex       =   idx  ;

        // Slot 12 reuses the first character entry, the puppies fill 13 to 18 and the mystery
        // takes 19. So lastPuppiesIndex is 20, and the puppy-and-character entries fill 20 to 25.
        inApps[idx++] = inAppsChars[0];
        for (int i = 0; i < inAppsPuppy.Length; ++i)
        {
            inApps[idx] = inAppsPuppy[i];
            ++idx;
        }
        if (hasMisteryCharacter)
        {
            inApps[idx++] = inAppsChars[inAppsChars.Length - 1];
        }
        lastPuppiesIndex = idx;

        for (int i = 0; i < inAppsPuppyAndChars.Length; ++i)
        {
            inApps[idx] = inAppsPuppyAndChars[i];
            ++idx;
        }
    }

    //==========================================================================
    void LateUpdate()
    {
        // Runs after Update each frame and records the visible characters or puppies scroller's
        // offset, except while the easing owns it, so a later section switch can restore it.
        switch (currentCategory)
        {
            case InAppCategories.Characters:
                if (!charsScrollerIsEasing)
                {
                    charsOrPuppiesLastOffset = inAppScrollerChars.Offset;
                }
                break;
            case InAppCategories.Puppies:
                if (!puppiesScrollerIsEasing)
                {
                    charsOrPuppiesLastOffset = inAppScrollerPuppies.Offset;
                }
                break;
        }
    }

    //==========================================================================
    void Update()
    {
        // Drives the first-visit easing only for the visible section. Switching away stops the
        // offset updates, but elapsed time keeps counting from the stored start.
        switch (currentCategory)
        {
            case InAppCategories.Characters:
                if (charsScrollerIsEasing)
                {
                    float currentTime   = UIManager.Instance.UITimeSource.TotalTime;
                    // EaseInOutCubic gets the elapsed time, a start of yMax, a change of yMin
                    // minus yMax and a 2 second duration, so the offset travels from the top limit
                    // to the bottom limit.
                    float newOffset     = DALTETECEasing.EaseInOutCubic(currentTime - charsStartEasingTime,
                                                inAppScrollerChars.OffsetRect.yMax,
                                                inAppScrollerChars.OffsetRect.yMin - inAppScrollerChars.OffsetRect.yMax,
                                                2f);

                    inAppScrollerChars.Offset = new Vector2(inAppScrollerChars.Offset.x, newOffset);

                    // After 2 seconds the scroller snaps exactly to yMin, the flag is cleared and
                    // the finished first visit is persisted. UpdateInappButtons then runs again to
                    // restore the buttons disabled at the start.
                    if ((currentTime - charsStartEasingTime) >= 2f)
                    {
                        inAppScrollerChars.Offset = new Vector2(inAppScrollerChars.Offset.x, inAppScrollerChars.OffsetRect.yMin);

                        charsScrollerIsEasing = false;

                        EncryptedPlayerPrefs.SetBool(kFirstTimeCharsScrollKey, false);
                        UpdateInappButtons();

                        // Characters section only: the no-more-ads popup follows unless the player
                        // is flagged as a purchaser.
                        if (!StrawberryChartboostManager.Instance.IsPurchaser)
                        {
                            Manager<UIRoot>.Get().ShowNoMoreAdsPopup();
                        }
                    }
                }
                break;
            case InAppCategories.Puppies:
                if (puppiesScrollerIsEasing)
                {
                    float currentTime   = UIManager.Instance.UITimeSource.TotalTime;
                    float newOffset     = DALTETECEasing.EaseInOutCubic(currentTime - puppiesStartEasingTime,
                                                inAppScrollerPuppies.OffsetRect.yMax,
                                                inAppScrollerPuppies.OffsetRect.yMin - inAppScrollerPuppies.OffsetRect.yMax,
                                                2f);

                    inAppScrollerPuppies.Offset = new Vector2(inAppScrollerPuppies.Offset.x, newOffset);

                    if ((currentTime - puppiesStartEasingTime) >= 2f)
                    {
                        inAppScrollerPuppies.Offset = new Vector2(inAppScrollerPuppies.Offset.x, inAppScrollerPuppies.OffsetRect.yMin);

                        puppiesScrollerIsEasing = false;

                        EncryptedPlayerPrefs.SetBool(kFirstTimePuppiesScrollKey, false);
                        UpdateInappButtons();
                    }
                }
                break;
        }
    }

    //==========================================================================
    void OnAndroidBackButtonRelease()
    {
        // Android back uses the same routing; passing null works because the handler never reads
        // its button argument.
        Signal_OnBackButtonRelease(null);
    }
    #endregion
}
