/*
 * Walks through the first-run tutorial, the panel unlocks and one-off walkthroughs, then the
 * settings, sound, language, reset, support ticket and news features. StartAt builds a saved game
 * at a chosen tutorial step and restarts it, and Pass moves the game clock in ten-second steps
 * until a condition holds. The tutorial test must run its steps in this exact order, because each
 * click or Next only works at the step the tutorial has reached. Settings are checked across Quit
 * and Restart to show what the prefs keep.
 */
using System;
using System.Linq;
using ObdaRo;
using TMPro;
using UnityEngine.UI;
using Xunit;
using UPrefs = UnityEngine.PlayerPrefs;

namespace ValnoDor.Tests
{
    public class SettingsTutorialTests
    {
        /// <summary>
        /// The tutorial dialog's text and its Next button, used by every step check.
        /// </summary>
        const string Dialog = "Popups/Tutorial/Dialog/Text", NextButton = "Popups/Tutorial/Dialog/Next Button";

        static void Next() => Game.Click(NextButton);

        /// <summary>The game's clock for things measured by the wall clock.</summary>
        static void Pass(int seconds, Func<bool> until)
        {
            // Runs seconds/10 steps of 10 s each, stopping early once until returns true;
            // Pass(1000, ...) takes at most 100 steps, and anything under 10 s runs none.
            for (int i = 0; i < seconds / 10 && !until(); i++) { GameState.CurrentState.ProcessTimeStep(10); Game.Frames(1); }
        }

        /// <summary>Unity runs the scene-wired call of the Level Up button, then the code's listeners.</summary>
        static void LevelUp()
        {
            Game.Click("Kitty Panel/UI/Bottom Dialog/Level Up/Level Up");
            Game.Send("Kitty Panel", "LevelUp");
            // Thanks closes the level earnings dialog that the level-up opened.
            Game.Click("Kitty Panel/Level Earnings/Dialog/Thanks");
        }

        static void OpenBasket()
        {
            // Frame counts give the roll and the opening time to play; only the reward slots shown
            // are opened.
            Game.Frames(30);
            Game.Send("Popups/Gacha", "CompleteRoll");
            Game.Frames(60);
            for (int i = 1; i <= 3; i++)
                if (Game.Active("Popups/Gacha/Baskets/Gacha Reward " + i)) Game.Send("Popups/Gacha/Baskets/Gacha Reward " + i, "ClickPresent");
            Game.Frames(40);
            Game.Click("Popups/Gacha/Baskets/Claim");
        }

        /// <summary>
        /// Clicks the first child under the path by its name, whatever the clone is called.
        /// </summary>
        static void ClickFirstChild(string path) => Game.Click(path + "/" + Game.Find(path).transform.GetChild(0).name);

        static void StartAt(int step, bool returning)
        {
            Game.Start();
            // Quit ends the first session before the prefs are changed for the restart.
            Game.Quit();
            UPrefs.SetInt("TutorialState", step);
            // A new player is modelled by removing the saved GameStateDate key before the restart.
            if (!returning) UPrefs.DeleteKey("GameStateDate");
            UPrefs.Save();
            Game.Restart();
        }

