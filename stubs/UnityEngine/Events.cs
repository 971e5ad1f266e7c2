// Stands in for UnityEngine.Events: UnityAction and UnityEvent (runtime listeners only).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        /// <summary>Removes every listener equal to <paramref name="call"/> (same target and method).</summary>
        public void RemoveListener(UnityAction call) => calls.RemoveAll(c => c.Equals(call));
        public void RemoveAllListeners() => calls.Clear();
        /// <summary>Calls the listeners present when the call starts, in the order added.</summary>
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }
}
