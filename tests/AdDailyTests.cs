/*
 * Drives the running game through its ad panel, daily reward, offline progress and time jumper
 * popups by scene path, and checks resources, labels and saved preferences after each step. Each
 * test begins a session with Game.Start. RestartLater quits, moves one saved UTC date into the
 * past and restarts, so time away is simulated by editing preferences rather than by waiting.
 * WatchAd pairs a slot's watch click with the reward's claim click. In these tests a watch click
 * shows the no-ad popup and still grants the reward.
 */
using System;
using Xunit;

namespace ValnoDor.Tests
{
    public class AdDailyTests
    {
        /// <summary>
        /// Path prefixes into the scene hierarchy; the ad slots are children named "Ad 1" to "Ad 3"
        /// under Ads.
        /// </summary>
        const string Ads = "Popups/Adwatch/Dialog/Ads/";
        const string Claim = "Popups/Adwatch/Reward/Reward/Claim Button";
        const string Offline = "Popups/Offline Progress/Dialog/";
        const string Jumpers = "Popups/Time Jumpers";

        /// <summary>
        /// The tests read resources only after both clicks, so one call is one fully claimed ad.
        /// </summary>
        static void WatchAd(int ad)
        {
            Game.Click(Ads + "Ad " + ad + "/Watch Button");
            Game.Click(Claim);
        }

        /// <summary>Quits, moves a saved date <paramref name="back"/> into the past, and starts again.</summary>
        static void RestartLater(string key, TimeSpan back)
        {
            // The edit sits between Quit and Restart, so the next session loads the shifted date.
            Game.Quit();
            // ToBinary packs the DateTime, its kind included, into one long; a back of one hour
            // gives the binary form of now minus one hour.
            long date = DateTime.UtcNow.Subtract(back).ToBinary();
            // GameStateDate is stored as a decimal string, while the other date keys are stored as
            // longs, so each key gets the form it is kept in.
            if (key == "GameStateDate") PlayerPrefs.SetString(key, date.ToString()); else PlayerPrefs.SetLong(key, date);
            // UnityEngine.PlayerPrefs.Save writes the pending preferences to disk before the new
            // session reads them.
            UnityEngine.PlayerPrefs.Save();
            Game.Restart();
        }

        /// <summary>
        /// A button can be active yet not interactable; the tests use this flag to mean the button
        /// can be pressed now.
        /// </summary>
        static bool Interactable(string path) => Game.Component<UnityEngine.UI.Button>(path).interactable;

        [Fact]
        public void TheThreeAdsGrantTheBoostTaiyakiAndABasketWithNoAdNetwork()
        {
            var state = Game.Start();
            // The ad panel is opened by activating its object directly, not through a menu button.
            Game.Send("Popups/Adwatch", "SetActive", true);
            Assert.Equal("No boost active", Game.Text(Ads + "Ad 1/Timer/Text"));

            Game.Click(Ads + "Ad 1/Watch Button");
            Assert.True(Game.Active("Popups/No Ad Available"));
            Assert.Equal("Speed Boost", Game.Text("Popups/Adwatch/Reward/Reward/Title/Text"));
            Game.Click(Claim);
            // Claiming Ad 1 sets the time multiplier to 2, and the timer then reads just under
            // four hours.
            Assert.Equal(2, state.TimeMultiplier);
            Assert.StartsWith("Boost active: 3:59:", Game.Text(Ads + "Ad 1/Timer/Text"));

            // The test accepts any Taiyaki gain from 5 to 25, so the gain is measured as a
            // difference, and the message must quote that exact amount.
            double taiyaki = Game.Resource(Resource.TAIYAKI).Value;
            WatchAd(2);
            double got = Game.Resource(Resource.TAIYAKI).Value - taiyaki;
            Assert.InRange(got, 5, 25);
            Assert.Equal($"You got {got} Taiyaki!", Game.Text("Popups/Dialog/Dialog/Message"));

            // Ad 3 opens the gacha popup while the ad dialog stays open. Both watched slots then
            // show a cooldown just under four hours and cannot be pressed.
            WatchAd(3);
            Assert.True(Game.Active("Popups/Gacha"));
            Assert.True(Game.Active("Popups/Adwatch/Dialog"));
            foreach (var ad in new[] { "Ad 2", "Ad 3" })
            {
                Assert.False(Interactable(Ads + ad + "/Watch Button"));
                Assert.StartsWith("Next video in 3:59:", Game.Text(Ads + ad + "/Next Ad/Text"));
            }
        }

