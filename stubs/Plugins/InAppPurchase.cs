// Stands in for the store SDK's restore of purchases (InAppPurchase): there is no store account here, so there
// is nothing to restore and the game is given nothing.
using UnityEngine;

public static class InAppPurchase
{
	public static void RestorePurchases ()
	{
		Debug.Log ("Store: no purchases to restore");
	}
}
