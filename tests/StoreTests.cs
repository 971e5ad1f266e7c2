using System.Linq;
using Kongregate;
using UnityEngine.Purchasing;
using Xunit;

namespace ValnoDor.Tests
{
    public class StoreTests
    {
        const string Tabs = "Store Panel/Popup/", Confirm = "Popups/Confirm Purchase/Dialog/";

        static GameState OpenStore(double bells)
        {
            var state = Game.Start();
            Game.Resource(Resource.BELL).Value = bells;
            state.SelectStorePanel();
            Game.Frames(1);
            return state;
        }

        /// <summary>Presses a buy button, waits out the popup's half second and confirms.</summary>
        static void Buy(string slot)
        {
            Game.Click(slot);
            Assert.False(Game.Component<UnityEngine.UI.Button>(Confirm + "Purchase").interactable);
            Game.Frames(11);
            Game.Click(Confirm + "Purchase");
            Assert.False(Game.Active("Popups/Confirm Purchase"));
        }

        static System.Collections.Generic.List<string> Purchases() => ((AnalyticsRecorder)KongregateAPI.GetAPI().Analytics).Purchases;

        [Fact]
        public void TheStoreOpensOnBellsAndSwitchesTabs()
        {
            OpenStore(0);
            Assert.True(Game.Active(Tabs + "Bells Tab"));
            Game.Send("Store Panel", "SelectTab", 3);
            Assert.Equal(new[] { false, false, false, true }, new[] { "Bells", "Bundles", "Taiyaki", "Time" }.Select(t => Game.Active(Tabs + t + " Tab")));
            Assert.Equal("Time Skip", Game.Text(Tabs + "Time Tab/Content/Layout/Panel 1/Small Bundle 1/Title"));
        }

        [Fact]
        public void TaiyakiAndHourglassesAreBoughtWithBellsOnConfirmation()
        {
            OpenStore(100);
            Game.Send("Store Panel", "SelectTab", 2);
            Buy(Tabs + "Taiyaki Tab/Content/Layout/Taiyaki 1");
            Assert.Equal(50, Game.Resource(Resource.TAIYAKI).Value);
            Game.Send("Store Panel", "SelectTab", 3);
            Buy(Tabs + "Time Tab/Content/Layout/Panel 1/Small Bundle 2");
            Assert.Equal(1, Game.Resource(Resource.HOURGLASS).Value);
            Assert.Equal(75, Game.Resource(Resource.BELL).Value);
            Assert.Equal(25, Game.Resource(Resource.BELLSSPENT).Value);
            Assert.Equal("75", UnityEngine.PlayerPrefs.GetString("R_19"));
        }

        [Fact]
        public void ATimeSkipAdvancesTheGameAndTheCativities()
        {
            OpenStore(10);
            Game.Component<Kitties>("Kitty Panel").UnlockedKitties.Add(1);
            var cativities = Game.Component<Cativities>("Cativities");
            cativities.Init();
            var daily = cativities.transform.Find("Dialog/Right Panel/Dialog/Scroll Rect/Content").GetChild(0).GetComponent<DailyCativity>();
            daily.Autofill();
            Assert.NotEmpty(daily.Kitties);
            long points = daily.Points;
            Game.Send("Store Panel", "SelectTab", 3);
            Buy(Tabs + "Time Tab/Content/Layout/Panel 1/Small Bundle 1");
            Assert.Equal(0, Game.Resource(Resource.BELL).Value);
            Assert.True(daily.Points >= points + 3600, "cativity points " + daily.Points);
            Assert.True(Game.Active("Popups/Offline Progress"));
            Assert.Equal("0d 01h 00m", Game.Text("Popups/Offline Progress/Dialog/Progress Container/Progress/Time/Text"));
        }

