using UnityEngine;

/// <summary>A dress of the player (with its StrawberryShopItem): the fruit it gathers, and how it is put on.</summary>
[AddComponentMenu("TorroVex/Shop/StrawberryDress")]
public class StrawberryDress : MonoBehaviour
{
	public TorroVex.Shop.FruitType fruitType;

	/// <summary>Makes the dress a child of the player (tag "Player"), at her origin.</summary>
	public void AttachToPlayer ()
	{
		transform.parent = GameObject.FindGameObjectWithTag ("Player").transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}
}
