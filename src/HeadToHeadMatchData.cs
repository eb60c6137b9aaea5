using System;
using System.Collections;
using Selrolor.Playlive.Entities;
using TdF.Player;

/// <summary>
/// State of one head-to-head series between two players, sent as the JSON body of a message to
/// both of them after every game. The two sides take turns: the one who started plays first, and
/// the series ends after RemachesCount games in total or when its expiration date passes.
/// SeenAndClaimedByPlayer and ExpirationShown belong to the receiver of the copy.
/// </summary>
public class HeadToHeadMatchData
{
    /// <summary>
    /// One game of the series: its number, who played it and who won it.
    /// </summary>
    public class HeadToHeadMatchResults
    {
        public int MatchNumber;
        public string PlayedByProfileId;
        public string WinnerProfileId;

        public bool PlayerWon => WinnerProfileId != null && WinnerProfileId.Equals(LocalProfileId());
    }

    public int MatchId;
    public string PlayerIdThatStarted;
    public string PlayerIdThatWasChallenged;
    public int MatchesPlayedByPlayerThatStarted;
    public int MatchesPlayedByPlayerThatWasChallenged;
    public int MatchesWonByPlayerThatStarted;
    public int MatchesWonByPlayerThatWasChallenged;
    public int FansWonOrLostByPlayerThatStarted;
    public int FansWonOrLostByPlayerThatWasChallenged;
    public DateTime LastTurnDate;
    public DateTime ExpirationDate;
    public bool SeenAndClaimedByPlayer;
    public bool ExpirationShown;
    public bool GameplayStartedButNotFinished;
    public int GameplaySetupStageLength;
    public bool GameplaySetupIsMountain;
    public string GameplaySetupEnvironmentUsed;

    private HeadToHeadMatchResults lastResults;

    /// <summary>
    /// A new series the local player starts against the given rival, with the stage both will
    /// race: a short one (160 to 249 columns) when asked, else 160 to 499.
    /// </summary>
    public HeadToHeadMatchData(string rivalProfileId, bool shortStage)
    {
        MatchId = UnityEngine.Random.Range(1, int.MaxValue);
        PlayerIdThatStarted = LocalProfileId();
        PlayerIdThatWasChallenged = rivalProfileId;
        LastTurnDate = ServerTime.Now;
        ExpirationDate = LastTurnDate + ExpirationTime();
        GameplaySetupStageLength = UnityEngine.Random.Range(160, shortStage ? 250 : 500);
        GameplaySetupIsMountain = UnityEngine.Random.Range(0, 2) == 1;
        var environments = Singleton<GameDataManager>.Instance.AvailableEnvironments;
        GameplaySetupEnvironmentUsed = environments != null && environments.Count > 0 ? environments[UnityEngine.Random.Range(0, environments.Count)] : string.Empty;
    }

    public HeadToHeadMatchData(Message message)
    {
        LoadFromHashtable(Decode(message.Body));
    }

    private static string LocalProfileId()
    {
        return Singleton<PlayerProfile>.Instance.GetProfile().Id;
    }

    private static TimeSpan ExpirationTime()
    {
        return TimeSpan.FromHours(Singleton<GameDataManager>.Instance.HeadToHeadStaticData.ExpirationTime);
    }

    private bool LocalPlayerStarted()
    {
        return PlayerIdThatStarted != null && PlayerIdThatStarted.Equals(LocalProfileId());
    }

    private bool IsFinished()
    {
        return MatchesPlayedByPlayerThatStarted + MatchesPlayedByPlayerThatWasChallenged >= Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RemachesCount;
    }

    public bool IsExpired()
    {
        return !IsFinished() && ExpirationDate < ServerTime.Now;
    }

    /// <summary>
    /// The one who started plays when both have played as often; the other when one game behind.
    /// </summary>
    public bool IsPlayerTurn()
    {
        if (IsFinished() || IsExpired())
        {
            return false;
        }
        return LocalPlayerStarted() ? MatchesPlayedByPlayerThatStarted <= MatchesPlayedByPlayerThatWasChallenged
                                    : MatchesPlayedByPlayerThatWasChallenged < MatchesPlayedByPlayerThatStarted;
    }

