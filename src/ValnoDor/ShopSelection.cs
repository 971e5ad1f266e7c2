/*
 * Runs the treat shop popup: it slides in from the left, lists the gift shop's items in a
 * three-column grid, and sells the chosen item for kash through a quantity-slider sub-dialog.
 * Display builds the list through PopulateStore, which marks the treat the current kitty still
 * needs and starts its slider at the amount needed. Choosing an item stores its cost, hearts and
 * slider maximum in fields that the slider handler, Plus, Minus and the Buy handler all read, so
 * ConfirmPurchase must set them before the slider moves. Buying credits matching kitty level
 * requirements and hearts, then closes the shop. Restocking spends taiyaki and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
    public class ShopSelection: MonoBehaviour
    {
        /// <summary>
        /// The taiyaki price of a restock. It is shown on the Refresh Stock label, compared with
        /// the taiyaki total in UpdateTaiyaki and charged in RestockStore.
        /// </summary>
        private const double RESTOCK_COST = 15d;

        public GameObject ItemPrefab;
        public GameObject ItemSlotPrefab;
        public GameObject ItemPurchasePrefab;

        private CachedObject<GridLayoutGroup> shopContent;
        private CachedObject<TMP_Text> restockTime;
        private CachedObject<Button> refreshStock;

        /// <summary>
        /// The callback from the last Display call, run with the bought resource id after each
        /// purchase. It is null when Display was called from Start.
        /// </summary>
        private Action<short> onPurchase;

        // Purchase Transaction
        private double availableQuantity;

        // Purchase Kibbles
        private double heartsPerItem;
        /// <summary>
        /// Per-item values of the item open in the slider, set by ConfirmPurchase.
        /// availableQuantity is the slider's full scale, so a slider value v means round(v ×
        /// availableQuantity) items.
        /// </summary>
        private double costPerItem;

        /// <summary>
        /// The clock for Update's slide. Zero restarts the slide, and 100 marks it finished so
        /// Update does nothing more.
        /// </summary>
        private float currentTime;
        private float xStartPosition;

        private CachedObject<TMP_Text> heartAmount;
        private CachedObject<TMP_Text> purchaseAmount;
        private CachedObject<TMP_Text> priceAmount;
        private CachedObject<Button> buyButton;

        public Sprite ShopIcon;

        private void Start()
        {
            // shopContent stays null until Display has run, so Start builds the shop once, waiting
            // for UniverseReady if the data isn't ready yet.
            if (shopContent == null)
            {
                if (GameState.UniverseReady.Value)
                {
                    Display(null);
                }
                else
                {
                    GameState.UniverseReady += OnUniverseReady;
                }
            }

            transform.Find("Dialog/Refresh Stock/Text").GetComponent<TMP_Text>().text = string.Format(Localization.GetTextFromToken("ShopSelection_Restock"), RESTOCK_COST.ToString());
        }

        public void OnClose()
        {
            // Removes the taiyaki handler Display added, then hides the popup.
            GameState.CurrentState.ResourceMap[Resource.TAIYAKI] -= UpdateTaiyaki;
            this.gameObject.SetActive(false);
        }

        private void UpdateTaiyaki(double value)
        {
            // For example, 14 taiyaki disables Refresh Stock and 15 enables it.
            refreshStock.Object.interactable = value >= RESTOCK_COST;
        }

        private void OnUniverseReady(bool ready)
        {
            if (ready)
            {
                // Unsubscribes first, so later readiness changes can't call Display again.
                GameState.UniverseReady -= OnUniverseReady;
                Display(null);
            }
        }

        /* Slide the popup into place.
         */
        private void Update()
        {
            // currentTime × 3 drives the easing from 0 toward 1 over about a third of a second. At
            // an eased value of 0 the x is xStartPosition; at 1 it is xStartPosition +
            // (−xStartPosition − 272) = −272.
            if (currentTime < 0.33f)
            {
                var value = Utilities.Easing.BackEaseOut(currentTime * 3.0f, 0.0f, 1.0f, 1.0f);
                transform.Find("Dialog").transform.localPosition = new Vector3(xStartPosition + (-xStartPosition - 272.0f) * value, 0, 0);
                currentTime += Time.deltaTime;
            }
            else if (currentTime >= 0.33f && currentTime < 100.0f)
            {
                // Snaps to exactly −272, because the last eased frame stops short of an input of
                // 1. It then sets the clock to 100 so neither branch runs until Display resets it.
                transform.Find("Dialog").transform.localPosition = new Vector3(-272.0f, 0, 0);
                currentTime = 100.0f;
            }
        }

        /* Confirm inventory. Populate Store. 
         */
        public void Display(Action<short> onPurchase)
        {
            // Popup X Position Starts Off Screen
            xStartPosition = -GameState.CurrentState.GetComponent<RectTransform>().sizeDelta.x / 2.0f - 260.0f;
            // For example, a canvas 1080 wide gives −540 − 260 = −800 as the start.
            transform.Find("Dialog").transform.localPosition = new Vector3(xStartPosition, 0, 0);
            currentTime = 0.0f;
            this.gameObject.SetActive(true);
            // isActiveAndEnabled stays false when a parent object is inactive, and then nothing is
            // built or subscribed.
            if(!isActiveAndEnabled)
            {
                return;
            }
            // The cached lookups and the RestockStore listener are created once. Later calls only
            // refresh the callback, the taiyaki handler and the list.
            if (shopContent == null)
            {
                refreshStock = new CachedObject<Button>(this.gameObject, "Dialog/Refresh Stock");
                shopContent = new CachedObject<GridLayoutGroup>(this.gameObject, "Dialog/Shop Scroll Rect/Content");
                restockTime = new CachedObject<TMP_Text>(this.gameObject, "Dialog/New Stock");
                refreshStock.Object.onClick.AddListener(RestockStore);
            }
            this.onPurchase = onPurchase;
            // Added on every Display; OnClose removes one.
            GameState.CurrentState.ResourceMap[Resource.TAIYAKI] += UpdateTaiyaki;
            PopulateStore();
        }

        private void PadScrollRect(Transform content, Color color)
        {
            // For example, 7 items give 7 % 3 = 1, so the loop adds slots for i = 1 and 2 and
            // fills the last row to 9. A full last row adds nothing.
            if (content.childCount % 3 == 0)
            {
                return;
            }
            for (var i = content.childCount % 3; i < 3; i++)
            {
                var slot = Instantiate<GameObject>(ItemSlotPrefab, content);
                slot.GetComponent<RectTransform>().localScale = UnityEngine.Vector3.one;
                // White stays white. Any other color is blended 95% of the way from black toward
                // it, giving a slightly darker shade.
                slot.GetComponent<Image>().color = (color != UnityEngine.Color.white) ? UnityEngine.Color.Lerp(UnityEngine.Color.black, color, 0.95f) : UnityEngine.Color.white;
            }
        }

        private KittyResourceRequirement GetKittyResourceRequirement()
        {
            var kitty = Kitties.CurrentKitty;
            // With no kitty, or at level 10, the empty requirement is returned, so no item is
            // marked or preset.
            if (kitty == null || kitty.Level == 10)
            {
                return new KittyResourceRequirement();
            }

            // Find Unfulfilled Requirement
            var i = 0;
            // Walks the next level's requirements, skipping Date entries, and returns the first
            // whose target is a treat and whose progress falls short. For example, 40 needed with
            // 15 held gives Quantity 25.
            while (i < kitty.Data.Data.LevelRequirementLength)
            {
                var requirement = kitty.Data.LevelRequirement(i).Value;
                if (requirement.Requirement == RequirementType.Date)
                {
                    i += 1;
                    continue;
                }
                if (GameState.Universe.TreatsByKey(requirement.Target(kitty.Level + 1)).HasValue && kitty.Requirements[i] < requirement.Value(kitty.Level + 1))
                {
                    return new KittyResourceRequirement() { Quantity = requirement.Value(kitty.Level + 1) - kitty.Requirements[i], ResourceId = requirement.Target(kitty.Level + 1) };
                }
                i += 1;
            }
            return new KittyResourceRequirement();
        }

        // Gift List
        private void PopulateStore()
        {
            // The list is rebuilt from scratch, so a restock or reopen never keeps old buttons.
            Utilities.DestroyChildren(shopContent.Object.transform);
            // Generate the List
            var resources = GameState.CurrentState.GiftShopManager.Items;
            resources.Sort();
            var req = GetKittyResourceRequirement();

            // Enable Kibble Requirements
            for (var i = 0; i < resources.Count; i++)
            {
                var resourceId = resources[i].Data.Resource;
                var cost = resources[i].Data.CostQty;
                // qty is the slider's full scale: 999, unless the kitty needs more. For example, a
                // need of 1500 raises it to 1500.
                int qty = 999;
                var hearts = GameState.Universe.TreatsByKey(resourceId).Value.HeartsGenerated;
                // Before the kibble tutorial step is complete, only bread rolls are listed.
                if (Tutorial.TutorialState < 20 && resourceId != Resource.BREADROLL)
                {
                    continue;
                }
                var prefab = Instantiate<GameObject>(ItemPurchasePrefab, shopContent.Object.transform);

                // Populate UI
                prefab.transform.Find("Buy/Text").GetComponent<TMP_Text>().text = "₵" + Utilities.ToPrefixedNumber(cost, true);
                prefab.transform.Find("Count").gameObject.SetActive(false);
                prefab.transform.Find("Text").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(GameState.Universe.GetResource(resourceId).SingularOrPluralToken(qty));
                if (resourceId == req.ResourceId && Kitties.CurrentKitty != null)
                {
                    prefab.transform.Find("Kitty").gameObject.SetActive(true);
                    prefab.transform.Find("Kitty/Mask/Icon").GetComponent<Image>().sprite = Kitties.CurrentKitty.Data.Icon;
                }

                //Enable the button
                var requestedQuantity = (resourceId != req.ResourceId) ? 1 : (int)Mathf.Max(1f, (float)req.Quantity);
                if (requestedQuantity > qty)
                {
                    qty = requestedQuantity;
                }
                prefab.GetComponent<Button>().interactable = qty > 0;
                // resourceId, cost, hearts, qty and requestedQuantity are declared inside the
                // loop, so each button's lambda keeps its own item's values.
                prefab.GetComponent<Button>().onClick.AddListener(() => {
                    ConfirmPurchase(resourceId, qty, cost, hearts, prefab, requestedQuantity);
                });

                if (Utilities.IdToSprite.ContainsKey(resourceId))
                {
                    prefab.transform.Find("Icon").GetComponent<Image>().sprite = Utilities.IdToSprite[resourceId];
                }
            }
            PadScrollRect(shopContent.Object.transform, UnityEngine.Color.white);
        }

        /* Buy
         */
        private void ConfirmPurchase(short resourceId, double availableQuantity, double costPerItem, double heartsPerItem, GameObject prefab, int quantity)
        {
            // sprite stays null when no icon is mapped, and the Buy handler then skips the
            // particles.
            Utilities.IdToSprite.TryGetValue(resourceId, out Sprite sprite);

            // These must be set before ConfirmCommonPurchase, which divides by availableQuantity
            // to place the slider.
            this.availableQuantity = availableQuantity;
            this.costPerItem = costPerItem;
            this.heartsPerItem = heartsPerItem;

            ConfirmCommonPurchase(resourceId, sprite, Localization.GetTextFromToken(GameState.Universe.GetResource(resourceId).SingularToken()), quantity);

            Button purchaseButton = transform.Find("Dialog/Purchase/Dialog/Buttons/Buy").GetComponent<Button>();
            // Clearing leaves only the latest selected item buyable; otherwise one click would
            // also buy every item opened before it.
            purchaseButton.onClick.RemoveAllListeners();
            purchaseButton.onClick.AddListener(() =>
            {
                if (Kitties.CurrentKitty == null)
                {
                    return;
                }
                var kitty = Kitties.CurrentKitty;
                // Math.Round rounds halves to even. A slider at 0.5 with 999 available gives
                // 499.5, which is bought as 500.
                var count = (int)Math.Round(transform.Find("Dialog/Purchase/Dialog/Slider/Slider Handle").GetComponent<Slider>().Value.Value * availableQuantity);
                var cost = costPerItem * count;

                // Both checks return silently, leaving the popups open and nothing spent.
                if (cost > GameState.CurrentState.ResourceMap[Resource.KASH].Value)
                {
                    return;
                }
                if (availableQuantity < count)
                {
                    return;
                }

                // Purchase and Milestone Progress
                GameState.CurrentState.ResourceMap[Resource.KASH].Value -= cost;
                GameState.CurrentState.ResourceMap[Resource.KASHSPENT].Value += cost;
                // A kitty at level 10 gets no requirement or heart credit, though the kash is
                // still spent.
                if (kitty.Level < 10)
                {
                    for (var j = 0; j < kitty.Data.Data.LevelRequirementLength; j++)
                    {
                        var requirement = kitty.Data.LevelRequirement(j).Value;
                        if (requirement.Requirement == RequirementType.Date)
                        {
                            continue;
                        }
                        // Each non-Date requirement that targets this treat gets the full count
                        // added, and the kitty's state is stored. A requirement that targets
                        // hearts gets heartsPerItem × count instead; for example, 30 items at 5
                        // hearts adds 150.
                        if (requirement.Target(kitty.Level + 1) == resourceId)
                        {
                            kitty.Requirements[j] = kitty.Requirements[j] + count;
                            kitty.StoreState();
                        }
                        if (requirement.Target(kitty.Level + 1) == Resource.HEART)
                        {
                            GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>().AddHearts(kitty, heartsPerItem * count, true);
                        }
                    }
                }
                if (!Settings.ParticlesDisabled && sprite != null)
                {
                    var particles = GameState.CurrentState.transform.Find("Kitty Panel/Gift Particles").GetComponent<ParticleSystem>();
                    try
                    {
                        particles.transform.position = prefab.transform.position;
                        particles.GetComponent<UIParticleSystem>().particleSprite = sprite;
                        // At most 20 particles are emitted, however many items were bought.
                        particles.Emit(Mathf.Min(20, count));
                    }
                    catch
                    {
                        // Don't break the purchase because of particles
                    }
                }
                if (onPurchase != null)
                {
                    onPurchase.Invoke(resourceId);
                }
                GameState.CurrentState.QueueSave();

                transform.Find("Dialog/Purchase").gameObject.SetActive(false);
                // Also closes the shop, which removes the taiyaki handler.
                OnClose();
            });
        }

        // Purchase Slider Popup
        private void ConfirmCommonPurchase(short resourceId, Sprite icon, string name, int quantity)
        {
            // All four lookups are created together, so a null priceAmount means none exist yet.
            if (priceAmount == null)
            {
                purchaseAmount = new CachedObject<TMP_Text>(this.gameObject, "Dialog/Purchase/Dialog/Count/Text");
                priceAmount = new CachedObject<TMP_Text>(this.gameObject, "Dialog/Purchase/Dialog/Cost");
                heartAmount = new CachedObject<TMP_Text>(this.gameObject, "Dialog/Purchase/Dialog/Hearts");
                buyButton = new CachedObject<Button>(this.gameObject, "Dialog/Purchase/Dialog/Buttons/Buy");
            }
            var kitty = Kitties.CurrentKitty;
            var kittyText = string.Empty;
            // Builds the " (name wants N)" hint from next-level requirements that target this
            // resource and fall short. When several match, the last one's text is kept. For
            // example, 40 needed with 15 held reads "wants 25".
            if (kitty != null && kitty.Level < 10)
            {
                for (var i = 0; i < kitty.Data.Data.LevelRequirementLength; i++)
                {
                    var requirement = kitty.Data.LevelRequirement(i).Value;
                    if (requirement.Requirement == RequirementType.Date)
                    {
                        continue;
                    }
                    if (requirement.Target(kitty.Level + 1) == resourceId && kitty.Requirements[i] < requirement.Value(kitty.Level + 1))
                    {
                        kittyText = string.Format(" ({0} wants {1})", Localization.GetTextFromToken(kitty.Data.Data.NameToken()), ((int)(requirement.Value(kitty.Level + 1) - kitty.Requirements[i])).ToString("N0"));
                    }
                }
            }
            transform.Find("Dialog/Purchase/Dialog/Item/Text").GetComponent<TMP_Text>().text = name;
            transform.Find("Dialog/Purchase/Dialog/Max").GetComponent<TMP_Text>().text = kittyText;

            // Hide Item Counts
            transform.Find("Dialog/Purchase/Dialog/Item/Count").gameObject.SetActive(false);

            transform.Find("Dialog/Purchase").gameObject.SetActive(true);
            transform.Find("Dialog/Purchase/Dialog/Item/Icon").GetComponent<Image>().sprite = icon;
            // Taken off before it is added, so each opening leaves one handler per slider change.
            transform.Find("Dialog/Purchase/Dialog/Slider/Slider Handle").GetComponent<Slider>().Value -= PurchaseSliderValueChanged;
            transform.Find("Dialog/Purchase/Dialog/Slider/Slider Handle").GetComponent<Slider>().Value += PurchaseSliderValueChanged;
            // Places the slider at the starting amount: 25 of 999 is about 0.025, and 1500 of 1500
            // is 1.0.
            transform.Find("Dialog/Purchase/Dialog/Slider/Slider Handle").GetComponent<Slider>().Value.Value = (float)(quantity / availableQuantity);
            purchaseAmount.Object.text = string.Format("x{0}", quantity.ToString("N0"));

        }

        private void PurchaseSliderValueChanged(float value)
        {
            // For example, with availableQuantity 999 a value of 0.1 gives 99.9, rounded to 100
            // items. The texts then show 100 × costPerItem and 100 × heartsPerItem.
            var quantity = (int)Math.Round(value * availableQuantity);
            purchaseAmount.Object.text = "x" + quantity.ToString("N0");
            priceAmount.Object.text = "Costs: ₵" + Utilities.ToPrefixedNumber(costPerItem * quantity, false);
            heartAmount.Object.text = string.Format("Gives: {0} Hearts", (quantity * heartsPerItem).ToString("n0"));
            // Buy needs at least one item and enough kash for the whole amount.
            buyButton.Object.interactable = (costPerItem * quantity <= GameState.CurrentState.ResourceMap[Resource.KASH].Value) && quantity > 0;
        }

        /* Refresh
         */
        private void RestockStore()
        {
            // PopulateStore is the callback, so the list is rebuilt only after the taiyaki
            // purchase is confirmed.
            Utilities.Popups.ConfirmTaiyakiPurchase((int)RESTOCK_COST, PopulateStore, ShopIcon, "Restock the Treat Shop");
        }

        /* One more
         */
        public void Plus()
        {
            var sliderHandle = transform.Find("Dialog/Purchase/Dialog/Slider/Slider Handle").GetComponent<Slider>();
            var value = sliderHandle.Value.Value;
            // One step is 1/availableQuantity of the slider, which is one item after rounding.
            // With 4 available, each press moves 0.25, capped at 1.
            sliderHandle.Value.Value = Mathf.Min(1.0f, value + 1.0f / (float)availableQuantity);
        }

        /* One fewer
         */
        public void Minus()
        {
            var sliderHandle = transform.Find("Dialog/Purchase/Dialog/Slider/Slider Handle").GetComponent<Slider>();
            var value = sliderHandle.Value.Value;
            // The same step downward, floored at 0 so the count can't go negative.
            sliderHandle.Value.Value = Mathf.Max(0.0f, value - 1.0f / (float)availableQuantity);
        }

        /// <summary>
        /// Orders pairs by Quantity descending, then by Cost ascending when quantities match. For
        /// example, (5, 10) sorts before (3, 1), and among quantity 5 a cost of 2 comes before 8.
        /// </summary>
        private class ResourcePair : IComparable<ResourcePair>
        {
            public short Id;
            public double Quantity;
            public double Cost;

            public ResourcePair(short id, double qty, double cost)
            {
                Id = id;
                Quantity = qty;
                Cost = cost;
            }

            public int CompareTo(ResourcePair other)
            {
                if (Quantity != other.Quantity)
                {
                    return -Quantity.CompareTo(other.Quantity);
                }
                return Cost.CompareTo(other.Cost);
            }
        }
    }
}
