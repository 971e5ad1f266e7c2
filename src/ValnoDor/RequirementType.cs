/*
 * Requirement kinds, each a distinct bit of a 16-bit mask.
 */
using System;

namespace ValnoDor
{
    public enum RequirementType : UInt16
    {
        None = 0,
        SoftCurrency = 1,
        SoftCurrencyLifetime = 2,
        Date = 4,
        KittyLevel = 8,
        Special = 16,
        JobLevel = 32,
        CraftLevel = 64,
        CommonKittyLevel = 128,
        UncommonKittyLevel = 256,
        RareKittyLevel = 512,
        LegendaryKittyLevel = 1024,
        SupremeKittyLevel = 2048,
        AnyKittyLevel = 4096,
        /// <summary>
        /// Sets all sixteen bits, including the three above AnyKittyLevel that no member names.
        /// </summary>
        All = UInt16.MaxValue
    }
}
