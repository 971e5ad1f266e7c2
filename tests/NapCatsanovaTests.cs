/*
 * Tests the nap (prestige) flow, Catsanova ranks and their requirements, achievements and the run
 * statistics. Play writes a Catsanova level and a tutorial state into a saved game and restarts,
 * so each test begins from a loaded save. Most checks are made on resources and on scene text
 * after a number of frames, because the requirement, achievement and nap checks happen as frames
 * pass. The helpers read the top bar's fill, the Kitties component and button states straight from
 * the scene.
 */
using UnityEngine.UI;
using Xunit;

namespace ValnoDor.Tests
{
    public class NapCatsanovaTests
    {
        /// <summary>
        /// Scene paths shared by the tests; Claim and the Cats paths are built from the popup's
        /// root.
        /// </summary>
        const string Start = "Prestige Panel/Information/Interior/Start Container/Start";
        const string Cats = "Popups/Catsanova/";
        const string Claim = Cats + "Dialog/Claim/Claim Button";
        const string Toast = "Popups/Achievement Earned/Dialog";

        /// <summary>A saved game past the tutorial at Catsanova <paramref name="level"/>, started again.</summary>
        static GameState Play(int level)
        {
            // The level is set in a running game and kept by Quit, and only then is the tutorial
            // state written for the restart.
            Game.Start();
            Game.Resource(Resource.LEVEL).Value = level;
            Game.Quit();
            UnityEngine.PlayerPrefs.SetInt("TutorialState", 91);
            UnityEngine.PlayerPrefs.Save();
            return Game.Restart();
        }

        /// <summary>The top-bar icon's scene wiring: the popup opened and its Init called.</summary>
        static void OpenCatsanova()
        {
            Game.Send("Popups/Catsanova", "SetActive", true);
            Game.Send("Popups/Catsanova", "Init");
        }

        /// <summary>
        /// The Kitties component on the kitty panel, read anew on each use so it follows restarts.
        /// </summary>
        static Kitties Kitties => Game.Component<Kitties>("Kitty Panel");
        static bool Interactable(string path) => Game.Component<Button>(path).interactable;
        /// <summary>
        /// Reads activeSelf, the object's own flag, which can be false even while its parent is
        /// shown.
        /// </summary>
        static bool Shown(string path) => Game.Find(path).activeSelf;
        /// <summary>
        /// Fill fraction of the Catsanova progress bar in the top bar.
        /// </summary>
        static float Fill => Game.Component<Image>("UI/Top Bar/Catsanova/Fill").fillAmount;

        [Fact]
        public void NapTimeTurnsPendingSugarIntoTheBoostAndResetsTheRun()
        {
            var state = Play(5);
            // A kitty, a craft and a job are raised and kash is given so the nap's reset of each
            // can be seen.
            Kitties.AllKitties[1].Level = 3;
            CraftManager.GetCrafts()[0].Level.Value = 4;
            JobManager.GetJobs()[0].Level.Value = 2;
            Game.Resource(Resource.KASH).Value = 5000;
            Game.Resource(Resource.PENDING_SUGAR).Value = 250;

            Game.Click("UI/Bottom Bar/Prestige Button");
            // The prestige panel shows the 250 pending sugar that the nap will turn into boosts.
            Assert.Equal("+250", Game.Text("Prestige Panel/Taiyaki Count/Interior/Pending Sugar/Count"));
            Game.Click(Start);
            Assert.True(Game.Active("Popups/Naptime"));
            // The nap popup is still open after 98 frames and closed after 102.
            Game.Frames(98);
            Assert.True(Game.Active("Popups/Naptime"));
            Game.Frames(4);

            Assert.False(Game.Active("Popups/Naptime"));
            Assert.Equal("You got 250 Sugar Boosts!", Game.Text("Popups/Dialog/Dialog/Message"));
            // All 250 pending sugar becomes boosts, recorded both as current and as earned, and
            // the prestige count goes to 1.
            Assert.Equal(0, Game.Resource(Resource.PENDING_SUGAR).Value);
            Assert.Equal(250, Game.Resource(Resource.SUGARBOOST).Value);
            Assert.Equal(250, Game.Resource(Resource.BOOSTEARNED).Value);
            Assert.Equal(1, Game.Resource(Resource.PRESTIGECOUNT).Value);
            // 250 boosts give a speed of x3.50, which the booster panel also shows.
            Assert.Equal(3.5, state.TimeMultiplier, 3);
            // The nap resets kash and every shown kitty, craft and job level to 0.
            Assert.Equal(0, Game.Resource(Resource.KASH).Value);
            Assert.Equal(0, Kitties.AllKitties[1].Level);
            Assert.Equal(0, CraftManager.GetCrafts()[0].Level.Value);
            Assert.Equal(0, JobManager.GetJobs()[0].Level.Value);
            Assert.Equal("Speed: x3.50", Game.Text("Prestige Panel/Boosters/Interior/Dialog 3/Title"));
            // Right after a nap the kitties sleep, so the button stays off with a note saying why.
            Assert.False(Interactable(Start));
            Assert.Equal("Come back when your kitties wake up", Game.Text(Start + "/Text"));
            Game.Click("Popups/Dialog/Dialog/OK");
            Assert.False(Game.Active("Popups/Dialog"));
        }

