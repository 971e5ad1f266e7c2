/*
 * Builds the achievement popup and keeps achievement progress. Init groups the achievement models
 * into categories keyed by requirement and target, creates one row per category in sorted order,
 * restores saved progress from PlayerPrefs, fills the rows and writes the completed count into the
 * XP resource. Each category is an ordered ladder, and a row shows the first member that is
 * neither marked Completed nor currently met. CheckAchievements marks newly met achievements, pays
 * their reward and saves progress, either for all achievements at once or for one per call in
 * round-robin order. Init must run first, because it fills the achievements array, the categories
 * and the cached kitty panel that the other methods read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValnoDor
{
    /// <summary>
    /// MonoBehaviour on the achievements popup. Its rows live under Dialog/Achievements/Content and
    /// the completed count under Dialog/Achievement Count/Text, and both are found by path.
    /// </summary>
    public class Achievements : MonoBehaviour
    {
        /// <summary>
        /// Row template for every category whose first achievement is not KittyLevel.
        /// InitAchievementPrefab instantiates one copy per category.
        /// </summary>
        public GameObject AchievementPrefab;
        /// <summary>
        /// Row template for categories whose first achievement has a KittyLevel requirement. For
        /// these rows UpdatePrefabs drives the Progress Bar children rather than the Heart images.
        /// </summary>
        public GameObject AchievementKittyPrefab;
        /// <summary>
        /// Placeholder icon for a kitty whose own icon is not shown yet. UpdatePrefabs treats a row
        /// still showing it as having no icon.
        /// </summary>
        public UnityEngine.Sprite UnknownKitty;
        /// <summary>
        /// Indexed directly by an achievement's Target. A Target at or beyond the array length gets
        /// no sprite from here.
        /// </summary>
        public UnityEngine.Sprite[] SoftCurrencySprites;
        /// <summary>
        /// Indexes 0, 1 and 2 are used for the AllJobs, AllHobbies and Credits special keys, so the
        /// array needs three entries whenever those keys occur.
        /// </summary>
        public UnityEngine.Sprite[] SpecialSprites;
        public UnityEngine.Sprite CraftIcon;

        /// <summary>
        /// Starts empty, and Init uses a zero length as the sign that it has not run yet.
        /// Afterwards it holds one entry per model, in Universe order.
        /// </summary>
        Achievement[] achievements = new Achievement[0];

        /// <summary>
        /// Maps a category id to its achievements, in the order Init met them in the Universe. That
        /// order is the ladder a row walks and the order in which StoreState counts completions.
        /// </summary>
        private Dictionary<int, List<Achievement>> categories = new Dictionary<int, List<Achievement>>();

        /// <summary>
        /// Set in Init before any row is filled. It is passed to every CheckAchievement call so
        /// that kitty requirements can read unlocked kitties and their levels.
        /// </summary>
        private Kitties cachedKittyPanel;

        private short allJobsId = 0, allHobbiesId = 0;

        /// <summary>
        /// Round-robin cursor used when CheckAchievements checks one achievement per call. A full
        /// check resets it to 0.
        /// </summary>
        private int nextCheckIndex = 0;

        private void OnEnable()
        {
            // Shows the first achievement tutorial step each time the popup is enabled while this
            // TutorialState bit is still clear.
            if (((int)Tutorial.TutorialState & 0x80000) == 0)
            {
                GameState.CurrentState.transform.Find("Popups/Tutorial").GetComponent<Tutorial>().AchievementTutorial(0);
            }
        }

        /// <summary>
        /// Refreshes every row from its category ladder. The first achievement that is neither
        /// marked Completed nor currently met is shown with its title, reward, description and
        /// progress, and the header shows how many achievements passed. Init must already have
        /// filled categories, achievementPairs and cachedKittyPanel.
        /// </summary>
        public void UpdatePrefabs()
        {
            int completedCount = 0;
            foreach (AchievementPair pair in achievementPairs)
            {
                List<Achievement> list = categories[pair.Category];
                GameObject prefab = pair.Prefab;
                int i = 0;
                // Counts the leading run of passed achievements, so i ends at the first failing
                // one or at list.Count when all pass. An achievement that is met but not marked
                // also counts here, because CheckAchievement only reports and does not set
                // Completed.
                for (; i < list.Count; i++)
                {
                    if (!list[i].Completed && !list[i].CheckAchievement(cachedKittyPanel))
                    {
                        // This instance of things is not complete. This is the ID we should display.
                        break;
                    }
                    ++completedCount;
                }
                // Clamps i so that a finished ladder still shows its last achievement. With 3
                // achievements all done, i is 3 and index 2 is used.
                Achievement achievement = list[Mathf.Min(list.Count - 1, i)];
                int reward = achievement.Experience;
                string nameToken = achievement.Data.NameToken();
                // i equal to list.Count means every achievement in the category passed.
                if (i >= list.Count)
                {
                    prefab.transform.Find("Left/Description").GetComponent<TMP_Text>().text = "Completed!";
                }
                else
                {
                    string description = string.Empty;
                    switch (achievement.Requirement)
                    {
                        // SoftCurrency and CraftLevel share one branch. The level text is used
                        // only when the requirement is CraftLevel and its craft was found;
                        // otherwise the text depends on Target.
                        case RequirementType.SoftCurrency:
                        case RequirementType.CraftLevel:
                            if (achievement.Craft != null && achievement.Requirement == RequirementType.CraftLevel)
                            {
                                description = string.Format("Level {0} {1}.", achievement.Value.ToString("n0"), Localization.GetTextFromToken(achievement.Craft.Data.NameToken()));
                            }
                            else if (achievement.Target == Resource.TOTALTIME)
                            {
                                // Value is divided by 60 for the hours shown, so a Value of 600
                                // reads "Play 10 hours.".
                                description = string.Format("Play {0} hours.", (achievement.Value / 60d).ToString("n0"));
                            }
                            else
                            {
                                // The n0 format uses group separators and no decimals, so 1500
                                // shows as 1,500 in an English culture.
                                description = string.Format("Collect {0} {1}.", achievement.Value.ToString("n0"), Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(achievement.Target).Value.PluralToken()));
                            }
                            break;
                        case RequirementType.JobLevel:
                            {
                                Job job = achievement.Job;
                                if (job != null)
                                {
                                    description = string.Format("Level {0} {1}.", achievement.Value.ToString("n0"), Localization.GetTextFromToken(job.Data.NameToken()));
                                }
                                else
                                {
                                    description = string.Empty;
                                }
                                break;
                            }
                        case RequirementType.KittyLevel:
                            {
                                // Looks the kitty up by Target in the Kitty Panel. A Value of 0
                                // means the goal is only to unlock it.
                                KittyData data = Utilities.GetGameStateComponent<Kitties>("Kitty Panel").AllKitties[achievement.Target];
                                if (achievement.Value == 0)
                                {
                                    description = string.Format("Unlock {0}.", Localization.GetTextFromToken(data.Data.NameToken()));
                                }
                                else
                                {
                                    description = string.Format("Complete Level {0} {1}.", achievement.Value.ToString("n0"), Localization.GetTextFromToken(data.Data.NameToken()));
                                }
                            }
                            break;
                        // Special achievements get fixed text for each key, and an unknown key
                        // leaves the description empty.
                        case RequirementType.Special:
                            switch (achievement.SpecialTarget)
                            {
                                case "AllJobs": description = "Unlock all jobs."; break;
                                case "AllHobbies": description = "Unlock all crafts."; break;
                                case "Credits": description = "Watch the credits to completion."; break;
                            }
                            break;
                    }
                    prefab.transform.Find("Left/Description").GetComponent<TMP_Text>().text = description;
                }
                prefab.transform.Find("Left/Title").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(nameToken);
                // The TextMesh Pro sprite tag draws sprite 3 of the text's sprite asset after the
                // reward number.
                prefab.transform.Find("Right/KP").GetComponent<TMP_Text>().text = string.Format("{0} <sprite index=3>", reward);

                // Kitty ladders show progress as a bar with a moving heart, not as separate heart
                // images.
                if (achievement.Requirement == RequirementType.KittyLevel)
                {
                    prefab.transform.Find("Left/Progress Bar/Fill").GetComponent<Image>().fillAmount = ((float)i) / list.Count;
                    // All of this arithmetic is int, so the offset is truncated. With 4
                    // achievements and i of 2, 175 * 2 / 4 is 87 and the heart sits at x = 2.
                    prefab.transform.Find("Left/Progress Bar/Heart").localPosition = new Vector3(-85 + 175 * i / list.Count, 0, 0);
                    prefab.transform.Find("Left/Progress Bar/Heart/Text").GetComponent<TMP_Text>().text = i.ToString();
                }
                else
                {
                    // Colours the first min(6, i) hearts, one for each passed achievement. Rows
                    // have at most six heart images.
                    for (int j = 0; j < Math.Min(6, i); j++)
                    {
                        prefab.transform.Find("Left/Heart " + (j + 1)).GetComponent<Image>().color = new Color(253f / 255, 125f / 255, 186f / 255);
                    }
                    // Hides heart images beyond the category size. With 4 achievements, Heart 5
                    // and Heart 6 are hidden, and Hearts 3 and 4 keep their look.
                    for (int j = list.Count; j < 6; j++)
                    {
                        prefab.transform.Find("Left/Heart " + (j + 1)).gameObject.SetActive(false);
                    }
                }

                Image image = prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>();
                // Only a row with no icon, or with the kitty placeholder, is given a new one, so
                // an icon set earlier is kept.
                if (image.sprite == null || image.sprite == UnknownKitty)
                {
                    if (achievement.Requirement == RequirementType.KittyLevel)
                    {
                        Kitties kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
                        // A locked kitty keeps the placeholder. For an unlocked kitty the sprite
                        // arrives through the OnIconLoad callback, which captures this row's
                        // prefab.
                        if (kittyPanel.UnlockedKitties.Contains(achievement.Target))
                        {
                            kittyPanel.AllKitties[achievement.Target].OnIconLoad((sprite) =>
                            {
                                prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = sprite;
                            });
                        }
                    }
                    else if (achievement.Requirement == RequirementType.JobLevel)
                    {
                        // Members of a non-special category share Requirement and Target, because
                        // both form its id, so the first member's Target serves the whole row.
                        Job job = GetJob(list[0].Target);
                        if (job != null)
                        {
                            image.sprite = job.Icon;
                        }
                    }
                    else if (achievement.Requirement == RequirementType.CraftLevel)
                    {
                        Craft craft = GetCraft(list[0].Target);
                        if (craft != null)
                        {
                            image.sprite = Utilities.SpriteFromResource(craft.Data.Resource);
                        }
                    }
                }
            }
            // Compares the count of passed achievements across all ladders with the full length of
            // the achievements array.
            transform.Find("Dialog/Achievement Count/Text").GetComponent<TMP_Text>().text = string.Format("{0}/{1} Completed", completedCount.ToString(), achievements.Length.ToString());
        }

        /// <summary>
        /// Restores completion from PlayerPrefs. The key ACH-&lt;category id&gt; holds how many
        /// leading achievements of that category are done, and that many are marked Completed,
        /// capped at the list size. A missing key reads as 0 and leaves the category untouched, and
        /// a stored 5 for a 3-item list marks all 3.
        /// </summary>
        private void LoadState()
        {
            foreach (KeyValuePair<int, List<Achievement>> pair in categories)
            {
                int v;
                if ((v = PlayerPrefs.GetInt("ACH-" + pair.Key)) != 0)
                {
                    for (int i = 0; i < (v) && i < pair.Value.Count; i++)
                    {
                        pair.Value[i].Completed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Saves, for each category, the length of its leading run of completed achievements under
        /// ACH-&lt;category id&gt;, and deletes the key when the run is empty, so that LoadState
        /// can restore it. A completed achievement that follows an incomplete one is not part of
        /// the saved count.
        /// </summary>
        public void StoreState()
        {
            foreach (KeyValuePair<int, List<Achievement>> pair in categories)
            {
                int i;
                for (i = 0; i < pair.Value.Count; i++)
                {
                    if (!pair.Value[i].Completed)
                    {
                        break;
                    }
                }
                if (i != 0)
                {
                    PlayerPrefs.SetInt("ACH-" + pair.Key, i);
                }
                else
                {
                    PlayerPrefs.DeleteKey("ACH-" + pair.Key);
                }
            }

            { 
                // Writes the total number of completed achievements into XP. This block
                // is repeated at the end of Init and must stay in step with it.
                int i;
                int n = 0;
                for (i = 0; i < achievements.Length; i++)
                {
                    if (achievements[i].Completed)
                    {
                        n++;
                    }
                }
                GameState.CurrentState.ResourceMap[Resource.XP].Value = n;
            }
        }

        /// <summary>
        /// Builds all achievement state once. It wraps each model, groups the models into
        /// categories, creates one row per category, then restores saved progress and fills the
        /// rows. A second call returns at once because the array is no longer empty.
        /// </summary>
        public void Init()
        {
            if (achievements.Length != 0)
            {
                return;
            }
            // An entry whose model is not an AchievementModel is left null in the array and
            // belongs to no category.
            achievements = new Achievement[GameState.Universe.AchievementsLength];
            for (int i = 0; i < GameState.Universe.AchievementsLength; i++)
            {
                if (GameState.Universe.Achievements(i) is AchievementModel data)
                {
                    // Requirement goes in the high 16 bits and Target in the low bits. For
                    // example, requirement value 3 with target 5 gives 3 * 65536 + 5 = 196613. The
                    // id groups the ladder and names its PlayerPrefs key.
                    int categoryId = ((int)data.Requirement << 16) | (int)data.Target;
                    // For Special requirements the id is replaced by a string hash that folds each
                    // character as h * 31 + c, so "AB" gives 65 * 31 + 66 = 2081. Special
                    // achievements that share a key share a ladder.
                    if (data.Requirement == RequirementType.Special)
                    {
                        // Special achievements are grouped by their string key. A null key falls
                        // into category 0. The id also keys the saved progress, so the hash is one
                        // that is the same on every run.
                        categoryId = data.SpecialTarget == null ? 0 : System.Linq.Enumerable.Aggregate(data.SpecialTarget, 0, (h, c) => h * 31 + c);
                    }
                    // The achievement keeps its category id so that Init can find its list again
                    // after sorting.
                    Achievement achievement = new Achievement(data, categoryId);
                    achievements[i] = achievement;
                    // We've already searched this requirement type. These are called "categories"
                    if (categories.ContainsKey(categoryId))
                    {
                        categories[categoryId].Add(achievement);
                    }
                    else
                    {
                        // New category created.
                        categories.Add(categoryId, new List<Achievement> { achievement });
                    }
                }
            }
            // Rows are created as children of this content transform, in sorted category order.
            Transform content = transform.Find("Dialog/Achievements/Content");

            // Cached before any check runs, because UpdatePrefabs and CheckAchievement pass it to
            // the kitty requirements.
            cachedKittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
            // Each category is represented by its first achievement, and the rows are ordered by
            // that achievement's SortedId.
            List<Achievement> sortedCategories = new List<Achievement>();
            foreach (var category in categories)
            {
                sortedCategories.Add(category.Value[0]);
            }
            sortedCategories.Sort();
            foreach (Achievement category in sortedCategories)
            {
                // Passes the full ladder of the representative's category to build one row.
                InitAchievementPrefab(new KeyValuePair<int, List<Achievement>>(category.Category, categories[category.Category]), content, cachedKittyPanel);
            }

            // Saved progress has to be applied before UpdatePrefabs, so that rows open on the
            // right rung and the XP count below includes restored completions.
            LoadState();
            UpdatePrefabs();
            {
                // Same XP recount as in StoreState. It runs after LoadState and UpdatePrefabs so
                // that restored completions are counted.
                int i;
                int n = 0;
                for (i = 0; i < achievements.Length; i++)
                {
                    if (achievements[i].Completed)
                    {
                        n++;
                    }
                }
                GameState.CurrentState.ResourceMap[Resource.XP].Value = n;
            }
        }

        public void Display()
        {
            // Opening the popup is handed to the shared popup helper.
            Utilities.Popups.DisplayAchievements();
        }

        /// <summary>
        /// Links a created row to the category id whose ladder UpdatePrefabs reads for it.
        /// </summary>
        struct AchievementPair { public GameObject Prefab; public int Category; }

        /// <summary>
        /// Filled by InitAchievementPrefab in row creation order, and walked by UpdatePrefabs.
        /// </summary>
        private List<AchievementPair> achievementPairs = new List<AchievementPair>();

        /// <summary>
        /// Creates one row for a category and sets its first icon from the first achievement. The
        /// icon is the kitty placeholder, an empty craft slot that UpdatePrefabs fills later, a
        /// special sprite chosen by key, or a soft currency sprite chosen by Target.
        /// </summary>
        private void InitAchievementPrefab(KeyValuePair<int, List<Achievement>> category, Transform content, Kitties kittyPanel)
        {
            GameObject template = category.Value[0].Requirement == RequirementType.KittyLevel ? AchievementKittyPrefab : AchievementPrefab;
            GameObject prefab = Instantiate(template, content);

            achievementPairs.Add(new AchievementPair { Category = category.Key, Prefab = prefab });

            {
                Craft craft = category.Value[0].Requirement == RequirementType.CraftLevel ? GetCraft(category.Value[0].Target) : null;
                // The icon mask's Image and Mask are enabled only for kitty rows and for craft
                // rows whose craft was found; other icons draw without the mask.
                prefab.transform.Find("Left/Icon/Mask").GetComponent<Image>().enabled = category.Value[0].Requirement == RequirementType.KittyLevel || craft != null;
                prefab.transform.Find("Left/Icon/Mask").GetComponent<Mask>().enabled = category.Value[0].Requirement == RequirementType.KittyLevel || craft != null;
                if (category.Value[0].Requirement == RequirementType.KittyLevel)
                {
                    // The placeholder goes in first. For an unlocked kitty, the loaded icon
                    // replaces it through the callback.
                    prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = UnknownKitty;

                    if (kittyPanel.UnlockedKitties.Contains(category.Value[0].Target))
                    {
                        kittyPanel.AllKitties[category.Value[0].Target].OnIconLoad((sprite) =>
                        {
                            prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = sprite;
                        });
                    }
                }
                else if (craft != null)
                {
                    // A null sprite makes UpdatePrefabs fill in the craft's resource sprite on its
                    // first pass.
                    prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = null;
                }
                else if (category.Value[0].Requirement == RequirementType.Special)
                {
                    switch (category.Value[0].SpecialTarget)
                    {
                        case "AllJobs": 
                            prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = SpecialSprites[0];
                            break;
                        case "AllHobbies": 
                            prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = SpecialSprites[1];
                            break;
                        case "Credits": 
                            prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = SpecialSprites[2];
                            break;
                    }
                }
                else if (category.Value[0].Target < SoftCurrencySprites.Length)
                {
                    prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = SoftCurrencySprites[category.Value[0].Target];
                }
            }
        }

        /// <summary>
        /// Searches the craft list in order by Data.Id. The first match wins, and null means no
        /// craft has that id.
        /// </summary>
        private Craft GetCraft(short target)
        {
            foreach (Craft craft in CraftManager.GetCrafts())
            {
                if (craft.Data.Id == target)
                {
                    return craft;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the job list in order by Data.Id. The first match wins, and null means no job
        /// has that id.
        /// </summary>
        private Job GetJob(short target)
        {
            foreach (Job job in JobManager.GetJobs())
            {
                if (job.Data.Id == target)
                {
                    return job;
                }
            }
            return null;
        }

        /// <param name="firstInit">Used to check all achievements.</param>
        public void CheckAchievements(RequirementType type, bool firstInit = false)
        {
            // updateState records whether any check newly completed an achievement. Only then is
            // StoreState called, which saves progress and recounts XP.
            bool updateState = false;
            if (firstInit)
            {
                // With firstInit, every achievement is checked in one pass and the round-robin
                // cursor restarts at 0.
                for (int i = 0; i < achievements.Length; i++)
                {
                    if (CheckAchievement(i))
                    {
                        updateState = true;
                    }
                }
                nextCheckIndex = 0;
            }
            else
            {
                // Otherwise one achievement is checked per call, which spreads the work. With 5
                // achievements the cursor goes 0, 1, 2, 3, 4 and then wraps to 0.
                updateState = CheckAchievement(nextCheckIndex);

                nextCheckIndex = (nextCheckIndex + 1) % achievements.Length;
            }
            if (updateState)
            {
                StoreState();
            }
        }

        /// <summary>
        /// Marks an achievement complete the first time its requirement is met, shows a toast and
        /// pays its Experience. It returns true only on that change, so a completed achievement is
        /// not paid again.
        /// </summary>
        private bool CheckAchievement(int index)
        {
            if (!achievements[index].Completed && achievements[index].CheckAchievement(cachedKittyPanel))
            {
                achievements[index].Completed = true;
                Utilities.Popups.DisplayToast(string.Format("You got {0} Fishy for an Achievement!\n<i>{1}</i>", this.achievements[index].Experience, Localization.GetTextFromToken(this.achievements[index].Data.NameToken())));
                // The reward is added to both TAIYAKI and TAIYAKIEARNED.
                GameState.CurrentState.ResourceMap[Resource.TAIYAKI].Value += this.achievements[index].Experience;
                GameState.CurrentState.ResourceMap[Resource.TAIYAKIEARNED].Value += this.achievements[index].Experience;
                return true;
            }
            return false;
        }

        /// <summary>
        /// One achievement. It copies the model's fields, measures the current value its
        /// requirement is judged on, and can draw itself into a row; sorting compares SortedId.
        /// </summary>
        public class Achievement : IComparable<Achievement>
        {
            /// <summary>
            /// Builds from a model and its category id. SpecialTarget is copied only for Special
            /// requirements and stays null otherwise.
            /// </summary>
            public Achievement(AchievementModel data, int category)
            {
                Data = data;
                Category = category;
                Id = data.Id;
                Requirement = data.Requirement;
                Target = data.Target;
                if (Requirement == RequirementType.Special)
                {
                    SpecialTarget = data.SpecialTarget;
                }
                Value = data.Value;
                Experience = data.Experience;
                NameToken = Data.NameToken();
            }

            /// <summary>
            /// Builds an achievement from a requirement bundle. Data stays null and Id, Experience
            /// and Category stay 0, so UpdatePrefab leaves the reward text untouched for it.
            /// </summary>
            public Achievement(RequirementBundle requirement)
            {
                Requirement = requirement.Requirement;
                Target = requirement.Target;
                Value = requirement.Value;
                NameToken = requirement.NameToken();
            }

            public AchievementModel Data { get; private set; }

            public short Id { get; private set; }

            public RequirementType Requirement { get; private set; }

            public short Target { get; private set; }

            public string SpecialTarget { get; private set; }

            public double Value { get; private set; }

            public short Experience { get; private set; }

            public string NameToken { get; private set; }

            /// <summary>
            /// Cached job lookup. A failed lookup stays null and is retried on the next read.
            /// </summary>
            private Job cachedJob = null;

            /// <summary>
            /// Contains the job in case this is the <see cref="RequirementType.JobLevel"/> type.
            /// </summary>
            public Job Job
            {
                get
                {
                    if (Requirement != RequirementType.JobLevel)
                    {
                        return null;
                    }
                    if (cachedJob == null)
                    {
                        cachedJob = GetJob(Target);
                    }
                    return cachedJob;
                }
            }

            /// <summary>
            /// Cached craft lookup. A null result is looked up again each time the property is
            /// read.
            /// </summary>
            private Craft cachedCraft = null;

            /// <summary>
            /// Contains the craft in case this is the <see cref="RequirementType.SoftCurrency"/> or <see cref="RequirementType.CraftLevel"/> type.
            /// </summary>
            public Craft Craft
            {
                get
                {
                    if (cachedCraft == null)
                    {
                        if (Requirement == RequirementType.SoftCurrency)
                        {
                            // For SoftCurrency, the craft is the one that produces the Target
                            // resource, not the one with that id.
                            cachedCraft = GetCraftFromCurrency(Target);
                        }
                        else if (Requirement == RequirementType.CraftLevel)
                        {
                            cachedCraft = GetCraft(Target);
                        }
                    }
                    return cachedCraft;
                }
            }

            /// <summary>
            /// Returns the first craft whose Data.Resource equals target, or null when none does.
            /// </summary>
            private Craft GetCraftFromCurrency(short target)
            {
                foreach (Craft craft in CraftManager.GetCrafts())
                {
                    if (craft.Data.Resource == target)
                    {
                        return craft;
                    }
                }
                return null;
            }

            private Craft GetCraft(short target)
            {
                foreach (Craft craft in CraftManager.GetCrafts())
                {
                    if (craft.Data.Id == target)
                    {
                        return craft;
                    }
                }
                return null;
            }

            private Job GetJob(short target)
            {
                foreach (Job job in JobManager.GetJobs())
                {
                    if (job.Data.Id == target)
                    {
                        return job;
                    }
                }
                return null;
            }

            public int Category { get; private set; }

            /// <summary>
            /// Sort key for rows. Special comes far ahead (Id - 100000), then the SoftCurrency
            /// types (Id - 1000), then JobLevel (Id), then CraftLevel (Id + 5), and all other types
            /// follow (Id + 1000). For Id 3 this gives -99997 for Special, 3 for JobLevel and 8 for
            /// CraftLevel.
            /// </summary>
            public int SortedId 
            { 
                get
                {
                    if (Requirement == RequirementType.Special)
                    {
                        return Id - 100000;
                    }
                    if (Requirement == RequirementType.SoftCurrency || Requirement == RequirementType.SoftCurrencyLifetime)
                    {
                        return Id - 1000;
                    }
                    if (Requirement == RequirementType.CraftLevel)
                    {
                        return Id + 5;
                    }
                    if (Requirement == RequirementType.JobLevel)
                    {
                        return Id;
                    }
                    return Id + 1000;
                }
            }

            /// <summary>
            /// Orders by SortedId only. List.Sort is not stable, so achievements with equal keys
            /// have no fixed relative order.
            /// </summary>
            public int CompareTo(Achievement other)
            {
                return SortedId.CompareTo(other.SortedId);
            }

            /// <summary>
            /// Set by LoadState and by the outer CheckAchievement. Once it is true,
            /// CheckAchievement below returns true without measuring again.
            /// </summary>
            public bool Completed;

            /// <summary>
            /// Returns the live quantity the requirement is compared against: a craft or job level,
            /// a resource value, one kitty's level, or a count of kitties at a level. It returns -1
            /// when the craft, job or kitty is missing or the type has no case, and -1 fails any
            /// Value of 0 or more.
            /// </summary>
            public double GetTargetValue(Kitties cachedKittyPanel)
            {
                switch (Requirement)
                {
                    case RequirementType.CraftLevel:
                        {
                            Craft craft = Craft;
                            if (craft != null)
                            {
                                return craft.Level.Value;
                            }
                        }
                        break;
                    case RequirementType.SoftCurrency:
                        // Target is used directly as the resource key.
                        return GameState.CurrentState.ResourceMap[Target].Value;
                    case RequirementType.JobLevel:
                        {
                            Job job = Job;
                            if (job != null)
                            {
                                return job.Level.Value;
                            }
                        }
                        break;
                    case RequirementType.KittyLevel:
                        {
                            // A locked kitty yields -1 even when it exists, so an unlock goal with
                            // Value 0 is met once the kitty is unlocked at any level of 0 or more.
                            if (cachedKittyPanel.UnlockedKitties.Contains(Target) && cachedKittyPanel.AllKitties.TryGetValue(Target, out KittyData kittyData))
                            {
                                return kittyData.Level;
                            }
                        }
                        break;
                    case RequirementType.AnyKittyLevel:
                    case RequirementType.CommonKittyLevel:
                    case RequirementType.UncommonKittyLevel:
                    case RequirementType.RareKittyLevel:
                    case RequirementType.LegendaryKittyLevel:
                    case RequirementType.SupremeKittyLevel:
                        {
                            // For these types, Target is the level to reach and Value is the
                            // number of kitties needed.
                            double count = 0;
                            // Each rarity type also accepts every rarer tier. CommonKittyLevel
                            // uses the same full mask as AnyKittyLevel.
                            Rarity rarity = Rarity.Common | Rarity.Uncommon | Rarity.Rare | Rarity.Legendary | Rarity.Supreme;
                            switch (Requirement)
                            {
                                case RequirementType.CommonKittyLevel: rarity = Rarity.Common | Rarity.Uncommon | Rarity.Rare | Rarity.Legendary | Rarity.Supreme; break;
                                case RequirementType.UncommonKittyLevel: rarity = Rarity.Uncommon | Rarity.Rare | Rarity.Legendary | Rarity.Supreme; break;
                                case RequirementType.RareKittyLevel: rarity = Rarity.Rare | Rarity.Legendary | Rarity.Supreme; break;
                                case RequirementType.LegendaryKittyLevel: rarity = Rarity.Legendary | Rarity.Supreme; break;
                                case RequirementType.SupremeKittyLevel: rarity = Rarity.Supreme; break;
                            }
                            foreach (short id in cachedKittyPanel.UnlockedKitties)
                            {
                                // A kitty counts when its DuplicateRarity shares a bit with the
                                // mask and its Level is at least Target. For example, Target 4
                                // with Value 3 is met by three unlocked kitties at level 4 or
                                // more.
                                if (cachedKittyPanel.AllKitties.TryGetValue(id, out KittyData kitty) && (kitty.DuplicateRarity & rarity) != 0)
                                {
                                    if (kitty.Level >= Target)
                                    {
                                        count++;
                                    }
                                }
                            }
                            return count;
                        }
                }
                return -1;
            }

            /// <summary>
            /// Shared by all Achievement instances. The first AllJobs or AllHobbies special to be
            /// checked records its Id here, and later checks match on that Id.
            /// </summary>
            private static short allJobsId = 0, allHobbiesId = 0;

            /// <summary>
            /// Reports whether the requirement is met now, without setting Completed; the caller
            /// decides whether to mark it.
            /// </summary>
            public bool CheckAchievement(Kitties cachedKittyPanel)
            {
                if (Completed)
                {
                    return true;
                }

                switch (Requirement)
                {
                    case RequirementType.Special:
                        if (Id == allJobsId || (allJobsId == 0 && SpecialTarget == "AllJobs"))
                        {
                            allJobsId = Id;
                            bool unlockedJobs = true;
                            foreach (Job job in JobManager.GetJobs())
                            {
                                if (!job.Unlocked)
                                {
                                    unlockedJobs = false;
                                }
                            }
                            return unlockedJobs;
                        }
                        else if (Id == allHobbiesId || (allHobbiesId == 0 && SpecialTarget == "AllHobbies"))
                        {
                            allHobbiesId = Id;
                            bool unlockedHobbies = true;
                            foreach (Craft craft in CraftManager.GetCrafts())
                            {
                                if (!craft.Unlocked)
                                {
                                    unlockedHobbies = false;
                                }
                            }
                            return unlockedHobbies;
                        }
                        // Other special keys, such as Credits, are never met by this check.
                        return false;
                    default:
                        {
                            // All remaining types compare the measured value with Value. A job at
                            // level 9 against a Value of 10 is not met.
                            return GetTargetValue(cachedKittyPanel) >= this.Value;
                        }
                }
            }

            /// <summary>
            /// Fills a compact task row that has Icon, Check and Fill children. With a category
            /// list, progress is the number of leading passed achievements out of the list size;
            /// without one, it is this achievement's measured value out of Value. Progress is
            /// capped at total, and a Completed achievement shows as full.
            /// </summary>
            public void UpdateTask(Transform prefab, List<Achievement> category, Sprite UnknownKitty, Kitties cachedKittyPanel)
            {
                int completedCount = 0;
                int i = 0;
                float progress = 0;
                if (category != null)
                {
                    for (; i < category.Count; i++)
                    {
                        if (!category[i].Completed && !category[i].CheckAchievement(cachedKittyPanel))
                        {
                            // This instance of things is not complete. This is the ID we should display.
                            break;
                        }
                        ++completedCount;
                    }
                    progress = i;
                }
                else
                {
                    // For example, a Value of 10 with a measured 4 gives a fill of 0.4, and a
                    // measured 12 is capped at 10.
                    progress = (float)GetTargetValue(cachedKittyPanel);
                }
                float total = category != null ? category.Count : (float)Value;
                if (progress > total || Completed)
                {
                    progress = total;
                }
                // The shown achievement is the first unpassed one in the list, clamped to the
                // last, or this one when no list is given.
                Achievement achievement = category != null ? category[Mathf.Min(category.Count - 1, i)] : this;
                int reward = achievement.Experience;
                
                // Icon and Check never show together; the check appears once progress reaches
                // total.
                prefab.Find("Icon").gameObject.SetActive(progress < total);
                prefab.Find("Check").gameObject.SetActive(progress >= total);
                prefab.Find("Fill").GetComponent<Image>().fillAmount = progress / total;

                Image image = prefab.transform.Find("Icon/Mask/Image").GetComponent<Image>();
                if (achievement.Requirement == RequirementType.KittyLevel)
                {
                    Kitties kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
                    // When the kitty icon is not loaded, the placeholder is shown and a callback
                    // is registered to copy the icon in, and only then does LoadIcon start the
                    // load.
                    if (kittyPanel.AllKitties[achievement.Target].Icon == null)
                    {
                        prefab.transform.Find("Icon/Mask/Image").GetComponent<Image>().sprite = UnknownKitty;
                        kittyPanel.AllKitties[achievement.Target].OnIconLoad((sprite) =>
                        {
                            prefab.transform.Find("Icon/Mask/Image").GetComponent<Image>().sprite = kittyPanel.AllKitties[achievement.Target].Icon;
                        });
                        kittyPanel.AllKitties[achievement.Target].LoadIcon();
                    }
                    else
                    {
                        prefab.transform.Find("Icon/Mask/Image").GetComponent<Image>().sprite = kittyPanel.AllKitties[achievement.Target].Icon;
                    }
                }
                else if (achievement.Requirement == RequirementType.JobLevel)
                {
                    Job job = GetJob(achievement.Target);
                    if (job != null)
                    {
                        image.sprite = job.Icon;
                    }
                }
                else if (achievement.Craft != null)
                {
                    image.sprite = Utilities.SpriteFromResource(achievement.Craft.Data.Resource);
                }
                else if (achievement.Requirement == RequirementType.SoftCurrency)
                {
                    // The sprite table is read from the Achievements component at
                    // Popups/Achievements, because this nested class holds no reference to it.
                    Achievements cachedAchievements = GameState.CurrentState.transform.Find("Popups/Achievements").GetComponent<Achievements>();
                    if (Target < cachedAchievements.SoftCurrencySprites.Length)
                    {
                        image.sprite = cachedAchievements.SoftCurrencySprites[Target];
                    }
                }
                else if (achievement.Requirement == RequirementType.AnyKittyLevel
                    || achievement.Requirement == RequirementType.CommonKittyLevel
                    || achievement.Requirement == RequirementType.UncommonKittyLevel
                    || achievement.Requirement == RequirementType.RareKittyLevel
                    || achievement.Requirement == RequirementType.LegendaryKittyLevel
                    || achievement.Requirement == RequirementType.SupremeKittyLevel)
                {
                    // Multi-kitty requirements have no single kitty, so they show the placeholder.
                    image.sprite = UnknownKitty;
                }
            }

            /// <summary>
            /// Fills a full list row. Progress is found the same way as in UpdateTask, and the
            /// method also sets the title, description, reward and progress display. A null
            /// category makes it a single-achievement row with a Checkbox and a progress bar; with
            /// a category it uses hearts unless the requirement is KittyLevel.
            /// </summary>
            public void UpdatePrefab(Transform prefab, List<Achievement> category, Sprite UnknownKitty, Kitties cachedKittyPanel)
            {
                int completedCount = 0;
                int i = 0;
                float progress = 0;
                if (category != null)
                {
                    for (; i < category.Count; i++)
                    {
                        if (!category[i].Completed && !category[i].CheckAchievement(cachedKittyPanel))
                        {
                            // This instance of things is not complete. This is the ID we should display.
                            break;
                        }
                        ++completedCount;
                    }
                    progress = i;
                }
                else
                {
                    progress = (float)GetTargetValue(cachedKittyPanel);
                }
                float total = category != null ? category.Count : (float)Value;
                if (progress > total || Completed)
                {
                    progress = total;
                }
                Achievement achievement = category != null ? category[Mathf.Min(category.Count - 1, i)] : this;
                int reward = achievement.Experience;
                if (category == null)
                {
                    // The checkbox is set only for single-achievement rows.
                    prefab.transform.Find("Right/Checkbox").gameObject.SetActive(progress >= total);
                }

                string description = string.Empty;
                switch (achievement.Requirement)
                {
                    case RequirementType.SoftCurrency:
                    case RequirementType.CraftLevel:
                        {
                            Craft craft = achievement.Craft;
                            if (craft != null && achievement.Requirement == RequirementType.CraftLevel)
                            {
                                description = string.Format("Level {0} {1}.", achievement.Value.ToString("n0"), Localization.GetTextFromToken(craft.Data.NameToken()));
                            }
                            else if (achievement.Target == Resource.TOTALTIME)
                            {
                                description = string.Format("Play {0} hours.", (achievement.Value / 60d).ToString("n0"));
                            }
                            else if (achievement.Target == Resource.TOTALHEARTS || achievement.Target == Resource.SUGARBOOST)
                            {
                                description = string.Format("Collect {0} {1}.", achievement.Value.ToString("n0"), Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(achievement.Target).Value.PluralToken()));
                            }
                            else
                            {
                                description = string.Format("Have {0} {1}.", achievement.Value.ToString("n0"), Localization.GetTextFromToken(GameState.Universe.ResourcesByKey(achievement.Target).Value.PluralToken()));
                            }
                        }
                        break;
                    case RequirementType.JobLevel:
                        {
                            Job job = achievement.Job;
                            if (job != null)
                            {
                                description = string.Format("Level {0} {1}.", achievement.Value.ToString("n0"), Localization.GetTextFromToken(job.Data.NameToken()));
                            }
                            else
                            {
                                description = string.Empty;
                            }
                            break;
                        }
                    case RequirementType.KittyLevel:
                        {
                            KittyData data = Utilities.GetGameStateComponent<Kitties>("Kitty Panel").AllKitties[achievement.Target];
                            if (achievement.Value == 0)
                            {
                                description = string.Format("Unlock {0}.", Localization.GetTextFromToken(data.Data.NameToken()));
                            }
                            else
                            {
                                // The level shown is Value + 1, so a Value of 4 reads "Level 5".
                                description = string.Format("Level {0} {1}.", (achievement.Value + 1).ToString("n0"), Localization.GetTextFromToken(data.Data.NameToken()));
                            }
                        }
                        break;
                    case RequirementType.AnyKittyLevel:
                        // The text shows Target + 1 as the level while the check compares Level
                        // with Target. Target 4 with Value 3 reads "Reach level 5 with at least 3
                        // kitties.".
                        description = string.Format("Reach level {0} with at least {1} kitties.", (achievement.Target + 1).ToString(), ((int)achievement.Value).ToString());
                        break;
                    case RequirementType.CommonKittyLevel:
                        description = string.Format("Reach level {0} with at least {1} common kitties.", (achievement.Target + 1).ToString(), ((int)achievement.Value).ToString());
                        break;
                    case RequirementType.UncommonKittyLevel:
                        description = string.Format("Reach level {0} with at least {1} uncommon kitties.", (achievement.Target + 1).ToString(), ((int)achievement.Value).ToString());
                        break;
                    case RequirementType.RareKittyLevel:
                        description = string.Format("Reach level {0} with at least {1} rare kitties.", (achievement.Target + 1).ToString(), ((int)achievement.Value).ToString());
                        break;
                    case RequirementType.LegendaryKittyLevel:
                        description = string.Format("Reach level {0} with at least {1} legendary kitties.", (achievement.Target + 1).ToString(), ((int)achievement.Value).ToString());
                        break;
                    case RequirementType.SupremeKittyLevel:
                        description = string.Format("Reach level {0} with at least {1} supreme kitties.", (achievement.Target + 1).ToString(), ((int)achievement.Value).ToString());
                        break;
                    case RequirementType.Special:
                        switch (achievement.SpecialTarget)
                        {
                            case "AllJobs": description = "Unlock all jobs."; break;
                            case "AllHobbies": description = "Unlock all crafts."; break;
                            case "Credits": description = "Watch the credits to completion."; break;
                        }
                        break;
                }
                prefab.Find("Left/Description").GetComponent<TMP_Text>().text = description;
                // An achievement built from a bundle may have no name token, so a fixed title is
                // used instead.
                if (!string.IsNullOrEmpty(achievement.NameToken))
                {
                    prefab.Find("Left/Title").GetComponent<TMP_Text>().text = Localization.GetTextFromToken(achievement.NameToken);
                }
                else
                {
                    prefab.Find("Left/Title").GetComponent<TMP_Text>().text = "Missing Title";
                }
                // A zero reward leaves the KP text as it was.
                if (reward != 0)
                {
                    prefab.Find("Right/KP").GetComponent<TMP_Text>().text = string.Format("{0} <sprite index=3>", reward);
                }

                // Single-achievement rows and kitty ladders use the bar. Here progress is a float,
                // so 3 of 4 places the heart at -85 + 131.25 = 46.25.
                if (achievement.Requirement == RequirementType.KittyLevel || category == null)
                {
                    prefab.transform.Find("Left/Progress Bar/Fill").GetComponent<Image>().fillAmount = progress / total;
                    prefab.transform.Find("Left/Progress Bar/Heart").localPosition = new Vector3(-85 + 175 * progress / total, 0, 0);
                    prefab.transform.Find("Left/Progress Bar/Heart/Text").GetComponent<TMP_Text>().text = progress.ToString();
                }
                else
                {
                    // The heart loops run only with a non-null category, because a null one takes
                    // the bar branch above.
                    for (int j = 0; j < Math.Min(6, i); j++)
                    {
                        prefab.transform.Find("Left/Heart " + (j + 1)).GetComponent<Image>().color = new Color(253f / 255, 125f / 255, 186f / 255);
                    }
                    for (int j = category.Count; j < 6; j++)
                    {
                        prefab.transform.Find("Left/Heart " + (j + 1)).gameObject.SetActive(false);
                    }
                }

                Image image = prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>();
                if (achievement.Requirement == RequirementType.KittyLevel)
                {
                    Kitties kittyPanel = GameState.CurrentState.transform.Find("Kitty Panel").GetComponent<Kitties>();
                    if (kittyPanel.AllKitties[achievement.Target].Icon == null)
                    {
                        // The callback is registered before LoadIcon is called, so it is in place
                        // when the icon arrives.
                        kittyPanel.AllKitties[achievement.Target].OnIconLoad((sprite) =>
                        {
                            prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = sprite;
                        });
                        kittyPanel.AllKitties[achievement.Target].LoadIcon();
                    }
                    else
                    {
                        prefab.transform.Find("Left/Icon/Mask/Image").GetComponent<Image>().sprite = kittyPanel.AllKitties[achievement.Target].Icon;
                    }
                }
                else if (achievement.Requirement == RequirementType.JobLevel)
                {
                    Job job = GetJob(achievement.Target);
                    if (job != null)
                    {
                        image.sprite = job.Icon;
                    }
                }
                else if (achievement.Craft != null)
                {
                    image.sprite = Utilities.SpriteFromResource(achievement.Craft.Data.Resource);
                }
                else if (achievement.Requirement == RequirementType.SoftCurrency)
                {
                    Achievements cachedAchievements = GameState.CurrentState.transform.Find("Popups/Achievements").GetComponent<Achievements>();
                    if (Target < cachedAchievements.SoftCurrencySprites.Length)
                    {
                        image.sprite = cachedAchievements.SoftCurrencySprites[Target];
                    }
                }
                else if (achievement.Requirement == RequirementType.AnyKittyLevel
                    || achievement.Requirement == RequirementType.CommonKittyLevel
                    || achievement.Requirement == RequirementType.UncommonKittyLevel
                    || achievement.Requirement == RequirementType.RareKittyLevel
                    || achievement.Requirement == RequirementType.LegendaryKittyLevel
                    || achievement.Requirement == RequirementType.SupremeKittyLevel)
                {
                    image.sprite = UnknownKitty;
                }
            }
        }

        /// <summary>
        /// Ties an achievement to a ReactiveProperty and lets a callback listen to changes of that
        /// property until Dispose is called.
        /// </summary>
        public class AchievementPropertyChanged<T> : IDisposable where T : IEquatable<T>
        {
            private Achievement achievement;

            private ReactiveProperty<T>.Changed onPropertyChanged;

            private ReactiveProperty<T> reactiveProperty;

            public AchievementPropertyChanged(Achievement achievement, ReactiveProperty<T> reactiveProperty)
            {
                this.achievement = achievement;

                this.reactiveProperty = reactiveProperty;
            }

            /// <summary>
            /// Wraps the action in the property's Changed delegate and adds it as a late listener.
            /// The delegate is kept for Dispose, and a second call replaces the stored one.
            /// </summary>
            public void RegisterPropertyChanged(Action<T> action)
            {
                onPropertyChanged = new ReactiveProperty<T>.Changed(action.Invoke);
                reactiveProperty.AddLateListener(onPropertyChanged);
            }

            /// <summary>
            /// Applies the property's minus operator with the stored delegate and then clears it,
            /// so a second Dispose does nothing.
            /// </summary>
            public void Dispose()
            {
                if (onPropertyChanged != null)
                {
                    reactiveProperty -= onPropertyChanged;
                    onPropertyChanged = null;
                }
            }
        }
    }
}
