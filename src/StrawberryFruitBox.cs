using UnityEngine;

[AddComponentMenu("TorroVex/Shop/StrawberryFruitBox")]
public class StrawberryFruitBox : MonoBehaviour
{
	// your data
	public TorroVex.Shop.FruitType	fruitType;
	
	// data from data loader
	public TorroVex.Shop.FruitBox	boxData;
}
