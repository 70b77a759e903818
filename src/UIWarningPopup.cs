/*
 * Confirmation popup. Awake finds the OK button and warning text by child path and sets the
 * localized warning. Each confirm handler leaves the running game, and most follow the same steps:
 * unload a loaded single-recipe cake, remove a stacked MissionsPopup, and disable the in-game
 * mission panels in one case. They then quit the game, pop two popups, and go to a page or
 * restart. Resume and the Android back button only clear the OK button's listeners and pop one
 * popup.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIWarningPopup")]
public class UIWarningPopup : MonoBehaviour 
{
	protected UIButton okButton;

	private void Awake()
	{
		// Both lookups need the children PopupElements/OkButton and PopupElements/WarningText. If
		// one is missing, FindChild returns null and the .gameObject access throws.
		okButton = transform.FindChild("PopupElements/OkButton").gameObject.GetComponent<UIButton>();
		UITextField warningText = transform.FindChild("PopupElements/WarningText").gameObject.GetComponent<UITextField>();
        warningText.text = StrawberryDataLoader.Instance.GetLocaleString("popup_areyousure");
	}

	
	private void Signal_OnResumeButtonRelease(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		// Removes every listener from the OK button's release event before popping, so none of
		// them fire until something adds them again.
		okButton.onReleaseEvent.RemoveAllTargets();
		Manager<UIManager>.Get().PopPopup();
	}
	
	
	/// <summary>
	/// The navigation handlers differ only in the page name passed to GoToPage, and the in-app one
	/// also sets a category.
	/// </summary>
	private void Signal_OnGoToShop(UIButton button)
	{
		if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
		{
			Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
		}
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		// The flag is read before the removal so that the panel check below still knows a missions
		// popup was there after it has left the stack.
		bool hasMissionsPopup = Manager<UIManager>.Get().IsPopupInStack("MissionsPopup");
		if(hasMissionsPopup)
		{
			Manager<UIManager>.Get().RemovePopupFromStack("MissionsPopup");
		}
		// Panels are disabled only if they should be active and a NotifySaveMe popup is stacked or
		// a missions popup was. For example, ShouldBeActive true, no NotifySaveMe and a missions
		// popup present runs DisableAll.
		if(UIRoot.Instance.ingameMissionPanels.ShouldBeActive())
		{
			if(Manager<UIManager>.Get().IsPopupInStack("NotifySaveMe") || hasMissionsPopup)
			{
				UIRoot.Instance.ingameMissionPanels.DisableAll();
			}
		}

		// QuitGame runs before the two PopPopup calls, and both pops happen before the page
		// change.
		Manager<StrawberryGame>.Get().QuitGame();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().GoToPage("ShopPage");
		// This dereferences button, so, unlike the resume handler, calling it with a null button,
		// as the back button does for resume, would throw.
		button.onReleaseEvent.RemoveAllTargets();
	}
	
	
	private void Signal_OnGoToStartPage(UIButton button)
	{
		if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
		{
			Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
		}
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		bool hasMissionsPopup = Manager<UIManager>.Get().IsPopupInStack("MissionsPopup");
		if(hasMissionsPopup)
		{
			Manager<UIManager>.Get().RemovePopupFromStack("MissionsPopup");
		}
		if(UIRoot.Instance.ingameMissionPanels.ShouldBeActive())
		{
			if(Manager<UIManager>.Get().IsPopupInStack("NotifySaveMe") || hasMissionsPopup)
			{
				UIRoot.Instance.ingameMissionPanels.DisableAll();
			}
		}
		Manager<StrawberryGame>.Get().QuitGame();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().GoToPage("StartPage");
		button.onReleaseEvent.RemoveAllTargets();
	}

	private void Signal_OnGoToCategoriesPage(UIButton button)
	{
		if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
		{
			Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
		}
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		bool hasMissionsPopup = Manager<UIManager>.Get().IsPopupInStack("MissionsPopup");
		if(hasMissionsPopup)
		{
			Manager<UIManager>.Get().RemovePopupFromStack("MissionsPopup");
		}
		if(UIRoot.Instance.ingameMissionPanels.ShouldBeActive())
		{
			if(Manager<UIManager>.Get().IsPopupInStack("NotifySaveMe") || hasMissionsPopup)
			{
				UIRoot.Instance.ingameMissionPanels.DisableAll();
			}
		}
		Manager<StrawberryGame>.Get().QuitGame();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().GoToPage("CookCategoriesPage");
		button.onReleaseEvent.RemoveAllTargets();
	}

	private void Signal_OnGoToInStickerBookPage(UIButton button)
	{
		if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
		{
			Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
		}
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		bool hasMissionsPopup = Manager<UIManager>.Get().IsPopupInStack("MissionsPopup");
		if(hasMissionsPopup)
		{
			Manager<UIManager>.Get().RemovePopupFromStack("MissionsPopup");
		}
		if(UIRoot.Instance.ingameMissionPanels.ShouldBeActive())
		{
			if(Manager<UIManager>.Get().IsPopupInStack("NotifySaveMe") || hasMissionsPopup)
			{
				UIRoot.Instance.ingameMissionPanels.DisableAll();
			}
		}
		Manager<StrawberryGame>.Get().QuitGame();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().GoToPage("StickerBookPage");
		button.onReleaseEvent.RemoveAllTargets();
	}

	private void Signal_OnGoToInAppPage(UIButton button)
	{
		if(Manager<StrawberryRecipesManager>.Get().GetSingleRecipe() != null)
		{
			Manager<StrawberryRecipesManager>.Get().UnloadSingleCake();
		}
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		bool hasMissionsPopup = Manager<UIManager>.Get().IsPopupInStack("MissionsPopup");
		if(hasMissionsPopup)
		{
			Manager<UIManager>.Get().RemovePopupFromStack("MissionsPopup");
		}
		if(UIRoot.Instance.ingameMissionPanels.ShouldBeActive())
		{
			if(Manager<UIManager>.Get().IsPopupInStack("NotifySaveMe") || hasMissionsPopup)
			{
				UIRoot.Instance.ingameMissionPanels.DisableAll();
			}
		}
		Manager<StrawberryGame>.Get().QuitGame();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().GoToPage("InAppPage");
		// Runs after GoToPage and sets the first UIInAppPage under the UI manager to the
		// Characters category.
		Manager<UIManager>.Get().GetComponentInChildren<UIInAppPage>().currentCategory = UIInAppPage.InAppCategories.Characters;
		button.onReleaseEvent.RemoveAllTargets();
	}
	
	/// <summary>
	/// Unlike the navigation handlers, this does not unload a single-recipe cake, and it ends with
	/// StartGame(false) instead of a page change.
	/// </summary>
	private void Signal_OnRestartGame(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		bool hasMissionsPopup = Manager<UIManager>.Get().IsPopupInStack("MissionsPopup");
		if(hasMissionsPopup)
		{
			Manager<UIManager>.Get().RemovePopupFromStack("MissionsPopup");
		}
		if(UIRoot.Instance.ingameMissionPanels.ShouldBeActive())
		{
			if(Manager<UIManager>.Get().IsPopupInStack("NotifySaveMe") || hasMissionsPopup)
			{
				UIRoot.Instance.ingameMissionPanels.DisableAll();
			}
		}
		Manager<StrawberryGame>.Get().QuitGame();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().PopPopup();
		Manager<StrawberryGame>.Get().StartGame(false);
		button.onReleaseEvent.RemoveAllTargets();
	}
	
	/// <summary>
	/// Skips both the cake unload and the missions cleanup, going straight to quit, two pops and
	/// StartGame(false).
	/// </summary>
	private void Signal_OnRestartCake(UIButton button)
	{
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
		Manager<StrawberryGame>.Get().QuitGame();
		Manager<UIManager>.Get().PopPopup();
		Manager<UIManager>.Get().PopPopup();
		Manager<StrawberryGame>.Get().StartGame(false);
		button.onReleaseEvent.RemoveAllTargets();
	}
	
	void OnAndroidBackButtonRelease() 
	{
		// Back maps to resume, the only handler here that never reads its button.
		Signal_OnResumeButtonRelease(null);
	}
}
