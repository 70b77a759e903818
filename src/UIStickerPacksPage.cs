/*
 * Runs the sticker-pack opening page: it shows one pooled pack object, opens it on a rightward
 * swipe or a short tap, and turns its contents into pooled cards that the player collects one at a
 * time. OnShow picks the highest pack type that still has packs, and OnOpeningEnded rolls the
 * pack's decorations, stickers and bonuses. OnOpeningEnded also writes every coin and fruit reward
 * to persistent data up front, so the on-screen counters only animate toward totals already saved.
 * Cards live in stickersStack with the top at stackSize - 1; PickCurrentSticker, the counter
 * animation and SkipAddingBonus each pop it, and OnStickerPickEnd loads the next pack or the empty
 * state. The resetOnEnter, clearOnExit and coinsAtEnd fields let the remaining cards survive a
 * trip to the sticker-book flash and back.
 */
using UnityEngine;
using TorroVex.Shop;
using TorroVex.Stickers;
using System.Collections.Generic;

public class UIStickerPacksPage : MonoBehaviour {

	/// <summary>
	/// Payload of a bonus card; bonusValue is the amount OnOpeningEnded adds to the coin total or
	/// to the chosen fruit's quantity, 25 unless changed.
	/// </summary>
	public class StickerBonus {
		public StrawberryBonus.Type bonusType;
		public FruitType fruitType;
		public int bonusValue = 25;
	}

	//-------------------------------------
	public const int kMaxVisiblePacks = 2;
	/// <summary>
	/// Both limits are passed as the capacity argument when Awake creates the pack pool and the
	/// card pool.
	/// </summary>
	public const int kMaxVisibleStickers = 6;

	//-------------------------------------
	protected List <StickerDecoration> decorations = new List <StickerDecoration> ( );
	/// <summary>
	/// Filled by OnOpeningEnded in the order bonuses, decorations, stickers; emptied by
	/// ClearStickers and by OnStickerPickEnd before the next pack.
	/// </summary>
	protected List <Sticker> stickers = new List <Sticker> ( );
	protected List <StickerBonus> stickersBonuses = new List <StickerBonus> ( );

	//-------------------------------------
	public UITextField tfCollect;
	public UITextField tfSell;
	public UITextField tfNoMoreStickers;
	public UITextField tfGoToBuyStickers;
	public UITextField tfDescription;
	public UITextField tfCoins;
	public UITextField tfFruits;
	public UITextField tfPacksCounter;

	public Transform fruitsCounter;
	public Transform coinsCounter;

	public Transform packsAnchor;
	public UIStickerPack pack;
	public SpriteRenderer rays;

	public Transform StartPoint;
	public Transform MidPoint;
	public Transform[] EndPoints;

	public ParticleSystem fxPoof;

	public UIButton backBtn;
	public UIButton collectBtn;
	public UIButton sellBtn;
	public UIButton morePacksBtn;

	public GameObject sellTag;

	public Animation packsCounterAnim = null;

	//-------------------------------------
	protected DALTETEC.Pool.Pool <UIStickerPack> packsPool;

	//-------------------------------------
	[System.NonSerialized]
	public bool resetOnEnter = true;
	/// <summary>
	/// Set to false together with resetOnEnter when a new sticker is sent to the sticker-book
	/// flash, so OnDisable keeps the remaining cards and OnShow restores them instead of starting a
	/// new pack; each flag re-arms itself to true after being honored once.
	/// </summary>
	[System.NonSerialized]
	public bool clearOnExit = true;

	//-------------------------------------
	protected StrawberryStickersManager.StickerPackType currentPackType;
	/// <summary>
	/// Packs left of currentPackType, counting the one being opened; OnOpeningEnded decrements it
	/// or moves to the next lower type when it reaches the last one.
	/// </summary>
	protected int currentPackCount;

	protected UIStickerPack currentPack;

	protected int decorationsCount;
	protected int stickersCount;
	protected int specialsCount;
	protected int bonusCount;

	/// <summary>
	/// Seconds between counter steps; each step adds at most 5, so a 25 bonus finishes in five
	/// steps.
	/// </summary>
	protected float addingStickerIcoFlyersDt = 0.15f;

	protected DALTETEC.Pool.Pool <UIStickerFromPack> stickersPool;
	/// <summary>
	/// Sized to EndPoints.Length in Awake; indices 0 to stackSize - 1 hold the unpicked cards and
	/// stackSize - 1 is the card the player collects next. Slots above stackSize keep references to
	/// popped cards, which the reward loops skip through their Picked flag.
	/// </summary>
	protected UIStickerFromPack [ ] stickersStack;
	protected int stackSize;
	/// <summary>
	/// True while another pack can follow the current one; OnStickerPickEnd reads it once the stack
	/// is empty to decide between reloading the page and showing the empty state.
	/// </summary>
	protected bool newPackAfterThis;
	public int StackSize{get{return stackSize;}}

	protected bool swiping;
	protected Vector2 swipeStartPos;
	protected int swipeFingerId;

	//-------------------------------------
	protected int coinsAtEnd;

	//-------------------------------------
	protected GameObject fruitIconPrefab;
	protected GameObject coinIconPrefab;

	/// <summary>
	/// The counter shows start + increment, and the increment grows until the sum reaches end.
	/// </summary>
	protected int startStickerIcoFlyersValue;
	protected int endStickerIcoFlyersValue;
	protected int incrementStickerIcoFlyersValue;

	protected UIStickerFromPack icoFlyersStickerRef;

	protected Vector3 startIcoFlyersPos = Vector3.zero;
	protected Vector3 endIcoFlyersPos = Vector3.zero;

	protected float addingIcoFlyersTimer = 0f;
	/// <summary>
	/// Time of the next counter step; it is advanced by addingStickerIcoFlyersDt per step so missed
	/// frames are caught up.
	/// </summary>
	protected float icoFlyersCountTimer = -1;

	/// <summary>
	/// -1 while a counter is still counting; set to the time counting finished and the card was
	/// popped. Update ends the animation 0.5 s after that moment.
	/// </summary>
	protected float addingIcoFlyersEndTimer = -1;

	protected Animation coinsAnim;
	protected Animation fruitAnim;

	protected Animation fruitPanelAnim;
	protected Animation coinsPanelAnim;

	protected float textTimer = 0f;

	/// <summary>
	/// Ten reusable flying icons per currency; OnEnable creates their objects and OnDisable
	/// destroys them.
	/// </summary>
	protected UIRewardPage.AnimatedObject[] animatedCoins = new UIRewardPage.AnimatedObject[ 10 ];
	protected UIRewardPage.AnimatedObject[] animatedFruits = new UIRewardPage.AnimatedObject[ 10 ];

	protected bool addingIcoFlyers;
	protected bool addingIcoFlyersCoins;
	protected bool addingIcoFlyersFruits;

	protected bool addingIcoFlyersCoinsSelling;

	/// <summary>
	/// Sell price of a duplicate sticker, used for both the sell-tag label and the coins added: 200
	/// for special cards, 100 for standard ones.
	/// </summary>
	protected const int specialStickerCoins = ( 2 * 100 );
	protected const int standardStickerCoins = ( 1 * 100 );