    public bool DidPlayerStartedButNotFinishedGameplay()
    {
        return GameplayStartedButNotFinished;
    }

    /// <summary>
    /// A game result the local player has not claimed yet.
    /// </summary>
    public bool IsResultPopupToShow()
    {
        return !SeenAndClaimedByPlayer && lastResults != null;
    }

    public bool AreResultsFromPlayerGame()
    {
        return lastResults != null && lastResults.PlayedByProfileId != null && lastResults.PlayedByProfileId.Equals(LocalProfileId());
    }

    /// <summary>
    /// Never null: before any game it is game 0 with no winner.
    /// </summary>
    public HeadToHeadMatchResults GetResultsOfLastMatch()
    {
        return lastResults ?? new HeadToHeadMatchResults();
    }

    /// <summary>
    /// Records the game the local player has just played: its count and win, the fans at stake in
    /// the player's league won or lost, and a new turn that expires after the configured time.
    /// </summary>
    public void AfterMatchHandling(int matchNumber, bool playerWon, HeadToHeadRivalData rival, bool simulateRivalPlaying)
    {
        string me = LocalProfileId();
        string other = rival != null ? rival.ProfileId : (LocalPlayerStarted() ? PlayerIdThatWasChallenged : PlayerIdThatStarted);
        PlayliveLeagueStaticData league = HeadToHeadLeaguesScreen.GetPlayerLeagueStaticData();
        int fans = league != null ? league.HeadToHeadMatchFansReward : 0;

        if (LocalPlayerStarted())
        {
            MatchesPlayedByPlayerThatStarted++;
            if (playerWon) MatchesWonByPlayerThatStarted++; else MatchesWonByPlayerThatWasChallenged++;
            FansWonOrLostByPlayerThatStarted += playerWon ? fans : -fans;
            FansWonOrLostByPlayerThatWasChallenged += playerWon ? -fans : fans;
        }
        else
        {
            MatchesPlayedByPlayerThatWasChallenged++;
            if (playerWon) MatchesWonByPlayerThatWasChallenged++; else MatchesWonByPlayerThatStarted++;
            FansWonOrLostByPlayerThatWasChallenged += playerWon ? fans : -fans;
            FansWonOrLostByPlayerThatStarted += playerWon ? -fans : fans;
        }

        lastResults = new HeadToHeadMatchResults { MatchNumber = matchNumber, PlayedByProfileId = me, WinnerProfileId = playerWon ? me : other };
        GameplayStartedButNotFinished = false;
        SeenAndClaimedByPlayer = false;
        ExpirationShown = false;
        LastTurnDate = ServerTime.Now;
        ExpirationDate = LastTurnDate + ExpirationTime();
    }

    #region json
    public string GetJson()
    {
        Hashtable data = new Hashtable();
        data["id"] = MatchId;
        data["ps"] = PlayerIdThatStarted;
        data["pc"] = PlayerIdThatWasChallenged;
        data["mps"] = MatchesPlayedByPlayerThatStarted;
        data["mpc"] = MatchesPlayedByPlayerThatWasChallenged;
        data["mws"] = MatchesWonByPlayerThatStarted;
        data["mwc"] = MatchesWonByPlayerThatWasChallenged;
        data["fs"] = FansWonOrLostByPlayerThatStarted;
        data["fc"] = FansWonOrLostByPlayerThatWasChallenged;
        data["lt"] = Helpers.DateTimeToString(LastTurnDate);
        data["ex"] = Helpers.DateTimeToString(ExpirationDate);
        data["seen"] = SeenAndClaimedByPlayer;
        data["exs"] = ExpirationShown;
        data["gs"] = GameplayStartedButNotFinished;
        data["len"] = GameplaySetupStageLength;
        data["mt"] = GameplaySetupIsMountain;
        data["env"] = GameplaySetupEnvironmentUsed;
        if (lastResults != null)
        {
            data["rn"] = lastResults.MatchNumber;
            data["rp"] = lastResults.PlayedByProfileId;
            data["rw"] = lastResults.WinnerProfileId;
        }
        return MiniJSON.JsonEncode(data);
    }