        [Fact]
        public void AdCooldownsAreSavedAndEndAfterFourHours()
        {
            Game.Start();
            Game.Send("Popups/Adwatch", "SetActive", true);
            WatchAd(2);
            WatchAd(3);
            // Only the AD_TAIYAKI date moves back, by 4.01 hours, just past four. Ad 2 becomes
            // ready while ad 3, whose date was not moved, stays locked, so each slot keeps its own
            // saved cooldown.
            RestartLater("AD_TAIYAKI", TimeSpan.FromHours(4.01));
            Game.Send("Popups/Adwatch", "SetActive", true);
            Assert.True(Interactable(Ads + "Ad 2/Watch Button"));
            Assert.Equal("Ready to watch!", Game.Text(Ads + "Ad 2/Next Ad/Text"));
            Assert.False(Interactable(Ads + "Ad 3/Watch Button"));
        }

        [Fact]
        public void TheBoostStacksFourHoursAClaimUpToADay()
        {
            Game.Start();
            Game.Send("Popups/Adwatch", "SetActive", true);
            int claims = 0;
            // The cap of 10 bounds the loop if the button never turns off. Six claims at 4 h each
            // make 24 h, shown as 23:59 once the first second has passed.
            while (Interactable(Ads + "Ad 1/Watch Button") && claims < 10)
            {
                WatchAd(1);
                claims++;
            }
            Assert.Equal(6, claims);
            Assert.StartsWith("Boost active: 23:59:", Game.Text(Ads + "Ad 1/Timer/Text"));
            Assert.StartsWith("Next video in 3:59:", Game.Text(Ads + "Ad 1/Next Ad/Text"));
        }

        [Fact]
        public void TheDailyRewardIsClaimedDayByDayThroughTheWeek()
        {
            Game.Start();
            Game.Quit();
            Game.Restart();   // the first session offers nothing; the next one offers day 1
            // The current day's claim button pulses in x and y only.
            Assert.Equal(1f, Game.Find("Popups/Daily Reward/Dialog/Rewards/Day 1/Claim").transform.localScale.z);
            // The columns are Taiyaki, hourglass, bell and the resource with id 3, in the same
            // order as the expected gains below.
            var before = new[] { Resource.TAIYAKI, Resource.HOURGLASS, Resource.BELL, (short)3 };
            // Eight days: day 8 shows the Day 1 cell again, so the streak starts over after the
            // seventh claim.
            for (int day = 1; day <= 8; day++)
            {
                // Each later day moves DailyDate back by exactly one day, so the next start sees a
                // claim on consecutive days.
                if (day > 1) RestartLater("DailyDate", TimeSpan.FromDays(1));
                int shown = day == 8 ? 1 : day;
                // Day 7 has its own Last Day cell outside the Rewards grid.
                string cell = shown == 7 ? "Popups/Daily Reward/Dialog/Last Day" : "Popups/Daily Reward/Dialog/Rewards/Day " + shown;
                Assert.True(Game.Active("Popups/Daily Reward"), "no panel on day " + day);
                var values = Array.ConvertAll(before, id => Game.Resource(id).Value);
                Game.Click(cell + "/Claim");
                var gained = Array.ConvertAll(before, id => Game.Resource(id).Value);
                // gained is reused: the after-values minus the before-values give each resource's
                // change.
                for (int i = 0; i < values.Length; i++) gained[i] -= values[i];
                switch (shown)
                {
                    case 1: Assert.Equal(new double[] { 25, 0, 0, 0 }, gained); break;
                    case 2: Assert.Equal(new double[] { 0, 4, 0, 0 }, gained); break;
                    case 4: Assert.Equal(new double[] { 0, 0, 5, 0 }, gained); break;
                    case 5: Assert.Equal(new double[] { 75, 0, 0, 0 }, gained); break;
                    case 6: Assert.Equal(new double[] { 0, 0, 0, 1 }, gained); break;
                    // Days 3 and 7 grant none of the listed resources; the gacha popup opens
                    // instead, and the daily panel closes.
                    default: Assert.True(Game.Active("Popups/Gacha")); Assert.False(Game.Active("Popups/Daily Reward")); break;
                }
                if (shown != 3 && shown != 7) Assert.True(Game.Active("Popups/Item Added"));
                // DailyClaim holds the index of the cell just claimed, so after day 8 it is back
                // to 1.
                Assert.Equal(shown, PlayerPrefs.GetInt("DailyClaim", 0));
            }
        }

