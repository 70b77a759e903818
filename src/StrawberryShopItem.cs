using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Add this component on your shop items
/// It will automatically manage the display of the item in several contexts: main menu, shops...
/// </summary>
[AddComponentMenu("TorroVex/Shop/StrawberryShopItem")]
public class StrawberryShopItem : IntrusiveListNode<StrawberryShopItem>
{
	public TorroVex.Shop.ItemType type;

	[System.NonSerialized]
	public string id = string.Empty;

	///////////////////////////////////////////
	// Private integration
	protected StrawberryShopItemsManager.ShopDataPerItemType	shopData;

	protected struct MaterialData
	{
		public bool		hasTexture;

		public bool		hasRimColor;

		public float	mipmapBias;

		public Color	rimColor;
	};

	// Shop setup
	protected bool															inShop				= false;

	protected Vector3														prevLocalPos;

	protected Quaternion													prevLocalRot;

	protected Vector3														prevLocalScale;

	protected UIScroller													scroller;

	protected int															indexInScroller		= -1;

	protected Renderer[]													renderers;

	/// <summary>
	/// Holds each shared material's original mip bias and rim color so the game look can be
	/// restored later. Because shared materials are changed, every object using them is affected
	/// until the values are restored.
	/// </summary>
	protected Dictionary<Material, MaterialData>							materialsData		= new Dictionary<Material, MaterialData>();

	/// <summary>
	/// The game look of every shared texture and material, taken the first time any item changes
	/// it, so an item set up while another one (or a material sharing its texture) is already in
	/// shop state still restores the true original values.
	/// </summary>
	protected static Dictionary<Texture, float>							gameMipmapBias		= new Dictionary<Texture, float>();

	protected static Dictionary<Material, Color>							gameRimColors		= new Dictionary<Material, Color>();
	/////////////////////////////////////////////

	#region IntegrationFunctions
	protected void SetupMaterialsForShop(bool changeLayer, bool willGoInScroller)
	{
		int uiLayer = LayerMask.NameToLayer("UI_DALTETEC");

		renderers = gameObject.GetComponentsInChildren<Renderer>(true);

		materialsData.Clear();

		foreach(Renderer renderer in renderers)
		{
			// Fruit boxes keep their materials as they are and only change layer.
			if(type != TorroVex.Shop.ItemType.FruitBox)
			{
				Material[] materials = renderer.sharedMaterials;

				foreach(Material material in materials)
				{
					// A material used by more than one renderer is recorded only once, so its true
					// original values are kept and not the ones already changed here.
					if(materialsData.ContainsKey(material)) { continue; }

					bool hasTexture = null != material.mainTexture;

					bool hasRimColor = material.HasProperty("_RimColor");

					if(hasTexture && !gameMipmapBias.ContainsKey(material.mainTexture)) { gameMipmapBias.Add(material.mainTexture, material.mainTexture.mipMapBias); }

					if(hasRimColor && !gameRimColors.ContainsKey(material)) { gameRimColors.Add(material, material.GetColor("_RimColor")); }

					materialsData.Add( material, new MaterialData { hasTexture = hasTexture, hasRimColor = hasRimColor, mipmapBias = hasTexture ? gameMipmapBias[material.mainTexture] : 0.0f, rimColor = hasRimColor ? gameRimColors[material] : Color.white } );

					if(hasTexture)
					{
						// A stronger negative bias in the scroller keeps small models sharp.
						material.mainTexture.mipMapBias = willGoInScroller ? -4.0f : -1.0f;
					}

					if(hasRimColor)
					{
						material.SetColor("_RimColor", Color.black);
					}
				}
			}

			if(changeLayer)
			{
				renderer.gameObject.layer = uiLayer;
			}
		}
	}

	protected void SetupMaterialsForShop(bool changeLayer)
	{
		SetupMaterialsForShop(changeLayer, false);
	}