        [Fact]
        public void TheFirstRunTutorialGoesFromTheGiftBasketToItsEnd()
        {
            Game.Start();
            // Five Next presses reach the gift basket step, where Next hides until the basket is
            // tapped.
            for (int i = 0; i < 5; i++) Next();
            Assert.False(Game.Active(NextButton));
            Game.Click("Popups/Tutorial/Gift Basket");
            OpenBasket();
            // Opening the basket unlocks kitty 1.
            Assert.Contains((short)1, Game.Component<Kitties>("Kitty Panel").UnlockedKitties);
            Next(); Game.Click("UI/Bottom Bar/Kitty Button");
            Next(); Game.Click("UI/Bottom Bar/Craft Button");
            // Once the tutorial has led to the craft panel its button is disabled.
            Assert.False(Game.Component<Button>("UI/Bottom Bar/Craft Button").interactable);
            Next(); Next(); Game.Click("Craft Panel/Right/Information/Toggle Button");
            // The craft runs on the game clock until the tutorial reaches step 11.
            Pass(1000, () => Tutorial.TutorialState == 11);
            Next(); Game.Click("UI/Bottom Bar/Kitty Button"); Game.Click("Kitty Panel/UI/Bottom Dialog/Craft Button");
            ClickFirstChild("Kitty Panel/Gifts Scroll Rect/Scroll View/Content");
            Game.Click("Popups/Confirm Craft/Dialog/Buttons/Buy");
            Next(); LevelUp();
            // The first level-up moves the tutorial to step 13 and shows the taiyaki currency.
            Assert.Equal(13, Tutorial.TutorialState);
            Assert.True(Game.Active("UI/Top Bar/Currency/Taiyaki"));
            Next(); Next(); Next(); Game.Click("UI/Bottom Bar/Job Button");
            Next(); Next(); Game.Click("Job Panel/Right/Information/Toggle Button");
            Next(); Next();
            double kash = Game.Resource(Resource.KASH).Value;
            Game.Click("UI/Bottom Bar/Kitty Button");
            // Returning to the kitty panel at this step gives 200 kash for the treat.
            Assert.Equal(kash + 200, Game.Resource(Resource.KASH).Value);
            Game.Click("Kitty Panel/UI/Bottom Dialog/Treat Button");
            ClickFirstChild("Popups/Treat Shop/Dialog/Shop Scroll Rect/Content");
            Game.Click("Popups/Treat Shop/Dialog/Purchase/Dialog/Buttons/Buy");
            // Buying the first treat moves the tutorial to step 20.
            Assert.Equal(20, Tutorial.TutorialState);
            Next();
            // Up to 100 rounds of talking, tapping and 10 s of clock fill the hearts until the
            // tutorial leaves step 20.
            for (int i = 0; i < 100 && Tutorial.TutorialState == 20; i++)
            {
                if (Game.Component<Button>("Kitty Panel/UI/Bottom Dialog/Talk Button").interactable) Game.Click("Kitty Panel/UI/Bottom Dialog/Talk Button");
                Game.Click("Kitty Panel/Kitty Interaction");
                Pass(10, () => false);
            }
            Next(); LevelUp();
            Next(); Game.Click("Kitty Panel/UI/Bottom Dialog/Date Button");
            Next(); Game.Click("Kitty Panel/Dates/Group/Date 1/Go");
            Next();
            // The date runs on the clock until its cooldown reaches 0, then is completed and the
            // kitty levels up.
            Pass(1000, () => Kitties.CurrentKitty.DateCooldown.Value == 0);
            Game.Send("Kitty Panel", "CompleteDate");
            Game.Click("Kitty Panel/UI/Bottom Dialog/Level Up/Level Up");
            Game.Send("Kitty Panel", "LevelUp");
            Assert.Equal("You completed a Catsanova rank! Collect your reward.", Game.Text(Dialog));
            Next();
            // The top bar's Catsanova button is wired in the scene to the popup's Init.
            Game.Component<Catsanova>("Popups/Catsanova").Init();
            Game.Frames(1);
            Game.Click("Popups/Catsanova/Dialog/Claim/Claim Button");
            OpenBasket();
            Assert.Equal(1, Game.Resource(Resource.LEVEL).Value);
            // The saved state is 26 after the Catsanova claim, and the store stays locked until
            // the last Next.
            Assert.Equal(26, UPrefs.GetInt("TutorialState"));
            Assert.Equal("Finish Catsanova tasks to earn rewards and unlock new things.", Game.Text(Dialog));
            Assert.False(Game.Component<Button>("UI/Bottom Bar/Store Button").interactable);
            Next();
            Assert.False(Game.Active("Popups/Tutorial"));
            // The final Next closes the tutorial, saves 27 with the 0x40 bit set, and enables the
            // store and achievements.
            Assert.Equal(27 | 0x40, UPrefs.GetInt("TutorialState"));
            Assert.True(Game.Component<Button>("UI/Bottom Bar/Store Button").interactable);
            Assert.True(Game.Component<Button>("Kitty Panel/Side Bar/Achievements").interactable);
        }

        [Fact]
        public void TheBottomBarSwitchesPanels()
        {
            StartAt(91, true);
            Game.Click("UI/Bottom Bar/Job Button");
            Assert.True(Game.Active("Job Panel"));
            Game.Click("UI/Bottom Bar/Craft Button");
            Assert.True(Game.Active("Craft Panel"));
            Assert.False(Game.Active("Job Panel"));
            // The chosen panel's button is raised to y 15 while the others sit at 0.
            Assert.Equal(15, Game.Find("UI/Bottom Bar/Craft Button").transform.localPosition.y);
            Assert.Equal(0, Game.Find("UI/Bottom Bar/Job Button").transform.localPosition.y);
            // A returning player below their levels finds Baskets and Naptime still locked.
            Assert.False(Game.Component<Button>("UI/Bottom Bar/Gacha Button").interactable);
            Assert.False(Game.Component<Button>("UI/Bottom Bar/Prestige Button").interactable);
        }

