using UnityEngine;

/// <summary>A puppy skin (with its StrawberryShopItem): the fruit it belongs to. StrawberryPuppy.Enable puts it on.</summary>
[AddComponentMenu("TorroVex/Shop/StrawberryPuppySkin")]
public class StrawberryPuppySkin : MonoBehaviour
{
	public TorroVex.Shop.FruitType fruitType;
}
