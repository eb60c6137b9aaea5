using TdF.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void StartLoadsToTheMainMenuAndASecondStartFindsTheSameProfile()
        {
            Started("start");
            Assert.Equal(Globals.OUTGAME_SCENE_NAME, SceneManager.GetActiveScene().name);
            string profileId = PlayerProfile.Instance.GetProfile().Id;
            Assert.False(string.IsNullOrEmpty(profileId));
            // The default profile template's riders are in the player's inventory.
            Assert.Equal(5, PlayerInventory.Instance.BoughtCyclistsIds.Count);

            EngineLoop.Reset();
            Assert.True(StartScene.Run(StartScene.Build(), () => { }));
            Assert.Equal(profileId, PlayerProfile.Instance.GetProfile().Id);
            EngineLoop.Reset();
        }
    }
}