        [Fact]
        public void TheNapWaitsForAHundredSugarAndForTheKittiesToWake()
        {
            Play(5);
            // 99 pending sugar is one short: no alert on the bottom bar and a disabled button.
            Game.Resource(Resource.PENDING_SUGAR).Value = 99;
            Assert.False(Game.Active("UI/Bottom Bar/Prestige Button/Alert"));
            Game.Click("UI/Bottom Bar/Prestige Button");
            Assert.False(Interactable(Start));
            Assert.Equal("Not enough sugar yet", Game.Text(Start + "/Text"));

            // 100 pending would double the speed: the bottom bar says so until the panel is visited.
            Game.Click("UI/Bottom Bar/Kitty Button");
            Game.Resource(Resource.PENDING_SUGAR).Value = 100;
            Assert.True(Game.Active("UI/Bottom Bar/Prestige Button/Alert"));
            Game.Click("UI/Bottom Bar/Prestige Button");
            Assert.False(Game.Active("UI/Bottom Bar/Prestige Button/Alert"));
            Assert.True(Interactable(Start));
            Assert.Equal("Nap Time!", Game.Text(Start + "/Text"));
            Game.Click(Start);
            // 102 frames are enough for the nap to finish, turning the 100 pending sugar into 100
            // boosts.
            Game.Frames(102);
            Assert.Equal(100, Game.Resource(Resource.SUGARBOOST).Value);

            // With a boost earned the nap needs no sugar, but the active kitties sleep first.
            Game.Click("UI/Bottom Bar/Kitty Button");
            Game.Click("UI/Bottom Bar/Prestige Button");
            Assert.False(Interactable(Start));
            Assert.Equal("Come back when your kitties wake up", Game.Text(Start + "/Text"));
        }

        [Fact]
        public void ClaimingACatsanovaRankLevelsUpAndPaysItsRewards()
        {
            // Catsanova level 0 is shown as rank Level 1 in the popup.
            Play(0);
            // Kitty 1 at level 3 meets the first rank's requirement, so the claim button is
            // active.
            Kitties.AllKitties[1].Level = 3;
            OpenCatsanova();
            Assert.Equal("Level 1", Game.Text(Cats + "Dialog/Left/Banner/Rank"));
            Assert.Equal("+10", Game.Text(Cats + "Dialog/Left/Rewards/RewardIcon(Clone)/Quantity"));
            Assert.Equal("Collect Reward", Game.Text(Claim + "/Text"));
            double yarn = Game.Resource(Resource.YARN_BALL).Value;

            Game.Click(Claim);
            Assert.Equal(1, Game.Resource(Resource.LEVEL).Value);
            Assert.Equal("Lvl 2", Game.Text("UI/Top Bar/Level/Text"));
            Assert.Equal("2", Game.Text("UI/Top Bar/Catsanova/Level"));
            // Claiming raises the level to 1, gives 3 yarn balls, unlocks kitty 2 and clears the
            // saved set of completed requirements.
            Assert.Equal(yarn + 3, Game.Resource(Resource.YARN_BALL).Value);
            Assert.Contains((short)2, Kitties.UnlockedKitties);
            Assert.Equal(0, UnityEngine.PlayerPrefs.GetInt("CompletedCatsanovaReqs"));
            Assert.False(Shown(Cats + "Dialog/Claim"));
            // The popup moves on to rank Level 2 and its first requirement, a job level.
            Assert.Equal("Level 2", Game.Text(Cats + "Dialog/Left/Banner/Rank"));
            Assert.Equal(Localization.GetTextFromToken("Requirement_JobLevel_1_Name"), Game.Text(Cats + "Dialog/Right/Catsanova Requirement 1/Left/Title"));

            // The rewards come in the gacha popup.
            Assert.True(Game.Active("Popups/Gacha"));
            // The gacha popup is stepped through: the roll finishes, all three presents are opened
            // and the basket is claimed.
            Game.Frames(60);
            Game.Send("Popups/Gacha", "CompleteRoll");
            Game.Frames(120);
            for (int i = 1; i <= 3; i++)
                Game.Send("Popups/Gacha/Baskets/Gacha Reward " + i, "ClickPresent");
            Game.Frames(40);
            Game.Click("Popups/Gacha/Baskets/Claim");
            Assert.False(Game.Active("Popups/Gacha"));
            // No tutorial popup follows the claim for this returning save.
            Assert.False(Game.Active("Popups/Tutorial"));
        }

