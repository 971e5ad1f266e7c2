using System;
using TMPro;
using UnityEngine;

namespace ValnoDor
{
    /// <summary>
    /// Writes Prefix and the time left until EndDate (against the server-corrected time) into the
    /// text on its own object every frame while Enabled, and calls OnComplete once when the time
    /// runs out. Setting EndDate starts it again.
    /// </summary>
    public class Countdown : MonoBehaviour
    {
        public bool Enabled = true;
        public string Prefix = string.Empty;
        public Action OnComplete;

        private DateTime endDate;
        private bool running;
        private TMP_Text text;

        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                endDate = value;
                running = true;
            }
        }

        void Update()
        {
            if (!Enabled || !running)
            {
                return;
            }

            if (text == null)
            {
                text = GetComponent<TMP_Text>();
            }

            TimeSpan left = endDate - Utilities.CorrectedTime;
            if (left < TimeSpan.Zero)
            {
                left = TimeSpan.Zero;
            }
            text.text = string.Format("{0}{1}:{2:00}:{3:00}", Prefix, (int)left.TotalHours, left.Minutes, left.Seconds);

            if (left == TimeSpan.Zero)
            {
                running = false;
                if (OnComplete != null)
                {
                    OnComplete();
                }
            }
        }
    }
}
