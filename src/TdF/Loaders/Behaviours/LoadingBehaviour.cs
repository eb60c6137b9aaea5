/*
 * Base step for the Loader chain, reporting progress as 0 or 1. PreProcess must run first: it
 * clears isReady and stores the callbacks that PostProcess (success) and OnProcessFailed (failure)
 * later invoke. Subclasses override LoadingProcess and poll their own flags between those two
 * calls.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TdF.Loaders.Behaviours
{
    public class LoadingBehaviour : MonoBehaviour
    {
        [Header("Behaviour Info")]
        public string LoadingProcessName;
        public string DisplayableDescriptionLocalizationID;
        [SerializeField] protected bool isReady = false;

        protected Action<LoadingBehaviour> onProcessSuccess;
        protected Action<LoadingBehaviour, Exception> onProcessFail;

        /// <summary>
        /// Loader reads this as 0 for current or pending and 1 for done.
        /// </summary>
        public virtual float LoadingProgress { get { return isReady ? 1 : 0; } }

        public virtual IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            PreProcess(onSuccess, onFail);
            yield return null;
            PostProcess();
        }

        /// <summary>
        /// Overrides call this base version first, then clear their own flags.
        /// </summary>
        protected virtual void PreProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
        {
            isReady = false;
            onProcessSuccess = onSuccess;
            onProcessFail = onFail;
        }

        protected virtual void PostProcess()
        {
            // Set before the callback, so Loader progress already counts this step when its
            // success hook runs.
            isReady = true;
            if (onProcessSuccess != null)
                onProcessSuccess(this);
        }

        /// <summary>
        /// isReady stays false here, so the step keeps reading 0 and remains CurrentBehavior.
        /// </summary>
        protected virtual void OnProcessFailed(Exception ex)
        {
            StopCoroutine("LoadingProcess");
            if (onProcessFail != null)
                onProcessFail(this, ex);
        }
    }
}