	/// <summary>
	/// -1 when idle; otherwise the time the last card of the last pack was collected, after which
	/// Update reveals the buy and navigation buttons 0.1 s later.
	/// </summary>
	private float timerAfterPickEnd = -1f;
	private Vector2 startOpeningPackTouchPos;

	/// <summary>
	/// Finger of a touch that may become a tap on the pack; -1 when none is tracked.
	/// </summary>
	protected int lastTouchId = -1;

	//-------------------------------------

	private bool SwitchToNextPackType ( ) {

		// Pack types are walked downward and false means the walk went below the first enum value.
		// Started from StickerPackType.Count, as OnShow does, the first step lands on the value
		// just below Count.
		currentPackType--;
		if(currentPackType < 0) {
			return false;
		}

		currentPackCount = StrawberryPersistentData.Instance.GetStickerPacksCount( currentPackType );
		// Types with no packs are skipped, so a true result leaves currentPackType on a type with
		// a nonzero count.
		while (currentPackCount == 0) {

			currentPackType--;
			if(currentPackType < 0) {
				return false;
			}

			currentPackCount = StrawberryPersistentData.Instance.GetStickerPacksCount( currentPackType );
		}

		return true;
	}

	private void HideStickers ( ) {

		// Walks the pool's in-use list, which holds every card of the current pack that has not
		// been freed.
		for (UIStickerFromPack stk = stickersPool.UsedList.Head; stk != null; stk = stk.next) {
			stk.gameObject.SetActive(false);
		}
	}
	private void ShowStickers ( ) {

		for (UIStickerFromPack stk = stickersPool.UsedList.Head; stk != null; stk = stk.next) {
			stk.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Resets everything that describes the current pack's contents: the three content lists, every
	/// in-use card and the stack.
	/// </summary>
	private void ClearStickers ( ) {

		decorations.Clear ( );
		stickers.Clear ( );
		stickersBonuses.Clear ( );

		for (UIStickerFromPack stk = stickersPool.UsedList.Head, succ; stk != null; stk = succ) {

			// The successor is read before Free so the walk never follows a link of a card that
			// has just gone back to the pool.
			succ = stk.next;
			stickersPool.Free (stk);
		}

		for (int i = 0; i < stickersStack.Length; i++) {
			stickersStack[i] = null;
		}
		stackSize = 0;
	}
	/// <summary>
	/// Sets the buttons and the description for the top card. A new sticker gets Collect with the
	/// special or standard text, a duplicate gets Sell plus a price tag, and decorations and
	/// bonuses get Collect. With an empty stack, everything is hidden.
	/// </summary>
	private void UpdateStickerUI ( ) {

		sellTag.SetActive(false);

		bool isCollect = true;

		if(stackSize > 0) {

			UIStickerFromPack stk = stickersStack[stackSize - 1];

			if(stk.HasSticker()) {
				if(!stk.IsDouble()) {
					tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString(stk.GetSticker( ).isSpecial ? "sticker_getting_description_5" : "sticker_getting_description_4");
					tfCollect.text = StrawberryDataLoader.Instance.GetLocaleString("stick");
				}
				else {
					tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("sticker_getting_description_double");

					bool isSpecial = stk.GetSticker().isSpecial;
					// The price tag is moved under this page, enabled and labeled, then parented
					// to the duplicate card at a fixed offset and scale so it moves with that
					// card.
					sellTag.transform.parent = this.transform;
					sellTag.SetActive(true);
					sellTag.GetComponentInChildren<UITextField>().text = isSpecial ? specialStickerCoins.ToString() : standardStickerCoins.ToString();
					sellTag.transform.parent = stk.transform;
					sellTag.transform.localPosition = new Vector3(0.56f, -1.12f, 0.25f);
					sellTag.transform.localScale = Vector3.one * 0.88f;
					sellTag.transform.localRotation = Quaternion.identity;

					Animation anim = sellTag.GetComponentInChildren<Animation>();
					// Rewinding to frame 0 and sampling makes the tag's clip start from its first
					// frame even when the previous duplicate left it partway through.
					anim[anim.clip.name].normalizedTime = 0f;
					anim.Sample();
					anim.Play();

					isCollect = false;


				}
			}
			else if (stk.HasDecoration()) {
				tfCollect.text = StrawberryDataLoader.Instance.GetLocaleString("collect");
				tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("sticker_getting_description_1");
			} else {
				bool isFruit = stk.GetStickerBonus().bonusType == StrawberryBonus.Type.Fruit;
				tfCollect.text = StrawberryDataLoader.Instance.GetLocaleString("collect");
				tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString(isFruit ? "sticker_getting_description_3" : "sticker_getting_description_2");
			}

			collectBtn.gameObject.SetActive(isCollect);
			sellBtn.gameObject.SetActive(!isCollect);

			sellBtn.State = UIButton.StateType.Enabled;
			collectBtn.State = UIButton.StateType.Enabled;

			tfDescription.gameObject.SetActive(true);
		} else {
			collectBtn.gameObject.SetActive(false);
			sellBtn.gameObject.SetActive(false);
			tfDescription.gameObject.SetActive(false);
		}
	}

	//*/ MonoBehaviour Functions
	private void Awake ( ) {

		// Counters and the sell tag start hidden; StartAddingStickerIcoFlyers and UpdateStickerUI
		// show them when needed.
		sellTag.SetActive(false);
		coinsCounter.gameObject.SetActive(false);
		fruitsCounter.gameObject.SetActive(false);

		// The scene's pack is detached and becomes the template of a pool with room for
		// kMaxVisiblePacks packs.
		pack.transform.parent = null;
		packsPool = new DALTETEC.Pool.Pool<UIStickerPack> (pack, false, UIStickerPacksPage.kMaxVisiblePacks);

		// Builds the card template at runtime: a root on the UI_DALTETEC layer with
		// UIStickerFromPack, a child sprite, the shared background and the plus overlay. Every
		// pooled card is made from this template.
		UIStickerFromPack stickerTemplate = new GameObject("sticker", typeof(UIStickerFromPack)).GetComponent<UIStickerFromPack>();
		stickerTemplate.gameObject.layer = LayerMask.NameToLayer("UI_DALTETEC");

		GameObject spriteGb = new GameObject("stickerSprite");
		SpriteRenderer spriteRndr = spriteGb.AddComponent<SpriteRenderer>();
		spriteRndr.gameObject.layer = LayerMask.NameToLayer("UI_DALTETEC");
		spriteRndr.transform.parent = stickerTemplate.transform;
		spriteRndr.transform.localRotation = Quaternion.identity;
		spriteRndr.transform.localPosition = Vector3.zero;

		GameObject bg = GameObject.Instantiate (StrawberryStickersManager.Instance.stickerBackground) as GameObject;
		bg.layer = stickerTemplate.gameObject.layer;
		bg.transform.parent = stickerTemplate.transform;
		bg.transform.localPosition = new Vector3 (0f, 0f, 0.04f);
		bg.transform.localRotation = Quaternion.identity;

		// The card background draws at sorting order 33 and its shadow at 32, one step below it.
		bg.renderer.sortingOrder = 33;
		bg.transform.FindChild ("card_plane_shadow").renderer.sortingOrder = 32;

		stickerTemplate.background = bg.transform;

		GameObject plus = GameObject.Instantiate (StrawberryStickersManager.Instance.stickerPlus) as GameObject;
		plus.layer = stickerTemplate.gameObject.layer;
		plus.transform.parent = stickerTemplate.transform;
		plus.transform.localPosition = Vector3.zero;
		plus.transform.localRotation = Quaternion.identity;
		// The overlay's text field and rays are stored on the template so each pooled card has its
		// own references.
		stickerTemplate.stickerTextfield = plus.transform.FindChild ("card_textfield").gameObject.GetComponent <UITextField>();

		stickerTemplate.stickerRays = plus.transform.FindChild ("card_rays").gameObject;

		stickersPool = new DALTETEC.Pool.Pool<UIStickerFromPack> (stickerTemplate, false, UIStickerPacksPage.kMaxVisibleStickers);
		// There is one end point per card, and OnOpeningEnded indexes EndPoints for each card. The
		// largest pack (3 decorations, 1 sticker, 1 special) needs five end points.
		stickersStack = new UIStickerFromPack[EndPoints.Length];
		stackSize = 0;

		// The top-right coin and fruit icons serve three roles: templates for the flying icons,
		// flight destinations, and owners of the counter_inc pulse animation.
		coinIconPrefab = this.transform.FindChild ("TopRightAnchor/Coins/Elements/money").gameObject;
		coinsAnim = coinIconPrefab.GetComponent <Animation>();

		fruitIconPrefab = this.transform.FindChild ("TopRightAnchor/Fruits/Elements/FruitIcon").gameObject;
		fruitAnim = fruitIconPrefab.GetComponent <Animation>();

		fruitPanelAnim = this.transform.FindChild ("TopRightAnchor/Fruits").gameObject.GetComponent <Animation>();
		// Both panels use clips named stickerPackFruitsPanelEnter and Exit; entering plays at
		// 1.75x speed and exiting at 1.5x.
		fruitPanelAnim ["stickerPackFruitsPanelEnter"].speed = 1.75f;
		fruitPanelAnim ["stickerPackFruitsPanelExit"].speed = 1.50f;

		coinsPanelAnim = this.transform.FindChild ("TopRightAnchor/Coins").gameObject.GetComponent <Animation>();
		coinsPanelAnim ["stickerPackFruitsPanelEnter"].speed = 1.75f;
		coinsPanelAnim ["stickerPackFruitsPanelExit"].speed = 1.50f;

	}

	private void OnEnable ( ) {
		timerAfterPickEnd = -1;

		// Each visit creates ten inactive coin copies and ten fruit copies, drawn 21 sorting steps
		// above their source icon, with startAnimTime -1.
		for(int i = 0; i < animatedCoins.Length; i ++) {
			
			animatedCoins[ i ] = new UIRewardPage.AnimatedObject ();
			
			animatedCoins[ i ].obj = GameObject.Instantiate (coinIconPrefab) as GameObject;
			animatedCoins[ i ].rndr = animatedCoins[ i ].obj.GetComponent <SpriteRenderer> ();
			animatedCoins[ i ].rndr.sortingOrder += 21;
			
			animatedCoins[ i ].obj.SetActive (false);
			
			animatedCoins[ i ].obj.name = "AnimCoin_" + (i + 1);
			animatedCoins[ i ].startAnimTime = -1f;
		}

		for(int i = 0; i < animatedFruits.Length; i ++) {
			
			animatedFruits[ i ] = new UIRewardPage.AnimatedObject ();
			
			animatedFruits[ i ].obj = GameObject.Instantiate (fruitIconPrefab) as GameObject;
			animatedFruits[ i ].rndr = animatedFruits[ i ].obj.GetComponent <SpriteRenderer> ();
			animatedFruits[ i ].rndr.sortingOrder += 21;
			
			animatedFruits[ i ].obj.SetActive (false);
			
			animatedFruits[ i ].obj.name = "AnimFruit_" + (i + 1);
			animatedFruits[ i ].startAnimTime = -1f;
		}
	}

	private void OnDisable ( ) {

		// Leaving the page removes any tutorial elements the tutorial manager placed.
		if(null != Manager<StrawberryTutorialManager>.Get ()) {
			Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
		}
		
		// The flying icons created in OnEnable are destroyed on every exit, so repeated visits do
		// not accumulate copies.
		for(int i = 0; i < animatedCoins.Length; i ++) {
			if(null == animatedCoins[ i ].obj) {
				continue;
			}
			GameObject.Destroy(animatedCoins[ i ].obj);
		}

		for(int i = 0; i < animatedFruits.Length; i ++) {
			if(null == animatedFruits[ i ].obj) {
				continue;
			}
			GameObject.Destroy(animatedFruits[ i ].obj);
		}

		// On a normal exit, the cards and the pack go back to their pools. The stickers manager is
		// told only when this page is still UIManager's active page.
		if (clearOnExit) {

			ClearStickers ( );

			if (null != currentPack) {
				currentPack.Free ( );
				currentPack = null;
			}

			var active = UIManager.Instance.ActivePage;
			if(null != active && active.gameObject == this.gameObject) {
				var manager = StrawberryStickersManager.Instance;
				if(null != manager){
					manager.OnExitFromStickerPackPage();
				}
			}
		} else {
			// The exit kept the cards, for example for the sticker-book flash, and the flag is
			// re-armed so the next exit clears them.
			clearOnExit = true;
		}
	}

	/// <summary>
	/// Rolls and lays out the contents of the pack that just opened, and commits its rewards to
	/// persistent data before anything is collected.
	/// </summary>
	public void OnOpeningEnded(){

		ClearStickers ();

		bool bought = StrawberryPersistentData.Instance.IsStickerPackBought (currentPackType);

		// Card count per type: Small gives 2 decorations + 1 bonus (3 cards), Medium gives 2
		// decorations + 1 sticker + 1 bonus (4), and Big gives 3 decorations + 1 sticker + 1
		// special (5).
		switch (currentPackType){
		
		case StrawberryStickersManager.StickerPackType.Small:
	
			decorationsCount = 2;
			stickersCount = 0;
			specialsCount = 0;
			bonusCount = 1;

			break;
		
		case StrawberryStickersManager.StickerPackType.Medium:
			
			decorationsCount = 2;
			stickersCount = 1;
			specialsCount = 0;
			bonusCount = 1;
			
			break;
			
		case StrawberryStickersManager.StickerPackType.Big:
			
			decorationsCount = 3;
			stickersCount = 1;
			specialsCount = 1;
			bonusCount = 0;
			
			break;
		
		}

		if (decorationsCount > 0) {
			StrawberryStickersManager.Instance.PickDecorations (decorationsCount, this.decorations);
		}

		if (stickersCount > 0) {
			StrawberryStickersManager.Instance.PickStickers (stickersCount, false, bought, this.stickers);
		}
		if (specialsCount > 0) {
			StrawberryStickersManager.Instance.PickStickers (specialsCount, true, bought, this.stickers);
		}

		if (bonusCount > 0) {

			for (int i = 0; i < bonusCount; i++) {

				StickerBonus newBonus = new StickerBonus ();
				// Random.Range with integers excludes its upper bound, so the roll is 1 to 99. A
				// bonusCoinProbability of 30 makes rolls 1 to 30 coin bonuses and the rest fruit
				// bonuses.
				bool isCoinBonus = Random.Range (1, 100) <= StrawberryStickersManager.Instance.bonusCoinProbability;

				if (!isCoinBonus) {
					newBonus.bonusType = StrawberryBonus.Type.Fruit;
					newBonus.fruitType = Manager<StrawberryShopItemsManager>.Get ().GetRandomUnlockedFruit ();
				} else {
					newBonus.bonusType = StrawberryBonus.Type.Coin;
				}

				stickersBonuses.Add (newBonus);
			}
		}

		// The pack is consumed here, at the end of opening rather than on swipe.
		StrawberryPersistentData.Instance.OnStickerPackOpened (currentPackType);

		// Each card starts its flight 0.25 s after the previous one and takes the next end point
		// in creation order.
		float stickerDt = 0;

		int freeStickerIndex = 0;

		Vector3 startPos = this.StartPoint.position;
		Vector3 midPos = this.MidPoint.position;

		foreach(StickerBonus bonus in stickersBonuses) {
			UIStickerFromPack stk = stickersPool.Get ();
			stk.GetComponentInChildren<MeshRenderer>().material.mainTexture = StrawberryStickersManager.Instance.stickerBgBonus;

			stk.InitWithBonus(bonus, startPos, midPos, this.EndPoints[freeStickerIndex++], stickerDt);
			stk.Picked = false;

			stickerDt += 0.25f;

			// Cards fill the stack from the top down. For a Medium pack (N = 4), the bonus goes to
			// slot 3, the decorations to slots 2 and 1, and the sticker to slot 0. The bonus is
			// collected first and the sticker last.
			stickersStack[(stickersBonuses.Count + decorations.Count + stickers.Count) - (stackSize++) - 1] = stk;
		}

		foreach(StickerDecoration dec in decorations) {
			UIStickerFromPack stk = stickersPool.Get ();
			stk.GetComponentInChildren<MeshRenderer>().material.mainTexture = StrawberryStickersManager.Instance.stickerBgDecoration;
			
			stk.InitWithDecoration(dec, startPos, midPos, this.EndPoints[freeStickerIndex++], stickerDt);
			stk.Picked = false;
			
			stickerDt += 0.25f;
			
			stickersStack[(stickersBonuses.Count + decorations.Count + stickers.Count) - (stackSize++) - 1] = stk;
		}
		
		foreach(Sticker stick in stickers) {
			UIStickerFromPack stk = stickersPool.Get ();
			stk.GetComponentInChildren<MeshRenderer>().material.mainTexture = stick.isSpecial ? StrawberryStickersManager.Instance.stickerBgSpecial : StrawberryStickersManager.Instance.stickerBgStandard;
			
			stk.InitWithSticker(stick, startPos, midPos, this.EndPoints[freeStickerIndex++], stickerDt);
			stk.Picked = false;
			
			stickerDt += 0.25f;
			
			// in a stack, the stickers with the highest endPosition index are put first so it will finish last:
			stickersStack[(stickersBonuses.Count + decorations.Count + stickers.Count) - (stackSize++) - 1] = stk;
		}

		// When the last pack of this type was opened, the next lower type with packs is looked up.
		// If none exists, newPackAfterThis becomes false and the page ends after these cards;
		// otherwise it keeps the true set by OnShow.
		if (currentPackCount > 1) {
			currentPackCount--;
		}
		else {
			newPackAfterThis = SwitchToNextPackType ( );
		}

		// Walking from the top card down makes rewards chain. With 1000 coins, a top coin bonus
		// gets Start 1000 and End 1025, and a standard duplicate below it gets Start 1025 and End
		// 1125; the saved total becomes 1125. Fruit bonuses chain per fruit type, a new sticker
		// records only a Start, and decorations get no values.
		int quantity = stickersStack.Length;
		for(int i = quantity - 1; i >= 0; i--) {
			
			UIStickerFromPack stk = stickersStack[ i ];
			
			if(null != stk && !stk.Picked) {
				if(!stk.HasDecoration() && !stk.HasSticker()) {
					if(stk.GetStickerBonus().bonusType == StrawberryBonus.Type.Coin) {
						stk.StartCounterValue = StrawberryPersistentData.Instance.GetTotalCoins();
						stk.EndCounterValue = stk.StartCounterValue + stk.GetStickerBonus().bonusValue;

						StrawberryPersistentData.Instance.SetTotalCoins(stk.EndCounterValue);
					}
					else {
						stk.StartCounterValue = StrawberryPersistentData.Instance.GetFruitQuantity(stk.GetStickerBonus().fruitType);
						stk.EndCounterValue = stk.StartCounterValue + stk.GetStickerBonus().bonusValue;
						
						StrawberryPersistentData.Instance.SetFruitQuantity(stk.GetStickerBonus().fruitType, stk.EndCounterValue);
					}
				}
				else if(stk.HasSticker()) {
					stk.StartCounterValue = StrawberryPersistentData.Instance.GetTotalCoins();
					
					if(stk.IsDouble()) {
						stk.EndCounterValue = stk.StartCounterValue + (stk.GetSticker().isSpecial ? specialStickerCoins : standardStickerCoins);
						
						StrawberryPersistentData.Instance.SetTotalCoins(stk.EndCounterValue);
					}
				}
			}
		}

		// coinsAtEnd is the coin total with every pending reward already applied; OnShow compares
		// it with the current total to find coins earned on other pages.
		coinsAtEnd = StrawberryPersistentData.Instance.GetTotalCoins();

		StrawberryDataLoader.Instance.SaveData ( );
	}

	// get coins amount without adding stickers counters amount
	public int GetFakeCoins() {

		if(null == this.stickersStack) {
			return 0;
		}
		
		int totalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
		
		int quantity = stickersStack.Length;
		for(int i = quantity - 1; i >= 0; i--) {
			
			UIStickerFromPack stk = stickersStack[ i ];
			
			if(null != stk && !stk.Picked) {
				if(stk.HasStickerBonus()) {
					if(stk.GetStickerBonus().bonusType == StrawberryBonus.Type.Coin) {
						return stk.StartCounterValue;
					}
				}
				else if(stk.HasSticker()) {
					return stk.StartCounterValue;
				}
			}
		}
		
		return totalCoins;
	}

	/// <summary>
	/// Shifts coinsAtEnd and every pending coin counter by amount so animations still end at the
	/// real total. With 50 coins gained elsewhere, a 1000→1025 card becomes 1050→1075. A new
	/// sticker moves only its Start, since it has no End.
	/// </summary>
	public void AdjustStickerCounters(int amount) {

		coinsAtEnd += amount;

		int quantity = stickersStack.Length;
		for(int i = quantity - 1; i >= 0; i--) {
			
			UIStickerFromPack stk = stickersStack[ i ];
			
			if(null != stk && !stk.Picked) {
				if(!stk.HasDecoration() && !stk.HasSticker()) {
					if(stk.HasStickerBonus()){
						if(stk.GetStickerBonus().bonusType == StrawberryBonus.Type.Coin){
							stk.StartCounterValue += amount;
							stk.EndCounterValue += amount;
						}
					}
				}
				else if(stk.HasSticker()) {
					stk.StartCounterValue += amount;
					
					if(stk.IsDouble()) {
						stk.EndCounterValue += amount;
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts the reward animation for the top card, choosing one of three modes. A sticker (a
	/// duplicate, when called from PickCurrentSticker) sells, with coin icons flying from the sell
	/// tag. A fruit bonus shows the fruit panel with that fruit's sprite. Otherwise it is a coin
	/// bonus. Only the two bonus modes report to TrackStickerEconomy.
	/// </summary>
	private void StartAddingStickerIcoFlyers(UIStickerFromPack sticker) {
		float tm = TimeManager.Instance.MasterSource.TotalTime;
		
		addingIcoFlyers = true;
		
		incrementStickerIcoFlyersValue = 0;
		
		textTimer = tm;
		
		icoFlyersStickerRef = sticker;
		
		if(icoFlyersStickerRef.HasSticker()) {
			this.coinsCounter.gameObject.SetActive(true);

			coinsPanelAnim.Stop();
			coinsPanelAnim["stickerPackFruitsPanelEnter"].normalizedTime = 0f;
			coinsPanelAnim.Sample();
			coinsPanelAnim.Play("stickerPackFruitsPanelEnter");
			
			startStickerIcoFlyersValue = icoFlyersStickerRef.StartCounterValue;
			
			addingIcoFlyersCoins = false;
			addingIcoFlyersFruits = false;
			addingIcoFlyersCoinsSelling = true;

			bool isSpecial = icoFlyersStickerRef.GetSticker().isSpecial;
			tfCoins.text = startStickerIcoFlyersValue.ToString();

			startIcoFlyersPos = sellTag.transform.FindChild("PriceTag/money_big").transform.position;

			endIcoFlyersPos = coinIconPrefab.transform.position;
			
			endStickerIcoFlyersValue = icoFlyersStickerRef.EndCounterValue;
		}
		else if(icoFlyersStickerRef.GetStickerBonus().bonusType == StrawberryBonus.Type.Fruit) {
			FruitType fruitType = icoFlyersStickerRef.GetStickerBonus().fruitType;
			
			startStickerIcoFlyersValue = icoFlyersStickerRef.StartCounterValue;
			
			addingIcoFlyersCoins = false;
			addingIcoFlyersFruits = true;
			addingIcoFlyersCoinsSelling = false;
			
			this.fruitsCounter.gameObject.SetActive(true);
			this.fruitsCounter.transform.FindChild("FruitIcon").gameObject.GetComponent<SpriteRenderer>().sprite = Manager<UIDatas>.Get().GetFruitSprite(fruitType);
			
			fruitPanelAnim.Stop();
			fruitPanelAnim["stickerPackFruitsPanelEnter"].normalizedTime = 0f;
			fruitPanelAnim.Sample();
			fruitPanelAnim.Play("stickerPackFruitsPanelEnter");

			tfFruits.text = startStickerIcoFlyersValue.ToString();
			
			startIcoFlyersPos = icoFlyersStickerRef.transform.position;
			endIcoFlyersPos = fruitIconPrefab.transform.position;
			
			endStickerIcoFlyersValue = icoFlyersStickerRef.EndCounterValue;

			if(null != StrawberryOmniataManager.Instance) {
				StrawberryOmniataManager.Instance.TrackStickerEconomy(icoFlyersStickerRef.GetStickerBonus().bonusValue, StrawberryBonus.Type.Fruit, "card");
			}
		}
		else {
			this.coinsCounter.gameObject.SetActive(true);

			coinsPanelAnim.Stop();
			coinsPanelAnim["stickerPackFruitsPanelEnter"].normalizedTime = 0f;
			coinsPanelAnim.Sample();
			coinsPanelAnim.Play("stickerPackFruitsPanelEnter");
			
			startStickerIcoFlyersValue = icoFlyersStickerRef.StartCounterValue;
			
			tfCoins.text = startStickerIcoFlyersValue.ToString();
			
			addingIcoFlyersCoins = true;
			addingIcoFlyersFruits = false;
			addingIcoFlyersCoinsSelling = false;
			
			startIcoFlyersPos = icoFlyersStickerRef.transform.position;
			endIcoFlyersPos = coinIconPrefab.transform.position;
			
			endStickerIcoFlyersValue = icoFlyersStickerRef.EndCounterValue;

			if(null != StrawberryOmniataManager.Instance) {
				StrawberryOmniataManager.Instance.TrackStickerEconomy(icoFlyersStickerRef.GetStickerBonus().bonusValue, StrawberryBonus.Type.Coin, "card");
			}
		}
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
		
		// The flight starts 0.5 lower in z and the destination is set to the same z, so icons move
		// in one plane.
		startIcoFlyersPos.z -= 0.5f;
		endIcoFlyersPos.z = startIcoFlyersPos.z;
		
		// Both timers start now, so the first counter step and the first icon come on the next
		// frame with a later time.
		icoFlyersCountTimer = tm;
		
		addingIcoFlyersTimer = tm;
		addingIcoFlyersEndTimer = -1;
	}

	/// <summary>
	/// Advances the counter, spawns icons and refreshes the counter text each frame until the
	/// card's End value is reached. It then pops and frees the card and starts the 0.5 s tail that
	/// Update finishes.
	/// </summary>
	private void UpdateAddingStickerIcoFlyers() {

		UIRewardPage.AnimatedObject[] objs = animatedCoins;
		if(addingIcoFlyersFruits) {
			objs = animatedFruits;
		}
		 
		float tm = TimeManager.Instance.MasterSource.TotalTime;

		// Each elapsed 0.15 s adds up to 5. A 25 bonus takes five steps and a 100-coin sale takes
		// twenty. The loop catches up several steps after a slow frame and never passes End.
		while(startStickerIcoFlyersValue + incrementStickerIcoFlyersValue < endStickerIcoFlyersValue && icoFlyersCountTimer < tm && addingIcoFlyersEndTimer < 0) {
			
			incrementStickerIcoFlyersValue += Mathf.Min(5, endStickerIcoFlyersValue - (startStickerIcoFlyersValue + incrementStickerIcoFlyersValue));
			
			icoFlyersCountTimer += addingStickerIcoFlyersDt;
		}

		if(startStickerIcoFlyersValue + incrementStickerIcoFlyersValue >= endStickerIcoFlyersValue && addingIcoFlyersEndTimer < 0) {
			// The finished card is popped. The array slot keeps its reference, which is why
			// stickersStack[stackSize] is freed after the decrement.
			UIStickerFromPack stk = stickersStack[--stackSize];
			
			if(!stk.HasDecoration() && !stk.HasSticker()) {
				if(stk.GetStickerBonus().bonusType == StrawberryBonus.Type.Coin) {
					this.tfCoins.text = stk.EndCounterValue.ToString();
				}
				else {
					this.tfFruits.text = stk.EndCounterValue.ToString();
				}
			}
			else {
				this.tfCoins.text = stk.EndCounterValue.ToString();
			}

			stickersPool.Free (stickersStack[stackSize]);

			UpdateStickerUI();
			
			addingIcoFlyersEndTimer = tm;
			
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
		}
		else if(addingIcoFlyersEndTimer < 0) {
			
			// One icon is due per 0.15 s since the animation began. When no free icon is available
			// the slot is skipped, but the schedule still advances.
			while(addingIcoFlyersTimer <= tm) {
				UIRewardPage.AnimatedObject ao = UIRewardPage.GetFreeAnimatedObject(objs);
				if(null != ao) {
					ao.obj.SetActive(true);
					
					if(addingIcoFlyersCoinsSelling) {
						ao.obj.transform.position = sellTag.transform.FindChild("PriceTag/money_big").transform.position;
					}
					else {
						ao.obj.transform.position = icoFlyersStickerRef.transform.position;
					}
					ao.startAnimTime = addingIcoFlyersTimer;
					
					if(addingIcoFlyersFruits) {
						ao.obj.GetComponent<SpriteRenderer>().sprite = Manager<UIDatas>.Get().GetFruitSprite(icoFlyersStickerRef.GetStickerBonus().fruitType);
					}
				}
				
				addingIcoFlyersTimer += 0.15f;
				
			}
		}
		
		// The label is refreshed about fifteen times a second, and each refresh restarts the
		// counter_inc pulse from its first frame.
		if(textTimer < tm && addingIcoFlyersEndTimer < 0) {
			
			while(textTimer <= tm) textTimer += 0.066f;
			
			if(addingIcoFlyersFruits) {
				this.tfFruits.text = (startStickerIcoFlyersValue + incrementStickerIcoFlyersValue).ToString();
				
				fruitAnim.Play("counter_inc", PlayMode.StopAll);
				AnimationState anim = fruitAnim["counter_inc"];
				anim.speed = 1.25f;
				anim.normalizedTime = 0f;
				
			}
			else if(addingIcoFlyersCoins) {
				this.tfCoins.text = (startStickerIcoFlyersValue + incrementStickerIcoFlyersValue).ToString();
				
				coinsAnim.Play("counter_inc", PlayMode.StopAll);
				AnimationState anim = coinsAnim["counter_inc"];
				anim.speed = 1.25f;
				anim.normalizedTime = 0f;
			}
			else {
				this.tfCoins.text = (startStickerIcoFlyersValue + incrementStickerIcoFlyersValue).ToString();
				
				coinsAnim.Play("counter_inc", PlayMode.StopAll);
				AnimationState anim = coinsAnim["counter_inc"];
				anim.speed = 1.25f;
				anim.normalizedTime = 0f;
			}
		}
	}
	
	/// <summary>
	/// This jumps straight to the final counter value, then pops and frees the top card. It must
	/// not run after the normal finish has already popped the card, which is why the callers check
	/// addingIcoFlyersEndTimer.
	/// </summary>
	private void SkipAddingBonus ( ) {

		if(!addingIcoFlyers) 
			return;

		// Any icons still in flight disappear at once instead of finishing their path.
		ClearAnimatedObjects ();
		
		addingIcoFlyers = false;
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
		
		addingIcoFlyersEndTimer = -1;
		
		fruitPanelAnim.Stop();
		coinsPanelAnim.Stop();
		
		// Only one mode flag is set per animation, so only one panel exits. The label jumps to the
		// top card's End value because counting was cut short.
		if(this.addingIcoFlyersFruits) {
			fruitPanelAnim.Play("stickerPackFruitsPanelExit");
			this.tfFruits.text = stickersStack[stackSize - 1].EndCounterValue.ToString();
		}
		if(this.addingIcoFlyersCoins) {
			coinsPanelAnim.Play("stickerPackFruitsPanelExit");
			this.tfCoins.text = stickersStack[stackSize - 1].EndCounterValue.ToString();
		}
		if(this.addingIcoFlyersCoinsSelling) {
			coinsPanelAnim.Play("stickerPackFruitsPanelExit");
			this.tfCoins.text = stickersStack[stackSize - 1].EndCounterValue.ToString();
		}
		
		stickersPool.Free (stickersStack[--stackSize]);
		UpdateStickerUI();
		
		OnStickerPickEnd();
	}

	private void ClearAnimatedObjects(){
	
		for(int i = 0; i < this.animatedCoins.Length; i ++) {
			if(null == this.animatedCoins[ i ].obj) {
				continue;
			}
			
			this.animatedCoins[ i ].obj.SetActive(false);
		}
		
		for(int i = 0; i < this.animatedFruits.Length; i ++) {
			if(null == this.animatedFruits[ i ].obj) {
				continue;
			}
			
			this.animatedFruits[ i ].obj.SetActive(false);
		}
	}

	/// <summary>
	/// Collects the top card and marks it Picked, so GetFakeCoins and AdjustStickerCounters ignore
	/// it from now on.
	/// </summary>
	private void PickCurrentSticker ( ) {

		if(stackSize <= 0)
			return;

		bool playSpecial = false;
		UIStickerFromPack stk = stickersStack[stackSize - 1];

		stk.Picked = true;
		
		UIGoToStickerBookFlash stickerBookFlash = UIGoToStickerBookFlash.Instance;
		
		if(stk.HasSticker()) {
			Sticker theSticker = stk.GetSticker();

			if(!stk.IsDouble()) {

				// A new sticker goes to the sticker-book flash. The card is popped and the rest
				// are hidden, and both flags are cleared so leaving the page keeps the remaining
				// cards and OnShow brings them back.
				stickerBookFlash.stickerToAttach = theSticker;
				stickerBookFlash.gameObject.SetActive(true);

				collectBtn.gameObject.SetActive(false);
				tfDescription.gameObject.SetActive(false);
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayChangeScreen();
				
				stickersPool.Free (stickersStack[--stackSize]);
				
				HideStickers();
				
				clearOnExit = false;
				resetOnEnter = false;
			}
			else {	// doubled stickers give money
				this.StartAddingStickerIcoFlyers(stk);
				fxPoof.transform.position = stk.transform.TransformPoint( Vector3.forward * 0.1f );
				fxPoof.Play(true);
			}

			playSpecial = theSticker.isSpecial;
		}
		else if(stk.HasDecoration()) {
			fxPoof.transform.position = stk.transform.TransformPoint( Vector3.forward * 0.1f );
			fxPoof.Play(true);

			stickersPool.Free (stickersStack[--stackSize]);
			UpdateStickerUI();
			
			OnStickerPickEnd ();
		}
		else {
			fxPoof.transform.position = stk.transform.TransformPoint( Vector3.forward * 0.1f );
			fxPoof.Play(true);
			this.StartAddingStickerIcoFlyers(stk);
		}

		// The collect sound plays only when no counter animation started, because that animation
		// plays its own reward sounds.
		if(!addingIcoFlyers) {
			if(playSpecial) {
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlaySpecialCard ( );
			} else {
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayCardCollect ( );
			}
		}

		if(stackSize <= 0) {
			Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
		}
	}

	/// <summary>
	/// Runs after each finished card and acts only once the stack is empty. If a pack follows, it
	/// clears the content lists and reruns OnShow. Otherwise it shows the empty state and lets
	/// Update reveal the buy and navigation buttons 0.1 s later.
	/// </summary>
	private void OnStickerPickEnd ( ) {
		
		if(stackSize == 0) {

			if(newPackAfterThis) {

				decorations.Clear ();
				stickers.Clear ();
				stickersBonuses.Clear ();

				this.OnShow(this.gameObject.GetComponent <UIPage>());
			}
			else {
				timerAfterPickEnd = TimeManager.Instance.MasterSource.TotalTime;
				tfNoMoreStickers.gameObject.SetActive(true);
				packsCounterAnim.Play();
				backBtn.State = UIButton.StateType.Enabled;
				morePacksBtn.State = UIButton.StateType.Enabled;
			}
			
			Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
		}
	}

	/// <summary>
	/// Prepares the page for display: labels, pack counter, empty-state text and the
	/// counter-animation flags. It then either restores cards kept from a previous visit or places
	/// the next pack in its Entering state.
	/// </summary>
	private void OnShow (UIPage page){

		tfCollect.text = StrawberryDataLoader.Instance.GetLocaleString("collect");
		tfSell.text = StrawberryDataLoader.Instance.GetLocaleString("button_sell");

		collectBtn.gameObject.SetActive(false);
		sellBtn.gameObject.SetActive(false);
		tfDescription.gameObject.SetActive(false);

		tfPacksCounter.text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();
		tfNoMoreStickers.text = StrawberryDataLoader.Instance.GetLocaleString("no_more_sticker_pack");
		// The no-more text shows only when no packs are left and no cards are waiting.
		tfNoMoreStickers.gameObject.SetActive(StrawberryPersistentData.Instance.GetStickerPacksCount() <= 0 && 0 == stackSize);

		tfGoToBuyStickers.text = StrawberryDataLoader.Instance.GetLocaleString("stickerpacks_get_more");
		tfGoToBuyStickers.transform.parent.gameObject.SetActive(tfNoMoreStickers.gameObject.activeInHierarchy);

		// Rewinding and sampling puts the packs-counter animation on its first frame; it replays
		// only in the empty state.
		packsCounterAnim[packsCounterAnim.clip.name].time = 0;
		packsCounterAnim.Sample();
		packsCounterAnim.Stop();

		if(tfNoMoreStickers.gameObject.activeInHierarchy) {
			Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
			packsCounterAnim.Play();
		}
			
		addingIcoFlyers = false;
		addingIcoFlyersFruits = false;
		addingIcoFlyersCoins = false;
		addingIcoFlyersEndTimer = -1;
		
		if(!resetOnEnter) {
			resetOnEnter = true;

			ShowStickers ( );
			
			// Coins earned on other pages push every pending counter up by the same amount. A loss
			// is not applied, since only a positive difference is passed on.
			int coinsGainedWhileAway = StrawberryPersistentData.Instance.GetTotalCoins() - coinsAtEnd;
			
			if(coinsGainedWhileAway > 0) {
				AdjustStickerCounters(coinsGainedWhileAway);
			}

			UpdateStickerUI();

			// With cards still waiting, the method stops here and no new pack is shown; with none
			// left, it falls through to load a pack.
			if(stackSize == 0) {
				ClearStickers();
			}
			else {
				return;
			}
		}

		backBtn.gameObject.SetActive(true);
		morePacksBtn.gameObject.SetActive(true);
		// During the sticker tutorial, back and more-packs are both disabled and hidden.
		backBtn.State = Manager<StrawberryTutorialManager>.Get().stickerTutorialActive ? UIButton.StateType.Disabled : UIButton.StateType.Enabled;
		morePacksBtn.State = Manager<StrawberryTutorialManager>.Get().stickerTutorialActive ? UIButton.StateType.Disabled : UIButton.StateType.Enabled;
		
		backBtn.gameObject.SetActive(!Manager<StrawberryTutorialManager>.Get().stickerTutorialActive);
		morePacksBtn.gameObject.SetActive(!Manager<StrawberryTutorialManager>.Get().stickerTutorialActive);

		if(StrawberryPersistentData.Instance.GetStickerPacksCount() <= 0 && stackSize == 0) {
			return;
		}
		
		// Starting from Count makes SwitchToNextPackType pick the highest type that still has
		// packs.
		currentPackType = StrawberryStickersManager.StickerPackType.Count;
		SwitchToNextPackType ();

		currentPack = packsPool.Get ();
		currentPack.transform.parent = packsAnchor;
		currentPack.transform.localPosition = Vector3.forward * 2.2f;
		currentPack.transform.localRotation = Quaternion.identity;
		currentPack.Setup (currentPackType);
		// The pack enters transparent rays (alpha 0). newPackAfterThis stays true until
		// OnOpeningEnded finds this was the last pack.
		currentPack.state = UIStickerPack.State.Entering;

		rays.color = new Color(1f, 1f, 1f, 0f);

		newPackAfterThis = true;

		swiping = false;

		collectBtn.gameObject.SetActive(false);
		sellBtn.gameObject.SetActive(false);

		tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("collect_stiker_descr");
		tfDescription.gameObject.SetActive(false);
	}

	/// <summary>
	/// Ignored while a pack exists and is not closed and idle; otherwise it opens the in-app page
	/// preset to coins.
	/// </summary>
	private void Signal_BtPlusCoinsRelease (UIButton button){

		if(null != currentPack && (currentPack.state != UIStickerPack.State.IdleClosed)) {
			return;
		}

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		Manager<UIManager>.Get().GetComponentsInChildren<UIInAppPage>(true)[0].currentCategory = UIInAppPage.InAppCategories.Coins;
		Manager<UIManager>.Get().GoToPage("InAppPage");
	}
	private void Signal_BtPlusStickersRelease (UIButton button){
		
		if(null != currentPack && (currentPack.state != UIStickerPack.State.IdleClosed)) {
			return;
		}

		// Presets the first UIInAppPage found, inactive ones included, to the sticker pack
		// category before navigating.
		Manager<UIManager>.Get().GetComponentsInChildren<UIInAppPage>(true)[0].currentCategory = UIInAppPage.InAppCategories.Stickerpacks;
		Manager<UIManager>.Get().GoToPage("InAppPage");
	}
	/// <summary>
	/// Handles both Collect and Sell. While a counter is still counting, pressing again skips to
	/// the end; during the 0.5 s tail, the press is ignored.
	/// </summary>
	private void Signal_OnCollectButtonRelease (UIButton button){
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		if(!addingIcoFlyers) {
			PickCurrentSticker();
			if(stickersStack.Length <= 0) {
				Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
			}
		}
		else if(addingIcoFlyersEndTimer < 0) {
			SkipAddingBonus();
		}
	}
	private void Signal_OnBackButtonRelease (UIButton button){
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		// When the previous page was the reward page, back goes to the sticker book and drops the
		// previous page from the history instead of returning to the reward page.
		if(Manager<UIManager>.Get().PreviousPageName.Equals("RewardPage")) {
			Manager<UIManager>.Get().GoToPage("StickerBookPage");
			Manager<UIManager>.Get().PopPreviousPageFromStack();
		} else {
			UIManager.Instance.GoBack();
		}
	}
	/// <summary>
	/// A press on the swipe button records where and with which finger the swipe began; Update
	/// measures that finger against this point.
	/// </summary>
	private void Signal_OnSwipeBtnPressed (UIButton button){
		swipeStartPos = button.mouseOrTouchPosition;
		swipeFingerId = button.touchFingerId;
		
		swiping = true;
	}
	private void Signal_OnSwipeBtnRelease (UIButton button){
		swiping = false;
	}

	//*/ Update Functions
	private void Update ( ) {

		// Reveals the buy-more prompt and the navigation buttons once 0.1 s has passed since the
		// last card of the last pack.
		if(timerAfterPickEnd > 0f && TimeManager.Instance.MasterSource.TotalTime - timerAfterPickEnd > 0.1f) {

			timerAfterPickEnd = -1f;
			tfGoToBuyStickers.transform.parent.gameObject.SetActive(true);
			backBtn.gameObject.SetActive(true);
			morePacksBtn.gameObject.SetActive(true);
		}

		bool detectSwipe = false;
		
		Vector2 mousePos = Input.mousePosition;
		bool mouseButDown = Input.GetMouseButtonDown (0);
		
		if(swiping) {

			// The minimum swipe is 0.2 of UIManager.screenDpi in pixels, squared to compare with
			// sqrMagnitude. At 320 dpi that is 64 px, or 4096 squared.
			float minTouchMagnitude = 0.2f * UIManager.screenDpi;
			minTouchMagnitude *= minTouchMagnitude;
			
			for (int i = 0, n = Input.touchCount; i < n; i++) {
				
				Touch touch = Input.GetTouch (i);

				if(touch.fingerId != swipeFingerId) {
					continue;
				}
				
				switch (touch.phase) {
					
				case TouchPhase.Moved:
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					
					Vector2 swipeDelta = touch.position - swipeStartPos;
					
					// Vector2.Angle is unsigned, so only swipes within 15 degrees of straight
					// right count; left or vertical drags are ignored.
					if(swipeDelta.sqrMagnitude >= minTouchMagnitude && Mathf.Abs(Vector2.Angle(Vector2.right, swipeDelta)) < 15) {
						
						swiping = false;
						detectSwipe = true;
					}
					
					break;
				}
			}
		}
		
		// A touch that begins over no button, or over one whose name starts with Swipe, and ends
		// within 8 px of its start also counts as a swipe, so a tap opens the pack.
		for (int i = 0, n = Input.touchCount; i < n; i++) {
			
			Touch touch = Input.GetTouch (i);
			switch (touch.phase) {
				
			case TouchPhase.Began:
				if(lastTouchId < 0) {
					UIButton button = UIManager.Instance.GetFirstButtonUnder(mousePos);
					if(null == button || button.name.IndexOf("Swipe") == 0) {
						lastTouchId = touch.fingerId;
						startOpeningPackTouchPos = touch.position;
					}
				}
				break;
				
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				if(touch.fingerId == lastTouchId) {

					if(Mathf.Abs((touch.position - startOpeningPackTouchPos).sqrMagnitude) <= 8 * 8) {
						swiping = false;
						detectSwipe = true;
					}
					lastTouchId = -1;
				}
				break;
			}
		}


		// The flight endpoints are recomputed every frame. In sell mode the source follows the
		// price tag, which rides on a moving card.
		this.endIcoFlyersPos = addingIcoFlyersFruits? fruitIconPrefab.transform.position : coinIconPrefab.transform.position;
		if(this.addingIcoFlyersCoinsSelling) {
			startIcoFlyersPos = sellTag.transform.FindChild("PriceTag/money_big").transform.position;
		}

		// Both icon arrays are advanced every frame, so icons already launched keep moving even
		// after counting has stopped.
		UIRewardPage.UpdateAnimatedObject(animatedCoins, startIcoFlyersPos, endIcoFlyersPos, 0.5f);
		UIRewardPage.UpdateAnimatedObject(animatedFruits, startIcoFlyersPos, endIcoFlyersPos, 0.5f);
		
		// While a reward animates, nothing else on the page reacts to input. A tap away from
		// buttons skips the animation, and 0.5 s after counting ends the panel exits and the next
		// card or pack is handled.
		if(addingIcoFlyers) {
			
			UpdateAddingStickerIcoFlyers();
			
			if(mouseButDown && addingIcoFlyersEndTimer < 0 && !UIManager.Instance.IsButtonUnder(mousePos)) {
				SkipAddingBonus();
			}
			
			if(addingIcoFlyersEndTimer > 0 && TimeManager.Instance.MasterSource.TotalTime - addingIcoFlyersEndTimer > 0.5) {
				addingIcoFlyersEndTimer = -1;
				
				addingIcoFlyers = false;
				
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayRewardAccomplished();
				
				if(addingIcoFlyersFruits) {
					fruitPanelAnim.Stop();
					fruitPanelAnim.Play("stickerPackFruitsPanelExit");
				}
				else {
					coinsPanelAnim.Stop();
					coinsPanelAnim.Play("stickerPackFruitsPanelExit");
				}
				
				OnStickerPickEnd();
			}
			
			return;
		}

		// After the pack has exited, a press inside the top card's 2D collider, mapped through the
		// UI camera, collects that card.
		if (null == currentPack) {
			if (mouseButDown && stackSize > 0) {
				UIStickerFromPack stk = stickersStack[stackSize - 1];
				BoxCollider2D coll = stk.gameObject.GetComponent <BoxCollider2D>();

				if(coll.OverlapPoint(UIManager.Instance.UICamera.ScreenToWorldPoint (mousePos))) {
					PickCurrentSticker();
				}
			}
			return;
		}
		
		switch (currentPack.state) {
			
		case UIStickerPack.State.IdleClosed :
			
			if(detectSwipe) {
				// The pack opens only while the back button is visible or the sticker tutorial
				// runs; both navigation buttons hide as it starts opening.
				if(Manager<StrawberryTutorialManager>.Get().stickerTutorialActive ||backBtn.gameObject.activeInHierarchy){
					backBtn.gameObject.SetActive(false);
					morePacksBtn.gameObject.SetActive(false);
					
					currentPack.state = UIStickerPack.State.Opening;
				}
			}
			break;
			
		case UIStickerPack.State.IdleOpened :
			// While the pack stands open, the counter shows the remaining pack total, which
			// already excludes the opened pack.
			this.tfPacksCounter.text = StrawberryPersistentData.Instance.GetStickerPacksCount().ToString();
			
			bool allStickersMoved = true;
			
			for (UIStickerFromPack stk = stickersPool.UsedList.Head; stk != null; stk = stk.next) {
				if(stk.isMoving) {
					allStickersMoved = false;
					break;
				}
			}
			
			// Once no card is still moving, the pack exits and currentPack becomes null. Update
			// then switches to card-tap mode, and the buttons show the top card.
			if(allStickersMoved) {
				currentPack.state = UIStickerPack.State.Exiting;
				currentPack = null;
				
				this.UpdateStickerUI();
			}
			break;
		}
	}

	//-------------------------------------
	private void OnAndroidBackButtonRelease() {

		// The hardware back key presses the first visible, enabled button in the order back,
		// collect, sell. Sell uses the collect handler. During the sticker tutorial, with none of
		// those available, it opens the quit dialog.
		StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get ();

		if(backBtn.gameObject.activeInHierarchy && backBtn.State == UIButton.StateType.Enabled) {
			this.Signal_OnBackButtonRelease(backBtn);
		}
		else if(collectBtn.gameObject.activeInHierarchy && collectBtn.State == UIButton.StateType.Enabled) {
			this.Signal_OnCollectButtonRelease(collectBtn);
		}
		else if(sellBtn.gameObject.activeInHierarchy && sellBtn.State == UIButton.StateType.Enabled) {
			this.Signal_OnCollectButtonRelease(sellBtn);
		}
		else if(null != tutorialManager && tutorialManager.stickerTutorialActive) {
			Manager<UIRoot>.Get().Android_OpenQuitDialog();
		}
	}
}
