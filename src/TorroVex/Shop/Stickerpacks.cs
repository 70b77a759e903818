/*
 * Pairs a StrawberryStickersManager sticker pack kind with a count.
 */
using UnityEngine;

namespace TorroVex.Shop
{
    public struct Stickerpacks 
	{
		public StrawberryStickersManager.StickerPackType type;
		public int quantity;
	}
}
