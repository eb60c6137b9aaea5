/*
 * Runs the start scene twice on one state. The first run records each progress text, must land on
 * the main menu scene and must leave a profile holding the template's five riders.
 * EngineLoop.Reset clears the loop between the runs, and the second start must find the same
 * profile id rather than make a new one.
 */
using System.Collections.Generic;
using TdF.Loaders;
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
            Fresh("start");
            StartSceneLoader loader = StartScene.Build();
            var shown = new List<string>();
            Assert.True(StartScene.Run(loader, () => shown.Add(loader.progressText.text + " " + loader.progressDescriptionText.text)));
            // The first step's text comes from the minimal table, read before the files step.
            Assert.Contains("[0/8] Signing in...", shown);
            Assert.Equal(Globals.OUTGAME_SCENE_NAME, SceneManager.GetActiveScene().name);
            string profileId = PlayerProfile.Instance.GetProfile().Id;
            Assert.False(string.IsNullOrEmpty(profileId));
            // The default profile template's riders are in the player's inventory.
            Assert.Equal(5, PlayerInventory.Instance.BoughtCyclistsIds.Count);

            EngineLoop.Reset();
            Assert.True(StartScene.Run(StartScene.Build(), () => { }));
            Assert.Equal(profileId, PlayerProfile.Instance.GetProfile().Id);
            // Reset again so that later tests start from an empty loop.
            EngineLoop.Reset();
        }
    }
}
