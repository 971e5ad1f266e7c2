using System;

namespace ValnoDor
{
    /// <summary>
    /// One treat on sale in the gift shop. Items sort by price, cheapest first, then by id.
    /// </summary>
    public class GiftShopItem : IComparable<GiftShopItem>
    {
        public GiftShopItemModel Data;

        public GiftShopItem(GiftShopItemModel data)
        {
            Data = data;
        }

        public int CompareTo(GiftShopItem other)
        {
            int result = Data.CostQty.CompareTo(other.Data.CostQty);
            return result != 0 ? result : Data.Id.CompareTo(other.Data.Id);
        }
    }
}
