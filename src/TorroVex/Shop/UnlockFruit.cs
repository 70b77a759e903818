using DALTETEC.Core;
using DALTETEC.XML;
using UnityEngine;

namespace TorroVex.Shop
{
	/// <summary>
	/// Time-locked (free or paid) unlock fruits shop item.
	/// </summary>
	public class UnlockFruit : ShopItemBase
	{
		/// <summary>
		/// This item becomes the newest.
		/// </summary>
		public bool isNewShopSession {
			get;
			protected set;
		}

		/// <summary>
		/// Initial fruit amount.
		/// </summary>
		public int firstAmount {
			get;
			internal set;
		}

		/// <summary>
		/// Initial dress name.
		/// </summary>
		public string firstDress {
			get;
			internal set;
		}

		/// <summary>
		/// Gets or sets the value indicating the fruit is unlocked.
		/// </summary>
		public bool unlocked {
			get;
			internal set;
		}

		/// <summary>
		/// Gets the coming soon.
		/// </summary>
		public bool comingSoon {
			get;
			internal set;
		}

		/// <summary>
		/// Gets the associated pack identifier.
		/// </summary>
		/// <value>The pack identifier.</value>
		public string packId {
			get;
			internal set;
		}

		/// <summary>
		/// This function is called when the player enters the shop.
		/// </summary>
		public void OnEnterShop ()
		{
			// Snapshot of isNew taken on entry, so the flag stays fixed for the rest of this shop
			// visit even if isNew changes.
			isNewShopSession = isNew;
		}

		/// <summary>
		/// Gets the fruit can be bought with real money.
		/// </summary>
		/// <value><c>true</c> if buyable; otherwise, <c>false</c>.</value>
		public bool buyable {
			get {
				// A price of zero or below means the unlock is free, possibly time-locked, rather
				// than sold for real money.
				return price > 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="TorroVex.Shop.UnlockFruit"/> has associated pack.
		/// </summary>
		/// <value><c>true</c> if has pack; otherwise, <c>false</c>.</value>
		public bool hasPack {
			get {
				// An absent "pack" attribute reads as an empty string, so both null and empty mean
				// no pack.
				return packId != null && packId.Length > 0;
			}
		}

		/// <summary>
		/// Gets the associated pack.
		/// </summary>
		/// <value>The pack.</value>
		public Pack pack
		{
			get {
				return StrawberryDataLoader.Instance.GetPack (packId);
			}
		}

		internal UnlockFruit ()
		{
			type = ItemType.UnlockFruit;
		}

		internal override void ReadFromXml (XMLNode xmlNode)
		{
			base.ReadFromXml (xmlNode);

			firstAmount = xmlNode.GetAttributeAsInt ("firstAmount");
			firstDress = xmlNode.GetAttributeAsString ("firstDress");
			// comingSoon defaults to false and packId to empty when the attribute is absent;
			// firstAmount and firstDress have no default given.
			comingSoon = xmlNode.GetAttributeAsBool ("comingSoon", false);
			packId = xmlNode.GetAttributeAsString ("pack", string.Empty);
		}

		protected void AddFirstAmount ()
		{
			StrawberryPersistentData persistentData = StrawberryPersistentData.Instance;
			if (persistentData != null)
				persistentData.SetFruitQuantity (fruitType, firstAmount);
		}

		public override void Buy (ref int currency)
		{
			base.Buy (ref currency);

			// dress stays null when the data loader is missing or the id is not found; the fruit
			// is then unlocked without a starting dress.
			Dress dress = null;

			StrawberryDataLoader dataLoader = StrawberryDataLoader.Instance;
			if (dataLoader != null)
				dress = dataLoader.GetDressFromId (firstDress);
            
			// An owned starting dress is only equipped; an unowned one is bought with the same
			// currency passed into this purchase.
			if (dress != null && dress.owned) {
				if (!dress.equipped)
					dress.Equip ();
			} else if (dress != null) {
				dress.Buy (ref currency);
			}

			AddFirstAmount ();

			unlocked = true;

			StrawberryShopItemsManager itemsManager = Manager <StrawberryShopItemsManager>.Get ();
			if (itemsManager != null)
				itemsManager.OnUnlockFruit (fruitType);

			// Records the most recently unlocked fruit type, overwriting any earlier one.
			EncryptedPlayerPrefs.SetInt ("fju", (int)fruitType);

			// set new tag
			int newDressFlags = EncryptedPlayerPrefs.GetInt ("ndf", 0);
			// One bit per fruit type in a 32-bit mask; the & 31 wraps types 32 and above, so type
			// 33 shares bit 1 with type 1.
			newDressFlags = newDressFlags | (1 << (((int)fruitType) & 31));
			EncryptedPlayerPrefs.SetInt ("ndf", newDressFlags);
		}

		public void CheckDressOwnership ()
		{
			Dress dress = null;

			StrawberryDataLoader dataLoader = StrawberryDataLoader.Instance;
			if (dataLoader != null)
				dress = dataLoader.GetDressFromId (firstDress);
            
			if (dress != null && !dress.owned) {
				// Buys the starting dress against a throwaway zero balance so the player's own
				// currency is untouched.
				int dummy = 0;
				dress.Buy (ref dummy);
			}
		}

		public override void LoadData ()
		{
			base.LoadData ();

			unlocked = EncryptedPlayerPrefs.GetBool (id + "_unlocked", false);
		}

		public override void ReloadData ()
		{
			bool wasUnlocked = unlocked;

			base.ReloadData ();

			// Unlocking only ever goes forward: if a reload reads false after true, the true value
			// is kept and written back.
			if (wasUnlocked && !unlocked) {
				unlocked = true;
				EncryptedPlayerPrefs.SetBool (id + "_unlocked", unlocked);
			}
		}

		public override void SaveData (StreamedPersistentData syncData)
		{
			base.SaveData (syncData);

			EncryptedPlayerPrefs.SetBool (id + "_unlocked", unlocked);
			// Written both locally and to syncData under the same key so the two stores agree.
			syncData.SetBool (id + "_unlocked", unlocked);
		}
	}
}