        [Fact]
        public void BasketsAndNaptimeUnlockByLevel()
        {
            Game.Start();
            Assert.False(Game.Component<Button>("UI/Bottom Bar/Gacha Button").interactable);
            // Level 3 unlocks and labels the gacha button and hides its lock.
            Game.Resource(Resource.LEVEL).Value = 3;
            Assert.True(Game.Component<Button>("UI/Bottom Bar/Gacha Button").interactable);
            Assert.Equal("Baskets", Game.Text("UI/Bottom Bar/Gacha Button/Text"));
            Assert.False(Game.Active("UI/Bottom Bar/Gacha Button/Locked"));
            Assert.False(Game.Component<Button>("UI/Bottom Bar/Prestige Button").interactable);
            // Level 5 unlocks the Naptime button.
            Game.Resource(Resource.LEVEL).Value = 5;
            Assert.True(Game.Component<Button>("UI/Bottom Bar/Prestige Button").interactable);
            Assert.Equal("Naptime", Game.Text("UI/Bottom Bar/Prestige Button/Text"));
            // The tutorial's own locks follow the level too.
            Next();
            Assert.True(Game.Component<Button>("UI/Bottom Bar/Prestige Button").interactable);
            Assert.False(Game.Component<Button>("UI/Bottom Bar/Store Button").interactable);
        }

        [Fact]
        public void TheGachaStoreAndAchievementPanelsOpenTheirWalkthroughsOnce()
        {
            StartAt(91, true);
            Game.Resource(Resource.LEVEL).Value = 3;
            Game.Click("UI/Bottom Bar/Gacha Button");
            Assert.True(Game.Active("Gacha Panel"));
            // Opening the gacha panel the first time starts its three-step walkthrough and sets
            // bit 0x80 in the saved state.
            Assert.Equal(Localization.GetTextFromToken("FTUE_State41"), Game.Text(Dialog));
            for (int i = 0; i < 3; i++) Next();
            Assert.False(Game.Active("Popups/Tutorial"));
            Assert.Equal(0x80, UPrefs.GetInt("TutorialState") & 0x80);

            Game.Click("UI/Bottom Bar/Store Button");
            // The store walkthrough has two steps and sets bit 0x100; a second visit shows none.
            Assert.Equal("Welcome to the store! Get bells, taiyaki and more here.", Game.Text(Dialog));
            Next(); Next();
            Assert.False(Game.Active("Popups/Tutorial"));
            Assert.Equal(0x100, UPrefs.GetInt("TutorialState") & 0x100);
            Game.Click("UI/Bottom Bar/Kitty Button");
            Game.Click("UI/Bottom Bar/Store Button");
            Assert.False(Game.Active("Popups/Tutorial"));

            Game.Send("Popups/Achievements", "SetActive", true);
            // The achievements walkthrough is one step and sets bit 0x80000.
            Assert.Equal(Localization.GetTextFromToken("FTUE_State45"), Game.Text(Dialog));
            Next();
            Assert.False(Game.Active("Popups/Tutorial"));
            Assert.Equal(0x80000, UPrefs.GetInt("TutorialState") & 0x80000);
        }

