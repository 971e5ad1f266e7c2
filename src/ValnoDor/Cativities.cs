/*
 * Runs a daily task panel in which unlocked kitties are dragged into three tasks that earn points
 * over time. Three tasks are chosen each day from a random generator seeded with the day count, so
 * repeated loads on the same day produce the same set. Saved data for tasks not chosen that day is
 * deleted. Init builds the draggable kitty tabs for a rarity filter and hands each one to every
 * task, but it needs the tasks to exist, so the parameterless Init and LoadState create them
 * first. UpdateCativities feeds whole elapsed seconds from server time into each task, and
 * StoreState saves the tasks along with the timestamp that LoadState later reads back.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor
{
    /// <summary>
    /// Sprite arrays are indexed by Utilities.SpriteIndexFromRarity, so each must have an entry for
    /// every index that method can return.
    /// </summary>
    public class Cativities : MonoBehaviour
    {
        public GameObject DraggableKitty;
        public Sprite[] TabColors;
        public Sprite[] Rarities;
        public Sprite[] Backgrounds;
        public GameObject DailyCativityPrefab;
        public GameObject DraggableSlotPrefab;

        private DailyCativity[] dailies;
        /// <summary>
        /// Maps kitty id to the draggable on its tab; it only holds kitties shown under the current
        /// rarity filter, since Init clears and refills it.
        /// </summary>
        private Dictionary<short, CativityDraggable> kitties = new Dictionary<short, CativityDraggable>();
        /// <summary>
        /// Filled once, on the first Init, with points per second indexed by rarity sprite index; a
        /// slot whose model is null stays 0.
        /// </summary>
        private short[] rarityRewards;

        private bool dailyAlert;
        private bool newDayAlert;

        private bool hasOpened = false;

        /// <summary>
        /// Stays DateTime.MinValue until a saved date loads or an update runs, and UpdateCativities
        /// treats that value as unset.
        /// </summary>
        private DateTime lastUpdate;

        /// <summary>
        /// The tasks must exist before tabs can be attached, so on the first call the state is
        /// loaded and the full tab list is built in its callback.
        /// </summary>
        public void Init()
        {
            if (dailies == null)
            {
                LoadState(() => Init(Rarity.All));
            }
            else
            {
                Init(Rarity.All);
            }
        }

        private void Start()
        {
            // "All" calls the parameterless Init, so it also loads the tasks if they are missing;
            // the other filters go straight to Init(Rarity).
            transform.Find("Dialog/Left Panel/Sort By/All").GetComponent<Button>().onClick.AddListener(() => Init());
            transform.Find("Dialog/Left Panel/Sort By/Common").GetComponent<Button>().onClick.AddListener(() => Init(Rarity.Common));
            transform.Find("Dialog/Left Panel/Sort By/Uncommon").GetComponent<Button>().onClick.AddListener(() => Init(Rarity.Uncommon));
            transform.Find("Dialog/Left Panel/Sort By/Rare").GetComponent<Button>().onClick.AddListener(() => Init(Rarity.Rare));
            transform.Find("Dialog/Left Panel/Sort By/Legendary").GetComponent<Button>().onClick.AddListener(() => Init(Rarity.Legendary));
            transform.Find("Dialog/Left Panel/Sort By/Supreme").GetComponent<Button>().onClick.AddListener(() => Init(Rarity.Supreme));
        }

        private void OnEnable()
        {
            // Shows the first step of the panel's tutorial only while that bit of the tutorial
            // state is clear.
            if ((Tutorial.TutorialState & 1048576) == 0)
                GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().ShowCativitiesTutorial(1);
        }

        /// <summary>
        /// Empties the given task, then refills it with the highest-rarity free kitties until it is
        /// completed or holds the required count.
        /// </summary>
        public void Autofill(DailyCativity cativity)
        {
            Kitties kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();

            //Return all kitties that were in cativity
            foreach (short kitty in cativity.Kitties)
            {
                cativity.Remove(kitty);
                if (kitties.ContainsKey(kitty))
                    kitties[kitty].UpdateTab(false);
            }

            //Get all kitties unlocked and not currently in any cativities
            List<short> ids = new List<short>();
            // Copied into a new list so that kitties already placed can be removed without
            // touching the panel's own collection.
            foreach (short id in kittyPanel.UnlockedKitties)
                ids.Add(id);

            foreach (DailyCativity other in dailies)
            {
                foreach (short id in other.Kitties)
                {
                    if (ids.Contains(id))
                        ids.Remove(id);
                }
            }

            List<KittyByRarity> kittyRarity = new List<KittyByRarity>();
            foreach (short id in ids)
            {
                kittyRarity.Add(new KittyByRarity(kittyPanel, id));
            }

            // KittyByRarity sorts in descending rarity; List.Sort is not stable, so kitties of
            // equal rarity come in no fixed order.
            kittyRarity.Sort();

            for (int i = 0; i < kittyRarity.Count; ++i)
            {
                //if cativity is completed, we are done
                if (cativity.Completed || cativity.Kitties.Length == cativity.RequiredKitties)
                    break;
                else if (kitties.ContainsKey(kittyRarity[i].kitty.Id))
                {
                    // OnDrop reads the dragged item from this static field, so it is set before
                    // the drop and cleared after to leave no drag in progress.
                    CativityDraggable.item = kitties[kittyRarity[i].kitty.Id];
                    cativity.OnDrop(null);
                    CativityDraggable.item.UpdateTab(true);
                    CativityDraggable.item = null;
                }
            }
        }

        /// <summary>
        /// The tasks must already be loaded, since each new tab is attached to every task. Tabs are
        /// rebuilt from scratch on every call.
        /// </summary>
        public void Init(Rarity rarity)
        {
            kitties.Clear();

            Kitties kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
            Transform content = transform.Find("Dialog/Left Panel/Kitties/Content");
            Utilities.DestroyChildrenImmediate(content);

            if (rarityRewards == null)
            {
                // The array length is the number of reward models; each model's impact is stored
                // at the sprite index of its rarity, not at its model index.
                rarityRewards = new short[GameState.Universe.RarityRewardsLength];
                for (int i = 0; i < rarityRewards.Length; ++i)
                {
                    RarityRewardModel? model = GameState.Universe.RarityRewards(i);
                    if (model == null)
                        continue;
                    else
                        rarityRewards[Utilities.SpriteIndexFromRarity(model.Value.Rarity)] = model.Value.CativityImpact;
                }
            }

            //Only construct enabled kitty tabs
            foreach (short id in kittyPanel.UnlockedKitties)
            {
                KittyData kitty = kittyPanel.AllKitties[id];
                // Rarity is tested as a bit mask, so Rarity.All passes every kitty while a single
                // rarity passes only kitties whose bits overlap it.
                if (kitty == null || (kitty.DuplicateRarity & rarity) == 0)
                    continue;
                GameObject prefab = Instantiate(DraggableKitty, content);
                prefab.name = "Kitty " + id;

                // The callback is registered before LoadIcon, so the sprite is applied whenever
                // the icon finishes loading.
                kitty.OnIconLoad((Sprite sprite) =>
                {
                    prefab.transform.Find("Background/Mask/Kitty").GetComponent<Image>().sprite = sprite;
                    prefab.transform.Find("Background/Mask/Image").GetComponent<Image>().sprite = sprite;
                });

                kitty.LoadIcon();
                prefab.transform.Find("Rarity").GetComponent<Image>().sprite = Rarities[Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity)];
                prefab.transform.Find("Tab").GetComponent<Image>().sprite = TabColors[Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity)];
                prefab.transform.Find("Background").GetComponent<Image>().sprite = Backgrounds[Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity)];
                // For example, a reward of 5 for the kitty's rarity shows as "5pts/s".
                prefab.transform.Find("Tab/Bonus Text").GetComponent<TMP_Text>().text = string.Format("{0}pts/s", rarityRewards[Utilities.SpriteIndexFromRarity(kitty.DuplicateRarity)]);
                // Level is stored zero-based and shown one-based; 10 is shown as the max-level
                // label.
                prefab.transform.Find("Heart/Level").GetComponent<TMP_Text>().text = kitty.Level == 10 ? Localization.GetTextFromToken("KittyCollection_MaxLevel") : (kitty.Level + 1).ToString();

                // The same draggable is stored in the map and given to each task, so a task can
                // restore a saved kitty into its slot.
                CativityDraggable script = prefab.transform.Find("Background/Mask/Image").GetComponent<CativityDraggable>();
                script.AttachKitty(kitty);
                kitties.Add(id, script);

                foreach (DailyCativity cativity in dailies)
                    cativity.AttachPrefab(id, script);
            }

            // Slots are refreshed only after every tab has been attached, so each task sees the
            // full set of draggables.
            foreach (DailyCativity cativity in dailies)
                cativity.UpdateSlots();

            gameObject.SetActive(true);
            // Marks the panel as seen, which hides the new-day part of Alert until a day change
            // resets it.
            hasOpened = true;
        }

        /// <summary>
        /// Weighted pick: each model's PercentChance is added up as a fraction until it passes the
        /// roll. With chances 50, 30 and 20, a roll of 0.6 passes 0.5, stops at 0.8 and returns the
        /// second model. If the chances sum to less than 100 and the roll lands above the total,
        /// the first model is returned.
        /// </summary>
        private CativityModel FindCativity(System.Random generator)
        {
            double roll = generator.NextDouble();
            double cumulativeChance = 0.0;

            for (int i = 0; i < GameState.Universe.DailyCativitiesLength; ++i)
            {
                cumulativeChance += GameState.Universe.DailyCativities(i).Value.PercentChance * 0.01;
                if (roll < cumulativeChance)
                    return GameState.Universe.DailyCativities(i).Value;
            }

            return GameState.Universe.DailyCativities(0).Value;
        }

        private void LoadDailies(Action onLoaded)
        {
            Transform dailyContent = transform.Find("Dialog/Right Panel/Dialog/Scroll Rect/Content");
            Utilities.DestroyChildrenImmediate(dailyContent);

            Utilities.CheckCachedServerTime((time, error) =>
            {
                // Whole days since a fixed reference date; using it as the seed gives every load
                // on the same day the same sequence of picks.
                int day = (int)(Utilities.CorrectedTime - new DateTime(2018, 2, 9)).TotalDays;
                // Replaced only inside the callback, and its entries stay null until the
                // instantiation loop below fills them.
                dailies = new DailyCativity[3];
                System.Random generator = new System.Random(day);

                CativityModel[] models = new CativityModel[dailies.Length];

                for (int i = 0; i < dailies.Length; ++i)
                {
                    bool redraw = false;

                    do
                    {
                        redraw = false;
                        models[i] = FindCativity(generator);

                        // The first task may need at most 4 kitties, and no two tasks may share a
                        // reward; any pick that breaks either rule is drawn again from the same
                        // generator.
                        if (i == 0 && models[i].KittiesRequired > 4)
                            redraw = true;

                        for (int j = 0; j < i; ++j)
                        {
                            if (models[i].Reward == models[j].Reward)
                            {
                                redraw = true;
                                break;
                            }
                        }

                    } while (redraw);
                }

                // Deletes the three saved keys of every model that was not chosen today, so
                // yesterday's tasks start empty if they come back later.
                for (int i = 0; i < GameState.Universe.DailyCativitiesLength; ++i)
                {
                    CativityModel? current = GameState.Universe.DailyCativities(i);
                    if (current == null)
                        continue;
                    bool stillActive = false;

                    for (int j = 0; j < models.Length && !stillActive; ++j)
                    {
                        if (current.Value.Id == models[j].Id)
                            stillActive = true;
                    }

                    if (stillActive)
                        continue;

                    PlayerPrefs.DeleteKey("cdid" + current.Value.Id + "k");
                    PlayerPrefs.DeleteKey("cdid" + current.Value.Id + "p");
                    PlayerPrefs.DeleteKey("cdid" + current.Value.Id + "c");
                }

                dailyAlert = false;
                for (int i = 0; i < dailies.Length; ++i)
                {
                    GameObject prefab = Instantiate(DailyCativityPrefab, dailyContent);
                    // Each task is initialised with its model and slot prefab before it is stored,
                    // so onLoaded sees fully set-up tasks.
                    prefab.GetComponent<DailyCativity>().Init(models[i], DraggableSlotPrefab);
                    dailies[i] = prefab.GetComponent<DailyCativity>();
                }

                if (onLoaded != null)
                    onLoaded.Invoke();
            });
        }

        public void LoadState(Action onLoaded = null)
        {
            // When no tasks exist yet, they are generated first and each task restores its own
            // saved state before onLoaded runs; the stored timestamp is loaded so elapsed points
            // are counted from it.
            if (dailies == null)
            {
                LoadDailies(() =>
                {
                    foreach (DailyCativity daily in dailies)
                    {
                        daily.LoadState();
                    }
                    if (onLoaded != null)
                        onLoaded.Invoke();

                    // The date is stored as DateTime.ToBinary text; empty or unparsable text
                    // leaves lastUpdate as it was. onLoaded runs before this, so it still sees the
                    // old mark.
                    string ticks = PlayerPrefs.GetString("CativityDate");
                    if (ticks != string.Empty)
                    {
                        long time;
                        if (!long.TryParse(ticks, out time))
                            return;
                        lastUpdate = DateTime.FromBinary(time);
                    }
                });
            }

            // Runs whether or not the tasks were just created, so the countdown is re-armed on
            // every load.
            Utilities.CheckCachedServerTime((DateTime time, Utilities.DateTimeError error) =>
            {
                if (error == Utilities.DateTimeError.NoError)
                {
                    // The next task time is midnight after the server date: a time of 14:30 on one
                    // day gives 00:00 on the following day.
                    DateTime nextTask = new DateTime(time.Year, time.Month, time.Day) + TimeSpan.FromDays(1);
                    transform.Find("Dialog/Right Panel/Dialog/Title/Next Task").GetComponent<Countdown>().EndDate = nextTask;
                    // At rollover every tab returns its kitty to its slot and the tasks are
                    // dropped and regenerated, so the new day gets a fresh draw and hasOpened is
                    // cleared for Alert.
                    transform.Find("Dialog/Right Panel/Dialog/Title/Next Task").GetComponent<Countdown>().OnComplete = () =>
                    {
                        hasOpened = false;
                        Transform content = transform.Find("Dialog/Left Panel/Kitties/Content");
                        for (int i = 0; i < content.childCount; ++i)
                        {
                            content.GetChild(i).transform.Find("Background/Mask/Image").GetComponent<CativityDraggable>().ReturnToSlot();
                        }
                        dailies = null;
                        LoadState();
                    };
                }
            });
        }

        /// <summary>
        /// When no tasks exist yet, they are generated before saving; either way each task saves
        /// itself and the current corrected time is written as the point LoadState resumes from.
        /// </summary>
        public void StoreState()
        {
            if (dailies == null)
            {
                LoadDailies(() =>
                {
                    foreach (DailyCativity daily in dailies)
                    {
                        daily.StoreState();
                    }
                    PlayerPrefs.SetString("CativityDate", ValnoDor.Utilities.CorrectedTime.ToBinary().ToString());
                });
            }
            else
            {
                foreach (DailyCativity daily in dailies)
                {
                    daily.StoreState();
                }
                PlayerPrefs.SetString("CativityDate", ValnoDor.Utilities.CorrectedTime.ToBinary().ToString());
            }
        }

        /// <summary>
        /// True if any task raised an alert, or if a task showed zero points since the panel was
        /// last opened.
        /// </summary>
        public bool Alert { get { return dailyAlert || (newDayAlert && hasOpened == false); } }

        private class KittyByRarity : IComparable<KittyByRarity>
        {
            public KittyData kitty;

            public KittyByRarity(Kitties kittyPanel, short id)
            {
                kitty = kittyPanel.AllKitties[id];
            }

            public int CompareTo(KittyByRarity other)
            {
                // Negated so that higher rarity values sort first: for values 1 and 4, the plain
                // comparison gives -1, the negation gives 1, and 4 comes first.
                return -((int)kitty.DuplicateRarity).CompareTo((int)other.kitty.DuplicateRarity);
            }
        }

        /// <summary>
        /// Does nothing until the tasks exist. Progress comes from server time, not frame time.
        /// </summary>
        public void UpdateCativities()
        {
            if (dailies == null)
                return;

            Utilities.CheckCachedServerTime((DateTime time, Utilities.DateTimeError error) =>
            {
                if (error == Utilities.DateTimeError.NoError)
                {
                    // A server time earlier than the last update would give negative elapsed time,
                    // and with no saved date the mark is unset, so the mark is moved to now instead.
                    if (lastUpdate > time || lastUpdate == DateTime.MinValue)
                    {
                        lastUpdate = time;
                    }

                    TimeSpan elapsedTime = time - lastUpdate;
                    // Under one second nothing happens and lastUpdate is kept, so short gaps add
                    // up. Otherwise the whole seconds are applied and the mark moves to now: 2.7 s
                    // elapsed gives 2 s, and the 0.7 s is dropped.
                    if (elapsedTime.TotalSeconds >= 1.0)
                    {
                        int seconds = Mathf.FloorToInt((float)elapsedTime.TotalSeconds);
                        // Recomputed from the tasks on each update, so it clears once no task
                        // reports an alert.
                        dailyAlert = false;

                        foreach (DailyCativity daily in dailies)
                        {
                            daily.CativityUpdate(seconds);
                            if (daily.Alert)
                                dailyAlert = true;

                            if(daily.Points == 0)
                                newDayAlert = true;
                        }

                        lastUpdate = time;
                    }
                }
            });
        }

        /// <summary>
        /// Applies the seconds directly to each task without moving lastUpdate or recomputing
        /// alerts; the tasks must already be loaded.
        /// </summary>
        public void TimeJump(int seconds)
        {
            foreach (DailyCativity daily in dailies)
            {
                daily.CativityUpdate(seconds);
            }
        }
    }
}
