/*
 * Base for self-destroying bundle loaders. When started, the object detaches to the scene root, is
 * kept across scene loads, points the AssetBundleManager at the application data folder and waits
 * for the bundle manifest. It then runs the subclass step and destroys itself. Subclasses override
 * CustomActionAsync, and each step is awaited before the next one starts.
 */
using System.Collections;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    public class LoadBase : MonoBehaviour {

        [Header("Base")]
        [SerializeField] protected bool downloadAtStart = false;

        #region Unity methods

        protected virtual void Start() {
            if (downloadAtStart) {
                StartDownload();
            }
        }

        #endregion

        #region Public methods

        public virtual void StartDownload() {
            StartCoroutine(StartDownloading());
        }

        protected virtual IEnumerator StartDownloading() {
            // DontDestroyOnLoad in Initialize only works on root objects, so the parent is dropped
            // first; passing true keeps the object's world position.
            transform.SetParent(null, true);
            yield return StartCoroutine(Initialize());
            yield return StartCoroutine(CustomActionAsync());
            Destroy(gameObject);
        }

        #endregion

        #region Protected methods

        protected virtual IEnumerator Initialize() {
            DontDestroyOnLoad(gameObject);
            // Bundles are looked up relative to Application.dataPath, with a trailing slash added
            // so bundle names can be appended directly.
            Singleton<AssetBundleManager>.Instance.SetSourceAssetBundleURL(Application.dataPath + "/");
            var request = Singleton<AssetBundleManager>.Instance.LoadAssetBundleManifest();
            if (request != null) {
                yield return StartCoroutine(request);
            }
        }

        protected virtual IEnumerator CustomActionAsync() {
            // Nothing to load/action for this coroutine, override child procedure, if needed
            yield return null;
        }

        #endregion
    }
}
