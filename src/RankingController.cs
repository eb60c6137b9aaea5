/*
 * Shows a cycling competition's rankings as a scrolling list of rows, filtered by jersey type and
 * optionally limited to the player's team. Build sets the title and filter icons, wires the filter
 * and team buttons, and selects the first filter. applyFilter hides the rows and shows a loader,
 * then schedules preload through Unity's Invoke, which calls Reload. Reload gathers riders from
 * the live multiplayer race or the career competition, picks a ranking source and column label,
 * and calls one Load method. Each Load method pushes rows through FillRowWithData, which reuses
 * pooled rows once built is set. The fields currentRankingType, shouldDisplayEverything,
 * rankingList and built carry state between these calls.
 */
using System;
using TdF;
using TdF.Localization;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using TdF.ResourcesManagement.Loading;

public class RankingController : MonoBehaviour
{
	public TextMeshProUGUI LabelTitle;
	public GameObject DetailPrefab;
	public RectTransform DetailList;
	public List<TeamButtonsTabs> FiltersButtonList;
	/// <summary>
	/// Pool of row components indexed by display slot; rows past the current result count stay in
	/// the list but are hidden.
	/// </summary>
	private List<RankingDetailContainer> rankingList;
	/// <summary>
	/// Set only at the end of Reload; until then Build may run and FillRowWithData instantiates new
	/// rows instead of reusing.
	/// </summary>
	public bool built;
	public TwoStatesButton TeamButton;
    public TextMeshProUGUI TimePointsLabel;

    /// <summary>
    /// Filter last chosen; the team toggle and preload reload with this value.
    /// </summary>
    private JerseyType currentRankingType;
    private bool flagsLoaded = false;
    public GameObject LoaderLoop;

    /// <summary>
    /// Copied from Build's argument; selects the live stage ranking path in Reload for the time
    /// filter.
    /// </summary>
    private bool showingGameplayRankings = false;

    //for team mode
    private bool shouldDisplayEverything = true;

