/*
 * Runs one loading step that waits for a PlayliveFileGroupDownloader to finish. LoadingProcess
 * stores the callbacks through PreProcess, starts the downloaders with OnDownloadSuccess and
 * OnProcessFailed, then polls isLoaded each frame until the success callback sets it and
 * PostProcess reports success. Retry stops and restarts the downloaders, passing no callbacks.
 */
using System;
using System.Collections;
using TdF.ResourcesManagement.Loading;
using UnityEngine;

namespace TdF.Loaders.Behaviours
{
    public class FilesLoading : LoadingBehaviour
    {
        [Header("Files")]
        public PlayliveFileGroupDownloader groupDownloader;
        [SerializeField] protected bool isLoaded = false;

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);

            // Unity's bool conversion treats an unassigned or destroyed downloader as false.
            if (groupDownloader)
                groupDownloader.StartDownloaders(OnDownloadSuccess, OnProcessFailed);
            else
            {
                OnProcessFailed(new Exception("groupDownloader is not assigned!"));
                // Ends the step after reporting failure, skipping PostProcess so no success is
                // reported.
                yield break;
            }

            while (!isLoaded)
            {
                yield return null;
            }

            PostProcess();
        }

        protected override void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            isLoaded = false;
        }

        private void OnDownloadSuccess()
        {
            isLoaded = true;
        }

        /// <summary>
        /// Called when the connection comes back; isLoaded is left as it is, so the polling loop
        /// keeps waiting for OnDownloadSuccess.
        /// </summary>
        public void Retry()
        {
            groupDownloader.StopDownloaders();
            groupDownloader.StartDownloaders(null, null);
        }
    }
}
