/*
 * Loads a Texture from a cached asset bundle into loadedTexture, which is readable through
 * LoadedTexture. The bundle name is first remapped to its variant, and the bundle and its
 * dependencies are loaded from the file cache. Success is then reported through the base loader's
 * callback, and autoDestroy applies.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class PlayliveBundleImageLoader : PlayliveBundleAssetLoader {

        [SerializeField] protected Texture loadedTexture;

        public Texture LoadedTexture {
            get { return loadedTexture; }
        }

        #region Protected methods

        protected override IEnumerator LoadingCoroutine() {
            //---Keitimas dèl SD ir HD splitinimo---
            assetBundleName = Singleton<AssetBundleManager>.Instance.RemapVariantName(assetBundleName);
            LoadAssetBundleWithDependencies(AssetBundleName);

            var request = Singleton<AssetBundleManager>.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(Texture));
            // With no request, loadedTexture keeps its previous value and neither the callback nor
            // auto-destroy runs.
            if (request == null) {
                yield break;
            }

            yield return StartCoroutine(request);

            loadedTexture = request.GetAsset<Texture>();

            if (onLoadingSuccess != null) {
                onLoadingSuccess();
            }

            if (autoDestroy) {
                Destroy(gameObject);
            }
        }

        #endregion
    }
}
