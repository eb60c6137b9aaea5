/*
 * Loads one GameObject prefab from an asset bundle, spawns a copy in the scene, logs how long the
 * load took in real time, and then destroys this loader object. It is the custom step that
 * LoadBase runs after the bundle manifest has been requested.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class LoadAsset : LoadBase {

        [Header("Asset")]
        [SerializeField] private string assetBundleName;
        [SerializeField] private string assetName;

        protected override IEnumerator CustomActionAsync() {
            var startTime = Time.realtimeSinceStartup;

            var request = Singleton<AssetBundleManager>.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
            // With no request the coroutine ends at once, without logging; LoadBase's
            // StartDownloading still destroys the object afterwards.
            if (request == null) {
                yield break;
            }

            yield return StartCoroutine(request);

            var prefab = request.GetAsset<GameObject>();
            if (prefab != null) {
                Instantiate(prefab);
            }

            var elapsedTime = Time.realtimeSinceStartup - startTime;
            Debug.Log(this.assetName + (prefab == null ? " was not" : " was") + " loaded successfully in " + elapsedTime + " seconds");
            Destroy(gameObject);
        }
    }
}
