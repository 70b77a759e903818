using TorroVex.Shop;
using UnityEngine;
using Xunit;

/// <summary>
/// The cook book and cook lab jobs in the whole main scene: the start page's cook book button and the cupcakes'
/// category, the recipe's cake button, the lab's buttons, touches on the cake; the notice when a run starts.
/// </summary>
public class CookTests : Game
{
	private readonly UICookLabPage lab;

	public CookTests ()
	{
		Start ();
		lab = scene.uiRoot.GetComponentsInChildren<UICookLabPage> (true)[0];
	}

	/// <summary>Opens the cook book of cupcakes from the start page and waits for its cakes.</summary>
	private UICake OpenCupcakes (string cakeId)
	{
		Tap ("CookbookButton");
		Tap ("CupCakesButton");
		Assert.True (Within (1f, () => StrawberryRecipesManager.Instance.cakesLoaded));
		EngineLoop.Step ();
		return StrawberryRecipesManager.Instance.GetRecipesList ().Find (c => c.name == cakeId);
	}

	/// <summary>Taps the cake of its recipe in the cook book.</summary>
	private static void TapCake (UICake cake)
	{
		UIButton button = cake.transform.parent.parent.FindChild ("CakeButton").GetComponent<UIButton> ();
		Assert.Same (button, UIManager.Instance.GetFirstButtonUnder (SceneKit.ScreenPoint (button)));
		SceneKit.Tap (SceneKit.ScreenPoint (button));
	}

	static int LaidDecorations (UICake cake)
	{
		return System.Array.FindAll (cake.GetComponentsInChildren<UICakePart> (), p => p.name.EndsWith ("(Clone)")).Length;
	}

	[Fact]
	public void BakeACakeWithEnoughFruits ()
	{
		StrawberryPersistentData.Instance.SetFruitQuantity (FruitType.Strawberry, 25);
		int coins = Coins;
		StrawberryAchievements.Instance.AuthenticatePlayServices ();
		UICake cake = OpenCupcakes ("cupcake_1");

		// A new cake that can be baked comes in a box: the first tap opens it, the next goes to cook.
		TapCake (cake);
		Assert.False (cake.button.box.gameObject.activeSelf);
		TapCake (cake);

		Assert.Equal ("CookLabPage", UIManager.Instance.ActivePageName);
		Assert.Same (cake, StrawberryRecipesManager.Instance.GetCurrentRecipe ());
		Assert.Equal (5, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Strawberry));

		Tap ("OkButton");
		Assert.Equal (coins + cake.GetPrize (), Coins);
		// The Bake feat reaches the achievement of the first cupcake.
		Assert.Equal (100.0, PlayGames.GetAchievementProgress ("CggI54XC8C0QAhAA"));
		Assert.True (cake.IsAlreadyShown ());