	protected void SetupMaterialsForGame(bool resetMaterials)
	{
		// Nothing happens unless the item was set up for the shop; the cached data is cleared at
		// the end so a second call does nothing.
		if(renderers == null)
			return;

		foreach(Renderer renderer in renderers)
		{
			if(null == renderer)
				continue;
			
			renderer.gameObject.layer = 0;
		}

		if(resetMaterials)
		{
			foreach(KeyValuePair<Material, MaterialData> entry in materialsData)
			{
				if(null == entry.Key)
					continue;

				if(entry.Value.hasTexture && null != entry.Key.mainTexture)
				{
					entry.Key.mainTexture.mipMapBias = entry.Value.mipmapBias;
				}
				
				if(entry.Value.hasRimColor)
				{
					entry.Key.SetColor("_RimColor", entry.Value.rimColor);
				}
			}
		}

		materialsData.Clear();

		renderers = null;
	}

	protected void SetupMaterialsForGame()
	{
		SetupMaterialsForGame(true);
	}
	#endregion

	public float GetShopScaleFactor()
	{
		return shopData.shopScaleFactor;
	}

	public void SetupForStartScene()
	{
		SetupMaterialsForShop(false);
	}

	public bool IsSetuppedForStartScene()
	{
		return null != renderers && materialsData.Count > 0;
	}

	public void EndStartScene()
	{
		SetupMaterialsForGame();
	}

	public void PlaceInShop()
	{
		inShop = true;

		prevLocalPos = transform.localPosition;

		prevLocalRot = transform.localRotation;

		prevLocalScale = transform.localScale;

		SetupMaterialsForShop(true);

		transform.position = UIManager.Instance.UICamera.ViewportToWorldPoint(shopData.shopViewportPosition);

		transform.rotation = Quaternion.Euler(shopData.shopEulerRotation);

		Vector3 shopScale = prevLocalScale * shopData.shopScaleFactor;
		
		// Dresses skip the banner scaling, while every other type is scaled by the UI banner
		// factor.
		if(type != TorroVex.Shop.ItemType.Dress)
		{
			shopScale.Scale(UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.Banners));
		}
		
		transform.localScale = shopScale;

		Animator anim = gameObject.GetComponent<Animator>();

