using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Drives a normal (career) race: builds the stage's road from its map text and static data, puts
/// the competition's teams and riders on the start line, runs every rider, team, group and ranking
/// each frame, and closes the stage once every rider has crossed the finishing line.
/// </summary>
public class GameplayControllerHandlerNormal : GameplayControllerHandlerGeneric
{
    private float rankingUpdateTimer;
    private bool stageFinishedHandled;

    public GameplayControllerHandlerNormal(GameplayController _adapter) : base(_adapter)
    {
    }

    public override void Start()
    {
        EtapeData etapeData = adapter.GetCorrectEtapeData();
        if (etapeData.EtapeGatesData != null)
            etapeData.Reset();

        adapter.Map = new Map(etapeData, adapter.GetEtapeMapFileText());
        AllocateRoadGrids(adapter.Map.LengthInTiles);
        StartingProgress = 0.5f;

        adapter.Peloton = new Group(GroupType.PELOTON);
        adapter.Groups = new List<Group> { adapter.Peloton };
        adapter.Cyclists.Clear();
        adapter.PlayerCyclists.Clear();
        adapter.Teams.Clear();
        GroupManager.Reset();
        Singleton<StatisticsHelper>.Instance.UpdateRankings(new List<Cyclist>());

        InstantiateCyclistsAndTeams();

        adapter.PlayerLeader = adapter.PlayerCyclists.Find(c => c.Data.IsPlayerSelectedLeader)
            ?? adapter.PlayerCyclists.Find(c => c.Data.IsLeader())
            ?? (adapter.PlayerCyclists.Count > 0 ? adapter.PlayerCyclists[0] : null);
        adapter.Peloton.Cyclists.AddRange(adapter.Cyclists);

        SetStartPositionOfCyclists();
        adapter.Peloton.Refresh();

        if (adapter.GameplayUIPrefab != null && GameplayUI.Instance == null)
            Object.Instantiate(adapter.GameplayUIPrefab);

        StartingProgress = 1f;
        EverythingLoaded = true;
    }

