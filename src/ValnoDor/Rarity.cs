using System;
namespace ValnoDor
{
    /// <summary>
    /// Tiers are single bits so they combine into masks; zero names no tier.
    /// </summary>
    public enum Rarity : Byte
    {
        /// <summary>
        /// Common
        /// </summary>
        Common = 0x01,
        /// <summary>
        /// Uncommon
        /// </summary>
        Uncommon = 0x02,
        /// <summary>
        /// Rare
        /// </summary>
        Rare = 0x04,
        /// <summary>
        /// Legendary
        /// </summary>
        Legendary = 0x08,
        /// <summary>
        /// Supreme
        /// </summary>
        Supreme = 0x10,
        /// <summary>
        /// Every tier
        /// </summary>
        All = Common | Uncommon | Rare | Legendary | Supreme
    }
}
