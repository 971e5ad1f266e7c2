/*
 * Exercises the gacha baskets, their rewards and the kitty collection end to end, driving the
 * running game through the Game helper's clicks, messages and frame steps and then checking UI
 * text, active objects, resources and saved PlayerPrefs. Each test first calls Play, which builds
 * a fresh save past the tutorial, writes any prefs while the game is quit, and restarts on that
 * file. Pull skips the random roll and hands chosen rank-table entries to the results popup, so
 * reward tests are deterministic. OpenPresents and Title then step through and read that popup.
 * Only the last test exercises the real roll, with a fixed random seed.
 */
using System;
using System.Linq;
using UPrefs = UnityEngine.PlayerPrefs;
using UnityEngine.UI;
using Xunit;

namespace ValnoDor.Tests
{
    /// <summary>
    /// The tests share one static game world, which is why Game.cs turns off xUnit's parallel runs;
    /// each test starts over through Play instead of relying on another test's state.
    /// </summary>
    public class GachaTests
    {
        /// <summary>
        /// The basket number and child path are appended, e.g. Panel + "1/Daily/Button" gives
        /// "Gacha Panel/Gacha Pull 1/Daily/Button", under the "Canvas/" prefix Game.Find adds.
        /// </summary>
        const string Panel = "Gacha Panel/Gacha Pull ";
        const string Results = "Popups/Gacha/";
        const string Confirm = "Popups/Confirm Purchase/Dialog/Purchase";
        const string Collection = "Popups/Kitty Collection";
        /// <summary>
        /// Built on Collection, so both change together if the collection popup moves.
        /// </summary>
        const string Details = Collection + "/Dialog/Layout/Cat Details/";

        /// <summary>A saved game past the tutorial and its gacha steps at Catsanova level 3, started again;
        /// <paramref name="kitties"/> unlocked and in the slots, when given.</summary>
        static GameState Play(string kitties = null)
        {
            // Start makes a new temporary save file and loads the game on it; the level is then
            // raised and Quit stores it.
            Game.Start();
            Game.Resource(Resource.LEVEL).Value = 3;
            Game.Quit();
            // Prefs are written only after Quit, so the state the pause stores cannot overwrite
            // them, and Restart reads them on load.
            UPrefs.SetInt("TutorialState", 91 | 0x80);
            if (kitties != null)
            {
                UPrefs.SetString("UnlockedKitties", kitties);
                UPrefs.SetString("ActiveKitties", kitties);
            }
            UPrefs.Save();
            // Restart loads the same file again and returns the new GameState; earlier component
            // references belong to the old scene.
            return Game.Restart();
        }

        /// <summary>
        /// An expression-bodied property, so each use looks the component up again and stays valid
        /// across a Restart.
        /// </summary>
        static Kitties Kitties => Game.Component<Kitties>("Kitty Panel");
        static GachaModel Data => GameState.Universe.Gachas.Value;

        /// <summary>What Gacha does after its roll: the results popup shows these rank-table entries.</summary>
        static void Pull(GachaBasket basket, params (int rank, int item)[] picks)
        {
            // Each pick indexes the rank table, then the item within it; for example (1, 1) is
            // Data.RankReward(1).Value.Items(1).Value, which the currency test shows as "30
            // Fishies!".
            var rewards = picks.Select(p => new GachaSystem.RolledReward(basket, Data.RankReward(p.rank).Value.Items(p.item).Value, false)).ToArray();
            // GachaResults.Pull also grants the rewards: the kitty tests see the unlock before any
            // present is opened.
            Game.Component<GachaResults>("Popups/Gacha").Pull(rewards, basket);
        }

        /// <summary>The basket tapped, the three presents opened.</summary>
        static void OpenPresents()
        {
            // CompleteRoll is what tapping the basket sends; 80 frames of 0.05 s give 4 seconds of
            // game time for the presents to appear.
            Game.Send("Popups/Gacha", "CompleteRoll");
            Game.Frames(80);
            // Presents are numbered 1 to 3 in their object names.
            for (int k = 1; k <= 3; k++) Game.Send(Results + "Baskets/Gacha Reward " + k, "ClickPresent");
            Game.Frames(25);
        }

