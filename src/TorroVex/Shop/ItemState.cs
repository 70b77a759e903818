/*
 * Bit flags for an item's state that combine, e.g. Owned|Equipped is 3.
 */
using UnityEngine;

namespace TorroVex.Shop
{
	[System.Flags]
	internal enum ItemState
	{
		None = 0,
		Owned = 1,
		Equipped = 2,
		Locked = 4,
	}
}
