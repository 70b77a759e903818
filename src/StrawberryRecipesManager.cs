using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.XML;
using TorroVex.Shop;

/// <summary>
/// The recipes of every cook book (Resources/recipes/&lt;type&gt;.xml, read in Awake). Builds the cakes of
/// the current cook book over some frames and tells the cook book (CakesLoaded); takes the fruits of a
/// recipe; picks at each start (OnStartGame from StrawberryGame, beside it) the recipe to offer after
/// the run, a new one doable or almost, and keeps its cake loaded alone as the single recipe.
/// </summary>
[AddComponentMenu("TorroVex/Managers/StrawberryRecipesManager")]
public class StrawberryRecipesManager : Manager<StrawberryRecipesManager>
{
	public enum CookbookTypes
	{
		CupCakes,
		Cakes,
		IceCreams,
		SuperCakes
	}

	/// <summary>A recipe as read: its cake is built from the node.</summary>
	public class Recipe
	{
		public string id;
		public CookbookTypes type;
		public UICake.Ingredient[] ingredients;
		public XMLNode node;
	}

	public struct RecipeAfterReward
	{
		private Recipe recipe;
		private string title;
		private string description;
		private bool shown;
		/// <summary>Some fruits are still missing: the run may bring them.</summary>
		public bool almostAvail;

		internal void Reset ()
		{
			recipe = null;
			title = null;
			description = null;
			shown = false;
			almostAvail = false;
		}

		internal void Reset (Recipe _recipe, bool _almostAvail)
		{
			recipe = _recipe;
			almostAvail = _almostAvail;
			shown = false;
			title = StrawberryDataLoader.Instance.GetLocaleString ("popup_cookenforcing_congratulation" + Random.Range (1, 5));
			description = StrawberryDataLoader.Instance.GetLocaleString ("popup_cookenforcing_cake_ready");
		}

		public string GetTitle ()
		{
			return title;
		}

		public string GetDescription ()
		{
			return description;
		}

		public bool IsValid ()
		{
			return recipe != null;
		}

		public bool IsValidAndDoable ()
		{
			return IsValid () && Instance.RecipeIsDoable (recipe.ingredients);
		}

		/// <summary>A recipe is offered once: it is not picked again.</summary>
		public void OnShow ()
		{
			shown = true;
			EncryptedPlayerPrefs.SetBool (kOfferedKey + recipe.id, true);
		}

		public bool HasBeenShown ()
		{
			return shown;
		}
	}

	private const string kOfferedKey = "recipe_offered_";
	/// <summary>At most this many fruits missing makes a recipe almost available.</summary>
	private const int kAlmostAvailMissingFruits = 20;

	[System.NonSerialized]
	public RecipeAfterReward recipeToShowAfterReward;
	[System.NonSerialized]
	public bool cakesLoaded = false;

	private List<Recipe> recipes = new List<Recipe> ();
	private List<UICake> cakes = new List<UICake> ();
	private List<UICake> building = new List<UICake> ();
	private IEnumerator loading;
	private CookbookTypes currentCookbookType = CookbookTypes.CupCakes;
	private UICake currentRecipe;
	private string currentRecipeId = string.Empty;
	private UICake singleCake;

	public static StrawberryRecipesManager Instance
	{
		get { return Get (); }
	}

	protected override void Awake ()
	{
		base.Awake ();

		foreach (CookbookTypes type in System.Enum.GetValues (typeof(CookbookTypes)))
		{
			foreach (XMLNode node in StrawberryDataLoader.Read ("recipes/" + type.ToString ().ToLower ()).children)
			{
				Recipe recipe = new Recipe ();
				recipe.id = node.GetAttributeAsString ("id");
				recipe.type = type;
				recipe.node = node;
				List<UICake.Ingredient> ingredients = new List<UICake.Ingredient> ();
				foreach (XMLNode child in node.children)
				{
					if (child.tagName.Equals ("ingredient"))
					{
						UICake.Ingredient ingredient = new UICake.Ingredient ();
						ingredient.type = ShopUtils.ParseFruitType (child.GetAttributeAsString ("fruit"));
						ingredient.count = child.GetAttributeAsInt ("count");
						ingredients.Add (ingredient);
					}
				}
				recipe.ingredients = ingredients.ToArray ();
				recipes.Add (recipe);
			}
		}
	}

	public CookbookTypes GetCurrentCookbookType ()
	{
		return currentCookbookType;
	}

