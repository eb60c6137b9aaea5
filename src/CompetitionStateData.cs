/*
 * Holds a career competition's runtime state and its save cycle. Init builds one stage and one
 * stage objective per static stage, in stage-number order, and points the current stage at the
 * first when the saved one is unknown. InitializeWithTeam resets the competition and enters a copy
 * of the player's team beside the static rival teams. StageFinished records each ridden stage,
 * updates the objectives, advances the current stage and spends overnight energy; after the last
 * stage it writes the final rider statistics. LoadDynamicData and SaveDynamicData move this state
 * to and from the stored progress, and shouldBeSaved marks unsaved changes for
 * SaveProgressIfNeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TdF.Player;

/// <summary>
/// A career competition as the player rides it: its stages, the teams and riders taking part (the
/// player's team among them), the stage reached, the stage chosen to ride, the objectives and the
/// last stage's outcome. It is saved as the competition's career progress (LVL3ProgressData).
/// </summary>
public class CompetitionStateData
{
    public CompetitionStaticData StaticData;
    public List<EtapeData> EtapesDataList = new List<EtapeData>();
    public CompetitionObjectivesData Objectives;
    public List<EtapeObjectivesData> StageObjectives = new List<EtapeObjectivesData>();

    public TeamData PlayerTeam;
    public List<TeamData> TourTeams = new List<TeamData>();

    public bool IsInProgress;
    /// <summary>
    /// Id of the stage to ride next. It is -1 once the last stage is passed, and 0 when the
    /// competition has no stages.
    /// </summary>
    public long CurrentEtapeId;
    /// <summary>
    /// Stage chosen for play. It is set to CurrentEtapeId whenever a stage is finished or progress
    /// is loaded, while stages remain.
    /// </summary>
    public long SelectedEtapeId;
    /// <summary>
    /// The stage just ridden, until the stages screen has shown its result (then -1).
    /// </summary>
    public long LastPlayedGameplayStage = -1L;
    public int EnergyPointsAvailable;

    public bool PlayerWonLastStage;
    public bool PlayerAlmostWonLastStage;
    public bool PlayerAlmostLostLastStage;
    public bool LastStageWasFlat;
    public string ClosestEnemyTeam = string.Empty;

    /// <summary>
    /// Id of the stage last passed to StageFinished, used to find its data and objective. It is
    /// neither saved nor loaded.
    /// </summary>
    private long lastPlayedEtapeId = -1L;
    private bool shouldBeSaved;

    public CompetitionStateData(CompetitionStaticData staticData)
    {
        StaticData = staticData;
        Objectives = new CompetitionObjectivesData(this);
    }

    public string Name { get { return StaticData.Name; } }
    public int Order { get { return StaticData.Order; } }
    public int AmountOfStages { get { return EtapesDataList.Count; } }
    public bool TeamCreated { get { return PlayerTeam != null; } }

    public List<CyclistData> TourCyclists
    {
        // A new list of every rider on every team, the player's included, built on each read.
        get { return TourTeams.SelectMany(t => t.Cyclists).ToList(); }
    }

    /// <summary>
    /// Number of the stage reached; one past the last stage once all are ridden.
    /// </summary>
    public int CurrentEtapeNumber
    {
        get
        {
            EtapeData current = EtapesDataList.Find(e => e.StaticData.EtapeId == CurrentEtapeId);
            // A stage id not in the list, such as -1 after the last stage, gives the stage count
            // plus one. With five stages, that is 6.
            return current != null ? current.StaticData.EtapeNumber : EtapesDataList.Count + 1;
        }
    }

    /// <summary>
    /// Builds the stages once their gates are loaded.
    /// </summary>
    public void Init()
    {
        // Rebuilds stages and objectives from scratch, so any objectives set before this call are
        // replaced. Stages without gates get an empty gate array.
        EtapesDataList = new List<EtapeData>();
        StageObjectives = new List<EtapeObjectivesData>();
        List<EtapeStaticData> stages = StaticData.EtapeStaticDataList != null ? StaticData.EtapeStaticDataList.OrderBy(e => e.EtapeNumber).ToList() : new List<EtapeStaticData>();
        foreach (EtapeStaticData stage in stages)
        {
            if (stage.EtapeGatesStaticData == null)
                stage.EtapeGatesStaticData = new EtapeGateStaticData[0];
            EtapeData etapeData = new EtapeData(stage);
            EtapesDataList.Add(etapeData);
            StageObjectives.Add(new EtapeObjectivesData(etapeData));
        }
        Objectives = new CompetitionObjectivesData(this);
        // A current id that matches none of this competition's stages falls back to the first
        // stage. A selected id of 0 counts as no selection and takes the current stage.
        if (EtapesDataList.Find(e => e.StaticData.EtapeId == CurrentEtapeId) == null)
            CurrentEtapeId = FirstEtapeId();
        if (SelectedEtapeId == 0)
            SelectedEtapeId = CurrentEtapeId;
    }

    long FirstEtapeId()
    {
        return EtapesDataList.Count > 0 ? EtapesDataList[0].StaticData.EtapeId : 0L;
    }

    /// <summary>
    /// Back to the first stage without riders' results.
    /// </summary>
    public void Reset(bool keepPlayerTeam, bool fromInit, bool resetObjectives)
    {
        // Clears progress and rival teams, and keeps the player team only when asked. Stage data
        // is reset only where its gate data exists. Calls with fromInit leave the state marked as
        // saved; any other call marks it for saving.
        IsInProgress = false;
        CurrentEtapeId = FirstEtapeId();
        SelectedEtapeId = CurrentEtapeId;
        LastPlayedGameplayStage = -1L;
        lastPlayedEtapeId = -1L;
        EnergyPointsAvailable = 0;
        PlayerWonLastStage = PlayerAlmostWonLastStage = PlayerAlmostLostLastStage = false;
        TourTeams = new List<TeamData>();
        if (!keepPlayerTeam)
            PlayerTeam = null;
        for (int i = 0; i < EtapesDataList.Count; i++)
        {
            if (EtapesDataList[i].EtapeGatesData != null)
                EtapesDataList[i].Reset();
        }
        for (int i = 0; i < StageObjectives.Count; i++)
            StageObjectives[i].Reset();
        if (resetObjectives && Objectives != null)
            Objectives.Reset();
        shouldBeSaved = !fromInit;
    }

    public void SetAsSaved()
    {
        shouldBeSaved = false;
    }

    public void SetAsNotStarted()
    {
        Reset(false, false, true);
        SaveDynamicData(null, false);
    }

    public void SaveProgressIfNeeded()
    {
        if (shouldBeSaved)
            SaveDynamicData(null, false);
    }

    /// <summary>
    /// Starts the competition with a copy of the player's team against the competition's teams.
    /// </summary>
    public void InitializeWithTeam(TeamData team, bool skipSaving = false)
    {
        Reset(false, false, true);
        // The team is replaced by its Clone. Each clone rider's leader choice is copied from the
        // source rider at the same index when both share the same static data.
        PlayerTeam = team != null ? team.Clone() : null;
        if (PlayerTeam != null)
        {
            PlayerTeam.IsPlayerTeam = true;
            for (int i = 0; i < PlayerTeam.Cyclists.Count; i++)
            {
                PlayerTeam.Cyclists[i].TeamData = PlayerTeam;
                if (team.Cyclists.Count > i && team.Cyclists[i].StaticData == PlayerTeam.Cyclists[i].StaticData)
                    PlayerTeam.Cyclists[i].IsPlayerSelectedLeader = team.Cyclists[i].IsPlayerSelectedLeader;
            }
        }

        // Rival teams follow the competition's id list, and ids with no static team are skipped.
        // Override strengths are matched by list index, otherwise -1 is passed. For example, ids
        // [4, 9] with overrides [0.8] give team 4 strength 0.8 and team 9 -1.
        List<TeamStaticData> allTeams = Singleton<GameDataManager>.Instance.TeamsStaticDataList ?? new List<TeamStaticData>();
        List<int> ids = StaticData.ParticipatingTeamsIdList ?? new List<int>();
        for (int i = 0; i < ids.Count; i++)
        {
            TeamStaticData teamStaticData = allTeams.Find(t => t.TeamId == ids[i]);
            if (teamStaticData == null)
                continue;
            float strength = StaticData.ParticipatingTeamsOverridenStrengthsList != null && i < StaticData.ParticipatingTeamsOverridenStrengthsList.Count ? StaticData.ParticipatingTeamsOverridenStrengthsList[i] : -1f;
            TourTeams.Add(new TeamData(teamStaticData, false, false, null, -1, strength));
        }
        // The player's team is added after all the rivals.
        if (PlayerTeam != null)
            TourTeams.Add(PlayerTeam);

        IsInProgress = true;
        if (!skipSaving)
            SaveDynamicData(null, false);
    }

    public void ReplaceCyclist(int index, CyclistData cyclist)
    {
        // An out-of-range index, a null rider or a missing team leaves the team unchanged.
        if (PlayerTeam == null || cyclist == null || index < 0 || index >= PlayerTeam.Cyclists.Count)
            return;
        cyclist.TeamData = PlayerTeam;
        PlayerTeam.Cyclists[index] = cyclist;
        shouldBeSaved = true;
    }

    public EtapeData GetSelectedEtapeData()
    {
        // Falls back to the current stage when the selected id matches no stage. Returns null if
        // neither matches.
        return EtapesDataList.Find(e => e.StaticData.EtapeId == SelectedEtapeId) ?? EtapesDataList.Find(e => e.StaticData.EtapeId == CurrentEtapeId);
    }

    public EtapeData GetLastPlayedStageData()
    {
        return EtapesDataList.Find(e => e.StaticData.EtapeId == lastPlayedEtapeId);
    }

    public EtapeObjectivesData GetCurrentStageObjective()
    {
        EtapeData selected = GetSelectedEtapeData();
        return StageObjectives.Find(o => o.EtapeDataReference == selected);
    }

    public EtapeObjectivesData GetStageObjective(int etapeNumber)
    {
        return StageObjectives.Find(o => o.EtapeDataReference.StaticData.EtapeNumber == etapeNumber);
    }

    public EtapeObjectivesData GetLastPlayedStageObjective()
    {
        // Before any stage has been finished, this gives the selected stage's objective.
        EtapeData last = GetLastPlayedStageData() ?? GetSelectedEtapeData();
        return StageObjectives.Find(o => o.EtapeDataReference == last);
    }

    /// <summary>
    /// A stage was ridden: its objective, the competition's objectives and the last stage's
    /// outcome are updated; a stage whose objective is met opens the next one. Places count from 1
    /// (0: none).
    /// </summary>
    public void StageFinished(EtapeData etape, int bestStagePlace, int secondPlaceGapSeconds, int sprintPointsGathered, int mountainPointsGathered, int bestTimePlace, int bestSprintPlace, int bestMountainPlace, string closestEnemyTeam)
    {
        EtapeObjectivesData objective = StageObjectives.Find(o => o.EtapeDataReference == etape);
        if (objective != null)
        {
            objective.Played = true;
            // Keeps the best stage place across replays, where 0 means none. Points add up across
            // replays, and the rewards-claimed flag is cleared each time.
            if (bestStagePlace > 0 && (objective.BestStageRanking == 0 || bestStagePlace < objective.BestStageRanking))
                objective.BestStageRanking = bestStagePlace;
            objective.SprintPointsGathered += sprintPointsGathered;
            objective.MountainPointsGathered += mountainPointsGathered;
            objective.RewardsClaimed = false;
        }

        // Point objectives use the whole team's running totals, not this stage's gains.
        int teamSprintPoints = PlayerTeam != null ? PlayerTeam.Cyclists.Sum(c => c.SprintPoints) : 0;
        int teamMountainPoints = PlayerTeam != null ? PlayerTeam.Cyclists.Sum(c => c.MountainPoints) : 0;
        Objectives.UpdateAfterStage(bestStagePlace, teamSprintPoints, teamMountainPoints, bestTimePlace, bestSprintPlace, bestMountainPlace);

        PlayerWonLastStage = bestStagePlace == 1;
        PlayerAlmostWonLastStage = bestStagePlace == 2 || bestStagePlace == 3;
        // A stage won with the runner-up at most one second behind counts as almost lost; 2nd or
        // 3rd counts as almost won. Any subtype other than mountain or bumpy counts as flat.
        PlayerAlmostLostLastStage = bestStagePlace == 1 && secondPlaceGapSeconds <= 1;
        LastStageWasFlat = etape.StaticData.SubType != EtapeSubType.NORMAL_MOUNTAIN && etape.StaticData.SubType != EtapeSubType.NORMAL_BUMPY;
        ClosestEnemyTeam = closestEnemyTeam ?? string.Empty;

        lastPlayedEtapeId = etape.StaticData.EtapeId;
        LastPlayedGameplayStage = etape.StaticData.EtapeId;

        // The competition advances when the stage objective is met, when there is no objective, or
        // on any time trial; replaying an earlier stage never moves it. For example, finishing
        // current stage 3 of 5 with its objective met makes stage 4 current, adds the nightly
        // energy and spends overnight recovery. Finishing stage 5 sets -1 and, with a player team,
        // records the final statistics.
        bool moveOn = objective == null || objective.IsAchieved() || etape.StaticData.Type == EtapeType.ETAPE_TIME_TRIAL || etape.StaticData.Type == EtapeType.ETAPE_TEAM_TIME_TRIAL;
        if (moveOn && etape.StaticData.EtapeId == CurrentEtapeId)
        {
            int index = EtapesDataList.IndexOf(etape);
            CurrentEtapeId = index >= 0 && index + 1 < EtapesDataList.Count ? EtapesDataList[index + 1].StaticData.EtapeId : -1L;
            EnergyPointsAvailable += Globals.OVERNIGHT_RECOVERY_ENERGY_POINTS_FOR_WHOLE_TEAM;
            if (CurrentEtapeId != -1L)
                SpendOvernightRecovery(EtapesDataList[index + 1]);
            if (CurrentEtapeId == -1L && PlayerTeam != null)
                CompetitionFinished();
        }
        // After the last stage, the selection stays on the finished stage.
        if (CurrentEtapeId != -1L)
            SelectedEtapeId = CurrentEtapeId;
        shouldBeSaved = true;
    }

    /// <summary>
    /// The night before the next stage: the player's riders get the available energy points by
    /// their per-rider split, each rival team the same nightly points to its most needing riders.
    /// </summary>
    void SpendOvernightRecovery(EtapeData nextEtape)
    {
        if (PlayerTeam != null)
        {
            // Each player rider gets one AddEnergyForCyclist call per point in his share, and
            // shares are matched to riders by index.
            List<int> points = CyclistConditionHandler.GetListOfEnergyPointsForEachCyclist(PlayerTeam, this);
            for (int i = 0; i < points.Count; i++)
            {
                for (int p = 0; p < points[i]; p++)
                    CyclistConditionHandler.AddEnergyForCyclist(PlayerTeam.Cyclists[i], this);
            }
        }
        foreach (TeamData team in TourTeams)
        {
            if (team != PlayerTeam)
                CyclistConditionHandler.AutoAssignCyclistEnergy(team, nextEtape, Globals.OVERNIGHT_RECOVERY_ENERGY_POINTS_FOR_WHOLE_TEAM);
        }
    }

    /// <summary>
    /// The last stage is ridden: each of the player's riders keeps his final places (time, sprint,
    /// mountain) among all the competition's riders in his statistics; a rider who scored no
    /// sprint or mountain points is last there.
    /// </summary>
    void CompetitionFinished()
    {
        Selrolor.TdF.RateAppHelper.Instance.HandleCompetition();
        List<CyclistData> riders = TourCyclists;
        foreach (CyclistData rider in PlayerTeam.Cyclists)
        {
            // A rank is one plus the number of riders strictly ahead, so ties share a place; a
            // rider with no points gets the field size. For example, in a field of 40, a rider
            // with three ahead on sprint points is 4th, and one with zero points is 40th.
            int sprintRank = rider.SprintPoints > 0 ? riders.Count(c => c.SprintPoints > rider.SprintPoints) + 1 : riders.Count;
            int mountainRank = rider.MountainPoints > 0 ? riders.Count(c => c.MountainPoints > rider.MountainPoints) + 1 : riders.Count;
            Singleton<PlayliveManager>.Instance.GetCyclistStatisticsData(rider.StaticData.CyclistId).CompetitionFinishedUpdate(StaticData.CompetitionId,
                riders.Count(c => c.TotalTime < rider.TotalTime) + 1, sprintRank, mountainRank);
        }
    }

    #region saving
    /// <summary>
    /// Reads the competition's saved progress, then calls back.
    /// </summary>
    public void LoadDynamicData(Action callback)
    {
        // The callback runs after the stored progress is applied. A null record leaves the state
        // as it is.
        Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL3ProgressData(StaticData.CompetitionId, data =>
        {
            ApplyProgress(data);
            if (callback != null)
                callback();
        });
    }

    void ApplyProgress(LVL3ProgressData data)
    {
        if (data == null)
            return;
        IsInProgress = data.Started;
        // A stored current id of 0 keeps the id set by Init. A stored -1 (all stages ridden) is
        // restored as is and leaves the selection unchanged.
        if (data.CurrentEtapeId != 0)
            CurrentEtapeId = data.CurrentEtapeId;
        if (CurrentEtapeId != -1L)
            SelectedEtapeId = CurrentEtapeId;
        EnergyPointsAvailable = data.EnergyPointsAvailable;
        // Teams are rebuilt from JSON only when some were saved. The player team is the one
        // flagged as such, or the previous one if none is flagged. Stage objectives are taken only
        // when their count matches the stages built.
        if (data.TourTeamsJson.Count > 0)
        {
            TourTeams = new List<TeamData>();
            foreach (string json in data.TourTeamsJson)
            {
                TeamData team = new TeamData(null, false, false);
                team.LoadFromJson(json);
                TourTeams.Add(team);
            }
            PlayerTeam = TourTeams.Find(t => t.IsPlayerTeam) ?? PlayerTeam;
        }
        if (data.ObjectivesData != null)
            Objectives = data.ObjectivesData;
        if (data.StageObjectivesData != null && data.StageObjectivesData.Count == StageObjectives.Count)
            StageObjectives = data.StageObjectivesData;
    }

    /// <summary>
    /// Writes the competition's progress (teams with their riders' results, stage reached,
    /// objectives) and calls back once saved.
    /// </summary>
    public void SaveDynamicData(Action callback, bool alsoSaveProfile)
    {
        PlayerProgress progress = Singleton<PlayerProfile>.Instance.PlayerProgress;
        progress.GetLVL3ProgressData(StaticData.CompetitionId, data =>
        {
            data.Started = IsInProgress;
            data.CurrentEtapeId = CurrentEtapeId;
            data.EnergyPointsAvailable = EnergyPointsAvailable;
            data.TourTeamsJson = TourTeams.Select(t => t.SaveToJson()).ToList();
            data.TourTeamsJsonObjects = TourTeams.Select(t => (object)t.SaveToJsonObject()).ToList();
            data.ObjectivesData = Objectives;
            data.StageObjectivesData = StageObjectives;
            progress.SaveLVL3ProgressData(data, StaticData.CompetitionId, () =>
            {
                shouldBeSaved = false;
                if (callback != null)
                    callback();
            }, !alsoSaveProfile);
        });
    }
    #endregion

    /// <summary>
    /// Leaves the season's current competition for the next one and goes back to the given menu
    /// level.
    /// </summary>
    public static void SkipToNextCompetition(int uiLevel)
    {
        // The current competition is reset and saved as not started. The season moves on only if a
        // next competition exists, while the UI level change always happens.
        CareerStateData career = Singleton<GameDataManager>.Instance.CareerStateData;
        int currentId = Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId();
        CompetitionStateData current = career.FindCompetition(currentId);
        CompetitionStateData next = career.FindNextCompetition(currentId);
        if (current != null)
            current.SetAsNotStarted();
        if (next != null)
        {
            Singleton<PlayerProfile>.Instance.SetSeasonCurrentCompetitionId(next.StaticData.CompetitionId);
            career.SetSelectedCompetition(next.StaticData.CompetitionId);
        }
        ScreenManager.Instance.GoToUILevel(uiLevel, 1, null);
    }
}
