/*
 * Four gacha basket tiers, numbered 0 to 3 in declaration order.
 */
namespace ValnoDor
{
    public enum GachaBasket : byte
    {
        Basic,
        Uncommon,
        Premium,
        Ultimate
    }
}