    /// <summary>
    /// Returns early once any Reload has completed, so listeners are wired only if no Reload has
    /// finished yet.
    /// </summary>
    internal void Build(bool showGameplayRankings = false)
    {
        if (built)
            return;
        showingGameplayRankings = showGameplayRankings;
        // The career competition is read even in multiplayer; there its type is replaced below by
        // the multiplayer mode's type.
        CompetitionStateData currentCompetition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        CompetitionType currentCompetitionType = currentCompetition.StaticData.Type;
        //multiplayer stuff
        if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
        {
            string competitionName = string.Empty;
            // The event name is a fallback: a matching mode below overwrites it, and if nothing
            // matches the title stays the event name or empty.
            if (GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData != null)
            {
                competitionName = LocalizationManager.Instance.GetLocalizedString(GameDataManager.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.EventName);
            }
            if (GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
            {
                competitionName = LocalizationManager.Instance.GetLocalizedString(GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData.ChallengeName);
            }
            else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingPackEvent)
            {
                competitionName = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.StaticData.EventNameLocalized;
            }
            else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingClanEvent)
            {
                competitionName = GameDataManager.Instance.MultiplayerStateData.GetCurrentClanEvent(false).StaticDataReference.EventNameLocalized;
            }
            else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingBikePartsEvent)
            {
                competitionName = GameDataManager.Instance.MultiplayerStateData.CurrentBikePartsEventData.StaticData.EventNameLocalized;
            }
            else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingCompetitionEvent)
            {
                competitionName = LocalizationManager.Instance.GetLocalizedString(GameDataManager.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData.EventName);
            }
            else if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
            {
                competitionName = LocalizationManager.Instance.GetLocalizedString("ID_HEAD_TO_HEAD");
            }
            LabelTitle.text = competitionName;
            // This type, not the career one, then decides the icon folder.
            currentCompetitionType = GameDataManager.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();
        }
        else if(LabelTitle != null)
        {
            LabelTitle.text = currentCompetition.StaticData.Name;

        }
        // Must exist before applyFilter(0) below, which iterates it.
        rankingList = new List<RankingDetailContainer>();

        // Icons load only if the first button has an icon image, and the four fixed indexes need
        // at least four buttons. Italy rules use the italy folder, Vuelta rules the lv folder, and
        // any other type the tdf folder.
        if(FiltersButtonList[0].icoWhite != null)
        {
            string flagsFolder = currentCompetitionType == CompetitionType.ITALY_RULES_COMPETITION ? "rankings-buttons-italy" : (currentCompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "rankings-buttons-lv" : "rankings-buttons-tdf") ;
            SpriteLoader.LoadSprite(FiltersButtonList[0].icoWhite, flagsFolder, "time");
		    SpriteLoader.LoadSprite(FiltersButtonList[1].icoWhite, flagsFolder, "mountain");
		    SpriteLoader.LoadSprite(FiltersButtonList[2].icoWhite, flagsFolder, "sprint");
		    SpriteLoader.LoadSprite(FiltersButtonList[3].icoWhite, flagsFolder, "additional");
        }


        for (int i = 0; i < FiltersButtonList.Count; i++)
        {
            // A per-iteration copy is needed because the lambda captures the variable, and a C#
            // for loop shares one variable across iterations. Without it every button would call
            // applyFilter(FiltersButtonList.Count).
            int catched = i;
            FiltersButtonList[i].Disable();
            FiltersButtonList[i].button.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlaySound("MENU_SELECT");
                applyFilter(catched);
            });
        }

        // Selects the first filter, which maps to the time ranking, and schedules the first
        // Reload.
        applyFilter(0);

        // Each press flips between all riders and player team only, then reloads the current
        // filter at once rather than through the delayed preload. The button is shown disabled
        // while everything is displayed.
        TeamButton.button.onClick.AddListener(() =>
        {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            shouldDisplayEverything = !shouldDisplayEverything;
            if (shouldDisplayEverything)
                TeamButton.Disable();
            else
                TeamButton.Enable();
            Reload(currentRankingType);
        });
    }

    public void ResetFilterButtons()
    {
        applyFilter(0);
    }

    /// <summary>
    /// Maps the button index to a jersey: 0 time, 1 mountain, 2 sprint, 3 additional, 4 team, any
    /// other value time. The index is still used directly on FiltersButtonList, so it must be in
    /// range.
    /// </summary>
    private void applyFilter(int catched)
    {
        for (int i = 0; i < FiltersButtonList.Count; i++)
        {
            FiltersButtonList[i].Disable();
        }

        JerseyType jerseyType = JerseyType.TIME_RANKING_JERSEY;
        switch (catched)
        {
            case 0:
                jerseyType = JerseyType.TIME_RANKING_JERSEY;
                break;
            case 1:
                jerseyType = JerseyType.MOUNTAIN_RANKING_JERSEY;
                break;
            case 2:
                jerseyType = JerseyType.SPRINT_RANKING_JERSEY;
                break;
            case 3:
                jerseyType = JerseyType.ADDITIONAL_RANKING_JERSEY;
                break;
            case 4:
                jerseyType = JerseyType.TEAM_JERSEY;
                break;
            default:
                jerseyType = JerseyType.TIME_RANKING_JERSEY;
                break;
        }
        currentRankingType = jerseyType;
        // Reload runs 0.1 s later through preload, so the loader and the hidden rows show
        // meanwhile. The string must match the method name preload.
        Invoke("preload", 0.1f);

        FiltersButtonList[catched].Enable();
        LoaderLoop.SetActive(true);

        for (int i = 0; i < rankingList.Count; i++)
        {
            rankingList[i].gameObject.SetActive(false);
        }


    }

    private void preload()
    {

        Reload(currentRankingType);
    }

	/// <summary>
	/// Rows are hidden first and the chosen Load method re-enables only those it fills, so
	/// leftovers from a longer previous list stay hidden.
	/// </summary>
	public void Reload(JerseyType rankingType)
	{
		CompetitionStateData currentCompetition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();

        List<CyclistData> cyclistDatasInRace = new List<CyclistData>();
        List<TeamData> teamDatasInRace = new List<TeamData>();
        CompetitionType currentCompetitionType = CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
        // In multiplayer the data is copied from the live GameplayController cyclists and teams.
        // Otherwise the competition's own lists are referenced, not copied. The competition type
        // default is overwritten in both branches.
        if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
        {
            for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++)
            {
                cyclistDatasInRace.Add(GameplayController.Instance.Cyclists[i].Data);
            }

            for (int i = 0; i < GameplayController.Instance.Teams.Count; i++)
            {
                teamDatasInRace.Add(GameplayController.Instance.Teams[i].Data);
            }
            currentCompetitionType = GameDataManager.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();
        }
        else
        {
            cyclistDatasInRace = currentCompetition.TourCyclists;
            teamDatasInRace = currentCompetition.TourTeams;
            currentCompetitionType = currentCompetition.StaticData.Type;
        }

		for (int i = 0; i < rankingList.Count; i++)
		{
			rankingList[i].gameObject.SetActive(false);
		}
        
        string timePointLabelString = string.Empty;

        // While a stage is in progress the label reads distance and no rows are loaded, so the
        // list stays empty. Once it has finished, rows come from the last gate and the label reads
        // time.
        if (rankingType == JerseyType.TIME_RANKING_JERSEY && showingGameplayRankings && GameplayController.Instance != null)
        {
            timePointLabelString = LocalizationManager.Instance.GetLocalizedString(GameplayController.Instance.Finished ? "ID_RANKINGS_TIME" : "ID_RANKINGS_DISTANCE");
            if (GameplayController.Instance.Finished)
            {
                LoadStageRanking(GameplayController.Instance.Map.LastGateData, shouldDisplayEverything);
            }
        }
		else if (rankingType == JerseyType.TIME_RANKING_JERSEY)
		{
            // The estimated time label is used while a gameplay controller exists and its race has
            // not finished.
            timePointLabelString = LocalizationManager.Instance.GetLocalizedString(GameplayController.Instance != null && !GameplayController.Instance.Finished ? "ID_RANKINGS_ESTIM_TIME" : "ID_RANKINGS_TIME");
            // When this is true, live Cyclist objects are built from the StatisticsHelper ranking
            // through GameplayController.Instance, which must then exist. Otherwise the stored
            // CyclistData list is ordered.
            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(GameplayController.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.TimeRanking, GameplayController.Instance.Teams);
                LoadTimeRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, currentCompetitionType), shouldDisplayEverything);            
            }
            else
            {
                LoadTimeRanking(RankingsHelpers.OrderForJerseyRanking(cyclistDatasInRace, rankingType, currentCompetitionType), shouldDisplayEverything);
            }
			
		}
		else if (rankingType == JerseyType.SPRINT_RANKING_JERSEY)
		{
            timePointLabelString = LocalizationManager.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(GameplayController.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.SprintRanking, GameplayController.Instance.Teams);
                LoadSprintRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, currentCompetitionType), shouldDisplayEverything);
            }
            else
            {
                LoadSprintRanking(RankingsHelpers.OrderForJerseyRanking(cyclistDatasInRace, rankingType, currentCompetitionType), shouldDisplayEverything);
            }

		}
		else if (rankingType == JerseyType.MOUNTAIN_RANKING_JERSEY)
		{
            timePointLabelString = LocalizationManager.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(GameplayController.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.MountainRanking, GameplayController.Instance.Teams);
                LoadMountainRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, currentCompetitionType), shouldDisplayEverything);
            }
            else
            {
                LoadMountainRanking(RankingsHelpers.OrderForJerseyRanking(cyclistDatasInRace, rankingType, currentCompetitionType), shouldDisplayEverything);
            }
			
		}
		else if (rankingType == JerseyType.ADDITIONAL_RANKING_JERSEY)
		{
            // Under Vuelta rules this ranking is combined points, ordered from the time ranking
            // source. Other rules show an additional time ranking.
            if (currentCompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
            {
                timePointLabelString = LocalizationManager.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
            }
            else
            {
                timePointLabelString = LocalizationManager.Instance.GetLocalizedString(GameplayController.Instance != null && !GameplayController.Instance.Finished ? "ID_RANKINGS_ESTIM_TIME" : "ID_RANKINGS_TIME");
            }
            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(GameplayController.Instance.ShouldOptimizePerformance, currentCompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION? Singleton<StatisticsHelper>.Instance.TimeRanking : Singleton<StatisticsHelper>.Instance.AdditionalRanking, GameplayController.Instance.Teams);
                LoadAdditionalRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, currentCompetitionType), shouldDisplayEverything, currentCompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION);
            }
            else
            {
                LoadAdditionalRanking(RankingsHelpers.OrderForJerseyRanking(cyclistDatasInRace, rankingType, currentCompetitionType), shouldDisplayEverything, currentCompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION);
            }
		}
		else if (rankingType == JerseyType.TEAM_JERSEY)
		{
            timePointLabelString = LocalizationManager.Instance.GetLocalizedString("ID_RANKINGS_TIME");
			// Multiplayer ranks live Team objects by virtual time; other modes rank TeamData by
			// stored total time.
			if(GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
				LoadTeamRanking(RankingsHelpers.OrderForTeamRanking(GameplayController.Instance.Teams), shouldDisplayEverything);
			else
				LoadTeamRanking(RankingsHelpers.OrderForTeamRanking(teamDatasInRace), shouldDisplayEverything);
		}
        TimePointsLabel.text = timePointLabelString;
        currentRankingType = rankingType;

		// From here on FillRowWithData reuses pooled rows, and Build returns early.
		built = true;

        LoaderLoop.SetActive(false);

    }

    /// <summary>
    /// Ranks riders by their recorded time at a gate. gate.CyclistsTime must be non-empty because
    /// its first time is the gap reference.
    /// </summary>
    public void LoadStageRanking(EtapeGateData gate, bool displayAll)
    {
        int currRanking = 0;
        float firstCyclistTime = gate.CyclistsTime[0];
        CompetitionStateData currentCompetition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();

        // These lists are gathered here only to compare the rider count with the gate's ranking
        // size.
        List<CyclistData> cyclistDatasInRace = new List<CyclistData>();
        List<TeamData> teamDatasInRace = new List<TeamData>();
        CompetitionType currentCompetitionType = CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
        if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
        {
            for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++)
            {
                cyclistDatasInRace.Add(GameplayController.Instance.Cyclists[i].Data);
            }

            for (int i = 0; i < GameplayController.Instance.Teams.Count; i++)
            {
                teamDatasInRace.Add(GameplayController.Instance.Teams[i].Data);
            }
            currentCompetitionType = GameDataManager.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();
        }
        else
        {
            cyclistDatasInRace = currentCompetition.TourCyclists;
            teamDatasInRace = currentCompetition.TourTeams;
            currentCompetitionType = currentCompetition.StaticData.Type;
        }
        
        if (GameplayController.Instance!= null && GameplayController.Instance.ShouldOptimizePerformance)
        {
            // When the gate holds fewer riders than the race, each non-player team gets two
            // inactive riders with times mirrored around its third active rider. With times 100,
            // 110 and 130, firstTime is 130+30=160 and thirdTime is 130+20=150. This needs three
            // of the team's riders in the gate and two inactive cyclists, or the indexing throws.
            // The gate lists are modified in place, so the added riders remain in the gate's data.
            if (gate.Ranking.Count < cyclistDatasInRace.Count)
            {
                List<Team> teams = GameplayController.Instance.Teams;
                foreach (var team in teams)
                {
                    if (!team.Data.IsPlayerTeam)
                    {
                        List<int> indexes = FindCyclistsIndexInsideGate(team, gate);
                        float firstTime = gate.CyclistsTime[indexes[2]] + (gate.CyclistsTime[indexes[2]] - gate.CyclistsTime[indexes[0]]);
                        float thirdTime = gate.CyclistsTime[indexes[2]] + (gate.CyclistsTime[indexes[2]] - gate.CyclistsTime[indexes[1]]);
                        AddFakeRiderInsideGate(team.InactiveCyclists[0].AssignedId, firstTime, gate);
                        AddFakeRiderInsideGate(team.InactiveCyclists[1].AssignedId, thirdTime, gate);
                    }
                }
            }
        }
        

        // Rank is the gate position while currRanking packs displayed rows: player riders at
        // positions 3 and 7 fill rows 0 and 1 with ranks 4 and 8.
        if (GameplayController.Instance != null)
        {
            for (int i = 0; i < gate.Ranking.Count; i++)
            {
                CyclistData cyclistData = GameplayController.Instance.GetCyclistById(gate.Ranking[i], true).Data;

                if (cyclistData.TeamData.IsPlayerTeam || displayAll)
                {
                    int rank = i + 1;
                    float time = gate.CyclistsTime[i];
                    float gap = gate.CyclistsTime[i] - firstCyclistTime;

                    FillRowWithData(currRanking, rank, cyclistData.StaticData.Name, cyclistData.TeamData,
                        cyclistData.StaticData.Nationality, time, gap, displayAll);

                    currRanking++;
                }
            }
        }
    }

    /// <summary>
    /// Scans the gate in rank order for the team's first three cyclists and stops after three
    /// matches. The result is ascending, so index 0 is the team's best placed rider, and it can
    /// hold fewer than three entries.
    /// </summary>
    private List<int> FindCyclistsIndexInsideGate(Team team, EtapeGateData gate)
    {
        List<int> indexes = new List<int>();
        for (int i = 0; i < gate.Ranking.Count; i++)
        {
            if (gate.Ranking[i] == team.Cyclists[0].AssignedId || gate.Ranking[i] == team.Cyclists[1].AssignedId || gate.Ranking[i] == team.Cyclists[2].AssignedId)
            {
                indexes.Add(i);
                if (indexes.Count == 3)
                {
                    return indexes;
                }

            }
        }
        return indexes;
    }

    /// <summary>
    /// Inserts before the first strictly greater time, so ties land after existing equal times.
    /// With times 10, 20, 30 and a time of 20, the rider goes in at position 2. Ranking and
    /// CyclistsTime are changed together so they stay aligned.
    /// </summary>
    private void AddFakeRiderInsideGate(int assignedId, float time, EtapeGateData gate)
    {
        for (int i = 0; i < gate.CyclistsTime.Count; i++)
        {
            float t = gate.CyclistsTime[i];
            if (t > time)
            {
                gate.Ranking.Insert(i, assignedId);
                gate.CyclistsTime.Insert(i, time);
                return;
            }
        }
        //it is the last one
        gate.Ranking.Add(assignedId);
        gate.CyclistsTime.Add(time);
    }

    /// <summary>
    /// Gap is measured from the first cyclist: leader 3600 and rider 3650 give a gap of 50. The
    /// array must be non-empty.
    /// </summary>
    public void LoadTimeRanking(Cyclist[] cyclists, bool displayAll)
	{
		int currRanking = 0;
		float firstCyclistTime = cyclists[0].VirtualTotalTime;


		for (int i = 0; i < cyclists.Length; i++)
		{
			if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
			{
				int rank = i + 1;
				float time = cyclists[i].VirtualTotalTime;
				float gap = cyclists[i].VirtualTotalTime - firstCyclistTime;
				FillRowWithData(currRanking, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, 
					cyclists[i].Data.StaticData.Nationality, time, gap, displayAll);

				currRanking++;
			}
		}
	}
	
	/// <summary>
	/// Same layout as the live overload, using stored TotalTime; the list must be non-empty.
	/// </summary>
	public void LoadTimeRanking(List<CyclistData> cyclists, bool displayAll)
	{
		int currRanking = 0;
		float firstCyclistTime = cyclists[0].TotalTime;


		for (int i = 0; i < cyclists.Count; i++)
		{
			if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
			{
				int rank = i + 1;
				float time = cyclists[i].TotalTime;
				float gap = cyclists[i].TotalTime - firstCyclistTime;
				FillRowWithData(currRanking, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, 
					cyclists[i].StaticData.Nationality, time, gap, displayAll);

				currRanking++;
			}
		}
	}

	/// <summary>
	/// Passes the points flag to the row. Gap is rider minus leader, so 90 points against a
	/// 120-point leader gives -30.
	/// </summary>
	public void LoadSprintRanking(Cyclist[] cyclists, bool displayAll)
	{
		int currRanking = 0;
		float firstCyclistSprintPoints = cyclists[0].VirtualSprintPoints;

		for (int i = 0; i < cyclists.Length; i++)
		{
			if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
			{
				int rank = i + 1;
				float time = cyclists[i].VirtualSprintPoints;
				float gap = cyclists[i].VirtualSprintPoints - firstCyclistSprintPoints;
				FillRowWithData(currRanking, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, 
					cyclists[i].Data.StaticData.Nationality, time, gap, displayAll, true);

				currRanking++;
			}
		}
	}
	
	/// <summary>
	/// Stored SprintPoints version of the live sprint overload; the list must be non-empty.
	/// </summary>
	public void LoadSprintRanking(List<CyclistData> cyclists, bool displayAll)
	{
		int currRanking = 0;
		float firstCyclistSprintPoints = cyclists[0].SprintPoints;

		for (int i = 0; i < cyclists.Count; i++)
		{
			if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
			{
				int rank = i + 1;
				float time = cyclists[i].SprintPoints;
				float gap = cyclists[i].SprintPoints - firstCyclistSprintPoints;
				FillRowWithData(currRanking, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, 
					cyclists[i].StaticData.Nationality, time, gap, displayAll, true);

				currRanking++;
			}
		}
	}

	/// <summary>
	/// Same as the sprint loader but with virtual mountain points.
	/// </summary>
	public void LoadMountainRanking(Cyclist[] cyclists, bool displayAll)
	{
		int currRanking = 0;
		float firstCyclistMountainPoints = cyclists[0].VirtualMountainPoints;

		for (int i = 0; i < cyclists.Length; i++)
		{
			if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
			{
				int rank = i + 1;
				float time = cyclists[i].VirtualMountainPoints;
				float gap = cyclists[i].VirtualMountainPoints - firstCyclistMountainPoints;
				FillRowWithData(currRanking, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, 
					cyclists[i].Data.StaticData.Nationality, time, gap, displayAll, true);

				currRanking++;
			}
		}
	}
	
	/// <summary>
	/// Stored MountainPoints version; the list must be non-empty.
	/// </summary>
	public void LoadMountainRanking(List<CyclistData> cyclists, bool displayAll)
	{
		int currRanking = 0;
		float firstCyclistMountainPoints = cyclists[0].MountainPoints;

		for (int i = 0; i < cyclists.Count; i++)
		{
			if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
			{
				int rank = i + 1;
				float time = cyclists[i].MountainPoints;
				float gap = cyclists[i].MountainPoints - firstCyclistMountainPoints;
				FillRowWithData(currRanking, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, 
					cyclists[i].StaticData.Nationality, time, gap, displayAll, true);

				currRanking++;
			}
		}
	}

	/// <summary>
	/// Unlike the other loaders this one accepts a null or empty input and then fills no rows.
	/// Vuelta rules show integer combined points flagged as points; others show virtual total time.
	/// </summary>
	public void LoadAdditionalRanking(Cyclist[] cyclists, bool displayAll, bool isLaVuelta = false)
	{
		int currRanking = 0;

		if(cyclists != null &&  cyclists.Length > 0)
		{
			if (isLaVuelta)
			{
				int firstCyclistCombinedRankingPoints = cyclists[0].VirtualLaVueltaCombinedRankingPoints;

				for (int i = 0; i < cyclists.Length; i++)
				{
					if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
					{
						int rank = i + 1;
						int time = cyclists[i].VirtualLaVueltaCombinedRankingPoints;
						int gap = cyclists[i].VirtualLaVueltaCombinedRankingPoints - firstCyclistCombinedRankingPoints;
						FillRowWithData(currRanking, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData,
							cyclists[i].Data.StaticData.Nationality, time, gap, displayAll, true);

						currRanking++;
					}
				}
			}
			else
			{
				float firstCyclistTime = cyclists[0].VirtualTotalTime;


				for (int i = 0; i < cyclists.Length; i++)
				{
					if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
					{
						int rank = i + 1;
						float time = cyclists[i].VirtualTotalTime;
						float gap = cyclists[i].VirtualTotalTime - firstCyclistTime;
						FillRowWithData(currRanking, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData,
							cyclists[i].Data.StaticData.Nationality, time, gap, displayAll);

						currRanking++;
					}
				}
			}
			
		}
		
	}
	
	/// <summary>
	/// Stored data version: CombinedRankingPoints for Vuelta rules, TotalTime otherwise.
	/// </summary>
	public void LoadAdditionalRanking(List<CyclistData> cyclists, bool displayAll, bool isLaVuelta = false)
	{
		int currRanking = 0;

		if(cyclists != null && cyclists.Count > 0)
		{
			if (isLaVuelta)
			{
				int firstCyclistCombinedRankingPoints = cyclists[0].CombinedRankingPoints;

				for (int i = 0; i < cyclists.Count; i++)
				{
					if (displayAll || cyclists[i].TeamData.IsPlayerTeam)
					{
						int rank = i + 1;
						int time = cyclists[i].CombinedRankingPoints;
						int gap = cyclists[i].CombinedRankingPoints - firstCyclistCombinedRankingPoints;
						FillRowWithData(currRanking, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData,
							cyclists[i].StaticData.Nationality, time, gap, displayAll, true);

						currRanking++;
					}
				}
			}
			else
			{
				float firstCyclistTime = cyclists[0].TotalTime;


				for (int i = 0; i < cyclists.Count; i++)
				{
					if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
					{
						int rank = i + 1;
						float time = cyclists[i].TotalTime;
						float gap = cyclists[i].TotalTime - firstCyclistTime;
						FillRowWithData(currRanking, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData,
							cyclists[i].StaticData.Nationality, time, gap, displayAll);

						currRanking++;
					}
				}
			}
		}
	}

	/// <summary>
	/// TotalTime() is evaluated again for each row, in both time and gap; the list must be
	/// non-empty.
	/// </summary>
	public void LoadTeamRanking(List<TeamData> teams, bool displayAll)
	{
		int currRanking = 0;
		float firstTeamTime = teams[0].TotalTime();

		for (int i = 0; i < teams.Count; i++)
		{
			if (teams[i].IsPlayerTeam || displayAll)
			{
				int rank = i + 1;
				float time = teams[i].TotalTime();
				float gap = teams[i].TotalTime() - firstTeamTime;

				FillRowWithData(currRanking, rank, teams[i].Name, teams[i], 
					teams[i].Nationality, time, gap, displayAll);

				currRanking++;
			}
		}
		
	}
	
	/// <summary>
	/// Live team version using TotalVirtualTime(); the list must be non-empty.
	/// </summary>
	public void LoadTeamRanking(List<Team> teams, bool displayAll)
	{
		int currRanking = 0;
		float firstTeamTime = teams[0].TotalVirtualTime();

		for (int i = 0; i < teams.Count; i++)
		{
			if (teams[i].Data.IsPlayerTeam || displayAll)
			{
				int rank = i + 1;
				float time = teams[i].TotalVirtualTime();
				float gap = teams[i].TotalVirtualTime() - firstTeamTime;

				FillRowWithData(currRanking, rank, teams[i].Data.Name, teams[i].Data, 
					teams[i].Data.Nationality, time, gap, displayAll);

				currRanking++;
			}
		}
		
	}

    /// <summary>
    /// Index is the row slot and rank the displayed position. A new row is instantiated before the
    /// first Reload finishes or when the pool is too short; otherwise the existing row at index is
    /// rebuilt and reactivated.
    /// </summary>
    private void FillRowWithData(int index, int rank, string name, TeamData team, string nationality, float timeOrPoints, float gap, bool displayAll, bool isPointsInsteadOfTime = false, bool isDistanceInsteadOfPoints = false)
    {
        if (!built || rankingList.Count <= index)
        {
            GameObject detailObj = Instantiate(DetailPrefab, Vector2.zero, Quaternion.identity);
            // Passing false keeps the prefab's local layout instead of its world position under
            // the list.
            detailObj.transform.SetParent(DetailList.transform, false);
            RankingDetailContainer detailContainer = detailObj.GetComponent<RankingDetailContainer>();
            detailContainer.Build(this, index, rank, name, team, nationality, timeOrPoints, gap, displayAll, isPointsInsteadOfTime, isDistanceInsteadOfPoints);
            rankingList.Add(detailContainer);
        }

        else
        {
            rankingList[index].Build(this, index, rank, name, team, nationality, timeOrPoints, gap, displayAll, isPointsInsteadOfTime, isDistanceInsteadOfPoints);
            rankingList[index].gameObject.SetActive(true);
        }
    }
}
