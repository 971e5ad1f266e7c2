using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// A text at a path under a root object that is rewritten only when the value shown changes.
    /// The initial value is a sentinel, so the first real value is always written.
    /// </summary>
    public class CachedTextObject<T>
    {
        private readonly CachedObject<TMP_Text> text;
        private T current;

        public CachedTextObject(GameObject root, string path, T initial)
        {
            text = new CachedObject<TMP_Text>(root, path);
            current = initial;
        }

        public void SetValue(T value)
        {
            if (EqualityComparer<T>.Default.Equals(current, value))
            {
                return;
            }
            current = value;
            text.Object.text = value.ToString();
        }
    }
}
