using System;
namespace ValnoDor
{
    /// <summary>
    /// Starts at 0, so default(ResourceType) is Soft.
    /// </summary>
    public enum ResourceType : Byte
    {
        /// <summary>
        /// Soft
        /// </summary>
        Soft = 0x00,
        /// <summary>
        /// Hard 
        /// </summary>
        Hard = 0x01,
        /// <summary>
        /// Statistic
        /// </summary>
        Statistic = 0x02
    }
}
