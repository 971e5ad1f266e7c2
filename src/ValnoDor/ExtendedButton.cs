using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// A button that also reports, every frame while it is held down, the seconds since the last
    /// report.
    /// </summary>
    public class ExtendedButton : Button
    {
        public Action<float> WhileMouseDown;

        private bool held;

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            held = true;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            held = false;
        }

        void Update()
        {
            if (held && interactable && WhileMouseDown != null)
            {
                WhileMouseDown(Time.deltaTime);
            }
        }
    }
}