    private static Hashtable Decode(string json)
    {
        return json != null ? MiniJSON.JsonDecode(json) as Hashtable : null;
    }

    private static int GetInt(Hashtable data, string key)
    {
        return data != null && data.ContainsKey(key) && data[key] != null ? Convert.ToInt32(data[key]) : 0;
    }

    private static bool GetBool(Hashtable data, string key)
    {
        return data != null && data.ContainsKey(key) && data[key] != null && Convert.ToBoolean(data[key]);
    }

    private static string GetString(Hashtable data, string key)
    {
        return data != null && data.ContainsKey(key) && data[key] != null ? data[key].ToString() : null;
    }

    private static DateTime GetDate(Hashtable data, string key)
    {
        string value = GetString(data, key);
        return value != null ? Helpers.StringToDateTime(value) : DateTime.MinValue;
    }

    private void LoadFromHashtable(Hashtable data)
    {
        MatchId = GetInt(data, "id");
        PlayerIdThatStarted = GetString(data, "ps") ?? string.Empty;
        PlayerIdThatWasChallenged = GetString(data, "pc") ?? string.Empty;
        MatchesPlayedByPlayerThatStarted = GetInt(data, "mps");
        MatchesPlayedByPlayerThatWasChallenged = GetInt(data, "mpc");
        MatchesWonByPlayerThatStarted = GetInt(data, "mws");
        MatchesWonByPlayerThatWasChallenged = GetInt(data, "mwc");
        FansWonOrLostByPlayerThatStarted = GetInt(data, "fs");
        FansWonOrLostByPlayerThatWasChallenged = GetInt(data, "fc");
        LastTurnDate = GetDate(data, "lt");
        ExpirationDate = GetDate(data, "ex");
        SeenAndClaimedByPlayer = GetBool(data, "seen");
        ExpirationShown = GetBool(data, "exs");
        GameplayStartedButNotFinished = GetBool(data, "gs");
        GameplaySetupStageLength = GetInt(data, "len");
        GameplaySetupIsMountain = GetBool(data, "mt");
        GameplaySetupEnvironmentUsed = GetString(data, "env");
        if (data != null && data.ContainsKey("rn"))
        {
            lastResults = new HeadToHeadMatchResults { MatchNumber = GetInt(data, "rn"), PlayedByProfileId = GetString(data, "rp"), WinnerProfileId = GetString(data, "rw") };
        }
    }

    public static int GetMatchIdFromJson(string json)
    {
        return GetInt(Decode(json), "id");
    }

    /// <summary>
    /// The side of the series that is not the local player; null for a body that names no players.
    /// </summary>
    public static string GetOtherPlayerProfileIdFromJson(string json)
    {
        Hashtable data = Decode(json);
        string started = GetString(data, "ps");
        string challenged = GetString(data, "pc");
        if (started == null || challenged == null)
        {
            return null;
        }
        return started.Equals(LocalProfileId()) ? challenged : started;
    }

    public static bool IsMatchEndedAndClaimedFromJson(string json)
    {
        Hashtable data = Decode(json);
        return GetInt(data, "mps") + GetInt(data, "mpc") >= Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RemachesCount && GetBool(data, "seen");
    }

    public static bool IsMatchExpiredAndShownFromJson(string json)
    {
        Hashtable data = Decode(json);
        return GetDate(data, "ex") < ServerTime.Now && GetBool(data, "exs");
    }

    public static DateTime GetExpirationTimeFromJson(string json)
    {
        return GetDate(Decode(json), "ex");
    }
    #endregion
}
