/*
 * Pairs a loaded Unity AssetBundle with a reference count that starts at 1 when wrapped.
 */
using UnityEngine;

namespace FenvaLin.ResourcesManagement {
	public class LoadedAssetBundle {
		public AssetBundle AssetBundle;
		public int ReferenceCount;

		public LoadedAssetBundle(AssetBundle assetBundle) {
			this.AssetBundle = assetBundle;
			this.ReferenceCount = 1;
		}
	}
}
