using System;
using UnityEngine;

namespace ValnoDor {
    /// <summary>
    /// A craft that adds one item of its resource each time CompletionTime of progress is filled.
    /// Each item gives one experience, and ExperienceToLevel of it makes a level, up to level 60.
    /// Level, XP, progress and the on/off flag persist in PlayerPrefs under keys "C{Id}_"; the
    /// count is the resource itself, saved as "R_{Resource}".
    /// </summary>
    public class Craft : IUpdateable {
        const int MaxLevel = 60;

        public ReactiveProperty<float> BoostTime = new ReactiveProperty<float>();
        public short BoostAmount = 1;
        public float TotalBoostedTime = 0;
        public ReactiveProperty<float> PercentComplete = new ReactiveProperty<float>(0);
        public ReactiveProperty<int> Countdown = new ReactiveProperty<int>(0);

        public ReactiveProperty<int> Level = new ReactiveProperty<int>(0);
        public ReactiveProperty<long> Experience = new ReactiveProperty<long>(0);

        public CraftModel Data;
        public bool Unlocked = false;
        public bool PointerDown;

        /// <summary>
        /// Raised with the new running state whenever Enabled changes.
        /// </summary>
        public event Action<bool> Changed;

        bool enabled = false;
        float currentTime = 0;

        public Craft(CraftModel data) {
            Data = data;
            LoadState();
            if (PlayerPrefs.GetInt(string.Format("C{0}_EN", Data.Id.ToString()), 0) == 1 && Unlocked) {
                Enable();
            }
        }

        /// <summary>
        /// The items made so far: the very ResourceMap entry of the craft's resource.
        /// </summary>
        public ReactiveProperty<double> Count {
            get { return GameState.CurrentState.ResourceMap[Data.Resource]; }
        }

        /// <summary>
        /// A running craft is subscribed to the game's time steps and holds its time blocks in
        /// GameState.CraftTime; setting the flag keeps both in step.
        /// </summary>
        public bool Enabled {
            get { return enabled; }
            set {
                if (enabled == value) {
                    return;
                }
                enabled = value;
                if (enabled) {
                    GameState.CurrentState.Subscribe(this);
                } else {
                    GameState.CurrentState.Unsubscribe(this);
                }
                UpdateCraftTime();
                if (Changed != null) {
                    Changed(enabled);
                }
            }
        }

        public float CurrentTime {
            get { return currentTime; }
        }

        /// <summary>
        /// Experience needed for the next level: ExperienceBase grown by ExperienceRate per level.
        /// </summary>
        public long ExperienceToLevel {
            get { return ExperienceToLevelAt(Level.Value); }
        }

        public void Boost(short nextBoostLevel, int nextBoostTime) {
            BoostAmount = nextBoostLevel;
            BoostTime.Value += nextBoostTime;
        }

        /// <summary>
        /// A craft starts only if enough free time blocks remain; otherwise it stays off.
        /// </summary>
        void Enable() {
            Enabled = GameState.CurrentState.FreeTime >= Data.TimeBlocks;
        }

        /// <summary>
        /// Sums the time blocks of every running craft. A craft not yet in the manager's list,
        /// which happens while it is being constructed, is added by hand.
        /// </summary>
        void UpdateCraftTime() {
            var totalBlocks = 0;
            foreach (var other in CraftManager.GetCrafts()) {
                if (other.Enabled) {
                    totalBlocks += other.Data.TimeBlocks;
                }
            }
            if (enabled && !CraftManager.GetCrafts().Contains(this)) {
                totalBlocks += Data.TimeBlocks;
            }
            GameState.CurrentState.CraftTime.Value = totalBlocks;
        }

        public void Toggle() {
            if (Enabled) {
                Enabled = false;
            } else if (GameState.CurrentState.FreeTime < Data.TimeBlocks) {
                Utilities.Popups.PurchaseTimeBlocks(Data.TimeBlocks - GameState.CurrentState.FreeTime, null);
            } else {
                Enable();
            }
            StoreState();
            GameState.CurrentState.QueueSave();
        }

        public UpdateType PerformUpdate(float dt, float multiplier) {
            return PerformUpdate(dt, multiplier, true);
        }

