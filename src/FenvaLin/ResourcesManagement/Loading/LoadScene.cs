/*
 * Loads a level from an asset bundle, either additively or replacing the open scenes, logs the
 * elapsed real time and destroys the loader. It is the custom step that LoadBase runs after the
 * manifest request.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class LoadScene : LoadBase {

        [Header("Scene")]
        [SerializeField] private string sceneAssetBundle;
        [SerializeField] private string levelName;
        [SerializeField] private bool isAdditive;

        #region Protected methods

        protected override IEnumerator CustomActionAsync() {
            var startTime = Time.realtimeSinceStartup;

            var request = Singleton<AssetBundleManager>.Instance.LoadLevelAsync(sceneAssetBundle, levelName, isAdditive);
            // A null request ends the coroutine without logging; the base sequence then destroys
            // the object.
            if (request == null) {
                yield break;
            }

            yield return StartCoroutine(request);

            var elapsedTime = Time.realtimeSinceStartup - startTime;
            Debug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds");

            Destroy(gameObject);
	    }

        #endregion
    }
}
