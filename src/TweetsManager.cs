/*
 * Picks up to two career tweets after a stage and hands them to the tweet modal.
 * DisplayTweetMessages first copies the selected competition's results into private fields through
 * SetFlags. It then filters the static tweet list twice through IsTweetAvailable, once with the
 * first-tweet rules and once with the second-tweet rules, which also receive the chosen first
 * tweet, and picks one at random from each filtered list. The selection steps read those fields,
 * so SetFlags must run first in the same call. Nothing is shown when no first tweet qualifies.
 */
using System;
using System.Collections.Generic;
using TdF.Player;
using UnityEngine;


/// <summary>
/// Manager class managing tweet messages displaying and adjusting behaviour.
/// </summary>
public class TweetsManager : Singleton<TweetsManager>
{
	/// <summary>
	/// These fields hold the last stage's outcome. Every SetFlags call rewrites them, and only
	/// IsTweetAvailable reads them.
	/// </summary>
	private bool playerWonLastStage;
	private bool lastStageObjectiveAchieved;
	private bool playerAlmostLostLastStage;
	private bool playerAlmostWonLastStage;
	/// <summary>
	/// After SetFlags, at most one of these three flags is YES, because each one requires a
	/// different competition id (1001, 1002 or 1003).
	/// </summary>
	private CareerTweetData.CompetitionFinished firstCompetitionFinished;
	private CareerTweetData.CompetitionFinished tdfCompetitionFinished;
	private CareerTweetData.CompetitionFinished vueltaCompetitionFinished;
    /// <summary>
    /// SetFlags only ever stores FLAT or MOUNTAIN here, never NO_MATTER.
    /// </summary>
    private CareerTweetData.StageTypeFinished lastStageType;
	private string closestEnemyTeam;
    private string playerTeamName;
	private string competitionName;

    //###################################################################################//
	
	/// <summary>
	/// Check conditions and display two tweets
	/// </summary>
    public void DisplayTweetMessages()
    {
        // Needs a non-empty tweet list and no mandatory tutorial in progress. Otherwise the call
        // does nothing, and the flags keep the values from the previous call.
        if (Singleton<GameDataManager>.Instance.TweetsStaticDataList != null && Singleton<GameDataManager>.Instance.TweetsStaticDataList.Count > 0 && !TutorialController.IsMandatoryTutorialInProgress())
        {
            SetFlags();
            CareerTweetData firstTweet = SelectFirstTweet();
            // The first tweet is passed along so the standard second-tweet rule can exclude that
            // same object; it may be null here.
            CareerTweetData secondTweet = SelectSecondTweet(firstTweet);
            DisplayTweets(firstTweet, secondTweet);
        }
    }
    
	//###################################################################################//

	private void SetFlags()
	{
        // All the flags below come from this one competition object, so they describe the same
        // stage.
        CompetitionStateData competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
        EtapeObjectivesData lastPlayedEtapeObjective = competitionStateData.GetLastPlayedStageObjective();
        competitionName = competitionStateData.StaticData.Name;
        playerTeamName = Singleton<PlayerProfile>.Instance.UniqueTeamName;
        closestEnemyTeam = competitionStateData.ClosestEnemyTeam;
		playerWonLastStage = competitionStateData.PlayerWonLastStage;
        lastStageObjectiveAchieved = lastPlayedEtapeObjective.IsAchieved();
        playerAlmostLostLastStage = competitionStateData.PlayerAlmostLostLastStage;
		playerAlmostWonLastStage = competitionStateData.PlayerAlmostWonLastStage;
        lastStageType = competitionStateData.LastStageWasFlat ? CareerTweetData.StageTypeFinished.FLAT : CareerTweetData.StageTypeFinished.MOUNTAIN;
        // YES only in season 1, on competition 1001, once it is no longer in progress. For
        // example, season 2 on competition 1001 gives NO.
        firstCompetitionFinished = Singleton<PlayerProfile>.Instance.GetSeasonNumber() == 1 && competitionStateData.StaticData.CompetitionId == Globals.FIRST_COMPETITION_ID && !competitionStateData.IsInProgress ? CareerTweetData.CompetitionFinished.YES : CareerTweetData.CompetitionFinished.NO;
        // Unlike the first-competition flag, these two ignore the season number.
        tdfCompetitionFinished = competitionStateData.StaticData.CompetitionId == Globals.TOUR_DE_FRANCE_COMPEITITION_ID && !competitionStateData.IsInProgress ? CareerTweetData.CompetitionFinished.YES : CareerTweetData.CompetitionFinished.NO;
        vueltaCompetitionFinished = competitionStateData.StaticData.CompetitionId == Globals.LA_VUELTA_COMPEITITION_ID && !competitionStateData.IsInProgress ? CareerTweetData.CompetitionFinished.YES : CareerTweetData.CompetitionFinished.NO;
    }

