using System;
using System.IO;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.Scene;
using static StartScene;

namespace Game.Tests
{
    [Collection("Engine")]
    public class FrameworkTests : IDisposable
    {
        readonly string home;
        readonly string previousHome;

        public FrameworkTests()
        {
            previousHome = Fresh("framework-test");
            home = Environment.GetEnvironmentVariable("GAME_STANDIN_HOME");
        }

        public void Dispose()
        {
            End(previousHome);
            try { Directory.Delete(home, true); } catch (IOException) { }
        }

        [Fact]
        public void SceneLoaderCreatesTheBundleManagerOnceAndFindsItAgainAfterTheSceneChange()
        {
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<AssetBundleManager>());

            // The first-commit LoadScene reaches Singleton<AssetBundleManager>.Instance when it sets
            // the bundle source, loads the manifest and then loads the level from the bundle.
            var loader = new GameObject("MenuLoader").AddComponent<LoadScene>();
            SetField(loader, "sceneAssetBundle", "menu-scene");
            SetField(loader, "levelName", "MainMenu");
            var leftBehind = new GameObject("StartSceneObject");

            AssetBundleManager first = Singleton<AssetBundleManager>.Instance;
            first.LoadAssetBundle("menu-scene", new byte[0], false);
            loader.StartDownload();

            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 30));
            EngineLoop.RunFrames(2);

            // The loader used the manager that already existed: one manager, set up by the loader,
            // kept across the scene change while the start scene's objects are gone.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<AssetBundleManager>());
            Assert.Same(first, Singleton<AssetBundleManager>.Instance);
            Assert.True(first.ManifestLoaded);
            Assert.Equal(Application.dataPath + "/", first.SourceAssetBundleURL);
            Assert.True(leftBehind == null);
            Assert.True(loader == null);
        }

        [Fact]
        public void ScreenManagerGetsTheConfirmModalByNameFromTheModalManager()
        {
            // The scene's modals sit under the ModalManager, inactive until opened.
            var modals = new GameObject("Modals");
            var confirmObject = new GameObject("GenericConfirmModal");
            confirmObject.transform.SetParent(modals.transform);
            var confirm = confirmObject.AddComponent<GenericConfirmationPopup>();
            confirmObject.SetActive(false);
            var modalManager = modals.AddComponent<ModalManager>();
            var screenManager = new GameObject("ScreenManager").AddComponent<ScreenManager>();

            // The first-commit ScreenManager asks the ModalManager for "GenericConfirmModal".
            Assert.Same(modalManager, ModalManager.Instance);
            Assert.Same(confirm, screenManager.ConfirmModal);
            Assert.Same(confirm, screenManager.ConfirmModal);
            Assert.Null(ModalManager.Instance.GetModal<GenericConfirmationPopup>("NoSuchModal"));

            // Opened through the screen manager, confirmed by the player: closed, the answer given.
            bool? answer = null;
            screenManager.OpenInteractiveElement(confirm);
            confirm.Setup("Title", "Sure?", "Yes", "No", (yes) => answer = yes);
            Assert.True(confirmObject.activeSelf);
            Assert.True(screenManager.ElementEnabled);
            confirm.CustomConfirm();
            Assert.True(answer);
            Assert.False(confirmObject.activeSelf);
            Assert.False(screenManager.ElementEnabled);
        }

        [Fact]
        public void ManagerIsCreatedOnFirstUseAndFoundAgainAfterASceneChange()
        {
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<TdF.Account.DeviceLogin>());

            // No scene holds the first-commit DeviceLogin: the first use creates it.
            TdF.Account.DeviceLogin first = TdF.Account.DeviceLogin.Instance;
            Assert.NotNull(first);
            first.HasAccountCreated = true;

            SceneManager.LoadScene("MainMenu");
            EngineLoop.RunFrames(2);

            // Kept across the scene change and found again, not created a second time.
            Assert.Same(first, Singleton<TdF.Account.DeviceLogin>.Instance);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<TdF.Account.DeviceLogin>());
            Assert.True(TdF.Account.DeviceLogin.Instance.HasAccountCreated);
        }
    }
}
