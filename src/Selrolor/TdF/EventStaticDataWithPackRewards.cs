/*
 * Configures an event with four pack reward tiers, two rank bands that award points, and sprint
 * and mountain point modifiers. Reward tiers are looked up by 0-based index, but scores map to a
 * 1-based tier number.
 */
using System;
using Selrolor.Playlive.Entities;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
	public class EventStaticDataWithPackRewards
	{
		public string EventID;
		public DateTime StartTime;
		public DateTime EndTime;
		public int StaminaCost;
		public int MatchmakingSystemId;
		public CompetitionType Type;
		public PackRewardStaticData RewardLevel1;
		public PackRewardStaticData RewardLevel2;
		public PackRewardStaticData RewardLevel3;
		public PackRewardStaticData RewardLevel4;
		public int TopXLevel1;
		public int TopXLevel1Points;
		public int TopXLevel2;
		public int TopXLevel2Points;
		public int SprintPointsModificator;
		public int MountainPointsModificator;

		/// <summary>
		/// Index 0 returns RewardLevel1 and index 3 returns RewardLevel4. Any other index returns
		/// null.
		/// </summary>
		public PackRewardStaticData GetPackReward(int index)
		{
			PackRewardStaticData result;
			if (index == 3)
			{
				result = this.RewardLevel4;
			}
			else if (index == 2)
			{
				result = this.RewardLevel3;
			}
			else if (index == 1)
			{
				result = this.RewardLevel2;
			}
			else if (index == 0)
			{
				result = this.RewardLevel1;
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// At most one band applies, checked in order, and a band of size 0 is skipped. With
		/// TopXLevel1 3 and TopXLevel2 10, rank 2 gets the level 1 points, rank 7 gets the level 2
		/// points and rank 11 gets 0. Ranks of 0 or below fall into the first band.
		/// </summary>
		public int GetPointsForRank(int rank)
		{
			int result = 0;
			if (this.TopXLevel1 > 0 && rank <= this.TopXLevel1)
			{
				result += this.TopXLevel1Points;
			}
			else if (this.TopXLevel2 > 0 && rank <= this.TopXLevel2)
			{
				result += this.TopXLevel2Points;
			}
			return result;
		}

		/// <summary>
		/// Checks the highest tier first and returns 1..4, or 0 below tier 1; all four rewards must
		/// be non-null. With thresholds 100, 250, 500 and 1000, a score of 300 gives 2, which is
		/// GetPackReward index 1.
		/// </summary>
		public int GetScoreTierReachedFromScore(int score)
		{
			int result;
			if (this.RewardLevel4.PointsNeededToGetReward <= score)
			{
				result = 4;
			}
			else if (this.RewardLevel3.PointsNeededToGetReward <= score)
			{
				result = 3;
			}
			else if (this.RewardLevel2.PointsNeededToGetReward <= score)
			{
				result = 2;
			}
			else if (this.RewardLevel1.PointsNeededToGetReward <= score)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return result;
		}
	}
}