    private CareerTweetData SelectFirstTweet()
    {
        List<CareerTweetData> firstTweetsList = new List<CareerTweetData>();

        if (Singleton<GameDataManager>.Instance.TweetsStaticDataList != null)
        {
            for (int i = 0; i < Singleton<GameDataManager>.Instance.TweetsStaticDataList.Count; ++i)
            {
                // Uses the first-tweet rules, since asFirst defaults to true. These rules ignore
                // displayedAsSecondTweet and probabilityOfDisplaying.
                if (IsTweetAvailable(Singleton<GameDataManager>.Instance.TweetsStaticDataList[i]))
                {
                    firstTweetsList.Add(Singleton<GameDataManager>.Instance.TweetsStaticDataList[i]);
                }
            }
        }

        // Random.Range with int arguments excludes its upper bound, so each index from 0 to Count
        // - 1 is equally likely. An empty list yields null.
        return firstTweetsList.Count > 0 ? firstTweetsList[UnityEngine.Random.Range(0, firstTweetsList.Count)] : null;
    }

    private CareerTweetData SelectSecondTweet(CareerTweetData firstTweet)
    {
        List<CareerTweetData> secondTweetsList = new List<CareerTweetData>();

        if (Singleton<GameDataManager>.Instance.TweetsStaticDataList != null)
        {
            for (int i = 0; i < Singleton<GameDataManager>.Instance.TweetsStaticDataList.Count; ++i)
            {
                // The probability roll inside IsTweetAvailable happens once per candidate during
                // this scan, so the filtered list can differ between calls.
                if (IsTweetAvailable(Singleton<GameDataManager>.Instance.TweetsStaticDataList[i], false, firstTweet))
                {
                    secondTweetsList.Add(Singleton<GameDataManager>.Instance.TweetsStaticDataList[i]);
                }
            }
        }

        return secondTweetsList.Count > 0 ? secondTweetsList[UnityEngine.Random.Range(0, secondTweetsList.Count)] : null;
    }

    private void DisplayTweets(CareerTweetData firstTweet, CareerTweetData secondTweet)
    {
        // A null first tweet suppresses the modal even if a second tweet was found. The second
        // tweet may reach Setup as null.
        if (firstTweet != null)
        {
            (ScreenManager.Instance as TDFScreenManager).CareerTweetModal.Setup(closestEnemyTeam, playerTeamName, competitionName, firstTweet, secondTweet);
        }
    }

	//###################################################################################//

