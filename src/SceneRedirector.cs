using System;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Changes scene. A scene built into the game loads by name; any other is loaded from its
/// downloaded asset bundle by a scene loader that removes itself once done.
/// </summary>
public static class SceneRedirector
{
	public static void LoadScene(string sceneName, string sceneAssetBundle = null)
	{
		if (string.IsNullOrEmpty(sceneAssetBundle))
		{
			SceneManager.LoadScene(sceneName);
			return;
		}
		StartSceneLoader(sceneName, sceneAssetBundle, false, null);
	}

	/// <summary>
	/// The scene is added to the open ones; onLoaded runs once it is there.
	/// </summary>
	public static void LoadSceneAdditively(string sceneName, string sceneAssetBundle, Action onLoaded)
	{
		StartSceneLoader(sceneName, sceneAssetBundle, true, onLoaded);
	}

	private static void StartSceneLoader(string sceneName, string sceneAssetBundle, bool additive, Action onLoaded)
	{
		// The bundles can be loaded only after the platform manifest.
		if (!Utility.IsPlatformManifestLoaded())
		{
			Singleton<AssetBundleManager>.Instance.LoadAssetBundleManifest();
		}
		var loader = new GameObject("SceneLoader_" + sceneName).AddComponent<PlayliveBundleSceneLoader>();
		loader.SceneName = sceneName;
		loader.SceneAssetBundleName = sceneAssetBundle;
		loader.IsAdditive = additive;
		loader.autoDestroy = true;
		loader.StartLoading(onLoaded);
	}
}