        static string Title(int k) => Game.Text(Results + "Baskets/Gacha Reward " + k + "/Title/Text");

        [Fact]
        public void TheFreePullIsTakenThenCountsDownFourHours()
        {
            Play();
            Game.Click("UI/Bottom Bar/Gacha Button");
            // The daily button of basket 1 shows "Free!" only while the free pull is due.
            Assert.Equal("Free!", Game.Text(Panel + "1/Daily/Button/Cost"));
            Game.Click(Panel + "1/Daily/Button");

            Assert.True(Game.Active("Popups/Gacha"));
            Assert.Equal(1, Game.Resource(Resource.TOTALGACHA).Value);
            // Taking the free pull hides the daily button and shows the paid Button 1 in its
            // place.
            Assert.False(Game.Active(Panel + "1/Daily/Button"));
            Assert.True(Game.Active(Panel + "1/Button 1"));
            // The countdown reads 3:59 rather than 4:00 because some time passes between the pull
            // and this check.
            Assert.StartsWith("Free basket in 3:59:", Game.Text(Panel + "1/Daily"));

            Game.Quit();
            // The free date goes through the game's own PlayerPrefs wrapper as a DateTime binary;
            // moving it four hours back makes the pull due again on Restart.
            ValnoDor.PlayerPrefs.SetLong("GachaFreeDate", DateTime.UtcNow.AddHours(-4).ToBinary());
            UPrefs.Save();
            Game.Restart();
            Assert.Equal("Free!", Game.Text(Panel + "1/Daily/Button/Cost"));
            // The bottom-bar alert reappears once a free pull is available.
            Assert.True(Game.Active("UI/Bottom Bar/Gacha Button/Alert"));
        }

        [Fact]
        public void OwnedPullsAreSpentOneAClickThenThePricesShow()
        {
            Play();
            // Owned premium pulls take the place of the price on basket 3's daily button as "N
            // left".
            Game.Resource(Resource.PREMIUM_PULL).Value = 2;
            Game.Click("UI/Bottom Bar/Gacha Button");
            Assert.Equal("2 left", Game.Text(Panel + "3/Daily/Button/Cost"));
            Game.Click(Panel + "3/Daily/Button");
            Assert.True(Game.Active("Popups/Gacha"));
            Assert.Equal(1, Game.Resource(Resource.PREMIUM_PULL).Value);
            Assert.Equal("1 left", Game.Text(Panel + "3/Daily/Button/Cost"));
            Game.Click(Panel + "3/Daily/Button");
            Assert.Equal(0, Game.Resource(Resource.PREMIUM_PULL).Value);
            // At zero owned pulls the whole Daily group hides and the priced Button 2 shows.
            Assert.False(Game.Active(Panel + "3/Daily"));
            Assert.True(Game.Active(Panel + "3/Button 2"));
        }

        [Theory]
        [InlineData("2/Button 1", Resource.TAIYAKI, Resource.TAIYAKISPENT, Resource.TAIYAKIEARNED, 50)]
        [InlineData("4/Button 2", Resource.BELL, Resource.BELLSSPENT, Resource.BELLSEARNED, 25)]
        public void APullIsBoughtAfterTheConfirmation(string button, short currency, short spent, short earned, int cost)
        {
            Play();
            // 60 covers both costs, 50 Fishies and 25 Bells.
            Game.Resource(currency).Value = 60;
            // The earned total is read before the pull, so any payback can be taken out of the
            // balance check.
            double before = Game.Resource(earned).Value;
            Game.Click("UI/Bottom Bar/Gacha Button");
            Assert.Equal(cost.ToString(), Game.Text(Panel + button + "/Cost"));
            Game.Click(Panel + button);
            // Click asserts the Purchase button is active and interactable; the 11 frames of 0.05
            // s let the confirm dialog reach that state.
            Game.Frames(11);
            Game.Click(Confirm);

            Assert.True(Game.Active("Popups/Gacha"));
            // The pull itself may pay some of the same currency back.
            Assert.Equal(60 - cost + Game.Resource(earned).Value - before, Game.Resource(currency).Value);
            // On a fresh save spent starts at zero, so it equals the one cost paid.
            Assert.Equal(cost, Game.Resource(spent).Value);
            Assert.Equal(1, Game.Resource(Resource.TOTALGACHA).Value);
        }

