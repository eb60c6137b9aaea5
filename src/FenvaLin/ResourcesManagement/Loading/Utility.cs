using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading {
    /// <summary>
    /// Platform naming of the bundles: files on the server carry the platform name in their label.
    /// </summary>
    public static class Utility {
        public static string GetPlatformName() {
            switch (Application.platform) {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                default:
                    return "Standalone";
            }
        }

        /// <summary>
        /// Bundles can be loaded only once the platform manifest, which lists their dependencies,
        /// has been loaded.
        /// </summary>
        public static bool IsPlatformManifestLoaded() {
            return Singleton<AssetBundleManager>.Instance.ManifestLoaded;
        }
    }
}
