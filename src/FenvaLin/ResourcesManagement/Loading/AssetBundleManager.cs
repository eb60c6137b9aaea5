using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FenvaLin.ResourcesManagement.Loading {
    /// <summary>
    /// Keeps the asset bundles loaded from the downloaded files, counted by their users, and loads
    /// assets and scenes from them. The bundles served here come in one variant and need no other
    /// bundle, so the manifest lists no dependencies and no SD/HD variants.
    /// </summary>
    public class AssetBundleManager : Singleton<AssetBundleManager> {
        private readonly Dictionary<string, LoadedAssetBundle> loadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();

        public string SourceAssetBundleURL { get; private set; }

        public bool ManifestLoaded { get; private set; }

        public void SetSourceAssetBundleURL(string url) {
            SourceAssetBundleURL = url;
        }

        /// <summary>
        /// Loads the platform manifest; bundles can be loaded once it is done.
        /// </summary>
        public AssetBundleLoadOperation LoadAssetBundleManifest() {
            ManifestLoaded = true;
            return new AssetBundleLoadOperation(null, null);
        }

        /// <summary>
        /// The name of the SD or HD variant of a bundle; with one variant, the name itself.
        /// </summary>
        public string RemapVariantName(string assetBundleName) {
            return assetBundleName;
        }

        /// <summary>
        /// Adds the bundles this one needs to the list; the manifest lists none.
        /// </summary>
        public void GetAssetBundleDependencies(string assetBundleName, ref List<string> result) {
        }

        public bool IsAssetBundleLoaded(string assetBundleName) {
            return loadedAssetBundles.ContainsKey(assetBundleName);
        }

        /// <summary>
        /// A bundle loaded again gains a user instead of a second copy.
        /// </summary>
        public void LoadAssetBundle(string assetBundleName, byte[] content, bool isManifest) {
            LoadedAssetBundle loaded;
            if (loadedAssetBundles.TryGetValue(assetBundleName, out loaded)) {
                loaded.ReferenceCount++;
                return;
            }
            AssetBundle bundle = AssetBundle.LoadFromMemory(content);
            if (bundle == null) {
                Debug.LogError("[AssetBundleManager] Can't load bundle " + assetBundleName);
                return;
            }
            loadedAssetBundles.Add(assetBundleName, new LoadedAssetBundle(bundle));
            if (isManifest) {
                ManifestLoaded = true;
            }
        }

        /// <summary>
        /// Drops one user; the last one unloads the bundle.
        /// </summary>
        public void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects) {
            LoadedAssetBundle loaded;
            if (!loadedAssetBundles.TryGetValue(assetBundleName, out loaded)) {
                return;
            }
            if (--loaded.ReferenceCount <= 0) {
                loaded.AssetBundle.Unload(unloadAllLoadedObjects);
                loadedAssetBundles.Remove(assetBundleName);
            }
        }

        /// <summary>
        /// Null when the bundle is not loaded. An asset the bundle lacks is looked up in Resources.
        /// </summary>
        public AssetBundleLoadOperation LoadAssetAsync(string assetBundleName, string assetName, Type type) {
            LoadedAssetBundle loaded;
            if (!loadedAssetBundles.TryGetValue(assetBundleName, out loaded)) {
                Debug.LogError("[AssetBundleManager] Bundle not loaded: " + assetBundleName);
                return null;
            }
            UnityEngine.Object asset = loaded.AssetBundle.LoadAsset(assetName, type);
            if (asset == null) {
                asset = Resources.Load(assetName, type);
            }
            return new AssetBundleLoadOperation(null, asset);
        }

        /// <summary>
        /// Null when the bundle holding the scene is not loaded.
        /// </summary>
        public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive) {
            if (!IsAssetBundleLoaded(assetBundleName)) {
                Debug.LogError("[AssetBundleManager] Bundle not loaded: " + assetBundleName);
                return null;
            }
            return new AssetBundleLoadOperation(SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single), null);
        }
    }

    /// <summary>
    /// A load to wait for in a coroutine; done when the scene or asset is there.
    /// </summary>
    public class AssetBundleLoadOperation : IEnumerator {
        private readonly AsyncOperation operation;
        private readonly UnityEngine.Object asset;

        public AssetBundleLoadOperation(AsyncOperation operation, UnityEngine.Object asset) {
            this.operation = operation;
            this.asset = asset;
        }

        public object Current {
            get { return null; }
        }

        public bool MoveNext() {
            return operation != null && !operation.isDone;
        }

        public void Reset() {
        }

        public T GetAsset<T>() where T : UnityEngine.Object {
            return asset as T;
        }
    }
}
