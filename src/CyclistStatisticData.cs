/*
 * Keeps a cyclist's career tally: victories, podiums, participation count per competition id and
 * best time-ranking rank per competition id. Each stage or competition result updates these counts
 * and then hands the whole object to PlayliveManager, passing the update flag through.
 */
using System.Collections.Generic;

public class CyclistStatisticData
{
	public int CyclistId;

	public int VictoriesCount;

	public int PodiumsCount;

	public Dictionary<int, int> CompetitionsParticipationCounts = new Dictionary<int, int>();

	public Dictionary<int, int> BestCompetitionsRanks = new Dictionary<int, int>();

	public CyclistStatisticData(int cyclistId, int victories, int podiums, Dictionary<int, int> participations, Dictionary<int, int> bestRanks)
	{
		CyclistId = cyclistId;
		VictoriesCount = victories;
		PodiumsCount = podiums;
		// A null dictionary is replaced by an empty one; a non-null one is kept as passed.
		CompetitionsParticipationCounts = ((participations == null) ? new Dictionary<int, int>() : participations);
		BestCompetitionsRanks = ((bestRanks == null) ? new Dictionary<int, int>() : bestRanks);
	}

	public void StageFinishedUpdate(int stageRank, bool update = true)
	{
		if (stageRank == 1)
		{
			VictoriesCount++;
		}
		Singleton<PlayliveManager>.Instance.UpdateCyclistStatisticsData(this, update);
	}

	public void CompetitionFinishedUpdate(int competitionId, int timeRankingRank, int sprintRankingRank, int mountainRankingRank, bool update = true)
	{
		if (CompetitionsParticipationCounts.ContainsKey(competitionId))
		{
			CompetitionsParticipationCounts[competitionId]++;
		}
		else
		{
			CompetitionsParticipationCounts.Add(competitionId, 1);
		}
		if (BestCompetitionsRanks.ContainsKey(competitionId))
		{
			// A lower rank is better: a stored best of 5 with a new rank of 3 becomes 3.
			if (BestCompetitionsRanks[competitionId] > timeRankingRank)
			{
				BestCompetitionsRanks[competitionId] = timeRankingRank;
			}
		}
		else
		{
			BestCompetitionsRanks.Add(competitionId, timeRankingRank);
		}
		// Each of the three rankings can add a podium, so one competition adds up to 3.
		if (timeRankingRank <= 3)
		{
			PodiumsCount++;
		}
		if (sprintRankingRank <= 3)
		{
			PodiumsCount++;
		}
		if (mountainRankingRank <= 3)
		{
			PodiumsCount++;
		}
		Singleton<PlayliveManager>.Instance.UpdateCyclistStatisticsData(this, update);
	}
}