        [Fact]
        public void AMissedDayRestartsTheStreakAndADayIsClaimedOnce()
        {
            Game.Start();
            Game.Quit();
            // A saved streak of 4 whose last claim is two days old. The gap must bring the offer
            // back to Day 1, with Day 2 neither checked nor claimable.
            PlayerPrefs.SetInt("DailyClaim", 4);
            UnityEngine.PlayerPrefs.Save();
            RestartLater("DailyDate", TimeSpan.FromDays(2));
            Assert.True(Interactable("Popups/Daily Reward/Dialog/Rewards/Day 1/Claim"));
            Assert.False(Game.Active("Popups/Daily Reward/Dialog/Rewards/Day 2/Checkbox"));
            Assert.False(Interactable("Popups/Daily Reward/Dialog/Rewards/Day 2/Claim"));
            Game.Click("Popups/Daily Reward/Dialog/Rewards/Day 1/Claim");
            Assert.Equal(1, PlayerPrefs.GetInt("DailyClaim", 0));
            // The claimed day shows its checkbox; its button is gone, so it pays no second time.
            Assert.True(Game.Active("Popups/Daily Reward/Dialog/Rewards/Day 1/Checkbox"));
            Assert.False(Game.Active("Popups/Daily Reward/Dialog/Rewards/Day 1/Claim"));

            // Claimed today: the next start offers nothing.
            RestartLater("DailyDate", TimeSpan.Zero);
            Assert.False(Game.Active("Popups/Daily Reward"));
        }

        [Fact]
        public void OfflineProgressCountsTheBoostedTimeTwiceAndTheAdGrantsItAgain()
        {
            Game.Start();
            // Starts the first job so that time away earns Kash; the next test shows that with no
            // gain, no popup appears.
            JobManager.GetJobs()[0].Toggle();
            Game.Send("Popups/Adwatch", "SetActive", true);
            WatchAd(1);
            double kash = Game.Resource(Resource.KASH).Value;
            // One hour away with the boost active is shown as two hours, because the boosted time
            // is counted twice.
            RestartLater("GameStateDate", TimeSpan.FromHours(1));
            Assert.True(Game.Active("Popups/Offline Progress"));
            Assert.Equal("0d 02h 00m", Game.Text(Offline + "Progress Container/Progress/Time/Text"));
            double offline = Game.Resource(Resource.KASH).Value - kash;
            Assert.True(offline > 0);

            // The ad grants the offline gain a second time, within 10% of the first payout. The
            // button is then disabled, so the bonus can be taken only once.
            Game.Click(Offline + "Buttons/Watch Ad");
            Assert.True(Game.Active("Popups/No Ad Available"));
            Assert.Equal("Bonus time!", Game.Text(Offline + "Title Container/Title/Title"));
            Assert.Equal("0d 02h 00m", Game.Text(Offline + "Progress Container/Progress/Time/Text"));
            Assert.InRange(Game.Resource(Resource.KASH).Value - kash - offline, offline * 0.9, offline * 1.1);
            Assert.False(Interactable(Offline + "Buttons/Watch Ad"));
            Game.Click(Offline + "Buttons/Continue");
            Assert.False(Game.Active("Popups/Offline Progress"));
        }

