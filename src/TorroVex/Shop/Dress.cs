/*
 * Dress shop item: buying charges the price through the base class, reports a BuyOutfit feat and
 * then equips it, and equipping also tells the items manager when one exists. Reloading reports
 * the feat only when ownership turns on during the reload.
 */
using UnityEngine;

namespace TorroVex.Shop
{
	public class Dress : ShopItemBase
	{
		public StrawberryDress			dressReference;

		internal Dress()
		{
			type = ItemType.Dress;
		}

		public override void Buy(ref int currency)
		{
			base.Buy (ref currency);

			// track buy event for feats
			StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.BuyOutfit, (int)fruitType);

			// equip when bought
			Equip( );
		}

		public override void Equip()
		{
			base.Equip();

			StrawberryShopItemsManager shopItemsManager = StrawberryShopItemsManager.Instance;
			
			if(null != shopItemsManager)
			{
				shopItemsManager.OnDressEquipped(this);
			}
		}

		public override void ReloadData()
		{
			bool	wasOwned = owned;

			base.ReloadData();

			// track buy event for feats
			if(!wasOwned && owned)
			{
				StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.BuyOutfit, (int)fruitType);
			}
		}


		/// <summary>
		/// Sets equipped through the base class only, skipping the items manager notification.
		/// </summary>
		public void EquipOnReload() { base.Equip (); }
	}

}