        [Fact]
        public void RequirementsFillOneByOneAndStayMetUntilTheClaim()
        {
            Play(1);
            Job job = JobManager.GetJobs()[0];
            // 25 frames give the requirement check time to run; with nothing met the bar is at
            // 0.14.
            Game.Frames(25);
            Assert.Equal(0, Game.Resource(Resource.LEVELREQUIREMENT).Value);
            Assert.Equal(0.14f, Fill, 3);

            // Job level 5 meets one requirement: the count becomes 1, the saved value 1, the fill
            // 0.5.
            job.Level.Value = 5;
            Game.Frames(25);
            Assert.Equal(1, Game.Resource(Resource.LEVELREQUIREMENT).Value);
            Assert.Equal(1, UnityEngine.PlayerPrefs.GetInt("CompletedCatsanovaReqs"));
            Assert.Equal(0.5f, Fill, 3);
            // With one of two met there is nothing to claim and no notification.
            Assert.False(Shown(Cats + "Dialog/Claim"));
            Assert.False(Game.Active("UI/Top Bar/Catsanova/Notification"));

            // A met requirement stays met when its value drops again.
            job.Level.Value = 0;
            Kitties.AllKitties[2].Level = 2;
            // The saved value goes from 1 to 3 as the second requirement joins the first; the fill
            // reaches 0.86 and the claim shows.
            Game.Frames(25);
            Assert.Equal(2, Game.Resource(Resource.LEVELREQUIREMENT).Value);
            Assert.Equal(3, UnityEngine.PlayerPrefs.GetInt("CompletedCatsanovaReqs"));
            Assert.Equal(0.86f, Fill, 3);
            Assert.True(Shown(Cats + "Dialog/Claim"));
            Assert.True(Game.Active("UI/Top Bar/Catsanova/Notification"));
        }

        [Fact]
        public void TheLastRankUnlocksNapTimeAndLeavesNothingToClaim()
        {
            // A first session whose tutorial has come this far: the tutorial keeps the bar locked by level.
            Game.Start();
            // The tutorial state is set both in memory and in the prefs, since this session is not
            // restarted before the checks.
            Tutorial.TutorialState = 91;
            UnityEngine.PlayerPrefs.SetInt("TutorialState", 91);
            Game.Resource(Resource.LEVEL).Value = 4;
            // At level 4 the gacha button is open but the prestige button stays locked.
            Assert.True(Interactable("UI/Bottom Bar/Gacha Button"));
            Assert.False(Interactable("UI/Bottom Bar/Prestige Button"));
            // 20000 kash earned and craft 1 at level 5 meet the last rank's requirements, so the
            // claim goes through.
            Game.Resource(Resource.KASHEARNED).Value = 20000;
            CraftManager.GetCrafts()[1].Level.Value = 5;
            OpenCatsanova();
            Game.Click(Claim);

            // Reaching level 5 unlocks and labels the Naptime button and pays 5 sugar boosts.
            Assert.Equal(5, Game.Resource(Resource.LEVEL).Value);
            Assert.True(Interactable("UI/Bottom Bar/Prestige Button"));
            Assert.Equal("Naptime", Game.Text("UI/Bottom Bar/Prestige Button/Text"));
            Assert.Equal(5, Game.Resource(Resource.SUGARBOOST).Value);
            Assert.Equal("You have reached the highest rank!", Game.Text(Cats + "Dialog/Separator 1/Text"));
            // At the last rank the requirement list hides, nothing can be claimed and the bar is
            // full.
            Assert.False(Shown(Cats + "Dialog/Right"));
            Game.Frames(25);
            Assert.False(Shown(Cats + "Dialog/Claim"));
            Assert.Equal(0, Game.Resource(Resource.LEVELREQUIREMENT).Value);
            Assert.Equal(1f, Fill, 3);

            // After a restart at the last rank the check still runs through every frame.
            Game.Resource(Resource.LEVELREQUIREMENT).Value = 1;
            Game.Quit();
            Game.Restart();
            Assert.Equal(0, Game.Resource(Resource.LEVELREQUIREMENT).Value);
            OpenCatsanova();
            // Level 5 is shown as rank Level 6.
            Assert.Equal("Level 6", Game.Text(Cats + "Dialog/Left/Banner/Rank"));
            Assert.False(Shown(Cats + "Dialog/Claim"));
        }

