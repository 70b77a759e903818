/*
 * Runs the cake-decorating screen and the sale that follows it. When the page is shown, the
 * current recipe's cake is parented under CakePlaceholder and put into cook-lab mode, and a fresh
 * RecipeTracking object records undo, clear, colour, decoration and photo actions. OK confirms the
 * cake, saves the prize into the coin total at once, and slides the bottom anchor down; when that
 * slide ends, Update scales and fades in the glow, rays and sell prompt. Sell, or a touch ending
 * after it, counts the coins up on screen, flies pooled coin icons to the HUD, and ends in
 * CompleteSell, which slides the anchor back up and restores navigation. A photo button renders
 * the UI camera without the HUD into a texture and passes the PNG to an Android Java class.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DALTETEC.Math;

[AddComponentMenu( "TorroVex/UI/UICookLabPage" )]
public class UICookLabPage : MonoBehaviour
{
	//---------------------------
	// PUBLIC ATTRIBUTES
	//---------------------------
	[System.NonSerialized]
	public bool labInputEnabled = true;
	/// <summary>
	/// This object and plantRightMirrored swap visibility: this one is hidden and the mirrored one
	/// shown when the reward state begins, and OnEnable swaps them back.
	/// </summary>
	public GameObject plantRight;
	public GameObject plantRightMirrored;
	/// <summary>
	/// Parent of the OK, photo, reset and undo buttons. It eases down by 2 units after OK and up by
	/// 2 after the sale, and DoPhoto parks it at y -10 while capturing so it stays out of the
	/// picture.
	/// </summary>
	public Transform animatedAnchor;
	public GameObject title_photo;
	public UIButton btSell;
	public UITextField tfCakeText1;
	public UITextField tfCakeText2;

	//---------------------------
	// PROTECTED ATTRIBUTES
	//---------------------------
	protected UICake currentCake;

	protected GameObject coinsGained;
	protected GameObject coinsElements;
	protected GameObject glow;
	protected GameObject rays;
	public GameObject tagPrize;

	protected UITextField tfCoins;
	protected UITextField tfCoinsGained;

	protected UIButton photoButton;
	protected UIButton resetCakeButton;
	protected UIButton unDoCakeButton;
	protected UIButton okButton;
	protected UIButton backButton;
	protected UIButton homeButton;

	protected SpriteRenderer flashRndr;
	protected SpriteRenderer glowRndr;
	protected SpriteRenderer raysRndr;

	/// <summary>
	/// Scales read in Awake; Update multiplies each by the 0..1 scale factor, so the reward
	/// elements grow from zero to these sizes.
	/// </summary>
	protected Vector3 glowStartScale;
	protected Vector3 raysStartScale;
	protected Vector3 coinsGainedStartScale; // Reward object
	protected Vector3 btSellStartScale; // SELL button
	protected Vector3 tfCakeTextsStartScale; // "Recipe sold"
	
	public ParticleSystem fingerParticles;
	protected float scale;
	protected float alpha;
	/// <summary>
	/// -1 marks the flash as not running; Signal_PhotoButtonRelease sets the alpha to 1 and the
	/// start time to the current master time.
	/// </summary>
	protected float flashAlpha = -1.0f;
	protected float flashStartTime = -1.0f;
	protected float flashTimer = -1.0f;
	protected float raysZRotation;
	
	protected ParticleSystem[] starsCakeParticles;
	protected GameObject coinIconPrefab;

	protected bool addingCoins = false;
	/// <summary>
	/// Prize of the confirmed recipe, read in Signal_OkRelease; the counting loop stops when
	/// localCoinsDelta reaches it.
	/// </summary>
	protected int localCurrentCoins;
	/// <summary>
	/// Coins counted on screen so far; starts at 0 and CompleteSell jumps it straight to
	/// localCurrentCoins so the counting loop stops.
	/// </summary>
	protected int localCoinsDelta;
	/// <summary>
	/// Total shown in tfCoins while counting; it starts at the saved total before the prize, while
	/// the saved value already includes the prize.
	/// </summary>
	protected int localTotalCoins;
	/// <summary>
	/// Both timers hold the master time of the next step and advance in fixed increments, so a slow
	/// frame runs several steps to catch up.
	/// </summary>
	protected float coinsCountTimer;
	protected float addingObjectsTimer;

	/// <summary>
	/// World positions the flying coin icons move between: the big coin in the reward panel and the
	/// HUD coin icon.
	/// </summary>
	protected Vector3 startCoinsPosition;
	protected Vector3 endCoinsPosition;
	protected float anchorY;

	/// <summary>
	/// Anchor rest position with z forced to 0, captured in Awake; every downward slide starts from
	/// here, and OnShow puts the anchor back here.
	/// </summary>
	protected Vector3 startAnchorPos;
	protected float startAnchorAnimTime = -1.0f;
	protected bool isGoingDown = false;
	protected bool isGoingUp = false;

	protected Vector3 coinsGainedStartPosition;
	/// <summary>
	/// Stays -1 until the downward slide finishes; Update runs the reward scaling, fading, coin
	/// counting and ray rotation only while it is above zero.
	/// </summary>
	protected float recipeFinishedTime = -1.0f;

	/// <summary>
	/// Fixed pool of ten flying coins, filled in OnEnable and destroyed in OnDisable, so at most
	/// ten icons are in flight at once.
	/// </summary>
	protected UIRewardPage.AnimatedObject[] animatedCoins = new UIRewardPage.AnimatedObject[10];
	
	/// <summary>
	/// Finger id the touch particles follow, or -1 when none; only the first finger that begins a
	/// touch is followed.
	/// </summary>
	protected int lastTouchId = -1;
	
	/// <summary>
	/// Replaced in each OnShow and reported when the page is left through back or home.
	/// </summary>
	protected RecipeTracking recipeTracking;

	/// <summary>
	/// Set only while the reset warning popup is open; Signal_OnCancelRelease clears it, so a
	/// second cancel signal does nothing.
	/// </summary>
	protected GameObject warningPopupObj;
	
	//---------------------------
	// PRIVATE ATTRIBUTES
	//---------------------------
	private Vector2 startAnimPosition;
	
	//---------------------------
	// PROTECTED METHODS
	//---------------------------
	private void OnShow(UIPage page)
	{
		// Page entry resets per-visit state: no finger tracked, particles stopped, and the sale
		// not yet completed; sellPressed is reset in OnEnable.
		lastTouchId = -1;
		fingerParticles.gameObject.SetActive(true);
		fingerParticles.renderer.sortingOrder = 120;
		fingerParticles.Stop();
		sellCompleted = false;

		if(StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiMenu("cook_lab");
		}
		
		for(int i = 0; i < starsCakeParticles.Length; i++) {
			starsCakeParticles[i].renderer.sortingOrder = 10;
		}
		tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
		
		// Per-cookbook cake scale and reward position; SuperCakes drops the coins panel 0.3 units
		// below its Awake position, and unmatched types keep 0.85 with the panel wherever it was
		// left.
		float cakeScale = 0.85f; //do not change this value again, it don't match with the paint boxes
		switch(Manager<StrawberryRecipesManager>.Get().GetCurrentCookbookType()) {
		case StrawberryRecipesManager.CookbookTypes.CupCakes:
			coinsGained.transform.localPosition = coinsGainedStartPosition;
			cakeScale = 0.85f; //do not change this value again, it don't match with the paint boxes
			break;
		case StrawberryRecipesManager.CookbookTypes.SuperCakes:
			coinsGained.transform.localPosition = coinsGainedStartPosition - Vector3.up * 0.3f;
			cakeScale = 0.9f;
			break;
		case StrawberryRecipesManager.CookbookTypes.Cakes:
			coinsGained.transform.localPosition = coinsGainedStartPosition;
			cakeScale = 0.9f;
			break;
		case StrawberryRecipesManager.CookbookTypes.IceCreams:
			coinsGained.transform.localPosition = coinsGainedStartPosition;
			cakeScale = 1f;
			break;
		default:
			break;
		}
		
		// The cake object is owned by the recipes manager; it is reparented here and scaled to
		// fit, and OnHide ends cook-lab mode and hides it again.
		currentCake = Manager<StrawberryRecipesManager>.Get().GetCurrentRecipe();
		currentCake.Show();
		currentCake.transform.parent = transform.FindChild("CakePlaceholder");
		currentCake.transform.localPosition = Vector3.zero;
		currentCake.transform.localScale = Vector3.one * cakeScale;
		currentCake.StartCookLab();
		
		// OnShownFirstTime runs only while IsAlreadyShown reports false.
		if(!currentCake.IsAlreadyShown()) {
			currentCake.OnShownFirstTime();
		}
		
		okButton.gameObject.SetActive(true);
		photoButton.gameObject.SetActive(false);
		resetCakeButton.gameObject.SetActive(true);
		coinsGained.SetActive(false);
		btSell.gameObject.SetActive(false);
		tfCakeText1.gameObject.SetActive(false);
		tfCakeText2.gameObject.SetActive(false);
		// Restores the slide start pose in case a previous visit left the anchor raised or
		// lowered.
		startAnchorPos.z = 0.0f;
		animatedAnchor.localPosition = startAnchorPos;
		animatedAnchor.gameObject.SetActive(true);
		
		// During the cook-lab tutorial the anchor with its buttons stays hidden; Update re-enables
		// it once the tutorial flag is cleared.
		if(Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			animatedAnchor.gameObject.SetActive(false);
			Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.TapFrosting);
		}
		
		addingCoins = false;
		// A new tracker per visit, keyed by the cookbook type, so counts from earlier cakes are
		// not carried over.
		recipeTracking = new RecipeTracking(Manager<StrawberryRecipesManager>.Get().GetCurrentCookbookType());
	}
	
	private void OnHide(UIPage page)
	{
		// Input is re-enabled on exit in case the page is left while the warning popup had
		// disabled it.
		labInputEnabled = true;
		fingerParticles.gameObject.SetActive(false);
		fingerParticles.Stop();
		currentCake.EndCookLab();
		currentCake.Hide();
	}
	
	private void Signal_OnPlayButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		currentCake.Reset();
	}
	
	/// <summary>
	/// Reports the tracked recipe, clears tutorial elements and resets the cake before leaving.
	/// Back goes to StartPage during the first-time tutorial or when a single recipe is loaded, in
	/// which case that recipe is unloaded after navigation; otherwise it returns to the previous
	/// page.
	/// </summary>
	private void Signal_OnBackButtonRelease(UIButton button)
	{
		if(StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackRecipe(recipeTracking);
		}
		
		Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		currentCake.Reset();
		
		if(Manager<StrawberryTutorialManager>.Get().firstTimeTutorial) {
				UIManager.Instance.GoToPage("StartPage");
		}else if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null) {
			UIManager.Instance.GoToPage("StartPage");
			Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
		}else {
			UIManager.Instance.GoBack();
		}
	}
	
	private void Signal_OnHomeButtonRelease(UIButton button)
	{
		if(StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackRecipe(recipeTracking);
		}

		Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		currentCake.Reset();
		UIManager.Instance.GoToPage("StartPage");
	}

	private void Signal_OnRestartRelease(UIButton button)
	{
		// Ignored while the anchor slides, while coins count, or while a decoration is dragged,
		// and during an unfinished cook-lab tutorial.
		if (isGoingDown || isGoingUp || addingCoins || currentCake.draggingDecoration) return;
		if (!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}

		// The popup's OK, Cancel and full-screen block buttons are wired to this component by
		// method name, which is how these private handlers get called. Lab input stays off until
		// confirm or cancel runs.
		Manager<UIManager>.Get().PushPopup("WarningPopup");
		warningPopupObj = Manager<UIManager>.Get().FrontPopup.gameObject;
		labInputEnabled = false;
		
		warningPopupObj.transform.FindChild("PopupElements/OkButton").gameObject.GetComponent< UIButton >().onReleaseEvent.AddTarget(this.gameObject, "Signal_OnConfirmResetCakeRelease");
		warningPopupObj.transform.FindChild("PopupElements/CancelButton").gameObject.GetComponent< UIButton >().onReleaseEvent.AddTarget(this.gameObject, "Signal_OnCancelRelease");
		warningPopupObj.transform.FindChild("BlockButton").gameObject.GetComponent< UIButton >().onReleaseEvent.AddTarget(this.gameObject, "Signal_OnCancelRelease");

		if(StrawberryOmniataManager.Instance != null) {
			StrawberryOmniataManager.Instance.TrackUiPopup("are_you_sure_reset_cake");
		}
	}
	
	private void Signal_OnConfirmResetCakeRelease(UIButton button)
	{
		// Confirming is also blocked by the tutorial; otherwise the popup closes, the cake is
		// cleared, input returns, and the tracker records a clear-all.
		if (!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}
		Manager<UIManager>.Get().PopPopup();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		currentCake.Reset();

		labInputEnabled = true;		
		recipeTracking.OnClearAll();
	}

	private void Signal_OnCancelRelease(UIButton button)
	{
		// Drops this component from the Cancel and Block button events and forgets the popup; both
		// buttons route here, so the null check keeps a second call harmless.
		if (warningPopupObj != null) {
			labInputEnabled = true;
			warningPopupObj.transform.FindChild("PopupElements/CancelButton").gameObject.GetComponent< UIButton >().onReleaseEvent.RemoveTarget(this.gameObject);
			warningPopupObj.transform.FindChild("BlockButton").gameObject.GetComponent< UIButton >().onReleaseEvent.RemoveTarget(this.gameObject);
			warningPopupObj = null;
		}
	}

	private void Signal_OnUnDoRelease(UIButton button)
	{
		// Same guards as reset. The click sound plays even when nothing can be undone; only an
		// actual undo is recorded in the tracker.
		if(isGoingDown || isGoingUp || addingCoins || currentCake.draggingDecoration) return;

		if(!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		if(currentCake.CanUndoAction()) {
			currentCake.UndoAction();
			recipeTracking.OnUndo();
		}
	}
	
	/// <summary>
	/// sellPressed starts the coin counting in Update and is reset only in OnEnable; sellCompleted
	/// is set by CompleteSell and reset in OnShow, so the sale runs at most once per visit.
	/// </summary>
	private bool sellPressed = false;
	private bool sellCompleted = false;
	private void Signal_OnSellRelease(UIButton button)
	{
		if(sellCompleted) return;
		if(sellPressed) return;

		// Selling is ignored while a decoration is held, unlike undo and reset, which check
		// dragging.
		if(isGoingDown || isGoingUp || addingCoins || currentCake.IsADecorationTaken()) {
			return;
		}

		if(!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		
		sellPressed = true;
	}

	private void Signal_OkRelease(UIButton button)
	{
		// Confirms the cake only when nothing is moving, no decoration is held or dragged, and the
		// tutorial does not block it.
		if(isGoingDown || isGoingUp || addingCoins || currentCake.IsADecorationTaken() || currentCake.draggingDecoration) return;

		if(!Manager<StrawberryTutorialManager>.Get().tutorialFinished && Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			return;
		}

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayCakeCompleted();
		currentCake.ConfirmCookLab();
		
		// Stars start at alpha 0 and are faded in by the alpha step in Update once the reward
		// state begins.
		for(int i = 0; i < starsCakeParticles.Length; i++) {
			starsCakeParticles[i].gameObject.SetActive(true);
			starsCakeParticles[i].startColor = new Color(starsCakeParticles[i].startColor.r, starsCakeParticles[i].startColor.g, starsCakeParticles[i].startColor.b, 0);
			starsCakeParticles[i].Play();
		}
		
		// The prize is saved immediately, and the display keeps the old total for the animation.
		// Example: total 200, prize 30 saves 230, tfCoins shows 200, and counting later brings it
		// to 230.
		localTotalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
		localCurrentCoins = Manager<StrawberryRecipesManager>.Get().GetCurrentRecipe().GetPrize();
		localCoinsDelta = 0;
		addingCoins = false;
		tfCoinsGained.text = localCoinsDelta.ToString();
		StrawberryPersistentData.Instance.SetTotalCoins(localTotalCoins + localCurrentCoins);
		tfCoins.text = localTotalCoins.ToString();
		StartAnimatedAnchorAnimationDown();

		StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.Bake, (int)currentCake.GetRecipeType());

		fingerParticles.Stop();
		// Data is written here, so the coins are kept even if the sale animation is never
		// finished.
		StrawberryDataLoader.Instance.SaveData();
	}
	
	private void StartGraphicsElementsFadeIn()
	{
		// Setting recipeFinishedTime to the current time switches on the reward block in Update;
		// scale 0 lets the grow-in run from nothing.
		startAnimPosition = animatedAnchor.localPosition;
		recipeFinishedTime = TimeManager.Instance.MasterSource.TotalTime;
		scale = 0;
	}
	
	private void StartAnimatedAnchorAnimationDown()
	{
		// The downward slide always starts from the stored rest position, while the upward slide
		// starts from wherever the anchor currently is.
		startAnimPosition = startAnchorPos;
		startAnchorAnimTime = TimeManager.Instance.MasterSource.TotalTime;
		isGoingDown = true;
	} 
	
	private void StartAnimatedAnchorAnimationUp() {
		startAnimPosition = animatedAnchor.localPosition;
		startAnchorAnimTime = TimeManager.Instance.MasterSource.TotalTime;
		isGoingUp = true;
	}

	/// <summary>
	/// Each wait moves the capture to the end of a frame. The first frame lets the button press
	/// settle; the HUD and anchor are then hidden and the title shown, and the second wait lets
	/// those changes take effect before the disabled UI camera renders once into a screen-sized
	/// temporary texture.
	/// </summary>
	IEnumerator DoPhoto() {
		yield return new WaitForEndOfFrame();
		
		Vector3 anchorPos = animatedAnchor.localPosition;
		animatedAnchor.localPosition = new Vector3(0, -10, 0);
		transform.FindChild("CenterLayoutAnchor/Coins").gameObject.SetActive(false);
		transform.FindChild("TopLeftAnchor").gameObject.SetActive(false);
		transform.FindChild("TopRightAnchor").gameObject.SetActive(false);
		flashRndr.gameObject.SetActive(false);
		title_photo.SetActive(true);

		RenderTexture rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 0, RenderTextureFormat.Default);
		Camera uiCam = UIManager.Instance.UICamera;
		uiCam.enabled = false;
		
		yield return new WaitForEndOfFrame();
		
		uiCam.targetTexture = rt;
		RenderTexture.active = rt;
		uiCam.Render();


		// ReadPixels copies from RenderTexture.active, which was set to rt above, so the read gets
		// the off-screen render and not the back buffer.
		Texture2D t = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		t.ReadPixels(new Rect(0,0,Screen.width, Screen.height), 0, 0);
		t.Apply(false, false);

		byte[] bytes = t.EncodeToPNG();
		
		// AndroidJavaClass works only in an Android player; the Java static method receives the
		// PNG bytes plus a title and a description string and returns a string that is logged.
		using(AndroidJavaClass jc = new AndroidJavaClass("com.norronor.berryrush.CapturePhotoUtils")) {
			string destImg = jc.CallStatic<string>("insertImage", bytes, "Berry Rush", "Berry Rush Photo");
			Debug.Log("Wrote image @ "+destImg);
		}

		// The camera's normal output is restored first, then the texture and temporary render
		// target are freed and the hidden elements shown again.
		uiCam.targetTexture = null;
		uiCam.enabled = true;
		
		Destroy(t);
		t = null;
		RenderTexture.ReleaseTemporary (rt);
		rt = null;
		
		flashRndr.gameObject.SetActive(true);
		transform.FindChild("TopRightAnchor").gameObject.SetActive(true);
		transform.FindChild("TopLeftAnchor").gameObject.SetActive(true);
		transform.FindChild("CenterLayoutAnchor/Coins").gameObject.SetActive(true);
		animatedAnchor.localPosition = anchorPos;
		title_photo.SetActive(false);
		photoButton.gameObject.SetActive(true);
		
		// The reward elements come back only while the sale is still to be made.
		coinsGained.SetActive(!sellCompleted);
		btSell.gameObject.SetActive(!sellCompleted);
		tfCakeText1.gameObject.SetActive(!sellCompleted);
		tfCakeText2.gameObject.SetActive(!sellCompleted);

		// The photo event is reported with the recipe type only after the capture and restore
		// steps have run.
		StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.TakePhoto, (int)currentCake.GetRecipeType());
	}
	
	private void Signal_PhotoButtonRelease(UIButton button) {
		// if it's animating do not do anything
		if(isGoingDown || isGoingUp || addingCoins) return;
		// An active flash means a capture is still in progress, so a second photo cannot start
		// until the flash has faded out.
		if(flashRndr.gameObject.activeInHierarchy) return;
		photoButton.gameObject.SetActive(false);
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayPhoto();
		flashRndr.gameObject.SetActive(true);
		Color c = flashRndr.color;
		flashAlpha = 1.0f;
		flashRndr.color = new Color(c.r, c.g, c.b, flashAlpha);
		flashStartTime = TimeManager.Instance.MasterSource.TotalTime;
		// Sorting order is set above the cake's decoration counter so the flash covers every
		// placed decoration; Update resets it to 0 when the flash ends.
		flashRndr.sortingOrder = 20 + currentCake.sortingOrderCounter;
		recipeTracking.OnPhotoTaken();

		StartCoroutine(DoPhoto());
	}
	
	public void OnColorChanged() {
		recipeTracking.OnColorChanged();
	}

	public void OnDecorationAdded() {
		recipeTracking.OnDecorationAdded();
	}

	public void OnDecorationRemoved() {
		recipeTracking.OnDecorationRemoved();
	}

	//---------------------------
	// MONOBEHAVIOUR METHODS
	//---------------------------
	private void Awake()
	{
		// The plus button is always hidden on this page.
		transform.FindChild("TopRightAnchor/CoinsElements/PlusButton").gameObject.SetActive(false);
		
		flashRndr = transform.FindChild("Flash").GetComponent< SpriteRenderer >();
		coinsGained = transform.FindChild("CenterLayoutAnchor/Coins").gameObject;
		coinsElements = transform.FindChild("TopRightAnchor/CoinsElements").gameObject;
		tfCoins = coinsElements.transform.FindChild("tfCoins").GetComponent< UITextField >();
		tfCoinsGained = coinsGained.transform.FindChild("CoinsText").GetComponent<UITextField>();
		rays = transform.FindChild("CenterAnchor/Rays").gameObject;
		glow = transform.FindChild("CenterAnchor/Glow").gameObject;

		photoButton = transform.FindChild("DownAnchor/AnimatedAnchor/PhotoButton").GetComponent< UIButton >();
		okButton = transform.FindChild("DownAnchor/AnimatedAnchor/OkButton").GetComponent< UIButton >();
		backButton = transform.FindChild("TopLeftAnchor/BackButton").GetComponent< UIButton >();
		homeButton = transform.FindChild("TopRightAnchor/HomeButton").GetComponent< UIButton >();
		resetCakeButton = transform.FindChild("DownAnchor/AnimatedAnchor/RestartButton").GetComponent< UIButton >();
		unDoCakeButton = transform.FindChild("DownAnchor/AnimatedAnchor/UnDoButton").GetComponent< UIButton >();
		
		glowRndr = glow.GetComponent< SpriteRenderer >();
		raysRndr = rays.GetComponent< SpriteRenderer >();

		coinsGainedStartPosition = coinsGained.transform.localPosition;
		
		coinsGainedStartScale = coinsGained.transform.localScale;
		btSellStartScale = btSell.transform.localScale;
		tfCakeTextsStartScale = tfCakeText1.transform.localScale;
		
		glowStartScale = glow.transform.localScale;
		raysStartScale = rays.transform.localScale;
		// The finger particles are detached before GetComponentsInChildren so they are not
		// collected as cake stars, then reattached.
		fingerParticles.transform.parent = null;
		starsCakeParticles = transform.GetComponentsInChildren<ParticleSystem>();
		fingerParticles.transform.parent = transform;
		
		// The HUD coin icon is both the template for the flying coins and their target position.
		coinIconPrefab = transform.FindChild("TopRightAnchor/CoinsElements/money").gameObject;
		startCoinsPosition = transform.FindChild("CenterLayoutAnchor/Coins/money_big").position;
		endCoinsPosition = coinIconPrefab.transform.position;
		
		// z is zeroed because the slides build positions from x and y only.
		startAnchorPos = animatedAnchor.localPosition;
		startAnchorPos.z = 0.0f;
		title_photo.SetActive(false);
		flashRndr.gameObject.SetActive(false);
	}
	
	private void UpdateAnimatedAnchorAnimation(float now)
	{
		// Both slides last 0.5 s: elapsed time is clamped to 0..0.5 and passed with the start y, a
		// change of -2 or +2, and a duration of 0.5 to the cubic ease-in.
		if (isGoingDown) {
			float t = Mathf.Clamp(now - startAnchorAnimTime, 0.0f, 0.5f);
			anchorY = DALTETECEasing.EaseInCubic(t, startAnimPosition.y, -2.0f, 0.5f);			
			animatedAnchor.localPosition = new Vector3(animatedAnchor.localPosition.x, anchorY);
			
			// When the downward slide ends, the page switches to the reward state: editing and
			// navigation buttons hide, photo, coins, sell prompt, glow and rays show, and the
			// reward fade-in begins with the prize shown in the gained field.
			if (t >= 0.5f) {
				resetCakeButton.gameObject.SetActive(false);
				unDoCakeButton.gameObject.SetActive(false);
				photoButton.gameObject.SetActive(true);
				photoButton.gameObject.SetActive(true);
				okButton.gameObject.SetActive(false);
				backButton.gameObject.SetActive(false);
				homeButton.gameObject.SetActive(false);
				coinsElements.SetActive(true);
				coinsGained.SetActive(true);
				btSell.gameObject.SetActive(true);
				tfCakeText1.gameObject.SetActive(true);
				tfCakeText2.gameObject.SetActive(true);
				glow.SetActive(true);
				rays.SetActive(true);
				plantRight.SetActive(false);
				plantRightMirrored.SetActive(true);
				startAnchorAnimTime = -1.0f;
				isGoingDown = false;
				StartGraphicsElementsFadeIn();
				tfCoinsGained.text = localCurrentCoins.ToString();
			}
		}
		
		if(isGoingUp) {
			float t = Mathf.Clamp(now - startAnchorAnimTime, 0.0f, 0.5f);
			anchorY = DALTETECEasing.EaseInCubic(t, startAnimPosition.y, 2.0f, 0.5f);
			animatedAnchor.localPosition = new Vector3(animatedAnchor.localPosition.x, anchorY);
			
			// When the upward slide ends it only stops; the buttons were already set by
			// CompleteSell.
			if(t >= 0.5f) {
				isGoingUp = false;
				startAnchorAnimTime = -1.0f;
			}
		}
	}
	
	private void CompleteSell() {
		// Runs once per visit, never while the anchor slides, and only after sell was pressed or
		// counting began.
		if(sellCompleted) return;
		if(isGoingDown || isGoingUp) return;
		if(!sellPressed && !addingCoins) return;
		
		sellCompleted = true;
		
		// Setting the delta to the prize ends counting early if a touch ended before it finished;
		// the final total comes from saved data, which already includes the prize.
		localCoinsDelta = localCurrentCoins;
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
		addingCoins = false;
		StartAnimatedAnchorAnimationUp();
		coinsGained.SetActive(false);
		btSell.gameObject.SetActive(false);
		tfCakeText1.gameObject.SetActive(false);
		tfCakeText2.gameObject.SetActive(false);
		backButton.gameObject.SetActive(true);
		homeButton.gameObject.SetActive(true);
		coinsElements.SetActive(false);
		
		coinsCountTimer = TimeManager.Instance.MasterSource.TotalTime;
		tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
	}
	
	private void Update()
	{
		// Restores the anchor hidden by OnShow as soon as the cook-lab tutorial is no longer
		// active.
		if(!animatedAnchor.gameObject.activeInHierarchy && !Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive) {
			animatedAnchor.gameObject.SetActive(true);
		}
		
		float dt = TimeManager.Instance.MasterSource.DeltaTime;
		float now = TimeManager.Instance.MasterSource.TotalTime;

		for(int i = 0; i < Input.touchCount; ++i) {
			Touch touch = Input.GetTouch(i);

			// Only finger ids 0 to 3 are handled; other touches are skipped entirely, including
			// the sale completion on release.
			if(touch.fingerId < 0 || touch.fingerId >= 4) continue;
			switch(touch.phase) {
			case TouchPhase.Began:
				if(lastTouchId == -1) {
					Vector3 touchPosition = UIManager.Instance.UICamera.ScreenToWorldPoint(touch.position);
					touchPosition.z = 0f;
					fingerParticles.transform.position = touchPosition;
					fingerParticles.Play();
					lastTouchId = touch.fingerId;
				}
				break;
			case TouchPhase.Stationary:
				break;
			case TouchPhase.Moved:
				if(touch.fingerId == lastTouchId) {
					Vector3 touchPosition = UIManager.Instance.UICamera.ScreenToWorldPoint(touch.position);
					touchPosition.z = 0f;
					fingerParticles.transform.position = touchPosition;
				}
				break;
			case TouchPhase.Canceled:
				break;
			case TouchPhase.Ended:
				if(touch.fingerId == lastTouchId) {
					fingerParticles.Stop();
					lastTouchId = -1;
				}

				// Every handled touch release tries to finish the sale; CompleteSell's own guards
				// make this a no-op outside the counting phase.
				CompleteSell();
				break;
			default:
				break;
			}
		}
		
		UpdateAnimatedAnchorAnimation(now);
		
		if(recipeFinishedTime > 0.0f) {
			if(scale < 1.0f) {
				// Scale grows with a cubic ease-out over 1 s from the fade-in time and is clamped,
				// so it stops updating once it reaches 1.
				scale = DALTETECEasing.EaseOutCubic(now - recipeFinishedTime, 0.0f, 1.0f, 1.0f);
				scale = Mathf.Clamp01(scale);
				
				glow.transform.localScale = glowStartScale * scale;
				rays.transform.localScale = raysStartScale * scale;
				coinsGained.transform.localScale = coinsGainedStartScale * scale;
				btSell.transform.localScale = btSellStartScale * scale;
				tfCakeText1.transform.localScale = tfCakeTextsStartScale * scale;
				tfCakeText2.transform.localScale = tfCakeTextsStartScale * scale;
			}

			if(sellPressed && localCoinsDelta < localCurrentCoins) {
				if(!addingCoins) {
					coinsCountTimer = now;
					addingObjectsTimer = now;
					addingCoins = true;
					Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
				}
				
				// One coin per 0.02 s of elapsed time. Example: a 30-coin prize takes about 0.6 s,
				// and a 0.05 s frame adds two or three coins at once.
				while(localCoinsDelta < localCurrentCoins && coinsCountTimer < now) {
					localCoinsDelta++;
					localTotalCoins++;
					coinsCountTimer += 0.02f;

					if(localCoinsDelta == localCurrentCoins) {
						tfCoins.text = localTotalCoins.ToString();
					}
				}
				
				// One flying coin is launched per 0.1 s; if all ten pooled coins are busy the
				// launch is skipped, but the timer still advances.
				while(addingObjectsTimer < now) {
					UIRewardPage.AnimatedObject animObj = UIRewardPage.GetFreeAnimatedObject(animatedCoins);
					if(animObj != null) {
						animObj.obj.SetActive(true);
						animObj.obj.transform.position = startCoinsPosition;
						animObj.startAnimTime = addingObjectsTimer;
					}
					
					addingObjectsTimer += 0.1f;
					tfCoins.text = localTotalCoins.ToString();
				}
			}
			
			if(addingCoins) {
				bool isFinished = true;
				
				// The sale finishes automatically only when counting is done and every pooled coin
				// has landed and gone inactive.
				foreach(UIRewardPage.AnimatedObject coin in animatedCoins) {
					if(coin.obj.activeInHierarchy) isFinished = false;
				}
				
				if(isFinished && localCoinsDelta == localCurrentCoins) {
					CompleteSell();
				}
			}
			
			// Moves the in-flight coins along their path; a flight takes 0.5 s.
			UIRewardPage.UpdateAnimatedObject(animatedCoins, startCoinsPosition, endCoinsPosition, 0.5f);
			
			if(alpha < 1.0f) {
				// Glow, rays and stars fade in over 2 s, twice as long as the scale grow.
				alpha = DALTETECEasing.EaseOutCubic(now - recipeFinishedTime, 0.0f, 1.0f, 2.0f);
				alpha = Mathf.Clamp01(alpha);
				
				Color c = glowRndr.color;
				glowRndr.color = new Color(c.r, c.g, c.b, alpha);
				c = raysRndr.color;
				raysRndr.color = new Color(c.r, c.g, c.b, alpha);

				for(int i = 0; i < starsCakeParticles.Length; i++) {
					c = starsCakeParticles[i].startColor;
					starsCakeParticles[i].startColor = new Color(c.r, c.g, c.b, alpha);
				}
			}
			
			// Rays turn 15 degrees per second clockwise, and the angle keeps growing until
			// OnEnable resets it.
			raysZRotation -= dt * 15.0f;
			rays.transform.eulerAngles = new Vector3(0, 0, raysZRotation);
		}
		
		if(flashRndr.gameObject.activeInHierarchy && flashAlpha > 0.0f) {
			// The flash alpha falls from 1 to 0 over 1 s; at 0 the flash hides, which lets the
			// photo button be used again.
			flashAlpha = DALTETECEasing.EaseOutCubic(now - flashStartTime, 1.0f, -1.0f, 1.0f);
			flashAlpha = Mathf.Clamp01(flashAlpha);
			Color c = flashRndr.color;
			flashRndr.color = new Color(c.r, c.g, c.b, flashAlpha);
			if(flashAlpha == 0.0f) {
				flashRndr.sortingOrder = 0;
				flashRndr.gameObject.SetActive(false);
			}
		}
	}

	private void OnEnable()
	{
		// Each enable restores the pre-sale layout and hides the reward elements, since a disable
		// can happen mid-animation.
		StrawberryGame.Instance.DisableCamera();
		
		recipeFinishedTime = -1.0f;
		raysZRotation = 0.0f;
		scale = 0.0f;
		alpha = 0.0f;
		isGoingDown = false;
		isGoingUp = false;
		addingCoins = false;
		sellPressed = false;
		
		Color c = glowRndr.color;
		glowRndr.color = new Color(c.r, c.g, c.b, alpha);
		c = raysRndr.color;
		raysRndr.color = new Color(c.r, c.g, c.b, alpha);
		
		glow.transform.localScale = Vector2.zero;
		rays.transform.localScale = Vector2.zero;
		
		coinsGained.transform.localScale = Vector2.zero;
		coinsGained.animation.Stop();
		coinsGained.animation.Rewind();
		
		tfCakeText1.text = StrawberryDataLoader.Instance.GetLocaleString("recipe_sell_awesome");
		tfCakeText2.text = StrawberryDataLoader.Instance.GetLocaleString("recipe_sell");

		btSell.transform.FindChild("tfSell").GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("button_sell");

		okButton.gameObject.SetActive(true);
		resetCakeButton.gameObject.SetActive(true);
		unDoCakeButton.gameObject.SetActive(true);
		photoButton.gameObject.SetActive(false);
		backButton.gameObject.SetActive(false);
		homeButton.gameObject.SetActive(false);
		coinsElements.SetActive(false);
		coinsGained.SetActive(false);
		coinsGained.animation.Stop();

		btSell.gameObject.SetActive(false);
		tfCakeText1.gameObject.SetActive(false);
		tfCakeText2.gameObject.SetActive(false);

		glow.SetActive(false);
		rays.SetActive(false);
		
		// Ten coin clones are made from the HUD icon on every enable, drawn 10 orders above it,
		// and destroyed in OnDisable, so each enable starts with a fresh pool.
		for(int i = 0; i < animatedCoins.Length; ++i) {
			animatedCoins[i] = new UIRewardPage.AnimatedObject();
			animatedCoins[i].obj = Instantiate(coinIconPrefab) as GameObject;
			animatedCoins[i].rndr = animatedCoins[i].obj.GetComponent< SpriteRenderer >();
			SpriteRenderer rndr = animatedCoins[i].rndr;
			rndr.sortingOrder = rndr.sortingOrder + 10;
			animatedCoins[i].obj.SetActive(false);
			animatedCoins[i].obj.name = "AnimCoin_"+(i+1);
			animatedCoins[i].startAnimTime = -1.0f;
		}
		
		plantRight.SetActive(true);
		plantRightMirrored.SetActive(false);
		// The target is read again here because the HUD icon may have moved since Awake.
		endCoinsPosition = coinIconPrefab.transform.position;
	}

	private void OnDisable()
	{
		for(int i = 0; i < animatedCoins.Length; ++i) {
			// The null check skips pool entries whose clone is already gone.
			if(null == animatedCoins[i].obj) continue;
			DestroyImmediate(animatedCoins[i].obj);
		}
		
		for(int i = 0; i < starsCakeParticles.Length; i++) {
			starsCakeParticles[i].Stop();
			starsCakeParticles[i].gameObject.SetActive(false);
		}
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
		
		// Checked for null because the game singleton may already be gone when this component is
		// disabled.
		if(null != StrawberryGame.Instance)
			StrawberryGame.Instance.EnableCamera();
	}
	
	/// <summary>
	/// The hardware back key follows what is visible, in this order: back when navigation shows,
	/// the reset popup while editing, sell in the reward state, and the quit dialog only during the
	/// cook-lab tutorial.
	/// </summary>
	private void OnAndroidBackButtonRelease() {
		StrawberryTutorialManager tutManager = Manager<StrawberryTutorialManager>.Get();
		
		if(backButton.gameObject.activeInHierarchy) {
			Signal_OnBackButtonRelease(backButton);
		}else if(resetCakeButton.gameObject.activeInHierarchy) {
			Signal_OnRestartRelease(resetCakeButton);
		}else if(btSell.gameObject.activeInHierarchy) {
			Signal_OnSellRelease(btSell);
		}else if(null != tutManager && tutManager.cooklabTutorialActive) {
			Manager<UIRoot>.Get().Android_OpenQuitDialog();
		}
	}
}