	/// <summary>The cakes of another cook book are unloaded.</summary>
	public void SetCurrentCookbookType (CookbookTypes type)
	{
		if (type != currentCookbookType)
		{
			StartUnloadCupcake ();
			currentCookbookType = type;
		}
	}

	public void StartLoadCakes ()
	{
		if (loading == null && !cakesLoaded)
		{
			loading = LoadCakes ();
			StartCoroutine (loading);
		}
	}

	/// <summary>The list that GetRecipesList gave (the cook book keeps it) fills up once all are built.</summary>
	private IEnumerator LoadCakes ()
	{
		foreach (Recipe recipe in recipes)
		{
			if (recipe.type == currentCookbookType)
			{
				yield return null;
				building.Add (UICake.Create (recipe, transform));
			}
		}
		cakes.AddRange (building);
		building.Clear ();
		loading = null;
		cakesLoaded = true;
		UICookBook cookBook = FindObjectOfType<UICookBook> ();
		if (cookBook != null)
		{
			cookBook.SendMessage ("CakesLoaded");
		}
	}

	public bool IsLoading ()
	{
		return loading != null;
	}

	/// <summary>Destroys the cakes of the cook book, also while they are being built.</summary>
	public void StartUnloadCupcake ()
	{
		if (loading != null)
		{
			StopCoroutine (loading);
			loading = null;
		}
		cakes.AddRange (building);
		building.Clear ();
		foreach (UICake cake in cakes)
		{
			Destroy (cake.gameObject);
		}
		cakes.Clear ();
		cakesLoaded = false;
	}

	public List<UICake> GetRecipesList ()
	{
		return cakes;
	}

	public void SetCurrentRecipe (UICake cake)
	{
		currentRecipe = cake;
		currentRecipeId = cake.name;
	}

	public UICake GetCurrentRecipe ()
	{
		return currentRecipe;
	}

	/// <summary>The last recipe set, kept after its cake is unloaded; empty before any.</summary>
	public string GetCurrentRecipeId ()
	{
		return currentRecipeId;
	}

	private int GetMissingFruits (UICake.Ingredient[] ingredients)
	{
		// Ingredients of the same fruit add up.
		Dictionary<FruitType, int> needed = new Dictionary<FruitType, int> ();
		foreach (UICake.Ingredient ingredient in ingredients)
		{
			int count;
			needed.TryGetValue (ingredient.type, out count);
			needed[ingredient.type] = count + ingredient.count;
		}
		int missing = 0;
		foreach (KeyValuePair<FruitType, int> pair in needed)
		{
			missing += Mathf.Max (0, pair.Value - StrawberryPersistentData.Instance.GetFruitQuantity (pair.Key));
		}
		return missing;
	}

	public bool RecipeIsDoable (UICake.Ingredient[] ingredients)
	{
		return GetMissingFruits (ingredients) == 0;
	}

	/// <summary>Takes the fruits of the recipe from those owned.</summary>
	public void UpdateIngredients (UICake.Ingredient[] ingredients)
	{
		StrawberryPersistentData data = StrawberryPersistentData.Instance;
		foreach (UICake.Ingredient ingredient in ingredients)
		{
			data.SetFruitQuantity (ingredient.type, data.GetFruitQuantity (ingredient.type) - ingredient.count);
		}
	}

	public UICake GetSingleRecipe ()
	{
		return singleCake;
	}

	/// <summary>Destroys the single cake; the offer after the run goes with it.</summary>
	public void UnloadSingleCake ()
	{
		if (singleCake != null)
		{
			Destroy (singleCake.gameObject);
		}
		singleCake = null;
		recipeToShowAfterReward.Reset ();
	}

	private void OnStartGame ()
	{
		UnloadSingleCake ();

		StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get ();
		if (tutorialManager.cooklabTutorialActive || tutorialManager.stickerTutorialActive)
		{
			return;
		}

		// A recipe never baked nor offered, with the fewest fruits missing (the first of equals).
		Recipe offer = null;
		int offerMissing = kAlmostAvailMissingFruits + 1;
		foreach (Recipe recipe in recipes)
		{
			if (UICake.IsShown (recipe.id) || EncryptedPlayerPrefs.GetBool (kOfferedKey + recipe.id, false))
			{
				continue;
			}
			int missing = GetMissingFruits (recipe.ingredients);
			if (missing < offerMissing)
			{
				offer = recipe;
				offerMissing = missing;
			}
		}
		if (offer != null)
		{
			singleCake = UICake.Create (offer, transform);
			recipeToShowAfterReward.Reset (offer, offerMissing > 0);
		}
	}
}
