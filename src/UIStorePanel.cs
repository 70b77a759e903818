/*
 * Unity component for a store panel. On Start it fills the title and the optional description with
 * localized strings, then places every particle system under graphicsAnchor one sorting step
 * behind the title sprite and plays it. Its more-games handler ignores presses while UI input is
 * locked; otherwise it plays a click sound and calls MCUtilsBindings.ShowMoreGames.
 */
using UnityEngine;

public class UIStorePanel : MonoBehaviour 
{
	public UITextField tfTitle;
	public UITextField tfDescription;
	public SpriteRenderer BerryRushTitle;

	public Transform rays;
	public Transform graphicsAnchor;
	
	public void FillPanel()
	{
		Debug.Log("********* UIStorePanel *** FillPanel "+ StrawberryDataLoader.Instance.GetLocaleString("web_get_now") + " "+StrawberryDataLoader.CurrentLanguage);
		// Unlike tfDescription, tfTitle has no null check, so it must be assigned.
		tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString("web_get_now");
		if(tfDescription != null)
		{
			tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("web_mobile_version");
		}
	}

	
	private void Start()
	{
		FillPanel();

		ParticleSystem[] ps = graphicsAnchor.GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i<ps.Length;i++)
		{
			// For example, a title at sorting order 10 gives each particle system order 9, which
			// draws it behind the title.
			ps[i].renderer.sortingOrder = BerryRushTitle.sortingOrder-1;
			ps[i].Play();
		}
	}

	
	private void Signal_OnNorronorButtonRelease(UIButton button) 
	{
		// Returning early here means a locked UI gets neither the click sound nor the more-games
		// call.
		if (Manager<UIRoot>.Get().IsInputLocked()) return;
		
		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();

		MCUtilsBindings.ShowMoreGames();
	}
	
	
	private void Signal_AndroidButtonRelease(UIButton button) 
	{
		
	}
	
	
	private void Signal_AmazonButtonRelease(UIButton button) 
	{
		
	}
	
	
	private void Signal_IOSButtonRelease(UIButton button) 
	{
		
	}
	
	
	private void Signal_WP8ButtonRelease(UIButton button) 
	{
		
	}
}