        [Fact]
        public void APullThePlayerCannotPayForIsRefused()
        {
            Play();
            // 24 is one Bell short of the 25 price.
            Game.Resource(Resource.BELL).Value = 24;
            Game.Click("UI/Bottom Bar/Gacha Button");
            Game.Click(Panel + "4/Button 2");
            Assert.Equal("You need 25 Bells.", Game.Text("Popups/Dialog/Dialog/Message"));
            Assert.False(Game.Active("Popups/Confirm Purchase"));
            Assert.False(Game.Active("Popups/Gacha"));
            // A refused pull changes neither the balance nor the pull count.
            Assert.Equal(24, Game.Resource(Resource.BELL).Value);
            Assert.Equal(0, Game.Resource(Resource.TOTALGACHA).Value);
        }

        [Fact]
        public void EachCurrencyRewardIsGrantedShownAndClaimed()
        {
            Play();
            // The map is read live, so each later assertion sees the current values.
            var r = GameState.CurrentState.ResourceMap;
            double Sum(params short[] ids) => ids.Sum(id => r[id].Value);
            double taiyaki = r[Resource.TAIYAKI].Value, bells = r[Resource.BELL].Value, kash = r[Resource.KASH].Value;
            // Ids 6 to 9 are checked only as one sum, since the reward may land on any of them.
            double tokens = r[Resource.TIMEBLOCK].Value, skips = r[Resource.TIMESKIP].Value, crafts = Sum(6, 7, 8, 9);

            Pull(GachaBasket.Basic, (1, 1), (2, 0), (0, 2));
            Assert.True(Game.Active("Popups/Gacha"));
            // Claim stays hidden until the presents are opened.
            Assert.False(Game.Active(Results + "Baskets/Claim"));
            OpenPresents();
            Assert.Equal(new[] { "30 Fishies!", "5 Cat Bells!", "100 Kash!" }, new[] { Title(1), Title(2), Title(3) });
            Assert.Equal(taiyaki + 30, r[Resource.TAIYAKI].Value);
            Assert.Equal(bells + 5, r[Resource.BELL].Value);
            Assert.Equal(kash + 100, r[Resource.KASH].Value);
            // Kash earned is exactly 100 because the save is fresh.
            Assert.Equal(100, r[Resource.KASHEARNED].Value);
            Game.Click(Results + "Baskets/Claim");
            Assert.False(Game.Active("Popups/Gacha"));

            // Two pulls run back to back without a claim: both grant their rewards, but the titles
            // read afterwards are the second pull's.
            Pull(GachaBasket.Basic, (1, 2), (1, 3), (2, 1));
            Pull(GachaBasket.Basic, (1, 4), (2, 2), (1, 0));
            OpenPresents();
            Assert.Equal(tokens + 1, r[Resource.TIMEBLOCK].Value);
            Assert.Equal(1, r[Resource.HOURGLASS].Value);
            Assert.Equal(1, r[Resource.SUGARBOOST].Value);
            Assert.Equal(1, r[Resource.BOOSTEARNED].Value);
            Assert.Equal(skips + 30, r[Resource.TIMESKIP].Value);
            Assert.Equal(crafts + 15, Sum(6, 7, 8, 9));
            Assert.Equal("10m Time Surge!", Title(1));
            Assert.Equal("1 Kitty Slots!", Title(2));
            Assert.StartsWith("15 ", Title(3));
            // Claim shows once all three presents are open.
            Assert.True(Game.Active(Results + "Baskets/Claim"));
        }

