/*
 * Runs a serialized list of LoadingBehaviour steps one by one inside a single coroutine, nesting
 * each step's LoadingProcess so the next starts only when the previous one ends. CurrentBehavior
 * is the first step at progress 0, PreviousBehavior the last at 1, and ProcessProgress their
 * average. A failure stops the outer coroutine, so OnLoadingDone runs only when the loop reaches
 * the end. StartNewLoading, OnLoadSuccess and OnLoadingDone are empty hooks for subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TdF.Loaders.Behaviours;
using UnityEngine;

namespace TdF.Loaders
{
    public class Loader : MonoBehaviour
    {
        [Header("Loader")]
        [SerializeField] protected bool beginLoadingAtStart = false;
        [SerializeField] protected List<LoadingBehaviour> loadingBehaviours;

        protected Coroutine loadingProcess;

        public LoadingBehaviour CurrentBehavior
        {
            get
            {
                LoadingBehaviour lb = null;

                try
                {
                    // First throws when no step is at 0, that is, all steps are done or the list
                    // is empty; the catch turns that into null.
                    lb = loadingBehaviours.First(loadingBehvaiour => loadingBehvaiour.LoadingProgress == 0);
                }
                catch (InvalidOperationException) { }
                catch (InvalidCastException) { }

                return lb;
            }
        }

        public LoadingBehaviour PreviousBehavior { get { return loadingBehaviours.LastOrDefault(loadingBehvaiour => loadingBehvaiour.LoadingProgress == 1); } }

        public float ProcessProgress
        {
            get
            {
                // With 5 steps and 3 at 1, this is 3/5 = 0.6; the sum is a float, so the division
                // isn't integer division.
                return loadingBehaviours.Sum(lb => lb.LoadingProgress) / TotalBehaviours;
            }
        }

        public int TotalBehaviours { get { return loadingBehaviours.Count; } }

        private void Start()
        {
            if (beginLoadingAtStart)
                RunLoadingProcess();
        }

        public virtual void RunLoadingProcess()
        {
            loadingProcess = StartCoroutine(LoadingProcess());
        }

        protected virtual IEnumerator LoadingProcess()
        {
            foreach (LoadingBehaviour loader in loadingBehaviours)
            {
                StartNewLoading(loader);
                // Waits until this step's coroutine ends, whether or not it reported success.
                yield return StartCoroutine(loader.LoadingProcess(OnLoadSuccess, OnLoadFail));
            }
            OnLoadingDone();
        }

        protected virtual void StartNewLoading(LoadingBehaviour loader)
        {
        }

        protected virtual void OnLoadSuccess(LoadingBehaviour loading)
        {
        }

        protected virtual void OnLoadFail(LoadingBehaviour loading, Exception ex)
        {
            Debug.LogError(string.Format("[Loader] Loading failed at: {0}\nException: {1}", loading.LoadingProcessName, ex.Message));
            Debug.LogError(string.Format("[Loader] Abort loading process..."));
            // Stopping the stored outer coroutine ends the foreach, so later steps and
            // OnLoadingDone don't run.
            StopCoroutine(loadingProcess);
        }

        protected virtual void OnLoadingDone()
        {
        }
    }
}
