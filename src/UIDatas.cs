using UnityEngine;
using TorroVex.Shop;

/// <summary>
/// The UI's shared icons, indexed by FruitType or mission class, and the shop category asked for
/// before the shop page opens.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIDatas")]
public class UIDatas : Manager<UIDatas>
{
	public Sprite[] fruitSprites;
	public Sprite[] charSpriteIcons;
	public Sprite[] puppySpriteIcons;
	public GameObject[] fruitIcoSpecials;
	public Sprite[] missionIcons;
	public Sprite bonusCoinSpecialIco;

	[System.NonSerialized]
	public UIShopPage.ShopType wantedShopPage = UIShopPage.ShopType.Dress;

	public static UIDatas instance
	{
		get
		{
			return Manager<UIDatas>.Get();
		}
	}

	public Sprite GetFruitSprite(FruitType fruitType)
	{
		return fruitSprites[(int)fruitType];
	}

	public Sprite GetCharSpriteIcon(FruitType fruitType)
	{
		return charSpriteIcons[(int)fruitType];
	}

	public Sprite GetPuppySpriteIcon(FruitType fruitType)
	{
		return puppySpriteIcons[(int)fruitType];
	}

	public GameObject GetFruitIcoSpecial(FruitType fruitType)
	{
		return fruitIcoSpecials[(int)fruitType];
	}

	public Sprite GetMissionIcon(StrawberryMissions.Class clazz)
	{
		return missionIcons[(int)clazz];
	}
}
