using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// Helpers shared by every part of the game: sprites of resources, number and time texts,
    /// scene lookups, eases and the game's popups.
    /// </summary>
    public static class Utilities
    {
        public enum DateTimeError
        {
            NoError,
            NotSignedIn
        }

        /// <summary>
        /// Icon of each resource id, filled as the sprite bundles load; the first sprite wins.
        /// </summary>
        public static Dictionary<short, Sprite> IdToSprite = new Dictionary<short, Sprite>();

        private static readonly string[] ShortPrefixes = { "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc" };
        private static readonly string[] LongPrefixes = { "", " Thousand", " Million", " Billion", " Trillion", " Quadrillion", " Quintillion", " Sextillion", " Septillion", " Octillion", " Nonillion", " Decillion" };

        /// <summary>
        /// The time the game counts days and cooldowns by. No server time reaches the game, so it
        /// is the clock's UTC time.
        /// </summary>
        public static DateTime CorrectedTime
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// Calls back at once with the corrected time; it always answers, error or not.
        /// </summary>
        public static void CheckCachedServerTime(Action<DateTime, DateTimeError> callback)
        {
            callback(CorrectedTime, DateTimeError.NoError);
        }

        public static Sprite SpriteFromResource(short resourceId)
        {
            Sprite sprite;
            IdToSprite.TryGetValue(resourceId, out sprite);
            return sprite;
        }

        /// <summary>
        /// Whole numbers below 1000 as they are, larger ones cut to two decimals with a magnitude
        /// prefix: 1234567 gives "1.23M" short, or "1.23 Million" long.
        /// </summary>
        public static string ToPrefixedNumber(double value, bool shortPrefix)
        {
            double shown = Math.Floor(value);
            int magnitude = 0;
            while (Math.Abs(shown) >= 1000 && magnitude < ShortPrefixes.Length - 1)
            {
                shown /= 1000;
                magnitude++;
            }
            if (magnitude == 0)
            {
                return shown.ToString("0", CultureInfo.InvariantCulture);
            }
            shown = Math.Floor(shown * 100 + 1e-6) / 100;
            return shown.ToString("0.##", CultureInfo.InvariantCulture) + (shortPrefix ? ShortPrefixes[magnitude] : LongPrefixes[magnitude]);
        }

        /// <summary>
        /// Common 0, Uncommon 1, Rare 2, Legendary 3, Supreme 4.
        /// </summary>
        public static int SpriteIndexFromRarity(this Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.Uncommon: return 1;
                case Rarity.Rare: return 2;
                case Rarity.Legendary: return 3;
                case Rarity.Supreme: return 4;
                default: return 0;
            }
        }

        /// <summary>
        /// Adds to a resource and to its earned counter where it has one. Id 0 is an empty slot.
        /// </summary>
        public static void AddSoftCurrency(short resourceId, int quantity)
        {
            if (resourceId == 0)
            {
                return;
            }
            var resources = GameState.CurrentState.ResourceMap;
            resources[resourceId].Value += quantity;
            switch (resourceId)
            {
                case Resource.KASH: resources[Resource.KASHEARNED].Value += quantity; break;
                case Resource.TAIYAKI: resources[Resource.TAIYAKIEARNED].Value += quantity; break;
                case Resource.BELL: resources[Resource.BELLSEARNED].Value += quantity; break;
                case Resource.SUGARBOOST: resources[Resource.BOOSTEARNED].Value += quantity; break;
            }
        }

        public static T GetGameStateComponent<T>(string path)
        {
            return GameState.CurrentState.transform.Find(path).GetComponent<T>();
        }

        /// <summary>
        /// The direct children, in sibling order.
        /// </summary>
        public static Transform[] GetAllChildTransforms(Transform parent)
        {
            var children = new Transform[parent.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = parent.GetChild(i);
            }
            return children;
        }

        /// <summary>
        /// The children leave at once (childCount is 0 afterwards) and are destroyed at the end of
        /// the frame.
        /// </summary>
        public static void DestroyChildren(this Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                GameObject child = parent.GetChild(i).gameObject;
                child.SetActive(false);
                child.transform.SetParent(null);
                UnityEngine.Object.Destroy(child);
            }
        }

        public static void DestroyChildrenImmediate(Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(parent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Seconds as "h:mm:ss".
        /// </summary>
        public static void SetCountdownText(this TMP_Text text, int seconds)
        {
            seconds = Math.Max(0, seconds);
            text.text = string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }

        /// <summary>
        /// The name of a pose's sprite in a kitty's bundle, e.g. "date".
        /// </summary>
        public static string ToAssetName(this Kitty.KittyPose pose)
        {
            return pose.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Cubic ease in and out, held at its ends outside 0..d.
        /// </summary>
        public static float CubicEaseInOut(float t, float b, float c, float d)
        {
            return Easing.CubicEaseInOut(Math.Min(Math.Max(t, 0), d), b, c, d);
        }

        /// <summary>
        /// The Gauss error function (Abramowitz and Stegun 7.1.26, error below 1.5e-7).
        /// </summary>
        public static float Erf(float x)
        {
            double a = Math.Abs(x);
            double t = 1 / (1 + 0.3275911 * a);
            double y = 1 - (((((1.061405429 * t - 1.453152027) * t) + 1.421413741) * t - 0.284496736) * t + 0.254829592) * t * Math.Exp(-a * a);
            return (float)(x < 0 ? -y : y);
        }

        /// <summary>
        /// Penner's eases: t runs 0..d, the result b..b+c.
        /// </summary>
        public static class Easing
        {
            public static float CubicEaseOut(float t, float b, float c, float d)
            {
                t = t / d - 1;
                return c * (t * t * t + 1) + b;
            }

            public static float CubicEaseInOut(float t, float b, float c, float d)
            {
                t /= d / 2;
                if (t < 1)
                {
                    return c / 2 * t * t * t + b;
                }
                t -= 2;
                return c / 2 * (t * t * t + 2) + b;
            }

            public static float BackEaseOut(float t, float b, float c, float d)
            {
                const float s = 1.70158f;
                t = t / d - 1;
                return c * (t * t * ((s + 1) * t + s) + 1) + b;
            }

            public static float ElasticEaseOut(float t, float b, float c, float d)
            {
                t /= d;
                if (t <= 0)
                {
                    return b;
                }
                if (t >= 1)
                {
                    return b + c;
                }
                float p = d * 0.3f;
                float s = p / 4;
                return c * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * d - s) * (2 * Math.PI) / p) + c + b;
            }
        }

        /// <summary>
        /// Opens the game's popups, all under the root's "Popups" except the kitty level reward.
        /// </summary>
        public static class Popups
        {
            public enum BoostType
            {
                Craft,
                Job
            }

            /// <summary>
            /// A Taiyaki boost offer: Id is the speed multiplier, Time the seconds it lasts.
            /// </summary>
            public struct TaiyakiBoost
            {
                public short Id;
                public int Time;
                public int Cost;

                public TaiyakiBoost(short id, int time, int cost)
                {
                    Id = id;
                    Time = time;
                    Cost = cost;
                }
            }

            /// <summary>
            /// The offers of "Dialog/Purchase 1", "Purchase 2" and "Purchase 3"; the game data has
            /// none.
            /// </summary>
            private static readonly TaiyakiBoost[] TaiyakiBoosts =
            {
                new TaiyakiBoost(2, 1800, 5),
                new TaiyakiBoost(3, 1800, 10),
                new TaiyakiBoost(5, 1800, 20)
            };

            private const string DialogPath = "Popups/Dialog";

            private static readonly Dictionary<Button, Action> buttonActions = new Dictionary<Button, Action>();

            public static void ConfirmKashPurchase(double kash, Action onSuccess, Sprite sprite, string description)
            {
                if (CanPay(Resource.KASH, kash, onSuccess))
                {
                    ConfirmPurchasePopup().ConsumeKash(kash, onSuccess, sprite, description);
                }
            }

            public static void ConfirmBellPurchase(int bells, Action onSuccess, short resource, uint quantity, string description)
            {
                if (CanPay(Resource.BELL, bells, onSuccess))
                {
                    ConfirmPurchasePopup().ConsumeBells(bells, onSuccess, resource, quantity, description);
                }
            }

            public static void ConfirmBellPurchase(int bells, Action onSuccess, Sprite sprite, string description)
            {
                if (CanPay(Resource.BELL, bells, onSuccess))
                {
                    ConfirmPurchasePopup().ConsumeBells(bells, onSuccess, sprite, description);
                }
            }

            public static void ConfirmTaiyakiPurchase(int taiyaki, Action onSuccess, short resource, uint quantity)
            {
                if (CanPay(Resource.TAIYAKI, taiyaki, onSuccess))
                {
                    ConfirmPurchasePopup().ConsumeTaiyaki(taiyaki, onSuccess, resource, quantity);
                }
            }

            public static void ConfirmTaiyakiPurchase(int taiyaki, Action onSuccess, Sprite sprite, string description)
            {
                if (CanPay(Resource.TAIYAKI, taiyaki, onSuccess))
                {
                    ConfirmPurchasePopup().ConsumeTaiyaki(taiyaki, onSuccess, sprite, description);
                }
            }

            /// <summary>
            /// Offers the Taiyaki boosts; a bought one is charged, the popup closes and onBoost
            /// gets the offer. Offers dearer than the Taiyaki held cannot be pressed.
            /// </summary>
            public static void ConfirmTaiyakiBoost(BoostType type, Sprite icon, Action<TaiyakiBoost> onBoost)
            {
                Transform popup = GameState.CurrentState.transform.Find("Popups/Taiyaki Boosts");
                var resources = GameState.CurrentState.ResourceMap;
                popup.Find("Dialog/Title").GetComponent<TMP_Text>().text = type == BoostType.Craft ? "Boost this craft" : "Boost this job";
                popup.Find("Dialog/Icon").GetComponent<Image>().sprite = icon;
                for (int i = 0; i < TaiyakiBoosts.Length; i++)
                {
                    TaiyakiBoost boost = TaiyakiBoosts[i];
                    Transform offer = popup.Find("Dialog/Purchase " + (i + 1));
                    offer.Find("Text").GetComponent<TMP_Text>().text = string.Format("x{0} for {1} minutes", boost.Id, boost.Time / 60);
                    offer.Find("Buy Button/Cost").GetComponent<TMP_Text>().text = boost.Cost.ToString();
                    Button buy = offer.Find("Buy Button").GetComponent<Button>();
                    buy.interactable = resources[Resource.TAIYAKI].Value >= boost.Cost;
                    buy.onClick.RemoveAllListeners();
                    buy.onClick.AddListener(() =>
                    {
                        resources[Resource.TAIYAKI].Value -= boost.Cost;
                        resources[Resource.TAIYAKISPENT].Value += boost.Cost;
                        GameState.CurrentState.QueueHighPrioritySave();
                        popup.gameObject.SetActive(false);
                        onBoost(boost);
                    });
                }
                Button close = popup.Find("Dialog/Close").GetComponent<Button>();
                close.onClick.RemoveAllListeners();
                close.onClick.AddListener(() => popup.gameObject.SetActive(false));
                popup.gameObject.SetActive(true);
            }

            public static void PurchaseTimeBlocks(int requiredTimeBlocks, Action onPurchase)
            {
                GetGameStateComponent<ValnoDor.PurchaseTimeBlocks>("Popups/Purchase Time Blocks").Purchase(requiredTimeBlocks, onPurchase);
            }

            public static void CalculateProgress(float seconds, OfflineProgress.ProgressType type)
            {
                GetGameStateComponent<OfflineProgress>("Popups/Offline Progress").CalculateProgress(seconds, type);
            }

            /// <summary>
            /// Starts the nap transition; onStarted, if any, runs once it is under way.
            /// </summary>
            public static void DisplayNapTime(Action onStarted)
            {
                GetGameStateComponent<Naptime>("Popups/Naptime").Init();
                if (onStarted != null)
                {
                    onStarted();
                }
            }

            public static void DisplayNapTimeReward(double reward)
            {
                ShowDialog("Naptime", string.Format("You got {0} {1}!", reward, ResourceName(Resource.SUGARBOOST, reward)), null, false);
            }

            public static void DisplayItemAwarded(int amount)
            {
                ShowDialog("Reward", string.Format("You got {0} {1}!", amount, ResourceName(Resource.TAIYAKI, amount)), null, false);
            }

            public static void ConfirmStopDate(Action onConfirm, string bodyToken)
            {
                ShowDialog("Stop Date", Localization.GetTextFromToken(bodyToken), onConfirm, true);
            }

            /// <summary>
            /// Kitties and the tutorial watch this dialog under the Kitty Panel; "Dialog/Thanks"
            /// closes it.
            /// </summary>
            public static void DisplayLevelUpReward(string kittyName, int level, int taiyaki, int sugar)
            {
                string message = string.Format("You got {0} {1}", taiyaki, ResourceName(Resource.TAIYAKI, taiyaki));
                if (sugar > 0)
                {
                    message += string.Format(" and {0} {1}", sugar, ResourceName(Resource.PENDING_SUGAR, sugar));
                }
                OpenDialog(GameState.CurrentState.transform.Find("Kitty Panel/Level Earnings"), string.Format("{0} reached level {1}!", kittyName, level), message + "!", "Dialog/Thanks", null);
            }

            public static void DisplayAchievements()
            {
                Achievements achievements = GetGameStateComponent<Achievements>("Popups/Achievements");
                achievements.gameObject.SetActive(true);
                achievements.UpdatePrefabs();
            }

            public static void DisplayToast(string text)
            {
                AchievementEarned toast = GetGameStateComponent<AchievementEarned>("Popups/Achievement Earned");
                toast.gameObject.SetActive(true);
                toast.Show(text);
            }

            public static void DisplayCraftInventory(Action<short> onGive)
            {
                GetGameStateComponent<CraftSelection>("Kitty Panel/Gifts Scroll Rect").Display(onGive);
            }

            public static void DisplayGiftInventory(Action<short> onBuy)
            {
                GetGameStateComponent<ShopSelection>("Popups/Treat Shop").Display(onBuy);
            }

            private static ConfirmPurchase ConfirmPurchasePopup()
            {
                return GetGameStateComponent<ValnoDor.ConfirmPurchase>("Popups/Confirm Purchase");
            }

            /// <summary>
            /// A free purchase needs no confirmation and succeeds at once; one the balance cannot
            /// cover is refused with a notice, charging nothing and running nothing.
            /// </summary>
            private static bool CanPay(short currency, double price, Action onSuccess)
            {
                if (price <= 0)
                {
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                    return false;
                }
                if (GameState.CurrentState.ResourceMap[currency].Value >= price)
                {
                    return true;
                }
                ShowDialog("Not enough", string.Format("You need {0} {1}.", ToPrefixedNumber(price, true), ResourceName(currency, price)), null, false);
                return false;
            }

            private static string ResourceName(short resourceId, double quantity)
            {
                return Localization.GetTextFromToken(GameState.Universe.GetResource(resourceId).SingularOrPluralToken(quantity));
            }

            /// <summary>
            /// The plain dialog "Popups/Dialog": "Dialog/Title" and "Dialog/Message" texts, an
            /// "Dialog/OK" button that closes it and runs onOk, and a "Dialog/Cancel" button,
            /// shown only when asked for, that just closes it.
            /// </summary>
            private static void ShowDialog(string title, string message, Action onOk, bool cancel)
            {
                Transform dialog = GameState.CurrentState.transform.Find(DialogPath);
                dialog.Find("Dialog/Cancel").gameObject.SetActive(cancel);
                Bind(dialog, "Dialog/Cancel", null);
                OpenDialog(dialog, title, message, "Dialog/OK", onOk);
            }

            private static void OpenDialog(Transform dialog, string title, string message, string okPath, Action onOk)
            {
                dialog.Find("Dialog/Title").GetComponent<TMP_Text>().text = title;
                dialog.Find("Dialog/Message").GetComponent<TMP_Text>().text = message;
                Bind(dialog, okPath, onOk);
                dialog.gameObject.SetActive(true);
            }

            /// <summary>
            /// The button's own listener is added once and runs the action of the latest opening,
            /// so listeners that others add to the same button stay.
            /// </summary>
            private static void Bind(Transform dialog, string buttonPath, Action action)
            {
                Button button = dialog.Find(buttonPath).GetComponent<Button>();
                if (!buttonActions.ContainsKey(button))
                {
                    button.onClick.AddListener(() =>
                    {
                        Action run = buttonActions[button];
                        dialog.gameObject.SetActive(false);
                        if (run != null)
                        {
                            run();
                        }
                    });
                }
                buttonActions[button] = action;
            }
        }
    }
}
