/*
 * Pushes the player's league score to their clan's leaderboard. UpdateMyLeaderboardScore runs when
 * the component is enabled, when the profile sets a league score, and when a new clan is joined.
 * It stores the score in lbScore and starts FindMyClan. FindMyClan looks up the profile's clans,
 * records the IDs in ClanSystem and, if a clan exists, chains into SendLeaderboardScore to submit
 * lbScore. OnEnable and OnDisable pair their event subscriptions.
 */
using GameAnalyticsSDK;
using Selrolor.Authentication;
using Selrolor.Playlive;
using Selrolor.Playlive.Services;
using Selrolor.Social.Clans;
using System;
using System.Collections;
using System.Collections.Generic;
using TdF.Player;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

public class ClanLeaderboardUpdater : MonoBehaviour
{
    /// <summary>
    /// Shared by UpdateMyLeaderboardScore and SendLeaderboardScore; the value submitted is whatever
    /// this holds when the clan lookup completes, so a newer call made before then replaces an
    /// earlier score.
    /// </summary>
    int lbScore;

    void Start()
    {
    }

    void UpdateLeaderboardWithCurrentScore()
    {
        // The leaderboard score is the profile's LeagueLevel property, defaulting to 0 when it is
        // absent.
        int currentLeaderboardScore = PlayerProfile.Instance.GetPropertyAsInt("LeagueLevel", 0);
        UpdateMyLeaderboardScore(currentLeaderboardScore);
    }

    void OnJoinedNewClan()
    {
        UpdateLeaderboardWithCurrentScore();
        PlayerProfile.Instance.SetClanJoinDate(ServerTime.Now);
        PlayerInventory.Instance.ResetClanDataInternal(false);
        GameAnalytics.NewDesignEvent("Club:Joined");
    }

    void OnEnable()
    {
        if (PlayerProfile.Instance != null)
        {
            PlayerProfile.Instance.OnLeagueScoreAdded += UpdateClanRevenueCounter;
            PlayerProfile.Instance.OnLeagueScoreSet += UpdateMyLeaderboardScore;
        }

        // This is a static event, so it is removed in OnDisable; otherwise re-enabling would add a
        // second handler and each join would run twice.
        ClanDetailController.OnJoinedNewClan += OnJoinedNewClan;

        UpdateLeaderboardWithCurrentScore();
    }

    void OnDisable()
    {
        if (PlayerProfile.Instance != null)
        {
            PlayerProfile.Instance.OnLeagueScoreAdded -= UpdateClanRevenueCounter;
            PlayerProfile.Instance.OnLeagueScoreSet -= UpdateMyLeaderboardScore;
        }

        ClanDetailController.OnJoinedNewClan -= OnJoinedNewClan;
    }

    public void UpdateMyLeaderboardScore(int score)
    {
        lbScore = score;
        Coroutiner.StartCoroutine(FindMyClan(OnClanFound));
    }

    IEnumerator FindMyClan(Action<string, string> onClanFound)
    {
        string clanID = null;
        string profileID = PlayerProfile.Instance.GetProfile().Id;

        ClanSystem.myID = profileID;

        IRequest<IList<Selrolor.Playlive.Entities.Clan>> getClanID = Registry.ClanRequestFactory.PrepareGetProfileClansRequest(profileID);
        yield return getClanID.Send();

        // With a failed request or no clan, nothing is submitted; only the first clan in the
        // result is used.
        if (getClanID.IsSuccessful && getClanID.Result.Count > 0)
        {
            clanID = getClanID.Result[0].Id;
            ClanSystem.myClansID = clanID;
            onClanFound(clanID, profileID);
        }
    }

    void OnClanFound(string _clanID, string _profileID)
    {
        Coroutiner.StartCoroutine(SendLeaderboardScore(_clanID, _profileID));
    }

    IEnumerator SendLeaderboardScore(string _clanID, string _profileID)
    {
        IRequest<Selrolor.Playlive.Entities.Score> request = null;

        try
        {
            request = Registry.ScoreRequestFactory.PrepareSubmitScoreRequest(_clanID, _profileID, lbScore);
        }
        catch (Exception ex)
        {
            PlayliveManager.Instance.HandleErrors(ex, null);
        }

        if (request != null) 
        {
            yield return request.Send();
        }
    }

    void UpdateClanRevenueCounter(int score)
    {
    }
}