        [Fact]
        public void AnAchievementReachedInPlayPaysItsFishiesWithAToast()
        {
            Play(0);
            double taiyaki = Game.Resource(Resource.TAIYAKI).Value;
            // 1500 hearts reach the first heart achievement within 20 frames.
            Game.Resource(Resource.TOTALHEARTS).Value = 1500;
            Game.Frames(20);

            Assert.True(Game.Active(Toast));
            // The toast names the achievement and pays 2 taiyaki, counted as earned, plus 1 XP.
            Assert.Equal("You got 2 Fishy for an Achievement!\n<i>Warm Heart</i>", Game.Text(Toast + "/Text"));
            Assert.Equal(taiyaki + 2, Game.Resource(Resource.TAIYAKI).Value);
            Assert.Equal(2, Game.Resource(Resource.TAIYAKIEARNED).Value);
            Assert.Equal(1, Game.Resource(Resource.XP).Value);
            Game.Send("Popups/Achievement Earned", "Dismiss");
            // After Dismiss, 12 frames let the toast close.
            Game.Frames(12);
            Assert.False(Game.Active(Toast));
        }

        [Fact]
        public void TheAchievementsListShowsOneRowPerCategoryAtItsNextTier()
        {
            Play(0);
            Game.Resource(Resource.TOTALHEARTS).Value = 1500;
            Game.Frames(20);
            Game.Send("Popups/Achievements", "SetActive", true);
            Game.Send("Popups/Achievements", "Display");

            var content = Game.Find("Popups/Achievements/Dialog/Achievements/Content").transform;
            // Ten categories give ten rows, and 1 of 16 achievements is done after the first heart
            // tier.
            Assert.Equal(10, content.childCount);
            Assert.Equal("1/16 Completed", Game.Text("Popups/Achievements/Dialog/Achievement Count/Text"));
            // Row 3 is the heart category, now showing its next tier at 10,000 hearts; row 8 asks
            // for Biscuit.
            Assert.Equal("Big Heart", content.GetChild(3).Find("Left/Title").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal("Collect 10,000 Hearts.", content.GetChild(3).Find("Left/Description").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal("Unlock Biscuit.", content.GetChild(8).Find("Left/Description").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void AClaimedAchievementIsNotPaidAgainAfterARestart()
        {
            Play(0);
            Game.Resource(Resource.TOTALHEARTS).Value = 1500;
            Game.Frames(20);
            double taiyaki = Game.Resource(Resource.TAIYAKI).Value;
            Game.Quit();
            Game.Restart();
            // After the restart 40 frames pass with no second payment and no extra XP for the tier
            // already claimed.
            Game.Frames(40);
            Assert.Equal(taiyaki, Game.Resource(Resource.TAIYAKI).Value);
            Assert.Equal(1, Game.Resource(Resource.XP).Value);

            // Only the next tier of the category pays.
            Game.Resource(Resource.TOTALHEARTS).Value = 10000;
            Game.Frames(20);
            Assert.Equal(taiyaki + 5, Game.Resource(Resource.TAIYAKI).Value);
        }

        [Fact]
        public void CoolStatsCountTheRunAndFollowTheLiveTotalsWhileOpen()
        {
            Play(0);
            Game.Resource(Resource.BOOSTEARNED).Value = 250;
            Game.Resource(Resource.KASHEARNED).Value = 1500;
            OpenCatsanova();
            Game.Send("Popups/Catsanova/Stats", "SetActive", true);
            // The stats read the live totals: 1 kitty, 250 boosts, and 1500 kash shown as 1.5K.
            Assert.Equal("Kitties: 1", Game.Text(Cats + "Stats/Kitties/Text"));
            Assert.Equal("Boosts: 250", Game.Text(Cats + "Stats/Boosters/Text"));
            Assert.Equal("Kash: 1.5K", Game.Text(Cats + "Stats/Kash/Text"));

            Game.Resource(Resource.TOTALDATES).Value = 7;
            // While shown, the stats follow changes at once; once hidden they keep their last
            // text.
            Assert.Equal("Dates: 7", Game.Text(Cats + "Stats/Dates/Text"));
            Game.Send("Popups/Catsanova/Stats", "SetActive", false);
            Game.Resource(Resource.TOTALDATES).Value = 8;
            Assert.Equal("Dates: 7", Game.Text(Cats + "Stats/Dates/Text"));
        }
    }
}
