using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// The draggable kitty image on a Cativities tab ("Background/Mask/Image"). A drag makes it the
    /// static item that DailyCativity.OnDrop takes; the image hides while its kitty is in a task.
    /// </summary>
    public class CativityDraggable : MonoBehaviour
    {
        /// <summary>
        /// The tab being dragged, read by DailyCativity.OnDrop.
        /// </summary>
        public static CativityDraggable item;

        public KittyData Kitty { get; private set; }

        public bool InCativity { get; private set; }

        public void AttachKitty(KittyData kitty)
        {
            Kitty = kitty;
        }

        public void UpdateTab(bool inCativity)
        {
            InCativity = inCativity;
            gameObject.SetActive(!inCativity);
        }

        /// <summary>
        /// A kitty already in a task cannot be dragged again.
        /// </summary>
        public void OnBeginDrag(object eventData)
        {
            if (!InCativity)
                item = this;
        }

        public void OnEndDrag(object eventData)
        {
            if (item == this)
                item = null;
        }

        /// <summary>
        /// Ends any drag and puts the kitty back on its tab.
        /// </summary>
        public void ReturnToSlot()
        {
            if (item == this)
                item = null;
            UpdateTab(false);
        }
    }
}