        /// <summary>
        /// As Job.PerformUpdate: only the part of dt still covered by BoostTime counts
        /// BoostAmount times, unless reduceBoost is false the boost is used up, a held pointer
        /// during a boost counts 7.5 times. Every full CompletionTime makes one item and one XP.
        /// </summary>
        public UpdateType PerformUpdate(float dt, float multiplier, bool reduceBoost) {
            if (!Enabled || dt < 0) {
                return UpdateType.None;
            }

            if (BoostTime.Value > 0) {
                var boostCoef = Mathf.Min(dt, BoostTime.Value);
                if (reduceBoost) {
                    BoostTime.Value -= boostCoef;
                }
                dt += boostCoef * (BoostAmount - 1);
                if (BoostTime.Value <= 0) {
                    GameState.CurrentState.transform.Find("Craft Panel").GetComponent<CraftPanel>().RemoveBoostUI(this);
                }
            } else {
                BoostAmount = 1;
            }

            if (PointerDown && BoostTime.Value > 0) {
                dt = dt * 7.5f;
            }
            dt = dt * multiplier;

            var craftTime = Data.CompletionTime;
            long made = (long)((currentTime + dt) / craftTime);
            currentTime = Mathf.Max(0, Mathf.Min(craftTime, currentTime + dt - made * craftTime));
            if (made > 0) {
                Count.Value += made;
                GameState.CurrentState.ResourceMap[Resource.TOTALCRAFTS].Value += made;
                AddExperience(made);
                StoreState();
            }

            PercentComplete.Value = currentTime / craftTime;
            Countdown.Value = Mathf.CeilToInt(((craftTime - currentTime) / GameState.CurrentState.TimeMultiplier) - 0.2f);

            return made > 0 ? UpdateType.Craft : UpdateType.None;
        }

        /// <summary>
        /// XP left over after a level-up counts toward the next one; at level 60 it only grows.
        /// </summary>
        void AddExperience(long amount) {
            var experience = Experience.Value + amount;
            var level = Level.Value;
            while (level < MaxLevel && experience >= ExperienceToLevelAt(level)) {
                experience -= ExperienceToLevelAt(level);
                level++;
            }
            Level.Value = level;
            Experience.Value = experience;
        }

        long ExperienceToLevelAt(int level) {
            return Math.Max(1, (long)Math.Ceiling(Data.ExperienceBase * Math.Pow(1 + Data.ExperienceRate, level)));
        }

        public void SaveCurrentTime() {
            StoreState();
        }

        public void StoreState() {
            var craftKey = string.Format("C{0}_", Data.Id.ToString());
            PlayerPrefs.SetFloat(craftKey + "TIME", currentTime);
            PlayerPrefs.SetLong(craftKey + "XP", Experience.Value);
            PlayerPrefs.SetInt(craftKey + "LVL", Level.Value);
            PlayerPrefs.SetInt(craftKey + "EN", Enabled ? 1 : 0);
        }

        /// <summary>
        /// A craft is unlocked by giving it experience (Kitties, Catsanova), so saved XP or a
        /// level means it is unlocked.
        /// </summary>
        void LoadState() {
            var craftKey = string.Format("C{0}_", Data.Id.ToString());
            currentTime = PlayerPrefs.GetFloat(craftKey + "TIME", 0);
            Experience.Value = PlayerPrefs.GetLong(craftKey + "XP", 0);
            Level.Value = PlayerPrefs.GetInt(craftKey + "LVL", 0);
            Unlocked = Experience.Value > 0 || Level.Value > 0;
            PercentComplete.Value = currentTime / Data.CompletionTime;
            Countdown.Value = Mathf.CeilToInt(Data.CompletionTime - currentTime - 0.2f);
        }

        /// <summary>
        /// Clears listeners and the Changed handlers first, so the zeroing does not notify old
        /// subscribers; the count of items made is kept.
        /// </summary>
        public void Reset() {
            Experience.RemoveAllListeners();
            Level.RemoveAllListeners();
            PercentComplete.RemoveAllListeners();
            Countdown.RemoveAllListeners();
            Changed = null;
            Enabled = false;
            currentTime = 0;
            Unlocked = false;
            Experience.Value = 0;
            Level.Value = 0;
            Countdown.Value = 0;
            PercentComplete.Value = 0;
            StoreState();
        }
    }
}
