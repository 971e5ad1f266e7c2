/*
 * Lists the craft items that can be given to the current kitty, sorted by how many are owned, and
 * drives the Confirm Craft popup, where the amount is picked with a slider. Display rebuilds the
 * grid and marks the item the kitty still needs. It wires each button to the Crafts panel when
 * none of that item is owned, and to ConfirmCraft otherwise. ConfirmCraft stores the owned count
 * and hearts per item in fields that ConfirmCommonUse, the slider handler and Plus/Minus read, so
 * it must run before them. The Buy handler spends the crafts, advances the kitty's requirements
 * and hearts, saves, and reports the craft id through onPurchase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    public class CraftSelection : MonoBehaviour
    {
        /// <summary>
        /// Static set of the resource ids that crafts produce, shared by all instances and rebuilt
        /// whenever its size differs from the craft count.
        /// </summary>
        static HashSet<short> craftResources;
        private CachedObject<GridLayoutGroup> craftContent;
        /// <summary>
        /// Resource properties that OnEnable gave the UpdateCount listener, kept so OnDisable can
        /// remove exactly those listeners.
        /// </summary>
        private List<ReactiveProperty<double>> boundResources = new List<ReactiveProperty<double>>();
        
        public GameObject ItemPrefab;
        /// <summary>
        /// Owned count of the craft in the open popup; the slider's 0 to 1 value is scaled by it to
        /// get an amount.
        /// </summary>
        private double availableQuantity;
        /// <summary>
        /// Hearts for one item of that craft, multiplied by 22 when the craft is the current
        /// kitty's favorite.
        /// </summary>
        private double heartsPerItem;
        /// <summary>
        /// Callback passed to Display and reused when OnEnable or a count change redraws the list.
        /// </summary>
        private Action<short> onPurchase;
        private CachedObject<TMP_Text> confirmAmount;
        private CachedObject<TMP_Text> heartAmount;

        /// <summary>
        /// Sorts by quantity with the largest first, then by the craft's list index.
        /// </summary>
        private class ResourcePair : IComparable<ResourcePair>
        {
            public short Id;
            public double Quantity;
            public double ListIndex;

            public ResourcePair(short id, double qty, double listIndex)
            {
                Id = id;
                Quantity = qty;
                ListIndex = listIndex;
            }

            /// <summary>
            /// Negating the quantity comparison puts larger quantities first; for example,
            /// quantities 2, 5, 5 at indices 0, 1, 2 sort to index 1, index 2, index 0.
            /// </summary>
            public int CompareTo(ResourcePair other)
            {
                if (Quantity != other.Quantity)
                {
                    return -this.Quantity.CompareTo(other.Quantity);
                }
                return this.ListIndex.CompareTo(other.ListIndex);
            }
        }

        /// <summary>
        /// Returns the first non-date requirement of the kitty's next level that targets a craft
        /// resource and is not yet met, along with the amount still missing: for a target of 5 with
        /// progress 2, Quantity is 3. With no current kitty, at level 10, or with nothing
        /// outstanding, it returns a default requirement.
        /// </summary>
        private KittyResourceRequirement GetKittyResourceRequirement()
        {
            // Update if needed
            if (craftResources == null || craftResources.Count != CraftManager.GetCrafts().Count)
            {
                craftResources = new HashSet<short>();
                foreach (Craft craft in CraftManager.GetCrafts())
                {
                    craftResources.Add(craft.Data.Resource);
                }
            }

            Kitty currentKitty = Kitties.CurrentKitty;
            if (currentKitty == null || currentKitty.Level == 10)
            {
                return new KittyResourceRequirement();
            }

            for (int i = 0; i < currentKitty.Data.Data.LevelRequirementLength; i++)
            {
                LevelRequirementModel requirement = currentKitty.Data.LevelRequirement(i).Value;
                if (requirement.Requirement == RequirementType.Date)
                {
                    continue;
                }

                // Requirements aimed at resources that no craft produces are skipped, because this
                // list can only supply craft items.
                if (!craftResources.Contains(requirement.Target(currentKitty.Level + 1)))
                {
                    continue;
                }

                // Requirements[i] holds the kitty's progress on requirement i, indexed in step
                // with LevelRequirement(i).
                if (currentKitty.Requirements[i] >= requirement.Value(currentKitty.Level + 1))
                {
                    continue;
                }

                return new KittyResourceRequirement()
                {
                    Quantity = requirement.Value(currentKitty.Level + 1) - currentKitty.Requirements[i],
                    ResourceId = requirement.Target(currentKitty.Level + 1)
                };
            }

            return new KittyResourceRequirement();
        }

        private void UpdateCount(double count)
        {
            // A change to any bound craft count rebuilds the whole list; the new value itself is
            // not used.
            Display(this.onPurchase);
        }

        private void OnDisable()
        {
            foreach (ReactiveProperty<double> resourceWithCounter in boundResources)
            {
                resourceWithCounter.RemoveLateListener(UpdateCount);
            }
            boundResources.Clear();
        }

        /// <summary>
        /// Before tutorial state 64 nothing is bound, scrolling and Close are disabled, and only
        /// the crane is listed.
        /// </summary>
        private void OnEnable()
        {
            // Cleared first so the list holds only the properties bound in this call.
            boundResources.Clear();
            if (Tutorial.TutorialState >= 64)
            {
                foreach (Craft craft in CraftManager.GetCrafts())
                {
                    boundResources.Add(GameState.CurrentState.ResourceMap[craft.Data.Resource]);
                    GameState.CurrentState.ResourceMap[craft.Data.Resource].AddLateListener(UpdateCount);
                }
            }
            // Redraws with the stored callback. When Display activated the object itself, this
            // nested call runs after Display has already saved onPurchase.
            Display(onPurchase);
            transform.Find("Scroll View").GetComponent<ScrollRect>().enabled = Tutorial.TutorialState >= 64;
            transform.Find("Close").GetComponent<Button>().interactable = Tutorial.TutorialState >= 64;
        }

        public void Display(Action<short> onPurchase)
        {
            // Stored before the activation below, because SetActive(true) runs OnEnable, which
            // calls Display again using this field.
            this.onPurchase = onPurchase;

            if (this.craftContent == null)
            {
                this.craftContent = new CachedObject<GridLayoutGroup>(this.gameObject, "Scroll View/Content");
            }

            List<ResourcePair> consumables = new List<ResourcePair>();
            for (int i = 0; i < CraftManager.GetCrafts().Count; i++)
            {
                Craft craft = CraftManager.GetCrafts()[i];
                ResourceModel resource = GameState.Universe.GetResource(craft.Data.Resource);
                double resourceQty = craft.Count.Value;

                if (Tutorial.TutorialState < 64)
                {
                    if (resource.Id == Resource.CRANE)
                    {
                        consumables.Add(new ResourcePair(resource.Id, resourceQty, i));
                    }
                }
                else
                {
                    consumables.Add(new ResourcePair(resource.Id, resourceQty, i));
                }
            }

            // Sorted with ResourcePair.CompareTo: most owned first, ties in craft list order.
            consumables.Sort();

            int size = 0;
            foreach (var pair in consumables)
            {
                size++;
            }

            // Surplus children are destroyed and missing ones instantiated so that child i shows
            // consumables[i]. Destroy takes effect after the frame, but the fill loop below only
            // reads indices below consumables.Count, and all of those exist.
            int childCount = this.craftContent.Object.transform.childCount;

            for (int i = size; i < childCount; i++)
            {
                Destroy(this.craftContent.Object.transform.GetChild(i).gameObject);
            }

            for (int i = childCount; i < size; i++)
            {
                Instantiate(ItemPrefab, this.craftContent.Object.transform);
            }

            KittyResourceRequirement requirement = GetKittyResourceRequirement();

            for (int i = 0; i < consumables.Count; i++)
            {
                ResourcePair pair = consumables[i];
                Craft prefabCraft = CraftManager.GetCraft(pair.Id);
                ResourceModel resource = GameState.Universe.GetResource(pair.Id);
                GameObject prefab = craftContent.Object.transform.GetChild(i).gameObject;

                prefab.GetComponent<RectTransform>().localScale = Vector3.one;
                prefab.transform.Find("Count/Text").GetComponent<TMP_Text>().text = Utilities.ToPrefixedNumber(pair.Quantity, true);
                prefab.transform.Find("Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(resource.SingularToken());

                if (pair.Id == requirement.ResourceId && Kitties.CurrentKitty != null)
                {
                    prefab.transform.Find("Kitty").gameObject.SetActive(true);
                    prefab.transform.Find("Kitty/Mask/Icon").GetComponent<Image>().sprite = Kitties.CurrentKitty.Data.Icon;
                }
                else
                {
                    prefab.transform.Find("Kitty").gameObject.SetActive(false);
                }
                // The kitty's needed item offers the outstanding amount, at least 1 and at most
                // what is owned: owning 7 with 3 needed gives 3, and with 0.5 needed gives 1.
                // Every other item offers 1.
                int requestedQuantity = pair.Id == requirement.ResourceId ? (int)Mathf.Min((float)pair.Quantity, Mathf.Max(1, (float)requirement.Quantity)) : 1;
                prefab.GetComponent<Button>().onClick.RemoveAllListeners();
                prefab.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        // With none owned, the button opens the Crafts panel on this craft and
                        // hides the list, so ConfirmCraft only runs when at least one item is
                        // available.
                        if (prefabCraft.Count.Value < 1)
                        {
                            CraftPanel craftPanel = GameState.CurrentState.transform.Find("Craft Panel").GetComponent<CraftPanel>();
                            GameState.CurrentState.SelectPanel(GameState.Panel.Crafts);
                            craftPanel.Select(prefabCraft.Data.Id);
                            this.gameObject.SetActive(false);
                        }
                        else
                        {
                            ConfirmCraft(prefabCraft, prefab, requestedQuantity);
                        }
                    });

                // Locked crafts stay in the list but cannot be clicked, and they show the Locked
                // overlay.
                prefab.GetComponent<Button>().interactable = prefabCraft.Unlocked;
                prefab.transform.Find("Locked").gameObject.SetActive(!prefabCraft.Unlocked);
                if (Utilities.IdToSprite.ContainsKey(pair.Id))
                {
                    prefab.transform.Find("Icon").GetComponent<Image>().sprite = Utilities.IdToSprite[pair.Id];
                }
                // Items with fewer than one owned are drawn at 30% opacity.
                prefab.transform.Find("Icon").GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, consumables[i].Quantity >= 1 ? 1.0f : 0.3f);
            }

            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sets the fields that ConfirmCommonUse and the slider handler read, then fills the popup
        /// and replaces the Buy listener with one bound to this craft and list item.
        /// </summary>
        private void ConfirmCraft(Craft craft, GameObject prefab, int quantity)
        {
            Transform popup = GameState.CurrentState.transform.Find("Popups/Confirm Craft");
            Sprite sprite = null;
            // sprite stays null when the craft's resource has no entry, and that also suppresses
            // the particle burst after buying.
            Utilities.IdToSprite.TryGetValue(craft.Data.Resource, out sprite);
            availableQuantity = craft.Count.Value;
            heartsPerItem = craft.Data.HeartsGenerated;
            if (Kitties.CurrentKitty != null)
            {
                if (Kitties.CurrentKitty.Data.Data.FavoriteCraft == craft.Data.Id)
                {
                    heartsPerItem *= 22;
                }
            }

            popup.gameObject.SetActive(true);
            this.ConfirmCommonUse(craft.Data.Resource, sprite, Localization.GetTextFromToken(craft.Data.NameToken()), quantity);
            Button buyButton = popup.transform.Find("Dialog/Buttons/Buy").GetComponent<Button>();

            buyButton.onClick.RemoveAllListeners();
            buyButton.onClick.AddListener(() =>
            {
                if(Kitties.CurrentKitty == null)
                {
                    return;
                }

                Kitty kitty = Kitties.CurrentKitty;
                // The slider value times the owned count gives the amount to use; for example, 0.3
                // of 10 rounds to 3.
                float quantityToUse = Mathf.Round(popup.transform.Find("Dialog/Slider/Slider Handle").GetComponent<Slider>().Value.Value * (float)availableQuantity);

                // availableQuantity was captured when the popup opened, so this checks the amount
                // against the count as it is now.
                if(quantityToUse > craft.Count.Value)
                {
                    return;
                }

                craft.Count.Value -= quantityToUse;
                craft.StoreState();

                // Requirements advance only below level 10, the same bound
                // GetKittyResourceRequirement uses.
                if (kitty.Level < 10)
                {
                    for (int i = 0; i < kitty.Data.Data.LevelRequirementLength; i++)
                    {
                        var requirement = kitty.Data.LevelRequirement(i).Value;
                        if (requirement.Requirement == RequirementType.Date)
                        {
                            continue;
                        }

                        if (requirement.Target(kitty.Level + 1) == craft.Data.Resource)
                        {
                            // Progress goes to each non-date requirement that targets this
                            // resource. Hearts are added once for each requirement that targets
                            // hearts.
                            kitty.Requirements[i] += quantityToUse;
                            kitty.StoreState();
                        }

                        if (requirement.Target(kitty.Level + 1) == Resource.HEART)
                        {
                            GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().AddHearts(kitty, heartsPerItem * quantityToUse, true);
                        }
                    }
                }

                // After a purchase, both the popup and the list close.
                GameState.CurrentState.QueueSave();
                popup.gameObject.SetActive(false);
                this.gameObject.SetActive(false);

                if (!Settings.ParticlesDisabled && sprite != null)
                {
                    ParticleSystem kittyParticles = GameState.CurrentState.transform.Find("Kitty Panel/Gift Particles").GetComponent<ParticleSystem>();
                    kittyParticles.transform.position = prefab.transform.position;
                    kittyParticles.GetComponent<UIParticleSystem>().particleSprite = sprite;
                    // Particles burst from the clicked item's position, one per item used, capped
                    // at 20.
                    kittyParticles.Emit(Mathf.Min(20, (int)quantityToUse));
                }

                if (onPurchase != null)
                {
                    onPurchase(craft.Data.Id);
                }
            });
        }

        private void ConfirmSliderValueChanged(float value)
        {
            // Shows the amount and hearts for the current slider position: value 0.5 with 8 owned
            // and 2 hearts each reads x4 and Gives: 8 Hearts.
            double quantity = Math.Round(value * this.availableQuantity);
            this.confirmAmount.Object.text = "x" + quantity.ToString(CultureInfo.InvariantCulture);
            this.heartAmount.Object.text = string.Format("Gives: {0} Hearts", (quantity * this.heartsPerItem).ToString("n0"));
        }

        private void ConfirmCommonUse(short resourceId, Sprite icon, string name, int quantity)
        {
            Transform popup = GameState.CurrentState.transform.Find("Popups/Confirm Craft");
            // confirmAmount acts as the first-use flag, so the slider listener is added once per
            // instance and not on every popup opening.
            if (this.confirmAmount == null)
            {
                this.confirmAmount = new CachedObject<TMP_Text>(popup.gameObject, "Dialog/Count/Text");
                this.heartAmount = new CachedObject<TMP_Text>(popup.gameObject, "Dialog/Hearts");
                popup.transform.Find("Dialog/Slider/Slider Handle").GetComponent<Slider>().Value += ConfirmSliderValueChanged;
            }

            Kitty kitty = Kitties.CurrentKitty;
            string result = string.Empty;
            // Builds a note of how many of this resource the kitty still wants; if several unmet
            // requirements target it, the last one in the loop sets the note.
            if (kitty != null && kitty.Level < 10)
            {
                for (int i = 0; i < kitty.Data.Data.LevelRequirementLength; i++)
                {
                    var requirement = kitty.Data.LevelRequirement(i).Value;
                    if (requirement.Requirement == RequirementType.Date)
                    {
                        continue;
                    }

                    if (requirement.Target(kitty.Level + 1) == resourceId)
                    {
                        if (kitty.Requirements[i] < requirement.Value(kitty.Level + 1))
                        {
                            result = string.Format(" ({0} wants {1})", Localization.GetTextFromToken(kitty.Data.Data.NameToken()), (int)(requirement.Value(kitty.Level + 1) - kitty.Requirements[i]));
                        }
                    }
                }
            }

            this.confirmAmount.Object.text = string.Format("x{0}", quantity.ToString());

            popup.transform.Find("Dialog/Item/Text").GetComponent<TMP_Text>().text = name;

            // The owned count is floored before formatting, so fractional counts show as whole
            // items.
            string availableQuantityText = Utilities.ToPrefixedNumber(Math.Floor(availableQuantity), false);

            popup.transform.Find("Dialog/Max").GetComponent<TMP_Text>().text = "You own: " + availableQuantityText + result;
            popup.transform.Find("Dialog/Item/Count/Text").GetComponent<TMP_Text>().text = availableQuantityText;
            popup.transform.Find("Dialog").gameObject.SetActive(true);

            popup.transform.Find("Dialog/Item/Icon").GetComponent<Image>().sprite = icon;
            // The slider starts at quantity over owned, for example 3 of 10 gives 0.3, and the
            // texts are refreshed directly with the same ratio.
            popup.transform.Find("Dialog/Slider/Slider Handle").GetComponent<Slider>().Value.Value = (float)(quantity / this.availableQuantity);

            this.ConfirmSliderValueChanged((quantity / (float)this.availableQuantity));
            // The heart icon is hidden for crafts that generate no hearts.
            popup.transform.Find("Dialog/Hearts/Heart Icon").gameObject.SetActive(heartsPerItem != 0);
        }

        public void Plus()
        {
            Transform popup = GameState.CurrentState.transform.Find("Popups/Confirm Craft");
            Slider slider = popup.Find("Dialog/Slider/Slider Handle").GetComponent<Slider>();
            float value = slider.Value.Value;
            // Each step moves the slider by one item, 1 / availableQuantity, clamped at 1; with 10
            // owned a step is 0.1.
            slider.Value.Value = Mathf.Min(1.0f, value + (1.0f / (float)this.availableQuantity));
        }

        public void Minus()
        {
            Transform popup = GameState.CurrentState.transform.Find("Popups/Confirm Craft");
            Slider slider = popup.Find("Dialog/Slider/Slider Handle").GetComponent<Slider>();
            float value = slider.Value.Value;
            // Mirror of Plus, clamped at 0.
            slider.Value.Value = Mathf.Max(0.0f, value - (1.0f / (float)this.availableQuantity));
        }
    }
}
