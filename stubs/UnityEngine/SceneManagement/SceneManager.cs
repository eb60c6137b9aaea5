// Stand-in for UnityEngine.SceneManagement: scenes are names; loading one destroys the objects not kept with DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scenes are plain names in a loaded list; loads are queued and run by ProcessLoads at the end
    /// of a frame, while unloads run at once, and a Single load destroys the root objects of every
    /// loaded scene before adding the new one.
    /// </summary>
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }

        public string name { get { return sceneName; } }
        public string path { get { return sceneName == null ? null : "Assets/Scenes/" + sceneName + ".unity"; } }
        public int buildIndex { get { return SceneManager.BuildIndexOf(sceneName); } }
        public int handle { get { return sceneName == null ? 0 : sceneName.GetHashCode(); } }
        public bool isLoaded { get { return sceneName != null && SceneManager.loaded.Contains(sceneName); } }
        public bool IsValid() { return sceneName != null; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects()
        {
            string n = sceneName;
            return EngineLoop.LiveGameObjects().Where(g => g.transform.parentValue == null && g.sceneName == n).ToArray();
        }

        public bool Equals(Scene other) { return sceneName == other.sceneName; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return handle; }
        public static bool operator ==(Scene a, Scene b) { return a.Equals(b); }
        public static bool operator !=(Scene a, Scene b) { return !a.Equals(b); }
    }

    public static class SceneManager
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
        public const string FirstSceneName = "StartScene";

        // Scene names by build index, for loads by index (the start may set these).
        public static List<string> ScenesInBuild = new List<string> { FirstSceneName };

        internal static readonly List<string> loaded = new List<string> { FirstSceneName };
        static string active = FirstSceneName;

        class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; }
        static readonly List<Pending> pending = new List<Pending>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static int BuildIndexOf(string name) { return name == null ? -1 : ScenesInBuild.IndexOf(name); }
        static string NameOf(int index) { return index >= 0 && index < ScenesInBuild.Count ? ScenesInBuild[index] : "Scene" + index; }

        public static int sceneCount { get { return loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return ScenesInBuild.Count; } }
        public static Scene GetActiveScene() { return new Scene(active); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Scene old = GetActiveScene();
            active = scene.name;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) { return new Scene(loaded[index]); }
        public static Scene GetSceneByName(string name) { return loaded.Contains(name) ? new Scene(name) : default(Scene); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return GetSceneByName(NameOf(buildIndex)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// Any name is queued, even one missing from ScenesInBuild, where Unity logs an error and
        /// loads nothing.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            var p = new Pending { name = name, mode = mode, op = new AsyncOperation() };
            pending.Add(p);
            return p.op;
        }

        /// <summary>
        /// The unload finishes before this returns, unlike Unity, which completes it on a later
        /// frame.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Unload(sceneName);
            op.Complete();
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene.name); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(NameOf(sceneBuildIndex)); }
        public static bool UnloadScene(string sceneName) { return Unload(sceneName); }

        /// <summary>
        /// The last loaded scene can be unloaded too, leaving no active scene, whereas Unity
        /// refuses with an error.
        /// </summary>
        static bool Unload(string name)
        {
            if (!loaded.Contains(name)) return false;
            foreach (GameObject g in new Scene(name).GetRootGameObjects()) EngineLoop.DestroyNow(g);
            loaded.Remove(name);
            sceneUnloaded?.Invoke(new Scene(name));
            if (active == name) active = loaded.FirstOrDefault();
            return true;
        }

        // Called by EngineLoop at the end of each frame: performs the loads asked for.
        internal static void ProcessLoads()
        {
            foreach (Pending p in pending.ToArray())
            {
                if (!p.op.allowSceneActivation) { p.op.progressValue = 0.9f; continue; }
                pending.Remove(p);
                if (p.mode == LoadSceneMode.Single)
                {
                    foreach (string s in loaded.ToArray())
                    {
                        foreach (GameObject g in new Scene(s).GetRootGameObjects()) EngineLoop.DestroyNow(g);
                        if (s != p.name) sceneUnloaded?.Invoke(new Scene(s));
                    }
                    loaded.Clear();
                }
                if (!loaded.Contains(p.name)) loaded.Add(p.name);
                Scene old = GetActiveScene();
                if (p.mode == LoadSceneMode.Single)
                {
                    active = p.name;
                    Time.levelLoadTime = Time.timeValue;
                    activeSceneChanged?.Invoke(old, GetActiveScene());
                }
                sceneLoaded?.Invoke(new Scene(p.name), p.mode);
                p.op.Complete();
            }
        }

        internal static void ResetScenes()
        {
            pending.Clear();
            loaded.Clear();
            loaded.Add(FirstSceneName);
            active = FirstSceneName;
        }
    }
}
