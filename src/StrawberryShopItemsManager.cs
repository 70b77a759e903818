using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TorroVex.Shop;

/// <summary>
/// The shop: the registry of the shop item objects, the selected dress (with its fruit's character and
/// unlock), puppy skin and fruit box, buying them with coins and equipping them. On entering the shop it
/// clones one character, puppy skin and fruit box per fruit (in ShopUtils' fruit order) for the
/// scrollers; on leaving it destroys them and unloads the assets.
/// </summary>
[AddComponentMenu("TorroVex/Shop/StrawberryShopItemsManager")]
public class StrawberryShopItemsManager : Manager<StrawberryShopItemsManager>
{
	/// <summary>How an item of a type stands in the shop (PlaceInShop) and in a scroller (AttachToScroller).</summary>
	[Serializable]
	public class ShopDataPerItemType
	{
		public Vector3 shopViewportPosition;
		public Vector3 shopEulerRotation;
		public float shopScaleFactor = 1.0f;
		public Vector3 scrollerPositionOffset;
		public Vector3 scrollerEulerRotation;
		public float scrollerScaleFactor = 1.0f;
		public float extraScalingInScroller;
	}

	/// <summary>The offer after a run: the first dress or character that the coins buy now, shown once per item.</summary>
	public class ItemAfterReward
	{
		private IShopItem item;
		private string shownId;

		public bool IsValidAndBuyable ()
		{
			item = Instance.GetAffordableItem ();
			return item != null && item.id != shownId;
		}

		public string GetTitle ()
		{
			return StrawberryDataLoader.Instance.GetLocaleString ("popup_cookenforcing_congratulation" + UnityEngine.Random.Range (1, 5));
		}

		public string GetDescription ()
		{
			return StrawberryDataLoader.Instance.GetLocaleString (item.fruitType.ToString ().ToLower () + "_char");
		}

		public void OnShow ()
		{
			shownId = item.id;
		}
	}

	/// <summary>One per ItemType, in its order.</summary>
	public ShopDataPerItemType[] shopDataPerItemType = { new ShopDataPerItemType (), new ShopDataPerItemType (), new ShopDataPerItemType (), new ShopDataPerItemType () };

	/// <summary>The "all characters" card: big in the shop, small in the characters scroller.</summary>
	public Transform allCharsBig;
	public Transform allCharsSmall;

	[NonSerialized]
	public ItemAfterReward itemToShowAfterReward = new ItemAfterReward ();

	protected IntrusiveList<StrawberryShopItem> shopItems = new IntrusiveList<StrawberryShopItem> ();

	protected List<StrawberryDress> characters = new List<StrawberryDress> ();
	protected List<StrawberryPuppySkin> puppies = new List<StrawberryPuppySkin> ();
	protected List<StrawberryFruitBox> boxes = new List<StrawberryFruitBox> ();

	protected Dress selectedDress;
	/// <summary>Below zero the puppy skin follows the selected dress's fruit.</summary>
	protected int puppyIndex = -1;
	protected int boxIndex;

	protected int runningCoroutines;
	protected bool unloadingAssets;

	public static StrawberryShopItemsManager Instance
	{
		get { return Get (); }
	}

	private static T GetItem<T> (FruitType fruitType, ItemType type) where T : class, IShopItem
	{
		return StrawberryDataLoader.Instance.GetItemFromFruitype (fruitType, type) as T;
	}

	/// <summary>The fruit's dresses, its first one (the one its unlock gives) first.</summary>
	private static List<Dress> GetDresses (FruitType fruitType)
	{
		return StrawberryDataLoader.Instance.GetItemsFromFruitype (fruitType, ItemType.Dress).ConvertAll (item => (Dress)item);
	}

	/// <summary>Every dress, in fruit order.</summary>
	private static List<Dress> GetAllDresses ()
	{
		List<Dress> dresses = new List<Dress> ();
		for (int i = 0, n = ShopUtils.GetFruitsCount (); i < n; i++)
		{
			dresses.AddRange (GetDresses (ShopUtils.GetFruitTypeByIndex (i)));
		}
		return dresses;
	}

