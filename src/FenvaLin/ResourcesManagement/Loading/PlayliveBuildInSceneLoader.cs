/*
 * Loads a scene that is built into the player, by name rather than from a bundle. It uses either
 * LoadSceneAsync or the blocking LoadScene, then runs the success callback and destroys itself if
 * autoDestroy is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FenvaLin.ResourcesManagement.Loading {
    public class PlayliveBuildInSceneLoader : PlayliveBundleBaseLoader {

        [Header("Scene")]
        [SerializeField] private string levelName;
        [SerializeField] private bool isAsync;
        [SerializeField] private bool isAdditive;

        public string SceneName {
            get { return levelName; }
        }

        /// <summary>
        /// Unlike the base StartLoading(), this skips the platform-manifest check and leaves
        /// onLoadingSuccess unchanged.
        /// </summary>
        public override void StartLoading() {
            RunLoadingProcess();
        }

        protected override IEnumerator LoadingCoroutine() {

            if (isAsync) {
                AsyncOperation loadingRequest = SceneManager.LoadSceneAsync(SceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                // With no operation the coroutine ends without calling onLoadingSuccess or
                // destroying the object.
                if (loadingRequest == null) {
                    yield break;
				}

                yield return loadingRequest;
			} else {
				// The synchronous load only completes on the next frame, so the success callback
				// waits one frame until the scene is active.
				SceneManager.LoadScene(SceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
				yield return null;
			}

            if (onLoadingSuccess != null) {
                onLoadingSuccess();
            }

            if (autoDestroy) {
                Destroy(gameObject);
            }
        }
    }
}
