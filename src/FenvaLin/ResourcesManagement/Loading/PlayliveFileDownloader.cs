/*
 * Fetches a list of files in order, one at a time. For each label it reuses the handler kept from
 * an earlier try, or asks the server for the file's details, then lets FileManager decide whether
 * the saved copy is current. Outdated files are downloaded and saved; current ones count as loaded
 * at once. Each finished file advances fileLoadedCount and starts the next. The success callback
 * runs when the list is exhausted, and the first failure calls the fail callback and stops the run
 * until Retry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenvaLin.ResourcesManagement.Handlers;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.Resources;
using TdF.FileManagement;
using TdF.ResourcesManagement.Loading;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    /// <summary>
    /// Fetches the listed files one by one through the server's file resources. A file whose copy
    /// on the device is current is taken from there; any other is downloaded and saved through the
    /// FileManager. When the first download begins, the start is reported, so a progress dialog can
    /// show it.
    /// </summary>
    public class PlayliveFileDownloader : MonoBehaviour, IPlayliveDownloader {
        /// <summary>
        /// Sent with every request for a resource by label.
        /// </summary>
        protected const uint RESOURCE_VERSION = 129u;

        [Header("Files")]
        [SerializeField] protected List<string> filesToLoad = new List<string>();

        /// <summary>
        /// Serves both as the index of the file being handled and as the count of finished files.
        /// DownloadNextFile reads it and OnFileLoaded advances it.
        /// </summary>
        protected int fileLoadedCount = 0;
        /// <summary>
        /// Kept across Retry, so files the server has already described are not asked for again.
        /// </summary>
        protected List<FileHandlerWithLocalContent> fileHandlers = new List<FileHandlerWithLocalContent>();

        public Action<PlayliveFileDownloader> OnDownloadingStart;
        protected Action onDownloadingDone;
        protected Action<Exception> onDownloadingFail;

        private bool downloadStartReported = false;

        #region IPlayliveDownloader

        public float DownloadProgress {
            // Example: 3 of 4 files done gives 0.75. An empty list gives 0 instead of dividing by
            // zero.
            get { return filesToLoad.Count == 0 ? 0f : Mathf.Clamp01((float)fileLoadedCount / filesToLoad.Count); }
        }

        /// <summary>
        /// Bytes of the files found on the server so far.
        /// </summary>
        public long DownloadSize {
            // A size the server did not give counts as 0.
            get { return fileHandlers.Sum(f => f.Size ?? 0); }
        }

        public List<string> FilesToLoad {
            get { return filesToLoad; }
        }

        public void Abort() {
            // No callback runs, and the index stays where it was until DownloadFiles resets it.
            StopAllCoroutines();
        }

        #endregion

        public void SetFilesToDownload(List<string> files) {
            // Copied, so later changes to the caller's list do not affect the run.
            filesToLoad = new List<string>(files);
        }

        public void RunDownloadingProcess(Action onSuccess, Action<Exception> onFail) {
            RunDownloadingProcess(onSuccess, onFail, null);
        }

        public virtual void RunDownloadingProcess(Action onSuccess, Action<Exception> onFail, Action<PlayliveFileDownloader> onStart) {
            // Stored for the whole run, because success and failure are reported from later
            // coroutine steps.
            OnDownloadingStart = onStart;
            onDownloadingDone = onSuccess;
            onDownloadingFail = onFail;
            DownloadFiles();
        }

        /// <summary>
        /// Starts again from the first file; the callbacks given to RunDownloadingProcess stay.
        /// </summary>
        public void Retry() {
            StopAllCoroutines();
            DownloadFiles();
        }

        protected virtual void DownloadFiles() {
            fileLoadedCount = 0;
            DownloadNextFile();
        }

        protected virtual void DownloadNextFile() {
            // A file is handled only after the previous one has finished. That happens at once for
            // a current file, or from a coroutine for one that is downloaded.
            if (fileLoadedCount < filesToLoad.Count) {
                string label = filesToLoad[fileLoadedCount];
                if (!CheckExistanceOfFileHandler(label)) {
                    // An unknown file is asked for by its label, and the reply goes to
                    // GetResourceSuccess without streaming.
                    var request = Registry.FileResourceRequestFactory.PrepareGetResourceByLabelRequest(label, RESOURCE_VERSION);
                    StartCoroutine(GetResourceDetailsCoroutine(request, (fileHandler) => GetResourceSuccess(false, fileHandler), GetResourceFail));
                }
            } else {
                PostDownloading();
            }
        }

        /// <summary>
        /// A file already known (from an earlier try) is handled again without asking the server;
        /// returns whether it was known.
        /// </summary>
        protected bool CheckExistanceOfFileHandler(string label) {
            var known = fileHandlers.Find(f => f.Label == label || f.FileName == label);
            if (known == null) {
                return false;
            }
            HandleFile(known);
            return true;
        }

        protected IEnumerator GetResourceDetailsCoroutine(IRequest<FileHandler> request, Action<FileHandlerWithLocalContent> callback, Action<Exception> errorCallback) {
            // The details give the file's path. The content download is only prepared here and is
            // sent later by DownloadContent.
            yield return request.Send();
            if (request.IsSuccessful) {
                IBinaryDownloadRequest contentRequest = Registry.ExternalDownloadRequestFactory.PrepareDownloadBinaryRequest(request.Result.Path);
                callback(new FileHandlerWithLocalContent(request.Result, contentRequest));
            } else {
                errorCallback(request.Error);
            }
        }

        /// <summary>
        /// Fetches all settings and items (an empty label matches every one) and all IAP packages
        /// once, for PlayliveManager to read instead of asking the server again. Stops at the first
        /// failure.
        /// </summary>
        protected IEnumerator GetResourceInitializerCoroutine(Action onSuccess, Action<Exception> onFail) {
            var resources = new ResourcesInitializer();
            Exception error = null;
            Action<Exception> onError = (ex) => error = ex;

            // Each request runs only if the ones before it succeeded, because onError records the
            // failure and the later steps check it.
            yield return new PlayliveTrainingRequests().GetSettingsCoroutine(string.Empty, (settings) => resources.Settings = new List<Setting>(settings), onError);
            if (error == null) {
                yield return new PlayliveTrainingRequests().LoadStaticDataCoroutine(string.Empty, (items) => resources.Items = new List<Item>(items), onError);
            }
            if (error == null) {
                yield return new PlayliveIAPRequests().GetIAPPackagesCoroutine((packages) => resources.IAPPackages = new List<IAPPackage>(packages), onError);
            }
            if (error != null) {
                onFail(error);
                yield break;
            }
            // Published only when all three requests succeeded.
            PlayliveManager.ResourcesInitializer = resources;
            onSuccess();
        }

        protected virtual void GetResourceSuccess(bool useStreaming, FileHandlerWithLocalContent item) {
            item.UseStreaming = useStreaming;
            // Guarded so a handler is listed only once, even when it is handled again.
            if (!fileHandlers.Contains(item)) {
                fileHandlers.Add(item);
            }
            HandleFile(item);
        }

        protected virtual void GetResourceFail(Exception exception) {
            Debug.LogError("[PlayliveFileDownloader] " + exception.Message);
            // The run stops here: no next file is started, and Retry begins again from the first
            // file.
            if (onDownloadingFail != null) {
                onDownloadingFail(exception);
            }
        }

        private void HandleFile(FileHandlerWithLocalContent item) {
            // The update time is used, or the creation time when the file was never updated,
            // together with version, size and checksum.
            if (Singleton<FileManager>.Instance.FileNeedUpdate(item.FileName, item.Updated ?? item.Created, item.Version, item.Size, item.Checksum)) {
                ReportDownloadStart();
                StartCoroutine(DownloadContentCoroutine(item));
            } else {
                OnFileLoaded();
            }
        }

        private void ReportDownloadStart() {
            // The flag is never cleared, so the start is reported at most once per downloader,
            // even across Retry.
            if (downloadStartReported) {
                return;
            }
            downloadStartReported = true;
            if (OnDownloadingStart != null) {
                OnDownloadingStart(this);
            }
            if (Singleton<PlayliveManager>.Instance.OnDownloadStarted != null) {
                Singleton<PlayliveManager>.Instance.OnDownloadStarted(this);
            }
        }

        private IEnumerator DownloadContentCoroutine(FileHandlerWithLocalContent item) {
            yield return item.DownloadContent();
            // A download without content fails the run with its own error, or with a new one
            // naming the file.
            if (item.HasContent) {
                DownloadContentSuccess(item);
            } else {
                GetResourceFail(item.Error ?? new Exception("No content for " + item.FileName));
            }
        }

        protected virtual void DownloadContentSuccess(FileHandlerWithLocalContent fh) {
            // Saved with the same time and version that FileNeedUpdate was given.
            Singleton<FileManager>.Instance.SaveFile(fh.FileName, fh.Updated ?? fh.Created, fh.Content, fh.Version, false);
            OnFileLoaded();
        }

        protected virtual void OnFileLoaded() {
            // Advancing here drives the loop, since each finished file starts the next.
            fileLoadedCount++;
            DownloadNextFile();
        }

        protected virtual void PostDownloading() {
            if (onDownloadingDone != null) {
                onDownloadingDone();
            }
        }
    }
}
