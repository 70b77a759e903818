using UnityEngine;

/// <summary>
/// The cook book categories (page "CookCategoriesPage"): a category button chooses the cook book and
/// opens it ("CookBookPage"). The first-time tutorial points at the cupcakes, the only one it lets be taken.
/// </summary>
[AddComponentMenu("TorroVex/UI/UICookCategoriesPage")]
public class UICookCategoriesPage : MonoBehaviour
{
	/// <summary>One button per cook book, in StrawberryRecipesManager.CookbookTypes order; their release goes to Signal_OnCategoryButtonRelease.</summary>
	public UIButton[] categoryButtons;
	public UIButton backButton;

	public Vector2 GetCupcakeButtonPosition ()
	{
		return categoryButtons[(int)StrawberryRecipesManager.CookbookTypes.CupCakes].transform.position;
	}

	private bool IsTutorialActive ()
	{
		StrawberryTutorialManager tm = Manager<StrawberryTutorialManager>.Get ();
		return tm.firstTimeTutorial && tm.cooklabTutorialActive;
	}

	private void OnShow (UIPage page)
	{
		StrawberryOmniataManager.Instance.TrackUiMenu (OmniataIds.Page_CookbookCategories);

		bool tutorial = IsTutorialActive ();
		for (int i = 0; i < categoryButtons.Length; ++i)
		{
			categoryButtons[i].State = tutorial && i != (int)StrawberryRecipesManager.CookbookTypes.CupCakes ? UIButton.StateType.Disabled : UIButton.StateType.Auto;
		}
		backButton.State = tutorial ? UIButton.StateType.Disabled : UIButton.StateType.Auto;
		if (tutorial)
		{
			Manager<StrawberryTutorialManager>.Get ().StartTutorialAction (StrawberryTutorialManager.TutorialActions.TapCookbookCategory);
		}
	}

	private void OnHide (UIPage page)
	{
		Manager<StrawberryTutorialManager>.Get ().RemoveTutorialElements ();
	}

	private void Signal_OnCategoryButtonRelease (UIButton button)
	{
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick ();
		Manager<StrawberryRecipesManager>.Get ().SetCurrentCookbookType ((StrawberryRecipesManager.CookbookTypes)System.Array.IndexOf (categoryButtons, button));
		UIManager.Instance.GoToPage ("CookBookPage");
	}

	private void Signal_OnBackButtonRelease (UIButton button)
	{
		Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ().PlayClick ();
		UIManager.Instance.GoToPage ("StartPage");
	}

	private void OnAndroidBackButtonRelease ()
	{
		if (backButton.State != UIButton.StateType.Disabled)
		{
			Signal_OnBackButtonRelease (backButton);
		}
		else
		{
			Manager<UIRoot>.Get ().Android_OpenQuitDialog ();
		}
	}
}