        [Fact]
        public void SettingsKeepTheVolumesAndShowTheAccount()
        {
            Game.Start();
            Game.Send("Popups/Settings", "SetActive", true);
            // Both screens show the account id in hexadecimal.
            Assert.Equal("Bright Otter ID:\n" + BlayFap.BlayFapClient.BlayFapId.ToString("X"), Game.Text("Popups/Settings/Dialog/BlayFap ID"));
            Assert.Equal("Your ID: " + BlayFap.BlayFapClient.BlayFapId.ToString("X"), Game.Text("Popups/Contact Support/Dialog/BlayFap ID"));
            // The rate button opens the store page of the package (the engine logs the URL).
            var log = new System.IO.StringWriter(); var stdout = Console.Out;
            Console.SetOut(log);
            try { Game.Send("", "OpenRating"); } finally { Console.SetOut(stdout); }
            Assert.Contains("OpenURL: market://details?id=" + UnityEngine.Application.identifier + Environment.NewLine, log.ToString());
            // Music starts at 0.1 on the slider.
            Assert.Equal(0.1f, Game.Component<Slider>("Popups/Settings/Dialog/Music Slider/Slider Handle").Value.Value);
            var audio = GameState.CurrentState.GetComponent<Audio>();

            // The music follows its slider at once; Cancel puts it back.
            Game.Drag("Popups/Settings/Dialog/Music Slider/Slider Handle", 0.8f);
            Assert.Equal(0.8f, audio.Music.volume);
            Game.Send("Popups/Settings", "OnCancel");
            Assert.Equal(0.1f, audio.Music.volume);

            Game.Send("Popups/Settings", "SetActive", true);
            Game.Drag("Popups/Settings/Dialog/Music Slider/Slider Handle", 0.25f);
            Game.Drag("Popups/Settings/Dialog/Sfx Slider/Slider Handle", 0.3f);
            // A drag to -1 leaves the voices at 0, and the checkbox turns particles off.
            Game.Drag("Popups/Settings/Dialog/Voices Slider/Slider Handle", -1f);
            Game.Click("Popups/Settings/Dialog/Particle Checkbox");
            Game.Send("Popups/Settings", "OnOK");
            Assert.False(Game.Active("Popups/Settings"));
            // OnOK applies the new effects volume of 0.3 to the first source.
            Assert.Equal(0.3f, audio.Sources[0].volume);
            Assert.Equal(0f, audio.Voice.volume);

            Game.Quit();
            Game.Restart();
            audio = GameState.CurrentState.GetComponent<Audio>();
            // After the restart the saved music, effects and particle settings are loaded, and the
            // slider shows 0.25 again.
            Assert.Equal(0.25f, audio.Music.volume);
            Assert.Equal(0.25f, UPrefs.GetFloat("SettingsMusic", 0));
            Assert.Equal(0.3f, audio.Purr.volume);
            Assert.True(Settings.ParticlesDisabled);
            Game.Send("Popups/Settings", "SetActive", true);
            Assert.Equal(0.25f, Game.Component<Slider>("Popups/Settings/Dialog/Music Slider/Slider Handle").Value.Value);
        }

        [Fact]
        public void SoundsPlayOnAFreeSourceUnlessEffectsAreOff()
        {
            Game.Start();
            var audio = GameState.CurrentState.GetComponent<Audio>();
            audio.PlayOnce(Audio.BuiltInSounds.Toast);
            // The first free source plays the toast at the effects volume.
            Assert.Same(audio.Toast, audio.Sources[0].clip);
            Assert.Equal(Settings.SfxVolume, audio.Sources[0].volume);

            Game.Send("Popups/Settings", "SetActive", true);
            // With effects at 0 a new sound is not played, so the first source keeps the toast
            // clip.
            Game.Component<Slider>("Popups/Settings/Dialog/Sfx Slider/Slider Handle").Value.Value = 0f;
            Game.Send("Popups/Settings", "OnOK");
            audio.PlayOnce(Audio.BuiltInSounds.GachaPull);
            Assert.Same(audio.Toast, audio.Sources[0].clip);
        }

        [Fact]
        public void TheLanguageSwitchesToFrenchAndGermanAndBack()
        {
            Game.Start();
            // Each locale is checked on the next tutorial step, since each Next moves the dialog
            // on by one step.
            foreach (var (locale, next) in new[] { (1, "Je suis ton guide. Suis-moi !"), (2, "Kätzchen lieben Aufmerksamkeit, Geschenke und leckere Snacks."), (0, "Make them happy and they will shower you with hearts!") })
            {
                Game.Send("Popups/Settings", "SetActive", true);
                Game.Send("Popups/Settings", "SetLanguage", locale);
                Game.Send("Popups/Settings", "OnOK");
                // Kept for the next start, which loads this locale first.
                Assert.Equal(locale, UPrefs.GetInt("SettingsLanguage"));
                Next();
                Assert.Equal(next, Game.Text(Dialog));
            }
        }

