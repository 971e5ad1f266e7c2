using UnityEngine;
using UnityEngine.EventSystems;

namespace ValnoDor
{
    /// <summary>
    /// Slider handle. Value is the handle position from 0 to 1; its listeners follow every move.
    /// </summary>
    public class Slider : MonoBehaviour, IDragHandler
    {
        public ReactiveProperty<float> Value = new ReactiveProperty<float>(0);

        /// <summary>
        /// The handle follows the pointer along its track (the parent, sizeDelta.x wide and centred on
        /// its position): 0 at the left edge, 1 at the right.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            var track = (RectTransform)transform.parent;
            Value.Value = Mathf.Clamp01((eventData.position.x - track.position.x) / track.sizeDelta.x + 0.5f);
        }
    }
}
