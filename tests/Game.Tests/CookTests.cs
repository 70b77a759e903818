using System.IO;
using System.Collections.Generic;
using TorroVex.Shop;
using UnityEngine;
using Xunit;

// The cook book and cook lab jobs, driven through the pages' own handlers. The scene part they need
// (managers, the two pages with the children their scripts look for, the popups, the recipe prefab,
// the buttons' targets) is built here the way the scene held it.
[Collection ("Engine")]
public class CookTests : System.IDisposable
{
	// Receives the feats' achievement updates beside StrawberryFeats.
	class FeatsListener : MonoBehaviour
	{
		public List<StrawberryFeats.FeatData> updates = new List<StrawberryFeats.FeatData> ();

		void OnAchievementUpdate (StrawberryFeats.FeatData data)
		{
			updates.Add (data);
		}
	}

	readonly string dataPath = Path.Combine (Path.GetTempPath (), "cooktests_" + System.Guid.NewGuid ().ToString ("N"));
	readonly Camera uiCamera;
	readonly UICookLabPage lab;
	readonly FeatsListener feats;

	public CookTests ()
	{
		EngineLoop.Reset ();
		EngineLoop.PersistentDataPath = dataPath;
		// The tutorials are over.
		foreach (string key in new[] { "firstTimeTutorial", "cooklabTutorialActive", "ingameTutorialActive", "stickerTutorialActive" })
		{
			EncryptedPlayerPrefs.SetInt (key, 1);
		}

		GameObject scene = new GameObject ("Scene");
		scene.SetActive (false);

		uiCamera = Add<Camera> (scene.transform, "UICamera");
		uiCamera.orthographic = true;
		uiCamera.transform.position = new Vector3 (0f, 0f, -10f);

		GameObject game = new GameObject ("Game");
		game.transform.parent = scene.transform;
		game.AddComponent<TimeManager> ();
		game.AddComponent<SoundsManager> ();
		game.AddComponent<StrawberryDataLoader> ();
		game.AddComponent<StrawberryFeats> ();
		feats = game.AddComponent<FeatsListener> ();
		game.AddComponent<StrawberryGame> ();
		game.AddComponent<StrawberryRecipesManager> ();
		game.AddComponent<TorroVex.StrawberryTutorialManager> ().handPrefab = new GameObject ("Hand");
		game.AddComponent<UIDecorationsManager> ();
		game.AddComponent<UIDatas> ().fruitSprites = new Sprite[9];

		GameObject ui = new GameObject ("UI");
		ui.transform.parent = scene.transform;
		ui.AddComponent<UIManager> ().uiCamera = uiCamera;
		ui.AddComponent<UIRoot> ();
		Add<UIPage> (ui.transform, "StartPage");
		BuildCookBook (ui.transform);
		lab = BuildCookLab (ui.transform);
		foreach (string name in new[] { "NotifyCakeAvail", "NotifyCakeAlmostAvail" })
		{
			UINotification notification = Add<UINotification> (ui.transform, name);
			AnimationClip clip = new AnimationClip ();
			clip.name = "notify";
			clip.length = 2f;
			notification.GetComponent<Animation> ().clip = clip;
			notification.cakePlaceholder = Add<Transform> (notification.transform, "CakePlaceholder");
		}
		GameObject shopPopup = Add<UIPopup> (ui.transform, "GoToShopPopup").gameObject;
		Add<UIButton> (shopPopup.transform, "PopupElements/ShopButton");
		shopPopup.AddComponent<UIGoToShopPopup> ();
		Transform warning = Add<UIPopup> (ui.transform, "WarningPopup").transform;
		foreach (string button in new[] { "PopupElements/OkButton", "PopupElements/CancelButton", "BlockButton" })
		{
			Add<UIButton> (warning, button);
		}

		// The first achievement: bake a cupcake.
		StrawberryFeats.Instance.BeginAchievement ("bake_cupcake");
		StrawberryFeats.Instance.BeginConditionGroup (StrawberryFeats.ConditionGroupType.AndOrSum);
		StrawberryFeats.Instance.AddCondition (StrawberryFeats.Event.Bake, (int)StrawberryRecipesManager.CookbookTypes.CupCakes, 1);
		StrawberryFeats.Instance.EndConditionGroup ();
		StrawberryFeats.Instance.EndAchievement ();

		scene.SetActive (true);
		EngineLoop.Step ();
	}

