/*
 * Slides a date background image in and out depending on whether the current kitty has an active
 * date. Update runs a four-phase state machine: each frame it reads Kitties.CurrentKitty, calls
 * Open or Close to change phase, then animates the image's vertical position over one second of
 * eased motion. Open and Close both reset currentTime, the timer that both animations count up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    public class DateBackground : MonoBehaviour
    {
        Kitties kittyPanel;
        Image backgroundImage;

        public enum TransitionPhase
        {
            Closed,
            Opening,
            Opened,
            Closing
        }
        
        /// <summary>
        /// Starts as Closed, the enum's default value.
        /// </summary>
        TransitionPhase transition;

        float currentTime;

        void Start()
        {
            kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
            backgroundImage = transform.Find("Background").GetComponent<Image>();
        }

        void Update()
        {
			if(Kitties.CurrentKitty != null)
			{
				// A date counts as active while its cooldown is positive and CurrentDate is
				// nonzero.
				if (Kitties.CurrentKitty.DateCooldown.Value > 0 && Kitties.CurrentKitty.CurrentDate != 0)
				{
					if (Kitties.CurrentKitty.DateBackground != backgroundImage.sprite)
					{
						// While Closed, a new sprite makes the panel open with it; while Opening
						// or Opened it is swapped in place. During Closing nothing happens, so the
						// change waits until the close finishes and the Closed case reopens it.
						switch (transition)
						{
							case TransitionPhase.Closed:
								Open(Kitties.CurrentKitty.DateBackground);
								break;
							case TransitionPhase.Opened:
							case TransitionPhase.Opening:
								backgroundImage.sprite = Kitties.CurrentKitty.DateBackground;
								break;
						}
					}
					else if (transition == TransitionPhase.Closed)
						Open(backgroundImage.sprite);
				}
				else if (transition == TransitionPhase.Opened || transition == TransitionPhase.Opening)
					Close();
			}
            else if(transition != TransitionPhase.Closed && transition != TransitionPhase.Closing)
				Close();

            // Opening moves the image from y 520 down to 96 (520 minus 424) along the eased curve;
            // Closing runs the same curve in reverse, back up to 520.
            if(transition == TransitionPhase.Opening && currentTime < 1)
            {
                currentTime += Time.deltaTime;

                float effectiveTime = Mathf.Min(1, currentTime);
                float easedResult = Utilities.Easing.CubicEaseOut(effectiveTime, 0, 1, 1);

                backgroundImage.rectTransform.localPosition = new Vector3(0, 520 - easedResult * 424, 0);

                if (currentTime >= 1)
                    transition = TransitionPhase.Opened;
            }
            else if (transition == TransitionPhase.Closing && currentTime < 1)
            {
                currentTime += Time.deltaTime;

                float effectiveTime = Mathf.Min(1, currentTime);
                float easedResult = Utilities.Easing.CubicEaseOut(effectiveTime, 0, 1, 1);

                backgroundImage.rectTransform.localPosition = new Vector3(0, 520 - (1 - easedResult) * 424, 0);

                if (currentTime >= 1)
                {
                    transition = TransitionPhase.Closed;
                    // The image is hidden only after the slide ends, so it stays visible while it
                    // moves out.
                    backgroundImage.gameObject.SetActive(false);
                }
            }
        }

        void Close()
        {
            transition = TransitionPhase.Closing;
            currentTime = 0;
        }

        void Open(Sprite sprite)
        {
            backgroundImage.gameObject.SetActive(true);
            backgroundImage.sprite = sprite;
            transition = TransitionPhase.Opening;
            currentTime = 0;
        }
    }
}
