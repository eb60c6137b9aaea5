/*
 * Marks itself ready and finishes after one frame; it skips PreProcess and PostProcess, so the
 * success callback it is given never runs.
 */
using System;
using System.Collections;
using TdF.ResourcesManagement;

namespace TdF.Loaders.Behaviours
{
    public class AdditionalStaticDataFromBundlesLoading : LoadingBehaviour
    {
        private int filesToLoadCount;
        private int loadedFilesCount;

        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            isReady = true;
            yield return null;
        }
    }
}
