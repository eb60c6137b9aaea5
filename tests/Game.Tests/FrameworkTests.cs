using System;
using System.IO;
using System.Reflection;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class FrameworkTests : IDisposable
    {
        readonly string home;
        readonly string previousHome;

        public FrameworkTests()
        {
            previousHome = Environment.GetEnvironmentVariable("GAME_STANDIN_HOME");
            home = Path.Combine(Path.GetTempPath(), "framework-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", home);
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("GAME_STANDIN_HOME", previousHome);
            try { Directory.Delete(home, true); } catch (IOException) { }
        }

        // Sets a serialized field as the scene would have.
        static void SetField(object target, Type declaringType, string name, object value)
        {
            declaringType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        [Fact]
        public void SceneLoaderCreatesTheBundleManagerOnceAndFindsItAgainAfterTheSceneChange()
        {
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<AssetBundleManager>());

            // The first-commit LoadScene reaches Singleton<AssetBundleManager>.Instance when it sets
            // the bundle source, loads the manifest and then loads the level from the bundle.
            var loader = new GameObject("MenuLoader").AddComponent<LoadScene>();
            SetField(loader, typeof(LoadScene), "sceneAssetBundle", "menu-scene");
            SetField(loader, typeof(LoadScene), "levelName", "MainMenu");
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
    }
}