	private bool IsTweetAvailable(CareerTweetData tweetData, bool asFirst = true, CareerTweetData firstTweet = null)
	{
		if (asFirst)
		{
			// A first tweet qualifies only if its objective and won requirements equal the
			// player's, it marks no finished competition, and it is a win, loss or standard tweet.
			bool playerWonObjectiveConditionSatisfied = tweetData.stageObjReachedRequired == lastStageObjectiveAchieved && tweetData.stageWonRequired == playerWonLastStage;

			// Win and loss tweets need both of their almost flags false, but these flags are not
			// compared with the player's. After a won stage that was almost lost, a win tweet
			// still qualifies.
			bool winnConditionSatisfied = tweetData.stageObjReachedRequired == true && tweetData.stageWonRequired == true && tweetData.stageAlmostLost == false && tweetData.stageAlmostWon == false;
			bool looseConditionSatisfied = tweetData.stageObjReachedRequired == true && tweetData.stageWonRequired == false && tweetData.stageAlmostLost == false && tweetData.stageAlmostWon == false;

			bool competitionFinishedConditionSatisfied = tweetData.firstCompetitionFinished == CareerTweetData.CompetitionFinished.YES || tweetData.tdfCompetitionFinished == CareerTweetData.CompetitionFinished.YES || tweetData.vueltaCompetitionFinished == CareerTweetData.CompetitionFinished.YES;
			// Standard tweets are the remaining tweets: both almost flags must equal the player's,
			// and the stage type must be NO_MATTER.
			bool standardConditionSatisfied = !winnConditionSatisfied && !looseConditionSatisfied && tweetData.stageAlmostLost == playerAlmostLostLastStage && tweetData.stageAlmostWon == playerAlmostWonLastStage && tweetData.stageTypeFinished == CareerTweetData.StageTypeFinished.NO_MATTER;
            
			bool stageTypePlayerWonObjectiveConditionSatisfied = playerWonObjectiveConditionSatisfied && !competitionFinishedConditionSatisfied && (winnConditionSatisfied || looseConditionSatisfied || standardConditionSatisfied);

			return stageTypePlayerWonObjectiveConditionSatisfied;
		}
		else
		{
			// This flag comes from the player's state; the next one comes from the candidate
			// tweet.
			bool competitionFinishedConditionSatisfied = firstCompetitionFinished == CareerTweetData.CompetitionFinished.YES || tdfCompetitionFinished == CareerTweetData.CompetitionFinished.YES || vueltaCompetitionFinished == CareerTweetData.CompetitionFinished.YES;
			bool secondTweetCompetitionFinished = tweetData.firstCompetitionFinished == CareerTweetData.CompetitionFinished.YES || tweetData.tdfCompetitionFinished == CareerTweetData.CompetitionFinished.YES || tweetData.vueltaCompetitionFinished == CareerTweetData.CompetitionFinished.YES;

			bool playerWonObjectiveConditionSatisfied = tweetData.stageObjReachedRequired == lastStageObjectiveAchieved && tweetData.stageWonRequired == playerWonLastStage;

			// Here the objective requirement is not checked; only the won requirement and the two
			// almost flags are compared with the player's.
			bool standardConditionSatisfied = !competitionFinishedConditionSatisfied && !secondTweetCompetitionFinished && tweetData.stageWonRequired == playerWonLastStage && tweetData.stageAlmostLost == playerAlmostLostLastStage && tweetData.stageAlmostWon == playerAlmostWonLastStage && !ReferenceEquals(firstTweet, tweetData) && tweetData.stageTypeFinished == CareerTweetData.StageTypeFinished.NO_MATTER;
			// Applies only when the standard rule fails. It needs the tweet's stage type to equal
			// lastStageType, and its objective and won requirements to match the player's.
			bool stageTypePlayerWonObjectiveConditionSatisfied = !competitionFinishedConditionSatisfied && !standardConditionSatisfied && tweetData.stageTypeFinished == lastStageType && playerWonObjectiveConditionSatisfied;

			// When the player's competition has finished, a tweet qualifies only if it also marks
			// a finished competition and at least one of its three flags equals the player's
			// matching flag.
			bool competitionFinishedFirstTweetOfTypeConditionSatisfied = competitionFinishedConditionSatisfied && secondTweetCompetitionFinished && (tweetData.firstCompetitionFinished == firstCompetitionFinished || tweetData.tdfCompetitionFinished == tdfCompetitionFinished || tweetData.vueltaCompetitionFinished == vueltaCompetitionFinished);

			// Random.Range(0, 100) returns 0 to 99. With a probabilityOfDisplaying of 30, the
			// values 0 to 30 pass, which is 31 outcomes in 100, and any value of 99 or more always
			// passes.
			return (stageTypePlayerWonObjectiveConditionSatisfied || standardConditionSatisfied || competitionFinishedFirstTweetOfTypeConditionSatisfied) && tweetData.displayedAsSecondTweet && UnityEngine.Random.Range(0, 100) <= tweetData.probabilityOfDisplaying;
		}
	}
}
