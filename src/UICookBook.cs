/*
 * Drives a page that shows the current cookbook's recipes in a horizontal snapping scroller.
 * OnShow either starts cake loading or builds the page at once; when loading finishes, CakesLoaded
 * builds it through InitCookBookPage. InitCookBookPage creates one holder per recipe and centers
 * the last viewed one. Each frame, Update deactivates far holders, positions buttons, animates the
 * flower, and calls UpdateRecipes once the scroller settles, which passes the centered recipe to
 * the recipes manager. OnHide destroys the holders, and LateUpdate shows a loading widget during
 * longer loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Math;

[AddComponentMenu("TorroVex/UI/UICookBook")]
public class UICookBook : MonoBehaviour
{
	// inspector vars
	public UIButton				    backButton;
	public GameObject				uiRecipePrefab;
	public GameObject				loadingWidget;
	public Transform                tutorialPlaceholder;
	// protected vars
	private GameObject				recipeFlower;
	private GameObject				cookBookRecipe;
	private UIScroller				recipeScroller;
	private List<UICake>			activeRecipes = new List<UICake>();
	/// <summary>
	/// Index-aligned with activeRecipes, so a scroller snap index selects both the cake and its
	/// holder.
	/// </summary>
	private List<UICookBookRecipe>	activeRecipesObjects = new List<UICookBookRecipe>();
	private string					lastViewedRecipeId = string.Empty;
	private UITextField				tfCoins;
	private bool					backClicked = false;
	/// <summary>
	/// Positive values count consecutive loading frames and negative values count idle frames, so
	/// the loading widget changes only after more than two frames in a row.
	/// </summary>
	private int						inCoroutineFrameCounter = 0;
	/// <summary>
	/// -1 means no recipe is centered yet, so Update skips the flower scale and UpdateRecipes has
	/// no previous holder to hide.
	/// </summary>
	private int						currentScrollerSnapX = -1;
	/// <summary>
	/// Offset captured when the tutorial step starts; UpdateTutorialStep writes it back every frame
	/// to hold the scroller in place.
	/// </summary>
	private Vector2					recipeScrollerOffset;
	protected Vector2				lastOffsetPosition;
	
	
	protected float 				flowerZRotation = 0f;
	
	protected Vector3				startFlowerScale;
	protected float					scale;
	protected float 				startScaleTime = -1f;
	protected bool					wasDragging;
	protected bool					wasActive = false;

	/// <summary>
	/// While the first-time cooklab tutorial runs, false means the tap-cake step has not started
	/// yet and true means the scroller is pinned.
	/// </summary>
	private bool tutorialStepPlaced = true;

	// INPUT CALLBACKS

	private void OnEnable()
	{
		StrawberryTutorialManager tm = Manager<StrawberryTutorialManager>.Get();
		// Back stays disabled for the whole first-time cooklab tutorial; InitCookBookPage applies
		// the same rule again after building.
		backButton.State = tm.firstTimeTutorial && tm.cooklabTutorialActive ? UIButton.StateType.Disabled : UIButton.StateType.Auto;
	}

	void OnShow(UIPage page)
	{
		StrawberryGame.Instance.TryRestoreFromCloud();

		string menuName = string.Empty;
		// Any cookbook type without a case leaves menuName empty for tracking.
		switch(StrawberryRecipesManager.Instance.GetCurrentCookbookType())
		{
			case StrawberryRecipesManager.CookbookTypes.CupCakes:	menuName = "cookbook_cupcakes"; break;
			case StrawberryRecipesManager.CookbookTypes.Cakes:		menuName = "cookbook_cakes"; 	  break;
			case StrawberryRecipesManager.CookbookTypes.IceCreams:	menuName = "cookbook_icecream";break;
			case StrawberryRecipesManager.CookbookTypes.SuperCakes:	menuName = "cookbook_special_cakes";break;
		}
		if(StrawberryOmniataManager.Instance!= null)
			StrawberryOmniataManager.Instance.TrackUiMenu(menuName);

		StrawberryGame.Instance.DisableCamera();

		loadingWidget.SetActive(false);
		backClicked = false;

		tfCoins.text = StrawberryPersistentData.Instance.GetTotalCoins().ToString();
		// When cakes are not loaded yet, the page is built later by CakesLoaded, so the scroller
		// is still empty when the offset is read below.
		if(!Manager<StrawberryRecipesManager>.Get().cakesLoaded)
		{
			Manager<StrawberryRecipesManager>.Get().StartLoadCakes();
		}
		else
		{
			InitCookBookPage();
		}

		lastOffsetPosition = recipeScroller.Offset;

		scale = 0f;
		startScaleTime = -1f;
		// The flower starts hidden at zero scale. Update eases it only while startScaleTime is
		// positive, and otherwise copies the centered holder's branch scale.
		recipeFlower.transform.localScale = Vector3.zero;
		
		transform.FindChild("TopRightAnchor/CoinsElements").gameObject.SetActive(false);
	}

	private void UpdateTutorialStep()
	{
		if(Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive && Manager<StrawberryTutorialManager>.Get().firstTimeTutorial)
		{

			// Inputs are blocked while the intro ease runs, so the player cannot interrupt it.
			if (recipeScroller.IsEasing)
			{
				UIManager.Instance.disableInputs = true; 
			}

			// Runs once after easing ends: inputs come back, the offset is frozen, and the
			// tap-cake tutorial action starts.
			if (!recipeScroller.IsEasing && !tutorialStepPlaced)
			{
				UIManager.Instance.disableInputs = false; 
				tutorialStepPlaced = true;
				recipeScrollerOffset = recipeScroller.Offset;
				Manager<StrawberryTutorialManager>.Get().StartTutorialAction(StrawberryTutorialManager.TutorialActions.TapCookbookCake);
			}
			// Writing back the frozen offset and zero velocity every frame cancels any drag for
			// the rest of the tutorial step.
			if (tutorialStepPlaced) 
			{
				recipeScroller.Offset = recipeScrollerOffset;
				recipeScroller.OffsetVelocity = Vector2.zero;

			}
		}
	}
	
	void OnHide(UIPage page)
	{
		StrawberryGame.Instance.EnableCamera();

		// destroy recipe prefabs
		for(int i=0;i<activeRecipesObjects.Count;++i)
		{
		    activeRecipesObjects[i].DetachCake();
			Destroy(activeRecipesObjects[i].gameObject);
		}

		// deactivate garnishes and everything
		if(backClicked)
		{
			if(Manager<StrawberryRecipesManager>.Get() != null && Manager<StrawberryRecipesManager>.Get().cakesLoaded)
				Manager<StrawberryRecipesManager>.Get().StartUnloadCupcake();
		}
		else
		{
			for(int i=0;i<activeRecipes.Count;++i)
			{
				activeRecipes[i].Hide();
			}
		}
		
		
		// activeRecipes is kept and is replaced by InitCookBookPage on the next show.
		activeRecipesObjects.Clear();
		
		Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
	}

	void Signal_OnBackButtonRelease(UIButton button)
	{
		backClicked = true;
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		UIManager.Instance.GoBack();
	}

	void Signal_OnShopButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<UIManager>.Get().GoToPage("ShopPage");
	}

	void Signal_OnMoreCoinsRelease(UIButton button)
	{
	}

	void Signal_OnCakeButtonRelease(UIButton button)
	{
		// check if has ingredients
		UICake cake = activeRecipes[recipeScroller.snapX];
		if(Manager<StrawberryRecipesManager>.Get().RecipeIsDoable(cake.GetIngredients()))
		{
			// An inactive box lets the player go cook. An active box is opened by the first tap,
			// unless it has already been shown or its animation is playing.
			if(!cake.button.box.gameObject.activeInHierarchy)
			{
				// go cook
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayGoodAction();

				// some cakes have more than one ingredient of the same type
				Manager<StrawberryRecipesManager>.Get().UpdateIngredients(activeRecipes[recipeScroller.snapX].GetIngredients());
				Manager<StrawberryRecipesManager>.Get().SetCurrentRecipe(activeRecipes[recipeScroller.snapX]);

				Manager<UIManager>.Get().GoToPage("CookLabPage");

			}
			else if(!cake.IsAlreadyShown() && !cake.button.box.isPlaying)
			{
				Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayMagicBox();
				cake.button.OpenBox();
			}
		}
		else
		{
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayBadAction();
			Manager<UIRoot>.Get().ShowNotEnoughFruitsPopup();
		}
	}

	// PRIVATE METHODS
	private void CakesLoaded()
	{
		InitCookBookPage();
	}
	
	private void InitCookBookPage()
	{
		// Reset so the first UpdateRecipes call treats the snap as new and never indexes a holder
		// from a previous build.
		currentScrollerSnapX = -1;

		activeRecipes = Manager<StrawberryRecipesManager>.Get().GetRecipesList();
		lastViewedRecipeId = Manager<StrawberryRecipesManager>.Get().GetCurrentRecipeId();

		// The first-time tutorial raises the first recipe's first ingredient to its required
		// count, so the first cake can be made. The quantity is only ever raised, never lowered.
		if(Manager<StrawberryTutorialManager>.Get().firstTimeTutorial)
		{
			// we need a first cake all done so we need these milks
			if(StrawberryPersistentData.Instance.GetFruitQuantity(activeRecipes[0].GetIngredients()[0].type) < activeRecipes[0].GetIngredients()[0].count)
				StrawberryPersistentData.Instance.SetFruitQuantity(activeRecipes[0].GetIngredients()[0].type,activeRecipes[0].GetIngredients()[0].count);
		}

		// The element width in scaled units is used both to place holders and as the snap step, so
		// both stay in step with screen scaling.
		float spacingX = uiRecipePrefab.transform.FindChild("CakePopupElements/PopupBG").GetComponent<UINineSlice>().width * UIManager.Instance.GetScaling(recipeScroller.gameObject.transform.lossyScale,UILayoutAndScaling.ScalingType.ResolutionIndependentScaleScreenMinXY).x;
		
		// Falls back to the last recipe when no recipe name matches the last viewed id.
		int idxToBeCentered = activeRecipes.Count-1;

		// Begin Scroller Elements
		recipeScroller.BeginAddElements();
		for(int i=0;i<activeRecipes.Count;++i)
		{
			UICookBookRecipe uiCakeElement = ((GameObject)Instantiate(uiRecipePrefab)).GetComponent<UICookBookRecipe>();
			uiCakeElement.transform.FindChild("Cake/CakeButton").gameObject.GetComponent<UIButton>().onReleaseEvent.AddTarget(this.gameObject,"Signal_OnCakeButtonRelease");
			uiCakeElement.AttachCake(activeRecipes[i]);
			uiCakeElement.FillIngredients();
			uiCakeElement.SetGlowVisiblity(Manager<StrawberryRecipesManager>.Get().RecipeIsDoable(activeRecipes[i].GetIngredients()));
			uiCakeElement.SetFruitButtonState(!Manager<StrawberryTutorialManager>.Get().firstTimeTutorial);
			// Holders run leftward from the scroller origin: with spacingX 300, index 2 sits at
			// local x = -600.
			uiCakeElement.transform.position = recipeScroller.transform.TransformPoint(new Vector3(i*-spacingX,0f,0f));
			recipeScroller.AddElement(uiCakeElement.transform);
			activeRecipesObjects.Add(uiCakeElement);

			if(activeRecipes[i].name.Equals(lastViewedRecipeId))
			{
				idxToBeCentered = i;
			}
		}
		// End Scroller Elements
		recipeScroller.EndAddElements();

		// This runs after the loop, so an empty id still centers the last index but records the
		// first recipe's name.
		if(lastViewedRecipeId.Equals(string.Empty))
			lastViewedRecipeId = activeRecipes[0].name;

		recipeScroller.snapStartXInterval = 0;
		recipeScroller.snapEndXInterval = activeRecipes.Count-1;
		recipeScroller.snapSpace = new Vector2(spacingX,0f); // snapping is done on scaleless space, so you have to give this values yourself
		// This happens only once, through the stored flag, and only during the first-time
		// tutorial. The scroller starts at index 0 and eases to the target with inputs off, and
		// UpdateTutorialStep turns inputs back on when the ease ends. In every other case it jumps
		// straight to the target.
		if(EncryptedPlayerPrefs.GetInt("alpha_show_cakes", 0) == 0 && Manager<StrawberryTutorialManager>.Get().firstTimeTutorial)
		{
			UIManager.Instance.disableInputs = true;
			recipeScroller.snapX = 0;
			recipeScroller.easeToSnapX(idxToBeCentered);

			EncryptedPlayerPrefs.SetInt("alpha_show_cakes", 1);
		}
		else
		{
			recipeScroller.snapX = idxToBeCentered;
		}

		lastOffsetPosition = recipeScroller.Offset;
		UpdateRecipes();

		StrawberryTutorialManager tm = Manager<StrawberryTutorialManager>.Get();
		// False during the first-time tutorial, so UpdateTutorialStep starts the tap step when
		// easing ends. Outside it, the value follows the cooklab tutorial flag.
		tutorialStepPlaced = !tm.firstTimeTutorial && tm.cooklabTutorialActive;
		backButton.State = tm.firstTimeTutorial && tm.cooklabTutorialActive ? UIButton.StateType.Disabled : UIButton.StateType.Auto;
	}

	private void UpdateRecipes()
	{
		int idx = recipeScroller.snapX;
		if(activeRecipes.Count>0)
		{
			// Hides the branches of the previously centered holder when the snap changes, then
			// records the new index.
			if(currentScrollerSnapX != idx)
			{
				if(currentScrollerSnapX>-1)
				{
					activeRecipesObjects[currentScrollerSnapX].SetBranchesVisibility(false);
				}
				currentScrollerSnapX = recipeScroller.snapX;
			}
			// Every other holder is also hidden, so exactly one holder shows branches. The
			// centered recipe is then sent to the manager as the current recipe.
			for(int i=0;i<activeRecipesObjects.Count;++i)
			{
				if(i!=idx)
					activeRecipesObjects[i].SetBranchesVisibility(false);
			}
			if(activeRecipesObjects[idx] != null)
			{
				activeRecipesObjects[idx].SetBranchesVisibility(true);
			}
			Manager<StrawberryRecipesManager>.Get().SetCurrentRecipe(activeRecipes[idx]);
		}
	}
	
	void Awake()
	{
		tfCoins = transform.FindChild("TopRightAnchor/CoinsElements/tfCoins").GetComponent<UITextField>();

		recipeScroller		= gameObject.GetComponentInChildren<UIScroller>();
		recipeFlower		= transform.FindChild("UpAnchor/Icons/flower_cookbook").gameObject ;

		tutorialPlaceholder = transform.FindChild("TutorialPlaceholder");

		// desactivate by default plus button
		transform.FindChild("TopRightAnchor/CoinsElements/PlusButton").gameObject.SetActive(false);

		startFlowerScale 	= recipeFlower.transform.localScale;
		scale 				= 0f;
		startScaleTime 		= -1f;
	}

	/// <summary>
	/// Update is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	void Update()
	{
		UpdateTutorialStep();

		int i = 0;
		// Maps distance to a fraction of about one per 0.95 spacings: with spacing 300 the factor
		// is 1/285, so a holder at 150 gets about 0.53.
		float inverseSpacing = 1f/(recipeScroller.snapSpace.x * 0.95f);
		// Keeps only the centered holder and its direct neighbours active: with spacing 300 the
		// limit is 450, so holders at ±300 stay and holders at ±600 are deactivated.
		float maxDistance = recipeScroller.snapSpace.x * 1.5f;

		foreach(UICookBookRecipe recipe in activeRecipesObjects)
		{
			float localX = recipeScroller.transform.InverseTransformPoint(recipe.transform.position).x;
			float distance = Mathf.Abs(localX);
			bool isActive = recipe.gameObject.activeInHierarchy;
			if(isActive && distance > maxDistance)
			{
				recipe.gameObject.SetActive(false);
				isActive = false;
			}
			else if(!isActive && distance <= maxDistance)
			{
				isActive = true;
				recipe.gameObject.SetActive(true);
			}
			
			if(isActive)
			{
				int len = activeRecipesObjects.Count-1;

				// for recipes at the begining and end of the list we don't clip them, just wait until they reach the middle
				bool extremeCase = i==0 || i==len;

				// The first and last holders always get 0, so their buttons are not shifted by
				// distance.
				recipe.CenterButtonsInScreen(extremeCase ? 0f : (distance * inverseSpacing), localX);
			}
			i++;
		}
		
		if(!StrawberryRecipesManager.Instance.IsLoading() && currentScrollerSnapX>-1)
		{
			recipeFlower.transform.localScale = activeRecipesObjects[currentScrollerSnapX].GetBranchesScale();
		}

		// for easings
		float currentTime = TimeManager.Instance.MasterSource.TotalTime;
		// && binds tighter than ||. The recipe updates when, without dragging, the snap has
		// changed and the squared speed is below 200 (speed under about 14.1), or a drag has just
		// ended on the same snap, or the scroller has just become active.
		if
		(
			(!recipeScroller.IsDragging && (recipeScroller.snapX != currentScrollerSnapX && recipeScroller.OffsetVelocity.sqrMagnitude < 200f || (wasDragging && recipeScroller.snapX == currentScrollerSnapX)))
			||
			(!wasActive && recipeScroller.gameObject.activeInHierarchy)
		)
		{
			UpdateRecipes();
			// Moves the stored offset one snap step toward the current offset.
			if(lastOffsetPosition.x < recipeScroller.Offset.x)
			{
				lastOffsetPosition+=recipeScroller.snapSpace;
			}
			else
			{
				lastOffsetPosition-=recipeScroller.snapSpace;
			}
		}

		wasDragging = recipeScroller.IsDragging;
		wasActive = recipeScroller.gameObject.activeInHierarchy;

		// flower scaling
		if(recipeFlower.activeInHierarchy)
		{
			// Spins at 100 degrees per second of master time.
			flowerZRotation-= TimeManager.Instance.MasterSource.DeltaTime*100f;
			recipeFlower.transform.eulerAngles = new Vector3(0f,0f,flowerZRotation);
			if(!recipeScroller.IsDragging)
			{
				if(startScaleTime>0f)
				{
					// Eases from 0 to 1 over 0.4 seconds from startScaleTime, and the clamp holds
					// it at full scale once the ease has finished.
					scale = DALTETECEasing.EaseOutCubic(currentTime - startScaleTime,0f,1f,0.4f);
					scale = Mathf.Clamp01(scale);
					recipeFlower.transform.localScale = startFlowerScale * scale;
				}
			}
		}
	}

	void LateUpdate()
	{
		//check for loaditm
		if(StrawberryRecipesManager.Instance.IsLoading())
		{
			// A switch from idle to loading restarts the count. The widget appears on the third
			// consecutive loading frame, when the counter reaches 3.
			if(inCoroutineFrameCounter<0)
				inCoroutineFrameCounter = 0;
			
			inCoroutineFrameCounter++;
			if(!loadingWidget.activeInHierarchy && inCoroutineFrameCounter>2)
			{
				loadingWidget.SetActive(true);

				Animator anim = loadingWidget.GetComponent<Animator>();
				// The animation restarts from its first frame, and Update(0) applies that pose
				// immediately instead of on the next frame.
				anim.Play("strawberry_loading_anim",0,0f);
				anim.Update(0f);
			}
		}
		else
		{
			if(inCoroutineFrameCounter>0)
				inCoroutineFrameCounter=0;
			
			// On idle frames the counter goes -1, -2, -3, so the widget hides on the third.
			inCoroutineFrameCounter--;
			if(loadingWidget.activeSelf && inCoroutineFrameCounter<-2)
			{
				loadingWidget.SetActive(false);
			}
		}
	}

	private void OnAndroidBackButtonRelease()
	{
		StrawberryTutorialManager tm = Manager<StrawberryTutorialManager>.Get();
		{
			// Back acts only when the button is visible and enabled. If it is not and the cooklab
			// tutorial is active, the quit dialog opens; otherwise the press is ignored.
			if(backButton.gameObject.activeInHierarchy && backButton.State != UIButton.StateType.Disabled)
			{
				Signal_OnBackButtonRelease(backButton);
			}
			else if(tm != null && tm.cooklabTutorialActive)
			{
				Manager<UIRoot>.Get().Android_OpenQuitDialog();
			}
		}
	}
}
