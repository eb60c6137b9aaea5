using System;
using TdF.Player;
using UnityEngine;

public class ClanDataBrigde : MonoBehaviour {

    private void Start()
    {
        // Subscribes in Start and unsubscribes in OnDestroy, so a destroyed bridge never receives
        // the clan module's requests.
        Selrolor.Social.Clans.ClanPlayerInfoPlaylive.OnPlayerProfileIDRequested += GetPlayersProfileID;
    }

    private void OnDestroy()
    {
        Selrolor.Social.Clans.ClanPlayerInfoPlaylive.OnPlayerProfileIDRequested -= GetPlayersProfileID;
    }

    private void GetPlayersProfileID(Action<string> callback)
    {
        // Assumes a profile is already loaded; GetProfile() is used without a null check.
        callback.Invoke(PlayerProfile.Instance.GetProfile().Id);
    }
}
