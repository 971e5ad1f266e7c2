using System;

namespace ValnoDor
{
    /// <summary>
    /// Stores are bits: Mobile is Android|Ios (0x02|0x04 = 0x06), All sets all eight.
    /// </summary>
    public enum StoreType : Byte 
    {
        None = 0x00,
        /// <summary>
        /// Steam
        /// </summary>
        Steam = 0x01,
        /// <summary>
        /// Android
        /// </summary>
        Android = 0x02,
        /// <summary>
        /// iOS
        /// </summary>
        Ios = 0x04,
        /// <summary>
        /// Android, iOS
        /// </summary>
        Mobile = 0x06,
        /// <summary>
        /// All stores
        /// </summary>
        All = 0xFF
    }
}
