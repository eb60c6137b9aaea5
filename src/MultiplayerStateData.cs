/*
 * Holds a player's progress in timed multiplayer events and launches a race in any of them. Each
 * event kind follows the same cycle. An Update method swaps a stale entry for whichever scheduled
 * event is running by server time, and a Start method joins it. A Launch method sets the single
 * active-mode flag through SetPlayingMode and calls Launch, which picks opponents, spends stamina
 * and saves; a Claim method hands off to the event's own object. The mode flags,
 * SelectedMultiEventData and the Current…Data fields are read back by the competition-type,
 * difficulty and stage getters, so a launch must come before those. State goes to the profile as
 * one JSON tree and comes back through LoadFromJSONInternal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine;

/// <summary>
/// The player's state in every mode raced against other players: the team picked for them, the
/// weekly and one-day events, the daily challenge, the competition, pack and bike-parts events,
/// the club event and head-to-head. Each event is joined while it runs and keeps its data after
/// it ends until its rewards are claimed (rewards open 15 minutes after the end). The mode being
/// played and its opponents live only in memory; the rest is saved in the player's profile.
/// </summary>
public class MultiplayerStateData
{
    /// <summary>
    /// Compared with &gt;= against ServerTime.Now minus the end time, so an event ending at 20:00
    /// becomes claimable at exactly 20:15:00.
    /// </summary>
    private static readonly TimeSpan CLAIM_DELAY = new TimeSpan(0, 15, 0);

    /// <summary>
    /// Kept only as text: read from "ts" on load and written back unchanged; nothing in this class
    /// sets it.
    /// </summary>
    public string Timestamp;

    /// <summary>
    /// Index into PlayerStateData.TeamDataList; SetSelectedTeam keeps it in range and keeps
    /// SelectedTeam in step with it.
    /// </summary>
    public int SelectedTeamNumber;
    public TeamData SelectedTeam;
    /// <summary>
    /// Rebuilt on every launch and not written by the save methods, so it is empty after a load
    /// until the next race starts.
    /// </summary>
    public List<TeamData> CurrentMultiplayerOpponents = new List<TeamData>();
    public long SelectedEtapeId;

    /// <summary>
    /// SetPlayingMode assigns all the mode flags together, leaving at most one true; all false
    /// means a weekly or one-day event. Within this class MultiplayerGameStarted is only ever set
    /// to true.
    /// </summary>
    public bool MultiplayerGameStarted;
    public bool IsPlayingHeadToHeadMode;
    public bool IsPlayingDailyChallengeMode;
    public bool IsPlayingPackEvent;
    public bool IsPlayingClanEvent;
    public bool IsPlayingBikePartsEvent;
    public bool IsPlayingCompetitionEvent;

    /// <summary>
    /// Has a key for every TournamentType from construction and after each load; a null value means
    /// no event is held for that type.
    /// </summary>
    public Dictionary<TournamentType, MultiEventData> MultiEventsData = new Dictionary<TournamentType, MultiEventData>();
    /// <summary>
    /// Within this class set only by LaunchStage for weekly and one-day events; every other launch
    /// clears it through SetPlayingMode.
    /// </summary>
    public MultiEventData SelectedMultiEventData;
    public DailyChallengeData CurrentDailyChallengeData;
    public CompetitionEventData CurrentCompetitionEventData;
    public PackEventData CurrentPackEventData;
    public BikePartsEventData CurrentBikePartsEventData;

    /// <summary>
    /// Day of year of the last analytics report, -1 before the first; saved as "an" so a restart on
    /// the same day does not report again.
    /// </summary>
    private int analyticsSentDay = -1;

    public MultiplayerStateData()
    {
        foreach (TournamentType type in Enum.GetValues(typeof(TournamentType)))
        {
            MultiEventsData[type] = null;
        }
    }

    private static GameDataManager Data => Singleton<GameDataManager>.Instance;

    /// <summary>
    /// Half-open window: true from the start instant itself up to, but not including, the end
    /// instant, so an event ending at 18:00 is no longer running at 18:00:00.
    /// </summary>
    private static bool IsRunning(DateTime start, DateTime end)
    {
        return start <= ServerTime.Now && ServerTime.Now < end;
    }

    #region team
    /// <summary>
    /// An index outside the list falls back to 0: asking for team 5 with three teams selects team
    /// 0. With a null or empty list the number is 0 and SelectedTeam is null.
    /// </summary>
    public void SetSelectedTeam(int teamNumber)
    {
        List<TeamData> teams = Data.PlayerStateData.TeamDataList;
        SelectedTeamNumber = teams != null && teamNumber >= 0 && teamNumber < teams.Count ? teamNumber : 0;
        SelectedTeam = teams != null && teams.Count > 0 ? teams[SelectedTeamNumber] : null;
    }

    /// <summary>
    /// Races the given team against up to seven opponents: the head-to-head rival first, then the
    /// fake players whose teams are closest in value to the player's.
    /// </summary>
    public void StartMultiplayerWithCorrectTeam(int teamNumber)
    {
        // Re-applies the index first so SelectedTeam and its value match the current team list
        // before opponents are matched.
        SetSelectedTeam(teamNumber);
        CurrentMultiplayerOpponents = new List<TeamData>();
        // A rival is looked up only in head-to-head mode; otherwise every slot goes to fake
        // players.
        HeadToHeadRivalData rival = IsPlayingHeadToHeadMode ? Singleton<PlayliveManager>.Instance.GetCurrentHeadToHeadRival() : null;
        if (rival != null && rival.Team != null)
        {
            CurrentMultiplayerOpponents.Add(rival.Team);
        }
        float teamValue = SelectedTeam != null ? SelectedTeam.GetValue() : 0f;
        // Sorted by the absolute gap to the player's team value: with a value of 100, fakes at 90,
        // 115 and 101 come out as 101, 90, 115. With no selected team the value is 0, so fakes
        // with values nearest zero come first.
        foreach (MultiplayerPlayerStaticData fake in Data.TournamentsFakePlayerList.OrderBy(f => Mathf.Abs(f.GetTeamValue() - teamValue)))
        {
            // Seven includes the rival, so head-to-head adds at most six fakes.
            if (CurrentMultiplayerOpponents.Count >= 7) break;
            // A fake with the rival's name is skipped so the same opponent is not raced twice.
            if (rival != null && fake.Name == rival.Name) continue;
            // Each fake becomes a team built only from its five cyclist ids.
            CurrentMultiplayerOpponents.Add(new TeamData(null, false, true, new int[] { fake.Cyclist1Id, fake.Cyclist2Id, fake.Cyclist3Id, fake.Cyclist4Id, fake.Cyclist5Id }));
        }
    }

    /// <summary>
    /// Every flag not passed is cleared, so a call with no arguments selects the weekly or one-day
    /// mode. It also clears SelectedMultiEventData, which is why LaunchStage assigns that field
    /// only after this call.
    /// </summary>
    private void SetPlayingMode(bool headToHead = false, bool dailyChallenge = false, bool packEvent = false, bool clanEvent = false, bool bikePartsEvent = false, bool competitionEvent = false)
    {
        IsPlayingHeadToHeadMode = headToHead;
        IsPlayingDailyChallengeMode = dailyChallenge;
        IsPlayingPackEvent = packEvent;
        IsPlayingClanEvent = clanEvent;
        IsPlayingBikePartsEvent = bikePartsEvent;
        IsPlayingCompetitionEvent = competitionEvent;
        MultiplayerGameStarted = true;
        SelectedMultiEventData = null;
    }

    /// <summary>
    /// Sets the mode, races the selected team, takes the stamina and saves.
    /// </summary>
    private void Launch(int staminaCost, long etapeId)
    {
        // Stored first so anything reading SelectedEtapeId after the launch finds the stage being
        // raced.
        SelectedEtapeId = etapeId;
        // Uses the stored index, so the team is re-checked against the current list and opponents
        // are chosen for it.
        StartMultiplayerWithCorrectTeam(SelectedTeamNumber);
        // Spent once per launch, with the cost given by the event being launched.
        Data.PlayerStateData.ConsumeTourTicket(staminaCost);
        // Saving with true also publishes the selected team for the leaderboard, so other players
        // see the team used in this race.
        Save(true);
    }

    /// <summary>
    /// Checked in a fixed order. Head-to-head, daily challenge, club and bike-parts modes use Tour
    /// de France rules. Pack and competition modes read their event's static type and need their
    /// Current…Data set. Otherwise the selected weekly or one-day event decides, falling back to
    /// Tour de France rules when none is selected.
    /// </summary>
    public CompetitionType GetCurrentMultiplayerModeCompetitionType()
    {
        if (IsPlayingHeadToHeadMode || IsPlayingDailyChallengeMode || IsPlayingClanEvent || IsPlayingBikePartsEvent)
            return CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
        if (IsPlayingPackEvent)
            return CurrentPackEventData.StaticData.Type;
        if (IsPlayingCompetitionEvent)
            return CurrentCompetitionEventData.StaticData.Type;
        return SelectedMultiEventData != null ? SelectedMultiEventData.StaticData.Type : CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
    }

    /// <summary>
    /// Only pack and bike-parts modes override difficulty; every other mode, or a missing event,
    /// gives the neutral 1.
    /// </summary>
    public float GetCorrectStageDifficultyOverrider()
    {
        if (IsPlayingPackEvent && CurrentPackEventData != null)
            return CurrentPackEventData.StaticData.StageDifficultyOverrider;
        if (IsPlayingBikePartsEvent && CurrentBikePartsEventData != null)
            return GetBikePartsEventStage().StageDifficultyOverrider;
        return 1f;
    }

    /// <summary>
    /// The most points one rider can take at a gate for the given jersey: a mountain gate by its
    /// category, an intermediate sprint, or the finish (double on flat stages).
    /// </summary>
    public static int MaxGainedPointsOnAGate(JerseyType jersey, EtapeStaticData etape, EtapeGateStaticData gate, int competitionRawType)
    {
        // A mountain-jersey gate scores by category: HC 20, first 10, second 5, third 2, any other
        // mountain gate 1.
        if (jersey == JerseyType.MOUNTAIN_RANKING_JERSEY && gate.IsMountainGate())
        {
            switch (gate.Type)
            {
                case EtapeGateType.GATE_TYPE_MOUNTAIN_HC: return 20;
                case EtapeGateType.GATE_TYPE_MOUNTAIN_1: return 10;
                case EtapeGateType.GATE_TYPE_MOUNTAIN_2: return 5;
                case EtapeGateType.GATE_TYPE_MOUNTAIN_3: return 2;
                default: return 1;
            }
        }
        if (jersey == JerseyType.SPRINT_RANKING_JERSEY && gate.IsSprintGate())
        {
            // An intermediate sprint scores 20; any other sprint gate scores 50 when the stage
            // type is ETAPE_NORMAL and 25 otherwise, including when etape is null.
            if (gate.Type == EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT) return 20;
            return etape != null && etape.Type == EtapeType.ETAPE_NORMAL ? 50 : 25;
        }
        // A jersey at a gate of the other kind, such as the mountain jersey at a sprint gate,
        // scores nothing.
        return 0;
    }
    #endregion

    #region weekly and one-day events
    public static List<MultiEventStaticData> GetStaticDataList(TournamentType type)
    {
        // ONE_DAY_EVENT reads the one-day list and every other type reads the weekly list; a
        // missing list becomes an empty one so Find never runs on null.
        return (type == TournamentType.ONE_DAY_EVENT ? Data.OneDayEventsStaticDataList : Data.WeeklyEventStaticDataList) ?? new List<MultiEventStaticData>();
    }

    private static MultiEventStaticData FindRunningEvent(TournamentType type)
    {
        // Returns the first running entry in list order, or null when none is running.
        return GetStaticDataList(type).Find(e => IsRunning(e.StartTime, e.EndTime));
    }

    private MultiEventData GetEvent(TournamentType type)
    {
        MultiEventData data;
        return MultiEventsData.TryGetValue(type, out data) ? data : null;
    }

    /// <summary>
    /// Looks only at the schedule, not at whether the player has joined.
    /// </summary>
    public bool TournamentIsOngoing(TournamentType type)
    {
        return FindRunningEvent(type) != null;
    }

    public bool IsPlayerEventOutdated(TournamentType type)
    {
        MultiEventData data = GetEvent(type);
        // True only once the end time is strictly past; an entry with no static data never counts
        // as ended.
        return data != null && data.StaticData != null && data.StaticData.EndTime < ServerTime.Now;
    }

    public bool IsPlayerEventOutdatedAndReadyToClaim(TournamentType type)
    {
        // GetEvent cannot return null here because IsPlayerEventOutdated already required an
        // entry.
        return IsPlayerEventOutdated(type) && ServerTime.Now - GetEvent(type).StaticData.EndTime >= CLAIM_DELAY;
    }

    public DateTime TournamentEndDate(TournamentType type)
    {
        MultiEventData data = GetEvent(type);
        // Prefers the player's own entry, even an ended one, then the running event, then now,
        // which makes TournamentTimeLeft about zero when there is nothing to count down.
        MultiEventStaticData staticData = data != null && data.StaticData != null ? data.StaticData : FindRunningEvent(type);
        return staticData != null ? staticData.EndTime : ServerTime.Now;
    }

    public TimeSpan TournamentTimeLeft(TournamentType type)
    {
        // Negative once the player's held event has ended.
        return TournamentEndDate(type) - ServerTime.Now;
    }

    /// <summary>
    /// Joins the running event of this type, unless the player's last one still waits for its
    /// rewards.
    /// </summary>
    public void StartEvent(TournamentType type)
    {
        // Refreshing first replaces an ended, unjoined entry, so a stale event is never joined.
        UpdatePlayerEventData(type);
        MultiEventData data = GetEvent(type);
        // An ended event that was joined survives the refresh, and this check then leaves it alone
        // until its rewards are claimed.
        if (data != null && !IsPlayerEventOutdated(type))
        {
            data.StartEvent();
            Save(true);
        }
    }

    /// <summary>
    /// Replaces an ended event that was never joined by the running one of this type.
    /// </summary>
    public void UpdatePlayerEventData(TournamentType type)
    {
        MultiEventData data = GetEvent(type);
        // An entry is kept only while it has static data and is either still running or ended but
        // joined; an ended event the player never joined is dropped.
        if (data == null || data.StaticData == null || (IsPlayerEventOutdated(type) && !data.IsStarted))
        {
            MultiEventStaticData running = FindRunningEvent(type);
            // Cleared before the lookup result is used, so with no event running the slot ends up
            // null rather than keeping the stale entry.
            MultiEventsData[type] = null;
            if (running != null)
            {
                MultiEventsData[type] = new MultiEventData();
                MultiEventsData[type].Init(running, type);
            }
        }
    }

    public void ClaimRewardsAndFinish(TournamentType type, Action<bool> callback)
    {
        MultiEventData data = GetEvent(type);
        if (data == null || data.StaticData == null)
        {
            // Reports failure at once when there is nothing to claim, so the caller always gets
            // its callback.
            callback?.Invoke(false);
            return;
        }
        data.ClaimRewardsAndFinish(callback);
    }

    public void LaunchStage(TournamentType type)
    {
        // Runs before the selection because SetPlayingMode clears SelectedMultiEventData.
        SetPlayingMode();
        SelectedMultiEventData = GetEvent(type);
        // The entry is used without a check, so an event of this type must be held before
        // launching.
        SelectedMultiEventData.LaunchStage();
        Data.PlayerStateData.LastPlayedMultiEventType = type;
        Launch(SelectedMultiEventData.StaticData.StaminaCost, SelectedMultiEventData.StaticData.StageEtapeId);
    }

    public EtapeStaticData FindMultiplayerEtapeData(TournamentType type)
    {
        // Like LaunchStage, needs an entry for this type.
        return Data.CareerStaticData.FindEtapeStaticData(GetEvent(type).StaticData.StageEtapeId);
    }
    #endregion

    #region daily challenge
    private static DailyChallengeStaticData FindRunningDailyChallenge()
    {
        // Same half-open window as the weekly events, and null when no list is loaded.
        return Data.DailyChallengesStaticDataList != null ? Data.DailyChallengesStaticDataList.Find(c => IsRunning(c.StartTime, c.EndTime)) : null;
    }

    public bool DailyChallengeIsOngoing()
    {
        return FindRunningDailyChallenge() != null;
    }

    public bool IsDailyChallengeOutdated()
    {
        // Ended means strictly past the end time; a challenge without static data never counts as
        // ended.
        return CurrentDailyChallengeData != null && CurrentDailyChallengeData.StaticData != null && CurrentDailyChallengeData.StaticData.EndTime < ServerTime.Now;
    }

    public bool IsDailyChallengeOutdatedAndReadyToClaim()
    {
        return IsDailyChallengeOutdated() && ServerTime.Now - CurrentDailyChallengeData.StaticData.EndTime >= CLAIM_DELAY;
    }

    public DateTime DailyChallengeEndDate()
    {
        // Falls back from the player's challenge to the running one, then to now, which gives
        // about zero time left.
        DailyChallengeStaticData staticData = CurrentDailyChallengeData != null && CurrentDailyChallengeData.StaticData != null ? CurrentDailyChallengeData.StaticData : FindRunningDailyChallenge();
        return staticData != null ? staticData.EndTime : ServerTime.Now;
    }

    public TimeSpan DailyChallengeTimeLeft()
    {
        return DailyChallengeEndDate() - ServerTime.Now;
    }

    public void UpdateDailyChallengeData()
    {
        // Same rule as the weekly events: an ended challenge survives only if it was started, so
        // its rewards can still be claimed.
        if (CurrentDailyChallengeData == null || CurrentDailyChallengeData.StaticData == null || (IsDailyChallengeOutdated() && !CurrentDailyChallengeData.IsStarted))
        {
            DailyChallengeStaticData running = FindRunningDailyChallenge();
            CurrentDailyChallengeData = null;
            if (running != null)
            {
                CurrentDailyChallengeData = new DailyChallengeData();
                CurrentDailyChallengeData.Init(running);
            }
        }
    }

    public void StartDailyChallenge()
    {
        UpdateDailyChallengeData();
        // A started challenge that has ended stays in place and is not restarted.
        if (CurrentDailyChallengeData != null && !IsDailyChallengeOutdated())
        {
            CurrentDailyChallengeData.StartChallenge();
            Save(true);
        }
    }

    public void LaunchDailyChallenge()
    {
        SetPlayingMode(dailyChallenge: true);
        CurrentDailyChallengeData.LaunchStage();
        // Passes 0 as the stage id, so SelectedEtapeId is 0 for every daily challenge.
        Launch(CurrentDailyChallengeData.StaticData.StaminaCost, 0);
    }

    public void ClaimDailyChallengeRewardsAndFinish(Action<bool> callback)
    {
        if (CurrentDailyChallengeData == null)
        {
            // With no challenge held, failure goes through the callback rather than an exception.
            callback?.Invoke(false);
            return;
        }
        CurrentDailyChallengeData.ClaimRewardsAndFinish(callback);
    }
    #endregion

    #region competition event
    private static CompetitionEventStaticData FindRunningCompetitionEvent()
    {
        return Data.CompetitionEventStaticDataList != null ? Data.CompetitionEventStaticDataList.Find(e => IsRunning(e.StartTime, e.EndTime)) : null;
    }

    public bool IsCompetitionEventOutdated()
    {
        return CurrentCompetitionEventData != null && CurrentCompetitionEventData.StaticData != null && CurrentCompetitionEventData.StaticData.EndTime < ServerTime.Now;
    }

    public bool CompetitionEventIsOngoing()
    {
        // Unlike the other Ongoing checks, this looks at the player's own event: it must be joined
        // and not past its end, whatever the schedule says.
        return CurrentCompetitionEventData != null && CurrentCompetitionEventData.IsStarted && !IsCompetitionEventOutdated();
    }

    public DateTime CompetitionEventEndDate()
    {
        // No fallback to a running event: with none held the end date is now.
        return CurrentCompetitionEventData != null && CurrentCompetitionEventData.StaticData != null ? CurrentCompetitionEventData.StaticData.EndTime : ServerTime.Now;
    }

    public void UpdateCompetitionEventData()
    {
        // Same replace-unless-joined rule as the weekly events and the daily challenge.
        if (CurrentCompetitionEventData == null || CurrentCompetitionEventData.StaticData == null || (IsCompetitionEventOutdated() && !CurrentCompetitionEventData.IsStarted))
        {
            CompetitionEventStaticData running = FindRunningCompetitionEvent();
            CurrentCompetitionEventData = null;
            if (running != null)
            {
                CurrentCompetitionEventData = new CompetitionEventData();
                CurrentCompetitionEventData.Init(running);
            }
        }
    }

    public void StartCompetitionEvent()
    {
        UpdateCompetitionEventData();
        // A joined competition event that has ended is left for claiming, not started again.
        if (CurrentCompetitionEventData != null && !IsCompetitionEventOutdated())
        {
            CurrentCompetitionEventData.StartEvent();
            Save(true);
        }
    }

    public void LaunchCompetitionEventStage()
    {
        SetPlayingMode(competitionEvent: true);
        CurrentCompetitionEventData.LaunchStage();
        Launch(CurrentCompetitionEventData.StaticData.StaminaCost, CurrentCompetitionEventData.StaticData.StageEtapeId);
    }

    public EtapeStaticData FindCompetitionEventEtapeData()
    {
        return Data.CareerStaticData.FindEtapeStaticData(CurrentCompetitionEventData.StaticData.StageEtapeId);
    }

    public void ClaimCompetitionEventRewardsAndFinish(Action<bool> callback)
    {
        if (CurrentCompetitionEventData == null)
        {
            callback?.Invoke(false);
            return;
        }
        CurrentCompetitionEventData.ClaimRewardsAndFinish(callback);
    }
    #endregion

    #region pack event
    private static PackEventStaticData FindRunningPackEvent()
    {
        return Data.PackEventsStaticDataList != null ? Data.PackEventsStaticDataList.Find(e => IsRunning(e.StartTime, e.EndTime)) : null;
    }

    public bool IsPackEventOngoing()
    {
        // Schedule-based, unlike CompetitionEventIsOngoing.
        return FindRunningPackEvent() != null;
    }

    /// <summary>
    /// Replaces an ended event with no pack won by the running one.
    /// </summary>
    public void UpdatePlayerPackEventData()
    {
        // The pack event has no joined state: an ended event is kept only while it has a won pack,
        // and dropped otherwise.
        bool ended = CurrentPackEventData != null && CurrentPackEventData.StaticData != null && CurrentPackEventData.StaticData.EndTime < ServerTime.Now;
        if (CurrentPackEventData == null || CurrentPackEventData.StaticData == null || (ended && CurrentPackEventData.GetWonPack() == null))
        {
            PackEventStaticData running = FindRunningPackEvent();
            CurrentPackEventData = null;
            if (running != null)
            {
                CurrentPackEventData = new PackEventData();
                CurrentPackEventData.Init(running);
            }
        }
    }

    public void LaunchPackEventStage()
    {
        SetPlayingMode(packEvent: true);
        // Counted before Launch, whose save runs after the increment.
        CurrentPackEventData.NumberOfTries++;
        Launch(CurrentPackEventData.StaticData.StaminaCost, CurrentPackEventData.StaticData.StageEtapeId);
    }

    public EtapeStaticData FindPackEventEtapeData()
    {
        return Data.CareerStaticData.FindEtapeStaticData(CurrentPackEventData.StaticData.StageEtapeId);
    }
    #endregion

    #region bike parts event
    private static BikePartsEventStaticData FindRunningBikePartsEvent()
    {
        return Data.BikePartsEventsStaticDataList != null ? Data.BikePartsEventsStaticDataList.Find(e => IsRunning(e.StartTime, e.EndTime)) : null;
    }

    public bool IsBikePartsEventOngoing()
    {
        return FindRunningBikePartsEvent() != null;
    }

    public bool IsPlayerBikePartsEventOutdated()
    {
        return CurrentBikePartsEventData != null && CurrentBikePartsEventData.StaticData != null && CurrentBikePartsEventData.StaticData.EndTime < ServerTime.Now;
    }

    public bool IsPlayerBikePartsEventOutdatedAndReadyToClaim()
    {
        return IsPlayerBikePartsEventOutdated() && ServerTime.Now - CurrentBikePartsEventData.StaticData.EndTime >= CLAIM_DELAY;
    }

    public TimeSpan GetBikePartsEventTimeLeft()
    {
        // Zero, not negative, when no event is held; negative once a held event has ended.
        return CurrentBikePartsEventData != null && CurrentBikePartsEventData.StaticData != null ? CurrentBikePartsEventData.StaticData.EndTime - ServerTime.Now : TimeSpan.Zero;
    }

    /// <summary>
    /// Replaces an ended event with nothing won by the running one.
    /// </summary>
    public void UpdatePlayerBikePartsEventData()
    {
        // An ended event is kept only while something was won in it, so its rewards can still be
        // claimed.
        if (CurrentBikePartsEventData == null || CurrentBikePartsEventData.StaticData == null || (IsPlayerBikePartsEventOutdated() && !CurrentBikePartsEventData.WonAnyReward()))
        {
            BikePartsEventStaticData running = FindRunningBikePartsEvent();
            CurrentBikePartsEventData = null;
            if (running != null)
            {
                CurrentBikePartsEventData = new BikePartsEventData();
                CurrentBikePartsEventData.Init(running);
            }
        }
    }

    public void StartBikePartsEvent()
    {
        // Only refreshes: there is no separate join step, and it saves even when no event exists.
        UpdatePlayerBikePartsEventData();
        Save(true);
    }

    /// <summary>
    /// The stage raced next: one further along the event's stages for every win, the last one
    /// once all are won.
    /// </summary>
    private BikePartsEventsStageConfigStaticData GetBikePartsEventStage()
    {
        List<BikePartsEventsStageConfigStaticData> stages = CurrentBikePartsEventData.StaticData.StagesEtapeId;
        // Wins index the stage list and are clamped to it: with three stages, 0 wins gives stage
        // 0, 2 wins stage 2, and 5 wins stays on stage 2. The list must hold at least one stage.
        return stages[Mathf.Clamp(CurrentBikePartsEventData.NumberOfWins, 0, stages.Count - 1)];
    }

    public void LaunchBikePartsEventStage()
    {
        SetPlayingMode(bikePartsEvent: true);
        // Tries rise on every launch; only wins move the stage forward.
        CurrentBikePartsEventData.NumberOfTries++;
        Launch(CurrentBikePartsEventData.StaticData.StaminaCost, GetBikePartsEventStage().StageId);
    }

    public EtapeStaticData FindBikePartsEventEtapeData()
    {
        return Data.CareerStaticData.FindEtapeStaticData(GetBikePartsEventStage().StageId);
    }

    public WeatherConfigStaticData FindBikePartsEventWeatherConfigData()
    {
        // The weather comes from the same stage entry, so it changes with the number of wins.
        return GetBikePartsEventStage().WeatherConfigReference;
    }

    public void ClaimBikePartsEventsRewardsAndFinish(Action<bool> callback)
    {
        if (CurrentBikePartsEventData == null)
        {
            callback?.Invoke(false);
            return;
        }
        CurrentBikePartsEventData.ClaimEventRewardsAndFinish(callback);
    }
    #endregion

    #region club event
    public ClanEventData GetCurrentClanEvent(bool endPreviousIfNeeded = true)
    {
        // The club event lives in the profile's history, not in this class, and is not written by
        // the JSON methods here.
        return Singleton<PlayerProfile>.Instance.ClanEventHistory.GetCurrentClanEvent(endPreviousIfNeeded);
    }

    public void LaunchClanEventStage(int staminaCost)
    {
        SetPlayingMode(clanEvent: true);
        // Passes false so launching never ends the previous club event; the stamina cost comes
        // from the caller, not from static data.
        Launch(staminaCost, GetCurrentClanEvent(false).StaticDataReference.StageEtapeId);
    }

    public EtapeStaticData FindClanEventEtapeData()
    {
        return Data.CareerStaticData.FindEtapeStaticData(GetCurrentClanEvent(false).StaticDataReference.StageEtapeId);
    }

    public WeatherConfigStaticData FindClanEventWeatherConfigData()
    {
        return GetCurrentClanEvent(false).StaticDataReference.WeatherConfigReference;
    }
    #endregion

    /// <summary>
    /// Once a day, reports the participations in the events the player is in.
    /// </summary>
    public void SendAnalyticsEventsIfNeeded()
    {
        // Skipped until server time has been synced, then runs at most once per day of year.
        if (!ServerTime.IsUpdated || analyticsSentDay == ServerTime.Now.DayOfYear) return;
        analyticsSentDay = ServerTime.Now.DayOfYear;
        foreach (KeyValuePair<TournamentType, MultiEventData> pair in MultiEventsData)
        {
            if (pair.Value != null && pair.Value.StaticData != null && pair.Value.IsStarted)
            {
                // One event per joined weekly or one-day event, named with its tournament type and
                // carrying its total participations.
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("MultiEvent:Participations:" + pair.Key, pair.Value.ParticipationsInTotal);
            }
        }
        if (CurrentDailyChallengeData != null && CurrentDailyChallengeData.IsStarted)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyChallenge:Participations", CurrentDailyChallengeData.Participations);
        }
        // Saves without the leaderboard entry, only to keep the new analyticsSentDay.
        Save(false);
    }

    /// <summary>
    /// Saves to the profile; with alsoLeaderboardEntry the selected team, its rating and bike
    /// level are published for other players too.
    /// </summary>
    public void Save(bool alsoLeaderboardEntry = false)
    {
        // Publishing is skipped when no team is selected; the state itself is saved either way.
        if (alsoLeaderboardEntry && SelectedTeam != null)
        {
            Singleton<PlayerProfile>.Instance.SetPlayerTournamentsTeam(SelectedTeam.SaveToJson(false, true));
            Singleton<PlayerProfile>.Instance.SetTeamRating(SelectedTeam.GetValueAsInteger());
            Singleton<PlayerProfile>.Instance.SetBikeLevel(BikeManager.GetAverageBikeLevelOfTeam(SelectedTeam));
        }
        Singleton<PlayerProfile>.Instance.SaveMultiplayerStateData(null, true);
    }

    #region json
    public string SaveToJSON()
    {
        // Nested events are encoded to JSON text first, so the result holds JSON strings inside
        // JSON.
        return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
    }

    public Dictionary<string, object> SaveToJSONObject()
    {
        // Keeps nested events as dictionaries instead of text.
        return SaveToJSONInternal(true);
    }

    /// <summary>
    /// Keys: ts, team, an, me_ plus the numeric tournament type, dc, ce, pe and be. An event
    /// without static data is left out, so it loads back as null.
    /// </summary>
    private Dictionary<string, object> SaveToJSONInternal(bool asObject)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("ts", Timestamp);
        data.Add("team", SelectedTeamNumber);
        data.Add("an", analyticsSentDay);
        foreach (KeyValuePair<TournamentType, MultiEventData> pair in MultiEventsData)
        {
            if (pair.Value != null && pair.Value.StaticData != null)
            {
                // The key uses the enum's numeric value, so saved data follows the number:
                // renaming a TournamentType member keeps it readable, renumbering one does not.
                data.Add("me_" + (int)pair.Key, Encode(pair.Value.SaveToJSONObject(), asObject));
            }
        }
        if (CurrentDailyChallengeData != null && CurrentDailyChallengeData.StaticData != null)
            data.Add("dc", asObject ? CurrentDailyChallengeData.SaveToJSONObject() : CurrentDailyChallengeData.SaveToJSON());
        if (CurrentCompetitionEventData != null && CurrentCompetitionEventData.StaticData != null)
            data.Add("ce", asObject ? CurrentCompetitionEventData.SaveToJSONObject() : CurrentCompetitionEventData.SaveToJSON());
        if (CurrentPackEventData != null && CurrentPackEventData.StaticData != null)
            data.Add("pe", asObject ? CurrentPackEventData.SaveToJsonObject() : CurrentPackEventData.SaveToJson());
        if (CurrentBikePartsEventData != null && CurrentBikePartsEventData.StaticData != null)
            data.Add("be", asObject ? CurrentBikePartsEventData.SaveToJsonObject() : CurrentBikePartsEventData.SaveToJson());
        return data;
    }

    private static object Encode(Dictionary<string, object> data, bool asObject)
    {
        return asObject ? data : MiniJSON.JsonEncode(new Hashtable(data));
    }

    public void LoadFromJSON(string json)
    {
        if (json != null)
        {
            // Text that is not a JSON object is ignored and the current state kept.
            Hashtable data = MiniJSON.JsonDecode(json) as Hashtable;
            if (data != null)
            {
                LoadFromJSONInternal(data);
            }
        }
    }

    public void LoadFromJSONObject(object json)
    {
        // Anything other than a string-keyed dictionary is ignored.
        if (json is Dictionary<string, object>)
        {
            LoadFromJSONInternal(new Hashtable(json as Dictionary<string, object>));
        }
    }

    /// <summary>
    /// Each event is read back with the loader of its own class: nested dictionaries when saved
    /// as objects, JSON text otherwise.
    /// </summary>
    private void LoadFromJSONInternal(Hashtable data)
    {
        // Missing top-level keys leave the current values untouched, while every event slot below
        // is reset, so an event absent from the data is dropped.
        if (data.ContainsKey("ts") && data["ts"] != null) Timestamp = data["ts"].ToString();
        // The index is checked against the team list in memory at load time, so teams must be
        // loaded first or the selection falls back to 0.
        if (data.ContainsKey("team")) SetSelectedTeam(Convert.ToInt32(data["team"]));
        if (data.ContainsKey("an")) analyticsSentDay = Convert.ToInt32(data["an"]);
        foreach (TournamentType type in Enum.GetValues(typeof(TournamentType)))
        {
            MultiEventsData[type] = null;
            string key = "me_" + (int)type;
            if (data.ContainsKey(key))
            {
                MultiEventData eventData = new MultiEventData();
                eventData.TournamentType = type;
                // Accepts both save forms: a JSON string from SaveToJSON is decoded first, and a
                // dictionary from SaveToJSONObject is passed as is.
                eventData.LoadFromJSONObject(data[key] is string ? MiniJSON.JsonDecode((string)data[key]) : data[key]);
                // An entry whose static data did not resolve is discarded rather than kept empty.
                MultiEventsData[type] = eventData.StaticData != null ? eventData : null;
            }
        }
        CurrentDailyChallengeData = null;
        if (data.ContainsKey("dc"))
        {
            CurrentDailyChallengeData = new DailyChallengeData();
            // These entries are kept even without static data; the Update methods replace such an
            // entry later.
            if (data["dc"] is string) CurrentDailyChallengeData.LoadFromJSON((string)data["dc"]); else CurrentDailyChallengeData.LoadFromJSONObject(data["dc"]);
        }
        CurrentCompetitionEventData = null;
        if (data.ContainsKey("ce"))
        {
            CurrentCompetitionEventData = new CompetitionEventData();
            if (data["ce"] is string) CurrentCompetitionEventData.LoadFromJSON((string)data["ce"]); else CurrentCompetitionEventData.LoadFromJSONObject(data["ce"]);
        }
        CurrentPackEventData = null;
        if (data.ContainsKey("pe"))
        {
            CurrentPackEventData = new PackEventData();
            if (data["pe"] is string) CurrentPackEventData.LoadFromJson((string)data["pe"]); else CurrentPackEventData.LoadFromJsonObject(data["pe"]);
        }
        CurrentBikePartsEventData = null;
        if (data.ContainsKey("be"))
        {
            CurrentBikePartsEventData = new BikePartsEventData();
            if (data["be"] is string) CurrentBikePartsEventData.LoadFromJson((string)data["be"]); else CurrentBikePartsEventData.LoadFromJsonObject(data["be"]);
        }
    }
    #endregion
}