	public void Dispose ()
	{
		EngineLoop.Reset ();
		EngineLoop.PersistentDataPath = Path.GetTempPath ();
		if (Directory.Exists (dataPath))
		{
			Directory.Delete (dataPath, true);
		}
	}

	static T Add<T> (Transform parent, string path) where T : Component
	{
		Transform t = parent;
		foreach (string name in path.Split ('/'))
		{
			Transform child = t.FindChild (name);
			if (child == null)
			{
				child = new GameObject (name).transform;
				child.parent = t;
			}
			t = child;
		}
		return t.GetComponent<T> () ?? t.gameObject.AddComponent<T> ();
	}

	static void Target (UIButton button, Component receiver, string method)
	{
		button.onReleaseEvent.AddTarget (receiver.gameObject, method);
	}

	static void BuildCookBook (Transform ui)
	{
		GameObject page = Add<UIPage> (ui, "CookBookPage").gameObject;
		Add<UITextField> (page.transform, "TopRightAnchor/CoinsElements/tfCoins");
		Add<Transform> (page.transform, "TopRightAnchor/CoinsElements/PlusButton");
		Add<Transform> (page.transform, "UpAnchor/Icons/flower_cookbook");
		Add<Transform> (page.transform, "TutorialPlaceholder");
		Add<Transform> (page.transform, "Scroller/offsetNode");
		page.transform.FindChild ("Scroller").gameObject.AddComponent<UIScroller> ();

		GameObject recipe = EngineLoop.MakePrefab (new GameObject ("Recipe"));
		Add<UINineSlice> (recipe.transform, "CakePopupElements/PopupBG").width = 4f;
		UICookBookRecipe element = recipe.AddComponent<UICookBookRecipe> ();
		element.cakePlaceholder = Add<Transform> (recipe.transform, "Cake");
		Add<UIButton> (recipe.transform, "Cake/CakeButton");
		element.glow = Add<Transform> (recipe.transform, "Glow").gameObject;
		element.branches = Add<Transform> (recipe.transform, "Branches");
		element.buttons = Add<Transform> (recipe.transform, "Buttons");
		element.fruitButton = Add<UIButton> (recipe.transform, "Buttons/FruitButton");
		element.ingredientIcons = new[] { Add<SpriteRenderer> (recipe.transform, "Buttons/Icon1"), Add<SpriteRenderer> (recipe.transform, "Buttons/Icon2") };
		element.ingredientTexts = new[] { Add<UITextField> (recipe.transform, "Buttons/Text1"), Add<UITextField> (recipe.transform, "Buttons/Text2") };

		UICookBook book = page.AddComponent<UICookBook> ();
		book.backButton = Add<UIButton> (page.transform, "TopLeftAnchor/BackButton");
		book.uiRecipePrefab = recipe;
		book.loadingWidget = Add<Animator> (page.transform, "Loading").gameObject;
		Target (book.backButton, book, "Signal_OnBackButtonRelease");
	}

	static UICookLabPage BuildCookLab (Transform ui)
	{
		GameObject page = Add<UIPage> (ui, "CookLabPage").gameObject;
		Transform t = page.transform;
		Add<Transform> (t, "TopRightAnchor/CoinsElements/PlusButton");
		Add<UITextField> (t, "TopRightAnchor/CoinsElements/tfCoins");
		Add<SpriteRenderer> (t, "TopRightAnchor/CoinsElements/money");
		Add<SpriteRenderer> (t, "Flash");
		Add<Animation> (t, "CenterLayoutAnchor/Coins");
		Add<UITextField> (t, "CenterLayoutAnchor/Coins/CoinsText");
		Add<Transform> (t, "CenterLayoutAnchor/Coins/money_big");
		Add<SpriteRenderer> (t, "CenterAnchor/Rays");
		Add<SpriteRenderer> (t, "CenterAnchor/Glow");
		foreach (string button in new[] { "PhotoButton", "OkButton", "RestartButton", "UnDoButton" })
		{
			Add<UIButton> (t, "DownAnchor/AnimatedAnchor/" + button);
		}
		Add<UIButton> (t, "TopLeftAnchor/BackButton");
		Add<UIButton> (t, "TopRightAnchor/HomeButton");
		Add<Transform> (t, "CakePlaceholder");

		UICookLabPage lab = page.AddComponent<UICookLabPage> ();
		lab.plantRight = Add<Transform> (t, "PlantRight").gameObject;
		lab.plantRightMirrored = Add<Transform> (t, "PlantRightMirrored").gameObject;
		lab.animatedAnchor = t.FindChild ("DownAnchor/AnimatedAnchor");
		lab.title_photo = Add<Transform> (t, "TitlePhoto").gameObject;
		lab.btSell = Add<UIButton> (t, "CenterLayoutAnchor/SellButton");
		Add<UITextField> (t, "CenterLayoutAnchor/SellButton/tfSell");
		lab.tfCakeText1 = Add<UITextField> (t, "CenterLayoutAnchor/tfCakeText1");
		lab.tfCakeText2 = Add<UITextField> (t, "CenterLayoutAnchor/tfCakeText2");
		lab.fingerParticles = Add<ParticleSystem> (t, "FingerParticles");
		lab.fingerParticles.gameObject.AddComponent<ParticleSystemRenderer> ();

		Target (t.FindChild ("DownAnchor/AnimatedAnchor/OkButton").GetComponent<UIButton> (), lab, "Signal_OkRelease");
		Target (t.FindChild ("DownAnchor/AnimatedAnchor/UnDoButton").GetComponent<UIButton> (), lab, "Signal_OnUnDoRelease");
		Target (t.FindChild ("DownAnchor/AnimatedAnchor/RestartButton").GetComponent<UIButton> (), lab, "Signal_OnRestartRelease");
		Target (t.FindChild ("TopLeftAnchor/BackButton").GetComponent<UIButton> (), lab, "Signal_OnBackButtonRelease");
		return lab;
	}