    /// <summary>
    /// The teams of the career competition (the player's team among them); outside a career, the
    /// first eight static teams and the player's first team.
    /// </summary>
    protected virtual List<TeamData> GetTeamsForRace()
    {
        CompetitionStateData competition = !adapter.IsMultiplayer && !adapter.IsTutorial ? Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition() : null;
        if (competition != null && competition.TourTeams != null && competition.TourTeams.Count > 0)
            return competition.TourTeams;

        List<TeamData> teams = new List<TeamData>();
        for (int i = 0; i < Singleton<GameDataManager>.Instance.TeamsStaticDataList.Count && i < 8; i++)
            teams.Add(new TeamData(Singleton<GameDataManager>.Instance.TeamsStaticDataList[i], false, false, null, -1, -1f));
        teams.Add(Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0]);
        return teams;
    }

    protected virtual void InstantiateCyclistsAndTeams()
    {
        List<TeamData> teams = GetTeamsForRace();
        Helpers.AssertError(teams != null && teams.Count > 1, "GameplayControllerHandlerNormal::InstantiateCyclistsAndTeams - less than 2 teams!");

        GameObject cyclistsParent = new GameObject("Cyclists");
        int ridersCount = teams.Sum(t => t.Cyclists.Count);
        cyclistsOrderedById = new Cyclist[ridersCount];
        cyclistsOrderedByIdInactives = new Cyclist[ridersCount];

        // Strength order of the AI teams, strongest first; the player's team is not ranked.
        List<TeamData> byStrength = teams.Where(t => !t.IsPlayerTeam).OrderByDescending(t => t.GetValue()).ToList();

        int cyclistIndex = 0;
        foreach (TeamData teamData in teams)
        {
            Team team = new Team(teamData);
            List<CyclistData> orderedCyclists = teamData.Cyclists
                .OrderByDescending(c => (c.IsLeader() ? 10000 : 0) + (adapter.ShouldOptimizePerformance ? c.GetOverallValue() : 0f))
                .ToList();
            // In performance mode AI teams race with their best riders only; the others still
            // take an id and are ranked from the active riders' times.
            int activeCount = adapter.ShouldOptimizePerformance && !teamData.IsPlayerTeam ? Globals.NUMBER_OF_CYCLISTS_IN_A_TEAM_FOR_OPTIMIZED_PERFORMANCE : orderedCyclists.Count;
            for (int j = 0; j < orderedCyclists.Count; j++)
            {
                if (j < activeCount)
                    team.AddCyclist(CreateCyclistObject(orderedCyclists[j], cyclistsParent, cyclistIndex++, teamData.IsPlayerTeam));
                else
                    team.InactiveCyclists.Add(CreateInactiveCyclistObject(orderedCyclists[j], cyclistIndex++, teamData.IsPlayerTeam));
            }
            team.Init(byStrength.IndexOf(teamData));
            adapter.Teams.Add(team);
        }
    }

    /// <summary>
    /// A racing rider: its object under the riders' parent, the player's or an AI rider, known by
    /// its id.
    /// </summary>
    protected Cyclist CreateCyclistObject(CyclistData data, GameObject parent, int id, bool isPlayerCyclist)
    {
        GameObject cyclistObject = adapter.CyclistPrefab != null ? Object.Instantiate(adapter.CyclistPrefab) : new GameObject();
        cyclistObject.name = "Cyclist_" + id + "_" + (data.StaticData != null ? data.Name : string.Empty);
        cyclistObject.transform.SetParent(parent.transform, false);
        Cyclist cyclist = isPlayerCyclist ? cyclistObject.AddComponent<CyclistPlayer>() : cyclistObject.AddComponent<CyclistNPC>();
        cyclist.SetAssignedId(id);
        cyclist.Group = adapter.Peloton;
        cyclist.Data = data;
        adapter.Cyclists.Add(cyclist);
        if (isPlayerCyclist)
            adapter.PlayerCyclists.Add(cyclist);
        if (id >= 0 && id < cyclistsOrderedById.Length)
            cyclistsOrderedById[id] = cyclist;
        return cyclist;
    }

    /// <summary>
    /// A rider who does not race (performance mode): its object stays inactive, so it keeps only
    /// its data and the times and points given to it.
    /// </summary>
    protected Cyclist CreateInactiveCyclistObject(CyclistData data, int id, bool isPlayerCyclist)
    {
        GameObject cyclistObject = new GameObject("InactiveCyclist_" + id);
        cyclistObject.SetActive(false);
        Cyclist cyclist = cyclistObject.AddComponent<CyclistNPC>();
        cyclist.IsFake = true;
        cyclist.SetAssignedId(id);
        cyclist.Data = data;
        cyclist.VirtualTotalTime = data.TotalTime;
        cyclist.VirtualSprintPoints = data.SprintPoints;
        cyclist.VirtualMountainPoints = data.MountainPoints;
        if (id >= 0 && id < cyclistsOrderedByIdInactives.Length)
            cyclistsOrderedByIdInactives[id] = cyclist;
        return cyclist;
    }

    /// <summary>
    /// Jersey wearers line up in front; the others spread over the first road elements.
    /// </summary>
    protected virtual void SetStartPositionOfCyclists()
    {
        for (int i = 0; i < adapter.Cyclists.Count; i++)
        {
            Cyclist cyclist = adapter.Cyclists[i];
            cyclist.SetStartPosition(cyclist.Data.IsTimeRankingJerseyWearer || cyclist.Data.IsSprintRankingJerseyWearer);
        }
    }

    public override void StartGame()
    {
        base.StartGame();
        adapter.StartTime = Time.time;
        rankingUpdateTimer = 0f;
        stageFinishedHandled = false;
        EtapeFasterFinishTriggered = false;
    }

    public override void Update()
    {
        if (paused)
            return;

        raceTime += Time.deltaTime * fastForwardingSpeed;

        List<Cyclist> cyclists = adapter.Cyclists;
        for (int i = 0; i < cyclists.Count; i++)
            cyclists[i].UpdateCyclist();
        for (int i = 0; i < adapter.Teams.Count; i++)
            adapter.Teams[i].Update();

        GroupManager.UpdateGroups(adapter);
        if (adapter.PlayerLeader != null && adapter.PlayerLeader.IsApproachingAGate() && GameplayUI.Instance != null)
            GameplayUI.Instance.ActionSelection.GateApproachingNotification.ShowNotification(adapter.PlayerLeader.GetApproachingGate());
        GroupManager.UpdateIntermediateTimes(cyclists.FindAll(c => !c.Finished), raceTime);

        rankingUpdateTimer -= Time.deltaTime * fastForwardingSpeed;
        if (rankingUpdateTimer <= 0f)
        {
            rankingUpdateTimer = Globals.VIRTUAL_RANKING_UPDATE_TIME;
            UpdateRankings();
        }

        if (!EtapeFasterFinishTriggered && adapter.PlayerCyclists.Count > 0 && adapter.PlayerCyclists.TrueForAll(c => c.Finished))
        {
            // The player's riders are home: the rest of the field is fast-forwarded to the line.
            EtapeFasterFinishTriggered = true;
            SetFastForwardingSpeed(Mathf.Max(fastForwardingSpeed, 4f));
        }

        if (!stageFinishedHandled && cyclists.Count > 0 && cyclists.TrueForAll(c => c.Finished))
        {
            stageFinishedHandled = true;
            OnEveryoneFinished();
        }
    }

    public override void LateUpdate()
    {
        if (paused)
            return;
        ClearRoadGrids();
        for (int i = 0; i < adapter.Cyclists.Count; i++)
            adapter.Cyclists[i].LateUpdateCyclist();
    }

    void UpdateRankings()
    {
        List<Cyclist> all = new List<Cyclist>(adapter.Cyclists);
        for (int i = 0; i < adapter.Teams.Count; i++)
        {
            if (adapter.Teams[i].InactiveCyclists.Count > 0)
            {
                adapter.Teams[i].CalculateValuesForInactives();
                all.AddRange(adapter.Teams[i].InactiveCyclists);
            }
        }
        Singleton<StatisticsHelper>.Instance.UpdateRankings(all);
    }

    /// <summary>
    /// Final rankings, the riders' results written back to their data, the player's riders' places
    /// in their statistics, the competition told which stage was ridden, the mode that launched
    /// the race given its result, then the results.
    /// </summary>
    protected virtual void OnEveryoneFinished()
    {
        adapter.Finished = true;
        adapter.EndTime = Time.time;
        UpdateRankings();

        List<Cyclist> players = adapter.PlayerCyclists;
        int sprintPointsGathered = players.Sum(c => c.VirtualSprintPoints - c.Data.SprintPoints);
        int mountainPointsGathered = players.Sum(c => c.VirtualMountainPoints - c.Data.MountainPoints);
        int bestTimePlace = players.Count > 0 ? players.Min(c => c.VirtualTimeRankingPosition) + 1 : 0;
        int bestSprintPlace = players.Count > 0 ? players.Min(c => c.VirtualSprintRankingPosition) + 1 : 0;
        int bestMountainPlace = players.Count > 0 ? players.Min(c => c.VirtualMountainRankingPosition) + 1 : 0;
        Cyclist closestEnemy = Singleton<StatisticsHelper>.Instance.TimeRanking.FirstOrDefault(c => !c.IsPlayerCyclist && c.Team != null);

        for (int i = 0; i < adapter.Teams.Count; i++)
        {
            Team team = adapter.Teams[i];
            team.CalculateValuesForInactives();
            for (int j = 0; j < team.Cyclists.Count; j++)
                team.Cyclists[j].StageFinished(adapter.IsMultiplayer);
            for (int j = 0; j < team.InactiveCyclists.Count; j++)
                team.InactiveCyclists[j].StageFinished(adapter.IsMultiplayer);
        }

        EtapeGateData finish = adapter.Map.LastGateData;
        int bestStagePlace = finish.Ranking.FindIndex(id => players.Exists(c => c.AssignedId == id)) + 1;
        if (!adapter.IsTutorial)
        {
            for (int i = 0; i < players.Count; i++)
                Singleton<PlayliveManager>.Instance.GetCyclistStatisticsData(players[i].Data.StaticData.CyclistId).StageFinishedUpdate(finish.Ranking.IndexOf(players[i].AssignedId) + 1);
        }
        bool playerWon = bestStagePlace == 1;
        float timeFaking = adapter.Map.EtapeData.StaticData.TimeFakingMultiplicator > 0f ? adapter.Map.EtapeData.StaticData.TimeFakingMultiplicator : 1f;
        int secondPlaceGap = finish.CyclistsTime.Count > 1 ? (int)((finish.CyclistsTime[1] - finish.CyclistsTime[0]) * timeFaking) : int.MaxValue;
        if (!adapter.IsMultiplayer && !adapter.IsTutorial)
        {
            CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
            if (competition != null)
                competition.StageFinished(adapter.Map.EtapeData, bestStagePlace, secondPlaceGap, sprintPointsGathered, mountainPointsGathered, bestTimePlace, bestSprintPlace, bestMountainPlace, closestEnemy != null ? closestEnemy.Team.Data.Name : string.Empty);
        }

        adapter.SendAnalytics("Finish", true, true, true, playerWon);
        Selrolor.TdF.RateAppHelper.Instance.HandleGameplay(playerWon);
        StageResultReached(bestStagePlace, sprintPointsGathered, mountainPointsGathered);
        adapter.StartCoroutine(StageFinished());
    }

    /// <summary>
    /// The stage's result handed to the mode that launched the race (none for a career stage).
    /// </summary>
    protected virtual void StageResultReached(int bestStagePlace, int sprintPointsGathered, int mountainPointsGathered)
    {
    }

    /// <summary>
    /// Shows the results screen when there is one; without one the race leaves for the menus.
    /// </summary>
    protected virtual IEnumerator StageFinished()
    {
        yield return new WaitForSeconds(1f);
        if (GameplayUI.Instance == null || !GameplayUI.Instance.ShowResults())
            yield return StageFinishedChangeScene();
    }

    public override IEnumerator StageFinishedChangeScene()
    {
        SetSceneToLoadAfterStageFinished();
        yield return null;
        SceneRedirector.LoadScene(Globals.OUTGAME_SCENE_NAME, Globals.OUTGAME_SCENE_BUNDLE_NAME);
    }

    protected virtual void SetSceneToLoadAfterStageFinished()
    {
        TDFScreenManager.SCREEN_TO_REDIRECT = adapter.IsMultiplayer ? TDFScreenManager.ScreenToRedirectType.MAIN : TDFScreenManager.ScreenToRedirectType.STAGE;
    }

    public override void Quit()
    {
        base.Quit();
        SceneRedirector.LoadScene(Globals.OUTGAME_SCENE_NAME, Globals.OUTGAME_SCENE_BUNDLE_NAME);
    }
}