        [Fact]
        public void APullAfterACatsanovaRankWithNoCenterRewardShowsAllThree()
        {
            Play();
            // The level, Kash earned and craft 1's level are set before the Catsanova popup is
            // shown and initialised so its claim button can be pressed.
            Game.Resource(Resource.LEVEL).Value = 4;
            Game.Resource(Resource.KASHEARNED).Value = 20000;
            CraftManager.GetCrafts()[1].Level.Value = 5;
            Game.Send("Popups/Catsanova", "SetActive", true);
            Game.Send("Popups/Catsanova", "Init");
            Game.Click("Popups/Catsanova/Dialog/Claim/Claim Button");
            OpenPresents();
            // The rank-up pull leaves the center present, Gacha Reward 2, hidden.
            Assert.False(Game.Active(Results + "Baskets/Gacha Reward 2"));
            Game.Click(Results + "Baskets/Claim");

            Pull(GachaBasket.Basic, (1, 1), (2, 0), (0, 2));
            OpenPresents();
            // The next ordinary pull shows the center present again, so the hiding does not carry
            // over.
            Assert.True(Game.Active(Results + "Baskets/Gacha Reward 2"));
        }

        [Fact]
        public void AKittyComesNewThenAsADuplicateThatRaisesItsRarity()
        {
            Play();
            // Kitty 6 is the one item (3, 1) unlocks, as the next assertion checks.
            var kitty = Kitties.AllKitties[6];
            Pull(GachaBasket.Premium, (2, 0), (3, 1), (2, 0));
            Assert.Contains((short)6, Kitties.UnlockedKitties);
            // The center present's title is the kitty's localised name.
            Assert.Equal(Localization.GetTextFromToken(kitty.Data.NameToken()), Title(2));
            OpenPresents();
            Game.Click(Results + "Baskets/Claim");
            Assert.False(Game.Active("Popups/Gacha"));

            // The same picks again make kitty 6 a duplicate instead of a new unlock.
            Pull(GachaBasket.Premium, (2, 0), (3, 1), (2, 0));
            Assert.Equal(1, kitty.Duplicates);
            Assert.Equal(Rarity.Supreme, kitty.DuplicateRarity);
            // The duplicate count is saved under "c" + kitty index + "du"; Mochi's, kitty 1, is
            // "c1du".
            Assert.Equal(1, UPrefs.GetInt("c6du", 0));
            Assert.Equal("+1", Game.Text(Results + "Duplicate/Gacha Reward/Duplicates"));
            OpenPresents();
            // The duplicate window waits until Claim, which then swaps the basket view out for it.
            Assert.False(Game.Active(Results + "Duplicate"));
            Game.Click(Results + "Baskets/Claim");
            Assert.False(Game.Active(Results + "Baskets"));
            Assert.True(Game.Active(Results + "Duplicate"));
            Assert.True(Game.Active(Results + "Duplicate/Gacha Reward/Arrows"));

            // The rarity table opened from the duplicate window hides its arrows while open.
            Game.Send("Popups/Kitty Upgrade", "SetActive", true);
            Assert.False(Game.Active(Results + "Duplicate/Gacha Reward/Arrows"));
            // "x16" is checked as the text shown, not worked out here.
            Assert.Equal("x16", Game.Text("Popups/Kitty Upgrade/Dialog/Rarities/Rarity 5/Items/Text 3"));
            Game.Send("Popups/Kitty Upgrade", "SetActive", false);
            Assert.True(Game.Active(Results + "Duplicate/Gacha Reward/Arrows"));

            // Closing the duplicate window closes the whole gacha popup.
            Game.Click(Results + "Duplicate/Dialog/Close");
            Assert.False(Game.Active("Popups/Gacha"));
        }

