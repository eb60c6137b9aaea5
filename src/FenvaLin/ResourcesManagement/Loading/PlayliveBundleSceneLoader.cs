/*
 * Loads a scene stored in an asset bundle that is already in the local file cache. The bundle name
 * is remapped to its variant and the bundle and its dependencies are loaded; only then is the
 * level loaded, additively or as a replacement. If any bundle file is missing, the cache is taken
 * to be gone, the download process is restarted without skipping cached files, and
 * onLoadingSuccess is not called. LoadSceneFromBundle sets the scene and bundle and starts loading
 * in one call.
 */
using System;
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class PlayliveBundleSceneLoader : PlayliveBundleBaseLoader
    {

        [Header("Scene")]
        [SerializeField]
        private string sceneAssetBundle;
        [SerializeField]
        private string levelName;
        [SerializeField]
        private bool isAdditive;

        #region Properties

        public bool IsAdditive
        {
            get { return isAdditive; }
            set { isAdditive = value; }
        }

        public string SceneAssetBundleName
        {
            get { return sceneAssetBundle; }
            set { sceneAssetBundle = value; }
        }

        public string SceneName
        {
            get { return levelName; }
            set { levelName = value; }
        }

        #endregion

        #region Protected methods

        protected override IEnumerator LoadingCoroutine()
        {
            //---Keitimas dèl SD ir HD splitinimo---
            sceneAssetBundle = Singleton<AssetBundleManager>.Instance.RemapVariantName(sceneAssetBundle);
            // False means at least one dependency, or the bundle itself, has no cached file.
            var loaded = LoadAssetBundleWithDependencies(SceneAssetBundleName);

            if (loaded)
            {
                var request = Singleton<AssetBundleManager>.Instance.LoadLevelAsync(sceneAssetBundle, levelName, isAdditive);
                // With no request the coroutine ends without the callback or auto-destroy.
                if (request == null)
                {
                    yield break;
                }
                yield return StartCoroutine(request);
            }
            else
            {
                Debug.LogError("[PlayliveBundleSceneLoader] First you need to download files! - Assuming game cache removed. Restarting loading without skipping cached files.");
                Helpers.RestartLoadingWithoughSkippingCachedFiles();
                if (autoDestroy)
                {
                    Destroy(gameObject);
                }
                yield break; // Needs to download other asset bundle
            }

            if (onLoadingSuccess != null)
            {
                onLoadingSuccess();
            }

            if (autoDestroy)
            {
                Destroy(gameObject);
            }
        }

        #endregion

        #region Public methods

        public void LoadSceneFromBundle(string sceneName, string bundleName, Action OnSuccess = null)
        {
            levelName = sceneName;
            sceneAssetBundle = bundleName;
            // This goes through the base manifest check. If the platform manifest is not loaded,
            // the fields are set but nothing loads and OnSuccess never runs.
            StartLoading(OnSuccess);
        }

        #endregion
    }
}
