/*
 * Flags reporting what an update changed; members combine bitwise, and None means nothing changed.
 */
using System;

namespace ValnoDor
{
    [Flags]
    public enum UpdateType
    {
        None = 0x00,
        Money = 0x01,
        Craft = 0x02,
        Removed = 0x04,
        Gift = 0x08
    }
}
