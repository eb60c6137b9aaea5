using System.Collections.Generic;
using Selrolor.TdF;

/// <summary>
/// The race of every mode played against other players (GameplayController runs each of them as
/// the weekly event's): a normal race whose stage comes from the mode's data (see
/// GameplayController.GetCorrectEtapeData), ridden by the selected team (a club event's by the
/// riders picked for it) against the mode's opponents, whose result goes to the mode that launched
/// it and which leads back to that mode's screen.
/// </summary>
public class GameplayControllerHandlerMultiplayerWeekly : GameplayControllerHandlerNormal
{
    public GameplayControllerHandlerMultiplayerWeekly(GameplayController _adapter) : base(_adapter)
    {
    }

    /// <summary>
    /// The opponents the mode chose (the head-to-head rival first) and the player's selected team;
    /// a club event's race is ridden by the five riders picked for it instead.
    /// </summary>
    protected override List<TeamData> GetTeamsForRace()
    {
        MultiplayerStateData multiplayer = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        List<TeamData> teams = new List<TeamData>(multiplayer.CurrentMultiplayerOpponents);
        teams.Add(multiplayer.IsPlayingClanEvent ? new TeamData(null, true, false, multiplayer.GetCurrentClanEvent(false).PlayerDataReference.CurrentlySelectedTeamCyclistsIds.ToArray()) : multiplayer.SelectedTeam);
        return teams;
    }

    /// <summary>
    /// A stage won counts as a victory: the time jersey's leaderboards and the daily challenge
    /// rank by victories, the sprint and mountain ones by points.
    /// </summary>
    protected override void StageResultReached(int bestStagePlace, int sprintPointsGathered, int mountainPointsGathered)
    {
        MultiplayerStateData multiplayer = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        bool won = bestStagePlace == 1;
        if (multiplayer.IsPlayingHeadToHeadMode)
            Singleton<PlayliveManager>.Instance.PlayRivalFinished(Singleton<PlayliveManager>.Instance.GetCurrentHeadToHeadRival(), won);
        else if (multiplayer.IsPlayingDailyChallengeMode)
            multiplayer.CurrentDailyChallengeData.SubmitScores(won ? 1 : 0);
        else if (multiplayer.IsPlayingPackEvent)
            multiplayer.CurrentPackEventData.AchievedScore(bestStagePlace, sprintPointsGathered, mountainPointsGathered);
        else if (multiplayer.IsPlayingClanEvent)
            multiplayer.GetCurrentClanEvent(false).AchievedScore(bestStagePlace, sprintPointsGathered, mountainPointsGathered);
        else if (multiplayer.IsPlayingBikePartsEvent)
            multiplayer.CurrentBikePartsEventData.AchievedScore(bestStagePlace, sprintPointsGathered, mountainPointsGathered);
        else if (multiplayer.IsPlayingCompetitionEvent)
        {
            if (won)
            {
                multiplayer.CurrentCompetitionEventData.StageVictoriesForDailyGoal++;
                multiplayer.Save(false);
            }
            multiplayer.CurrentCompetitionEventData.SubmitScores(won ? 1 : 0, sprintPointsGathered, mountainPointsGathered);
        }
        else
            multiplayer.SelectedMultiEventData.SubmitScores(won ? 1 : 0, sprintPointsGathered, mountainPointsGathered);
    }

    protected override void SetSceneToLoadAfterStageFinished()
    {
        MultiplayerStateData multiplayer = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        if (multiplayer.IsPlayingHeadToHeadMode)
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.HEAD_TO_HEAD;
        else if (multiplayer.IsPlayingDailyChallengeMode)
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.DAILY_CHALLENGE;
        else if (multiplayer.IsPlayingPackEvent)
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.PACK_EVENT;
        else if (multiplayer.IsPlayingClanEvent)
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.CLAN_EVENT;
        else if (multiplayer.IsPlayingBikePartsEvent)
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.BIKE_PARTS_EVENT;
        else if (multiplayer.IsPlayingCompetitionEvent)
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.COMPETITION_EVENT;
        else
            TDFScreenManager.SCREEN_TO_REDIRECT = TDFScreenManager.ScreenToRedirectType.WEEKLY_EVENT;
    }
}
