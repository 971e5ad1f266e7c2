/*
 * Runs one job: while enabled it advances a timer on each update and pays Kash for every completed
 * cycle, with the payout growing with level. The constructor first routes reactive property
 * changes to the panel's actions. It then restores saved state from PlayerPrefs and ties unlocking
 * to a craft's level, or checks the unlock at once. If the job was saved as enabled and unlocked,
 * it enables it, then starts loading sprites. Enabling claims free time blocks and subscribes the
 * job to the game state's updates, which call PerformUpdate. Toggle, Upgrade and completed cycles
 * write state back through StoreState.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoDor {
    public class Job : IUpdateable {
        public ReactiveProperty<float> BoostTime = new ReactiveProperty<float>();
        /// <summary>
        /// Speed factor applied to the boosted share of each update; PerformUpdate sets it back to
        /// 1 once BoostTime reaches zero.
        /// </summary>
        public short BoostAmount = 1;
        public float TotalBoostedTime = 0;
        public ReactiveProperty<float> PercentComplete = new ReactiveProperty<float>(0);
        public ReactiveProperty<int> Countdown = new ReactiveProperty<int>(0);
        public Sprite Icon;

        public ReactiveProperty<int> Level = new ReactiveProperty<int>(0);
        public ReactiveProperty<long> Experience = new ReactiveProperty<long>(0);

        public JobModel Data;
        public bool Enabled = false;
        public bool Unlocked = false;
        /// <summary>
        /// Seconds of progress into the current cycle, clamped by PerformUpdate to between 0 and
        /// CompletionTime and saved under the job's TIME key.
        /// </summary>
        float currentTime = 0;

        public bool PointerDown;

        Adwatch adwatch = null;
        public Action<Job> OnUnlock;
        // The panel's handlers, raised when Countdown, Level, BoostTime and Experience change.
        public Action<int> OnCountdown;
        public Action<int> OnLevelChange;
        public Action<float> OnBoost;
        public Action<long> OnExperience;

        public Job(JobModel data) {
            this.Data = data;
            // Kept outside ForwardChanges because Reset never clears BoostTime listeners;
            // registering it there would forward each boost change twice after a reset.
            BoostTime.AddLateListener(time => OnBoost?.Invoke(time));
            ForwardChanges();
            // Must run before the unlock check and Enable, because Enabled comes from the saved
            // prefs.
            LoadState();
            // UnlockCraft counts from 1, so 0 means no craft gate and CheckLock(0) unlocks now if
            // UnlockLevel is 0 or less; otherwise CheckLock waits on the craft's level changes.
            if (Data.UnlockCraft > 0) {
                CraftManager.GetCrafts()[Data.UnlockCraft-1].Level += CheckLock;
            } else {
                CheckLock(0);
            }
            if(Enabled && Unlocked) {
                Enable();
            }

            GameState.CurrentState.StartCoroutine(LoadImages());
        }

        /// <summary>
        /// Boost time adds up while the factor is replaced: 30 s left plus a 60 s boost gives 90 s,
        /// all at the new level.
        /// </summary>
        public void Boost(short nextBoostLevel, int nextBoostTime) {
            BoostAmount = nextBoostLevel;
            BoostTime.Value += nextBoostTime;
        }

        public float CurrentTime {
            get { return currentTime; }
        }

        public bool Boosted {
            get { return BoostTime.Value > 0; }
        }

        /// <summary>
        /// The panel's progress bar sprite for the current boost state.
        /// </summary>
        public Sprite Progress {
            get {
                var panel = GameState.CurrentState.transform.Find("Job Panel").GetComponent<JobPanel>();
                return Boosted ? panel.BoostedProgress : panel.NormalProgress;
            }
        }

        public void ForceUnlock(Job job) {
            Unlocked = true;
        }

        /// <summary>
        /// Late listeners, so adding them calls nothing; Reset clears and adds them again.
        /// </summary>
        void ForwardChanges() {
            Countdown.AddLateListener(time => OnCountdown?.Invoke(time));
            Level.AddLateListener(level => OnLevelChange?.Invoke(level));
            Experience.AddLateListener(experience => OnExperience?.Invoke(experience));
        }

        /// <summary>
        /// Expects SpriteKey to contain ':' and uses the text before it, so a key "Farm:x" loads
        /// Jobs_Farm01 and Jobs_Farm02; if the bundle fails, both sprites stay null.
        /// </summary>
        IEnumerator LoadImages() {
            var request = GameState.AssetManager.GetBundleAsync("job_sprites");
            yield return request;
            var spriteKey = Data.SpriteKey.Substring(0, Data.SpriteKey.IndexOf(':'));
            if (request.AssetBundle == null) {
                yield break;
            }
            var asset1 = request.AssetBundle.LoadAssetAsync<Sprite>(string.Format("Jobs_{0}01", spriteKey));
            yield return asset1;
            Sprite1 = asset1.asset as Sprite;
            var asset2 = request.AssetBundle.LoadAssetAsync<Sprite>(string.Format("Jobs_{0}02", spriteKey));
            yield return asset2;
            Sprite2 = asset2.asset as Sprite;
        }
    
        /// <summary>
        /// Example: Payout 10, Multiplier 2, milestone 25. Level 24 gives 10*25*2^0 = 250, level 25
        /// gives 10*26*2^1 = 520.
        /// </summary>
        public double Payout {
            get { return Data.Payout*(Level.Value + 1) * Math.Pow(Data.Multiplier, Math.Floor((double)Level.Value/ Data.MilestoneForMultiplier)); }
        }
    
        /// <summary>
        /// Adwatch is looked up once and cached; the result spreads one cycle's boosted payout over
        /// CompletionTime seconds.
        /// </summary>
        public double PayoutPerSecond {
            get {
                if (adwatch == null) {
                    adwatch = GameState.CurrentState.transform.Find("Popups/Adwatch").GetComponent<Adwatch>();
                }
                // The sugar boost is a percentage, so 50 gives a factor of 1.5. An active ad
                // boost then doubles it.
                var multiplier = 1 + (float)GameState.CurrentState.ResourceMap[Resource.SUGARBOOST].Value / 100F;
                if (adwatch != null) {
                    if (DateTime.UtcNow < adwatch.BoostEndTime) {
                        multiplier = multiplier * 2;
                    }
                }
                return (Payout * multiplier) / Data.CompletionTime;
            }
        }

        public Sprite Sprite1 { private set; get; }

        public Sprite Sprite2 { private set; get; }

        /// <summary>
        /// OnUnlock fires only on the first unlock; the handler is then detached from the craft so
        /// later level changes cost nothing.
        /// </summary>
        void CheckLock(int craftLevel) {
            if (craftLevel >= Data.UnlockLevel) {
                if (Unlocked == false && OnUnlock != null) {
                    OnUnlock(this);
                }
                Unlocked = true;
                if (Data.UnlockCraft >= 1) {
                    CraftManager.GetCrafts()[Data.UnlockCraft-1].Level -= CheckLock;
                }
            }
        }

        /// <summary>
        /// Needs enough free time blocks; without them the job stays disabled and unsubscribed.
        /// </summary>
        void Enable() {
            if (GameState.CurrentState.FreeTime >= Data.TimeBlocks) {
                GameState.CurrentState.Subscribe(this);
                Enabled = true;
                UpdateJobTime();
            } else {
                Enabled = false;
            }
        }

        /// <summary>
        /// During the constructor this job is not yet in JobManager's list, since InitJobs adds it
        /// after construction, so its own blocks are added separately.
        /// </summary>
        void UpdateJobTime() {
            var totalBlocks = 0;
            foreach(var other in JobManager.GetJobs()) {
                if (other.Enabled) {
                    totalBlocks += other.Data.TimeBlocks;
                }
            }
            if (!JobManager.GetJobs().Contains(this)) {
                if (Enabled) {
                    totalBlocks += Data.TimeBlocks;
                }
            }
            GameState.CurrentState.JobTime.Value = totalBlocks;
        }

        /// <summary>
        /// Three outcomes: disable, offer to buy the missing blocks, or enable; in every case the
        /// EN key and current time are saved.
        /// </summary>
        public void Toggle() {
            if (Enabled) {
                GameState.CurrentState.Unsubscribe(this);
                Enabled = false;
                UpdateJobTime();
            } else if(GameState.CurrentState.FreeTime < Data.TimeBlocks) {
                Utilities.Popups.PurchaseTimeBlocks(Data.TimeBlocks - GameState.CurrentState.FreeTime, null);
            } else {
                Enable();
            }

            PlayerPrefs.SetInt(string.Format("J{0}_EN", Data.Id.ToString()), Enabled ? 1 : 0);
            SaveCurrentTime();
            GameState.CurrentState.QueueSave();
        }

        /// <summary>
        /// Example: milestone 25 and Experience 60 leave 25 - (60 % 25) = 15.
        /// </summary>
        public long ExperienceToLevel {
            get { 
                return Data.MilestoneForMultiplier - (Experience.Value % Data.MilestoneForMultiplier);
            }
        }
    
        public UpdateType PerformUpdate(float dt, float multiplier) {
            return PerformUpdate(dt, multiplier, true);
        }
            
        /// <summary>
        /// Sums each level's cost, level by level; cost 100, rate 0.1, level 2, qty 3 gives 121 +
        /// 133.1 + 146.41 = 400.51.
        /// </summary>
        public double GetUpgradeCost(int qty = 1) {
            var totalCost = Data.CostToUpgrade * Math.Pow(1 + Data.UpgradeCostRate, Level.Value);
            for (int i = 1; i < qty; i++) {
                totalCost += Data.CostToUpgrade * Math.Pow(1 + Data.UpgradeCostRate, Level.Value + i);
            }
            return totalCost;
        }

        /// <summary>
        /// If there is not enough Kash for the whole batch, nothing is bought and nothing
        /// changes.
        /// </summary>
        public void Upgrade(int qty = 1) {
            var cost = GetUpgradeCost(qty);
            if (GameState.CurrentState.ResourceMap[Resource.KASH].Value >= cost) {
                GameState.CurrentState.ResourceMap[Resource.KASH].Value -= cost;
                GameState.CurrentState.ResourceMap[Resource.KASHSPENT].Value += cost;
                Level.Value += qty;
                StoreState();

                GameState.CurrentState.QueueSave();
            }
        }

        /// <summary>
        /// Returns Money when at least one cycle paid out, so the caller knows to save.
        /// </summary>
        public UpdateType PerformUpdate(float dt, float multiplier, bool reduceBoost) {
            if (!Enabled || dt < 0) {
                return UpdateType.None;
            }

            float boostedTime;
            
            // Only the part of dt still covered by boost is sped up: dt 1, BoostTime 0.4,
            // BoostAmount 3 gives 0.4 boosted and dt 1 + 0.4*2 = 1.8.
            if (BoostTime.Value > 0) {
                boostedTime = Mathf.Min(dt, BoostTime.Value);
                // With reduceBoost false the boost speeds progress without being used up.
                if (reduceBoost) {
                    BoostTime.Value -= boostedTime;
                }
                dt += boostedTime * (BoostAmount - 1);
                if (BoostTime.Value <= 0) {
                    GameState.CurrentState.transform.Find("Job Panel").GetComponent<JobPanel>().RemoveBoostUI(this);
                }
            }
            else {
                BoostAmount = 1;
            }

            // Holding the pointer speeds progress only while a boost is active.
            if (PointerDown && BoostTime.Value > 0) {
                dt = dt * 7.5f;
            }
            dt = dt * multiplier;

            var needsToSave = false;
            var jobTime = this.Data.CompletionTime;
            // Payout is read once, so every cycle in this update pays the same amount.
            var payout = this.Payout;
            // Pays whole cycles, not levels: currentTime 2, dt 9, jobTime 4 gives levelUp
            // (long)(11/4) = 2 and leaves dt 1; progress then ends at 3.
            if (currentTime + dt >= jobTime) {
                while(currentTime + dt >= jobTime) {
                    const long maxLevelUp = long.MaxValue;
                    long levelUp = (long)Mathf.Min(maxLevelUp, (currentTime+dt)/jobTime);
                    if (levelUp < 0) {
                        levelUp = 0;
                    }

                    var payoutSum = payout * levelUp;
                    GameState.CurrentState.ResourceMap[Resource.KASH].Value += payoutSum;
                    GameState.CurrentState.ResourceMap[Resource.KASHEARNED].Value += payoutSum;
                    dt -= (jobTime * levelUp);
                }
                needsToSave = true;
                StoreState();
            }
            

            // Clamping keeps currentTime within one cycle and never negative.
            var progress = Mathf.Min(jobTime, currentTime+dt);
            if (progress < 0) {
                progress = 0;
            }

            currentTime = progress;
            PercentComplete.Value = (currentTime / Data.CompletionTime);
            // Shown seconds are divided by TimeMultiplier, and 0.2 is taken off before rounding
            // up: 3.1 s left shows 3, not 4.
            Countdown.Value = Mathf.CeilToInt(((Data.CompletionTime - currentTime) / GameState.CurrentState.TimeMultiplier) - 0.2f);

            return needsToSave ? UpdateType.Money : UpdateType.None;
        }

        public void SaveCurrentTime() {
            StoreState();
        }

        /// <summary>
        /// Keys are J{Id}_ plus TIME, XP, LVL and EN, the same keys LoadState reads.
        /// </summary>
        public void StoreState() {
            var jobKey = string.Format("J{0}_", Data.Id.ToString());
            PlayerPrefs.SetFloat(jobKey + "TIME", currentTime);
            PlayerPrefs.SetLong(jobKey + "XP", Experience.Value);
            PlayerPrefs.SetInt(jobKey + "LVL", Level.Value);
            PlayerPrefs.SetInt(jobKey + "EN", Enabled ? 1 : 0);
        }

        public void LoadState() {
            var jobKey = string.Format("J{0}_", Data.Id.ToString());
            currentTime = PlayerPrefs.GetFloat(jobKey + "TIME", 0);
            Experience.Value = PlayerPrefs.GetLong(jobKey + "XP", 0);
            Level.Value = PlayerPrefs.GetInt(jobKey + "LVL", 0);
            Enabled = PlayerPrefs.GetInt(jobKey + "EN", 0) == 1;
            PercentComplete.Value = (currentTime / Data.CompletionTime);
            // Unlike PerformUpdate, this countdown is not divided by TimeMultiplier.
            Countdown.Value = Mathf.CeilToInt(Data.CompletionTime - currentTime - 0.2f);
        }

        /// <summary>
        /// Listeners are removed before values are zeroed, so nothing is notified of the reset;
        /// ForwardChanges then reattaches the panel forwarding.
        /// </summary>
        public void Reset() {
            Experience.RemoveAllListeners();
            Level.RemoveAllListeners();
            PercentComplete.RemoveAllListeners();
            Countdown.RemoveAllListeners();
            // Only an enabled job is subscribed, so only then is there anything to unsubscribe.
            if (Enabled) {
                GameState.CurrentState.Unsubscribe(this);
            }
            currentTime = 0;
            Unlocked = false;
            // Cleared before the unlock check runs again, so an immediate unlock raises nothing.
            OnUnlock = null;
            if (Data.UnlockCraft > 0) {
                CraftManager.GetCrafts()[Data.UnlockCraft-1].Level += CheckLock;
            } else {
                CheckLock(0);
            }
            Enabled = false;
            Experience.Value = 0;
            Level.Value = 0;
            Countdown.Value = 0;
            PercentComplete.Value = 0;
            ForwardChanges();
            StoreState();
        }
    }
}