        [Fact]
        public void ResetWipesTheSaveAndStartsAgainFromScene0()
        {
            var first = Game.Start();
            Next(); Next();
            Game.Resource(Resource.BELL).Value = 40;
            Game.Send("Popups/Settings", "SetActive", true);
            // The language is set to 1 before the reset, so the English welcome afterwards shows
            // that the reset cleared it too.
            Game.Send("Popups/Settings", "SetLanguage", 1);
            Game.Send("Popups/Settings", "OnOK");
            Game.Send("Popups/Settings", "SetActive", true);
            Game.Send("Popups/Settings", "ResetAll");
            // Ten frames let the reset load a new GameState, distinct from the first one.
            Game.Frames(10);
            Assert.NotSame(first, GameState.CurrentState);
            Assert.True(GameState.CurrentState.GameLoaded.Value);
            // The reset clears the bells and puts the tutorial back at step 1.
            Assert.Equal(0, Game.Resource(Resource.BELL).Value);
            Assert.StartsWith("Welcome!", Game.Text(Dialog));
            Assert.Equal(1, Tutorial.TutorialState);
        }

        [Fact]
        public void ATicketGoesToSupportAndAnEmptyFieldIsRefused()
        {
            Game.Start();
            Game.Send("Popups/Contact Support", "SetActive", true);
            int sent = ObdaRoClient.Instance.Tickets.Count;
            // With both fields empty, the e-mail warning shows.
            Game.Send("Popups/Contact Support", "SubmitTicket");
            Assert.True(Game.Active("Popups/Contact Support/Dialog/E-mail Container/Warning"));
            var email = Game.Component<TMP_InputField>("Popups/Contact Support/Dialog/E-mail Container/InputField");
            var message = Game.Component<TMP_InputField>("Popups/Contact Support/Dialog/Message Container/InputField");

            // A message without an e-mail still shows the e-mail warning.
            message.text = "My kitty ran off.";
            Game.Send("Popups/Contact Support", "SubmitTicket");
            Assert.True(Game.Active("Popups/Contact Support/Dialog/E-mail Container/Warning"));
            email.text = "me@example.org";
            message.text = "";
            // An e-mail without a message moves the warning to the message field, and no ticket is
            // sent.
            Game.Send("Popups/Contact Support", "SubmitTicket");
            Assert.False(Game.Active("Popups/Contact Support/Dialog/E-mail Container/Warning"));
            Assert.True(Game.Active("Popups/Contact Support/Dialog/Message Container/Warning"));
            Assert.Equal(sent, ObdaRoClient.Instance.Tickets.Count);

            message.text = "My kitty ran off.";
            // With both fields filled the ticket is sent with the message, the e-mail is written
            // to the .support file and the success view shows.
            Game.Send("Popups/Contact Support", "SubmitTicket");
            Assert.True(Game.Active("Popups/Contact Support/Success"));
            Assert.Contains("My kitty ran off.", ObdaRoClient.Instance.Tickets.Last());
            Assert.Contains("me@example.org", System.IO.File.ReadAllText(Game.Save + ".support"));

            // Opening again clears the message and keeps the e-mail.
            Game.Send("Popups/Contact Support", "SetActive", false);
            Game.Send("Popups/Contact Support", "SetActive", true);
            Assert.Equal("", message.text);
            Assert.Equal("me@example.org", email.text);
        }

        [Fact]
        public void TheNewsGalleryShowsCurrentNewsAndRemembersWhatWasSeen()
        {
            Game.Start();
            const string first = "UI/News Gallery/View/Items/NewsPrefab(Clone)#1/";
            // Unseen news shows a notification, and the items are not built until the gallery
            // opens.
            Assert.True(Game.Active("UI/News Gallery/Notification"));
            Assert.False(Game.Active(first + "text1"));

            Game.Click("UI/News Gallery/Button");
            // Opening builds two items and saves 2 as the last news seen, which clears the
            // notification.
            Assert.Equal(2, Game.Find("UI/News Gallery/View/Items").transform.childCount);
            // The item's inspector parts (placeholders) are named after its fields.
            Assert.True(Game.Active(first + "text1"));
            Assert.Equal("Welcome to the news board!", Game.Text(first + "text1"));
            Assert.Equal("Close", Game.Text(first + "callToActionText"));
            Assert.False(Game.Active("UI/News Gallery/Notification"));
            Assert.Equal(2, PlayerPrefs.GetLong("LastSeenNews", 0));
            // The item's call to action here closes the gallery view.
            Game.Click(first + "callToAction");
            Assert.False(Game.Active("UI/News Gallery/View"));

            Game.Quit();
            Game.Restart();
            // The seen count is kept, so no notification comes back after the restart.
            Assert.False(Game.Active("UI/News Gallery/Notification"));
        }
    }
}