	/// <summary>The fruit's dress to show: the equipped one, else an owned one, else its first.</summary>
	private static Dress GetDressForFruit (FruitType fruitType)
	{
		List<Dress> dresses = GetDresses (fruitType);
		return dresses.Find (dress => dress.equipped) ?? dresses.Find (dress => dress.owned) ?? dresses[0];
	}

	/// <summary>The equipped dress, else the first one of an unlocked fruit, else the first one.</summary>
	private Dress GetEquippedDress ()
	{
		List<Dress> dresses = GetAllDresses ();
		return dresses.Find (dress => dress.equipped) ?? dresses.Find (dress => IsFruitUnlocked (dress.fruitType)) ?? dresses[0];
	}

	private static void UnequipOthers (IShopItem item)
	{
		for (int i = 0, n = ShopUtils.GetFruitsCount (); i < n; i++)
		{
			foreach (IShopItem other in StrawberryDataLoader.Instance.GetItemsFromFruitype (ShopUtils.GetFruitTypeByIndex (i), item.type))
			{
				if (other != item && other.equipped)
				{
					other.Unequip ();
				}
			}
		}
	}

	/// <summary>Pays the item's price with the player's coins; false, with nothing bought, when they are short.</summary>
	private static bool BuyWithCoins (IShopItem item)
	{
		StrawberryPersistentData persistentData = StrawberryPersistentData.Instance;
		int coins = persistentData.GetTotalCoins ();
		if (coins < item.price)
		{
			return false;
		}
		item.Buy (ref coins);
		persistentData.SetTotalCoins (coins);
		return true;
	}

	private IShopItem GetAffordableItem ()
	{
		int coins = StrawberryPersistentData.Instance.GetTotalCoins ();
		for (int i = 0, n = ShopUtils.GetFruitsCount (); i < n; i++)
		{
			FruitType fruitType = ShopUtils.GetFruitTypeByIndex (i);
			UnlockFruit unlockFruit = GetItem<UnlockFruit> (fruitType, ItemType.UnlockFruit);
			IShopItem item = unlockFruit.unlocked ? (IShopItem)GetDresses (fruitType).Find (dress => !dress.owned)
				: (unlockFruit.comingSoon || !unlockFruit.buyable ? null : unlockFruit);
			if (null != item && item.price <= coins)
			{
				return item;
			}
		}
		return null;
	}

	#region Registry
	public void AddShopItem (StrawberryShopItem item)
	{
		// Puppy skins and fruit boxes of the scene are known by their fruit.
		if (string.IsNullOrEmpty (item.id) && ItemType.PuppySkin == item.type)
		{
			item.id = StrawberryDataLoader.Instance.GetItemFromFruitype (item.GetComponent<StrawberryPuppySkin> ().fruitType, item.type).id;
		}
		else if (string.IsNullOrEmpty (item.id) && ItemType.FruitBox == item.type)
		{
			StrawberryFruitBox box = item.GetComponent<StrawberryFruitBox> ();
			box.boxData = GetItem<FruitBox> (box.fruitType, item.type);
			item.id = box.boxData.id;
		}
		shopItems.Add (item);
	}

	public void RemoveShopItem (StrawberryShopItem item)
	{
		shopItems.Remove (item);
	}

	/// <summary>The first registered item with the id (the scene's own comes before its clones).</summary>
	public bool TryGetShopItem (string id, out StrawberryShopItem item)
	{
		foreach (StrawberryShopItem shopItem in shopItems)
		{
			if (shopItem.id == id)
			{
				item = shopItem;
				return true;
			}
		}
		item = null;
		return false;
	}

	public ShopDataPerItemType GetShopDataByItemType (ItemType type)
	{
		return shopDataPerItemType[(int)type];
	}
	#endregion

