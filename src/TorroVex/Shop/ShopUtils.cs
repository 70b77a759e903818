/*
 * Converts config strings into shop enums and holds the configured fruit order. The static
 * constructor builds each name table once, in lowercase, so parsing ignores case and maps a name
 * to its position in the table. LoadFruitsOrder must run before any index lookup or fruit
 * comparison that reads fruitsOrder.
 */
using UnityEngine;

namespace TorroVex.Shop
{
	public static class ShopUtils
	{
		internal static string[] fruitNames;

		internal static string[] currencyNames;

		internal static string[] bonusNames;

		internal static string[] stickerpackNames;

		/// <summary>
		/// Enum.GetNames lists names in value order, so position i matches value i only while each
		/// enum numbers its members from zero without gaps.
		/// </summary>
		static ShopUtils()
		{
			fruitNames = System.Enum.GetNames(typeof(FruitType));

			for(int i = 0, imax = fruitNames.Length; i < imax; i++)
			{
				fruitNames[i] = fruitNames[i].ToLower();
			}

			currencyNames = System.Enum.GetNames(typeof(CurrencyType));

			for(int i = 0, imax = currencyNames.Length; i < imax; i++)
			{
				currencyNames[i] = currencyNames[i].ToLower();
			}

			bonusNames = System.Enum.GetNames(typeof(StrawberryBonus.Type));

			for(int i = 0, imax = bonusNames.Length; i < imax; i++)
			{
				bonusNames[i] = bonusNames[i].ToLower();
			}

			stickerpackNames = System.Enum.GetNames(typeof(StrawberryStickersManager.StickerPackType));
			
			for(int i = 0, imax = stickerpackNames.Length; i < imax; i++)
			{
				stickerpackNames[i] = stickerpackNames[i].ToLower();
			}
		}

		internal static FruitType ParseFruitType(string strFruitType)
		{
			// An unknown name gives -1, which is cast to an out-of-range FruitType rather than
			// raising an error; the other parsers behave the same way.
			int newIndex = System.Array.IndexOf(fruitNames, strFruitType.ToLower());
			
			return (FruitType)newIndex;
		}

		internal static CurrencyType ParseCurrencyType(string strCurrencyType)
		{
			int newIndex = System.Array.IndexOf(currencyNames, strCurrencyType.ToLower());
			
			return (CurrencyType)newIndex;
		}

		internal static StrawberryBonus.Type ParseBonusType(string strBonusType)
		{
			int newIndex = System.Array.IndexOf(bonusNames, strBonusType.ToLower());
			
			return (StrawberryBonus.Type)newIndex;
		}

		internal static StrawberryStickersManager.StickerPackType ParseStickerpackType(string strStickerpackType)
		{
			int newIndex = System.Array.IndexOf(stickerpackNames, strStickerpackType.ToLower());
			
			return (StrawberryStickersManager.StickerPackType)newIndex;
		}

		internal static bool IsItemConsumable(ItemType type)
		{
			return type == ItemType.FruitBox;
		}

		internal static bool IsItemEquippable(ItemType type)
		{
			return type == ItemType.Dress || type == ItemType.PuppySkin;
		}

		internal static bool IsItemLockedAtStart(ItemType type)
		{
			// Items locked at start also default to not new in ShopItemBase.LoadData.
			return type == ItemType.PuppySkin || type == ItemType.FruitBox;
		}


		internal static FruitType[] fruitsOrder;

		public static void LoadFruitsOrder(string order)
		{
			// Each comma-separated part is trimmed and lowercased, so " Strawberry " matches. A
			// part naming no fruit is stored as (FruitType)-1, and an empty order string still
			// yields one entry.
			string[] ordersSplitted = order.Split(new char[]{','});

			fruitsOrder = new FruitType[ordersSplitted.Length];

			int index = 0;

			foreach(string fruitStrName in ordersSplitted)
			{
				int fruitTypeIndex = System.Array.IndexOf(fruitNames, fruitStrName.Trim().ToLower());

				fruitsOrder[index++] = (FruitType)fruitTypeIndex;
			}
		}

		/// <summary>
		/// Bounds check for GetFruitTypeByIndex, which indexes fruitsOrder directly.
		/// </summary>
		public static bool IsFruitTypeIndexValid(int index)
		{
			return index >= 0 && index < fruitsOrder.Length;
		}

		public static FruitType GetFruitTypeByIndex(int index)
		{
			return fruitsOrder[index];
		}

		public static int GetIndexFromFruitType(FruitType fruitType)
		{
			return System.Array.IndexOf(fruitsOrder, fruitType);
		}

		public static int GetFruitsCount()
		{
			return fruitsOrder.Length;
		}
	}
}
