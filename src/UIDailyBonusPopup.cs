/*
 * Shows the reward for the current streak day and grants it on collect. OnShow fills the day,
 * quantity and icon from the prize that GetDay selects. Collecting, by button or Android back key,
 * adds that same prize to StrawberryPersistentData, clears the show flag, saves, plays a sound and
 * pops the popup. Each handler reads the streak again through GetDay.
 */
using System;
using UnityEngine;
using TorroVex.Shop;

/// <summary>
/// The daily bonus: the prize of the day of the streak that StrawberryDailyEventsManager keeps
/// (1 to 5), given when the player collects it.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIDailyBonusPopup")]
public class UIDailyBonusPopup : MonoBehaviour
{
	/// <summary>
	/// Any type other than Coins or Fruits reaches the default branches, which show packSprite and
	/// give medium sticker packs.
	/// </summary>
	public enum DailyPrizesTypes
	{
		Coins,
		Fruits,
		MediumStickerPack
	}

	[Serializable]
	public struct DailyPrize
	{
		public DailyPrizesTypes type;
		public int quantity;
	}

	/// <summary>One prize per day of the streak; fruits are of the selected character's fruit.</summary>
	public DailyPrize[] prizes = new DailyPrize[]
	{
		new DailyPrize { type = DailyPrizesTypes.Coins, quantity = 100 },
		new DailyPrize { type = DailyPrizesTypes.Fruits, quantity = 50 },
		new DailyPrize { type = DailyPrizesTypes.Coins, quantity = 250 },
		new DailyPrize { type = DailyPrizesTypes.Fruits, quantity = 100 },
		new DailyPrize { type = DailyPrizesTypes.MediumStickerPack, quantity = 1 }
	};

	public UITextField tfDay;
	public UITextField tfQuantity;
	public SpriteRenderer prizeIcon;
	public Sprite coinsSprite;
	public Sprite packSprite;

	/// <summary>
	/// Turns the streak into a 1-based day for prizes: with five prizes, a streak of 0 gives 1 and
	/// a streak of 8 gives 5, so long streaks keep getting the last prize.
	/// </summary>
	private int GetDay()
	{
		return Mathf.Clamp(StrawberryDailyEventsManager.Instance.DaysInARow, 1, prizes.Length);
	}

	private void OnShow(UIPopup popup)
	{
		// The index is the day minus one: day 3 reads prizes[2], which is 250 coins in the default
		// table.
		DailyPrize prize = prizes[GetDay() - 1];

		tfDay.text = GetDay().ToString();
		tfQuantity.text = prize.quantity.ToString();
		switch (prize.type)
		{
		case DailyPrizesTypes.Coins:
			prizeIcon.sprite = coinsSprite;
			break;
		case DailyPrizesTypes.Fruits:
			prizeIcon.sprite = Manager<UIDatas>.Get().GetFruitSprite(StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit());
			break;
		default:
			prizeIcon.sprite = packSprite;
			break;
		}
	}

	private void Signal_OnCollectButtonRelease(UIButton button)
	{
		DailyPrize prize = prizes[GetDay() - 1];
		StrawberryPersistentData data = StrawberryPersistentData.Instance;

		switch (prize.type)
		{
		case DailyPrizesTypes.Coins:
			data.SetTotalCoins(data.GetTotalCoins() + prize.quantity);
			break;
		case DailyPrizesTypes.Fruits:
			FruitType fruit = StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit();
			data.SetFruitQuantity(fruit, data.GetFruitQuantity(fruit) + prize.quantity);
			break;
		default:
			data.GiveStickerPack(StrawberryStickersManager.StickerPackType.Medium, prize.quantity);
			break;
		}

		// Cleared only once collected, so a bonus left uncollected is offered again.
		StrawberryDailyEventsManager.Instance.DailyPopupHasToShow = false;
		StrawberryDataLoader.Instance.SaveData();

		Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayDailyBonusCollect();
		Manager<UIManager>.Get().PopPopup();
	}

	private void OnAndroidBackButtonRelease()
	{
		// The handler never reads its button argument, so passing null is fine and the back key
		// collects just as the button does.
		Signal_OnCollectButtonRelease(null);
	}
}
