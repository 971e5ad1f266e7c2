/*
 * Builds the store screen from the universe's store items and wires its buttons to purchases.
 * InitializeStore runs once: it finds the four tab roots, lets InitializePurchases sort each
 * available item by its Class string into a purchase array, then fills the prefab slots of each
 * tab with price, icon, badge and titles and attaches click handlers. Items whose cost resource is
 * 44 hand off to the Store's real-money purchase, while those with cost resource 19 ask for
 * confirmation, then grant resources, apply time skips, log analytics and queue a save. Update
 * re-sizes the first bundle's list items whenever its container height changes. Update reads
 * bundlesTab and bundlePurchases, so InitializeStore must have run before it does.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace ValnoDor
{
    public class StorePresenter : MonoBehaviour
    {
        /// <summary>
        /// Held only for the real-money click handlers, which call into it when clicked.
        /// </summary>
        private Store store;
        /// <summary>
        /// Guard so InitializeStore runs once; later calls return at once and keep the first Store.
        /// </summary>
        private bool initialized;

        // Tab Management
        private Transform bellsTab;
        private Transform bundlesTab;
        private Transform taiyakiTab;
        private Transform timeTab;
        /// <summary>
        /// Indexed by each item's Icon byte, and by 6 plus the bundle index for the bundle
        /// identifier, so it needs at least seven entries.
        /// </summary>
        public Sprite[] StoreIcons;

        /// <summary>
        /// Last seen height of the bundle list's parent; it starts at 0, so the first frame with a
        /// nonzero height triggers a relayout.
        /// </summary>
        private float sizey;

        /// <summary>
        /// Filled by InitializePurchases, with items of each class kept in universe order.
        /// </summary>
        private GenericPurchase[] bellPurchases;
        private GenericPurchase[] bundlePurchases;
        private GenericPurchase[] taiyakiPurchases;
        private GenericPurchase[] timeBlockPurchases;
        private GenericPurchase[] timeSkipPurchases;
        private GenericPurchase[] timeTurnerPurchases;

        /// <summary>
        /// A flattened copy of a store item's display data, together with the item itself, which
        /// still supplies the bundle contents, cost resource and class.
        /// </summary>
        public struct GenericPurchase
        {
            public int Cost;
            public string Badge;
            public byte PercentDiscount;
            public byte Icon;
            public short Currency;
            public string Title;
            public string Subtitle;
            public string ItemId;
            public StoreItemModel Item;
        }

        /// <summary>
        /// Checks each frame and does work only when the bundle list's container height differs
        /// from the last one seen.
        /// </summary>
        private void Update()
        {
            var bundle = bundlesTab.Find("Content/Layout/Bundle Includes/List");
            if (sizey != bundle.parent.GetComponent<RectTransform>().sizeDelta.y)
            {
                sizey = bundle.parent.GetComponent<RectTransform>().sizeDelta.y;
                var bundleIndex = 0;
                
                // Only the first bundle is laid out. The 5 is taken off after the division: a
                // height of 250 with 4 resources gives (250 - 30) / 4 - 5 = 50 per item.
                float itemSize = (sizey - 30) / bundlePurchases[bundleIndex].Item.ResourceBundleLength - 5;
                for (var i = 0; i < bundlePurchases[bundleIndex].Item.ResourceBundleLength; ++i)
                {
                    // Slots are named from "Item 1" upward, so index 0 maps to "Item 1".
                    var item = bundle.Find("Item " + (i+1));
                    item.GetComponent<RectTransform>().sizeDelta = new Vector2(item.GetComponent<RectTransform>().sizeDelta.x, itemSize);
                    var sprite = item.Find("Icon Padding/Contents").GetComponent<Image>().sprite;
                    if (sprite != null)
                    {
                        float scale;
                        float imageSize = itemSize - 15;
                        // The larger ratio makes the longer side fit: a 128x64 texture with
                        // itemSize 50 has imageSize 35, a scale of about 3.657, and ends up
                        // 35x17.5.
                        scale = Mathf.Max(sprite.texture.width / imageSize, sprite.texture.height / imageSize);
                        item.Find("Icon Padding/Contents").GetComponent<Image>().rectTransform.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height) / scale;

                    }
                }

                // Forces the new heights into the layout now, not at the next layout pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate(bundle.GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// Tab 0 shows bells, 1 bundles, 2 taiyaki and 3 time; any other value hides all four. The
        /// store panel is selected first in every case.
        /// </summary>
        public void SelectTab(int tab)
        {
            GameState.CurrentState.SelectPanel(GameState.Panel.Store);
            bellsTab.gameObject.SetActive(tab == 0);
            bundlesTab.gameObject.SetActive(tab == 1);
            taiyakiTab.gameObject.SetActive(tab == 2);
            timeTab.gameObject.SetActive(tab == 3);
        }
        
        public void InitializeStore(Store store)
        {
            if (initialized) return;
            initialized = true;
            this.store = store;

            bellsTab = transform.Find("Popup/Bells Tab");
            bundlesTab = transform.Find("Popup/Bundles Tab");
            taiyakiTab = transform.Find("Popup/Taiyaki Tab");
            timeTab = transform.Find("Popup/Time Tab");

            // The bells tab is the default visible tab.
            bellsTab.gameObject.SetActive(true);
            bundlesTab.gameObject.SetActive(false);
            taiyakiTab.gameObject.SetActive(false);
            timeTab.gameObject.SetActive(false);

            // Must come before the loops below, which read the purchase arrays it fills.
            InitializePurchases();

            // Bell Pages
            var bells = new Transform[]
            {
                bellsTab.Find("Content/Layout/Panel 1/Small Bundle 1"),
                bellsTab.Find("Content/Layout/Panel 1/Small Bundle 2"),
                bellsTab.Find("Content/Layout/Large Bundle 1"),
                bellsTab.Find("Content/Layout/Panel 3/Small Bundle 1"),
                bellsTab.Find("Content/Layout/Panel 3/Small Bundle 2"),
                bellsTab.Find("Content/Layout/Large Bundle 2")
            };

            // Bell items fill the six fixed slots in universe order, so there must be no more than
            // six available Bell items.
            for (var i = 0; i < bellPurchases.Length; i += 1)
            {
                UpdatePrefab(bells[i], bellPurchases[i]);
                AttachPurchaseCallback(bells[i], bellPurchases[i]);
            }
            
            // Bundles
            var bundlesIndex = 0;
            // Only the first bundle is shown; its identifier icon comes from StoreIcons index 6.
            bundlesTab.Find("Content/Layout/Bundle Identifier/Icon").GetComponent<Image>().sprite = StoreIcons[6 + bundlesIndex];
            bundlesTab.Find("Content/Layout/Title/Text").GetComponent<TMP_Text>().text = bundlePurchases[bundlesIndex].Title;

            var list = bundlesTab.Find("Content/Layout/Bundle Includes/List");
            // Each resource of the bundle fills one slot, with text such as "x5" over the
            // localized singular or plural name picked for that quantity.
            for (var i = 0; i < bundlePurchases[bundlesIndex].Item.ResourceBundleLength; ++i)
            {
                var resource = bundlePurchases[bundlesIndex].Item.ResourceBundle(i).Value;
                var element = list.Find("Item " + (i + 1));
                element.gameObject.SetActive(true);
                element.Find("Text").GetComponent<TMP_Text>().text = string.Format("x{0}\n{1}", resource.Qty.ToString(), Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(resource.Id).Value.SingularOrPluralToken(resource.Qty)));
                var sprite = Utilities.SpriteFromResource(resource.Id);
                if (sprite != null)
                {
                    // Fits the icon inside a fixed 55-unit square and keeps its aspect ratio.
                    var size = 55f;
                    var scale = Mathf.Max(sprite.texture.width / size, sprite.texture.height / size);
                    element.Find("Icon Padding/Contents").GetComponent<Image>().sprite = sprite;
                    element.Find("Icon Padding/Contents").GetComponent<Image>().rectTransform.sizeDelta = new Vector2(sprite.texture.width, sprite.texture.height) / scale;
                }
            }
            // The list has four slots; unused ones are hidden, so a bundle with 3 resources hides
            // "Item 4" only.
            for (var i = bundlePurchases[bundlesIndex].Item.ResourceBundleLength; i < 4; ++i)
            {
                list.Find("Item " + (i + 1)).gameObject.SetActive(false);
            }

            var button = bundlesTab.Find("Content/Layout/Bundle Purchase/Button Wrapper/Button");
            // On Kongregate the cost is divided by 10 in integer math and grouped, so 499 shows as
            // "49"; elsewhere it is shown as dollars, so 499 shows as "$4.99".
            button.Find("Text").GetComponent<TMP_Text>().text = Kongregate.IsKongregate() ? (bundlePurchases[bundlesIndex].Cost / 10).ToString("n0") : string.Format("${0:0.00}", bundlePurchases[bundlesIndex].Cost / 100.0f);
            button.Find("Text").GetComponent<TMP_Text>().alignment = Kongregate.IsKongregate() ? TextAlignmentOptions.Right : TextAlignmentOptions.Center;
            
            var kred = button.Find("Kred");
            if (kred != null)
            {
                kred.gameObject.SetActive(Kongregate.IsKongregate());
            }
            AttachPurchaseCallback(button, bundlePurchases[bundlesIndex]);
            
            // Taiyaki
            var taiyakiTransforms = Utilities.GetAllChildTransforms(taiyakiTab.Find("Content/Layout"));
            // Taiyaki items are matched to the layout's child transforms in the same order.
            for (var i = 0; i < taiyakiPurchases.Length; i += 1)
            {
                UpdatePrefab(taiyakiTransforms[i], taiyakiPurchases[i]);
                AttachPurchaseCallback(taiyakiTransforms[i], taiyakiPurchases[i]);
            }

            // The time tab uses the same six-slot layout as the bells tab.
            var times = new Transform[]
            {
                timeTab.Find("Content/Layout/Panel 1/Small Bundle 1"),
                timeTab.Find("Content/Layout/Panel 1/Small Bundle 2"),
                timeTab.Find("Content/Layout/Large Bundle 1"),
                timeTab.Find("Content/Layout/Panel 3/Small Bundle 1"),
                timeTab.Find("Content/Layout/Panel 3/Small Bundle 2"),
                timeTab.Find("Content/Layout/Large Bundle 2")
            };

            // Time Store
            for (var i = 0; i < timeSkipPurchases.Length; i += 1)
            {
                // Time skips take the first slots; the first two get scaling 1 and later ones
                // 1.33.
                UpdatePrefab(times[i], timeSkipPurchases[i], i >= 2 ? 1.33f : 1f);
                AttachPurchaseCallback(times[i], timeSkipPurchases[i]);
            }

            for (var i = 0; i < timeTurnerPurchases.Length; i += 1)
            {
                // Hourglass items fill the slots after the time skips, so with 3 skips they begin
                // at slot 3; the first two get scaling 0.66 and later ones 1.
                UpdatePrefab(times[i + timeSkipPurchases.Length], timeTurnerPurchases[i], i >= 2 ? 1f : 0.66f);
                AttachPurchaseCallback(times[i + timeSkipPurchases.Length], timeTurnerPurchases[i]);
            }
        }

        /// <summary>
        /// Picks a handler by cost resource. Any other value only logs an error, and whatever
        /// listeners the button already had stay in place.
        /// </summary>
        private void AttachPurchaseCallback(Transform button, GenericPurchase purchase)
        {
            switch (purchase.Item.CostResource)
            {
                case 44: AttachPurchaseWithRealMoneyCallback(button, purchase); break;
                case 19: AttachPurchaseWithBellCallback(button, purchase); break;
                default: Debug.LogErrorFormat("Item [{0}] has invalid cost resource [{1}]", purchase.ItemId, purchase.Item.CostResource); break;
            }
        }

        private void AttachPurchaseWithBellCallback(Transform button, GenericPurchase purchase)
        {
            // Clearing first means calling this again for the same button replaces the handler
            // rather than stacking a second purchase.
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                // The confirmation gets the cost, the grant callback, and the first resource's id
                // and quantity as a preview, so each bell item needs at least one resource in its
                // bundle.
                Utilities.Popups.ConfirmBellPurchase(purchase.Cost, () =>
                {
                    // Collects "qty name, " for each granted resource, trailing separator
                    // included, as the analytics summary.
                    var description = string.Empty;
                    int taiyakiQty = 0;
                    int sugarBoostQty = 0;
                    for (var i = 0; i < purchase.Item.ResourceBundleLength; ++i)
                    {
                        var resource = purchase.Item.ResourceBundle(i).Value;
                        // A time skip is not added to the resource map; its quantity is treated as
                        // hours and applied as an immediate time jump in seconds. Example: Qty 2
                        // jumps 7200 seconds.
                        if (resource.Id == Resource.TIMESKIP)
                        {
                            Utilities.Popups.CalculateProgress(resource.Qty * 60f * 60f, OfflineProgress.ProgressType.TimeSkip);
                            GameState.CurrentState.transform.Find("Cativities").GetComponent<Cativities>().TimeJump(resource.Qty * 60 * 60);
						}
                        else
                        {
                            // Granted resources are added straight to the matching entry of the
                            // current state's resource map.
                            GameState.CurrentState.ResourceMap[resource.Id].Value += resource.Qty;
                            description += string.Format("{0} {1}, ", resource.Qty.ToString(), Localization.GetEnglishFromToken(GameState.Universe.ResourcesByKey(resource.Id).Value.SingularToken()));
                            if (resource.Id == Resource.TAIYAKI)
                            {
                                taiyakiQty = resource.Qty;
                            }
                            else if (resource.Id == Resource.SUGARBOOST)
                            {
                                sugarBoostQty = resource.Qty;
                            }
                        }
                    }
                    KongregateAPI kong = KongregateAPI.GetAPI();
                    // Check for null - Kong API could fail to load or just not be present
                    // Still want game to function even without it.
                    if (kong != null && kong.IsReady())
                    {
                        Dictionary<string, object> datums = new Dictionary<string, object>();
                        datums.Add("type", purchase.ItemId);
                        datums.Add("resources_summary", description);
                        // Logged as the negated cost, so a cost of 50 is recorded as "-50".
                        datums.Add("hard_currency_change", (-purchase.Cost).ToString());
                        // The Taiyaki quantity is logged as soft_currency_change and the sugar
                        // boost's as soft_currency_2_change. If a bundle holds the same id twice,
                        // only the last quantity is kept.
                        datums.Add("soft_currency_change", taiyakiQty.ToString());
                        datums.Add("soft_currency_2_change", sugarBoostQty.ToString());
                        datums.Add("context_of_offer", "Store Purchase");
                        kong.Analytics.AddEvent("economy_transactions", datums);
                    }
                    // The save is queued whether or not the analytics event was sent.
                    GameState.CurrentState.QueueHighPrioritySave();
                }, 
                purchase.Item.ResourceBundle(0).Value.Id, 
                (uint)purchase.Item.ResourceBundle(0).Value.Qty, 
                Localization.GetTextFromToken(purchase.Item.DescriptionToken()));
            });
        }


        /// <summary>
        /// Passes only the item id; the Store decides how the item is bought and granted.
        /// </summary>
        private void AttachPurchaseWithRealMoneyCallback(Transform button, GenericPurchase purchase)
        {
            button.GetComponent<Button>().onClick.RemoveAllListeners();
            button.GetComponent<Button>().onClick.AddListener(() =>
            {
                store.RealMoneyPurchase(purchase.ItemId);
            });
        }

        /// <summary>
        /// The scaling factor multiplies half the icon texture's size, so 1 shows the icon at half
        /// size.
        /// </summary>
        private void UpdatePrefab(Transform root, GenericPurchase data, float scaling = 1f)
        {
           
            // REAL_MONEY marks a real-money price; every other currency shows the raw cost as a grouped
            // whole number.
            if (data.Currency == Resource.REAL_MONEY)
            {
                root.Find("Button/Text").GetComponent<TMP_Text>().text = Kongregate.IsKongregate() ? (data.Cost / 10).ToString("n0") : string.Format("${0:0.00}", data.Cost / 100.0f);   
                root.Find("Button/Text").GetComponent<TMP_Text>().alignment = Kongregate.IsKongregate() ? TextAlignmentOptions.Right : TextAlignmentOptions.Center;
                var kred = root.Find("Button/Kred");
                if (kred != null)
                {
                    kred.gameObject.SetActive(Kongregate.IsKongregate());
                }
            }
            else
            {
                root.Find("Button/Text").GetComponent<TMP_Text>().text = data.Cost.ToString("n0");
            }
            // The icon sprite is set for every class, including time skips.
            root.Find("Icon").GetComponent<Image>().sprite = StoreIcons[data.Icon];
            
            //TimeSkip purchases don't need rescaling because they depend on different icons
            if (data.Item.Class != "TimeSkip")
            {
                // For example, a 200x100 texture with scaling 1.33 becomes 133x66.5.
                var size = new Vector2(StoreIcons[data.Icon].texture.width * 0.5f * scaling, StoreIcons[data.Icon].texture.height * 0.5f * scaling);
                root.Find("Icon").GetComponent<Image>().rectTransform.sizeDelta = size;
            }
            // When the badge text is empty or the prefab has no badge children, the badge is left
            // as the prefab has it.
            if (!string.IsNullOrEmpty(data.Badge) && root.Find("Badge") != null && root.Find("Badge/Text") != null)
            {
                if (!string.IsNullOrEmpty(data.Badge))
                {
                    root.Find("Badge").gameObject.SetActive(true);
                    // Turns literal backslash-n pairs from the localized text into real line
                    // breaks.
                    root.Find("Badge/Text").GetComponent<TMP_Text>().text = data.Badge.Replace("\\n", "\n");
                }
                else
                {
                    root.Find("Badge").gameObject.SetActive(false);
                }

            }
            root.Find("Title").GetComponent<TMP_Text>().text = data.Title;
            // Subtitle is optional in the prefab; slots without one skip it.
            var subtitle = root.Find("Subtitle");
            if (subtitle != null)
            {
                subtitle.GetComponent<TMP_Text>().text = data.Subtitle;
            }
        }

        //Initialize Store Purchases
        private void InitializePurchases()
        {
            // Only items flagged AvailableForPurchase are kept, and each goes into the list
            // matching its Class string; unknown classes are dropped.
            UniverseModel universe = GameState.Universe;

            //Bells
            List<GenericPurchase> bells = new List<GenericPurchase>();
            //Bundles
            List<GenericPurchase> bundles = new List<GenericPurchase>();
            //Taiyaki
            List<GenericPurchase> taiyaki = new List<GenericPurchase>();
            //Time Skip
            List<GenericPurchase> timeBlocks = new List<GenericPurchase>();
            List<GenericPurchase> timeSkips = new List<GenericPurchase>();
            List<GenericPurchase> timeTurners = new List<GenericPurchase>();

            for (int i = 0; i < universe.StoreItemsLength; i++)
            {
                var storeItem = universe.StoreItems(i).Value;
                if (storeItem.AvailableForPurchase)
                {
                    GenericPurchase genericStorePackage = new GenericPurchase
                    {
                        Icon = storeItem.Icon,
                        Cost = (int)storeItem.Price,
                        Badge = Localization.GetTextFromToken(storeItem.BadgeToken()),
                        Currency = storeItem.CostResource,
                        Title = Localization.GetTextFromToken(storeItem.NameToken()),
                        Subtitle = Localization.GetTextFromToken(storeItem.SubtitleToken()),
                        ItemId = storeItem.Id,
                        Item = storeItem,
                    };

                    switch (storeItem.Class)
                    {
                        case "Bell":
                            bells.Add(genericStorePackage);
                            break;
                        case "Bundle":
                            bundles.Add(genericStorePackage);
                            break;
                        case "Taiyaki":
                            taiyaki.Add(genericStorePackage);
                            break;
                        case "TimeBlock":
                            timeBlocks.Add(genericStorePackage);
                            break;
                        case "TimeSkip":
                            timeSkips.Add(genericStorePackage);
                            break;
                        // Items of class "HourGlass" become the time turner purchases.
                        case "HourGlass":
                            timeTurners.Add(genericStorePackage);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Every array is replaced with a new one built from its list.
            bellPurchases = bells.ToArray();
            bundlePurchases = bundles.ToArray();
            taiyakiPurchases = taiyaki.ToArray();
            timeBlockPurchases = timeBlocks.ToArray();
            timeSkipPurchases = timeSkips.ToArray();
            timeTurnerPurchases = timeTurners.ToArray();
        }
    }
}
