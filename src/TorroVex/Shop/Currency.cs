/*
 * Pairs a currency kind and a fruit kind with an integer count. As a struct it is copied on
 * assignment, and its default value is Coins, Strawberry, 0.
 */
using UnityEngine;

namespace TorroVex.Shop
{
    public struct Currency 
	{
		public CurrencyType type;
		public FruitType fruitType;
		public int quantity;
	}

    public enum CurrencyType
    {
        Coins,
        Fruits
    }
	
	public enum FruitType
	{
		Strawberry,
		Orange,
		Cherry,
		Blueberry,
		Blackberry,
		Plum,
		Lemon,
		Raspberry,	
		Huckleberry
	}

}
