using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// Shared yield instructions, so coroutines do not allocate one on every wait.
    /// </summary>
    public static class Yielders
    {
        public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();
    }
}
