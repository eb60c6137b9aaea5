using System;
using TdF.Player;
using UnityEngine;

public class ClanDataBrigde : MonoBehaviour {

    private void Start()
    {
        // Subscribes in Start and unsubscribes in OnDestroy, so a destroyed bridge never receives
        // the clan module's requests.
        Selrolor.Social.Clans.ClanPlayerInfoPlaylive.OnPlayerProfileIDRequested += GetPlayersProfileID;
        Selrolor.Social.Clans.ClanDetailController.KickPlayer += KickPlayer;
    }

    private void OnDestroy()
    {
        Selrolor.Social.Clans.ClanPlayerInfoPlaylive.OnPlayerProfileIDRequested -= GetPlayersProfileID;
        Selrolor.Social.Clans.ClanDetailController.KickPlayer -= KickPlayer;
    }

    private void GetPlayersProfileID(Action<string> callback)
    {
        // Assumes a profile is already loaded; GetProfile() is used without a null check.
        callback.Invoke(PlayerProfile.Instance.GetProfile().Id);
    }

    /// <summary>
    /// Only the clan's owner is offered the kick, so the member is removed from the player's own
    /// clan.
    /// </summary>
    private void KickPlayer(string memberID)
    {
        Selrolor.Social.Clans.PlayliveCoroutineHandler.Instance.StartCoroutine(Selrolor.Social.Clans.PlayliveCoroutineHandler.Instance.KickClanMember(Selrolor.Social.Clans.ClanSystem.myClansID, memberID, null));
    }
}
