/*
 * Loads a GameObject prefab from a locally cached asset bundle, spawns one copy and reports
 * success through the base loader's callback. The bundle name is first remapped to its variant.
 * The bundle and its dependencies are read from the file cache before the asset request is made.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class PlayliveBundleAssetLoader : PlayliveBundleBaseLoader {

        [Header("Asset")]
        [SerializeField] protected string assetBundleName;
        [SerializeField] protected string assetName;

        public string AssetBundleName {
            get { return assetBundleName; }
            set { assetBundleName = value; }
        }

        public string AssetName {
            get { return assetName; }
            set { assetName = value; }
        }

        protected override IEnumerator LoadingCoroutine() {
            //---Keitimas dèl SD ir HD splitinimo---
            assetBundleName = Singleton<AssetBundleManager>.Instance.RemapVariantName(assetBundleName);
            // The success flag returned here is not used, so the asset request follows either way.
            LoadAssetBundleWithDependencies(AssetBundleName);

            var request = Singleton<AssetBundleManager>.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
            // With no request the coroutine stops before the callback and before auto-destroy.
            if (request == null) {
                yield break;
            }

            yield return StartCoroutine(request);

            var prefab = request.GetAsset<GameObject>();
            if (prefab != null) {
                Instantiate(prefab);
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