	// Opens the cook book of cupcakes and waits for its cakes.
	UICake OpenCupcakes (string cakeId)
	{
		StrawberryRecipesManager.Instance.SetCurrentCookbookType (StrawberryRecipesManager.CookbookTypes.CupCakes);
		UIManager.Instance.GoToPage ("CookBookPage");
		for (int i = 0; i < 10 && !StrawberryRecipesManager.Instance.cakesLoaded; i++)
		{
			EngineLoop.Step ();
		}
		EngineLoop.Step ();
		return StrawberryRecipesManager.Instance.GetRecipesList ().Find (c => c.name == cakeId);
	}

	// The cake button of the recipe the cook book has in the middle.
	static UIButton CakeButton (UICake cake)
	{
		return cake.transform.parent.parent.FindChild ("Cake/CakeButton").GetComponent<UIButton> ();
	}

	UIButton LabButton (string path)
	{
		return lab.transform.FindChild (path).GetComponent<UIButton> ();
	}

	void Touch (TouchPhase phase, Vector3 worldPos)
	{
		Touch touch = new Touch ();
		touch.fingerId = 0;
		touch.phase = phase;
		touch.position = uiCamera.WorldToScreenPoint (worldPos);
		Input.SetTouches (touch);
		EngineLoop.Step ();
		Input.SetTouches ();
	}

	void Drag (Vector3 from, Vector3 to)
	{
		Touch (TouchPhase.Began, from);
		Touch (TouchPhase.Moved, to);
		Touch (TouchPhase.Ended, to);
	}

	static int LaidDecorations (UICake cake)
	{
		return System.Array.FindAll (cake.GetComponentsInChildren<UICakePart> (), p => p.name.EndsWith ("(Clone)")).Length;
	}

	[Fact]
	public void BakeACakeWithEnoughFruits ()
	{
		StrawberryPersistentData.Instance.SetFruitQuantity (FruitType.Strawberry, 25);
		int coins = StrawberryPersistentData.Instance.GetTotalCoins ();
		UICake cake = OpenCupcakes ("cupcake_1");

		// A new cake that can be baked comes in a box: the first tap opens it, the next goes to cook.
		CakeButton (cake).Release ();
		EngineLoop.Step ();
		Assert.False (cake.button.box.gameObject.activeSelf);
		CakeButton (cake).Release ();
		EngineLoop.Step ();

		Assert.Equal ("CookLabPage", UIManager.Instance.ActivePageName);
		Assert.Same (cake, StrawberryRecipesManager.Instance.GetCurrentRecipe ());
		Assert.Equal (5, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Strawberry));

