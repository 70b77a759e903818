// Stands in for the store SDK's purchase layer (InAppUtils, its Product data): nothing reaches a store. Product
// data comes only from a test or the host (SetProduct); a purchase stays pending and unpaid until a test's own
// call completes it (CompletePendingPurchase), which answers the game by messages to its StrawberryGame object,
// as the store's native plugin does: GiveInApp, then the result of the receipt check.
using UnityEngine;
using System.Collections.Generic;

public static class InAppUtils
{
	public class Product
	{
		/// <summary>The price as the store formats it for the player, e.g. "0,99 €".</summary>
		public string price;
		public decimal localizedPrice;
		public string currencyCode;
	}

	private static readonly Dictionary<string, Product> products = new Dictionary<string, Product> ();

	/// <summary>The purchase the store is showing; a new one replaces it, as the store takes one at a time.</summary>
	private static string pendingProductId;

	/// <summary>Stand-in only: the store's data of a product.</summary>
	public static void SetProduct (string productId, string price, decimal localizedPrice, string currencyCode)
	{
		products[productId] = new Product { price = price, localizedPrice = localizedPrice, currencyCode = currencyCode };
	}

	/// <summary>Null while the store has given no data of the product.</summary>
	public static Product GetProductFromName (string productId)
	{
		Product product;
		products.TryGetValue (productId, out product);
		return product;
	}

	public static void PurchaseProduct (string productId)
	{
		Debug.Log ("Store: " + productId + " waits for payment");
		pendingProductId = productId;
	}

	/// <summary>
	/// Stand-in only: the pending purchase is paid. The game is given the product, then told whether its receipt
	/// passed the check. Returns the product id; null, with nothing given, when no purchase is pending.
	/// </summary>
	public static string CompletePendingPurchase (bool validated)
	{
		string productId = pendingProductId;
		if (productId != null)
		{
			pendingProductId = null;
			GameObject game = StrawberryGame.Instance.gameObject;
			game.SendMessage ("GiveInApp", productId);
			game.SendMessage (validated ? "InAppPurchaseValidationSuccess" : "InAppPurchaseValidationFailed", productId);
		}
		return productId;
	}
}
