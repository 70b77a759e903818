/*
 * Builds shop items from XML nodes. The node's tag name, compared without regard to case against
 * the ItemType names, picks the subclass, and that subclass then reads its own attributes.
 */
using UnityEngine;
using DALTETEC.XML;

namespace TorroVex.Shop
{
	public static class ShopItemsFactory
	{
		private static string[] itemNames;

		static ShopItemsFactory()
		{
			itemNames = System.Enum.GetNames(typeof(ItemType));
			
			for(int i = 0, imax = itemNames.Length; i < imax; i++)
			{
				itemNames[i] = itemNames[i].ToLower();
			}
		}

		internal static ShopItemBase InternalCreate(XMLNode xmlNode)
		{
			// The position in the lowercased name list is cast to ItemType.
			int itemTypeIndex = System.Array.IndexOf(itemNames, xmlNode.tagName.ToLower());

			switch((ItemType)itemTypeIndex)
			{
				case ItemType.Dress:		return new Dress();
				case ItemType.FruitBox:		return new FruitBox();
				case ItemType.PuppySkin:	return new PuppySkin();
				case ItemType.UnlockFruit:	return new UnlockFruit();
			}

			// An unknown tag gives index -1, which matches no case and lands here.
			return null;
		}

		public static IShopItem Create(XMLNode xmlNode)
		{
			ShopItemBase shopItem = InternalCreate(xmlNode);

			shopItem.ReadFromXml(xmlNode);

			return shopItem;
		}
	}
}
