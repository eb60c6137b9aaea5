/*
 * Loads a TextAsset from a cached asset bundle into loadedXML, which is readable through
 * LoadedXML; the text is not parsed here. The bundle name is first remapped to its variant, and
 * the bundle and its dependencies are loaded from the file cache. Success is then reported through
 * the base loader's callback.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class PlayliveBundleXMLLoader : PlayliveBundleAssetLoader {

        [SerializeField] protected TextAsset loadedXML;

        public TextAsset LoadedXML {
            get { return loadedXML; }
        }

        #region Protected methods

        protected override IEnumerator LoadingCoroutine() {
            //---Keitimas dèl SD ir HD splitinimo---
            assetBundleName = Singleton<AssetBundleManager>.Instance.RemapVariantName(assetBundleName);
            LoadAssetBundleWithDependencies(AssetBundleName);

            var request = Singleton<AssetBundleManager>.Instance.LoadAssetAsync(assetBundleName, assetName, typeof(TextAsset));
            // With no request, loadedXML keeps its previous value and neither the callback nor
            // auto-destroy runs.
            if (request == null) {
                yield break;
            }

            yield return StartCoroutine(request);

            loadedXML = request.GetAsset<TextAsset>();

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
