using System;
using System.Collections.Generic;

namespace ValnoDor
{
    /// <summary>
    /// A value that tells its listeners when it changes. Setting the same value again notifies
    /// nobody. "p += listener" adds the listener and calls it at once with the current value;
    /// late listeners run after the others and are not called when added.
    /// </summary>
    public class ReactiveProperty<T> where T : IEquatable<T>
    {
        public delegate void Changed(T value);

        private T value;
        private readonly List<Changed> listeners = new List<Changed>();
        private readonly List<Changed> lateListeners = new List<Changed>();

        public ReactiveProperty()
        {
        }

        public ReactiveProperty(T initial)
        {
            value = initial;
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                // Copies, because listeners may remove themselves or others while they run.
                foreach (var listener in listeners.ToArray())
                {
                    listener(value);
                }
                foreach (var listener in lateListeners.ToArray())
                {
                    listener(value);
                }
            }
        }

        /// <summary>
        /// Adds the listener (a listener added twice runs twice), then calls it with the value.
        /// </summary>
        public static ReactiveProperty<T> operator +(ReactiveProperty<T> property, Changed listener)
        {
            property.listeners.Add(listener);
            listener(property.value);
            return property;
        }

        /// <summary>
        /// Removes one occurrence of the listener, from the normal or else the late listeners.
        /// </summary>
        public static ReactiveProperty<T> operator -(ReactiveProperty<T> property, Changed listener)
        {
            if (!property.listeners.Remove(listener))
            {
                property.lateListeners.Remove(listener);
            }
            return property;
        }

        public void AddLateListener(Changed listener)
        {
            lateListeners.Add(listener);
        }

        public void RemoveLateListener(Changed listener)
        {
            lateListeners.Remove(listener);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
            lateListeners.Clear();
        }
    }
}
