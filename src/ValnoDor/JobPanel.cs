/*
 * Runs a job-selection panel with a scrolling list of entries, one per job from JobManager, on the
 * left, and a detail area for the selected job on the right showing level, wage, upgrade price and
 * quantity, a run/pause toggle and boost controls. InitJobPrefabs builds the entries, reloads the
 * prefab and portrait bundles, and then wires each job's countdown, level, boost, unlock and
 * experience callbacks to update that job's entry. The selected job and entry are shared by the
 * detail view, the two-frame animation and particles in Update, and the tap and pointer handlers.
 * Init must run before any cached UI is touched, so OnEnable and InitJobPrefabs call it while
 * jobTitle is still null.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using AssetBundles;
using UnityEngine.Events;

namespace ValnoDor
{
    public partial class JobPanel : MonoBehaviour
    {
        /// <summary>
        /// Entry prefab used while jobBundle has not yet been loaded, which is the case on the
        /// first InitJobPrefabs call.
        /// </summary>
        public GameObject JobPrefab;
        
        Color upgradePressed = new Color(0.74f, 0.74f, 0.74f, 1);
        Color upgradeUnpressed = new Color(1, 1, 1, 1);
        /// <summary>
        /// Job shown in the detail area; it is null until a selection is made, and most handlers
        /// return early while it is null.
        /// </summary>
        Job selectedJob;
        /// <summary>
        /// Static, so one loaded bundle is shared by all panels and kept between calls; the next
        /// InitJobPrefabs instantiates its "Job" prefab.
        /// </summary>
        static AssetBundle jobBundle;
        GameObject selectedPrefab;

        /// <summary>
        /// Indexed like prefabs and JobManager.GetJobs(), and filled only after every entry exists.
        /// </summary>
        CachedObject<Image>[] progressBars;
        CachedObject<TMP_Text>[] progressText;
        /// <summary>
        /// Runs from 0 to 1, where 1 means idle; Upgrade resets it to 0 to play a pulse of about
        /// one second in Update.
        /// </summary>
        float upgradeAnimation = 1;

        /// <summary>
        /// Entry objects in the same order as JobManager.GetJobs(); OnUnlock, EnablePanel and
        /// RemoveBoostUI map a job to its entry by that index.
        /// </summary>
        GameObject[] prefabs;
        Color hidden = new Color(1, 1, 1, 0);
        Color visible = new Color(1, 1, 1, 1);
        Color active = Color.white;
        Color locked = new Color(1, 1, 1, 0.4f);
        Color icon = new Color(1, 1, 1, 0.7f);
        Color background = new Color(1, 1, 1, 0.5f);
        /// <summary>
        /// Accumulates scaled seconds; every time it passes 1, Update swaps the two cat frames and
        /// keeps only the fractional part.
        /// </summary>
        float currentTime = 0;
        bool currentImage;
        CachedObject<Image> jobLevelImage;
        CachedObject<Image> upgradeParticles;
        CachedObject<Image> jobUpgradeIcon;
        CachedObject<TMP_Text> jobTitle;
        CachedObject<TMP_Text> jobDescription;
        CachedObject<TMP_Text> jobTimeBlocks;
        CachedObject<TMP_Text> jobTime;
        CachedObject<TMP_Text> jobLevel;
        CachedObject<TMP_Text> jobWage;
        CachedObject<TMP_Text> jobNextLevel;
        CachedObject<TMP_Text> jobRequirements;
        CachedObject<TMP_Text> jobUpgradePrice;
        CachedObject<TMP_Text> jobUpgradeQty;
        /// <summary>
        /// Order matters: ToggleUpgradeQty steps through it with (value + 1) % 5, so One, Ten,
        /// Hundred, Max, NextMilestone, then One again.
        /// </summary>
        enum UpgradeQty { One, Ten, Hundred, Max, NextMilestone };
        CachedObject<Button> jobToggle;
        CachedObject<Button> jobUpgrade;
        CachedObject<Image> jobAnimation1;
        CachedObject<Image> jobAnimation2;
        CachedObject<Image> jobProgressFill;
        CachedObject<Image> jobToggleIcon;
        CachedObject<Image> jobLevelFill;
        /// <summary>
        /// Portrait sprites, indexed by the number after the colon in each job's SpriteKey.
        /// </summary>
        Sprite[] iconSprites;
        GameObject jobScrollRect;
        GameObject informationBox;
        Audio gameAudio;

        public Sprite Play;
        public Sprite Pause;
        public Sprite Lock;
        CachedObject<Button> boostButton;
        CachedObject<TMP_Text> boostAmount;
        CachedObject<Image> boostActive;
        CachedObject<ParticleSystem> jobParticles;

        UpgradeQty upgradeQty;
        public AudioSource TaiyakiAudioSource;
        public Sprite NormalBackground;
        public Sprite BoostedBackground;
        public Sprite NormalProgress;
        public Sprite BoostedProgress;
        public Sprite NormalProgressBackground;
        public Sprite BoostedProgressBackground;

        /// <summary>
        /// Shared by every job's countdown handler, so it counts the callbacks of all jobs
        /// together; every 15th callback reassigns the bar sprite.
        /// </summary>
        int regenerateCounter = 0;

        /// <summary>
        /// Number of boosted presses before the Tap hint is hidden: the first five presses count it
        /// down to 0 and the sixth press hides it.
        /// </summary>
        int hideCounter = 5;
        /// <summary>
        /// Init is lazy, and EnablePanel picks a selection when there is none. OnKashUpdate is
        /// registered with the KASH entry here and removed in OnDisable, so the two must stay
        /// paired.
        /// </summary>
        void OnEnable()
        {
            if (jobTitle == null)
                Init();

            if (selectedJob == null)
                EnablePanel();

            GameState.CurrentState.ResourceMap[Resource.KASH] += OnKashUpdate;
        }

        void OnDisable()
        {
            // Clears the held flag so that a press still held when the panel closes does not keep
            // emitting particles.
            if (selectedJob != null)
                selectedJob.PointerDown = false;

            GameState.CurrentState.ResourceMap[Resource.KASH] -= OnKashUpdate;
        }

        /// <summary>
        /// Ignores the passed balance; UpdateUpgradeUI reads the current balance itself. Locked
        /// jobs are skipped because their price shows "N/A" anyway.
        /// </summary>
        private void OnKashUpdate(double kash)
        {
            if (selectedJob == null || !selectedJob.Unlocked)
                return;

            UpdateUpgradeUI(selectedJob);
        }

        /// <summary>
        /// Resolves every detail widget by a path relative to the panel, so these strings must
        /// match the hierarchy. Button listeners are added here, and the callers' jobTitle checks
        /// make that happen only once.
        /// </summary>
        void Init()
        {
            jobLevelImage = new CachedObject<Image>(gameObject, "Right/Information/Level");
            upgradeParticles = new CachedObject<Image>(gameObject, "Right/Information/Upgrade Particles");

            jobTitle = new CachedObject<TMP_Text>(gameObject, "Right/Information/Title");
            jobDescription = new CachedObject<TMP_Text>(gameObject, "Right/Information/Description");
            jobWage = new CachedObject<TMP_Text>(gameObject, "Right/Information/Wage");
            jobTimeBlocks = new CachedObject<TMP_Text>(gameObject, "Right/Information/Requirements/Time Needed");
            jobTime = new CachedObject<TMP_Text>(gameObject, "Right/Information/Progress Bar/Countdown");
            jobLevel = new CachedObject<TMP_Text>(gameObject, "Right/Information/Level/Text");
            jobToggle = new CachedObject<Button>(gameObject, "Right/Information/Toggle Button");
            jobUpgrade = new CachedObject<Button>(gameObject, "Right/Information/Upgrade Button");
            jobUpgradePrice = new CachedObject<TMP_Text>(gameObject, "Right/Information/Upgrade Button/Cost");
            jobUpgradeQty = new CachedObject<TMP_Text>(gameObject, "Right/Information/Amount/Text");
            jobUpgradeIcon = new CachedObject<Image>(gameObject, "Right/Information/Upgrade Button/Icon");
            jobToggleIcon = new CachedObject<Image>(gameObject, "Right/Information/Toggle Button/Icon");
            jobProgressFill = new CachedObject<Image>(gameObject, "Right/Information/Progress Bar/Progress Fill");
            jobNextLevel = new CachedObject<TMP_Text>(gameObject, "Right/Information/Next Level");
            jobLevelFill = new CachedObject<Image>(gameObject, "Right/Information/Level/Fill");
            jobRequirements = new CachedObject<TMP_Text>(gameObject, "Right/Information/Current Count/Text");
            jobAnimation1 = new CachedObject<Image>(gameObject, "Right/Cat Animation/Frame 1");
            jobAnimation2 = new CachedObject<Image>(gameObject, "Right/Cat Animation/Frame 2");
            boostActive = new CachedObject<Image>(gameObject, "Right/Information/Boost Active");
            boostButton = new CachedObject<Button>(gameObject, "Right/Information/Boost Button");
            boostAmount = new CachedObject<TMP_Text>(gameObject, "Right/Information/Boost Active/Text");
            jobParticles = new CachedObject<ParticleSystem>(gameObject, "Right/Cat Animation/Particle System");

            gameAudio = GameState.CurrentState.GetComponent<Audio>();
            jobScrollRect = transform.Find("Left/Jobs Scroll Rect").gameObject;
            informationBox = transform.Find("Right/Information").gameObject;

            transform.Find("Right/Information/Amount").GetComponent<Button>().onClick.AddListener(ToggleUpgradeQty);
            jobToggle.Object.onClick.AddListener(ToggleSelected);
            jobUpgrade.Object.onClick.AddListener(Upgrade);
            boostButton.Object.onClick.AddListener(Boost);
        }
        
        public IEnumerator InitJobPrefabs()
        {
            if (jobTitle == null)
                Init();
            AssetBundles.AssetBundleAsync jobIconsReq = null;
            Transform content = transform.Find("Left/Jobs Scroll Rect/Mask/Jobs");
            List<Job> jobs = JobManager.GetJobs();
            int j = 0;
            // Destroys only the active children and keeps inactive ones. Destroy takes effect at
            // the end of the frame, so childCount and the indices stay stable during the loop.
            for(j = 0; j < content.childCount; j++)
            {
                if (!content.GetChild(j).gameObject.activeSelf) continue;

                GameObject.Destroy(content.GetChild(j).gameObject);
            }

            GameObject prefab = jobBundle != null ? jobBundle.LoadAsset<GameObject>("Job") : JobPrefab;

            prefabs = new GameObject[jobs.Count];

            for (int i = 0; i < jobs.Count; i++)
            {
                GameObject p = prefab;

                int jobIndex = i;
                // The first job becomes the selected job and its entry the selected entry before
                // InitPrefab runs.
                if (jobIndex == 0)
                {
                    p = Instantiate(p);
                    p.transform.SetParent(content);
                    p.transform.localScale = Vector3.one;
                    prefabs[i] = p;
                    selectedPrefab = p;
                    selectedJob = jobs[jobIndex];
                    Select(p, jobs[jobIndex]);
                }
                else
                {
                    p = Instantiate(p);
                    p.transform.SetParent(content);
                    p.transform.localScale = Vector3.one;
                    prefabs[i] = p;
                }

                SetOrder(p, i + 1);

                // On the first call iconSprites is still null at this point, so icons are null;
                // the portraits come from sprites loaded by an earlier call.
                InitPrefab(p, jobs[jobIndex]);
            }

            progressBars = new CachedObject<Image>[jobs.Count];
            progressText = new CachedObject<TMP_Text>[jobs.Count];

            for(int i = 0; i < jobs.Count; i++)
            {
                progressBars[i] = new CachedObject<Image>(prefabs[i], "Progress Bar/Progress Fill");
                progressText[i] = new CachedObject<TMP_Text>(prefabs[i], "Text");
            }
            // Job 0 is wired before the bundle yields so that its entry updates during loading;
            // the loop after loading replaces these handlers. Each delegate is nulled first, which
            // drops handlers from any earlier call.
            int index = 0;

            jobs[index].OnCountdown = null;
            jobs[index].OnLevelChange = null;
            jobs[index].OnBoost = null;
            jobs[index].OnUnlock = null;
            jobs[index].OnExperience = null;
            jobs[index].OnCountdown += (int time) =>
            {
                if (gameObject.activeInHierarchy && prefabs[index].activeInHierarchy)
                {
                    regenerateCounter = (regenerateCounter + 1) % 15;
                    if (regenerateCounter == 0)
                        progressBars[index].Object.sprite = jobs[index].Progress;
                    // time * 2f / 4 is half of time. For example, a Countdown of 60 with time 30
                    // gives 1 - 15 / 60 = 0.75.
                    progressBars[index].Object.fillAmount = 
                        1 - time * 2f / 4 / jobs[index].Data.Countdown;
                    progressText[index].Object.text = time.ToString();
                }
            };
            jobs[index].OnLevelChange += (int level) =>
            {
                if (gameObject.activeInHierarchy && prefabs[index].activeInHierarchy)
                    prefabs[index].transform.Find("Cat Level").GetComponent<Text>().text = "Level " + (level + 1);
            };
            jobs[index].OnBoost += (float time) =>
            {
                // Reverts the entry only when the boost has ended; the boosted styling is applied
                // by Boost.
                if (!jobs[index].Boosted)
                {
                    prefabs[index].GetComponent<Image>().sprite = NormalBackground;
                    prefabs[index].transform.Find("Progress Bar").GetComponent<Image>().sprite = NormalProgressBackground;
                    prefabs[index].transform.Find("Progress Bar/Progress Fill").GetComponent<Image>().sprite = NormalProgress;
                    prefabs[index].transform.Find("Text").GetComponent<TMP_Text>().color = Color.white;
                    prefabs[index].transform.Find("Particle System").gameObject.SetActive(false);
                    if(index == 0)
                        transform.Find("Right/Tap").gameObject.SetActive(false);
                }
            };
            // From tutorial state 42 upward, unlocking refreshes the panel through OnUnlock; below
            // it, the job's own ForceUnlock is the handler.
            if (Tutorial.TutorialState >= 42)
                jobs[index].OnUnlock += OnUnlock;
            else
                jobs[index].OnUnlock += jobs[index].ForceUnlock;
            jobs[index].OnExperience += OnExperienceGained;

            ToggleUI(prefabs[index], jobs[index]);

            yield return Yielders.EndOfFrame;
            
            // Unload(false) frees the bundle but keeps objects already loaded from it, so the
            // instantiated entries survive.
            if (jobBundle != null)
                jobBundle.Unload(false);
            // The portrait request starts before the prefab load is awaited and is only awaited
            // after the prefab bundle has been fetched.
            jobIconsReq = AssetBundleManager.LoadAssetAsync("job_icons.unity3d", "Portraits", typeof(Sprite));
            jobBundle = null;
            yield return AssetBundleManager.LoadAssetAsync("prefabs.unity3d", "Job", typeof(GameObject));

            yield return Yielders.EndOfFrame;

            // Kept in the static field so the next InitJobPrefabs uses the bundled "Job" prefab
            // instead of JobPrefab.
            jobBundle = AssetBundleManager.GetAssetBundle("prefabs.unity3d");

            yield return Yielders.EndOfFrame;
            yield return jobIconsReq;
            iconSprites = jobIconsReq.AllAssets;
           
            // Rewires every job, job 0 included. jobIndex, job and jobPrefab are copied per
            // iteration so each closure keeps its own job rather than the last value of i.
            for (int i = 0; i < prefabs.Length; i++)
            {
                int jobIndex = i;
                Job job = jobs[jobIndex];
                GameObject jobPrefab = prefabs[jobIndex];
                job.OnCountdown = null;
                job.OnLevelChange = null;
                job.OnBoost = null;
                job.OnUnlock = null;
                job.OnExperience = null;

                job.OnCountdown += (int time) =>
                {
                    // Unlike the job 0 handler used during loading, this one checks only that the
                    // panel is active, not the entry itself.
                    if (gameObject.activeInHierarchy)
                    {
                        regenerateCounter = (regenerateCounter + 1) % 15;
                        if (regenerateCounter == 0)
                            progressBars[jobIndex].Object.sprite = jobs[jobIndex].Progress;
                        progressBars[jobIndex].Object.fillAmount =
                            1 - time * 2f / 4 / jobs[jobIndex].Data.Countdown;
                        progressText[jobIndex].Object.text = time.ToString();
                    }
                };
					
                job.OnLevelChange += (int level) =>
                {
                    if (gameObject.activeInHierarchy && jobPrefab.activeInHierarchy)
                        jobPrefab.transform.Find("Cat Level").GetComponent<Text>().text = "Level " + (level + 1);
                };

                job.OnBoost += (float time) =>
                {
                    if (!job.Boosted)
                    {
                        jobPrefab.GetComponent<Image>().sprite = NormalBackground;
                        jobPrefab.transform.Find("Progress Bar").GetComponent<Image>().sprite = NormalProgressBackground;
                        jobPrefab.transform.Find("Progress Bar/Progress Fill").GetComponent<Image>().sprite = NormalProgress;
                        jobPrefab.transform.Find("Text").GetComponent<TMP_Text>().color = Color.white;
                        jobPrefab.transform.Find("Particle System").gameObject.SetActive(false);
                        // The Tap hint belongs to the detail area, so it is hidden only when the
                        // job whose boost ended is the selected one.
                        if (job == selectedJob)
                            transform.Find("Right/Tap").gameObject.SetActive(false);
                    }
                };

                if (Tutorial.TutorialState >= 42)
                    job.OnUnlock += OnUnlock;
                else
                    job.OnUnlock += job.ForceUnlock;
                job.OnExperience += OnExperienceGained;
                
                ToggleUI(jobPrefab, job);
            }
        }

        /// <summary>
        /// Finds the job by reference in GetJobs and uses the same index into prefabs. It restores
        /// the Pause overlay's tint, hides the overlay, makes the entry clickable, and reselects
        /// the job if it is selected so the detail view leaves its locked state.
        /// </summary>
        void OnUnlock(Job job)
        {
            List<Job> jobs = JobManager.GetJobs();
            for (int i = 0; i < jobs.Count; i++)
            {
                if (jobs[i] == job)
                {
                    GameObject p = prefabs[i];
                    p.transform.Find("Pause").GetComponent<Image>().color = new Color(1, 1, 1, 0.8627451f);
                    p.transform.Find("Pause").gameObject.SetActive(false);
                    p.GetComponent<Button>().interactable = true;
                    if (job == selectedJob)
                        Select(p, job);
                }
            }
        }

        public void Update()
        {
            // Time advances only while the list is shown and the selected job is running (or
            // nothing is selected). It is scaled by a BoostAmount above 1: with x3, the frames
            // swap about three times per real second.
            if(jobScrollRect.activeSelf && (selectedJob == null || selectedJob.Enabled))
                currentTime += Time.deltaTime * (selectedJob == null || selectedJob.BoostAmount <= 1 ? 1 : selectedJob.BoostAmount);
            if(currentTime > 1)
            {
                // Keeps the remainder, so 1.25 becomes 0.25.
                currentTime = currentTime - Mathf.Floor(currentTime);
                jobAnimation1.Object.color = currentImage ? visible : hidden;
                jobAnimation2.Object.color = currentImage ? hidden : visible;
                currentImage = !currentImage;
                // While the player holds the job during an active boost, one particle is emitted
                // per frame swap.
                if(selectedJob != null && selectedJob.Enabled && selectedJob.PointerDown && selectedJob.BoostTime.Value > 0)
                    jobParticles.Object.Emit(1);
            }

            if(upgradeAnimation < 1)
            {
                upgradeAnimation = Mathf.Min(1, upgradeAnimation + Time.deltaTime);
                // The scale peaks at 1.1 halfway through and returns to 1. The particle alpha 4 -
                // 4a stays at 1 until a = 0.75, then fades to 0 at a = 1.
                float s = 0.1f * Mathf.Sin(upgradeAnimation * Mathf.PI) + 1;
                jobLevelImage.Object.transform.localScale = new Vector3(s, s, 1);
                float e = Utilities.Easing.CubicEaseOut(upgradeAnimation, 0, 1, 1);
                upgradeParticles.Object.transform.localScale = new Vector3(e, e, 1);
                upgradeParticles.Object.color = new Color(1, 1, 1, Mathf.Min(1, Mathf.Max(0, 4 - upgradeAnimation * 4)));
            }
        }

        /// <summary>
        /// The exp value is unused. The completion sound plays only while the selected job is
        /// unboosted (BoostAmount 1), not on every boosted cycle.
        /// </summary>
        void OnExperienceGained(long exp)
        {
            if (gameObject.activeInHierarchy && selectedJob != null)
            {
                if(selectedJob.BoostAmount == 1 && gameAudio != null)
                    gameAudio.PlayOnce(Audio.BuiltInSounds.CraftJobCompletion);
            }
        }

        void InitPrefab(GameObject prefab, Job job)
        {
            prefab.GetComponent<Button>().onClick
                .AddListener(() => Select(prefab, job));
            ToggleUI(prefab, job);
            // SpriteKey is read as text with an integer after the first colon; a key with no colon
            // or a non-integer there makes this throw. An id outside iconSprites gives a null
            // icon.
            int spriteId = int.Parse(job.Data.SpriteKey.Split(':')[1]);
            Sprite icon = iconSprites == null || spriteId < 0 || spriteId >= iconSprites.Length ? null : iconSprites[spriteId];
            prefab.transform.Find("Icon").GetComponent<Image>().sprite = icon;
            // Stored on the job so SelectUI can show it on the upgrade button.
            job.Icon = icon;
        }

        void SetPauseIcon(GameObject prefab, Sprite sprite)
        {
            Image image = prefab.transform.Find("Pause").GetComponent<Image>();

            image.sprite = sprite;

            // The Pause sprite sits small (30×30) in the corner at (-40, 30); any other sprite,
            // such as Lock, is centred at 50×50.
            if(sprite == Pause)
            {
                image.GetComponent<RectTransform>().localPosition = new Vector3(-40, 30, 0);
                image.GetComponent<RectTransform>().sizeDelta = new Vector2(30, 30);
            }
            else
            {
                image.GetComponent<RectTransform>().localPosition = Vector3.zero;
                image.GetComponent<RectTransform>().sizeDelta = new Vector2(50, 50);
            }
        }

        void ToggleUpgradeQty()
        {
            upgradeQty = (UpgradeQty)(((int)upgradeQty + 1) % 5);
            // SelectUI refreshes the price for the new quantity, then the label text is set.
            SelectUI(selectedJob);
            SetUpgradeQtyText();
        }

        void SetUpgradeQtyText()
        {
            // Produces text such as "MAX x7", "Next Bonus x2" or "x10".
            if(upgradeQty == UpgradeQty.NextMilestone)
                jobUpgradeQty.Object.text = string.Format("Next Bonus x{0}", GetUpgradeQty().ToString());
            else if(upgradeQty == UpgradeQty.Max)
                jobUpgradeQty.Object.text = string.Format("MAX x{0}", GetUpgradeQty().ToString());
            else
                jobUpgradeQty.Object.text = string.Format("x{0}",	GetUpgradeQty().ToString());
        }

        int GetUpgradeQty()
        {
            if (selectedJob == null)
                return 1;

            if (upgradeQty == UpgradeQty.One)
                return 1;

            if (upgradeQty == UpgradeQty.Ten)
                return 10;

            if (upgradeQty == UpgradeQty.Hundred)
                return 100;

            // Sums the costs of successive levels, each CostToUpgrade·(1+rate)^level, until the
            // sum exceeds the balance. For example, with cost 10, rate 0.1, level 0 and balance
            // 25: 10 fits, plus 11 gives 21, which fits, plus 12.1 gives 33.1, which exceeds the
            // balance, so the result is 2. The result is at least 1, even when unaffordable, and
            // at most 1000.
            if (upgradeQty == UpgradeQty.Max)
            {
                double cost = selectedJob.Data.CostToUpgrade * System.Math.Pow(1 + selectedJob.Data.UpgradeCostRate, selectedJob.Level.Value);

                if (cost > GameState.CurrentState.ResourceMap[Resource.KASH].Value)
                    return 1;

                for (int i = 1; i < 1000; i++)
                {
                    cost += selectedJob.Data.CostToUpgrade * System.Math.Pow(1 + selectedJob.Data.UpgradeCostRate, selectedJob.Level.Value + i);

                    if (cost > GameState.CurrentState.ResourceMap[Resource.KASH].Value)
                        return i;
                }

                return 1000;
            }

            // Levels left to the next multiple of the milestone: level 23 with milestone 25 gives
            // 2, while level 25 gives a full 25 rather than 0.
            return selectedJob.Data.MilestoneForMultiplier - selectedJob.Level.Value % selectedJob.Data.MilestoneForMultiplier;
        }

        void Upgrade()
        {
            if (selectedJob == null)
                return;
            
            // The milestone band is compared before and after the upgrade. With a milestone of 25,
            // going from level 23 to 25 moves from band 0 to band 1 and triggers the pulse, sound
            // and bonus toast.
            int milestone = Mathf.FloorToInt(selectedJob.Level.Value / selectedJob.Data.MilestoneForMultiplier);
            selectedJob.Upgrade(GetUpgradeQty());
            if(milestone != Mathf.FloorToInt(selectedJob.Level.Value / selectedJob.Data.MilestoneForMultiplier))
            {
                upgradeAnimation = 0;
                gameAudio.PlayOnce(Audio.BuiltInSounds.UpgradeJob);
                Utilities.Popups.DisplayToast(string.Format("You got a Bonus! {0} wage increased by x{1}!", Localization.GetTextFromToken(selectedJob.Data.NameToken()), selectedJob.Data.Multiplier.ToString()));
            }
        }

        void UpdateUpgradeUI(Job job)
        {
            // The price is for the quantity chosen now, so it changes whenever upgradeQty or the
            // level changes.
            double cost = job.GetUpgradeCost(GetUpgradeQty());
            
            jobUpgradePrice.Object.text = !job.Unlocked ? "N/A" : string.Format("₵{0}", Utilities.ToPrefixedNumber(cost, true));
            // The button is enabled only for an unlocked job whose cost the balance covers.
            jobUpgrade.Object.interactable = job.Unlocked && GameState.CurrentState.ResourceMap[Resource.KASH].Value >= cost;
            SetUpgradeQtyText();
        }
		
        void SelectUI(Job job)
        {
            jobLevel.Object.text = job.Level.Value.ToString();

            // The next bonus level is ceil((level+1)/m)·m: level 24 with m 25 gives 25, and level
            // 25 gives 50.
            jobNextLevel.Object.text = string.Format("Next Bonus: <b>{0}</b>\nWage <b>x{1}",
                (System.Math.Ceiling((job.Level.Value + 1) / (double)job.Data.MilestoneForMultiplier) * job.Data.MilestoneForMultiplier), job.Data.Multiplier);
            
            // Progress within the current band; for example, level 10 with m 25 gives 0.4.
            jobLevelFill.Object.fillAmount = (job.Level.Value % job.Data.MilestoneForMultiplier) / (float)job.Data.MilestoneForMultiplier;
            jobUpgradeIcon.Object.sprite = job.Icon;

            if (job.Unlocked)
            {
                jobRequirements.Object.text = string.Format("WAGE: <b>₵{0}\n<size=20>₵{1} / s", 
                    Utilities.ToPrefixedNumber(job.Payout, true),
                    Utilities.ToPrefixedNumber(job.PayoutPerSecond, true));
            }
            else
            {
                // UnlockCraft is used as a one-based position in the CraftManager list.
                Craft craft = CraftManager.GetCrafts()[job.Data.UnlockCraft - 1];
                jobRequirements.Object.text = string.Format("Requires <b>{0}</b>\nlevel <b>{1}</b>", Localization.GetTextFromToken(craft.Data.NameToken()), job.Data.UnlockLevel);
            }

            // Exactly one of the boost button and the active-boost display is shown: the button at
            // x1, the countdown above x1.
            boostButton.Object.gameObject.SetActive(job.BoostAmount == 1);

            boostButton.Object.interactable = job.Unlocked;
            // UpdateUpgradeUI below narrows this further by whether the balance covers the cost.
            jobUpgrade.Object.interactable = job.Unlocked;
            boostActive.Object.gameObject.SetActive(job.BoostAmount > 1);
            boostAmount.Object.text = string.Format("x{0} Boost", selectedJob.BoostAmount.ToString());
            BoostChanged(selectedJob.BoostTime.Value);

            UpdateUpgradeUI(job);
        }

        void Countdown(int seconds)
        {
            jobTime.Object.SetCountdownText(seconds);
        }

        void LevelChanged(int level)
        {
            SelectUI(selectedJob);
        }

        void ToggleUI(GameObject prefab, Job job)
        {
            // The progress bar and its number are shown only while the job runs.
            prefab.transform.Find("Progress Bar").gameObject.SetActive(job.Enabled);
            prefab.transform.Find("Progress Overlay").gameObject.SetActive(job.Enabled);
            prefab.transform.Find("Text").gameObject.SetActive(job.Enabled);
            // The overlay appears for a locked job, or for a stopped job that has any progress. A
            // job that has never run (time, level and experience all 0) shows no overlay.
            prefab.transform.Find("Pause").gameObject.SetActive(!job.Unlocked || 
                (!job.Enabled && (job.CurrentTime != 0 || job.Level.Value != 0 || job.Experience.Value != 0)));
            SetPauseIcon(prefab, !job.Unlocked ? Lock : Pause);

            // Tint and background are set here only for unselected or locked entries; a selected
            // unlocked entry keeps its selected styling.
            if (selectedJob == null || job != selectedJob || !job.Unlocked)
            {
                prefab.GetComponent<Image>().color = background;
                prefab.transform.Find("Icon").GetComponent<Image>().color = !job.Unlocked ? locked : !job.Enabled ? icon : active;
            }
            // Toggle icon, shared, of the selected job: lock when locked, play when stopped, pause
            // when running.
            if (job == selectedJob)
                jobToggleIcon.Object.sprite = job.Unlocked ? !job.Enabled ? Play : Pause : Lock;
        }

        /// <summary>
        /// Reselects the remembered job by its current index, clearing the selection if the job is
        /// no longer listed, and otherwise falls back to the first job. Entries are clickable only
        /// from tutorial state 42 upward.
        /// </summary>
        public void EnablePanel()
        {
            if (this.selectedJob != null)
            {
                int index = JobManager.GetJobs().IndexOf(selectedJob);
                if (index >= 0 && index < prefabs.Length)
                    Select(prefabs[index], selectedJob);
                else
                    this.selectedJob = null;
            }
            if (this.selectedJob == null && prefabs != null)
            {
                Select(prefabs[0], JobManager.GetJobs()[0]);
            }

            for (int i = 0; prefabs != null && i < prefabs.Length; i++)
                prefabs[i].GetComponent<Button>().interactable = Tutorial.TutorialState >= 42;
        }

        void BoostChanged(float time)
        {
            // time is the number of seconds left: 125.7 gives min 2 and sec 5, shown as "02:05".
            int min = Mathf.FloorToInt(time / 60);
            int sec = Mathf.FloorToInt(time - 60 * min);
            boostActive.Object.transform.Find("Progress Background/Countdown").GetComponent<TMP_Text>().text = 
                min.ToString("D2") + ":" + sec.ToString("D2");
            // Fraction of the boost elapsed: a total of 300 with 75 left gives 0.75.
            boostActive.Object.transform.Find("Progress Background/Progress Fill").GetComponent<Image>().fillAmount 
                = (selectedJob.TotalBoostedTime - time) / selectedJob.TotalBoostedTime;
            if(time <= 0)
            {
                boostButton.Object.gameObject.SetActive(true);
                boostActive.Object.gameObject.SetActive(false);
            }

            // The boost audio loops only while time remains and the panel is active, and it is
            // paused once the boost ends.
            if (gameObject.activeInHierarchy)
            {
                if (time <= 0 && TaiyakiAudioSource.isPlaying)
                {
                    TaiyakiAudioSource.Pause();
                }
                else if (time > 0 && !TaiyakiAudioSource.isPlaying)
                {
                    TaiyakiAudioSource.Play();
                }
            }
        }

        /// <summary>
        /// Gated until tutorial state 64. After confirmation, the callback styles the currently
        /// selected entry as boosted, starts the boost, records the total duration that
        /// BoostChanged uses for its fill, and shows the Tap hint.
        /// </summary>
        public void Boost()
        {
            if (Tutorial.TutorialState < 64)
                return;

            Utilities.Popups.ConfirmTaiyakiBoost(Utilities.Popups.BoostType.Job, selectedPrefab.transform.Find("Icon").GetComponent<Image>().sprite, (boost) =>
            {
                boostButton.Object.gameObject.SetActive(false);
                boostActive.Object.gameObject.SetActive(true);
                selectedPrefab.GetComponent<Image>().sprite = BoostedBackground;
                selectedPrefab.transform.Find("Progress Bar").GetComponent<Image>().sprite = BoostedProgressBackground;
                selectedPrefab.transform.Find("Progress Bar/Progress Fill").GetComponent<Image>().sprite = BoostedProgress;
                selectedPrefab.transform.Find("Text").GetComponent<TMP_Text>().color = new Color(0.60392159223557f, 0.00784313771873713f, 0);
                selectedPrefab.transform.Find("Particle System").gameObject.SetActive(true);
                selectedJob.Boost(boost.Id, boost.Time);
                selectedJob.TotalBoostedTime = boost.Time;
                boostAmount.Object.text = string.Format("x{0} Boost", selectedJob.BoostAmount.ToString());
                transform.Find("Right/Tap").gameObject.SetActive(true);
            });
        }

        /// <summary>
        /// Undoes the boosted styling on the job's entry, found by reference in the GetJobs order,
        /// and queues a save.
        /// </summary>
        public void RemoveBoostUI(Job job)
        {
            int index = JobManager.GetJobs().IndexOf(job);
            GameObject prefab = prefabs[index];
            prefab.GetComponent<Image>().sprite = NormalBackground;
            prefab.transform.Find("Progress Bar").GetComponent<Image>().sprite = NormalProgressBackground;
            prefab.transform.Find("Progress Bar/Progress Fill").GetComponent<Image>().sprite = NormalProgress;
            prefab.transform.Find("Text").GetComponent<TMP_Text>().color = Color.white;
            prefab.transform.Find("Particle System").gameObject.SetActive(false);
            if(job == selectedJob)
                transform.Find("Right/Tap").gameObject.SetActive(false);
            GameState.CurrentState.QueueSave();
        }

        /// <summary>
        /// Taps count only while the selected job runs during a boost. Each tap advances the job,
        /// emits a particle, queues a save and adds a full second so Update swaps the frames on its
        /// next pass.
        /// </summary>
        public void ClickJob()
        {
            if (selectedJob != null && selectedJob.Enabled && selectedJob.BoostTime.Value > 0)
            {
                selectedJob.PerformUpdate(4.5f, 1, false);
                jobParticles.Object.Emit(1);
                GameState.CurrentState.QueueSave();
                currentTime++;
            }
        }

        /// <summary>
        /// Ignored when no boost is active. Setting PointerDown lets Update emit particles while
        /// the press is held, and each press counts toward hiding the Tap hint.
        /// </summary>
        public void OnJobPointerDown()
        {
            if (selectedJob == null || selectedJob.BoostTime.Value <= 0)
                return;

            if (selectedJob != null)
                selectedJob.PointerDown = true;

            if (hideCounter > 0)
                hideCounter--;
            else
                transform.Find("Right/Tap").gameObject.SetActive(false);
        }

        public void OnJobPointerUp()
        {
            // Clears the held flag and queues a save so the taps made during the press are stored.
            if (selectedJob != null)
            {
                selectedJob.PointerDown = false;
                GameState.CurrentState.QueueSave();
            }
        }
    }
}
