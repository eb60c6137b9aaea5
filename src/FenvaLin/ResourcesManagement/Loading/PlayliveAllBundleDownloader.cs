/*
 * Downloads every asset bundle that the resource service lists for the current platform, instead
 * of a fixed list. RunDownloadingProcess stores the three callbacks and asks for all matching
 * resources. Each returned file is wrapped with a binary download request, its name is added once
 * to filesToLoad, and it is handed to GetResourceSuccess. Unlike the base downloader, this path
 * sends the request without checking whether the platform manifest is loaded.
 */
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using FenvaLin.ResourcesManagement.Handlers;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class PlayliveAllBundleDownloader : PlayliveBundleDownloader {
        public override void RunDownloadingProcess(Action onSuccess, Action<Exception> onFail, Action<PlayliveFileDownloader> onStart) {
            OnDownloadingStart = onStart;
            onDownloadingDone = onSuccess;
            onDownloadingFail = onFail;
            GetAllAssetBundles();
        }

        protected virtual void GetAllAssetBundles() {

            // The "Platform" search key is matched against the current platform name, Strict is
            // off and the version is fixed.
            var crRequestHandlers = new ResourceCriteria();
            crRequestHandlers.Searches.Add("Platform", Utility.GetPlatformName());
            crRequestHandlers.Version = 129u;
            crRequestHandlers.Strict = false;
            var request = Registry.FileResourceRequestFactory.PrepareGetResourcesRequest(crRequestHandlers);

            StartCoroutine(GetManyResourcesDetailsCoroutine(request,
                (fileHandlerWithLocalContent) => {
                    // Streaming is off for these files, and the overridden GetResourceSuccess
                    // turns each label back into a local file name.
                    GetResourceSuccess(false, fileHandlerWithLocalContent);
                }, 
                GetResourceFail));
        }

        protected IEnumerator GetManyResourcesDetailsCoroutine(IRequest<IList<FileHandler>> request, Action<FileHandlerWithLocalContent> callback, Action<Exception> errorCallback = null) {
            // Waits for the list request. On success each entry goes to the callback in list
            // order; otherwise the request error goes to errorCallback.
            yield return request.Send();
            if (request.IsSuccessful) {
                for (int i = 0; i < request.Result.Count; i++) {
                    IBinaryDownloadRequest r = Registry.ExternalDownloadRequestFactory.PrepareDownloadBinaryRequest(request.Result[i].Path);
                    var fileHandler = new FileHandlerWithLocalContent(request.Result[i], r);
                    // A name listed twice is kept once in filesToLoad, but the callback still runs
                    // for both entries.
                    if (!filesToLoad.Contains(fileHandler.FileName)) {
                        filesToLoad.Add(fileHandler.FileName);
                    }
                    callback(fileHandler);
                }
            } else {
                errorCallback(request.Error);
            }
        }
    }
}
