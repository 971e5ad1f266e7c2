/*
 * Opens a dialog that sells a given number of time blocks for bells. Purchase shows the bell count
 * and the price, and enables the buy button only when enough bells are held. It wires that button
 * to a bell-purchase confirmation whose callback adds the blocks, queues a high-priority save,
 * runs the caller's onPurchase and closes the dialog. Init caches the lookups once and wires the
 * Store and Close buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
	public class PurchaseTimeBlocks: MonoBehaviour
	{
		private CachedObject<TMP_Text> inventoryText;
		private CachedObject<TMP_Text> purchaseText;
		private CachedObject<Button> purchaseButton;

		public void Purchase(int requiredTimeBlocks, System.Action onPurchase)
		{
			if (inventoryText == null) // Only Init Prefab Needed
			{
				Init();
			}
			// The price grows linearly: 3 blocks cost three times BELL_COST_PER_TIME_BLOCK.
			int cost = requiredTimeBlocks * Store.BELL_COST_PER_TIME_BLOCK;
			var qty = (int) GameState.CurrentState.ResourceMap[Resource.BELL].Value;
			inventoryText.Object.text = string.Format(Localization.GetTextFromToken("PurchaseTimeBlocks_Current"), qty.ToString());
			purchaseText.Object.text = cost.ToString();
			purchaseButton.Object.interactable = (cost <= qty);
			// Old listeners are cleared, so a button left from an earlier call can't buy that
			// call's count or run its callback.
			purchaseButton.Object.onClick.RemoveAllListeners();
			purchaseButton.Object.onClick.AddListener(() =>
			{
				Utilities.Popups.ConfirmBellPurchase(cost, () =>
				{
					// This runs only after ConfirmBellPurchase accepts.
					GameState.CurrentState.ResourceMap[Resource.TIMEBLOCK].Value += requiredTimeBlocks;
					GameState.CurrentState.QueueHighPrioritySave();
					if(onPurchase != null)
                    {
						onPurchase.Invoke();
                    }
					this.gameObject.SetActive(false);
				}, Resource.TIMEBLOCK, (uint) requiredTimeBlocks, string.Empty);
			});

			this.gameObject.SetActive(true);
		}

		private void Init()
		{
			inventoryText = new CachedObject<TMP_Text>(this.gameObject, "Dialog/Bells");
			purchaseText = new CachedObject<TMP_Text>(this.gameObject, "Dialog/Instant Purchase/Text");
			purchaseButton = new CachedObject<Button>(this.gameObject, "Dialog/Instant Purchase");

			transform.Find("Dialog/Store").GetComponent<Button>().onClick.RemoveAllListeners();
			transform.Find("Dialog/Store").GetComponent<Button>().onClick.AddListener(() =>
			{
				GameState.CurrentState.SelectPanel(GameState.Panel.Store);
				this.gameObject.SetActive(false);
			});

			// Close Popup
			transform.Find("Dialog/Close").GetComponent<Button>().onClick.RemoveAllListeners();
			transform.Find("Dialog/Close").GetComponent<Button>().onClick.AddListener(() =>
			{
				this.gameObject.SetActive(false);
			});
		}
	}
}
