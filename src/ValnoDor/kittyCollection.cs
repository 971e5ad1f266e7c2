/*
 * Runs the kitty collection dialog. Init filters every kitty by rarity, rebuilds one button per
 * kitty from the owned or locked prefab, and sizes the scroll content to fit. SelectKitty fills
 * the portrait, reward, favourite-craft and upgrade-purchase views for one kitty and records it as
 * selectedKitty. AddKitty and RemoveKitty act on that selected kitty through the Kitty Panel's
 * slots, then re-run SelectKitty and Init to refresh the display. A coroutine loads missing icons,
 * and SetIcon patches buttons by matching indices in displayedKitties to child indices under the
 * content object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
    public class KittyCollection : MonoBehaviour
	{
		public Button CollectionPrefab;
		public Button CollectionLockedPrefab;
		
		/// <summary>
		/// Holds the filter from the last Init, so refreshes keep the same view. Its default value
		/// 0 is what makes the first Init start the icon loader.
		/// </summary>
		Rarity currentRarity;
		/// <summary>
		/// Kitties in the same order their buttons were created. SetIcon relies on index i here
		/// matching child i of the content object.
		/// </summary>
		KittyData[] displayedKitties;
		KittyData selectedKitty;

		/// <summary>
		/// Maps a sort code from the UI to a rarity filter. Code -1 also clears the selection, so
		/// Init picks the first filtered kitty that has an asset bundle. Any unlisted code does
		/// nothing.
		/// </summary>
		public void SortBy(int type)
		{
			switch(type)
			{
				case -1:
					selectedKitty = null;
					Init (Rarity.All);
					break;
				case 0:
					Init (Rarity.All);
					break;
				case 1:
					Init (Rarity.Common);
					break;
				case 2:
					Init (Rarity.Uncommon);
					break;
				case 3:
					Init (Rarity.Rare);
					break;
				case 4:
					Init (Rarity.Legendary);
					break;
				case 5:
					Init (Rarity.Supreme);
					break;
			}
		}

		Audio gameAudio;

		public void Init(Rarity rarity = Rarity.All)
		{
            Kitties panel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
            Transform kittyContent = transform.Find ("Dialog/Layout/Left Panel/Kitties/Content");
			gameAudio = GameState.CurrentState.GetComponent<Audio> ();

            // Icon loading starts only while currentRarity still holds its default, which is
            // before the first Init finishes.
            if (currentRarity == 0)
            {
                GameState.CurrentState.StartCoroutine(LoadMissingIcons(panel, kittyContent));
            }

			List<KittyData> filteredKitties = new List<KittyData>();
			foreach (var kvp in panel.AllKitties)
			{
				// Rarity is tested as a bit mask, so a kitty passes when its DuplicateRarity
				// shares any bit with the filter.
				if((kvp.Value.DuplicateRarity & rarity) != 0)
				{
                    filteredKitties.Add(kvp.Value);
				}
			}

            // Old buttons are destroyed immediately rather than at the end of the frame, so new
            // children start at index 0 and stay aligned with displayedKitties.
            Utilities.DestroyChildrenImmediate(kittyContent);
            for (int i = 0;  i < filteredKitties.Count; i++)
			{
                var kitty = filteredKitties[i];
                // With no selection, the first filtered kitty that has an asset bundle is
                // selected. Kitties without a bundle are passed over because SelectKitty loads its
                // portrait from the bundle. After one selection, selectedKitty is set, so later
                // kitties are not selected.
                if (selectedKitty == null && kitty.AssetBundle != null)
                {
                    SelectKitty(kitty);
                }

                bool owned = panel.UnlockedKitties.Contains(kitty.Id);
                bool active = panel.IsKittyActive(kitty.Id);
                // Locked kitties get only an icon; they have no name, level, rarity or click
                // listener.
                Button button = owned ? Instantiate(CollectionPrefab, kittyContent) : Instantiate(CollectionLockedPrefab, kittyContent);
				Image icon = button.transform.Find("Background/Icon").GetComponent<Image>();

				icon.sprite = kitty.Icon;
                
                if(owned)
                {
                    // Level is zero-based and 10 is shown as the max label; for example, Level 4
                    // displays as 5.
                    button.transform.Find("Heart/Level").GetComponent<TMP_Text>().text = kitty.Level != 10 ? (kitty.Level + 1).ToString() : Localization.GetTextFromToken("KittyCollection_MaxLevel");
                    button.transform.Find("Background/Active").gameObject.SetActive(active);
                    button.transform.Find ("Name").GetComponent<TMP_Text> ().text = Localization.GetTextFromToken(kitty.Data.NameToken());
					button.transform.Find ("Rarity").GetComponent<Image> ().sprite = panel.Rarities [Utilities.SpriteIndexFromRarity (kitty.DuplicateRarity)];
					// The lambda captures the loop-local kitty, so each button selects its own
					// kitty rather than the last one in the loop.
					button.onClick.AddListener (() => {
						SelectKitty (kitty);
						gameAudio.PlayOnce (Audio.BuiltInSounds.ClickKitty);
					});
                }
			}

            displayedKitties = filteredKitties.ToArray();
            currentRarity = rarity;

			// The content height allows 160 units per row of three buttons. For example, 7 kitties
			// give Ceil(7 / 3) = 3 rows, for a height of 480.
			kittyContent.GetComponent<RectTransform> ().sizeDelta = new Vector2 (kittyContent.GetComponent<RectTransform> ().sizeDelta.x, 160 * Mathf.Ceil ((float)filteredKitties.Count / 3));

			transform.Find ("Dialog/Layout/Left Panel/Icon/Unlocked").GetComponent<TMP_Text> ().text = string.Format (Localization.GetTextFromToken ("KittyCollection_Unlocked"), panel.UnlockedKitties.Count.ToString (), panel.AllKitties.Count.ToString ());
			gameObject.SetActive (true);
			// The scroll view is reset to the top after the list is rebuilt.
			transform.Find ("Dialog/Layout/Left Panel/Kitties").GetComponent<ScrollRect> ().verticalNormalizedPosition = 1;
		}

		public Color[] RarityBackgrounds;
		public Color[] RarityForegrounds;
		public Sprite RankUp;

		/// <summary>
		/// Loads the kitty's "date" sprite from its asset bundle and sizes the portrait to 40% of
		/// the texture. For example, a 1000×800 texture is shown at 400×320.
		/// </summary>
		void SelectKitty(KittyData kitty)
		{
            Transform kittyDetails = transform.Find ("Dialog/Layout/Cat Panel");
            Transform kittyUnlock = transform.Find ("Dialog/Layout/Cat Details");

			Kitties panel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
            Sprite loadSprite = kitty.AssetBundle.LoadAsset<Sprite>("date");
                
            Vector2 loadSize = 0.4f * new Vector2(loadSprite.texture.width, loadSprite.texture.height);
                        
            bool active = panel.IsKittyActive(kitty.Id);

            kittyDetails.Find ("Background/Cat").GetComponent<Image> ().sprite = loadSprite;
            kittyDetails.Find("Background/Cat").GetComponent<Image>().rectTransform.sizeDelta = loadSize;

			kittyUnlock.Find ("Text").GetComponent<TMP_Text> ().text = Localization.GetTextFromToken (kitty.Data.NameToken());

			kittyUnlock.Find("Upgrade/Progress/Rarity").GetComponent<Image>().sprite = panel.Rarities[Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity)];
            kittyDetails.Find("Rewards/Rarity").GetComponent<Image>().sprite = panel.Rarities[Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity)];
            kittyDetails.Find("Rewards").GetComponent<Image>().color = RarityBackgrounds[Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity)];
            kittyDetails.Find("Rewards/Inner").GetComponent<Image>().color = RarityForegrounds[Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity)];
            
            TMP_Text description = kittyUnlock.Find("Description").GetComponent<TMP_Text>();
            description.text = Localization.GetTextFromToken(kitty.Data.DescriptionToken());

            // The reward key is the rarity's sprite index plus one.
            var rarityReward = GameState.Universe.RarityRewardsByKey((short)(Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity) + 1));
            Transform rarityRewardText = kittyDetails.Find("Rewards/Inner");
            rarityRewardText.transform.Find("Text 1").GetComponent<TMP_Text>().text = string.Format("+{0}", rarityReward.Value.TaiyakiReward.ToString());
            rarityRewardText.transform.Find("Text 2").GetComponent<TMP_Text>().text = string.Format("+{0}%", rarityReward.Value.SugarReward.ToString());
            rarityRewardText.transform.Find("Text 3").GetComponent<TMP_Text>().text = string.Format("x{0}", rarityReward.Value.CativityImpact.ToString());

			// The kitty's favourite craft is looked up by id. Its icon is hidden when the craft's
			// resource has no sprite.
			Craft loveCraft = CraftManager.GetCrafts().Find (c => c.Data.Id == kitty.Data.FavoriteCraft);
			Sprite icon = Utilities.SpriteFromResource (loveCraft.Data.Resource);
			kittyUnlock.Find ("Loves/Icon").GetComponent<Image> ().sprite = icon;
			kittyUnlock.Find ("Loves/Icon").gameObject.SetActive (icon != null);

            int lowerBound;
            int upperBound;
            // Progress is measured inside the current duplicate band. For example, with bounds 10
            // and 30 and 15 duplicates, the bar shows 5/20 with a fill of 0.25. The upgrade cost
            // is then (30 − 15) times the per-duplicate cost. Supreme kitties instead show a full
            // bar and "Complete!".
            kitty.GetDuplicateData(out lowerBound, out upperBound);
            int diff = upperBound - lowerBound;
            int duplicates = kitty.Duplicates - lowerBound;

            int upgradeCost = ((upperBound - kitty.Duplicates) * kitty.GetDuplicateCost());
            int upgradeMax = upperBound;
            
            kittyUnlock.Find("Upgrade/Progress/Fill").GetComponent<Image>().fillAmount = kitty.DuplicateRarity == Rarity.Supreme ? 1 : (float)duplicates / diff;
            kittyUnlock.Find("Upgrade/Text").GetComponent<TMP_Text>().text = kitty.DuplicateRarity != Rarity.Supreme ? string.Format("{0}/{1}", duplicates.ToString("N0"), diff.ToString("N0")) : "Complete!";
            kittyUnlock.Find("Upgrade/Purchase/Text").GetComponent<TMP_Text>().text = upgradeCost.ToString();

            // The purchase button is hidden when the cost works out to 0, as when duplicates
            // already equal the upper bound.
            kittyUnlock.Find("Upgrade/Purchase").gameObject.SetActive(upgradeCost != 0); 
            // Old listeners are cleared because SelectKitty reuses the same button on every
            // selection; without this, one click would run every earlier purchase.
            kittyUnlock.Find("Upgrade/Purchase").GetComponent<Button>().onClick.RemoveAllListeners();
            kittyUnlock.Find("Upgrade/Purchase").GetComponent<Button>().onClick.AddListener(() =>
            {
                Utilities.Popups.ConfirmBellPurchase(upgradeCost, () =>
                {
                    // After a confirmed purchase, duplicates are set to the upper bound captured
                    // at selection time. The kitty is then saved, and both the detail view and the
                    // list are refreshed.
                    kitty.Duplicates += upgradeMax - kitty.Duplicates;
                    kitty.StoreState();
                    GameState.CurrentState.QueueSave();
                    SelectKitty(kitty);
                    Init(currentRarity);
                },
                RankUp,
                "Upgrade " + Localization.GetTextFromToken(kitty.Data.NameToken()));
            });

            selectedKitty = kitty;
		}

		/// <summary>
		/// A kitty counts as having progress when its current date is nonzero or any requirement is
		/// positive. In that case a warning is shown, and its Yes button clears that progress and
		/// calls RemoveKitty again. The second call then takes the no-progress branch and removes
		/// the kitty. Without a selection, the method does nothing.
		/// </summary>
		public void RemoveKitty()
		{
			if (selectedKitty == null) {
				return;
			}

			bool hasProgress = false;
			if (selectedKitty.Kitty != null) {
				hasProgress = selectedKitty.Kitty.CurrentDate != 0;
				for (int i = 0; i < selectedKitty.Kitty.Requirements.Length && !hasProgress; i++) {
					hasProgress = selectedKitty.Kitty.Requirements [i] > 0;
				}
			}
			if (hasProgress) {
				transform.Find ("Swap Warning/Dialog/Buttons/Yes Button").GetComponent<Button> ().onClick.RemoveAllListeners ();
				transform.Find ("Swap Warning/Dialog/Buttons/Yes Button").GetComponent<Button> ().onClick.AddListener (() => {
                    selectedKitty.Kitty.CurrentDate = 0;
                    selectedKitty.Kitty.DateCooldown.Value = 0;
                    selectedKitty.Kitty.AutoRunDate = false;
                    selectedKitty.Kitty.SaveCurrentTime();
                    for (int i = 0; i < selectedKitty.Kitty.Requirements.Length; i++) {
                        selectedKitty.Kitty.Requirements [i] = 0;
                    }
					selectedKitty.Kitty.StoreState ();
                    GameState.CurrentState.transform.Find ("Kitty Panel").GetComponent<Kitties>().UpdatePlayTime();
					RemoveKitty ();
				});

				transform.Find ("Swap Warning").gameObject.SetActive (true);
			} else {

				Kitties panel = GameState.CurrentState.transform.Find ("Kitty Panel").GetComponent<Kitties> ();
				// If the selected kitty is the one currently in play, the panel is cleared before
				// the kitty is removed.
				if (Kitties.CurrentKitty != null && Kitties.CurrentKitty.Data.Id == selectedKitty.Id) {
					panel.SetKitty (null);
				}
				// Only a kitty in the active set is unsubscribed from updates and cleared from
				// every slot that holds it. An inactive kitty changes nothing here.
				if (panel.ActiveKitties.Contains (selectedKitty.Kitty)) {
					GameState.CurrentState.Unsubscribe (selectedKitty.Kitty as IUpdateable);
                    for (int i = 0; i < selectedKitty.Kitty.Requirements.Length; i++) {
                        selectedKitty.Kitty.Requirements[i] = 0;
                    }
                    selectedKitty.Kitty.StoreState ();
					for (int i = 0; i < panel.KittySlots.Length; i++) {
						if (panel.KittySlots [i] == selectedKitty) {
							panel.KittySlots [i] = null;
						}
					}
					panel.UpdateKittySlots ();
					panel.StoreState ();
					GameState.CurrentState.QueueSave ();
					SelectKitty (selectedKitty);
					Init (currentRarity);

                    // A new current kitty is chosen as the first one in ActiveKitties, or null
                    // when that set is empty.
                    if(Kitties.CurrentKitty == selectedKitty.Kitty)
                    {
                        Kitty firstActiveKitty = null;
                        foreach(var kitty in panel.ActiveKitties)
                        {
                            if(firstActiveKitty == null)
                            {
                                firstActiveKitty = kitty;
                            }
                        }
                        panel.SetKitty(firstActiveKitty);
                    }
				}
			}
		}

		/// <summary>
		/// Places the selected kitty in the first empty slot and resets its date state and
		/// cooldown. Nothing happens if the kitty is already active, no kitty is selected, or every
		/// slot is full.
		/// </summary>
		public void AddKitty()
		{
			if (selectedKitty == null) {
				return;
			}

			Kitties panel = GameState.CurrentState.transform.Find ("Kitty Panel").GetComponent<Kitties> ();

			if (!panel.IsKittyActive (selectedKitty.Id)) {
				KittyData[] kittySlots = panel.KittySlots;
				bool hasAdded = false;
				for (int i = 0; i < kittySlots.Length && !hasAdded; i++) {
					if (kittySlots [i] == null) {
						kittySlots [i] = selectedKitty;
						hasAdded = true;
					}
				}
				if (hasAdded) {
					panel.UpdateKittySlots ();
					panel.StoreState ();
					SelectKitty (selectedKitty);

                    selectedKitty.Kitty.CurrentDate = 0;
                    selectedKitty.Kitty.AutoRunDate = false;
					selectedKitty.Kitty.DateCooldown.Value = 0;
					selectedKitty.StoreState ();
					GameState.CurrentState.QueueSave ();
					Init (currentRarity);
				}
			}
		}

        /// <summary>
        /// Walks all kitties and waits for each missing icon to load in turn. Each finished load is
        /// passed through EditTexture to SetIcon.
        /// </summary>
        IEnumerator LoadMissingIcons(Kitties kittyPanel, Transform kittyContent)
        {
            foreach (var kitty in kittyPanel.AllKitties)
            {
               if (kitty.Value.Icon == null)
                {
                    void EditTexture(KittyData data)
                    {
                        SetIcon(data, kittyContent);
                    }

                    yield return kitty.Value.LoadIconAsync(EditTexture);
                }
            }
        }

        /// <summary>
        /// Updates the button whose displayedKitties index matches the loaded kitty; the
        /// child-count check skips indices that have no button. When the loaded kitty is also the
        /// selected one, the portrait is reloaded from its asset bundle as well.
        /// </summary>
        void SetIcon(KittyData data, Transform kittyContent)
        {
            for(int i = 0; i < displayedKitties.Length; i++)
            {
                if(displayedKitties[i] == data && kittyContent.childCount > i)
                {
                    kittyContent.GetChild(i).Find("Background/Icon").GetComponent<Image>().sprite = data.Icon;
                }

                if(selectedKitty == data)
                {
                    Transform kittyDetails = transform.Find ("Dialog/Layout/Cat Panel");
                    kittyDetails.Find ("Background/Cat").GetComponent<Image> ().sprite = data.AssetBundle.LoadAsset<Sprite>("date");
                }
            }
        }
	}
}
