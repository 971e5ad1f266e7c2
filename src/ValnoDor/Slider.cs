using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// Slider handle. Value is the handle position from 0 to 1; its listeners follow every move.
    /// </summary>
    public class Slider : MonoBehaviour
    {
        public ReactiveProperty<float> Value = new ReactiveProperty<float>(0);
    }
}
