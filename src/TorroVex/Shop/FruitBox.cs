/*
 * Consumable crate item whose quantity comes from its XML attribute; buying reports a
 * BuyFruitCrate feat.
 */
using UnityEngine;
using DALTETEC.XML;

namespace TorroVex.Shop
{
	public class FruitBox : ShopItemBase
	{
		public int quantity { get; internal set; }

		public bool isNewShopSession { get; protected set; }

		internal FruitBox()
		{
			type = ItemType.FruitBox;
		}

		internal override void ReadFromXml(XMLNode xmlNode)
		{
			base.ReadFromXml(xmlNode);

			quantity = xmlNode.GetAttributeAsInt("quantity");
		}

		public override void Buy(ref int currency)
		{
			base.Buy (ref currency);

			// track buy event for feats
			StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.BuyFruitCrate, (int)fruitType);
		}

		/// <summary>
		/// Snapshots isNew at shop entry, so the flag holds for the whole visit even after
		/// OnRemovedFromShop clears isNew.
		/// </summary>
		public void OnEnterShop() { isNewShopSession = isNew; }
	}
}
