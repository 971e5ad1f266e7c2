/*
 * Tests the cativities screen, where kitties are dragged into the day's three tasks to earn points
 * toward a reward. Open writes a save with all seven kitties unlocked and the tutorial state set,
 * restarts, and opens the panel. Shown reads the task components from the content's children in
 * order, so tasks[0] is the first row. Drop replays a drag by sending the begin, drop and end
 * messages. Points are checked after real sleeps or a TimeJump, and a day change is simulated by
 * editing saved keys and the countdown.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace ValnoDor.Tests
{
    public class CativityTests
    {
        const string Tasks = "Cativities/Dialog/Right Panel/Dialog/Scroll Rect/Content/";
        const string SortBy = "Cativities/Dialog/Left Panel/Sort By/";
        const string List = "Cativities/Dialog/Left Panel/Kitties/Content";
        // The data's kitties: 1-3 Common (1 pt/s), 4 Uncommon (2), 5 Rare (4), 6 Legendary (8), 7 Supreme (16).
        static string Tab(int kitty) => List + "/Kitty " + kitty + "/Background/Mask/Image";
        /// <summary>
        /// A task row is found by its object name, which several tests parse as "Cativity "
        /// followed by the numeric key; Substring(9) strips that prefix.
        /// </summary>
        static string At(DailyCativity task) => Tasks + task.name;

        /// <summary>A saved game past the tutorial with all seven kitties; the scene's button opens the cativities.</summary>
        static DailyCativity[] Open(bool fresh = true)
        {
            // With fresh false the existing save is kept, so a second Open shows what survives a
            // restart.
            if (fresh)
            {
                Game.Start();
                PlayerPrefs.SetString("UnlockedKitties", "1:2:3:4:5:6:7");
                PlayerPrefs.SetInt("TutorialState", 2097151);
                PlayerPrefs.Save();
            }
            Game.Restart();
            Game.Send("Cativities", "SetActive", true);
            Game.Send("Cativities", "Init");
            return Shown();
        }

        static DailyCativity[] Shown()
        {
            var content = Game.Find(Tasks.TrimEnd('/')).transform;
            return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<DailyCativity>()).ToArray();
        }

        static void Drop(int kitty, DailyCativity task)
        {
            // The kitty's tab is the drag source and the task row is the drop target.
            Game.Send(Tab(kitty), "OnBeginDrag");
            Game.Send(At(task), "OnDrop");
            Game.Send(Tab(kitty), "OnEndDrag");
        }

        [Fact]
        public void OpeningShowsTheDaysThreeTasksAndTheKitties()
        {
            var tasks = Open();
            Assert.Equal(3, tasks.Length);
            foreach (var task in tasks)
            {
                // Each task's target is 14,400 points per required kitty, formatted with thousands
                // separators, and its reward count equals RequiredKitties.
                Assert.Equal("0/" + (task.RequiredKitties * 14400).ToString("n0"), Game.Text(At(task) + "/Points"));
                Assert.Equal("x" + task.RequiredKitties, Game.Text(At(task) + "/Reward/Text"));
            }
            Assert.Equal(7, Game.Find(List).transform.childCount);
            Assert.Equal("16pts/s", Game.Text(List + "/Kitty 7/Tab/Bonus Text"));
            // The Next Task label is a countdown in h:mm:ss form.
            Assert.Matches(@"^\d+:\d\d:\d\d$", Game.Text("Cativities/Dialog/Right Panel/Dialog/Title/Next Task"));
        }

        [Fact]
        public void TheDaysTasksFollowTheRulesAndStayTheSameAfterARestart()
        {
            var drawn = Open().Select(t => t.name).ToArray();
            var tasks = Shown();
            // The first task needs at most four kitties, and the three tasks pay three different
            // reward resources.
            Assert.True(tasks[0].RequiredKitties <= 4);
            Assert.Equal(3, tasks.Select(t => GameState.Universe.DailyCativitiesByKey(short.Parse(t.name.Substring(9))).Value.Reward).Distinct().Count());
            // Saved progress of a task not drawn today is dropped.
            short undrawn = Enumerable.Range(1, 4).Select(i => (short)i).First(id => !drawn.Contains("Cativity " + id));
            PlayerPrefs.SetLong("cdid" + undrawn + "p", 500);
            PlayerPrefs.Save();
            Assert.Equal(drawn, Open(false).Select(t => t.name));
            Assert.False(UnityEngine.PlayerPrefs.HasKey("cdid" + undrawn + "p"));
        }

        [Fact]
        public void SortByShowsOnlyThatRarity()
        {
            Open();
            Game.Click(SortBy + "Rare");
            Assert.Equal("Kitty 5", Game.Find(List).transform.GetChild(0).name);
            Assert.Equal(1, Game.Find(List).transform.childCount);
            Game.Click(SortBy + "Common");
            Assert.Equal(3, Game.Find(List).transform.childCount);
            Game.Click(SortBy + "All");
            Assert.Equal(7, Game.Find(List).transform.childCount);
        }

        [Fact]
        public void KittiesGoInByDropAndAutofillAndComeOutBySlot()
        {
            var tasks = Open();
            Drop(7, tasks[0]);
            Assert.Equal(new short[] { 7 }, tasks[0].Kitties);
            // A kitty placed in a task leaves the list, and the task's rate becomes that kitty's
            // impact.
            Assert.False(Game.Active(Tab(7)));
            Assert.Equal("16pts/s", Game.Text(At(tasks[0]) + "/Rate"));

            // Autofill takes the rarest kitties not busy elsewhere.
            Game.Click(At(tasks[1]) + "/Autofill");
            // Kitty 7 is busy in task 0, so autofill takes 6, 5, 4 and then the commons in id
            // order, as many as the task needs.
            Assert.Equal(new short[] { 6, 5, 4, 1, 2, 3 }.Take(tasks[1].RequiredKitties), tasks[1].Kitties);

            // Slot 1 holds kitty 6; clicking the slot returns that kitty to the list.
            Game.Click(At(tasks[1]) + "/Slots/Slot 1");
            Assert.DoesNotContain((short)6, tasks[1].Kitties);
            Assert.True(Game.Active(Tab(6)));
        }

        [Fact]
        public void PointsGrowEachSecondByTheKittiesImpact()
        {
            var task = Open()[0];
            Drop(7, task);
            Drop(1, task);
            // Kitty 7 at 16 plus kitty 1 at 1 gives 17 pts/s.
            Assert.Equal("17pts/s", Game.Text(At(task) + "/Rate"));
            long before = task.Points;
            Thread.Sleep(1100);
            Game.Frames(1);
            // Points are added in whole seconds: after 1.1 s at least one step of 17 has landed,
            // and the gain is a multiple of 17.
            Assert.True(task.Points - before >= 17 && (task.Points - before) % 17 == 0, "points " + task.Points);
            Assert.StartsWith(task.Points.ToString("n0") + "/", Game.Text(At(task) + "/Points"));
        }

        [Fact]
        public void ACompletedTaskIsClaimedOnceForItsReward()
        {
            var task = Open()[0];
            Drop(7, task);
            Assert.False(Game.Component<UnityEngine.UI.Button>(At(task) + "/Claim").interactable);
            // A time skip (time jumpers, store) moves the tasks on as much as the game.
            Game.Component<Cativities>("Cativities").TimeJump(4 * 3600);
            Assert.True(task.Completed);
            // The side bar's alert lights at the next whole second the game counts.
            Thread.Sleep(1000);
            Game.Frames(1);
            Assert.True(Game.Active("Kitty Panel/Side Bar/Cativities/Alert"));
            short reward = GameState.Universe.DailyCativitiesByKey(short.Parse(task.name.Substring(9))).Value.Reward;
            double before = Game.Resource(reward).Value;

            Game.Click(At(task) + "/Claim");
            // The claim pays RequiredKitties of the reward resource, counts one completed
            // cativity, empties the task and returns kitty 7 to the list.
            Assert.Equal(before + task.RequiredKitties, Game.Resource(reward).Value);
            Assert.Equal(1, Game.Resource(Resource.COMPLETEDCATIVITY).Value);
            Assert.True(Game.Active("Popups/Item Added"));
            Assert.Empty(task.Kitties);
            Assert.True(Game.Active(Tab(7)));
            Assert.False(Game.Component<UnityEngine.UI.Button>(At(task) + "/Claim").interactable);
            // A claimed task takes no kitty.
            Drop(7, task);
            Assert.Empty(task.Kitties);
        }

        [Fact]
        public void TasksKeepTheirKittiesAndPointsAcrossARestart()
        {
            var task = Open()[0];
            string name = task.name;
            Drop(6, task);
            Game.Quit();
            // The points are read after Quit, so saved is the value that was saved.
            long saved = task.Points;
            // The save is 100 s old when the game starts again.
            PlayerPrefs.SetString("CativityDate", DateTime.UtcNow.AddSeconds(-100).ToBinary().ToString());
            PlayerPrefs.Save();

            task = Open(false).Single(t => t.name == name);
            Game.Frames(1);
            Assert.Equal(new short[] { 6 }, task.Kitties);
            Assert.False(Game.Active(Tab(6)));
            // Kitty 6 earns 8 pts/s, so 100 s away adds 800; the upper bound of 840 leaves room
            // for a few seconds of run time.
            Assert.InRange(task.Points - saved, 800, 840);

            // A save with no CativityDate (an older one) counts no time away.
            Game.Quit();
            saved = task.Points;
            PlayerPrefs.DeleteKey("CativityDate");
            PlayerPrefs.Save();
            task = Open(false).Single(t => t.name == name);
            Game.Frames(1);
            // With no date key, only the seconds spent running count, hence the range of 0 to 40.
            Assert.InRange(task.Points - saved, 0, 40);
        }

        [Fact]
        public void AtTheDaysEndTheKittiesComeBackAndNewTasksAreDrawn()
        {
            var tasks = Open();
            Drop(7, tasks[0]);
            Game.Quit();
            // What was saved is the day before's draw when the countdown to midnight runs out.
            foreach (var task in tasks)
                PlayerPrefs.SetInt("cdid" + task.name.Substring(9) + "d", PlayerPrefs.GetInt("cdid" + task.name.Substring(9) + "d") - 1);
            var countdown = Game.Component<Countdown>("Cativities/Dialog/Right Panel/Dialog/Title/Next Task");
            // Ending the countdown now makes the day change within two frames. The new draw has
            // three empty tasks, kitty 7 is back in the list, and the countdown points at the next
            // UTC midnight.
            countdown.EndDate = DateTime.UtcNow;
            Game.Frames(2);

            var next = Shown();
            Assert.Equal(3, next.Length);
            Assert.DoesNotContain(tasks[0], next);
            Assert.All(next, t => Assert.Empty(t.Kitties));
            Assert.True(Game.Active(Tab(7)));
            Assert.Equal(DateTime.UtcNow.Date.AddDays(1), countdown.EndDate);
            Drop(7, next[1]);
            Assert.Equal(new short[] { 7 }, next[1].Kitties);
        }

        [Fact]
        public void AFullTaskOrABusyKittyTakesNoMore()
        {
            var tasks = Open();
            var task = tasks.First(t => t.RequiredKitties <= 3);
            for (int kitty = 1; kitty <= task.RequiredKitties + 1; kitty++)
                Drop(kitty, task);
            Assert.Equal(task.RequiredKitties, task.Kitties.Length);
            Assert.True(Game.Active(Tab(task.RequiredKitties + 1)));

            // Kitty 1 already works in the first task.
            var other = tasks.First(t => t != task);
            Drop(1, other);
            Assert.Empty(other.Kitties);
        }
    }
}
