/*
 * Lets plain classes run coroutines. Each StartCoroutine call creates its own "Coroutiner"
 * GameObject that survives scene loads, runs the routine on a CoroutinerInstance and destroys that
 * object once the routine finishes. The delay helpers wrap an Action in such a routine and wait
 * either in scaled game time or in real time.
 */
using System.Collections;

using UnityEngine;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
    public class Coroutiner
    {
        public static Coroutine StartCoroutine(IEnumerator iterationResult)
        {
            GameObject coroutinerGameObject = new GameObject("Coroutiner");
            MonoBehaviour.DontDestroyOnLoad(coroutinerGameObject);
            CoroutinerInstance coroutiner = coroutinerGameObject.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;            
            return coroutiner.ProcessWork(iterationResult);
        }

        public static void CallMethodWithDelay(System.Action method, float delayInSeconds)
        {
            StartCoroutine(_CallMethodWithDelay(method, delayInSeconds));
        }

        public static void CallMethodWithDelayUnscaled(System.Action method, float delayInSeconds)
        {
            StartCoroutine(_CallMethodWithDelayUnscaled(method, delayInSeconds));
        }

        private static IEnumerator _CallMethodWithDelay(System.Action method, float delayInSeconds)
        {
            yield return new WaitForSeconds(delayInSeconds);
            method();
        }

        private static IEnumerator _CallMethodWithDelayUnscaled(System.Action method, float delayInSeconds)
        {
            yield return WaitForRealSeconds(delayInSeconds);
            method();
        }

        /// <summary>
        /// Polls realtimeSinceStartup once per frame, so the wait ignores Time.timeScale and still
        /// ends while the game is paused at timeScale 0.
        /// </summary>
        public static IEnumerator WaitForRealSeconds(float time)
        {
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup < start + time)
            {
                yield return null;
            }
        }
    }

    public class CoroutinerInstance : MonoBehaviour
    {
        public Coroutine ProcessWork(IEnumerator iterationResult)
        {
            return StartCoroutine(DestroyWhenComplete(iterationResult));
        }

        public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
        {
            // Waiting on the nested coroutine keeps the host object alive until the routine, with
            // its own nested yields, completes; only then is the object destroyed.
            yield return StartCoroutine(iterationResult);
            Destroy(gameObject);
        }
    }
}
