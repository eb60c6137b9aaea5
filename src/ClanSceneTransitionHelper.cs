/*
 * While enabled, subscribes to the clan system's new-view event and forwards each requested scene
 * name and load callback to an additive scene load tagged "clans-scenes". Unsubscribing in
 * OnDisable stops a disabled helper from handling requests.
 */
using System;
using UnityEngine;
using Selrolor.Social.Clans;

public class ClanSceneTransitionHelper : MonoBehaviour
{
    private void OnEnable()
    {
        ClanSystem.OnLoadingNewView += TransitionToNewScene;
    }

    private void OnDisable()
    {
        ClanSystem.OnLoadingNewView -= TransitionToNewScene;
    }

    private void TransitionToNewScene(string sceneName, Action onLoaded)
    {
        SceneRedirector.LoadSceneAdditively(sceneName, "clans-scenes", onLoaded);
    }
}
