/*
 * Base for loaders that read assets or scenes from asset bundles already saved on the device.
 * StartLoading does nothing until the platform manifest is loaded. After that it stores the
 * success callback, keeps the object across scene loads and starts LoadingCoroutine. Subclasses
 * override LoadingCoroutine to do the work, call onLoadingSuccess and honour autoDestroy.
 * LoadAssetBundleWithDependencies is the shared helper that puts a bundle and its dependencies
 * into the AssetBundleManager from the FileManager cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TdF.FileManagement;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class PlayliveBundleBaseLoader : MonoBehaviour {

        [Header("Base")]
        [SerializeField] protected bool runAtStart = false;
        /// <summary>
        /// When true, the object destroys itself once LoadingCoroutine finishes successfully.
        /// </summary>
        public bool autoDestroy = false;

        protected Action onLoadingSuccess = null;
        protected Action<Exception> onLoadingFail = null;

        #region Unity methods

        protected virtual void Start() {
            if (runAtStart) {
                StartLoading();
            }
        }

        #endregion

        #region Public methods

        public virtual void StartLoading() {
            StartLoading(null);
        }

        public virtual void StartLoading(Action onSuccess) {

            // If the manifest is not loaded the call returns silently: the callback is not stored
            // and never runs.
            if (!Utility.IsPlatformManifestLoaded()) {
                return;
            }

            onLoadingSuccess = onSuccess;
            RunLoadingProcess();
        }

        #endregion

        #region Protected methods

        protected virtual void RunLoadingProcess() {
            // The object must outlive the current scene, because the coroutine may itself load a
            // new scene in Single mode.
            DontDestroyOnLoad(gameObject);
            StartCoroutine(LoadingCoroutine());
        }

        protected virtual IEnumerator LoadingCoroutine() {
            yield return null;

            if (onLoadingSuccess != null) {
                onLoadingSuccess();
            }

            if (autoDestroy) {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Loads only the dependencies that are not loaded yet, and does so before the bundle
        /// itself. The first file missing from the cache logs an error and makes the method return
        /// false, and bundles loaded before it stay loaded. True means the bundle and every
        /// dependency are now in the AssetBundleManager.
        /// </summary>
        protected virtual bool LoadAssetBundleWithDependencies(string bundleName) {
            List<string> dependancies = new List<string>();
            Singleton<AssetBundleManager>.Instance.GetAssetBundleDependencies(bundleName, ref dependancies);

            foreach (var item in dependancies) {
                if (Singleton<AssetBundleManager>.Instance.IsAssetBundleLoaded(item) == false) {
                    if (Singleton<FileManager>.Instance.FileExists(item)) {
                        var downloadedAssetBundle = Singleton<FileManager>.Instance.LoadFile(item);
                        Singleton<AssetBundleManager>.Instance.LoadAssetBundle(item, downloadedAssetBundle, false);
                    } else {
                        Debug.LogError("[PlayliveBundleSceneLoader] Cant load file: " + item);
                        return false;
                    }
                }
            }

            if (Singleton<AssetBundleManager>.Instance.IsAssetBundleLoaded(bundleName) == false) {
                if (Singleton<FileManager>.Instance.FileExists(bundleName)) {
                    var downloadedAssetBundle = Singleton<FileManager>.Instance.LoadFile(bundleName);
                    Singleton<AssetBundleManager>.Instance.LoadAssetBundle(bundleName, downloadedAssetBundle, false);
                } else {
                    Debug.LogError("[PlayliveBundleSceneLoader] Cant load file: " + bundleName);
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