	#region Entering and leaving the shop
	public void OnEnterShop ()
	{
		for (int i = 0, n = ShopUtils.GetFruitsCount (); i < n; i++)
		{
			FruitType fruitType = ShopUtils.GetFruitTypeByIndex (i);
			GetItem<PuppySkin> (fruitType, ItemType.PuppySkin).OnEnterShop ();
			GetItem<FruitBox> (fruitType, ItemType.FruitBox).OnEnterShop ();
			GetItem<UnlockFruit> (fruitType, ItemType.UnlockFruit).OnEnterShop ();
		}
		SetIndicesToSelectedFruit ();
		StartCoroutine (LoadShopItems ());
	}

	/// <summary>Saves what was equipped in the shop and unloads the shop's items.</summary>
	public void OnExitShop ()
	{
		StrawberryDataLoader.Instance.SaveData ();
		StartCoroutine (UnloadShopItems ());
	}

	private StrawberryShopItem CloneShopItem (IShopItem item)
	{
		StrawberryShopItem original;
		TryGetShopItem (item.id, out original);
		StrawberryShopItem clone = original.Clone ();
		clone.gameObject.SetActive (false);
		return clone;
	}

	private IEnumerator LoadShopItems ()
	{
		++runningCoroutines;
		while (unloadingAssets)
		{
			yield return null;
		}
		FruitType selectedFruit = GetSelectedCharacterFruit ();
		for (int i = 0, n = ShopUtils.GetFruitsCount (); i < n; i++)
		{
			FruitType fruitType = ShopUtils.GetFruitTypeByIndex (i);
			characters.Add (CloneShopItem (fruitType == selectedFruit ? GetSelectedDress () : GetDressForFruit (fruitType)).GetComponent<StrawberryDress> ());
			puppies.Add (CloneShopItem (GetItem<PuppySkin> (fruitType, ItemType.PuppySkin)).GetComponent<StrawberryPuppySkin> ());
			FruitBox boxData = GetItem<FruitBox> (fruitType, ItemType.FruitBox);
			StrawberryFruitBox box = CloneShopItem (boxData).GetComponent<StrawberryFruitBox> ();
			box.boxData = boxData;
			boxes.Add (box);
		}
		--runningCoroutines;
	}

	private IEnumerator UnloadShopItems ()
	{
		unloadingAssets = true;
		DestroyAll (characters);
		DestroyAll (puppies);
		DestroyAll (boxes);
		yield return Resources.UnloadUnusedAssets ();
		unloadingAssets = false;
	}

	private static void DestroyAll<T> (List<T> list) where T : Component
	{
		foreach (T item in list)
		{
			if (null != item)
			{
				Destroy (item.gameObject);
			}
		}
		list.Clear ();
	}

	public bool InCoroutines ()
	{
		return runningCoroutines > 0;
	}

	public bool IsUnloadingAssets ()
	{
		return unloadingAssets;
	}
	#endregion

	#region Dresses and characters
	public Dress GetSelectedDress ()
	{
		if (null == selectedDress)
		{
			selectedDress = GetEquippedDress ();
		}
		return selectedDress;
	}

	public FruitType GetSelectedCharacterFruit ()
	{
		return GetSelectedDress ().fruitType;
	}

	/// <summary>The selected fruit's next or previous dress, round its list.</summary>
	private Dress StepDress (int step)
	{
		List<Dress> dresses = GetDresses (GetSelectedCharacterFruit ());
		selectedDress = dresses[(dresses.IndexOf (GetSelectedDress ()) + step + dresses.Count) % dresses.Count];
		return selectedDress;
	}

	public Dress GetNextDress ()
	{
		return StepDress (1);
	}

	public Dress GetPrevDress ()
	{
		return StepDress (-1);
	}

	public void CharacterChanged (int index)
	{
		selectedDress = GetDressForFruit (ShopUtils.GetFruitTypeByIndex (index));
	}

	public List<StrawberryDress> GetCaractersList ()
	{
		return characters;
	}

