/*
 * Runs the gacha screen. Init wires each store item to its basket panel's price buttons, info
 * button, colours and sprites, builds the GachaSystem used for every roll, and subscribes each
 * basket to changes in its owned-pull resource. Each basket panel switches between two modes: in
 * owned-pull mode the Daily button spends one stored pull, and in purchase mode the price buttons
 * show. The Basic basket also offers a free pull every four hours, checked against cached server
 * time. The free-pull state runs in a cycle: UpdateFreeBasketStatus checks availability, a claim
 * or an unavailable result goes to OnFreeBasketUnavailable, and that method's countdown calls
 * UpdateFreeBasketStatus again when it ends.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
	/// <summary>
	/// Drives the gacha screen's four baskets: "Gacha Pull 1" to "Gacha Pull 4" map to Basic,
	/// Uncommon, Premium and Ultimate, each with owned pulls in ResourceMap BASIC_PULL to ULTIMATE_PULL.
	/// </summary>
	public class Gacha : MonoBehaviour
	{
		/// <summary>
		/// Null until Init runs; every pull handler reads it when clicked.
		/// </summary>
		private GachaSystem gachaSystem;

	    public GachaSystem GachaSystem
		{
			get
			{
				return this.gachaSystem;
			}
		}

	    /// <summary>
	    /// Init applies the Premium colours to the Premium and Ultimate baskets and the Regular
	    /// colours to Basic and Uncommon.
	    /// </summary>
	    public Color RegularColor;
	    public Color PremiumColor;

	    public Color RegularTextColor;
	    public Color PremiumTextColor;

	    public Color RegularQuestionColor;
	    public Color PremiumQuestionColor;

	    public Sprite TaiyakiIcon;
	    public Sprite BellIcon;

		/// <summary>
		/// Reports through one of two callbacks whether four hours have passed since the stored
		/// free-pull time, measured on cached server time rather than the device clock. With no
		/// stored date the key defaults to 0, which decodes to the earliest DateTime, so the first
		/// check passes. Because the gap goes through Math.Abs, a stored time more than four hours
		/// ahead of server time also counts as available. Any time error reports unavailable.
		/// </summary>
		private void CheckIfFreePullAvailable(Action onAvailable, Action onUnavailable)
		{
            DateTime lastFreePull = DateTime.FromBinary(PlayerPrefs.GetLong("GachaFreeDate", 0));
			Utilities.CheckCachedServerTime((time, error) =>
			{
				if(error == Utilities.DateTimeError.NoError)
				{
					// Example: a last free pull at 10:00 with server time 13:30 gives 3.5 hours,
					// so unavailable; at 14:00 the gap is exactly 4.0 and passes.
					if(Math.Abs((time - lastFreePull).TotalHours) >= (4.0))
					{
						if(onAvailable != null)
							onAvailable();
					}
					else
					{
						if(onUnavailable != null)
							onUnavailable();
					}
				}
				else
				{
					if(onUnavailable != null)
						onUnavailable();
				}
			});
		}

		/// <summary>
		/// Switches one basket panel between owned-pull mode and purchase mode, based on the
		/// rounded count of its pull resource.
		/// </summary>
		private void UpdateInventoryBasketStatus(GachaBasket basketType)
		{
			string basketName = String.Empty;
			short resourceId = Resource.BASIC_PULL;

			switch(basketType)
			{
				case GachaBasket.Basic:
				{
					basketName = "Gacha Pull 1";
					resourceId = Resource.BASIC_PULL;
					break;
				}
				case GachaBasket.Uncommon:
				{
					basketName = "Gacha Pull 2";
					resourceId = Resource.UNCOMMON_PULL;
					break;
				}
				case GachaBasket.Premium:
				{
					basketName = "Gacha Pull 3";
					resourceId = Resource.PREMIUM_PULL;
					break;
				}
				case GachaBasket.Ultimate:
				{
					basketName = "Gacha Pull 4";
					resourceId = Resource.ULTIMATE_PULL;
					break;
				}
			}

			// The resource value is a double, so rounding makes 0.6 count as one pull and 0.4 as
			// none.
			int quantity = Mathf.RoundToInt((float)GameState.CurrentState.ResourceMap[resourceId].Value);

			if(quantity >= 1)
			{
				// Owned pulls take over the Daily slot: its text is cleared and the price buttons
				// and quantity label are hidden, leaving only the spend button.
				transform.Find($"{basketName}/Daily").gameObject.SetActive(true);
				transform.Find($"{basketName}/Daily").GetComponent<TMP_Text>().text = String.Empty;

				transform.Find($"{basketName}/Button 1").gameObject.SetActive(false);
				transform.Find($"{basketName}/Button 2").gameObject.SetActive(false);

				transform.Find($"{basketName}/Daily/Button/Quantity").gameObject.SetActive(false);

				if(basketType == GachaBasket.Basic && quantity == 0)
				{
					transform.Find($"{basketName}/Daily/Button/Cost").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Gacha_Catsanova");
				}
				else
				{
					// The cost label shows the owned count; for example, 3 pulls fill the
					// localized remaining-pulls format with "3".
					transform.Find($"{basketName}/Daily/Button/Cost").GetComponent<TMP_Text>().text = String.Format(Localization.GetTextFromToken("Gacha_PullsRemaining"), quantity.ToString());
				}

				Button button = transform.Find($"{basketName}/Daily/Button").GetComponent<Button>();
				// Listeners are cleared first because this method runs on every refresh; otherwise
				// each refresh would add one more pull per click.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() =>
				{
					GachaSystem.RolledReward[] rewards = this.gachaSystem.Pull(basketType, false);
					GameState.CurrentState.transform.Find("Popups/Gacha").GetComponent<GachaResults>().Pull(rewards, basketType);

					// The count drops after the roll and is clamped at zero. The panel is then
					// redrawn, so spending the last pull switches it back to purchase mode.
					GameState.CurrentState.ResourceMap[resourceId].Value = Math.Max(0, GameState.CurrentState.ResourceMap[resourceId].Value - 1);

					UpdateInventoryBasketStatus(basketType);
				});
				button.gameObject.SetActive(true);
			}
			else
			{
				// Basic keeps its Daily object because that object holds the free-pull countdown,
				// so only its button is hidden; other baskets hide Daily entirely.
				if(basketType == GachaBasket.Basic)
				{
					transform.Find($"{basketName}/Daily/Button").gameObject.SetActive(false);
				}
				else
				{
					transform.Find($"{basketName}/Daily").gameObject.SetActive(false);
				}

				transform.Find($"{basketName}/Button 1").gameObject.SetActive(true);
				transform.Find($"{basketName}/Button 2").gameObject.SetActive(true);

				transform.Find($"{basketName}/Daily/Button/Quantity").gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Shows a checking message, then asks CheckIfFreePullAvailable. The available branch turns
		/// the Daily button into a free claim; the unavailable branch hands over to
		/// OnFreeBasketUnavailable.
		/// </summary>
		private void UpdateFreeBasketStatus()
		{
			Button freeButton = transform.Find("Gacha Pull 1/Daily/Button").GetComponent<Button>();
			Button button1 = transform.Find("Gacha Pull 1/Button 1").GetComponent<Button>();
			Countdown countdown = transform.Find("Gacha Pull 1/Daily").GetComponent<Countdown>();
			countdown.GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Gacha_Checking");

			CheckIfFreePullAvailable(() =>
			{
				this.FreePullAvailable = true;

				transform.Find("Gacha Pull 1/Daily").gameObject.SetActive(true);

				transform.Find("Gacha Pull 1/Daily/Button/Cost").GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Gacha_Free");

				freeButton.gameObject.SetActive(true);
				// Button 1 is the taiyaki price button, and it stays hidden while the free claim
				// is offered.
				button1.gameObject.SetActive(false);
				freeButton.onClick.RemoveAllListeners();
				freeButton.onClick.AddListener(() =>
				{
					// Server time is checked again when clicked, so a claim only goes through if
					// that check succeeds; on failure the panel moves to the unavailable state
					// without pulling.
					Utilities.CheckCachedServerTime((time, error) =>
					{
						if(error == Utilities.DateTimeError.NoError)
						{
							// Stores the corrected time as the new start of the four-hour wait,
							// before rolling.
							PlayerPrefs.SetLong("GachaFreeDate", Utilities.CorrectedTime.ToBinary());
							GachaSystem.RolledReward[] rewards = this.gachaSystem.Pull(GachaBasket.Basic, false);
							GameState.CurrentState.transform.Find("Popups/Gacha").GetComponent<GachaResults>().Pull(rewards, GachaBasket.Basic);
							// ResourceMap TOTALGACHA appears to count pulls made, not owned pulls;
							// owned pulls live in BASIC_PULL to ULTIMATE_PULL.
							GameState.CurrentState.ResourceMap[Resource.TOTALGACHA].Value += 1;
							OnFreeBasketUnavailable();
						}
						else
						{
							OnFreeBasketUnavailable();
						}
					});
				});

				// The Countdown sits on the same Daily object as this text label, so it is
				// disabled before the label is reused for the reminder.
				countdown.Enabled = false;
				countdown.GetComponent<TMP_Text>().text = Localization.GetTextFromToken("Gacha_ClaimReminder");
			}, this.OnFreeBasketUnavailable);
		}

		/// <summary>
		/// Puts the Basic basket into its waiting state: hides the free button, restores the
		/// taiyaki price button and starts a countdown to the next free pull.
		/// </summary>
		private void OnFreeBasketUnavailable()
		{
			this.FreePullAvailable = false;

			Button freeButton = transform.Find("Gacha Pull 1/Daily/Button").GetComponent<Button>();
			Button button1 = transform.Find("Gacha Pull 1/Button 1").GetComponent<Button>();

			freeButton.gameObject.SetActive(false);
			button1.gameObject.SetActive(true);

			Utilities.CheckCachedServerTime((time, error) =>
			{
				Countdown countdown = transform.Find("Gacha Pull 1/Daily").GetComponent<Countdown>();

				if(error == Utilities.DateTimeError.NoError)
				{
	                DateTime current = Utilities.CorrectedTime;
	                DateTime last = DateTime.FromBinary(PlayerPrefs.GetLong("GachaFreeDate", 0));

	       			// Ends four hours after the stored claim, matching the threshold in
	       			// CheckIfFreePullAvailable; a claim at 10:00 counts down to 14:00. On
	       			// completion UpdateFreeBasketStatus checks again, which closes the loop.
	       			countdown.EndDate = last + TimeSpan.FromHours(4.0);
	                countdown.OnComplete = () =>
	                {
	                   UpdateFreeBasketStatus();
	               	};
	               	countdown.Prefix = Localization.GetTextFromToken("Gacha_Countdown") + " ";
	                countdown.Enabled = true;
				}
				else
				{
					countdown.GetComponent<TMP_Text>().text = String.Empty;
				}
            });

			// Runs last so that any owned Basic pulls reclaim the Daily button as a spend button
			// after the free button was hidden.
			UpdateInventoryBasketStatus(GachaBasket.Basic);
		}

		public Sprite PremiumBasketBack;
		public Sprite PremiumBasketFront;

		public Sprite RegularBasketBack;
		public Sprite RegularBasketFront;

		public Sprite[] BasketSprites;

		/// <summary>
		/// True when any basket has a positive owned-pull value or a free pull is on offer. It
		/// compares the raw double, so any positive fraction counts here even where the panel
		/// rounds it to zero.
		/// </summary>
		public bool PullAvailable
		{
			get
			{
				if(GameState.CurrentState.ResourceMap[Resource.BASIC_PULL].Value > 0)
				{
					return true;
				}
				if(GameState.CurrentState.ResourceMap[Resource.PREMIUM_PULL].Value > 0)
				{
					return true;
				}
				if(GameState.CurrentState.ResourceMap[Resource.ULTIMATE_PULL].Value > 0)
				{
					return true;
				}
				if(GameState.CurrentState.ResourceMap[Resource.UNCOMMON_PULL].Value > 0)
				{
					return true;
				}

				return FreePullAvailable;
			}
		}

		/// <summary>
		/// Written only by the free-basket code, and false until the first availability check
		/// reports.
		/// </summary>
		public bool FreePullAvailable
		{
			get;
			private set;
		}

        /// <summary>
        /// Configures every basket panel from the universe's store items, and must run before any
        /// pull button is used.
        /// </summary>
        public void Init()
        {
            for (int itemIndex = 0; itemIndex < GameState.Universe.GachaStoreItemsLength; ++itemIndex)
            {
                string basketName = string.Empty;
                string priceButtonName = string.Empty;
            	// BASIC_PULL is the fallback if the basket value is outside the four known cases.
            	short resourceId = Resource.BASIC_PULL;

                // storeItem is declared inside the loop body, so each click handler below captures
                // its own item rather than the last one.
                GachaStoreItemModel storeItem = GameState.Universe.GetGachaStoreItem(itemIndex);

                switch(storeItem.Basket)
                {
                    case GachaBasket.Basic:
	                    basketName = "Gacha Pull 1";
	                    resourceId = Resource.BASIC_PULL;
                        break;
                    case GachaBasket.Uncommon:
	                    basketName = "Gacha Pull 2";
	                    resourceId = Resource.UNCOMMON_PULL;
                        break;
                    case GachaBasket.Premium:
	                    basketName = "Gacha Pull 3";
	                    resourceId = Resource.PREMIUM_PULL;
                        break;
	                case GachaBasket.Ultimate:
	                	basketName = "Gacha Pull 4";
	                	resourceId = Resource.ULTIMATE_PULL;
	                	break;
                }

                // Taiyaki items price Button 1 and bell items price Button 2. Only the bell button
                // is switched on here; Button 1 visibility is left to the free-pull and inventory
                // code.
                switch(storeItem.Resource)
                {
                	case Resource.TAIYAKI:
                		priceButtonName = $"{basketName}/Button 1";
                		break;
                	case Resource.BELL:
                		priceButtonName = $"{basketName}/Button 2";
                		transform.Find($"{priceButtonName}").gameObject.SetActive(true);
                		break;
                }

                var purchaseBasket = storeItem.Basket;
                bool premiumBasket = purchaseBasket == GachaBasket.Premium || purchaseBasket == GachaBasket.Ultimate;

                string name = Localization.GetTextFromToken(storeItem.NameToken());
                string key = Localization.GetTextFromToken(storeItem.DescriptionToken());

                transform.Find($"{basketName}/Info").GetComponent<Button>().onClick.RemoveAllListeners();
                transform.Find($"{basketName}/Info").GetComponent<Button>().onClick.AddListener(() =>
                {
                    GachaChance chance = Utilities.GetGameStateComponent<GachaChance>("Popups/Gacha Chances");
                    chance.Init(storeItem.Basket);
                });

                transform.Find($"{basketName}").GetComponent<Image>().color = (premiumBasket) ? PremiumColor : RegularColor;
                // Indexed by the basket enum's numeric value, so BasketSprites needs an entry at
                // each basket's value.
                transform.Find($"{basketName}/Basket Front").GetComponent<Image>().sprite = this.BasketSprites[(byte)purchaseBasket];

                transform.Find($"{basketName}/Basket Front/Question Mark").GetComponent<TMP_Text>().color = (premiumBasket) ? PremiumQuestionColor : RegularQuestionColor;

                transform.Find($"{basketName}/Title").GetComponent<TMP_Text>().text = name;
                transform.Find($"{basketName}/Title").GetComponent<TMP_Text>().color = (premiumBasket) ? PremiumTextColor : Color.white;

                // The Bottom element is shown only on the Basic panel.
                transform.Find($"{basketName}/Bottom").gameObject.SetActive(storeItem.Basket == GachaBasket.Basic);

                var priceButton = transform.Find($"{priceButtonName}").GetComponent<Button>();

                priceButton.transform.Find("Cost").GetComponent<TMP_Text>().text = storeItem.Cost.ToString("n0");
                priceButton.transform.Find("Quantity").GetComponent<TMP_Text>().text = String.Format("x{0}", storeItem.Pulls.ToString());
                priceButton.transform.Find("Quantity").GetComponent<TMP_Text>().color = (premiumBasket) ? PremiumTextColor : RegularTextColor;

                transform.Find($"{basketName}/Daily/Button/Quantity").GetComponent<TMP_Text>().color = (premiumBasket) ? PremiumTextColor : RegularTextColor;

                priceButton.onClick.RemoveAllListeners();
                priceButton.onClick.AddListener(() =>
                {
                    // Passed to the confirm popup with the purchase. One pull of the bundle is
                    // rolled at once and the rest are stored. For example, Pulls 5 adds 4 to the
                    // basket's owned pulls, refreshes the panel, then rolls one. TOTALGACHA rises
                    // by 5 in either branch.
                    Action afterAction = () =>
                    {
                         if(storeItem.Pulls > 1)
                         {
                            GameState.CurrentState.ResourceMap[resourceId].Value += storeItem.Pulls - 1;
                            UpdateInventoryBasketStatus(storeItem.Basket);

                            GachaSystem.RolledReward[] rewards = this.gachaSystem.Pull(purchaseBasket, false);
                            GameState.CurrentState.transform.Find("Popups/Gacha").GetComponent<GachaResults>().Pull(rewards, purchaseBasket);
                         }
                         else
                         {
                            GachaSystem.RolledReward[] rewards = this.gachaSystem.Pull(purchaseBasket, false);
                            GameState.CurrentState.transform.Find("Popups/Gacha").GetComponent<GachaResults>().Pull(rewards, purchaseBasket);
                         }

                         GameState.CurrentState.ResourceMap[Resource.TOTALGACHA].Value += storeItem.Pulls;
                    };

                    // The payment currency picks the confirm popup, and any resource other than
                    // BELL goes to the taiyaki one.
                    if(storeItem.Resource == Resource.BELL)
                    {
                        Utilities.Popups.ConfirmBellPurchase((int)storeItem.Cost, afterAction, Resource.TOTALGACHA, (uint)storeItem.Pulls, String.Empty);
                    }
                    else
                    {
                        Utilities.Popups.ConfirmTaiyakiPurchase((int)storeItem.Cost, afterAction, Resource.TOTALGACHA, (uint)storeItem.Pulls);
                    }
                });

                // Runs once per store item, so a basket sold for both taiyaki and bells gets two
                // subscriptions; OnDestroy removes each of them.
                AttachListener(storeItem.Basket);
            }

            // Built after the loop; the handlers above read the field only when clicked, so they
            // see this instance.
            this.gachaSystem = new GachaSystem(GameState.Universe.Gachas.Value);
        }

        /// <summary>
        /// Subscribes a basket to changes in its owned-pull resource and records how to
        /// unsubscribe. For Basic, the callback reruns the free-pull check, which refreshes
        /// inventory through OnFreeBasketUnavailable when no free pull is offered. Other baskets
        /// refresh their panel directly.
        /// </summary>
        private void AttachListener(GachaBasket basketType)
        {
        	// Any basket value other than the first three falls through to ULTIMATE_PULL.
        	short resourceId = (basketType == GachaBasket.Basic) ? Resource.BASIC_PULL : (basketType == GachaBasket.Uncommon) ? Resource.UNCOMMON_PULL : (basketType == GachaBasket.Premium) ? Resource.PREMIUM_PULL : Resource.ULTIMATE_PULL;

        	ReactiveProperty<double>.Changed callback;

        	if(basketType == GachaBasket.Basic)
        	{
	            callback = value =>
	            {
	                UpdateFreeBasketStatus();
	            };
        	}
        	else
        	{
        		callback = value =>
        		{
        			UpdateInventoryBasketStatus(basketType);
        		};
        	}

            GameState.CurrentState.ResourceMap[resourceId] += callback;

            // The matching removal goes into gachaDisposables so that OnDestroy can detach it.
            this.gachaDisposables.Add(Disposable.Create(() =>
            {
                GameState.CurrentState.ResourceMap[resourceId] -= callback;
            }));
        }

        private void OnDestroy()
        {
            // Detaches every resource callback added by AttachListener so none of them keeps
            // calling into this destroyed component.
            this.gachaDisposables.DisposeAll();
        }

        /// <summary>
        /// Initialised at declaration so AttachListener can add to it during Init.
        /// </summary>
        private DisposableList gachaDisposables = new DisposableList();
	}
}
