using System.Collections.Generic;

namespace ValnoDor
{
    /// <summary>
    /// The treats the gift shop sells, read from the universe data when the game loads.
    /// </summary>
    public class GiftShopManager
    {
        public List<GiftShopItem> Items = new List<GiftShopItem>();

        public void Initialize(GameState state)
        {
            for (int i = 0; i < GameState.Universe.GiftShopItemsLength; i++)
            {
                var data = GameState.Universe.GiftShopItems(i);
                // Empty entries in the universe data are skipped.
                if (!data.HasValue)
                {
                    continue;
                }
                Items.Add(new GiftShopItem(data.Value));
            }
        }

        public void Dispose()
        {
            Items.Clear();
        }
    }
}
