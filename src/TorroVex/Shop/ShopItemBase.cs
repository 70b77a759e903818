using UnityEngine;
using System;
using DALTETEC.XML;
using DALTETEC.Core;

namespace TorroVex.Shop
{
	public class ShopItemBase : IShopItem, IComparable
	{
		public string		id { get; internal set; }

		public ItemType		type { get; internal set; }

		public FruitType	fruitType { get; internal set; }

		public CurrencyType	currencyType { get; internal set; }

		public int			price { get; internal set; }

		public bool			owned { get; internal set; }

		public bool			consumable { get { return ShopUtils.IsItemConsumable(type); } }

		public bool			equipped { get; internal set; }

		public bool			equippable { get { return ShopUtils.IsItemEquippable(type); } }

		public bool			locked { get; internal set; }

		public bool			isNew { get; internal set; }


		internal virtual void ReadFromXml(XMLNode xmlNode)
		{
			id			= xmlNode.GetAttributeAsString("id");

			fruitType	= ShopUtils.ParseFruitType(xmlNode.GetAttributeAsString("fruitType", string.Empty));

			currencyType = ShopUtils.ParseCurrencyType( xmlNode.GetAttributeAsString("currencyType", string.Empty) );

			price		= xmlNode.GetAttributeAsInt("price");

			owned		= false;

			equipped	= false;

			locked		= false;
		}
	
		public virtual void LoadData()
		{
			// With no saved state, puppy skins and fruit boxes start locked and everything else
			// starts with no flags.
			ItemState defaultItemState = ShopUtils.IsItemLockedAtStart(type) ? ItemState.Locked : ItemState.None;

			ItemState itemState = (ItemState)EncryptedPlayerPrefs.GetInt(id + "_state", (int)defaultItemState);

			locked		= ItemState.Locked == (itemState & ItemState.Locked);

			owned		= ItemState.Owned  == (itemState & ItemState.Owned);

			equipped	= ItemState.Equipped  == (itemState & ItemState.Equipped);

			// is new only if not locked at start; other it would always be new when launching app for first time
			isNew		= EncryptedPlayerPrefs.GetBool(id + "_isNew", !ShopUtils.IsItemLockedAtStart(type));
		}

		public virtual void ReloadData()
		{
			// we are overwriting data read from server with local db values
			// problem: server data is out-of-sync with local db
			// To fix this issue, we follow this rule: if an item was owned, then is owned, no matter what server or local db sai
			bool wasOwned = owned;

			LoadData();

			// Ownership only ever grows. If the item was owned before and the saved state lost it,
			// it is restored, and the rebuilt flags are written straight back.
			if(wasOwned && !owned)
			{
				owned = true;

				// refresh itemstate
				ItemState itemState = ItemState.None;

				if(locked) { itemState |= ItemState.Locked; }

				if(owned) { itemState |= ItemState.Owned; }

				if(equipped) { itemState |= ItemState.Equipped; }

				// force overwrite
				EncryptedPlayerPrefs.SetInt(id + "_state", (int)itemState);
			}
		}

		public virtual void SaveData(StreamedPersistentData syncData)
		{
			ItemState itemState = ItemState.None;

			if(locked) { itemState |= ItemState.Locked; }

			if(owned) { itemState |= ItemState.Owned; }

			if(equipped) { itemState |= ItemState.Equipped; }

			EncryptedPlayerPrefs.SetInt(id + "_state", (int)itemState);

			// The same state is also pushed to the sync data, while isNew stays local only.
			syncData.SetInt(id + "_state", (int)itemState);

			EncryptedPlayerPrefs.SetBool(id + "_isNew", isNew);
		}


		public virtual void Unlock()
		{
			locked = false;

			isNew = true; // it will be "is new" in the next shop
		}


		public virtual void Buy(ref int currency)
		{
			// reduce currency
			currency -= price;

			// if item is not consummable, set as owned
			if(!consumable)
			{
				owned = true;
			}
		}

		public virtual void Equip()
		{
			equipped = true;
		}

		public virtual void Unequip()
		{
			equipped = false;
		}


		public virtual void OnRemovedFromShop()
		{
			isNew = false;
		}


		/// <summary>
		/// Orders items by where their fruit sits in ShopUtils.fruitsOrder. A fruit missing from
		/// the list gets index -1 and sorts first. LoadFruitsOrder must have run before this, or
		/// fruitsOrder is null.
		/// </summary>
		public int CompareTo(object other)
		{
			int index0 = Array.IndexOf(ShopUtils.fruitsOrder, this.fruitType);
			int index1 = Array.IndexOf(ShopUtils.fruitsOrder, ((ShopItemBase)other).fruitType);

			return index0.CompareTo( index1 );
		}

		public static int CompareFruitTypes(FruitType t0, FruitType t1)
		{
			int index0 = Array.IndexOf(ShopUtils.fruitsOrder, t0);
			int index1 = Array.IndexOf(ShopUtils.fruitsOrder, t1);
			
			return index0.CompareTo( index1 );
		}

	}

}
