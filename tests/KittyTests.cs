/*
 * Exercises the kitty panel end to end through the scene: tapping, holding and talking for hearts,
 * dates and their payments, outfits, gifts, treats, level-ups, naps and new kitty slots. Each test
 * first calls Returning, which writes the save keys and restarts the game so the panel loads that
 * kitty. The tests then drive the UI with clicks and sent messages and move the clock with Time.
 * Hearts, crafts, treats and dates land in kitty.Requirements slots 0 to 3, and the assertions
 * read those slots back.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace ValnoDor.Tests
{
    public class KittyTests
    {
        /// <summary>
        /// Path prefixes are joined by plain concatenation, so each one must keep its trailing
        /// slash.
        /// </summary>
        const string P = "Kitty Panel/", Bottom = P + "UI/Bottom Dialog/", Dates = P + "UI/Date Progress/";

        /// <summary>A returning player (tutorial done) with the starter kitty at <paramref name="level"/>:
        /// at 3 its next level needs 300 hearts, 5 cranes, 3 bread rolls and 2 picnics.</summary>
        static Kitty Returning(int level = 3, string unlocked = null, int outfits = 0)
        {
            // Start creates the save that the prefs below change; the restart at the end then
            // loads those changed values.
            Game.Start();
            UnityEngine.PlayerPrefs.SetInt("TutorialState", 64);
            // c1l and c1o are the starter kitty's level and unlocked outfit count, read back on
            // the restart.
            UnityEngine.PlayerPrefs.SetInt("c1l", level);
            UnityEngine.PlayerPrefs.SetInt("c1o", outfits);
            // With null the default unlocked and active lists stay as they are; otherwise both get
            // the same list, such as "1:2" for kitties 1 and 2.
            if (unlocked != null)
            {
                UnityEngine.PlayerPrefs.SetString("UnlockedKitties", unlocked);
                UnityEngine.PlayerPrefs.SetString("ActiveKitties", unlocked);
            }
            // The prefs are saved before the restart so the new session reads them.
            UnityEngine.PlayerPrefs.Save();
            Game.Restart();
            return Kitties.CurrentKitty;
        }

        /// <summary>
        /// Advances the game's own clock by the given seconds, then runs one frame so timers and
        /// buttons show the new state.
        /// </summary>
        static void Time(float seconds) { GameState.CurrentState.ProcessTimeStep(seconds); Game.Frames(1); }

        /// <summary>
        /// Sets the kash first so a date's price is checked against a known balance, then opens the
        /// date list and presses that date's Go.
        /// </summary>
        static void GoOnDate(int date, double kash = 1000)
        {
            Game.Resource(Resource.KASH).Value = kash;
            Game.Click(Bottom + "Date Button");
            Game.Click(P + "Dates/Group/Date " + date + "/Go");
        }

        /// <summary>
        /// Reads the Button's interactable flag, which is how these tests see a cooldown or a
        /// missing price.
        /// </summary>
        static bool Interactable(string path) => Game.Component<Button>(path).interactable;

        [Fact]
        public void TappingAndHoldingTheKittyGiveHearts()
        {
            var kitty = Returning();
            Game.Click(P + "Kitty Interaction");
            // 6 + (Catsanova level 0 + 1) + (favourite craft level 0 + 1)
            Assert.Equal(8, kitty.Requirements[0]);
            var hold = Game.Component<ExtendedButton>(P + "Kitty Interaction");
            // Pressing without releasing starts the hold; ten frames of 0.1 s then pass before the
            // release.
            hold.OnPointerDown(new PointerEventData(null));
            Game.Frames(10, 0.1f);
            hold.OnPointerUp(new PointerEventData(null));
            Game.Frames(5, 0.1f);
            // The hold added four more gifts of 8 while it lasted, for 40 in all, and the lifetime
            // heart total grew by the same 40.
            Assert.Equal(8 + 4 * 8, kitty.Requirements[0], 3);
            Assert.Equal(40, Game.Resource(Resource.TOTALHEARTS).Value, 3);
        }

        [Fact]
        public void HeartsStopAtTheRequirementAndASleepingKittyGivesNone()
        {
            var kitty = Returning();
            // Starting 5 short of the 300 needed, the next 8-heart tap is cut to the 5 that fit.
            kitty.Requirements[0] = 295;
            Game.Click(P + "Kitty Interaction");
            Assert.Equal(300, kitty.Requirements[0]);
            // Only the 5 hearts actually given count towards the lifetime total.
            Assert.Equal(5, Game.Resource(Resource.TOTALHEARTS).Value);

            kitty.Requirements[0] = 0;
            // A sleeping kitty gives no hearts, whether held or tapped.
            kitty.Asleep = 3;
            var hold = Game.Component<ExtendedButton>(P + "Kitty Interaction");
            hold.OnPointerDown(new PointerEventData(null));
            Game.Frames(5, 0.1f);
            Game.Click(P + "Kitty Interaction");
            Assert.Equal(0, kitty.Requirements[0]);
            // The five held frames and the click together take Asleep down by only one, from 3 to
            // 2.
            Assert.Equal(2, kitty.Asleep);
        }

        [Fact]
        public void TalkingGivesHeartsThenWaitsForItsCooldown()
        {
            var kitty = Returning();
            Game.Click(Bottom + "Talk Button");
            // One talk at level 3 gives 70 hearts and shows the kitty's first talk line.
            Assert.Equal(50 + 20, kitty.Requirements[0]);
            Assert.Equal(Localization.GetTextFromToken(kitty.Data.Data.TalkToken(1)), Game.Text(P + "Speech Box/Text"));
            Assert.False(Interactable(Bottom + "Talk Button"));
            // The button is still disabled after 14 s and enabled by 16 s, so the cooldown ends
            // between the two.
            Time(14);
            Assert.False(Interactable(Bottom + "Talk Button"));
            Time(2);
            Assert.True(Interactable(Bottom + "Talk Button"));
        }

        [Fact]
        public void ChoosingAKittyInTheSlotsShowsIt()
        {
            Returning(unlocked: "1:2");
            // The slot list has one clone per unlocked kitty, numbered from #1; #2 is the second
            // id in "1:2".
            Game.Click(P + "Slots/Viewport/Content/KittyPrefab(Clone)#2/Icon");
            Assert.Equal(2, Kitties.CurrentKitty.Data.Id);
            Assert.Equal("Biscuit", Game.Text(P + "UI/Top Dialog/Name"));
            // The top dialog shows one more than the stored level, so a kitty at level 0 reads LVL
            // 1.
            Assert.Equal("<sprite index=1> LVL 1", Game.Text(P + "UI/Top Dialog/Level"));
        }

        [Fact]
        public void ADateIsChosenRunsAndCompletes()
        {
            var kitty = Returning();
            // Date 1 costs 10 kash and takes one unit of play time while it runs.
            GoOnDate(1, 100);
            Assert.Equal(1, kitty.CurrentDate);
            Assert.Equal(90, Game.Resource(Resource.KASH).Value);
            Assert.False(Game.Active(P + "Dates"));
            Assert.Equal(1, GameState.CurrentState.PlayTime.Value);
            // The status counts finished dates against the 2 picnics that level 3 needs.
            Assert.Equal("0/2", Game.Text(Dates + "Requirement Status"));
            Assert.False(Interactable(Dates + "Complete Button"));

            // 31 s is enough for date 1 to finish, after which it can be completed.
            Time(31);
            Assert.Equal("Done!", Game.Text(Dates + "Progress Bar/Time Remaining"));
            Assert.True(Interactable(Dates + "Complete Button"));
            Game.Send("Kitty Panel", "CompleteDate");
            Assert.Equal(0, kitty.CurrentDate);
            // Completing date 1 adds one picnic in slot 3 and 20 hearts, frees the play time and
            // brings the requirements list back.
            Assert.Equal(1, kitty.Requirements[3]);
            Assert.Equal(20, kitty.Requirements[0]);
            Assert.Equal(1, Game.Resource(Resource.TOTALDATES).Value);
            Assert.True(Game.Active(Bottom + "Requirements"));
            Assert.Equal(0, GameState.CurrentState.PlayTime.Value);
        }

        [Fact]
        public void GoAgainPaysAndRestartsTheDate()
        {
            var kitty = Returning();
            GoOnDate(1, 100);
            Time(31);
            Assert.True(Interactable(Dates + "Go Again Button"));
            Game.Send("Kitty Panel", "RestartDate");
            // Both payments count as spent: 10 for the date and 10 for going again make 20,
            // leaving 80 of 100.
            Assert.Equal(80, Game.Resource(Resource.KASH).Value);
            Assert.Equal(20, Game.Resource(Resource.KASHSPENT).Value);
            // Going again banks the finished date as a picnic and starts the same date again with
            // a full cooldown.
            Assert.Equal(1, kitty.Requirements[3]);
            Assert.Equal(1, kitty.CurrentDate);
            Assert.True(kitty.DateCooldown.Value > 29);
        }

        [Fact]
        public void TaiyakiCompletesARunningDate()
        {
            var kitty = Returning();
            Game.Resource(Resource.TAIYAKI).Value = 20;
            GoOnDate(2);
            // The button shows the taiyaki price of finishing date 2 at once: 1.
            Assert.Equal("1", Game.Text(Dates + "Taiyaki Button/Text"));
            Game.Send("Kitty Panel", "TaiyakiCompleteDate");
            // Twelve frames let the confirm popup open before its Purchase is pressed.
            Game.Frames(12, 0.1f);
            Game.Click("Popups/Confirm Purchase/Dialog/Purchase");
            Assert.Equal(19, Game.Resource(Resource.TAIYAKI).Value);
            // Paying 1 of the 20 taiyaki sets the cooldown to zero, so the date can be completed
            // and the taiyaki button hides.
            Assert.Equal(0, kitty.DateCooldown.Value);
            Assert.True(Interactable(Dates + "Complete Button"));
            Assert.False(Game.Active(Dates + "Taiyaki Button"));
        }

        [Fact]
        public void AutoRunPaysForTheNeededDatesAndRunsThem()
        {
            var kitty = Returning();
            GoOnDate(1, 100);
            Assert.True(Game.Active(Dates + "Auto Run Button"));
            // Auto run pays in advance for the dates still needed: with 2 picnics needed and one
            // date running, it charges 10 more, taking 90 to 80.
            Game.Send("Kitty Panel", "AutoRunDate");
            Assert.Equal("Auto Run Dates", Game.Text("Popups/Confirm Purchase/Dialog/Description"));
            Game.Frames(12, 0.1f);
            Game.Click("Popups/Confirm Purchase/Dialog/Purchase");
            Assert.Equal(80, Game.Resource(Resource.KASH).Value);
            Assert.True(kitty.AutoRunDate);
            Assert.False(Interactable(Dates + "Auto Run Button"));

            // After the first 31 s the finished date is banked and a new one starts without any
            // click.
            Time(31);
            Assert.Equal(1, kitty.Requirements[3]);
            Assert.Equal(1, kitty.CurrentDate);
            // After the second run auto run switches itself off and leaves the last date waiting
            // to be completed, with no further charge.
            Time(31);
            Assert.False(kitty.AutoRunDate);
            Assert.True(Interactable(Dates + "Complete Button"));
            Assert.Equal(80, Game.Resource(Resource.KASH).Value);
        }

        [Fact]
        public void CancellingADateAsksFirst()
        {
            var kitty = Returning();
            GoOnDate(1, 100);
            // Cancelling asks first; the dialog's Cancel keeps the date running.
            Game.Send("Kitty Panel", "CancelDate");
            Assert.Equal(Localization.GetTextFromToken("DateCancel_Body"), Game.Text("Popups/Dialog/Dialog/Message"));
            Game.Click("Popups/Dialog/Dialog/Cancel");
            Assert.Equal(1, kitty.CurrentDate);

            Game.Send("Kitty Panel", "CancelDate");
            // OK ends the date, but the 10 kash already paid is not returned.
            Game.Click("Popups/Dialog/Dialog/OK");
            Assert.Equal(0, kitty.CurrentDate);
            Assert.True(Game.Active(Bottom + "Requirements"));
            Assert.Equal(90, Game.Resource(Resource.KASH).Value);
        }

        [Fact]
        public void ADateNeedsItsKashAndFreeTime()
        {
            var kitty = Returning();
            // With 5 kash the 10-kash date does not start, and nothing is taken.
            GoOnDate(1, 5);
            Assert.Equal(0, kitty.CurrentDate);
            Assert.Equal(5, Game.Resource(Resource.KASH).Value);

            // Job time of 5 leaves no free time for date 3, so the time-block shop opens instead
            // and the kash is not touched.
            GameState.CurrentState.JobTime.Value = 5;
            Game.Resource(Resource.KASH).Value = 5000;
            Game.Click(P + "Dates/Group/Date 3/Go");
            Assert.Equal(0, kitty.CurrentDate);
            Assert.True(Game.Active("Popups/Purchase Time Blocks"));
            Assert.Equal(5000, Game.Resource(Resource.KASH).Value);
        }

        [Fact]
        public void GoAgainAndTaiyakiAreRefusedWithoutFunds()
        {
            var kitty = Returning();
            // 10 kash pays for exactly one date, leaving nothing for Go Again.
            GoOnDate(1, 10);
            Time(31);
            Assert.False(Interactable(Dates + "Go Again Button"));
            // Sending the message anyway, past the disabled button, changes neither the picnic
            // count nor the cooldown.
            Game.Send("Kitty Panel", "RestartDate");
            Assert.Equal(0, kitty.Requirements[3]);
            Assert.Equal(0, kitty.DateCooldown.Value);

            Game.Send("Kitty Panel", "CompleteDate");
            GoOnDate(2);
            // With no taiyaki the instant finish opens the not-enough dialog and leaves date 2's
            // cooldown of over 100 s running.
            Game.Send("Kitty Panel", "TaiyakiCompleteDate");
            Assert.Equal("Not enough", Game.Text("Popups/Dialog/Dialog/Title"));
            Assert.True(kitty.DateCooldown.Value > 100);
        }

        [Fact]
        public void ARunningDateComesBackWithTheSavedGame()
        {
            Returning();
            GoOnDate(1, 100);
            // A running date is kept through quit and restart, and the progress bar shows it
            // again.
            Game.Quit();
            Game.Restart();
            Assert.Equal(1, Kitties.CurrentKitty.CurrentDate);
            Assert.True(Game.Active(Dates + "Progress Bar"));
        }

        [Fact]
        public void AnOutfitIsWornAndKept()
        {
            var kitty = Returning(outfits: 3);
            // With 3 outfits unlocked, Outfit 2 is chosen; two frames pass before its bundle is
            // checked.
            Game.Click(P + "UI/Top Dialog/Outfits/Outfit 2");
            Game.Frames(2);
            Assert.Equal("outfit_0002", kitty.Data.OutfitBundle.name);
            // The choice is saved under c1s, and the chosen icon is fully opaque while the others
            // are at half alpha.
            Assert.Equal(2, UnityEngine.PlayerPrefs.GetInt("c1s"));
            Assert.Equal(1f, Game.Component<Image>(P + "UI/Top Dialog/Outfits/Outfit 2").color.a);
            Assert.Equal(0.5f, Game.Component<Image>(P + "UI/Top Dialog/Outfits/Default").color.a);

            Game.Click(P + "UI/Top Dialog/Outfits/Default");
            Game.Frames(2);
            // Choosing Default sets the selection back to 0 and drops the loaded bundle.
            Assert.Equal(0, kitty.Data.SelectedOutfit);
            Assert.Null(kitty.Data.OutfitBundle);
        }

        [Fact]
        public void ALockedOutfitCannotBeChosen()
        {
            Returning(outfits: 1);
            // With one unlocked outfit only Outfit 1 can be pressed.
            Assert.True(Interactable(P + "UI/Top Dialog/Outfits/Outfit 1"));
            Assert.False(Interactable(P + "UI/Top Dialog/Outfits/Outfit 2"));
        }

        [Fact]
        public void ACraftGivenCountsForTheKitty()
        {
            var kitty = Returning();
            // Resource 6 is the first gift in the list; all 3 held are given in a single craft.
            Game.Resource(6).Value = 3;
            Game.Click(Bottom + "Craft Button");
            Game.Click(P + "Gifts Scroll Rect/Scroll View/Content/ItemPrefab(Clone)#1");
            Game.Click("Popups/Confirm Craft/Dialog/Buttons/Buy");
            Assert.Equal(0, Game.Resource(6).Value);
            // Slot 1 counts the 3 gifts given, and the gift list closes afterwards.
            Assert.Equal(3, kitty.Requirements[1]);
            // 3 favourite cranes give 3 x 5 x 22 hearts, capped at the 300 needed
            Assert.Equal(300, kitty.Requirements[0]);
            Assert.False(Game.Active(P + "Gifts Scroll Rect"));
        }

        [Fact]
        public void ATreatBoughtIsGivenToTheKitty()
        {
            var kitty = Returning();
            Game.Resource(Resource.KASH).Value = 1000;
            Game.Click(Bottom + "Treat Button");
            Game.Click("Popups/Treat Shop/Dialog/Shop Scroll Rect/Content/ItemPurchasePrefab(Clone)#1");
            Game.Click("Popups/Treat Shop/Dialog/Purchase/Dialog/Buttons/Buy");
            // The first treat costs 30 of the 1000 kash and counts 3 in slot 2; the kitty answers
            // with its Great gift line.
            Assert.Equal(3, kitty.Requirements[2]);
            Assert.Equal(970, Game.Resource(Resource.KASH).Value);
            Assert.Equal(Localization.GetTextFromToken(kitty.Data.Data.GiftToken(SuccessRating.Great)), Game.Text(P + "Speech Box/Text"));
        }

        [Fact]
        public void FilledRequirementsLevelTheKittyUpWithAReward()
        {
            // At level 2 the next level needs one picnic.
            var kitty = Returning(2);
            Assert.False(Game.Active(Bottom + "Level Up"));
            GoOnDate(1);
            Time(31);
            Game.Send("Kitty Panel", "CompleteDate");
            // One completed date fills the single picnic that level 2 needs, which shows the Level
            // Up button.
            Assert.True(Game.Active(Bottom + "Level Up"));

            Game.Send("Kitty Panel", "LevelUp");
            // Levelling up to 3 clears all four requirement slots and pays 1 taiyaki and 1 pending
            // sugar.
            Assert.Equal(3, kitty.Level);
            Assert.Equal(new double[4], kitty.Requirements);
            Assert.Equal(1, Game.Resource(Resource.TAIYAKI).Value);
            Assert.Equal(1, Game.Resource(Resource.PENDING_SUGAR).Value);
            // Displayed levels are one more than the stored level, so level 3 reads as level 4.
            Assert.Equal("Mochi reached level 4!", Game.Text(P + "Level Earnings/Dialog/Title"));
            Assert.Equal("<sprite index=1> LVL 4", Game.Text(P + "UI/Top Dialog/Level"));
            Assert.False(Game.Active(Bottom + "Level Up"));
            Game.Click(P + "Level Earnings/Dialog/Thanks");
            Assert.False(Game.Active(P + "Level Earnings"));
        }

        [Fact]
        public void AKittyAtMaxLevelLevelsNoFurther()
        {
            var kitty = Returning(10);
            // At level 10 the label reads Max LVL and the Max Level panel replaces the
            // requirements.
            Assert.Equal("<sprite index=1> Max LVL", Game.Text(P + "UI/Top Dialog/Level"));
            Assert.True(Game.Active(Bottom + "Max Level"));
            // LevelUp at the maximum changes neither the level nor the taiyaki.
            Game.Send("Kitty Panel", "LevelUp");
            Assert.Equal(10, kitty.Level);
            Assert.Equal(0, Game.Resource(Resource.TAIYAKI).Value);
        }

        [Fact]
        public void ANapPutsTheKittyToSleepAndTapsWakeIt()
        {
            var kitty = Returning();
            // Rank 5 and 100 pending sugar let the nap start from the prestige panel; sixty frames
            // of 0.1 s cover the nap popup.
            Game.Resource(Resource.LEVEL).Value = 5;
            Game.Resource(Resource.PENDING_SUGAR).Value = 100;
            Game.Click("UI/Bottom Bar/Prestige Button");
            Game.Click("Prestige Panel/Information/Interior/Start Container/Start");
            Game.Frames(60, 0.1f);
            Game.Click("UI/Bottom Bar/Kitty Button");
            // After the nap the kitty is back at level 0 and asleep for 2 to 8 taps, with talking
            // disabled.
            Assert.InRange(kitty.Asleep, 2, 8);
            Assert.Equal(0, kitty.Level);
            Assert.True(Game.Active(P + "Cat/Sleep Icon 1"));
            Assert.False(Interactable(Bottom + "Talk Button"));

            while (kitty.Asleep > 1) Game.Click(P + "Kitty Interaction");
            Assert.True(Game.Active(P + "Cat/Sleep Icon 1"));
            Game.Click(P + "Kitty Interaction");
            // The last tap wakes the kitty, which hides the icon and enables talking again.
            Assert.Equal(0, kitty.Asleep);
            Assert.False(Game.Active(P + "Cat/Sleep Icon 1"));
            Assert.True(Interactable(Bottom + "Talk Button"));
        }

        [Fact]
        public void ANewKittyUnlockedGetsASlot()
        {
            Returning();
            Game.Send("Popups/Catsanova", "SetActive", true);
            // Claiming the first Catsanova rank unlocks kitty 2, which joins the saved list as
            // "1:2" and gets a slot.
            Game.Click("Popups/Catsanova/Dialog/Claim/Claim Button");
            Assert.Equal(2, Game.Resource(Resource.TOTALKITTIES).Value);
            Assert.Equal("1:2", UnityEngine.PlayerPrefs.GetString("UnlockedKitties"));
            Game.Click(P + "Slots/Viewport/Content/KittyPrefab(Clone)#2/Icon");
            Assert.Equal(2, Kitties.CurrentKitty.Data.Id);
        }
    }
}