        [Fact]
        public void TheChancesShowEachSlotsTableForTheBasket()
        {
            Play();
            Game.Click("UI/Bottom Bar/Gacha Button");
            Game.Click(Panel + "4/Info");
            Assert.True(Game.Active("Popups/Gacha Chances"));
            Assert.Equal("Ultimate Basket", Game.Text("Popups/Gacha Chances/Dialog/Title"));
            const string Items = "Popups/Gacha Chances/Dialog/Rolls/Roll 3/Items";
            // Roll 3 of the Ultimate basket lists two entries, whose chances 37.50% and 62.50% add
            // up to 100%.
            Assert.Equal(2, Game.Find(Items).transform.childCount);
            Assert.Equal("37.50%", Game.Text(Items + "/GachaChancePrefab(Clone)/Text"));
            Assert.Equal("20", Game.Text(Items + "/GachaChancePrefab(Clone)/Qty"));
            // The second clone of the prefab is found by the "#2" suffix.
            Assert.Equal("62.50%", Game.Text(Items + "/GachaChancePrefab(Clone)#2/Text"));
        }

        [Fact]
        public void TheInstructionsPageForwardAndBack()
        {
            Play();
            Game.Send("Popups/Gacha Instructions", "SetActive", true);
            const string Dialog = "Popups/Gacha Instructions/Dialog";
            // ShowPage takes a zero-based index, so 0 shows "Page 1".
            Game.Send(Dialog, "ShowPage", 0);
            Assert.True(Game.Active(Dialog + "/Page 1"));
            Assert.False(Game.Component<Button>(Dialog + "/Previous Arrow").interactable);
            // Three Next steps go from page 1 to 4, the last page, where the Next arrow is no
            // longer interactable.
            for (int i = 0; i < 3; i++) Game.Send(Dialog, "Next");
            Assert.True(Game.Active(Dialog + "/Page 4"));
            Assert.False(Game.Component<Button>(Dialog + "/Next Arrow").interactable);
            Game.Send(Dialog, "Prev");
            Assert.True(Game.Active(Dialog + "/Page 3"));
            // Going back also hides the page left behind.
            Assert.False(Game.Active(Dialog + "/Page 4"));
        }

        [Fact]
        public void TheCollectionIsBrowsedByRarityAndAKittySelected()
        {
            Play();
            Game.Send(Collection, "SetActive", true);
            // Sort 0 lists all seven kitties and selects the first, Mochi.
            Game.Send(Collection, "SortBy", 0);
            const string Content = Collection + "/Dialog/Layout/Left Panel/Kitties/Content";
            var content = Game.Find(Content).transform;
            Assert.Equal(7, content.childCount);
            // A fresh save has two of the seven unlocked.
            Assert.Equal("2/7 unlocked", Game.Text(Collection + "/Dialog/Layout/Left Panel/Icon/Unlocked"));
            Assert.Equal("Mochi", Game.Text(Details + "Text"));
            // Ten frames pass before the icons are checked, and every one of the seven must then
            // have a sprite.
            Game.Frames(10);
            Assert.All(Enumerable.Range(0, 7), i => Assert.NotNull(content.GetChild(i).Find("Background/Icon").GetComponent<Image>().sprite));

            // Sort 1 narrows the list to three, and the list is rebuilt, so the second entry is
            // found again by its "#2" name.
            Game.Send(Collection, "SortBy", 1);
            Assert.Equal(3, content.childCount);
            Game.Click(Content + "/CollectionPrefab(Clone)#2");
            Assert.Equal("Biscuit", Game.Text(Details + "Text"));
            Game.Send(Collection, "SortBy", 5);
            Assert.Equal(1, content.childCount);
        }

        [Fact]
        public void RankingUpWithBellsFillsTheDuplicatesToTheNextRarity()
        {
            Play();
            // 10 Bells is more than enough for the first upgrade.
            Game.Resource(Resource.BELL).Value = 10;
            Game.Send(Collection, "SetActive", true);
            Game.Send(Collection, "SortBy", 0);
            // "0/2" shows Mochi needs two duplicates to reach the next rarity.
            Assert.Equal("0/2", Game.Text(Details + "Upgrade/Text"));
            Game.Click(Details + "Upgrade/Purchase");
            Assert.Equal("Upgrade Mochi", Game.Text("Popups/Confirm Purchase/Dialog/Description"));
            Game.Frames(11);
            Game.Click(Confirm);

            var mochi = Kitties.AllKitties[1];
            // The price was 2 Bells, one per missing duplicate; at the next step the text reads
            // "0/15" and the price "15".
            Assert.Equal(8, Game.Resource(Resource.BELL).Value);
            Assert.Equal(2, mochi.Duplicates);
            Assert.Equal(Rarity.Uncommon, mochi.DuplicateRarity);
            Assert.Equal(2, UPrefs.GetInt("c1du", 0));
            Assert.Equal("0/15", Game.Text(Details + "Upgrade/Text"));
            Assert.Equal("15", Game.Text(Details + "Upgrade/Purchase/Text"));
        }

