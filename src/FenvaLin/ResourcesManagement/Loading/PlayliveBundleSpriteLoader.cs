/*
 * Loads a Sprite from a cached asset bundle into loadedSprite, which is readable through
 * LoadedSprite. The bundle name is first remapped to its variant, and the bundle and its
 * dependencies are loaded from the file cache. Success is then reported through the base loader's
 * callback, and autoDestroy applies.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class PlayliveBundleSpriteLoader : PlayliveBundleAssetLoader {

        [SerializeField] protected Sprite loadedSprite;

        public Sprite LoadedSprite {
            get { return loadedSprite; }
        }

        #region Protected methods

        protected override IEnumerator LoadingCoroutine() {
            //---Keitimas dèl SD ir HD splitinimo---
            assetBundleName = Singleton<AssetBundleManager>.Instance.RemapVariantName(assetBundleName);
            LoadAssetBundleWithDependencies(AssetBundleName);

            var request = Singleton<AssetBundleManager>.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(Sprite));
            // With no request, loadedSprite keeps its previous value and neither the callback nor
            // auto-destroy runs.
            if (request == null) {
                yield break;
            }

            yield return StartCoroutine(request);

            loadedSprite = request.GetAsset<Sprite>();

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
