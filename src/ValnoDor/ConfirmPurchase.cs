/*
 * Shows a purchase confirmation dialog priced in Kash, Bells or Taiyaki. On confirmation it moves
 * the price from that currency's balance into its spent counter. Each currency has a resource-id
 * overload and a sprite overload. The resource-id overload looks up the sprite, builds a
 * quantity-plus-name description and passes both to the sprite overload, which fills the dialog's
 * texts and icons, rewires the purchase button and activates the object. Init caches the child
 * lookups on first use, and each activation starts a half-second lockout on the purchase button
 * that Update counts down.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    public class ConfirmPurchase : MonoBehaviour
    {
        /// <summary>
        /// Handles to dialog children, all created together by Init; a null purchaseText or
        /// purchaseButton is taken as the sign that Init has not run yet.
        /// </summary>
        private CachedObject<TMP_Text> purchaseText;
        private CachedObject<Button> purchaseButton;
        private CachedObject<Image> purchaseIcon;
        private CachedObject<Image> resourceIcon1;
        private CachedObject<Image> resourceIcon2;
        private CachedObject<TMP_Text> purchaseDescription;

        /// <summary>
        /// Bell, Taiyaki and Kash are assigned in the inspector and become the price icon for their
        /// currency.
        /// </summary>
        public Sprite Bell;
        public Sprite Taiyaki;
        public Sprite Kash;
        public Sprite BellBunch;
        public Sprite TaiyakiBunch;
        public Sprite KashBunch;

        /// <summary>
        /// Seconds left before the purchase button becomes interactable again; OnEnable sets it to
        /// 0.5 and Update counts it down.
        /// </summary>
        private float disabledTime = 0.0f;

        public void ConsumeKash(double kash, Action onSuccess, short resource, uint quantity, string description = "")
        {
            Sprite resourceSprite  = Utilities.SpriteFromResource(resource);

            if (string.IsNullOrEmpty(description))
            {
                // With quantity 3 the text is "3 " followed by the localized singular-or-plural
                // name that the resource model picks for 3.
                description = string.Format("{0} {1}", quantity.ToString(), Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(resource).Value.SingularOrPluralToken(quantity)));
            }

            this.ConsumeKash(kash, onSuccess, resourceSprite, description);
        }

        public void ConsumeKash(double kash, Action onSuccess, Sprite sprite, string description)
        {
            if (this.purchaseText == null)
            {
                this.Init();
            }

            // The Kash price is formatted with ToPrefixedNumber, while Bell and Taiyaki prices use
            // plain ToString.
            this.purchaseText.Object.text = Utilities.ToPrefixedNumber(kash, true);
            this.purchaseIcon.Object.sprite = Kash;
            resourceIcon1.Object.sprite = sprite;
            resourceIcon2.Object.sprite = sprite;
            purchaseDescription.Object.text = description;

            // Listeners are cleared first so a click runs only this offer's handler; without this,
            // handlers from earlier offers would also deduct their prices.
            purchaseButton.Object.onClick.RemoveAllListeners();
            purchaseButton.Object.onClick.AddListener(() =>
            {
                // The balance and the spent total move by the same amount. A high-priority save is
                // then queued before onSuccess runs and the dialog hides.
                GameState.CurrentState.ResourceMap[Resource.KASH].Value -= kash;
                GameState.CurrentState.ResourceMap[Resource.KASHSPENT].Value += kash;
                GameState.CurrentState.QueueHighPrioritySave();
                if (onSuccess != null) { onSuccess(); }
                gameObject.SetActive(false);
            });

            // Activation triggers OnEnable, which locks the purchase button for half a second.
            this.gameObject.SetActive(true);
        }

        public void ConsumeBells(int bell, Action onSuccess, short resource, uint quantity, string description = "")
        {
            Sprite resourceSprite  = Utilities.SpriteFromResource(resource);

            if (string.IsNullOrEmpty(description))
            {
                description = string.Format("{0} {1}", quantity.ToString(), Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(resource).Value.SingularOrPluralToken(quantity)));
            }

            this.ConsumeBells(bell, onSuccess, resourceSprite, description);
        }

        public void ConsumeBells(int bell, Action onSuccess, Sprite sprite, string description)
        {
            if (this.purchaseText == null)
            {
                this.Init();
            }

            this.purchaseText.Object.text = bell.ToString();
            this.purchaseIcon.Object.sprite = Bell;
            resourceIcon1.Object.sprite = sprite;
            resourceIcon2.Object.sprite = sprite;
            purchaseDescription.Object.text = description;

            purchaseButton.Object.onClick.RemoveAllListeners();
            purchaseButton.Object.onClick.AddListener(() =>
            {
                GameState.CurrentState.ResourceMap[Resource.BELL].Value -= bell;
                GameState.CurrentState.ResourceMap[Resource.BELLSSPENT].Value += bell;
                GameState.CurrentState.QueueHighPrioritySave();
                if (onSuccess != null) { onSuccess(); }
                gameObject.SetActive(false);
            });

            this.gameObject.SetActive(true);
        }

        public void ConsumeTaiyaki(int taiyaki, Action onSuccess, short resource, uint quantity)
        {
            Sprite resourceSprite  = Utilities.SpriteFromResource(resource);
            // Unlike the Kash and Bell overloads, this one takes no description and always
            // composes one from quantity and resource name.
            string description = string.Format("{0} {1}", quantity.ToString(), Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(resource).Value.SingularOrPluralToken(quantity)));
            this.ConsumeTaiyaki(taiyaki, onSuccess, resourceSprite, description);
        }

        public void ConsumeTaiyaki(int taiyaki, Action onSuccess, Sprite sprite, string description)
        {
            if (this.purchaseText == null)
            {
                this.Init();
            }

            this.purchaseText.Object.text = taiyaki.ToString();
            this.purchaseIcon.Object.sprite = Taiyaki;
            resourceIcon1.Object.sprite = sprite;
            resourceIcon2.Object.sprite = sprite;
            purchaseDescription.Object.text = description;

            purchaseButton.Object.onClick.RemoveAllListeners();
            purchaseButton.Object.onClick.AddListener(() =>
            {
                GameState.CurrentState.ResourceMap[Resource.TAIYAKI].Value -= taiyaki;
                GameState.CurrentState.ResourceMap[Resource.TAIYAKISPENT].Value += taiyaki;
                GameState.CurrentState.QueueHighPrioritySave();
                if (onSuccess != null) { onSuccess(); }
                gameObject.SetActive(false);
            });

            this.gameObject.SetActive(true);
        }

        private void Init()
        {
            this.purchaseText = new CachedObject<TMP_Text>(this.gameObject, "Dialog/Purchase/Text");
            this.purchaseButton = new CachedObject<Button>(this.gameObject, "Dialog/Purchase");
            this.purchaseIcon = new CachedObject<Image>(this.gameObject, "Dialog/Purchase/Icon");
            resourceIcon1 = new CachedObject<Image>(this.gameObject, "Dialog/Icon 1");
            resourceIcon2 = new CachedObject<Image>(this.gameObject, "Dialog/Icon 2");
            purchaseDescription = new CachedObject<TMP_Text>(this.gameObject, "Dialog/Description");

            // Close only hides the dialog and does not touch any currency.
            transform.Find("Dialog/Close").GetComponent<Button>().onClick.RemoveAllListeners();
            transform.Find("Dialog/Close").GetComponent<Button>().onClick.AddListener(() =>
            {
                gameObject.SetActive(false);
            });
        }

        public void OnEnable()
        {
            // OnEnable can run before any Consume call if the object starts active, so Init is
            // ensured here as well.
            if (purchaseButton == null)
            {
                Init();
            }

            purchaseButton.Object.interactable = false;
            disabledTime = 0.5f;
        }

        public void Update()
        {
            // The button is re-enabled once, when the countdown crosses zero; later frames skip
            // this block because disabledTime is no longer positive.
            if(purchaseButton != null && disabledTime > 0)
            {
                disabledTime -= Time.deltaTime;
                if (disabledTime <= 0.0f)
                {
                    purchaseButton.Object.interactable = true;
                }
            }
        }
    }
}