	public StrawberryDress GetSelectedCharacter ()
	{
		return characters[ShopUtils.GetIndexFromFruitType (GetSelectedCharacterFruit ())];
	}

	/// <summary>
	/// Puts the copy of the player's dress (tagged "PlayerDressUI") in its fruit's place in the characters
	/// list, destroying the character that was there (the shown one when the dress is of its fruit).
	/// </summary>
	public void UpdateCharactersList (StrawberryDress shownCharacter)
	{
		GameObject holder = GameObject.FindGameObjectWithTag ("PlayerDressUI");
		holder.tag = "Untagged";
		StrawberryDress dress = holder.GetComponent<StrawberryDress> ();
		int index = ShopUtils.GetIndexFromFruitType (dress.fruitType);
		DestroyImmediate (characters[index].gameObject);
		characters[index] = dress;
	}

	/// <summary>The selected fruit's dress goes back to the one it had (the selected fruit is unlocked).</summary>
	public void ResetShopToLastSelectedDress ()
	{
		selectedDress = GetDressForFruit (GetSelectedCharacterFruit ());
	}

	/// <summary>The selection goes back to the equipped dress and its fruit.</summary>
	public void ResetShopToLastSelectedFruit ()
	{
		selectedDress = GetEquippedDress ();
	}

	public void OnDressEquipped (Dress dress)
	{
		UnequipOthers (dress);
		selectedDress = dress;
	}

	/// <summary>Buys the selected dress, or while its fruit is locked the fruit's unlock (which gives its first dress).</summary>
	public void BuySelectedDress ()
	{
		if (BuyWithCoins (IsSelectedFruitUnlocked () ? (IShopItem)GetSelectedDress () : GetSelectedUnlockFruit ()))
		{
			StrawberryDataLoader.Instance.SaveData ();
		}
	}

	public Transform GetAllCharsBig ()
	{
		return allCharsBig;
	}

	public Transform GetAllCharsSmall ()
	{
		return allCharsSmall;
	}
	#endregion

	#region Fruits
	public UnlockFruit GetSelectedUnlockFruit ()
	{
		return GetItem<UnlockFruit> (GetSelectedCharacterFruit (), ItemType.UnlockFruit);
	}

	public bool IsFruitUnlocked (FruitType fruitType)
	{
		return GetItem<UnlockFruit> (fruitType, ItemType.UnlockFruit).unlocked;
	}

	public bool IsFruitComingSoon (FruitType fruitType)
	{
		return GetItem<UnlockFruit> (fruitType, ItemType.UnlockFruit).comingSoon;
	}

	public bool IsSelectedFruitUnlocked ()
	{
		return GetSelectedUnlockFruit ().unlocked;
	}

	public int GetUnlockPrice ()
	{
		return GetSelectedUnlockFruit ().price;
	}

	/// <summary>The fruit's puppy skin and fruit box are unlocked: new in the next shop.</summary>
	public void OnUnlockFruit (FruitType fruitType)
	{
		IShopItem skin = GetItem<PuppySkin> (fruitType, ItemType.PuppySkin);
		IShopItem box = GetItem<FruitBox> (fruitType, ItemType.FruitBox);
		if (skin.locked)
		{
			skin.Unlock ();
		}
		if (box.locked)
		{
			box.Unlock ();
		}
	}

	public FruitType GetRandomUnlockedFruit ()
	{
		List<FruitType> unlocked = new List<FruitType> ();
		for (int i = 0, n = ShopUtils.GetFruitsCount (); i < n; i++)
		{
			FruitType fruitType = ShopUtils.GetFruitTypeByIndex (i);
			if (IsFruitUnlocked (fruitType))
			{
				unlocked.Add (fruitType);
			}
		}
		return unlocked[UnityEngine.Random.Range (0, unlocked.Count)];
	}

	/// <summary>The puppy skin and fruit box follow the selected dress's fruit.</summary>
	public void SetIndicesToSelectedFruit ()
	{
		puppyIndex = boxIndex = ShopUtils.GetIndexFromFruitType (GetSelectedCharacterFruit ());
	}

