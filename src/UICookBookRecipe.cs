using UnityEngine;
using TorroVex.Shop;

/// <summary>
/// One recipe of the cook book scroller (its prefab): the cake on it, the fruits it takes (owned /
/// needed), the glow of a doable one, the branches of the selected one, and the fruit button that
/// opens the shop at a fruit still missing.
/// </summary>
[AddComponentMenu("TorroVex/UI/UICookBookRecipe")]
public class UICookBookRecipe : MonoBehaviour
{
	public Transform cakePlaceholder;
	public float cakeScale = 0.6f;
	public GameObject glow;
	public Transform branches;
	/// <summary>Made smaller the further the recipe is from the middle.</summary>
	public Transform buttons;
	public UIButton fruitButton;
	/// <summary>One icon and one text per ingredient, in the recipe's order; the spare ones are hidden.</summary>
	public SpriteRenderer[] ingredientIcons;
	public UITextField[] ingredientTexts;

	private const float kBranchesTime = 0.3f;

	private UICake cake;
	private Vector3 branchesScale;
	private Vector3 buttonsScale;
	private bool branchesVisible = false;
	private float branchesAmount = 0f;

	private void Awake ()
	{
		branchesScale = branches.localScale;
		buttonsScale = buttons.localScale;
		branches.localScale = Vector3.zero;
		fruitButton.onReleaseEvent.AddTarget (gameObject, "Signal_OnFruitButtonRelease");
	}

	/// <summary>A new cake doable now comes in its box.</summary>
	public void AttachCake (UICake cake)
	{
		this.cake = cake;
		cake.transform.parent = cakePlaceholder;
		cake.transform.localPosition = Vector3.zero;
		cake.transform.localScale = Vector3.one * cakeScale;
		cake.Show ();
		cake.button.box.gameObject.SetActive (!cake.IsAlreadyShown () && Manager<StrawberryRecipesManager>.Get ().RecipeIsDoable (cake.GetIngredients ()));
	}

	/// <summary>The cake goes back to the recipes manager, so it outlives this recipe.</summary>
	public void DetachCake ()
	{
		cake.button.box.gameObject.SetActive (false);
		cake.transform.parent = Manager<StrawberryRecipesManager>.Get ().transform;
		cake = null;
	}

	public void FillIngredients ()
	{
		UICake.Ingredient[] ingredients = cake.GetIngredients ();
		for (int i = 0; i < ingredientIcons.Length; ++i)
		{
			bool used = i < ingredients.Length;
			ingredientIcons[i].gameObject.SetActive (used);
			ingredientTexts[i].gameObject.SetActive (used);
			if (used)
			{
				ingredientIcons[i].sprite = Manager<UIDatas>.Get ().GetFruitSprite (ingredients[i].type);
				ingredientTexts[i].text = StrawberryPersistentData.Instance.GetFruitQuantity (ingredients[i].type) + "/" + ingredients[i].count;
			}
		}
	}

	public void SetGlowVisiblity (bool visible)
	{
		glow.SetActive (visible);
	}

	public void SetFruitButtonState (bool enabled)
	{
		fruitButton.State = enabled ? UIButton.StateType.Auto : UIButton.StateType.Disabled;
	}

	public void SetBranchesVisibility (bool visible)
	{
		if (visible && !branchesVisible)
		{
			Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayRecipeBranches ();
		}
		branchesVisible = visible;
	}

	public Vector3 GetBranchesScale ()
	{
		return branches.localScale;
	}

	/// <summary>ratio: the distance from the middle in spacings (0 keeps the buttons whole).</summary>
	public void CenterButtonsInScreen (float ratio, float localX)
	{
		buttons.localScale = buttonsScale * (1f - Mathf.Clamp01 (ratio));
	}

	private void Update ()
	{
		branchesAmount = Mathf.MoveTowards (branchesAmount, branchesVisible ? 1f : 0f, TimeManager.Instance.MasterSource.DeltaTime / kBranchesTime);
		branches.localScale = branchesScale * branchesAmount;
	}

	private void Signal_OnFruitButtonRelease (UIButton button)
	{
		UICake.Ingredient[] ingredients = cake.GetIngredients ();
		FruitType wanted = ingredients[0].type;
		for (int i = ingredients.Length - 1; i >= 0; --i)
		{
			if (StrawberryPersistentData.Instance.GetFruitQuantity (ingredients[i].type) < ingredients[i].count)
			{
				wanted = ingredients[i].type;
			}
		}
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick ();
		Manager<UIManager>.Get ().GetComponentsInChildren<UIShopPage> (true)[0].wantedFruitType = wanted;
		Manager<UIDatas>.Get ().wantedShopPage = UIShopPage.ShopType.Fruit;
		Manager<UIManager>.Get ().GoToPage ("ShopPage");
	}
}