        [Fact]
        public void RemovingAKittyWithProgressWarnsThenClearsIt()
        {
            Play();
            var mochi = Kitties.AllKitties[1].Kitty;
            // A date in progress and a nonzero requirement give Mochi progress, which makes
            // removal warn first.
            mochi.CurrentDate = 2;
            mochi.Requirements[0] = 5;
            Game.Send(Collection, "SetActive", true);
            Game.Send(Collection, "SortBy", 0);
            Game.Send(Collection, "RemoveKitty");
            Assert.True(Game.Active(Collection + "/Swap Warning"));
            // The warning alone leaves the progress untouched.
            Assert.Equal(2, mochi.CurrentDate);

            Game.Click(Collection + "/Swap Warning/Dialog/Buttons/Yes Button");
            Assert.Equal(0, mochi.CurrentDate);
            Assert.All(mochi.Requirements, v => Assert.Equal(0, v));
            // The default of -1 shows the key must have been written as 0, not deleted.
            Assert.Equal(0, UPrefs.GetInt("c1d", -1));
        }

        [Fact]
        public void ARemovedKittyStaysOutOfTheSlotsUntilAddedBack()
        {
            // Six kitties are unlocked and placed in slots in this order.
            Play("1:2:3:4:5:6");
            Game.Send(Collection, "SetActive", true);
            Game.Send(Collection, "SortBy", 0);
            Game.Frames(10);
            Game.Click(Collection + "/Dialog/Layout/Left Panel/Kitties/Content/CollectionPrefab(Clone)#2");
            Game.Send(Collection, "RemoveKitty");
            Assert.False(Kitties.IsKittyActive(2));
            Assert.Equal(5, Game.Find("Kitty Panel/Slots/Viewport/Content").transform.childCount);
            // The removed kitty's place is kept as "null", so the others keep their slot
            // positions.
            Assert.Equal("1:null:3:4:5:6", UPrefs.GetString("ActiveKitties"));

            // Biscuit and Clover love the same craft: out of the slots, she earns no hearts.
            Game.Quit();
            // Written after Quit so the pause's save keeps it and Restart loads it.
            UPrefs.SetInt("C2_LVL", 2);
            UPrefs.Save();
            Game.Restart();
            // Ten seconds of game time let the active kitties earn.
            GameState.CurrentState.ProcessTimeStep(10);
            Assert.False(Kitties.IsKittyActive(2));
            // Kitty 5 earns while kitty 2 is still out after the restart, so the "null" slot
            // persisted.
            Assert.True(Kitties.AllKitties[5].Kitty.Requirements[0] > 1);

            Game.Send(Collection, "SetActive", true);
            Game.Send(Collection, "SortBy", 0);
            Game.Frames(10);
            Game.Click(Collection + "/Dialog/Layout/Left Panel/Kitties/Content/CollectionPrefab(Clone)#2");
            // Removing a kitty that is not in the slots does nothing.
            Game.Component<KittyCollection>(Collection).RemoveKitty();
            Assert.Equal("1:null:3:4:5:6", UPrefs.GetString("ActiveKitties"));
            Game.Send(Collection, "AddKitty");
            // AddKitty puts kitty 2 back in its old second position.
            Assert.Equal("1:2:3:4:5:6", UPrefs.GetString("ActiveKitties"));
            GameState.CurrentState.ProcessTimeStep(10);
            Assert.True(Kitties.AllKitties[2].Kitty.Requirements[0] > 1);
        }

