using System;

namespace ValnoDor
{
    /// <summary>
    /// Makes an IDisposable from an action; the action runs on the first Dispose only.
    /// </summary>
    public static class Disposable
    {
        public static IDisposable Create(Action onDispose)
        {
            return new ActionDisposable(onDispose);
        }

        private class ActionDisposable : IDisposable
        {
            private Action onDispose;

            public ActionDisposable(Action onDispose)
            {
                this.onDispose = onDispose;
            }

            public void Dispose()
            {
                Action action = onDispose;
                onDispose = null;
                if (action != null)
                {
                    action();
                }
            }
        }
    }
}
