/*
 * Contract for a shop item. It exposes read-only identity, price and state flags, and loads,
 * reloads and saves its data through StreamedPersistentData. It also has actions to buy, unlock,
 * equip and unequip. Buy takes the balance by ref, so it can change the caller's variable.
 */
using UnityEngine;
using DALTETEC.Core;

namespace TorroVex.Shop
{
    public interface IShopItem
    {
        string id { get; }
        ItemType type { get; }
		FruitType fruitType { get; }
        CurrencyType currencyType { get; }
        int price { get; }

		bool owned { get; }
        bool consumable { get; }
        bool equipped { get; }
        bool equippable { get; }
        bool locked { get; }
		bool isNew { get; }
		
		void LoadData ();
		void ReloadData ();
		void SaveData (StreamedPersistentData syncData);

        void Buy(ref int currency);
        void Unlock();
		void Equip();
        void Unequip();

        void OnRemovedFromShop();
    }
}