        [Fact]
        public void KittySlotsStayAndANewKittyTakesTheFirstEmptyOne()
        {
            // Four kitties fill the slots.
            Play("1:2:3:4");
            // The kitty reward (3, 1) comes before the slot reward (2, 2) in the picks.
            Pull(GachaBasket.Premium, (2, 0), (3, 1), (2, 2));
            OpenPresents();
            Game.Click(Results + "Baskets/Claim");
            Assert.Contains((short)6, Kitties.UnlockedKitties);
            Assert.False(Kitties.IsKittyActive(6));
            // Kitty 6 ends unlocked but unplaced, and the new slot is saved empty as "null".
            Assert.Equal("1:2:3:4:null", UPrefs.GetString("ActiveKitties"));

            Pull(GachaBasket.Premium, (2, 0), (2, 3), (2, 0));
            OpenPresents();
            Game.Click(Results + "Baskets/Claim");
            // Kitty 5, from (2, 3), takes the empty fifth slot.
            Assert.Equal("1:2:3:4:5", UPrefs.GetString("ActiveKitties"));
            // The slot holds the same Kitty instance the collection does.
            Assert.Same(Kitties.AllKitties[5].Kitty, Kitties.ActiveKitties[4]);
        }

        [Fact]
        public void ThePullRollUpgradesTheBasketAndDrawsFromEachSlotsTable()
        {
            Play();
            // A separate GachaSystem on the same data tests the real roll without the UI.
            var system = new GachaSystem(Data);
            // Seeding Unity's random generator makes the 4000 rolls repeatable.
            UnityEngine.Random.InitState(7);
            var tiers = Enumerable.Range(0, 4000).Select(_ => system.Pull(GachaBasket.Basic)).ToList();
            Assert.Contains(tiers, t => t[0].BasketType == GachaBasket.Uncommon);
            double upgraded = tiers.Count(t => t[0].BasketType != GachaBasket.Basic) / 4000.0;
            // Roughly one basic pull in ten is upgraded; 400 of 4000 would be 0.10.
            Assert.InRange(upgraded, 0.08, 0.12);
            // The first 200 basic pulls plus one Ultimate pull are checked slot by slot.
            foreach (var pull in tiers.Take(200).Append(system.Pull(GachaBasket.Ultimate)))
                for (int i = 0; i < 3; i++)
                {
                    // The rank comes from the ranks table of the basket the slot was upgraded to,
                    // for slot i.
                    int rank = pull[i].BasketType == GachaBasket.Basic ? Data.BasicRanks(i) : pull[i].BasketType == GachaBasket.Uncommon ? Data.UncommonRanks(i) : pull[i].BasketType == GachaBasket.Premium ? Data.PremiumRanks(i) : Data.UltimateRanks(i);
                    // RankReward is indexed at rank - 1.
                    var table = Data.RankReward(rank - 1).Value;
                    // Entries are matched by reward and level rather than by instance.
                    Assert.Contains(Enumerable.Range(0, table.ItemsLength), j => table.Items(j).Value.Reward == pull[i].Reward.Reward && table.Items(j).Value.Level == pull[i].Reward.Level);
                }
            // An Ultimate pull keeps its basket type.
            Assert.Equal(GachaBasket.Ultimate, system.Pull(GachaBasket.Ultimate)[0].BasketType);

            // The legendary kitty reward: the larger value with the data's chance.
            var legendary = new GachaSystem.RolledReward(GachaBasket.Ultimate, Data.RankReward(3).Value.Items(1).Value, false);
            var values = Enumerable.Range(0, 2000).Select(_ => system.GetReward(legendary)).ToList();
            // GetReward gives only the two values, with the larger one 20% to 30% of the time over
            // 2000 draws.
            Assert.All(values, v => Assert.Contains(v, new[] { 2048L, 4096L }));
            Assert.InRange(values.Count(v => v == 4096) / 2000.0, 0.2, 0.3);
        }
    }
}
