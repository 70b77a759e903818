/*
 * Per-object shop data that StrawberryShopItem.Awake uses instead of its item type's defaults.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Shop/ShopItemDataOverride")]
public class ShopItemDataOverride : MonoBehaviour
{
	// your data
	public StrawberryShopItemsManager.ShopDataPerItemType dataOverride;
}
