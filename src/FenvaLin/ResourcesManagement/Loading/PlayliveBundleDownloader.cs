/*
 * Downloads a set of asset bundles from the Playlive resource service, saves them in the local
 * file cache, and then optionally starts a loader. Before downloading, it adds every dependency of
 * the listed bundles. Files are then fetched one at a time: each name is turned into its platform
 * resource label and turned back into a file name when saved. Update runs two countdowns. One
 * calls Retry if no progress appears within 15 seconds. The other returns to "StartScene" when a
 * download that has delivered content stalls for 20 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using FenvaLin.ResourcesManagement.Handlers;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class PlayliveBundleDownloader : PlayliveFileDownloader {
        [Header("Bundle")]
        [SerializeField] protected bool autoDestroy;
        /// <summary>
        /// Started by PostDownloading once every file is handled; it may be left unassigned.
        /// </summary>
        [SerializeField] protected PlayliveBundleBaseLoader Loader;

        /// <summary>
        /// Set by focus or pause events so that Update skips one frame of countdown.
        /// </summary>
        private bool backFromPause = false;
        private float retryTimer = -1;
		private float restartTimer = -1;

        /// <summary>
        /// The callbacks are stored before the manifest check, and on failure onFail gets an
        /// exception saying the manifest is missing. Otherwise the retry countdown is armed with 15
        /// seconds and downloading begins.
        /// </summary>
        public override void RunDownloadingProcess(Action onSuccess, Action<Exception> onFail, Action<PlayliveFileDownloader> onStart) {
            OnDownloadingStart = onStart;
            onDownloadingDone = onSuccess;
            onDownloadingFail = onFail;

            if (!Utility.IsPlatformManifestLoaded()) {
                if (onFail != null) {
                    onFail(new Exception("Platform manifest is not loaded!"));
                }
                return;
            }

            retryTimer = 15;
            DownloadFiles();
        }

        #region Unity methods

        private void OnApplicationFocus(bool focusStatus) {
            backFromPause = true;
        }

        private void OnApplicationPause(bool pauseStatus) {
            backFromPause = true;
        }

        private void Update() {
            // The frame after a focus change or pause is skipped, so its delta time is not taken
            // off either timer.
            if (backFromPause) {
                backFromPause = false;
                return;
            }

            // Retry
            if (retryTimer > 0 && DownloadProgress <= 0) {
                retryTimer -= Time.unscaledDeltaTime;

                if (retryTimer < 0 && DownloadProgress <= 0) {
                    Retry();
                }
            } else {
                retryTimer = -1;
            }

			// Restart
			if (restartTimer > 0) {
				restartTimer -= Time.unscaledDeltaTime;

				if (restartTimer < 0) {
					SceneRedirector.LoadScene("StartScene", null);
				}
			}
        }

        #endregion

        protected override void DownloadFiles() {

            // The same list is passed by ref for every bundle name. Each name it ends up holding
            // is appended to filesToLoad if absent, so dependencies are fetched after the bundles
            // listed first.
            List<String> needsToLoad = new List<String>();
            foreach (var item in filesToLoad) {
                Singleton<AssetBundleManager>.Instance.GetAssetBundleDependencies(item, ref needsToLoad);
            }

            foreach (var item in needsToLoad) {
                if (!filesToLoad.Contains(item)) {
                    filesToLoad.Add(item);
                }
            }

            fileLoadedCount = 0;

            // When static data must be checked and no resources initializer exists yet, the
            // initializer is fetched first, and DownloadNextFile runs from its success callback.
            if (Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA && PlayliveManager.ResourcesInitializer == null) {
                StartCoroutine(GetResourceInitializerCoroutine(DownloadNextFile, GetResourceFail));
            } else {
                DownloadNextFile();
            }
        }

        public void SetAutoDestroy() {
            this.autoDestroy = true;
        }

        protected override void GetResourceSuccess(bool useStreaming, FileHandlerWithLocalContent item) {
            item.Label = ParsePlatformResourceToFile(item.Label);
            base.GetResourceSuccess(useStreaming, item);
        }

        protected override void DownloadContentSuccess(FileHandlerWithLocalContent fh) {
            // Any content, even one partial stream fragment, arms the 20-second restart countdown;
            // OnFileLoaded clears it once the file is complete.
            restartTimer = 20;

			// The service label is turned back into the local file name before saving. For
			// example, with platform name P, "level-P_hd" becomes "level.hd".
			string fileName = ParsePlatformResourceToFile(fh.FileName);
            if (fh.UseStreaming) {
                List<byte[]> parts = fh.GetStreamedFragments();
                var isStreamingFinished = fh.IsStreamingFinished;

                if (parts != null) {
                    // Each batch of fragments is written from the stored offset, and the returned
                    // offset is kept for the next batch. The file's date is Updated, or Created if
                    // Updated is null.
                    fh.offset = TdF.FileManagement.FileManager.Instance.SaveStreamedFile(fileName, fh.Updated == null ? fh.Created : fh.Updated, parts, fh.offset, isStreamingFinished, fh.Version);
                }

                if (isStreamingFinished) {
                    fh.offset = 0;
                    OnFileLoaded();
                }
            } else {
                // A non-streamed response with no content neither saves the file nor counts it as
                // loaded.
                if (fh.Content != null) {
                    TdF.FileManagement.FileManager.Instance.SaveFile(fileName, fh.Updated == null ? fh.Created : fh.Updated, fh.Content, fh.Version, false);
                    OnFileLoaded();
                }
            }
        }

        protected override void PostDownloading() {
            base.PostDownloading();
            // The Unity object check skips a loader that is unassigned or destroyed.
            // StartLoading() on the base loader still requires the platform manifest.
            if (Loader) {
                Loader.StartLoading();
            }

            retryTimer = -1;
            restartTimer = -1;
        }

        protected override void DownloadNextFile() {

            // When the static-data flag is off, no file is requested and the process goes straight
            // to PostDownloading.
            if (fileLoadedCount < filesToLoad.Count && Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA) {

                // Example with platform name P: "level.hd" gets the suffix as "level-P.hd" and is
                // requested as "level-P_hd".
                string remapped = Singleton<AssetBundleManager>.Instance.RemapVariantName(filesToLoad[fileLoadedCount]);
                remapped = ParseFileToPlatformResource(remapped);
                if (remapped.EndsWith(".hd")) {
                    remapped = remapped.Replace(".hd", "_hd");
                }else if (remapped.EndsWith(".sd")) {
                    remapped = remapped.Replace(".sd", "_sd");
                }

                // A request is only sent when no handler exists yet for this label.
                if (!CheckExistanceOfFileHandler(remapped)) {
                    var request = Registry.FileResourceRequestFactory.PrepareGetResourceByLabelRequest(remapped, 129u);
                    StartCoroutine(GetResourceDetailsCoroutine(request, (fileHandlerWithLocalContent) => {
                        GetResourceSuccess(false, fileHandlerWithLocalContent);
                    }, GetResourceFail));
                }
            } else {
                PostDownloading();
            }

        }

        protected override void OnFileLoaded() {
            retryTimer = -1;
            restartTimer = -1;
            base.OnFileLoaded();
        }

        #region Platform label methods

        /// <summary>
        /// Inserts "-" plus the platform name before the first dot, unless the first part already
        /// ends with it. For example, "a.b.hd" becomes "a-P.b.hd".
        /// </summary>
        protected virtual string ParseFileToPlatformResource(string fileName) {

            var fileNameParts = fileName.Split('.');
            if (!fileNameParts[0].EndsWith(GetPlatformFileEnding())) {
                fileName = fileNameParts[0] + GetPlatformFileEnding();
                for (int i = 1; i < fileNameParts.Length; i++) {
                    fileName += "." + fileNameParts[i];
                }
            }

            return fileName;
        }

        protected virtual string ParsePlatformResourceToFile(string platformResourceName) {

            // A variant suffix written with an underscore is turned back into a dot and inner
            // underscores are kept, e.g. "a_b_hd" becomes "a_b.hd".
            if (platformResourceName.EndsWith("_hd") || platformResourceName.EndsWith("_sd")) {
                var nameParts = platformResourceName.Split('_');
                platformResourceName = string.Empty;
                for (int i = 0; i < nameParts.Length; i++) {
                    if (i > 0) {
                        platformResourceName += (i == nameParts.Length - 1) ? "." : "_";
                    }
                    platformResourceName += nameParts[i];
                }
            }

            // Removes the platform suffix from the part before the first dot and keeps the rest,
            // so "a-P.hd" becomes "a.hd". Names without the suffix are returned unchanged.
            var fileNameParts = platformResourceName.Split('.');
            if (fileNameParts[0].EndsWith(GetPlatformFileEnding())) {
                platformResourceName = fileNameParts[0].Remove((fileNameParts[0].Length - GetPlatformFileEnding().Length));
                for (int i = 1; i < fileNameParts.Length; i++) {
                    platformResourceName += "." + fileNameParts[i];
                }
            }

            return platformResourceName;
        }

        protected string GetPlatformFileEnding() {
            return "-" + Utility.GetPlatformName();
        }

        #endregion
    }
}
