using System;
using System.Collections.Generic;

namespace ValnoDor
{
    /// <summary>
    /// Disposables released together; the list is empty again afterwards and can be refilled.
    /// </summary>
    public class DisposableList
    {
        private readonly List<IDisposable> items = new List<IDisposable>();

        public void Add(IDisposable item)
        {
            items.Add(item);
        }

        public void DisposeAll()
        {
            IDisposable[] disposing = items.ToArray();
            items.Clear();
            foreach (IDisposable item in disposing)
            {
                item.Dispose();
            }
        }
    }
}
