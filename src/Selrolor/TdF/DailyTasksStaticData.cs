/*
 * One daily task set, tagged with a player XP level and a payer flag, holding a goal count and a
 * reward id for each task type. GetGoal and GetRewardId switch on DailyTaskType over the same
 * thirteen types, so a type's goal and reward id always come from matching fields. Any unlisted
 * type gets 0 from both.
 */
namespace Selrolor.TdF
{
	public class DailyTasksStaticData
	{
		public int Id;
		public int ForPlayerAtXPLevel;
		public bool ForPayer;
		public int PlayXCareer;
		public int PlayXCareerRewardId;
		public int PlayXDailyChallenge;
		public int PlayXDailyChallengeRewardId;
		public int PlayXMultiEvents;
		public int PlayXMultiEventsRewardId;
		public int CollectXSoft;
		public int CollectXSoftRewardId;
		public int CollectXBike;
		public int CollectXBikeRewardId;
		public int TrainXCyclists;
		public int TrainXCyclistsRewardId;
		public int UseXBoosters;
		public int UseXBoostersRewardId;
		public int SpentXStamina;
		public int SpentXStaminaRewardId;
		/// <summary>
		/// Unlike the other goals, this is a flag rather than a count. GetGoal turns it into a goal
		/// of 1 when set and 0 when not.
		/// </summary>
		public bool FinishAllAbove;
		public int FinishAllAboveRewardId;
		public int WinXCareerStages;
		public int WinXCareerStagesRewardId;
		public int WinXDailyChallenge;
		public int WinXDailyChallengeRewardId;
		public int WinXMultiEvent;
		public int WinXMultiEventRewardId;
		public int WinXOneOnOneInARow;
		public int WinXOneOnOneInARowRewardId;

		/// <summary>
		/// A result of 0 comes both from unlisted types and from goal fields left at 0, and the two
		/// cases cannot be told apart from the return value. For example, a set with PlayXCareer 3
		/// returns 3 for PLAY_X_CAREER. A set whose CollectXSoft was never filled returns 0 for
		/// COLLECT_X_SOFT, the same as an unknown type.
		/// </summary>
		public int GetGoal(DailyTaskType dailyTaskType)
		{
			int result;
			switch (dailyTaskType)
			{
				case DailyTaskType.PLAY_X_CAREER:
					result = this.PlayXCareer;
					break;
				case DailyTaskType.PLAY_X_DAILY_CHALLENGE:
					result = this.PlayXDailyChallenge;
					break;
				case DailyTaskType.PLAY_X_MULTI_EVENTS:
					result = this.PlayXMultiEvents;
					break;
				case DailyTaskType.COLLECT_X_SOFT:
					result = this.CollectXSoft;
					break;
				case DailyTaskType.COLLECT_X_BIKE:
					result = this.CollectXBike;
					break;
				case DailyTaskType.TRAIN_X_CYCLISTS:
					result = this.TrainXCyclists;
					break;
				case DailyTaskType.USE_X_BOOSTERS:
					result = this.UseXBoosters;
					break;
				case DailyTaskType.SPENT_X_STAMINA:
					result = this.SpentXStamina;
					break;
				case DailyTaskType.FINISH_ALL_ABOVE:
					// The boolean becomes a count so every task type can be compared against
					// progress the same way.
					result = (this.FinishAllAbove ? 1 : 0);
					break;
				case DailyTaskType.WIN_X_CAREER_STAGES:
					result = this.WinXCareerStages;
					break;
				case DailyTaskType.WIN_X_DAILY_CHALLENGE:
					result = this.WinXDailyChallenge;
					break;
				case DailyTaskType.WIN_X_MULTI_EVENT:
					result = this.WinXMultiEvent;
					break;
				case DailyTaskType.WIN_X_ONE_ON_ONE_IN_A_ROW:
					result = this.WinXOneOnOneInARow;
					break;
				default:
					result = 0;
					break;
			}
			return result;
		}

		/// <summary>
		/// Case for case, this mirrors GetGoal, so PLAY_X_CAREER pairs PlayXCareer with
		/// PlayXCareerRewardId. A reward id of 0 is returned for unlisted types and for fields left
		/// unset.
		/// </summary>
		public int GetRewardId(DailyTaskType dailyTaskType)
		{
			int result;
			switch (dailyTaskType)
			{
				case DailyTaskType.PLAY_X_CAREER:
					result = this.PlayXCareerRewardId;
					break;
				case DailyTaskType.PLAY_X_DAILY_CHALLENGE:
					result = this.PlayXDailyChallengeRewardId;
					break;
				case DailyTaskType.PLAY_X_MULTI_EVENTS:
					result = this.PlayXMultiEventsRewardId;
					break;
				case DailyTaskType.COLLECT_X_SOFT:
					result = this.CollectXSoftRewardId;
					break;
				case DailyTaskType.COLLECT_X_BIKE:
					result = this.CollectXBikeRewardId;
					break;
				case DailyTaskType.TRAIN_X_CYCLISTS:
					result = this.TrainXCyclistsRewardId;
					break;
				case DailyTaskType.USE_X_BOOSTERS:
					result = this.UseXBoostersRewardId;
					break;
				case DailyTaskType.SPENT_X_STAMINA:
					result = this.SpentXStaminaRewardId;
					break;
				case DailyTaskType.FINISH_ALL_ABOVE:
					result = this.FinishAllAboveRewardId;
					break;
				case DailyTaskType.WIN_X_CAREER_STAGES:
					result = this.WinXCareerStagesRewardId;
					break;
				case DailyTaskType.WIN_X_DAILY_CHALLENGE:
					result = this.WinXDailyChallengeRewardId;
					break;
				case DailyTaskType.WIN_X_MULTI_EVENT:
					result = this.WinXMultiEventRewardId;
					break;
				case DailyTaskType.WIN_X_ONE_ON_ONE_IN_A_ROW:
					result = this.WinXOneOnOneInARowRewardId;
					break;
				default:
					result = 0;
					break;
			}
			return result;
		}
	}
}
