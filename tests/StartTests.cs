using System;
using Xunit;

namespace ValnoDor.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunLoadsAndShowsTheFirstTutorialStep()
        {
            Game.Start();
            Assert.True(Game.Active("Popups/Tutorial"));
            Assert.StartsWith("Welcome!", Game.Text("Popups/Tutorial/Dialog/Text"));
            Assert.Equal("6/6", Game.Text("UI/Top Bar/Time/Free Time"));
        }

        [Fact]
        public void ASavedGameComesBackWithItsOfflineProgress()
        {
            var state = Game.Start();
            Game.Resource(Resource.KASH).Value = 1234;
            Game.Resource(Resource.BELL).Value = 56;
            JobManager.GetJobs()[0].Toggle();
            Game.Quit();
            // The save is an hour old when the game starts again.
            UnityEngine.PlayerPrefs.SetString("GameStateDate", DateTime.UtcNow.AddHours(-1).ToBinary().ToString());
            UnityEngine.PlayerPrefs.Save();

            Game.Restart();
            Assert.Equal(56, Game.Resource(Resource.BELL).Value);
            Assert.True(Game.Resource(Resource.KASH).Value > 1234);
            Assert.True(Game.Active("Popups/Offline Progress"));
        }
    }
}
