/*
 * Runs the league loop as a coroutine. Setup loads the leagues once and, if the stored season
 * differs from the current one, ends the old season. It then fetches the main board and its top
 * scores. For a player with a league it also fetches the group board, the player's group score,
 * submitting their fans when there is none, and the group's top scores. Each request is wrapped in
 * a coroutine that waits on a done flag, so a failed request leaves null or an empty list instead
 * of stopping the sequence. Update restarts everything once the main board expires, and
 * SubmitLeagueScore sends new totals to whichever boards were found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using TdF.Localization;
using TdF.Player;
using UnityEngine;

/// <summary>
/// Head-to-head leagues. A season lasts a week from Monday 00:00 UTC. Every player is on the
/// season's main leaderboard; the players of one league also share its group leaderboard, whose
/// ranks earn that league's rewards when the season ends. A player is placed in a league at the
/// start of a season by their fans (the league score): the highest league whose MinRating they
/// reach. New players wait for the next season. The leagues are the server setting
/// "LEAGUES_SETTING" (a list of Name, MinRating and Rewards); without it, one league per static
/// league, 200 fans apart.
/// </summary>
public class PlayliveLeaguesManager
{
    /// <summary>
    /// The setting is searched for by this label, and only the first match is read.
    /// </summary>
    private const string LEAGUES_SETTINGS_NAME = "LEAGUES_SETTING";
    /// <summary>
    /// Base of every board name. The main board uses it bare; a group board adds "_" and the league
    /// name.
    /// </summary>
    private const string MAIN_LEADERBOARD_NAME = "LB_LEAGUES";
    /// <summary>
    /// Profile property holding the start of the last season the player joined, written by
    /// Helpers.DateTimeToString and compared as text with the current season.
    /// </summary>
    private const string SEASON_PROPERTY = "LeagueSeason";
    /// <summary>
    /// How many top scores GetScores asks for, always from offset 0.
    /// </summary>
    private const int SCORES_SHOWN = 50;

    public bool AllInitialized { get; private set; }
    public League PlayerLeague { get; private set; }
    public bool PlayerAssignedToLeague => PlayerLeague != null;

    private LeagueLeaderboard mainLeaderboard;
    private Leaderboard groupLeaderboard;
    private Score playerGroupScore;
    private List<Score> groupScores = new List<Score>();
    private List<Score> bestScores = new List<Score>();
    /// <summary>
    /// Set by Setup and cleared only when SetupInternal reaches its end.
    /// </summary>
    private bool setupInProgress;

    /// <summary>
    /// Clears the results but not setupInProgress, so a Setup already running still blocks a second
    /// one. The lists are replaced, not cleared, so lists handed out earlier keep their contents.
    /// </summary>
    public void Reset()
    {
        AllInitialized = false;
        PlayerLeague = null;
        mainLeaderboard = null;
        groupLeaderboard = null;
        playerGroupScore = null;
        groupScores = new List<Score>();
        bestScores = new List<Score>();
    }

    /// <summary>
    /// DayOfWeek counts Sunday as 0, so (day + 6) % 7 is the number of days since Monday. A
    /// Wednesday (3) gives 2 and goes back two days; a Sunday (0) gives 6 and goes back six. The
    /// time of day is dropped.
    /// </summary>
    private static DateTime SeasonStart(DateTime time)
    {
        return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
    }

    /// <summary>
    /// The name is built from the season's start and its end a week later, so every season and
    /// every league gets its own board; a null league gives the main board.
    /// </summary>
    private static string LeaderboardName(DateTime seasonStart, string league)
    {
        return PlayliveManager.GetLeaderBoardNameFromDates(seasonStart, seasonStart.AddDays(7), MAIN_LEADERBOARD_NAME + (league != null ? "_" + league : string.Empty));
    }

    public void Setup()
    {
        // Without updated server time Setup does nothing and has to be called again later.
        if (setupInProgress || !ServerTime.IsUpdated)
        {
            return;
        }
        setupInProgress = true;
        AllInitialized = false;
        Coroutiner.StartCoroutine(SetupInternal());
    }

    private IEnumerator SetupInternal()
    {
        // The leagues are fetched once and cached on GameDataManager. A failed request, or no
        // setting with that label, falls back to the static leagues.
        if (Singleton<GameDataManager>.Instance.LeagueInfoList == null)
        {
            var criteria = new Criteria();
            criteria.SetFieldSearch(ResourceFields.Label, LEAGUES_SETTINGS_NAME);
            var request = Registry.SettingResourceRequestFactory.PrepareGetResourcesRequest(criteria);
            yield return request.Send();
            IList<Setting> settings = request.IsSuccessful ? request.Result : null;
            Singleton<GameDataManager>.Instance.LeagueInfoList = settings != null && settings.Count > 0 ? ParseLeagues(settings[0].Content.Data) : LeaguesFromStaticData();
        }
        List<League> leagues = Singleton<GameDataManager>.Instance.LeagueInfoList;
        PlayerProfile profile = Singleton<PlayerProfile>.Instance;
        DateTime seasonStart = SeasonStart(ServerTime.UtcNow);
        string season = Helpers.DateTimeToString(seasonStart);
        string playerSeason = profile.GetPropertyAsString(SEASON_PROPERTY);
        // The league stored in the profile from an earlier season. It is null for a new player, or
        // for a name that is no longer among the leagues.
        PlayerLeague = leagues.Find(l => l.Name == profile.GetLeagueInternalName());

        // An empty property marks a player who never joined a season: only the current season is
        // recorded, and no league starts now.
        if (string.IsNullOrEmpty(playerSeason))
        {
            profile.SetProperty(SEASON_PROPERTY, season);
            profile.UpdateProfile(null, null);
        }
        else if (playerSeason != season)
        {
            yield return EndSeason(Helpers.StringToDateTime(playerSeason), leagues);
            profile.SetProperty(SEASON_PROPERTY, season);
            profile.UpdateProfile(null, null);
        }

        Leaderboard main = null;
        yield return GetLeaderboard(LeaderboardName(seasonStart, null), lb => main = lb);
        // Expires is set to the season start plus seven days; Update and GetLeagueSeasonEndTime
        // count down to it.
        mainLeaderboard = main != null ? new LeagueLeaderboard { Id = main.Id, Name = main.Name, Created = main.Created, Expires = seasonStart.AddDays(7) } : null;
        bestScores = new List<Score>();
        if (mainLeaderboard != null)
        {
            yield return GetScores(mainLeaderboard, 0, scores => bestScores = scores);
        }

        groupLeaderboard = null;
        playerGroupScore = null;
        groupScores = new List<Score>();
        if (PlayerLeague != null)
        {
            yield return GetLeaderboard(LeaderboardName(seasonStart, PlayerLeague.Name), lb => groupLeaderboard = lb);
            if (groupLeaderboard != null)
            {
                yield return GetPlayerScore(groupLeaderboard, score => playerGroupScore = score);
                // With no score on the group board yet, the current fans are submitted so the
                // player appears on it. The wait ends on success or on failure; after a failure
                // playerGroupScore stays null and the rank reads 0.
                if (playerGroupScore == null)
                {
                    bool submitted = false;
                    PlayliveLeaderboardsRequests.SubmitLeaderboardScore(groupLeaderboard, profile.GetLeagueScore(), profile.GetProfile().Id, score => { playerGroupScore = score; submitted = true; }, ex => submitted = true);
                    while (!submitted) yield return null;
                }
                // Read after the player's own submission, so the list can already include them.
                yield return GetScores(groupLeaderboard, 0, scores => groupScores = scores);
            }
        }
        // Set only after every board has been fetched, so Update never restarts on half-filled
        // state.
        AllInitialized = true;
        setupInProgress = false;
    }

    /// <summary>
    /// Rewards the player's rank in the group of the season that ended and places them in the
    /// league their fans reach, with the popup that tells it.
    /// </summary>
    private IEnumerator EndSeason(DateTime endedSeasonStart, List<League> leagues)
    {
        PlayerProfile profile = Singleton<PlayerProfile>.Instance;
        // PlayerLeague still holds the ended season's league here, because SetupInternal set it
        // from the profile before calling.
        League oldLeague = PlayerLeague;
        int rank = 0;
        if (oldLeague != null)
        {
            Leaderboard oldGroup = null;
            yield return GetLeaderboard(LeaderboardName(endedSeasonStart, oldLeague.Name), lb => oldGroup = lb);
            if (oldGroup != null)
            {
                // A missing old group board leaves rank 0, which gets no reward below.
                yield return GetPlayerScore(oldGroup, score => rank = MultiEventData.GetPlayerRank(score));
            }
        }
        // The first reward whose range holds the rank, inclusive at both ends. With ranges 1–3 and
        // 4–10, rank 4 gets the second.
        RewardConfiguration reward = oldLeague != null && rank > 0 ? oldLeague.Rewards.Find(r => rank >= r.RankRangeStart && rank <= r.RankRangeEnd) : null;
        if (reward != null && reward.Rewards.Count > 0)
        {
            Singleton<PlayerInventory>.Instance.AddItems(new ItemsCollection(reward.Rewards), null);
        }

        // The new league comes from the fans the player has now. A player below every MinRating
        // gets null; the profile's league name is only written for a real league.
        League newLeague = GetPlayerLeagueNextSeason(leagues, profile.GetLeagueScore());
        PlayerLeague = newLeague;
        if (newLeague != null)
        {
            profile.SetLeagueInternalName(newLeague.Name);
        }
        TDFScreenManager screens = ScreenManager.Instance as TDFScreenManager;
        // The popup opens only when there is a new league or a reward to show, and only with the
        // game's own screen manager and its modal.
        if (screens != null && screens.LeagueRewardsModal != null && (newLeague != null || reward != null))
        {
            // -1 stands for no league, so comparing MinRatings tells a rise from a drop: 0 to 200
            // is up, 200 to 0 is down. A player with no old league also counts as up, and is
            // flagged as new as well.
            int oldRating = oldLeague != null ? oldLeague.MinRating : -1;
            int newRating = newLeague != null ? newLeague.MinRating : -1;
            PlayliveLeagueReward rewardData = new PlayliveLeagueReward(rank, reward != null ? GetCurrencyReward(reward, "C_SOFT") : 0, reward != null ? GetCurrencyReward(reward, "C_HARD") : 0);
            screens.LeagueRewardsModal.Setup(() => { }, newLeague, rewardData, newRating > oldRating, newRating < oldRating, oldLeague == null);
            ScreenManager.Instance.OpenInteractiveElement(screens.LeagueRewardsModal);
        }
    }

    /// <summary>
    /// When the season has ended, the next Setup hands out its rewards and opens the new one.
    /// </summary>
    public void Update()
    {
        // Reset runs before Setup so the getters stop serving the ended season's boards, and it
        // clears AllInitialized so this fires only once per expiry. Setup then finds the stored
        // season out of date and runs EndSeason.
        if (AllInitialized && mainLeaderboard != null && ServerTime.UtcNow >= mainLeaderboard.Expires)
        {
            Reset();
            Setup();
        }
    }

    public TimeSpan GetLeagueSeasonEndTime()
    {
        // Minus one second stands for no season.
        return mainLeaderboard != null ? mainLeaderboard.Expires - ServerTime.UtcNow : TimeSpan.FromSeconds(-1);
    }

    public int GetPlayerLeagueRank()
    {
        // 0 when the player has no group score.
        return playerGroupScore != null ? MultiEventData.GetPlayerRank(playerGroupScore) : 0;
    }

    public LeagueLeaderboard GetMainLeagueLeaderboard()
    {
        return mainLeaderboard;
    }

    public List<Score> GetPlayerLeagueScores()
    {
        return groupScores;
    }

    public List<Score> GetBestPlayersScores()
    {
        return bestScores;
    }

    /// <summary>
    /// Adds the fans won or lost to the player's league score and sends the new total to the
    /// season's leaderboards; the callback gets the group score, or the main one without a group.
    /// </summary>
    public void SubmitLeagueScore(int score, Action<Score> callback, bool save = true)
    {
        PlayerProfile profile = Singleton<PlayerProfile>.Instance;
        // The fans are added to the profile before any board is checked, so the total keeps
        // counting even with no board. save is passed on to AddLeagueScore.
        profile.AddLeagueScore(score, save);
        int total = profile.GetLeagueScore();
        if (mainLeaderboard != null)
        {
            // The main board's answer reaches the caller only when there is no group board, so
            // with both boards the caller hears only the group score.
            PlayliveLeaderboardsRequests.SubmitLeaderboardScore(mainLeaderboard, total, profile.GetProfile().Id, s => { if (groupLeaderboard == null) callback?.Invoke(s); });
        }
        if (groupLeaderboard != null)
        {
            PlayliveLeaderboardsRequests.SubmitLeaderboardScore(groupLeaderboard, total, profile.GetProfile().Id, s => { playerGroupScore = s; callback?.Invoke(s); });
        }
    }

    #region requests
    private static IEnumerator GetLeaderboard(string name, Action<Leaderboard> result)
    {
        bool done = false;
        // Turns the callback request into something SetupInternal can yield on: the loop waits a
        // frame at a time until either callback sets done. On failure result is never called, so
        // the caller's variable keeps its earlier value.
        PlayliveLeaderboardsRequests.GetLeaderboard(name, lb => { result(lb); done = true; }, ex => done = true);
        while (!done) yield return null;
    }

    private static IEnumerator GetPlayerScore(Leaderboard leaderboard, Action<Score> result)
    {
        bool done = false;
        // Unlike GetLeaderboard, a failure reports null, so a failed request looks the same to
        // callers as having no score.
        PlayliveLeaderboardsRequests.GetScoreOfPlayer(leaderboard, Singleton<PlayerProfile>.Instance.GetProfile().Id, s => { result(s); done = true; }, ex => { result(null); done = true; });
        while (!done) yield return null;
    }

    private static IEnumerator GetScores(Leaderboard leaderboard, int offset, Action<List<Score>> result)
    {
        bool done = false;
        // A null list becomes an empty one, so callers never see null.
        MultiEventData.GetScores(leaderboard, SCORES_SHOWN, offset, scores => { result(scores ?? new List<Score>()); done = true; });
        while (!done) yield return null;
    }
    #endregion

    #region leagues
    /// <summary>
    /// The setting's data is a list of objects. Entries that are not string-keyed dictionaries are
    /// skipped, and Name and MinRating have to be present. Each reward entry holds a rank range and
    /// a map from item label to amount. The result is sorted by MinRating, lowest first.
    /// </summary>
    private static List<League> ParseLeagues(object data)
    {
        List<League> leagues = new List<League>();
        foreach (Dictionary<string, object> entry in ((IEnumerable)data).OfType<Dictionary<string, object>>())
        {
            League league = new League { Name = entry["Name"].ToString(), MinRating = Convert.ToInt32(entry["MinRating"]) };
            if (entry.ContainsKey("Rewards") && entry["Rewards"] is IEnumerable)
            {
                foreach (Dictionary<string, object> r in ((IEnumerable)entry["Rewards"]).OfType<Dictionary<string, object>>())
                {
                    RewardConfiguration reward = new RewardConfiguration { RankRangeStart = Convert.ToUInt32(r["RankRangeStart"]), RankRangeEnd = Convert.ToUInt32(r["RankRangeEnd"]) };
                    foreach (KeyValuePair<string, object> item in (Dictionary<string, object>)r["Rewards"])
                    {
                        reward.Rewards.Add(item.Key, Convert.ToUInt32(item.Value));
                    }
                    league.Rewards.Add(reward);
                }
            }
            leagues.Add(league);
        }
        return leagues.OrderBy(l => l.MinRating).ToList();
    }

    private static List<League> LeaguesFromStaticData()
    {
        // Static leagues sorted by LeagueId get MinRating 0, 200, 400 and so on, so the first
        // league takes every player and the fourth starts at 600 fans. These leagues carry no
        // rewards.
        List<PlayliveLeagueStaticData> staticLeagues = Singleton<GameDataManager>.Instance.LeagueStaticDataList.OrderBy(l => l.LeagueId).ToList();
        return staticLeagues.Select((l, i) => new League { Name = l.LeagueInternalName, MinRating = i * 200 }).ToList();
    }

    public static int GetCurrencyReward(RewardConfiguration configuration, string currency)
    {
        // The amount for one currency label, or 0 when the label is absent or the configuration is
        // null; the stored uint is cast to int.
        return configuration != null && configuration.Rewards.ContainsKey(currency) ? (int)configuration.Rewards[currency] : 0;
    }

    public static string GetLeagueLocalizedName(string leagueInternalName)
    {
        PlayliveLeagueStaticData data = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find(l => l.LeagueInternalName == leagueInternalName);
        // Falls back to the internal name when no static league has it.
        return data != null ? Singleton<LocalizationManager>.Instance.GetLocalizedString(data.LeagueNameLocalizationId) : leagueInternalName;
    }

    /// <summary>
    /// The lowest league the given fans do not reach yet; null at the top.
    /// </summary>
    public static League GetNextPlayerLeagueToReach(List<League> leagues, int points)
    {
        // With MinRatings 0, 200 and 400 and 250 fans, this is the 400 league.
        return leagues.Where(l => l.MinRating > points).OrderBy(l => l.MinRating).FirstOrDefault();
    }

    /// <summary>
    /// The highest league the given fans reach; null below the first.
    /// </summary>
    public static League GetPlayerLeagueNextSeason(List<League> leagues, int points)
    {
        // With the same leagues and 250 fans, this is the 200 league. Exactly 200 fans also reach
        // it, since the bound is inclusive.
        return leagues.Where(l => l.MinRating <= points).OrderByDescending(l => l.MinRating).FirstOrDefault();
    }
    #endregion
}
