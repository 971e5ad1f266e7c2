using System;
namespace ValnoDor
{
    /// <summary>
    /// How important something is or how big of a gain
    /// </summary>
    public enum SuccessRating : Byte
    {
        /// <summary>
        /// Implicit values 0 to 2; Bad is the default.
        /// </summary>
        Bad,
        Good,
        Great
    }
}