        [Fact]
        public void OfflineTimeIsCappedAtThreeDaysAndNoGainShowsNoPopup()
        {
            Game.Start();
            // No job is running yet, so one hour away earns nothing and the offline popup stays
            // hidden.
            RestartLater("GameStateDate", TimeSpan.FromHours(1));
            Assert.False(Game.Active("Popups/Offline Progress"));

            JobManager.GetJobs()[0].Toggle();
            // Five days away is past the cap: the label reads "3 days or more", and after the ad
            // the bonus time shows exactly 3d 00h 00m.
            RestartLater("GameStateDate", TimeSpan.FromDays(5));
            Assert.Equal("3 days or more", Game.Text(Offline + "Progress Container/Progress/Time/Text"));
            Game.Click(Offline + "Buttons/Watch Ad");
            Assert.Equal("3d 00h 00m", Game.Text(Offline + "Progress Container/Progress/Time/Text"));
        }

        [Fact]
        public void OneHourGlassJumpsAQuarterOfAnHour()
        {
            Game.Start();
            Game.Resource(Resource.HOURGLASS).Value = 1;
            // After the count is set directly, Init and one frame are needed before the dialog's
            // label shows 1.
            Game.Component<TimeJumpers>(Jumpers).Init();
            Game.Frames(1);
            Assert.Equal("Hourglasses: 1", Game.Text(Jumpers + "/Dialog/Count"));
            Game.Click(Jumpers + "/Dialog/Use Button");
            Assert.Equal(0, Game.Resource(Resource.HOURGLASS).Value);
            Assert.False(Interactable(Jumpers + "/Dialog/Use Button"));
            // Sixty frames let the jump finish before the offline popup is checked; one hourglass
            // is worth 15 minutes.
            Game.Frames(60);
            Assert.True(Game.Active("Popups/Offline Progress"));
            Assert.Equal("Time skip!", Game.Text(Offline + "Title Container/Title/Title"));
            Assert.Equal("0d 00h 15m", Game.Text(Offline + "Progress Container/Progress/Time/Text"));

            // Use again while the jump still animates takes no second hourglass.
            Game.Click(Offline + "Buttons/Continue");
            Game.Resource(Resource.HOURGLASS).Value = 2;
            Game.Click(Jumpers + "/Dialog/Use Button");
            // The second click comes while the first jump is still running, so only one of the two
            // hourglasses is spent and the skip stays at 15 minutes.
            Game.Click(Jumpers + "/Dialog/Use Button");
            Game.Frames(60);
            Assert.Equal(1, Game.Resource(Resource.HOURGLASS).Value);
            Assert.Equal("0d 00h 15m", Game.Text(Offline + "Progress Container/Progress/Time/Text"));
        }

        [Fact]
        public void SeveralHourGlassesJumpTogetherWithinTheBalance()
        {
            Game.Start();
            Game.Resource(Resource.HOURGLASS).Value = 3;
            Game.Component<TimeJumpers>(Jumpers).Init();
            Game.Frames(1);
            // Four increments stop at 3, the balance held at that moment.
            for (int i = 0; i < 4; i++) Game.Click(Jumpers + "/Dialog/Increment");
            Assert.Equal("3", Game.Text(Jumpers + "/Dialog/Count Box/Text"));
            // A balance of 2, below the selected 3, disables Use until the count is lowered.
            Game.Resource(Resource.HOURGLASS).Value = 2;
            Assert.False(Interactable(Jumpers + "/Dialog/Use Button"));
            // Decrement selects 2, so the jump is 2 × 15 = 30 minutes, both hourglasses are spent
            // and the count box goes back to 1.
            Game.Click(Jumpers + "/Dialog/Decrement");
            Game.Click(Jumpers + "/Dialog/Use Button");
            Game.Frames(60);
            Assert.Equal("0d 00h 30m", Game.Text(Offline + "Progress Container/Progress/Time/Text"));
            Assert.Equal(0, Game.Resource(Resource.HOURGLASS).Value);
            Assert.Equal("1", Game.Text(Jumpers + "/Dialog/Count Box/Text"));
        }
    }
}
