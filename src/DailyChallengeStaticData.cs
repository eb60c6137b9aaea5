/*
 * Configures one daily challenge: its time window, stamina cost, opponent strategy, matchmaking
 * system, jersey, participation limit and participation and prize rewards. Both rank lookups pass
 * this challenge's Rewards array to static helpers on MultiEventStaticData, so the rank-to-reward
 * rule lives there.
 */
using System;
using Selrolor.Playlive.Entities;

public class DailyChallengeStaticData
{
	public string ChallengeID;
	public DateTime StartTime;
	public DateTime EndTime;
	public string ChallengeName;
	public int StaminaCost;
	public CyclistAIObjectiveType OpponentStrategy;
	public int MatchmakingSystemId;
	public JerseyType JerseyType;
	public int MaxParticipations;
	public ParticipationReward[] ParticipationRewards;
	public PrizeReward[] Rewards;

	public ItemsCollection GetRewardForRank(int rank)
	{
		return MultiEventStaticData.GetJerseyRewardForRank(rank, this.Rewards);
	}

	public PrizeReward GetRewardDataForRank(int rank)
	{
		return MultiEventStaticData.GetJerseyRewardDataForRank(rank, this.Rewards);
	}
}
