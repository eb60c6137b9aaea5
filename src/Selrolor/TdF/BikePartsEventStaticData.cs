/*
 * Describes a bike parts event with five reward tiers, each with a points threshold, soft and hard
 * amounts, and a pack. GetScoreTierReachedFromScore turns a score into a one-based tier, while
 * GetPackReward takes a zero-based index, so tier t pairs with GetPackReward(t - 1).
 */
using System.Collections.Generic;
using System;

namespace Selrolor.TdF
{
	public class BikePartsRewardStaticData
	{
		public int PointsNeededToGetReward;
		public int SoftReward;
		public int HardReward;
		public BikePartsEventPackStaticData RewardPack;

		public BikePartsRewardStaticData(int points, int soft, int hard, BikePartsEventPackStaticData pack)
		{
			PointsNeededToGetReward = points;
			SoftReward = soft;
			HardReward = hard;
			RewardPack = pack;
			// A null pack is only logged; the object is still built with RewardPack null.
			if (RewardPack == null)
			{
				UnityEngine.Debug.LogError("BikePartsRewardStaticData::BikePartsRewardStaticData - RewardPack in null!");
			}
		}

		/// <summary>
		/// The copy shares the same RewardPack reference.
		/// </summary>
		public BikePartsRewardStaticData Clone()
		{
			return new BikePartsRewardStaticData(PointsNeededToGetReward, SoftReward, HardReward, RewardPack);
		}
	}



	public class BikePartsEventStaticData 
	{
		public string OriginalEventID;
		public string EventID;
		public string EventName;
		public int DayOfWeek;
		public int DurationInDays;
		public DateTime StartTime;
		public DateTime EndTime;
		public int StaminaCost;
		public int PointsForWinning;
		public int PointsForLosing;
		public int MatchmakingSystemId;
		public List<BikePartsEventsStageConfigStaticData> StagesEtapeId;
		public string EventNameLocalized
		{
			get
			{
				// The result is cached on first read, so later changes to EventName do not show.
				// Names beginning with "ID_" are treated as localization keys; other names are
				// used as given.
				if (_eventNameLocalized != null)
					return _eventNameLocalized;
				if (EventName.StartsWith("ID_"))
					_eventNameLocalized =(global::TdF.Localization.LocalizationManager.Instance.GetLocalizedString(EventName));
				else
					_eventNameLocalized = EventName;
				return _eventNameLocalized;
			}
		}
		private string _eventNameLocalized = null;

		public BikePartsRewardStaticData RewardLevel1;

		public BikePartsRewardStaticData RewardLevel2;

		public BikePartsRewardStaticData RewardLevel3;

		public BikePartsRewardStaticData RewardLevel4;

		public BikePartsRewardStaticData RewardLevel5;

		/// <summary>
		/// Index 0 maps to RewardLevel1, and so on through index 4 for RewardLevel5; any other
		/// index returns null.
		/// </summary>
		public BikePartsRewardStaticData GetPackReward(int index)
		{
			if (index == 4)
				return RewardLevel5;
			if (index == 3)
				return RewardLevel4;
			if (index == 2)
				return RewardLevel3;
			if (index == 1)
				return RewardLevel2;
			if (index == 0)
				return RewardLevel1;
			return null;
		}

		/// <summary>
		/// Checks from the highest tier down, so the first threshold at or below the score wins.
		/// Example: thresholds 100, 200, 400, 800 and 1600 with score 450 give 3; a score under 100
		/// gives 0.
		/// </summary>
		public int GetScoreTierReachedFromScore(int score)
		{
			if (RewardLevel5.PointsNeededToGetReward <= score)
			{
				return 5;
			}
			if (RewardLevel4.PointsNeededToGetReward <= score)
			{
				return 4;
			}
			if (RewardLevel3.PointsNeededToGetReward <= score)
			{
				return 3;
			}
			if (RewardLevel2.PointsNeededToGetReward <= score)
			{
				return 2;
			}
			if (RewardLevel1.PointsNeededToGetReward <= score)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// The stage list is a new list holding the same element references, and each reward goes
		/// through its own Clone. The cached localized name is not copied, so the clone works it
		/// out again.
		/// </summary>
		public BikePartsEventStaticData Clone()
		{
			BikePartsEventStaticData clone = new BikePartsEventStaticData();
			clone.OriginalEventID = OriginalEventID;
			clone.EventID = EventID;
			clone.EventName = EventName;
			clone.DayOfWeek = DayOfWeek;
			clone.DurationInDays = DurationInDays;
			clone.StartTime = StartTime;
			clone.EndTime = EndTime;
			clone.StaminaCost = StaminaCost;
			clone.PointsForWinning = PointsForWinning;
			clone.PointsForLosing = PointsForLosing;
			clone.MatchmakingSystemId = MatchmakingSystemId;
			clone.StagesEtapeId = new List<BikePartsEventsStageConfigStaticData>();
			clone.StagesEtapeId.AddRange(StagesEtapeId);

			clone.RewardLevel1 = RewardLevel1.Clone();
			clone.RewardLevel2 = RewardLevel2.Clone();
			clone.RewardLevel3 = RewardLevel3.Clone();
			clone.RewardLevel4 = RewardLevel4.Clone();
			clone.RewardLevel5 = RewardLevel5.Clone();

            return clone;
		}
	}

}
