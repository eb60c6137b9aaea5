/*
 * Tests of the Loader's sequencing of loading steps, using a step that waits a frame and a tenth
 * of a second and then succeeds or fails on request, and a loader that sets a flag when everything
 * is done. Build creates the loader and its steps as child objects, all writing to one shared log,
 * and the test reads the log, the progress values and the current and previous steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TdF.Loaders;
using TdF.Loaders.Behaviours;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class LoaderTests
    {
        // A step that takes a few frames and then succeeds or fails.
        class TestStep : LoadingBehaviour
        {
            public List<string> Log;
            public bool Fail;

            public override IEnumerator LoadingProcess(Action<LoadingBehaviour> onSuccess, Action<LoadingBehaviour, Exception> onFail)
            {
                // PreProcess is called first, with the callbacks, so the step's success or failure
                // can be reported back to the loader.
                PreProcess(onSuccess, onFail);
                Log.Add("start " + LoadingProcessName);
                yield return null;
                // Yielding a frame and then a tenth of a second means no step completes in the
                // frame it starts.
                yield return new WaitForSeconds(0.1f);
                if (Fail) OnProcessFailed(new Exception("failed on purpose"));
                else PostProcess();
            }
        }

        class TestLoader : Loader
        {
            public bool Done;
            /// <summary>
            /// The steps are handed over as the loader's behaviours, and beginLoadingAtStart makes
            /// the loader start on its own, with no call from the test.
            /// </summary>
            public void Setup(List<LoadingBehaviour> steps) { loadingBehaviours = steps; beginLoadingAtStart = true; }
            protected override void OnLoadingDone() { Done = true; }
        }

        static (TestLoader, List<TestStep>, List<string>) Build(params bool[] fails)
        {
            // The loop is reset before the new objects are built, so only this build's loader
            // runs.
            EngineLoop.Reset();
            var log = new List<string>();
            var root = new GameObject("StartSceneLoader");
            var steps = new List<TestStep>();
            // One step per flag, named StepN by index; a true flag makes that step fail.
            for (int i = 0; i < fails.Length; i++)
            {
                var child = new GameObject("Step" + i);
                child.transform.SetParent(root.transform);
                TestStep step = child.AddComponent<TestStep>();
                step.LoadingProcessName = "Step" + i;
                step.Log = log;
                step.Fail = fails[i];
                steps.Add(step);
            }
            TestLoader loader = root.AddComponent<TestLoader>();
            loader.Setup(new List<LoadingBehaviour>(steps));
            return (loader, steps, log);
        }

        [Fact]
        public void StepsRunInOrderAndTheFirstFailureStopsTheSequence()
        {
            var (loader, steps, log) = Build(false, false, false);
            Assert.True(EngineLoop.RunUntil(() => loader.Done, 100));
            Assert.Equal(new[] { "start Step0", "start Step1", "start Step2" }, log);
            Assert.Equal(1f, loader.ProcessProgress);
            Assert.Null(loader.CurrentBehavior);

            (loader, steps, log) = Build(false, true, false);
            // With the second step failing, OnLoadingDone is never reached, the third step never
            // starts, and the loader stays on the failed step.
            Assert.False(EngineLoop.RunUntil(() => loader.Done, 100));
            Assert.Equal(new[] { "start Step0", "start Step1" }, log);
            Assert.Equal(1f, steps[0].LoadingProgress);
            Assert.Equal(0f, steps[1].LoadingProgress);
            Assert.Same(steps[1], loader.CurrentBehavior);
            Assert.Same(steps[0], loader.PreviousBehavior);
            EngineLoop.Reset();
        }
    }
}
