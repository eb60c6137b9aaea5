/*
 * Calls GameDataManager.Load, waits one frame and marks itself ready; it skips PreProcess and
 * PostProcess, so no success callback fires.
 */
using System;
using System.Collections;

namespace TdF.Loaders.Behaviours
{
    public class StaticDataLoading : LoadingBehaviour
    {
        public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            GameDataManager.Instance.Load();
            yield return null;
            isReady = true;
        }
    }
}
