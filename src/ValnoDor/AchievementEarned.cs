/*
 * Shows queued text notifications one at a time in a dialog that slides in, holds and slides out,
 * all driven by a countdown that Update runs down each frame. Show adds text to a queue, and
 * Dismiss shortens the countdown so the slide-out starts early. A new toast starts only after the
 * previous countdown has ended and while the gacha popup is inactive. Start must run before
 * Update, because it looks up the dialog, its text and the gacha object that Update uses.
 */
namespace ValnoDor
{
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class AchievementEarned : MonoBehaviour
    {
        /// <summary>
        /// FIFO of texts waiting to be shown; Show refuses a text that is already waiting, so
        /// duplicates collapse while queued.
        /// </summary>
        private Queue<string> pendingToast = new Queue<string>();
        private float currentTime;
        private bool pendingShow;

        private Transform dialog;
        private TMP_Text toastText;
        private GameObject gachaAnimation;

        private void Start()
        {
            this.dialog = this.transform.Find("Dialog");
            this.toastText = this.dialog.Find("Text").GetComponent<TMP_Text>();
            this.gachaAnimation = GameState.CurrentState.transform.Find("Popups/Gacha").gameObject;
        }

        public void Show(string text)
        {
            if (this.pendingToast.Contains(text))
            {
                return;
            }

            this.pendingToast.Enqueue(text);
        }

        public void Dismiss()
        {
            // Clamping to 0.5 jumps straight into the slide-out window. If no toast is showing,
            // the value stays at or below zero and nothing happens.
            this.currentTime = Mathf.Min(this.currentTime, 0.5f);
        }

        private void Update()
        {
            if (this.currentTime > 0)
            {
                this.currentTime -= Time.deltaTime;
            }

            // Check if we have any pending toasts that we can / should display
            if (this.currentTime <= 0 && this.pendingToast.Count > 0 && this.gachaAnimation.activeSelf == false)
            {
                // Timeline of the 5 seconds: from 5 to 4.5 the dialog slides in, from 4.5 to 0.5
                // it holds at y = -60, and from 0.5 to 0 it slides out.
                this.currentTime = 5;
                this.toastText.text = this.pendingToast.Dequeue();

                // The dialog is still active when a toast follows straight on, so back-to-back
                // toasts play the sound only once.
                if (this.dialog.gameObject.activeSelf == false)
                {
                    this.dialog.gameObject.SetActive(true);
                    GameState.CurrentState.GetComponent<Audio>().PlayOnce(Audio.BuiltInSounds.Toast);
                }
            }
            else if (currentTime > 4.5f)
            {
                // Transition in
                float t = 1 - ((currentTime - 4.5f) * 2);
                float et = Utilities.CubicEaseInOut(t, 0, 1, 1);
                // t runs from 0 to 1, eased into et, and y = 15 - 75et, so y goes from 15 (hidden)
                // to -60 (the hold position).
                this.dialog.localPosition = new Vector3(-288, -75 * et + 70 - 55, 0);
            }
            else if (currentTime > 0.5f)
            {
                // Display
                this.dialog.localPosition = new Vector3(-288, -60, 0);
            }
            else if (currentTime > 0)
            {
                // Transition out
                float t = currentTime * 2;
                // As currentTime falls from 0.5 to 0, t falls from 1 to 0, so y eases from -60
                // back to 15; at currentTime 0.25, t is 0.5.
                float et = Utilities.CubicEaseInOut(t, 0, 1, 1);
                this.dialog.localPosition = new Vector3(-288, -75 * et + 70 - 55, 0);
            }
            else if (currentTime != 0)
            {
                // Runs once after the countdown overshoots below zero. It snaps the dialog to the
                // hidden position and keeps it active only if more toasts are queued.
                currentTime = 0;
                this.dialog.localPosition = new Vector3(-288, 15, 0);
                this.dialog.gameObject.SetActive(this.pendingToast.Count > 0);
            }
        }
    }
}
