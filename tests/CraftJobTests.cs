/*
 * Tests the craft and job panels, the kitty's gift and treat popups, and the time block purchase,
 * all on a save built by Returning. Returning starts and quits a session, writes TutorialState and
 * any given preferences, and restarts on them. Step advances game time by calling ProcessTimeStep
 * directly, then renders one frame so the labels catch up. Press invokes a list item's button
 * after asserting it can be clicked, because list clones share names and cannot be told apart by
 * path.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ValnoDor.Tests
{
    public class CraftJobTests
    {
        const string Craft = "Craft Panel/Right/Information/";
        const string Job = "Job Panel/Right/Information/";
        const string Crafts = "Craft Panel/Left/Crafts Scroll Rect/Content";
        const string Jobs = "Job Panel/Left/Jobs Scroll Rect/Mask/Jobs";

        /// <summary>A returning player's save: past the first-run tutorial, with the given saved values.</summary>
        static GameState Returning(params (string key, object value)[] saved)
        {
            Game.Start();
            Game.Quit();
            UnityEngine.PlayerPrefs.SetInt("TutorialState", 64);
            foreach (var (key, value) in saved)
                if (value is int i) UnityEngine.PlayerPrefs.SetInt(key, i); else UnityEngine.PlayerPrefs.SetString(key, (string)value);
            UnityEngine.PlayerPrefs.Save();
            return Game.Restart();
        }

        static void Step(float seconds)
        {
            // Time advances by the given seconds in a single call instead of waiting on the clock.
            GameState.CurrentState.ProcessTimeStep(seconds);
            Game.Frames(1);
        }

        /// <summary>Presses the i-th list item (clones share their names).</summary>
        static void Press(string list, int i, bool craft = true)
        {
            var item = Game.Find(list).transform.GetChild(i);
            // In craft lists the button is the item's first child; in job, gift and shop lists it
            // is the item itself.
            var button = (craft ? item.GetChild(0) : item).GetComponent<Button>();
            // The check fails with the item index rather than invoking a hidden or disabled
            // button.
            Assert.True(button.gameObject.activeInHierarchy && button.interactable, "not clickable: item " + i);
            button.onClick.Invoke();
            Game.Frames(1);
        }

        [Fact]
        public void ACraftStartsCountsUpAndPauses()
        {
            var state = Returning();
            Game.Click("UI/Bottom Bar/Craft Button");
            Assert.Equal("Paper Crane", Game.Text(Craft + "Title"));
            // Starting a craft uses one block of free time, shown as 5/6.
            Game.Click(Craft + "Toggle Button");
            Assert.Equal(1, state.CraftTime.Value);
            Assert.Equal("5/6", Game.Text("UI/Top Bar/Time/Free Time"));

            // Twelve seconds of craft time yield 2 cranes.
            Step(12);
            Assert.Equal(2, Game.Resource(Resource.CRANE).Value);
            Assert.Contains("<b>2</b> Paper Cranes", Game.Text(Craft + "Current Count/Text"));

            // Toggling again frees the block and stops production, so another 12 s adds nothing.
            Game.Click(Craft + "Toggle Button");
            Assert.Equal(0, state.CraftTime.Value);
            Step(12);
            Assert.Equal(2, Game.Resource(Resource.CRANE).Value);
        }

        [Fact]
        public void CraftedItemsGiveExperienceAndLevelsThatLast()
        {
            Returning();
            Game.Click("UI/Bottom Bar/Craft Button");
            Game.Click(Craft + "Toggle Button");
            // The first kitty's wish unlocked the crane with 1 XP; 9 more make level 1 (10 XP).
            Step(47);
            Assert.Equal("1", Game.Text(Craft + "Level/Text"));
            // The next-level label then asks for 13.
            Assert.Contains("<b>13</b>", Game.Text(Craft + "Next Level"));
            Game.Quit();
            // The level and the 9 cranes made in 47 s survive a quit and restart.
            Game.Restart();
            Assert.Equal(1, CraftManager.GetCrafts()[0].Level.Value);
            Assert.Equal(9, Game.Resource(Resource.CRANE).Value);
        }

        [Fact]
        public void CraftLevelsStopAtSixty()
        {
            Returning();
            Game.Click("UI/Bottom Bar/Craft Button");
            Game.Click(Craft + "Toggle Button");
            // A single step of 2e8 seconds is far past any requirement, so the level stops at 60
            // and the next-level label reads Max Level.
            Step(2e8f);
            Assert.Equal("60", Game.Text(Craft + "Level/Text"));
            Assert.Equal("Max Level", Game.Text(Craft + "Next Level"));
        }

        [Fact]
        public void AKittysWishUnlocksACraftThatCanThenBeSelectedAndStarted()
        {
            // Mochi at level 4 wants boots next, which unlocks the boot craft.
            var state = Returning(("c1l", 4));
            Game.Click("UI/Bottom Bar/Craft Button");
            Press(Crafts, 1);
            Assert.Equal("Boot", Game.Text(Craft + "Title"));
            Game.Click(Craft + "Toggle Button");
            Assert.True(CraftManager.GetCrafts()[1].Enabled);

            // A locked craft can be looked at, not started or boosted.
            Press(Crafts, 2);
            Assert.Equal("Cat Tree", Game.Text(Craft + "Title"));
            Assert.False(Game.Component<Button>(Craft + "Boost Button").interactable);
            Game.Click(Craft + "Toggle Button");
            Assert.False(CraftManager.GetCrafts()[2].Enabled);
            // The boot's one block is still the only block in use.
            Assert.Equal(1, state.CraftTime.Value);
        }

        [Fact]
        public void TaiyakiBoostACraft()
        {
            Returning();
            Game.Resource(Resource.TAIYAKI).Value = 20;
            Game.Click("UI/Bottom Bar/Craft Button");
            Game.Click(Craft + "Toggle Button");
            Game.Click(Craft + "Boost Button");
            // The third purchase, the x5 boost, costs all 20 Taiyaki, and the boost button hides
            // while the boost runs.
            Game.Click("Popups/Taiyaki Boosts/Dialog/Purchase 3/Buy Button");
            Assert.Equal(0, Game.Resource(Resource.TAIYAKI).Value);
            Assert.Equal("x5 Boost", Game.Text(Craft + "Boost Active/Text"));
            Assert.False(Game.Active(Craft + "Boost Button"));

            // 5.5 s count five times: 27.5 s, five cranes; a tap adds 4.5 s, five times over.
            // (The wall clock adds a little, five times over too.)
            Step(5.5f);
            var made = Game.Resource(Resource.CRANE).Value;
            Assert.InRange(made, 5, 6);
            Game.Send("Craft Panel", "ClickCraft");
            Assert.InRange(Game.Resource(Resource.CRANE).Value - made, 4, 5);

            // When the half hour is over the boost can be bought again.
            Step(1800);
            Assert.True(Game.Active(Craft + "Boost Button"));
            Assert.False(Game.Active(Craft + "Boost Active"));
            // When the boost ends, BoostAmount is back to 1.
            Assert.Equal(1, CraftManager.GetCrafts()[0].BoostAmount);
        }

        [Fact]
        public void BoostsNeedTaiyakiAndAFinishedTutorial()
        {
            Returning();
            Game.Resource(Resource.TAIYAKI).Value = 7;
            Game.Click("UI/Bottom Bar/Craft Button");
            Game.Click(Craft + "Boost Button");
            // Seven Taiyaki afford purchase 1 but not purchase 2.
            Assert.True(Game.Component<Button>("Popups/Taiyaki Boosts/Dialog/Purchase 1/Buy Button").interactable);
            Assert.False(Game.Component<Button>("Popups/Taiyaki Boosts/Dialog/Purchase 2/Buy Button").interactable);
            Game.Click("Popups/Taiyaki Boosts/Dialog/Close");

            // With TutorialState set to 20, the boost button no longer opens the boost popup.
            Tutorial.TutorialState = 20;
            Game.Click(Craft + "Boost Button");
            Assert.False(Game.Active("Popups/Taiyaki Boosts"));
        }

        [Fact]
        public void GiveCraftsToTheKitty()
        {
            // Mochi at level 1, the crane she wanted for it already made.
            Returning(("c1l", 1), ("C1_XP", "1"));
            Game.Resource(Resource.CRANE).Value = 10;
            Game.Click("Kitty Panel/UI/Bottom Dialog/Craft Button");
            Press("Kitty Panel/Gifts Scroll Rect/Scroll View/Content", 0, false);
            Assert.Equal("x1", Game.Text("Popups/Confirm Craft/Dialog/Count/Text"));
            // Two Plus messages raise the gift count from 1 to 3.
            Game.Send("Kitty Panel/Gifts Scroll Rect", "Plus");
            Game.Send("Kitty Panel/Gifts Scroll Rect", "Plus");
            Assert.Equal("x3", Game.Text("Popups/Confirm Craft/Dialog/Count/Text"));
            Game.Click("Popups/Confirm Craft/Dialog/Buttons/Buy");

            // Giving three cranes leaves 10 − 3 = 7.
            Assert.Equal(7, Game.Resource(Resource.CRANE).Value);
            Assert.False(Game.Active("Popups/Confirm Craft"));
            // The crane is Mochi's favourite: 22 times its 5 hearts each, up to the 100 she needs.
            Assert.Equal(100, Kitties.CurrentKitty.Requirements[0]);
            Assert.Equal(3, Kitties.CurrentKitty.Requirements[1]);
        }

        [Fact]
        public void ACraftNoneOfWhichIsOwnedOpensTheCraftPanelInstead()
        {
            Returning(("c1l", 4));
            Game.Click("Kitty Panel/UI/Bottom Dialog/Craft Button");
            Press("Kitty Panel/Gifts Scroll Rect/Scroll View/Content", 1, false);
            // With no boots owned, the gift skips the confirm popup and opens the Craft Panel on
            // the boot.
            Assert.False(Game.Active("Popups/Confirm Craft"));
            Assert.True(Game.Active("Craft Panel"));
            Assert.Equal("Boot", Game.Text(Craft + "Title"));
        }

        [Fact]
        public void AJobStartsAndPaysOverTime()
        {
            var state = Returning();
            Game.Click("UI/Bottom Bar/Job Button");
            Assert.Equal("Paper Route", Game.Text(Job + "Title"));
            Game.Click(Job + "Toggle Button");
            Assert.Equal(1, state.JobTime.Value);

            Step(10);
            // Ten seconds of Paper Route pay 3 Kash, counted in both KASH and KASHEARNED.
            Assert.Equal(3, Game.Resource(Resource.KASH).Value);
            Assert.Equal(3, Game.Resource(Resource.KASHEARNED).Value);
            Game.Click(Job + "Toggle Button");
            Assert.Equal(0, state.JobTime.Value);
        }

        [Fact]
        public void UpgradeAJobByOneTenAHundredTheMostAffordableAndToTheNextBonus()
        {
            Returning();
            Game.Resource(Resource.KASH).Value = 1000;
            Game.Click("UI/Bottom Bar/Job Button");
            var job = JobManager.GetJobs()[0];

            Game.Click(Job + "Upgrade Button");
            Assert.Equal(1, job.Level.Value);
            // Going from level 0 to 1 costs 5 Kash, which is also added to KASHSPENT.
            Assert.Equal(995, Game.Resource(Resource.KASH).Value);
            Assert.Equal(5, Game.Resource(Resource.KASHSPENT).Value);

            // Each click on Amount moves to the next mode: x10, then x100, then MAX, then Next
            // Bonus.
            Game.Click(Job + "Amount");
            Assert.Equal("x10", Game.Text(Job + "Amount/Text"));
            Game.Click(Job + "Upgrade Button");
            Assert.Equal(11, job.Level.Value);

            Game.Click(Job + "Amount");
            Assert.Equal("x100", Game.Text(Job + "Amount/Text"));
            // Upgrading by 100 costs more than the Kash left, so Upgrade is disabled.
            Assert.False(Game.Component<Button>(Job + "Upgrade Button").interactable);

            Game.Click(Job + "Amount");
            Assert.StartsWith("MAX x", Game.Text(Job + "Amount/Text"));
            // MAX buys as many levels as the Kash allows; afterwards one more level is
            // unaffordable and the label falls to MAX x1.
            Game.Click(Job + "Upgrade Button");
            Assert.True(Game.Resource(Resource.KASH).Value < job.GetUpgradeCost());
            Assert.Equal("MAX x1", Game.Text(Job + "Amount/Text"));

            Game.Resource(Resource.KASH).Value = 1e6;
            Game.Click(Job + "Amount");
            Assert.Equal("Next Bonus x10", Game.Text(Job + "Amount/Text"));
            // Next Bonus x10 takes the job to level 50, where the expected payout is 204.
            Game.Click(Job + "Upgrade Button");
            Assert.Equal(50, job.Level.Value);
            Assert.Equal(1 * 51 * 4, job.Payout);
            // Achievement toasts queued by the upgrade come first; each is dismissed in turn.
            var toast = "";
            // Up to ten dismissals, twelve frames apart, until the bonus toast is shown.
            for (int i = 0; i < 10 && !toast.Contains("Bonus"); i++, Game.Frames(12))
            {
                Game.Send("Popups/Achievement Earned", "Dismiss");
                toast = Game.Text("Popups/Achievement Earned/Dialog/Text");
            }
            Assert.Equal("You got a Bonus! Paper Route wage increased by x2!", toast);
        }

        [Fact]
        public void AnUnaffordableUpgradeBuysNothing()
        {
            Returning();
            Game.Resource(Resource.KASH).Value = 4;
            Game.Click("UI/Bottom Bar/Job Button");
            Assert.False(Game.Component<Button>(Job + "Upgrade Button").interactable);
            // Calling Upgrade(1) directly with 4 Kash, below the 5 needed, changes neither the
            // level nor the Kash, so the job itself refuses and not only the button.
            JobManager.GetJobs()[0].Upgrade(1);
            Assert.Equal(0, JobManager.GetJobs()[0].Level.Value);
            Assert.Equal(4, Game.Resource(Resource.KASH).Value);
        }

        [Fact]
        public void ALockedJobCannotBeStartedOrUpgraded()
        {
            var state = Returning();
            Game.Resource(Resource.KASH).Value = 1e6;
            Game.Click("UI/Bottom Bar/Job Button");
            Press(Jobs, 1, false);
            // The second job requires the Paper Crane: its cost reads N/A, and neither Upgrade nor
            // Toggle has any effect.
            Assert.Contains("Requires <b>Paper Crane</b>", Game.Text(Job + "Current Count/Text"));
            Assert.Equal("N/A", Game.Text(Job + "Upgrade Button/Cost"));
            Assert.False(Game.Component<Button>(Job + "Upgrade Button").interactable);
            Game.Click(Job + "Toggle Button");
            Assert.Equal(0, state.JobTime.Value);
        }

        [Fact]
        public void BuyTimeBlocksWhenFreeTimeIsShort()
        {
            // Three jobs running (4 blocks); crane and boot take the last two.
            var state = Returning(("C1_LVL", 3), ("C2_LVL", 3), ("C3_LVL", 1), ("J1_EN", 1), ("J2_EN", 1), ("J3_EN", 1));
            Game.Resource(Resource.BELL).Value = 2;
            Game.Click("UI/Bottom Bar/Craft Button");
            Game.Click(Craft + "Toggle Button");
            Press(Crafts, 1);
            Game.Click(Craft + "Toggle Button");
            // Crane and boot use the last two blocks, leaving no free time.
            Assert.Equal(0, state.FreeTime);

            Press(Crafts, 2);
            Game.Click(Craft + "Toggle Button");
            Assert.False(CraftManager.GetCrafts()[2].Enabled);
            // A third craft with no free time stays off and opens the time block popup, priced at
            // 2 bells.
            Assert.True(Game.Active("Popups/Purchase Time Blocks"));
            Assert.Equal("2", Game.Text("Popups/Purchase Time Blocks/Dialog/Instant Purchase/Text"));
            Game.Click("Popups/Purchase Time Blocks/Dialog/Instant Purchase");
            // The confirm button starts disabled and can be clicked after twelve frames.
            Assert.False(Game.Component<Button>("Popups/Confirm Purchase/Dialog/Purchase").interactable);
            Game.Frames(12);
            Game.Click("Popups/Confirm Purchase/Dialog/Purchase");

            Assert.Equal(0, Game.Resource(Resource.BELL).Value);
            Assert.Equal(1, Game.Resource(Resource.TIMEBLOCK).Value);
            // One bought block makes 1 of 7 blocks free, and the cat tree craft can now start.
            Assert.Equal("1/7", Game.Text("UI/Top Bar/Time/Free Time"));
            Assert.False(Game.Active("Popups/Purchase Time Blocks"));
            Game.Click(Craft + "Toggle Button");
            Assert.True(CraftManager.GetCrafts()[2].Enabled);
        }

        [Fact]
        public void TimeBlocksNeedBells()
        {
            Returning();
            // Asking for 3 blocks with no bells disables the instant purchase, and the Store
            // button opens the Store Panel instead.
            Utilities.Popups.PurchaseTimeBlocks(3, null);
            Assert.False(Game.Component<Button>("Popups/Purchase Time Blocks/Dialog/Instant Purchase").interactable);
            Game.Click("Popups/Purchase Time Blocks/Dialog/Store");
            Assert.True(Game.Active("Store Panel"));
        }

        [Fact]
        public void BuyTreatsWithTheSlidersQuantity()
        {
            Returning(("c1l", 1));
            Game.Resource(Resource.KASH).Value = 1000;
            Game.Click("Kitty Panel/UI/Bottom Dialog/Treat Button");
            Press("Popups/Treat Shop/Dialog/Shop Scroll Rect/Content", 0, false);
            const string Buy = "Popups/Treat Shop/Dialog/Purchase/Dialog/";
            Assert.Equal("Bread Roll", Game.Text(Buy + "Item/Text"));
            Assert.Contains("Mochi wants 1", Game.Text(Buy + "Max"));
            Game.Send("Popups/Treat Shop", "Plus");
            Game.Send("Popups/Treat Shop", "Plus");
            Assert.Equal("x3", Game.Text(Buy + "Count/Text"));
            // Three Bread Rolls cost ₵30, which the purchase takes from KASH and adds to
            // KASHSPENT.
            Assert.Equal("Costs: ₵30", Game.Text(Buy + "Cost"));
            Game.Click(Buy + "Buttons/Buy");

            Assert.Equal(970, Game.Resource(Resource.KASH).Value);
            Assert.Equal(30, Game.Resource(Resource.KASHSPENT).Value);
            Assert.Equal(15, Kitties.CurrentKitty.Requirements[0]);
            Assert.Equal(3, Kitties.CurrentKitty.Requirements[2]);
            Assert.False(Game.Active("Popups/Treat Shop"));
        }

        [Fact]
        public void ARestockCostsFifteenTaiyakiAndBuildsTheOffersAgain()
        {
            Returning();
            const string Content = "Popups/Treat Shop/Dialog/Shop Scroll Rect/Content", Restock = "Popups/Treat Shop/Dialog/Refresh Stock";
            Game.Resource(Resource.TAIYAKI).Value = 14;
            Game.Click("Kitty Panel/UI/Bottom Dialog/Treat Button");
            // With 14 Taiyaki the 15-Taiyaki restock is disabled; with 20 it goes through and
            // leaves 5.
            Assert.False(Game.Component<Button>(Restock).interactable);

            Game.Resource(Resource.TAIYAKI).Value = 20;
            var offer = Game.Find(Content).transform.GetChild(0).gameObject;
            int offers = Game.Find(Content).transform.childCount;
            Game.Click(Restock);
            Assert.Equal("15", Game.Text("Popups/Confirm Purchase/Dialog/Purchase/Text"));
            // Waits before clicking Purchase, which starts disabled.
            Game.Frames(11);
            Game.Click("Popups/Confirm Purchase/Dialog/Purchase");
            Assert.Equal(5, Game.Resource(Resource.TAIYAKI).Value);
            // Unity's overloaded == reports a destroyed object as null, so the old offer was
            // destroyed and the list rebuilt with the same count.
            Assert.True(offer == null);
            Assert.Equal(offers, Game.Find(Content).transform.childCount);
        }

        [Fact]
        public void TreatsBeyondTheKashHeldCannotBeBought()
        {
            Returning();
            Game.Resource(Resource.KASH).Value = 100;
            Game.Click("Kitty Panel/UI/Bottom Dialog/Treat Button");
            Press("Popups/Treat Shop/Dialog/Shop Scroll Rect/Content", 0, false);
            // With the slider at half and only 100 Kash held, Buy is disabled; OnClose then closes
            // the shop.
            Game.Component<Slider>("Popups/Treat Shop/Dialog/Purchase/Dialog/Slider/Slider Handle").Value.Value = 0.5f;
            Assert.False(Game.Component<Button>("Popups/Treat Shop/Dialog/Purchase/Dialog/Buttons/Buy").interactable);
            Game.Send("Popups/Treat Shop", "OnClose");
            Assert.False(Game.Active("Popups/Treat Shop"));
        }
    }
}