        [Fact]
        public void AShortBalanceShowsNotEnoughAndChargesNothing()
        {
            OpenStore(9);
            Game.Send("Store Panel", "SelectTab", 2);
            Game.Click(Tabs + "Taiyaki Tab/Content/Layout/Taiyaki 1");
            Assert.False(Game.Active("Popups/Confirm Purchase"));
            Assert.Equal("Not enough", Game.Text("Popups/Dialog/Dialog/Title"));
            Game.Click("Popups/Dialog/Dialog/OK");
            Assert.False(Game.Active("Popups/Dialog"));
            Assert.Equal(9, Game.Resource(Resource.BELL).Value);
            Assert.Equal(0, Game.Resource(Resource.TAIYAKI).Value);
        }

        [Fact]
        public void ClosingTheConfirmationChargesNothing()
        {
            OpenStore(50);
            Game.Send("Store Panel", "SelectTab", 2);
            Game.Click(Tabs + "Taiyaki Tab/Content/Layout/Taiyaki 1");
            Game.Click(Confirm + "Close");
            Assert.False(Game.Active("Popups/Confirm Purchase"));
            Assert.Equal(50, Game.Resource(Resource.BELL).Value);
            Assert.Equal(0, Game.Resource(Resource.TAIYAKI).Value);
        }

        [Fact]
        public void UnpaidRealMoneyItemsGrantNothingAndShowNothing()
        {
            OpenStore(0);
            Game.Click(Tabs + "Bells Tab/Content/Layout/Panel 1/Small Bundle 1");
            Game.Send("Store Panel", "SelectTab", 1);
            Assert.Equal("$4.99", Game.Text(Tabs + "Bundles Tab/Content/Layout/Bundle Purchase/Button Wrapper/Button/Text"));
            Game.Click(Tabs + "Bundles Tab/Content/Layout/Bundle Purchase/Button Wrapper/Button");
            Assert.Equal(new[] { "start com.valnodor.bells_1 x1 {type=Bell}", "start com.valnodor.bundle_starter x1 {type=Bundle}" }, Purchases().TakeLast(2));
            Assert.Equal(0, Game.Resource(Resource.BELL).Value);
            Assert.Equal(0, Game.Resource(Resource.HOURGLASS).Value);
            Assert.False(Game.Active("Popups/Confirm Purchase") || Game.Active("Popups/Dialog"));
        }

        [Fact]
        public void APaidPurchaseWhoseReceiptIsRefusedGrantsNothingAndRestoringGrantsNothing()
        {
            var state = OpenStore(0);
            UnityPurchasing.PayNextPurchase = true;
            Game.Click(Tabs + "Bells Tab/Content/Layout/Panel 1/Small Bundle 2");
            Assert.StartsWith("finish RECEIPT_FAIL ", Purchases().Last());
            state.Store.RestorePurchases();
            Game.Frames(2);
            Assert.Equal(0, Game.Resource(Resource.BELL).Value);
            Assert.Equal(0, Game.Resource(Resource.BELLSBOUGHT).Value);
        }

        [Fact]
        public void TimeBlocksAreBoughtWhenAJobLacksFreeTime()
        {
            var state = Game.Start();
            Game.Resource(Resource.BELL).Value = 5;
            state.PlayTime.Value = 6;
            JobManager.GetJobs()[0].Toggle();
            Game.Frames(1);
            Assert.Equal("2", Game.Text("Popups/Purchase Time Blocks/Dialog/Instant Purchase/Text"));
            Game.Click("Popups/Purchase Time Blocks/Dialog/Instant Purchase");
            Game.Frames(11);
            Game.Click(Confirm + "Purchase");
            Assert.False(Game.Active("Popups/Purchase Time Blocks"));
            Assert.Equal(1, Game.Resource(Resource.TIMEBLOCK).Value);
            Assert.Equal(3, Game.Resource(Resource.BELL).Value);
            Assert.Equal("1/7", Game.Text("UI/Top Bar/Time/Free Time"));
        }
    }
}
