using FenvaLin.ResourcesManagement.Loading;
using TdF.FileManagement;
using UnityEngine;
using UnityEngine.UI;

namespace TdF.ResourcesManagement.Loading
{
	/// <summary>
	/// Puts a sprite of a graphics bundle on an image. The bundle is loaded from its downloaded
	/// file when needed; a sprite the bundle lacks is looked up in Resources.
	/// </summary>
	public static class SpriteLoader
	{
		/// <summary>
		/// With preserveAspect the sprite keeps its proportions in the image. When no sprite is found
		/// the image keeps what it shows, or is hidden with hideIfMissing.
		/// </summary>
		public static void LoadSprite(Image image, string assetBundleName, string spriteName, bool preserveAspect = true, bool hideIfMissing = false)
		{
			if (image == null)
			{
				return;
			}
			Sprite sprite = LoadSprite(assetBundleName, spriteName);
			if (sprite != null)
			{
				image.sprite = sprite;
				image.preserveAspect = preserveAspect;
				image.enabled = true;
			}
			else if (hideIfMissing)
			{
				image.enabled = false;
			}
		}

		private static Sprite LoadSprite(string assetBundleName, string spriteName)
		{
			AssetBundleManager bundles = Singleton<AssetBundleManager>.Instance;
			string bundleName = bundles.RemapVariantName(assetBundleName);
			if (!bundles.IsAssetBundleLoaded(bundleName) && Singleton<FileManager>.Instance.FileExists(bundleName))
			{
				bundles.LoadAssetBundle(bundleName, Singleton<FileManager>.Instance.LoadFile(bundleName), false);
			}
			if (bundles.IsAssetBundleLoaded(bundleName))
			{
				return bundles.LoadAssetAsync(bundleName, spriteName, typeof(Sprite)).GetAsset<Sprite>();
			}
			return Resources.Load<Sprite>(spriteName);
		}
	}
}
