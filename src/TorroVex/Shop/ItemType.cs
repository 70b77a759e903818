/*
 * Shop item kinds, with implicit values 0 to 3 in declaration order.
 */
namespace TorroVex.Shop
{
    public enum ItemType
    {
        Dress,
        PuppySkin,
		FruitBox,
		UnlockFruit
    }
}