		if(null != anim)
		{
			anim.speed = 1.0f;
		}
	}

	public bool IsInShop()
	{
		return inShop;
	}

	public void RemoveFromShop(bool resetMaterials)
	{
		inShop = false;

		SetupMaterialsForGame(resetMaterials);

		transform.localPosition = prevLocalPos;

		transform.localRotation = prevLocalRot;

		transform.localScale = prevLocalScale;

        // tell the shop item data to change the "isNew" flag
        if(!string.IsNullOrEmpty(id) && null != StrawberryDataLoader.Instance)
        {
			// Throws if the id is not known to the data loader.
			StrawberryDataLoader.Instance.GetItemFromId(id).OnRemovedFromShop();
        }
	}

	public void RemoveFromShop()
	{
		RemoveFromShop(true);
	}

	public void AttachToScroller(UIScroller _scroller, int index)
	{
		scroller = _scroller;

		indexInScroller = index;

		prevLocalScale = transform.localScale;

		SetupMaterialsForShop(true, true);

		// Item number index is placed at index times snapSpace.x along the scroller, for example
		// index 3 with a snap space of 2 gives x = 6, at the vertical center of the scroll area.
		transform.position = scroller.transform.TransformPoint(new Vector3(indexInScroller * scroller.snapSpace.x, scroller.ScrollArea.center.y, 0.0f) + scroller.transform.InverseTransformDirection(shopData.scrollerPositionOffset));

		transform.rotation = Quaternion.Euler(shopData.scrollerEulerRotation);

		transform.localScale = prevLocalScale * shopData.scrollerScaleFactor;

		Animator anim = gameObject.GetComponent<Animator>();

		if(null != anim)
		{
			if(type == TorroVex.Shop.ItemType.Dress)
			{
				anim.Play(Animator.StringToHash("Base Layer.Idle Enter"), 0, 0.0f); // force initial "idle enter" anim
			}
			else
			{ 
				anim.SetLayerWeight(1, 0); // Disable look layer for shop fruits

				anim.Play(Animator.StringToHash("Base Layer.Idle"), 0, 0.0f); // force initial "idle" anim
			}

			// Animator won't update until the Animator game object is acctive.
			// When it is inactive the Animator component is disabled.
			// When the component is disabled calls on the Animator API work fine but they change a flag
			// which the Animator uses to ignore those calls in the next update.
			// Therefore, we should record and make a useless update in order to force reupdate of the flags.
			// Extra stuff needed when Animator cull type is set to based on render, because that component won't be updated.
			var	prevCullType = anim.cullingMode;

			anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;

			anim.StartRecording(1);

			anim.Update(0.0f);

			anim.StopRecording();

			anim.StartPlayback();

			anim.cullingMode = prevCullType;
		}

		scroller.AddElement(transform);
	}

	public bool IsInScroller()
	{
		return indexInScroller >= 0;
	}

	public int GetScrollerIndex()
	{
		return indexInScroller;
	}

	public void DetachFromScroller(bool resetMaterials)
	{
		transform.localScale = prevLocalScale;

		SetupMaterialsForGame(resetMaterials);

		indexInScroller = -1;

		Animator anim = gameObject.GetComponent<Animator>();

		if(null != anim)
		{
			anim.StopPlayback();
		}

		scroller = null;
	}

	public void DetachFromScroller()
	{
		DetachFromScroller(true);
	}

	public StrawberryShopItem Clone()
	{
		StrawberryShopItem result = (StrawberryShopItem) StrawberryShopItem.Instantiate(this);

		result.id = id;

		if(inShop)
		{
			result.inShop			= true;

			result.prevLocalPos		= prevLocalPos;

			result.prevLocalRot		= prevLocalRot;

			result.prevLocalScale	= prevLocalScale;

			result.renderers		= result.gameObject.GetComponentsInChildren<Renderer>(true);

			// The copy is put back to its pre-shop transform without restoring materials, because
			// the materials are shared and the original still relies on the shop settings.
			result.RemoveFromShop(false);
		}

		if(null != scroller)
		{
			result.scroller				= scroller;

			result.indexInScroller		= indexInScroller;

			result.prevLocalScale		= prevLocalScale;

			result.renderers			= result.gameObject.GetComponentsInChildren<Renderer>(true);

			result.DetachFromScroller(false);
		}

		return result;
	}

	private void Awake()
	{
		// Needs the items manager to exist before this component wakes.
		shopData = StrawberryShopItemsManager.Instance.GetShopDataByItemType(type);

		// Override item's shop data if it has a ShopItemDataOverride component
		ShopItemDataOverride shopDataOverride = gameObject.GetComponent<ShopItemDataOverride>();

		if(null != shopDataOverride)
		{
			shopData = shopDataOverride.dataOverride;
		}
	}

	private void Start()
	{
		StrawberryShopItemsManager.Instance.AddShopItem(this);
	}

	private void Update()
	{
		if(indexInScroller < 0)
		{
			return;
		}

		Vector3 scrollerSpace = scroller.transform.InverseTransformPoint(transform.position);

		// Grows items near the scroller's center: at x = 0 the scale is multiplied by (1 +
		// extraScalingInScroller), and from |x| of 1 or more it gets no extra.
		transform.localScale = prevLocalScale * shopData.scrollerScaleFactor * (1.0f + Mathf.Clamp01( 1 - Mathf.Abs(scrollerSpace.x) ) * shopData.extraScalingInScroller);
	}

	private void OnDestroy()
	{
		if(null != StrawberryShopItemsManager.Instance)
		{
			StrawberryShopItemsManager.Instance.RemoveShopItem(this);
		}

		// Restores the shared materials before shop removal, so RemoveFromShop and
		// DetachFromScroller find nothing left to reset.
		SetupMaterialsForGame( );

		if(inShop)
		{
			RemoveFromShop();
		}

		if(null != scroller)
		{
			DetachFromScroller();
		}
	}
}
