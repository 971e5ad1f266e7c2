// Stands in for Unity's coroutine types: Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// WaitForFixedUpdate, CustomYieldInstruction, AsyncOperation. Host runs them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object wait;   // what the routine waits for (the yielded value)
        internal int frame;     // frame of the yield
        internal double until;  // WaitForSeconds end time
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
    }
}