		// A photo taken before the sale leaves the sale to be made; then home.
		Tap ("PhotoButton");
		Tap ("SellButton");
		Tap ("HomeButton");
		Assert.Equal ("StartPage", UIManager.Instance.ActivePageName);
	}

	[Fact]
	public void TheRecipeDraggedToTheMiddleBecomesTheCurrentOneOnceTheFingerLifts ()
	{
		OpenCupcakes ("cupcake_1");
		UIScroller scroller = scene.uiRoot.GetComponentInChildren<UICookBook> ().GetComponentInChildren<UIScroller> ();
		UICake shown = StrawberryRecipesManager.Instance.GetCurrentRecipe ();

		// A finger drags the book by one recipe and holds it there.
		Vector3 from = SceneKit.Centre (scroller);
		Vector3 to = scroller.transform.TransformPoint (scroller.scrollArea.center - new Vector2 (scroller.snapSpace.x, 0f));
		SceneKit.Touch (TouchPhase.Began, from);
		for (int i = 1; i <= 8; i++)
		{
			SceneKit.Touch (TouchPhase.Moved, Vector3.Lerp (from, to, i / 4f));
		}
		Assert.Same (shown, StrawberryRecipesManager.Instance.GetCurrentRecipe ());

		SceneKit.Touch (TouchPhase.Ended, to);
		EngineLoop.AdvanceSeconds (1f);
		Assert.Same (StrawberryRecipesManager.Instance.GetRecipesList ()[scroller.snapX], StrawberryRecipesManager.Instance.GetCurrentRecipe ());
		Assert.NotSame (shown, StrawberryRecipesManager.Instance.GetCurrentRecipe ());
	}

	[Fact]
	public void TooFewFruitsAreRefused ()
	{
		StrawberryPersistentData.Instance.SetFruitQuantity (FruitType.Strawberry, 10);
		UICake cake = OpenCupcakes ("cupcake_1");

		TapCake (cake);

		Assert.Equal ("CookBookPage", UIManager.Instance.ActivePageName);
		Assert.Equal ("GoToShopPopup", UIManager.Instance.FrontPopup.name);
		Assert.Equal (10, StrawberryPersistentData.Instance.GetFruitQuantity (FruitType.Strawberry));
	}

	[Fact]
	public void DecorateUndoAndReset ()
	{
		StrawberryPersistentData.Instance.SetFruitQuantity (FruitType.Strawberry, 20);
		UICake cake = OpenCupcakes ("cupcake_1");
		TapCake (cake);
		TapCake (cake);
		Assert.Equal ("CookLabPage", UIManager.Instance.ActivePageName);

		// A tap on the frosting gives it its next colour; undo gives the first back.
		SpriteRenderer frosting = cake.transform.FindChild ("part_2").GetComponent<SpriteRenderer> ();
		Color first = frosting.color;
		TapAt (cake.GetCenterPosition ());
		Assert.NotEqual (first, frosting.color);
		Tap ("UnDoButton");
		Assert.Equal (first, frosting.color);

		// A decoration dragged onto the cake stays; one dropped beside it does not.
		Vector3 decoration = cake.transform.FindChild ("decoration_1").position;
		SceneKit.Drag (decoration, cake.GetCenterPosition ());
		SceneKit.Drag (decoration, decoration + Vector3.down * 0.2f);
		Assert.Equal (1, LaidDecorations (cake));
		Tap ("UnDoButton");
		Assert.Equal (0, LaidDecorations (cake));

		// Reset asks first, then takes every change off.
		SceneKit.Drag (decoration, cake.GetCenterPosition ());
		TapAt (cake.GetCenterPosition () + Vector3.down * 1.2f);
		Tap ("RestartButton");
		Assert.Equal ("WarningPopup", UIManager.Instance.FrontPopup.name);
		Tap ("OkButton");
		Assert.Equal (0, LaidDecorations (cake));
		Assert.Equal (first, frosting.color);
		Assert.False (cake.CanUndoAction ());
	}

	[Fact]
	public void CakeAvailableNoticeAfterARun ()
	{
		// The fruits of the last run make the first cupcake doable: the next run offers it in a notice.
		StrawberryPersistentData.Instance.SetFruitQuantity (FruitType.Strawberry, 25);
		EncryptedPlayerPrefs.SetBool (StrawberryMissions.kFirstMissionsDoneKey, true);
		Only ("Meadow");
		Tap ("PlayButton");
		Assert.True (Within (5f, () => UIManager.Instance.FrontPopup != null));
		UIPopup notice = UIManager.Instance.FrontPopup;
		Assert.Equal ("NotifyCakeAvail", notice.name);
		StrawberryRecipesManager recipes = StrawberryRecipesManager.Instance;
		Assert.True (recipes.recipeToShowAfterReward.IsValidAndDoable ());
		Assert.False (recipes.recipeToShowAfterReward.almostAvail);
		UICake cake = recipes.GetSingleRecipe ();
		Assert.Equal ("cupcake_1", cake.name);

		// The notice shows that cake while it is up, and gives it back when it goes.
		Assert.Same (notice.GetComponent<UINotification> ().cakePlaceholder, cake.transform.parent);
		Assert.True (cake.gameObject.activeSelf);
		Assert.True (Within (2.5f, () => UIManager.Instance.FrontPopup == null));
		Assert.False (cake.gameObject.activeSelf);

		// Shown once after the reward (the reward page's cake panel), it is not offered again: now a cake a few fruits away is.
		recipes.recipeToShowAfterReward.OnShow ();
		scene.game.QuitGame ();
		scene.game.StartGame (false);
		Assert.True (recipes.recipeToShowAfterReward.IsValid ());
		Assert.True (recipes.recipeToShowAfterReward.almostAvail);
		Assert.Equal ("cupcake_2", recipes.GetSingleRecipe ().name);
		NoErrors ();
	}
}
