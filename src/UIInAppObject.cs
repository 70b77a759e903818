/*
 * One entry in the in-app purchase list. Awake finds child objects by fixed paths and caches them.
 * Setters then fill in text, price, icon and badges, so Awake must run before any setter. The
 * title and yellow description are looked up only for Premium entries; for other types they stay
 * null. SetInAppText therefore touches them only for Premium, and SetSpecialText checks them for
 * null.
 */
using UnityEngine;

public class UIInAppObject : MonoBehaviour
{
	public enum InAppButtonType{
		Premium,
		Character,
		Mistery,
		Small,
		Pack,
		SpecialPack,
		PuppyAndChar,
		Puppy
	};
	
	/// <summary>
	/// Set in the inspector; Awake reads it to decide whether the Premium-only children are looked
	/// up.
	/// </summary>
	public InAppButtonType buttonType;
	
	/// <summary>
	/// These are filled by Awake, not by the inspector.
	/// </summary>
	[System.NonSerialized]	public UIButton	buyButton;
	[System.NonSerialized]	public UITextField inAppCost;
	[System.NonSerialized]   public GameObject inAppCheck;
	
	public GameObject coinsIcon;
	public GameObject smallSaleTag;
	public GameObject bigSaleTag;
	
	//The UITextField with specific GameObject child:
	UITextField inAppDescription;
	UITextField inAppTitle;
	UITextField inAppDescriptionYellow;
	private SpriteRenderer boostIconRndr;
	
	void Awake()
	{
		inAppDescription = transform.FindChild("InAppTexts/InAppDescription").GetComponent<UITextField>();
		
		buyButton = transform.FindChild("ShopPopupButton").GetComponent<UIButton>(); 		//Necesary to add touch functions 
		inAppCost = buyButton.transform.FindChild("PriceText").GetComponent<UITextField>();
	
		inAppCheck = transform.FindChild("InAppCheck").gameObject;
		// The check mark starts hidden until something turns it on.
		inAppCheck.SetActive(false);			//Be carefull with disable the parent GameObject
		
		if(buttonType == InAppButtonType.Premium)
		{
			inAppTitle = transform.FindChild("InAppTitleText").GetComponent<UITextField>();
			
			inAppDescriptionYellow = transform.FindChild("InAppTexts/InAppDescriptionYellow").GetComponent<UITextField>();
		}
	}
	
	public void SetInAppDesc(string desc){
		inAppDescription.text = StrawberryDataLoader.Instance.GetLocaleString(desc);
		// Each text has a tfStroke child that is given the same string, so the outline matches the
		// fill.
		inAppDescription.transform.FindChild("tfStroke").GetComponent<UITextField>().text = inAppDescription.text;
		
		// Shows a placeholder price until SetInAppCost supplies the real one.
		inAppCost.text = "---";
	}
	public void SetInAppText(string title, string desc, string yellowDescr){
		SetInAppDesc(desc);
		if(buttonType == InAppButtonType.Premium)
		{
			inAppTitle.text = StrawberryDataLoader.Instance.GetLocaleString(title);
			inAppTitle.transform.FindChild("tfStroke").GetComponent<UITextField>().text = inAppTitle.text;
			
			inAppDescriptionYellow.text = StrawberryDataLoader.Instance.GetLocaleString(yellowDescr);
			inAppDescriptionYellow.transform.FindChild("tfStroke").GetComponent<UITextField>().text = inAppDescriptionYellow.text;
		}
	}

	public void SetInAppCost(string cost){
		inAppCost.text = cost;
	}

	public void SetInAppIcon(Sprite icon){
		// A scale of 1 keeps the icon at unit size.
		SetInAppIcon(icon,1);
	}
	
	public void SetSpecialText(){
		if(null != inAppTitle){
			inAppTitle.color = Color.yellow;
			inAppTitle.ApplyParameters();
		}
		if(null != inAppDescription){
			inAppDescription.color = Color.yellow;
			inAppDescription.ApplyParameters();
		}	
	}  
	
	public void SetInAppIcon(Sprite icon, float scaleFactor){
		SpriteRenderer rend = transform.FindChild("InAppIcon").GetComponent<SpriteRenderer>();
		rend.sprite = icon;
		// The scale is uniform; for example, 0.5 gives a local scale of (0.5, 0.5, 0.5).
		rend.transform.localScale = Vector3.one * scaleFactor;
	}
	
	public void SetInAppIconFromPrefab(GameObject iconPref, float scaleFactor){
		Transform iconTransform = transform.FindChild("InAppIcon");
		GameObject icon = Instantiate(iconPref) as GameObject;
		
		icon.transform.parent = iconTransform;
		icon.transform.localPosition = Vector3.zero;
		// The copy sits at InAppIcon's origin and keeps the prefab's own scale. Each call adds
		// another instance.
		icon.transform.localScale = iconPref.transform.localScale;
	}
	
	
	public void SetInAppIconFromPrefab(GameObject iconPref){
		SetInAppIconFromPrefab(iconPref,1);
	}
	public void SetBestValue(bool bestValue){
		transform.FindChild("BestValue/tfBestValue").GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("best_value");
		transform.FindChild("BestValue").gameObject.SetActive(bestValue);
	}
	
	public void SetComingSoon(bool isComingSoon)
	{
		// The price is only hidden here; passing false leaves it in its current state.
		if(inAppCost.gameObject.activeInHierarchy && isComingSoon)
		{
			inAppCost.gameObject.SetActive(false);
		}
		
		transform.FindChild("ComingSoon/tfComingSoon").GetComponent<UITextField>().text = StrawberryDataLoader.Instance.GetLocaleString("shop_coming_soon");
		transform.FindChild("ComingSoon").gameObject.SetActive(isComingSoon);
	}
	
	// On Release the user buys something
	void Signal_OnBuyInAppRelease( UIButton button ) {
		UIRoot.Instance.GetComponent<StrawberryInterfaceSounds>().PlayClick();
	}
}