		LabButton ("DownAnchor/AnimatedAnchor/OkButton").Release ();
		Assert.Equal (coins + cake.GetPrize (), StrawberryPersistentData.Instance.GetTotalCoins ());
		Assert.Contains (feats.updates, f => f.id == "bake_cupcake" && f.count == 1);
		Assert.True (cake.IsAlreadyShown ());
	}

	[Fact]
	public void TooFewFruitsAreRefused ()
	{
		StrawberryPersistentData.Instance.SetFruitQuantity (FruitType.Strawberry, 10);
		UICake cake = OpenCupcakes ("cupcake_1");

		CakeButton (cake).Release ();
		EngineLoop.Step ();

		Assert.Equal ("CookBookPage", UIManager.Instance.ActivePageName);
		Assert.Equal ("GoToShopPopup", UIManager.Instance.FrontPopup.name);
		Assert.Equal (10, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Strawberry));
	}

	[Fact]
	public void DecorateUndoAndReset ()
	{
		StrawberryPersistentData.Instance.SetFruitQuantity (FruitType.Strawberry, 20);
		UICake cake = OpenCupcakes ("cupcake_1");
		CakeButton (cake).Release ();
		EngineLoop.Step ();
		CakeButton (cake).Release ();
		EngineLoop.Step ();
		Assert.Equal ("CookLabPage", UIManager.Instance.ActivePageName);

		// A tap on the frosting gives it its next colour; undo gives the first back.
		SpriteRenderer frosting = cake.transform.FindChild ("part_2").GetComponent<SpriteRenderer> ();
		Color first = frosting.color;
		Touch (TouchPhase.Began, cake.GetCenterPosition ());
		Touch (TouchPhase.Ended, cake.GetCenterPosition ());
		Assert.NotEqual (first, frosting.color);
		LabButton ("DownAnchor/AnimatedAnchor/UnDoButton").Release ();
		Assert.Equal (first, frosting.color);

		// A decoration dragged onto the cake stays; one dropped beside it does not.
		Vector3 decoration = cake.transform.FindChild ("decoration_1").position;
		Drag (decoration, cake.GetCenterPosition ());
		Drag (decoration, decoration + Vector3.down * 0.2f);
		Assert.Equal (1, LaidDecorations (cake));
		LabButton ("DownAnchor/AnimatedAnchor/UnDoButton").Release ();
		EngineLoop.Step ();
		Assert.Equal (0, LaidDecorations (cake));

		// Reset asks first, then takes every change off.
		Drag (decoration, cake.GetCenterPosition ());
		Touch (TouchPhase.Began, cake.GetCenterPosition () + Vector3.down * 1.2f);
		Touch (TouchPhase.Ended, cake.GetCenterPosition () + Vector3.down * 1.2f);
		LabButton ("DownAnchor/AnimatedAnchor/RestartButton").Release ();
		Assert.Equal ("WarningPopup", UIManager.Instance.FrontPopup.name);
		UIManager.Instance.FrontPopup.transform.FindChild ("PopupElements/OkButton").GetComponent<UIButton> ().Release ();
		EngineLoop.Step ();
		Assert.Equal (0, LaidDecorations (cake));
		Assert.Equal (first, frosting.color);
		Assert.False (cake.CanUndoAction ());
	}

	[Fact]
	public void CakeAvailableNoticeAfterARun ()
	{
		// The fruits of the last run make the first cupcake doable: the next start offers it.
		StrawberryPersistentData.Instance.SetFruitQuantity (FruitType.Strawberry, 25);
		StrawberryGame.Instance.gameObject.SendMessage ("OnStartGame");
		StrawberryRecipesManager recipes = StrawberryRecipesManager.Instance;
		Assert.True (recipes.recipeToShowAfterReward.IsValidAndDoable ());
		Assert.False (recipes.recipeToShowAfterReward.almostAvail);
		UICake cake = recipes.GetSingleRecipe ();
		Assert.Equal ("cupcake_1", cake.name);

		// The notice shows that cake while it is up, and gives it back when it goes.
		UIPopup notice = UIManager.Instance.PushPopup ("NotifyCakeAvail");
		Assert.Same (notice.transform.FindChild ("CakePlaceholder"), cake.transform.parent);
		Assert.True (cake.gameObject.activeSelf);
		EngineLoop.AdvanceSeconds (2.5f);
		Assert.Null (UIManager.Instance.FrontPopup);
		Assert.False (cake.gameObject.activeSelf);

		// Shown once after the reward, it is not offered again: now a cake a few fruits away is.
		recipes.recipeToShowAfterReward.OnShow ();
		StrawberryGame.Instance.gameObject.SendMessage ("OnStartGame");
		Assert.True (recipes.recipeToShowAfterReward.IsValid ());
		Assert.True (recipes.recipeToShowAfterReward.almostAvail);
		Assert.Equal ("cupcake_2", recipes.GetSingleRecipe ().name);
	}
}