	/// <summary>
	/// Fills the array (one entry per fruit, in fruit order) with the items of the type that are new since
	/// their fruit was unlocked; null elsewhere.
	/// </summary>
	public void GetUnlockedItemsByType (ItemType type, ref IShopItem[] items)
	{
		for (int i = 0; i < items.Length; i++)
		{
			IShopItem item = StrawberryDataLoader.Instance.GetItemFromFruitype (ShopUtils.GetFruitTypeByIndex (i), type);
			items[i] = item.isNew && !item.locked ? item : null;
		}
	}

	/// <summary>Strawberry's items come with the game: they never count as new.</summary>
	private static int GetNewItemsNumber (ItemType type)
	{
		int count = 0;
		for (int i = 0, n = ShopUtils.GetFruitsCount (); i < n; i++)
		{
			IShopItem item = StrawberryDataLoader.Instance.GetItemFromFruitype (ShopUtils.GetFruitTypeByIndex (i), type);
			if (item.isNew && !item.locked && FruitType.Strawberry != item.fruitType)
			{
				count++;
			}
		}
		return count;
	}
	#endregion

	#region Puppy skins
	public int GetPuppySkinIndex ()
	{
		return puppyIndex < 0 ? ShopUtils.GetIndexFromFruitType (GetSelectedCharacterFruit ()) : puppyIndex;
	}

	public PuppySkin GetSelectedPuppySkin ()
	{
		return GetItem<PuppySkin> (ShopUtils.GetFruitTypeByIndex (GetPuppySkinIndex ()), ItemType.PuppySkin);
	}

	public void PuppyChanged (int index)
	{
		puppyIndex = index;
	}

	public List<StrawberryPuppySkin> GetPuppiesList ()
	{
		return puppies;
	}

	public StrawberryPuppySkin GetSelectedPuppy ()
	{
		return puppies[GetPuppySkinIndex ()];
	}

	public int GetNewPuppiesNumber ()
	{
		return GetNewItemsNumber (ItemType.PuppySkin);
	}

	/// <summary>The puppy goes with the selected dress's fruit; its skin is equipped when owned.</summary>
	public void UpdateSelPuppySkinFromDress ()
	{
		puppyIndex = ShopUtils.GetIndexFromFruitType (GetSelectedCharacterFruit ());
		PuppySkin skin = GetSelectedPuppySkin ();
		if (skin.owned && !skin.equipped)
		{
			skin.Equip ();
			UnequipOthers (skin);
		}
	}

	public void BuySelectedPuppySkin ()
	{
		PuppySkin skin = GetSelectedPuppySkin ();
		if (BuyWithCoins (skin))
		{
			UnequipOthers (skin);
			StrawberryDataLoader.Instance.SaveData ();
		}
	}
	#endregion

	#region Fruit boxes
	public List<StrawberryFruitBox> GetFruitBoxes ()
	{
		return boxes;
	}

	public void BoxChanged (int index)
	{
		boxIndex = index;
	}

	public StrawberryFruitBox GetSelectedFruitBox ()
	{
		return boxes[boxIndex];
	}

	public FruitBox GetSelectedBox ()
	{
		return GetItem<FruitBox> (ShopUtils.GetFruitTypeByIndex (boxIndex), ItemType.FruitBox);
	}

	public int GetNewBoxesNumber ()
	{
		return GetNewItemsNumber (ItemType.FruitBox);
	}

	/// <summary>The box's fruits are added to the player's.</summary>
	public void BuySelectedFruitBox (StrawberryFruitBox box)
	{
		FruitBox boxData = box.boxData;
		if (BuyWithCoins (boxData))
		{
			StrawberryPersistentData persistentData = StrawberryPersistentData.Instance;
			persistentData.SetFruitQuantity (boxData.fruitType, persistentData.GetFruitQuantity (boxData.fruitType) + boxData.quantity);
			StrawberryDataLoader.Instance.SaveData ();
		}
	}
	#endregion
}
