/*
 * Holds one player's running promotion: its id, its end time and the rewards rolled for this
 * player (bike parts, boosters, a cyclist and its training level), with the fixed settings looked
 * up by id. StartPromotion rolls these rewards from the static settings, sets the end time and
 * records history, and the Save and Load methods round-trip them through a flat key map. A
 * purchase goes from PurchaseConfirmed to TakeItemsForCostOfPromotion (currency or IAP), then to
 * the reward grant, then to PromotionBoughtCallback, which updates history counters, saves player
 * state and sends analytics. The offered cyclist's league and training level give one index that
 * selects both the IAP label and the popup text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using TdF.Player;
using GameAnalyticsSDK;
using Selrolor.Social.Clans;
using Selrolor.Playlive.Entities;
using TdF.ResourcesManagement;
using Selrolor.Playlive.Logging;
using TdF.Shop;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
	/// <summary>
	/// Instances live in the player's CurrentPlayerPromotions list. The cyclist picker reads that
	/// list to avoid offering a cyclist that another promotion already holds, and
	/// PromotionBoughtCallback removes buy-once promotions from it.
	/// </summary>
	public class PromotionData
	{
		//custom data from the promotion
		public int PromotionId;
		/// <summary>
		/// Compared against ServerTime.Now: the promotion runs while now is strictly before this
		/// time. StartPromotion sets it to now to end a promotion at once.
		/// </summary>
		public DateTime PromotionEndTime;
		/// <summary>
		/// Rolled when the promotion starts and then saved, so the player sees the same parts until
		/// it ends. It stays null until StartPromotion rolls it or a load fills it.
		/// </summary>
		public List<BikePartItemReward> BikePartsSpecialData; //used in 'full bike parts' promotion
		/// <summary>
		/// Extra parts rolled when the static data sets an additional bike-part amount. They are
		/// granted together with BikePartsSpecialData in a single merged list.
		/// </summary>
		public List<BikePartItemReward> AdditionalBikePartsSpecialData;
		/// <summary>
		/// Filled from BoostersManager when a booster amount is configured. It is saved under the
		/// Bo prefix and merged with the additional boosters at grant time.
		/// </summary>
		public List<BoosterRewardData> BoostersSpecialData; 			//used in 'boosters' promotion
		public List<BoosterRewardData> AdditionalBoostersSpecialData;
		/// <summary>
		/// -1 means no cyclist. The CD key is written only for values of 0 or more, and loading
		/// restores -1 when the key is absent.
		/// </summary>
		public int CyclistIdDataToGive = -1; //used for cyclist related promos
		/// <summary>
		/// Training level the offered cyclist is granted with. -1 means unset, and it is persisted
		/// the same way under CTD.
		/// </summary>
		public int CyclistTrainingData = -1;

		/// <summary>
		/// Filled on the first lookup that succeeds. A failed lookup leaves it null, so the search
		/// runs again on the next access.
		/// </summary>
		private PromotionStaticData _staticData = null;
		public PromotionStaticData StaticData { get { return GetStaticData(); } }

		/// <summary>
		/// Searches the static promotion list for the entry whose Id equals PromotionId and returns
		/// null when none matches. It is virtual, so a subclass may supply its settings another
		/// way.
		/// </summary>
		public virtual PromotionStaticData GetStaticData()
        {
			if(_staticData != null) { return _staticData; }
			_staticData = GameDataManager.Instance.PromotionsStaticDataList.Find(p => p.Id == PromotionId);
			return _staticData;
        }
        
		/// <summary>
		/// Returns true only when the promotion has something to give and was not ended at once.
		/// keepCurrentEndDate keeps the end time already on the object, endImmediately forces false
		/// with an end time of now, and save persists player state whatever the result.
		/// </summary>
		public bool StartPromotion(int promotionId, bool keepCurrentEndDate = false, bool save = true, 
								   bool endImmediately = false, bool debug = false)
		{
			PromotionId = promotionId;

            bool hasValidContent = false;

			// The property runs the lookup for the id just assigned. If no entry exists, nothing
			// is rolled and the promotion is refused.
			PromotionStaticData sData = StaticData;
            if(sData != null)
            {
				//check simple contents
				hasValidContent = ((sData.SoftCurrencyToGive > 0) || hasValidContent);
				hasValidContent = ((sData.HardCurrencyToGive > 0) || hasValidContent);
				hasValidContent = ((sData.StaminaToGive > 0) || hasValidContent);
				// Boosters are rolled only when an amount is configured.
				// SetCustomDataForBoostersPromotion then reports true whatever list it received.
				if (sData.BoostersAmountToGive > 0) { hasValidContent = (SetCustomDataForBoostersPromotion() || hasValidContent); }
				hasValidContent = ((sData.SpinTokensAmountToGive > 0) || hasValidContent);
				hasValidContent = (sData.ShouldGivePack || hasValidContent);

				//check if we have needs
				if (sData.BikePartsAmountToGive > 0)
                {
					// This assigns the flag instead of ORing it. A configured bike-part reward
					// that rolls no parts therefore marks the promotion invalid even when currency
					// was configured.
					hasValidContent = SetCustomDataForBikePartsNeededPromotion(debug);
                }

				//check cyclist offer
				if(sData.ShouldGiveCyclist)
                {
					// The cyclist result also overrides everything before it: with no cyclist left
					// to offer, the whole promotion is rejected.
					hasValidContent = SetCustomDataForGivingCyclist();
				}

				//check if we should have additional content
				SetCustomDataForAdditionalContentIfNeeded();
			}
            else
            {
				Debug.LogError("PromotionData::StartPromotion - static data is null - cant start promotion with id: " + PromotionId);
				hasValidContent = false;
            }

			// Example: a TimeInMinutes of 90 started at 12:00 server time ends at 13:30. With
			// keepCurrentEndDate the existing end time stays as it was.
			if (hasValidContent == true && endImmediately == false) {
				//set end date
				if (!keepCurrentEndDate) {
					PromotionEndTime = ServerTime.Now + new TimeSpan (0, StaticData.TimeInMinutes, 0);
				}
			} else
            {
				hasValidContent = false;
				// Failed or ended promotions get an end time of now, so PromotionStillOngoing
				// reports false straight away.
				PromotionEndTime = ServerTime.Now;
			}

			//save history
			if (hasValidContent) {
				// History stores the end time, not the start time, for this promotion type, and
				// only for promotions that actually started.
				GameDataManager.Instance.PromotionHistory.SetLastPromotionDate (StaticData.Type, PromotionEndTime);
			}

			//ALWAYS SAVE player state data to fix promo ids list
			if(save == true)
            {
				// Runs even for invalid promotions, so the stored promotion list matches what is
				// in memory.
				global::TdF.Player.PlayerProfile.Instance.SavePlayerStateData(null, true, null, false);
			}
			return hasValidContent;
		}

		public bool PromotionStillOngoing()
		{
			// The comparison is strict: at exactly the end time the promotion counts as finished.
			if (ServerTime.Now < PromotionEndTime) { return true; }
			return false;
		}

		/// <summary>
		/// Returns -1 when no cyclist is attached. The cyclist picker compares the same field
		/// across current promotions to skip cyclists that are already offered.
		/// </summary>
		public int GetCyclistIdThatPromotionLocks()
        {
			//check cyclist offer
			return CyclistIdDataToGive;
		}

		/// <summary>
		/// Builds the flat key map. Id and EndDate are stored as strings, then each list entry goes
		/// under its prefix plus index (B, BA, Bo, BoA), then CD and CTD when set. Example: two
		/// rolled boosters give the keys Bo0 and Bo1. Indices must run from 0 without gaps and stay
		/// under 100, because loading stops at the first gap and at index 100.
		/// </summary>
		private Dictionary<string, object> SaveToJsonInternal(bool asObject)
		{
			//save id
			Dictionary<string, object> toReturn = new Dictionary<string, object> ();

			toReturn.Add("Id", PromotionId.ToString());
			// Written with Helpers.DateTimeToString and read back with Helpers.StringToDateTime,
			// so the two must keep the same format.
			toReturn.Add("EndDate", Helpers.DateTimeToString(PromotionEndTime));

			if (BikePartsSpecialData != null)
			{
				//------- COUNT - max is 100
				for (int i = 0; i < BikePartsSpecialData.Count; i++)
				{
					toReturn.Add("B" + i.ToString(), BikePartsSpecialData[i].SaveToJsonObject());
				}
			}

			if (AdditionalBikePartsSpecialData != null)
			{
				//------- COUNT - max is 100
				for (int i = 0; i < AdditionalBikePartsSpecialData.Count; i++)
				{
					toReturn.Add("BA" + i.ToString(), AdditionalBikePartsSpecialData[i].SaveToJsonObject());
				}
			}

			if (BoostersSpecialData != null)
			{
				//------- COUNT - max is 100
				for (int i = 0; i < BoostersSpecialData.Count; i++)
				{
					toReturn.Add("Bo" + i.ToString(), BoostersSpecialData[i].SaveToJsonObject());
				}
			}

			if (AdditionalBoostersSpecialData != null)
			{
				//------- COUNT - max is 100
				for (int i = 0; i < AdditionalBoostersSpecialData.Count; i++)
				{
					toReturn.Add("BoA" + i.ToString(), AdditionalBoostersSpecialData[i].SaveToJsonObject());
				}
			}

            // Only non-negative values are written. The -1 default comes back on load from the
            // missing key.
            if (CyclistIdDataToGive >= 0)
            {
				toReturn.Add("CD", CyclistIdDataToGive.ToString());
			}

			if (CyclistTrainingData >= 0)
			{
				toReturn.Add("CTD", CyclistTrainingData.ToString());
			}

			return toReturn;
		}

		/// <summary>
		/// Returns the map itself, for embedding in a larger object. SaveToJson encodes the same
		/// map as text.
		/// </summary>
		public Dictionary<string, object> SaveToJsonObject()
		{
			return SaveToJsonInternal(asObject: true);
		}

		public string SaveToJson()
		{
			// The entries are copied into a Hashtable before MiniJSON encodes them.
			return MiniJSON.JsonEncode(new Hashtable(SaveToJsonInternal(asObject: false)));
		}

		/// <summary>
		/// A null string or a null decode result leaves every field untouched.
		/// </summary>
		public void LoadFromJson(string json)
		{
			if (json == null) { return; }

			Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
			if (data == null) { return; }

			LoadFromJsonInternal(data);
		}

		public void LoadFromJsonObject(object json)
		{
			// Anything other than a Dictionary<string, object> is ignored. The dictionary is
			// copied into a Hashtable so both load paths share LoadFromJsonInternal.
			if (json == null || !(json is Dictionary<string, object>)) { return; }

			Dictionary<string, object> d = (json as Dictionary<string, object>);
			LoadFromJsonInternal(new Hashtable(d));
		}

		/// <summary>
		/// Id and EndDate must be present, because their values are read through ToString without a
		/// check. Each list is cleared first, so a load replaces earlier content instead of
		/// appending to it.
		/// </summary>
		private void LoadFromJsonInternal(Hashtable data)
		{
			if (data == null) { return; }

			PromotionId = int.Parse(data["Id"].ToString());
			PromotionEndTime = Helpers.StringToDateTime(data["EndDate"].ToString());

			if (BikePartsSpecialData == null)
			{
				BikePartsSpecialData = new List<BikePartItemReward>();
			}
			BikePartsSpecialData.Clear();
			// Reads B0, B1 and so on until the first missing index, up to 100 entries. Anything
			// after a gap is ignored.
			for (int i = 0; i < 100; i++)
			{
				if (data.ContainsKey("B" + i.ToString()))
				{
					BikePartItemReward bikeItem = new BikePartItemReward(data["B" + i.ToString()], true);
					BikePartsSpecialData.Add(bikeItem);
				}
				else
				{
					break;
				}
			}

			if (AdditionalBikePartsSpecialData == null)
			{
				AdditionalBikePartsSpecialData = new List<BikePartItemReward>();
			}
			AdditionalBikePartsSpecialData.Clear();
			for (int i = 0; i < 100; i++)
			{
				if (data.ContainsKey("BA" + i.ToString()))
				{
					BikePartItemReward bikeItem = new BikePartItemReward(data["BA" + i.ToString()], true);
					AdditionalBikePartsSpecialData.Add(bikeItem);
				}
				else
				{
					break;
				}
			}

			if (BoostersSpecialData == null)
			{
				BoostersSpecialData = new List<BoosterRewardData>();
			}
			BoostersSpecialData.Clear();
			for (int i = 0; i < 100; i++)
			{
				if (data.ContainsKey("Bo" + i.ToString()))
				{
					BoosterRewardData boosterItem = new BoosterRewardData(data["Bo" + i.ToString()], true);
					BoostersSpecialData.Add(boosterItem);
				}
				else
				{
					break;
				}
			}

			if (AdditionalBoostersSpecialData == null)
			{
				AdditionalBoostersSpecialData = new List<BoosterRewardData>();
			}
			AdditionalBoostersSpecialData.Clear();
			for (int i = 0; i < 100; i++)
			{
				if (data.ContainsKey("BoA" + i.ToString()))
				{
					BoosterRewardData boosterItem = new BoosterRewardData(data["BoA" + i.ToString()], true);
					AdditionalBoostersSpecialData.Add(boosterItem);
				}
				else
				{
					break;
				}
			}

			// Missing keys reset both cyclist fields to -1, so a load never keeps a cyclist left
			// over from earlier state.
			CyclistIdDataToGive = data.ContainsKey("CD") ? int.Parse(data["CD"].ToString()) : -1;
			CyclistTrainingData = data.ContainsKey("CTD") ? int.Parse(data["CTD"].ToString()) : -1;
        }

		/// <summary>
		/// Chooses one unowned shop cyclist and its training level. A higher league unlocks once
		/// the player owns enough cyclists at the league below it or higher, compared against the
		/// RarityDecider settings. A forced rarity pins the league, a forced type filters every
		/// candidate, and the method returns false when no league finds a candidate.
		/// </summary>
		private bool SetCustomDataForGivingCyclist()
        {
			bool hasValidContent = true;
			if (StaticData.ShouldGiveCyclist)
			{
				//training is set lower than the team average (or inside the configured range), but never under the promotion minimum
				int trainingMinimumNeeded = StaticData.CyclistToGive_TrainingMinimum;
				int trainingMasterLowerThanAvg = StaticData.CyclistToGive_TrainingLevelMaster_LowerThanAvg;
				int trainingDiamondLowerThanAvg = StaticData.CyclistToGive_TrainingLevelDiamond_LowerThanAvg;
				int trainingPlatinumLowerThanAvg = StaticData.CyclistToGive_TrainingLevelPlatinum_LowerThanAvg;
				int trainingGoldLowerThanAvg = StaticData.CyclistToGive_TrainingLevelGold_LowerThanAvg;
				int trainingSilverLowerThanAvg = StaticData.CyclistToGive_TrainingLevelSilver_LowerThanAvg;

				int trainingRangeMin = StaticData.CyclistToGive_TrainingLevelMin;
				int trainingRangeMax = StaticData.CyclistToGive_TrainingLevelMax;

				// At most one of these flags can be true. Each league branch below requires every
				// other forced flag to be false, so a forced league with no candidates ends in the
				// final error branch rather than falling to another league.
				bool forcingRarityMaster = StaticData.CyclistToGive_ForcedRarity == (int)LeagueCategory.MASTER;
				bool forcingRarityDiamond = StaticData.CyclistToGive_ForcedRarity == (int)LeagueCategory.DIAMOND;
				bool forcingRarityPlatinum = StaticData.CyclistToGive_ForcedRarity == (int)LeagueCategory.PLATINUM;
				bool forcingRarityGold = StaticData.CyclistToGive_ForcedRarity == (int)LeagueCategory.GOLD;
				bool forcingRaritySilver = StaticData.CyclistToGive_ForcedRarity == (int)LeagueCategory.SILVER;

				int cyclistIdToGive = -1;
				int cyclistTrainingLevel = -1;

				// Values at or below UNKNOWN mean no type is forced.
				CyclistType forcedSpeciality = (StaticData.CyclistToGive_ForcedType > (int)CyclistType.UNKNOWN) ? ((CyclistType)StaticData.CyclistToGive_ForcedType) : CyclistType.UNKNOWN;

				List<int> boughtCyclists = PlayerInventory.Instance.BoughtCyclistsIds;
				List<CyclistStaticData> allStandardCyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && boughtCyclists.Contains(c.CyclistId));
				// Each lowerThan list holds owned shop cyclists at the named league or any higher
				// one. Example: an owned Gold and an owned Master both count in lowerThanSilver
				// and lowerThanGold, while only the Master counts in lowerThanPlatinum and
				// lowerThanDiamond.
				List<CyclistStaticData> lowerThanSilver = allStandardCyclists.FindAll(c => (c.LeagueLevel == LeagueCategory.SILVER || c.LeagueLevel == LeagueCategory.GOLD || c.LeagueLevel == LeagueCategory.PLATINUM || c.LeagueLevel == LeagueCategory.DIAMOND || c.LeagueLevel == LeagueCategory.MASTER));
				List<CyclistStaticData> lowerThanGold = allStandardCyclists.FindAll(c => (c.LeagueLevel == LeagueCategory.GOLD || c.LeagueLevel == LeagueCategory.PLATINUM || c.LeagueLevel == LeagueCategory.DIAMOND || c.LeagueLevel == LeagueCategory.MASTER));
				List<CyclistStaticData> lowerThanPlatinum = allStandardCyclists.FindAll(c => (c.LeagueLevel == LeagueCategory.PLATINUM || c.LeagueLevel == LeagueCategory.DIAMOND || c.LeagueLevel == LeagueCategory.MASTER));
				List<CyclistStaticData> lowerThanDiamond = allStandardCyclists.FindAll(c => (c.LeagueLevel == LeagueCategory.DIAMOND || c.LeagueLevel == LeagueCategory.MASTER));
				// The candidates for each league are unowned shop cyclists only.
				List<CyclistStaticData> availableSilver = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && c.LeagueLevel == LeagueCategory.SILVER && !boughtCyclists.Contains(c.CyclistId));
				List<CyclistStaticData> availableGold = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && c.LeagueLevel == LeagueCategory.GOLD && !boughtCyclists.Contains(c.CyclistId));
				List<CyclistStaticData> availablePlatinum = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && c.LeagueLevel == LeagueCategory.PLATINUM && !boughtCyclists.Contains(c.CyclistId));
				List<CyclistStaticData> availableDiamond = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && c.LeagueLevel == LeagueCategory.DIAMOND && !boughtCyclists.Contains(c.CyclistId));
				List<CyclistStaticData> availableMaster = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.AvailableInShop && c.LeagueLevel == LeagueCategory.MASTER && !boughtCyclists.Contains(c.CyclistId));

				//filter by promotions already on current list
				List<PromotionData> currentPromotions = GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions;
				if (currentPromotions != null)
				{
					// Drops cyclists already set on any current promotion, so a cyclist offered by
					// another running promotion is not picked again.
					availableSilver = availableSilver.FindAll(c => currentPromotions.Find(p => p.CyclistIdDataToGive == c.CyclistId) == null);
					availableGold = availableGold.FindAll(c => currentPromotions.Find(p => p.CyclistIdDataToGive == c.CyclistId) == null);
					availablePlatinum = availablePlatinum.FindAll(c => currentPromotions.Find(p => p.CyclistIdDataToGive == c.CyclistId) == null);
					availableDiamond = availableDiamond.FindAll(c => currentPromotions.Find(p => p.CyclistIdDataToGive == c.CyclistId) == null);
					availableMaster = availableMaster.FindAll(c => currentPromotions.Find(p => p.CyclistIdDataToGive == c.CyclistId) == null);
				}

				//filter out by speciality if forced
				if (forcedSpeciality != CyclistType.UNKNOWN)
                {
					availableSilver = availableSilver.FindAll(c => c.Type == forcedSpeciality);
					availableGold = availableGold.FindAll(c => c.Type == forcedSpeciality);
					availablePlatinum = availablePlatinum.FindAll(c => c.Type == forcedSpeciality);
					availableDiamond = availableDiamond.FindAll(c => c.Type == forcedSpeciality);
					availableMaster = availableMaster.FindAll(c => c.Type == forcedSpeciality);
				}

				//player team training level
				int playerTrainLevel = 0;
				TeamData playerTeam = GameDataManager.Instance.PlayerStateData.GetBestPlayerTeam();
				if (playerTeam != null && playerTeam.Cyclists != null && playerTeam.Cyclists.Count > 0)
				{
					// Averages card levels over the best team, counting 1 for a cyclist with no
					// training data. Integer division truncates: levels 5, 6 and 8 give 19 / 3 =
					// 6. A missing or empty team leaves the average at 0.
					for(int i = 0; i < playerTeam.Cyclists.Count; i++)
                    {
						var trainingData = TrainingManager.Instance.GetCurrentBenefitsForCyclist(playerTeam.Cyclists[i].StaticData.CyclistId);
						playerTrainLevel += (trainingData != null) ? trainingData.CardLevel : 1;
                    }
					playerTrainLevel /= playerTeam.Cyclists.Count;
				}

				//get counts of owned cyclists
				int silverAmount = (lowerThanSilver != null) ? lowerThanSilver.Count : 0;
				int goldAmount = (lowerThanGold != null) ? lowerThanGold.Count : 0;
				int platAmount = (lowerThanPlatinum != null) ? lowerThanPlatinum.Count : 0;
				int diamAmount = (lowerThanDiamond != null) ? lowerThanDiamond.Count : 0;

				//ordering:
				//  1. master
				//	2. diamond
				//	3. platinum
				//	4. gold
				//	5. silver
				if ((diamAmount >= StaticData.CyclistToGive_RarityDeciderForMaster || forcingRarityMaster) &&
					(!forcingRarityDiamond && !forcingRarityPlatinum && !forcingRarityGold && !forcingRaritySilver) &&
					(availableMaster != null && availableMaster.Count > 0))
				{
					//pick the best one from available list and set training lower than average
					cyclistIdToGive = availableMaster.OrderByDescending(c => (c.StatFlatEase + c.StatMountainEase)).ToList()[0].CyclistId;
					// Example: an average of 6 with a Master offset of 10 gives Max(1, -4) = 1.
					// The final assignment then raises this to the promotion minimum if the
					// minimum is higher.
					cyclistTrainingLevel = Mathf.Max(1, playerTrainLevel - trainingMasterLowerThanAvg);

					//override with training range if needed
					if (trainingRangeMin >= 0 && trainingRangeMax > 0) { cyclistTrainingLevel = UnityEngine.Random.Range(trainingRangeMin, trainingRangeMax); }
				}
				else if ((platAmount >= StaticData.CyclistToGive_RarityDeciderForDiamond || forcingRarityDiamond) &&
						 (!forcingRarityMaster && !forcingRarityPlatinum && !forcingRarityGold && !forcingRaritySilver) &&
						 (availableDiamond != null && availableDiamond.Count > 0))
				{
					//pick the best one from available list and set training lower than average
					cyclistIdToGive = availableDiamond.OrderByDescending(c => (c.StatFlatEase + c.StatMountainEase)).ToList()[0].CyclistId;
					cyclistTrainingLevel = Mathf.Max(1, playerTrainLevel - trainingDiamondLowerThanAvg);

					//override with training range if needed
					if (trainingRangeMin >= 0 && trainingRangeMax > 0) { cyclistTrainingLevel = UnityEngine.Random.Range(trainingRangeMin, trainingRangeMax); }
				}
				else if ((goldAmount >= StaticData.CyclistToGive_RarityDeciderForPlatinum || forcingRarityPlatinum) &&
						 (!forcingRarityMaster && !forcingRarityDiamond && !forcingRarityGold && !forcingRaritySilver) &&
						 (availablePlatinum != null && availablePlatinum.Count > 0))
				{
					cyclistIdToGive = availablePlatinum.OrderByDescending(c => (c.StatFlatEase + c.StatMountainEase)).ToList()[0].CyclistId;
					cyclistTrainingLevel = Mathf.Max(1, playerTrainLevel - trainingPlatinumLowerThanAvg);

					//override with training range if needed
					if (trainingRangeMin >= 0 && trainingRangeMax > 0) { cyclistTrainingLevel = UnityEngine.Random.Range(trainingRangeMin, trainingRangeMax); }
				}
				else if ((silverAmount >= StaticData.CyclistToGive_RarityDeciderForGold || forcingRarityGold) &&
						 (!forcingRarityMaster && !forcingRarityDiamond && !forcingRarityPlatinum && !forcingRaritySilver) &&
						 (availableGold != null && availableGold.Count > 0))
				{
					cyclistIdToGive = availableGold.OrderByDescending(c => (c.StatFlatEase + c.StatMountainEase)).ToList()[0].CyclistId;
					cyclistTrainingLevel = Mathf.Max(1, playerTrainLevel - trainingGoldLowerThanAvg);

					//override with training range if needed
					if (trainingRangeMin >= 0 && trainingRangeMax > 0) { cyclistTrainingLevel = UnityEngine.Random.Range(trainingRangeMin, trainingRangeMax); }
				}
				else if ((availableSilver != null && availableSilver.Count > 0) &&
						 (!forcingRarityMaster && !forcingRarityDiamond && !forcingRarityPlatinum && !forcingRarityGold))
				{
					cyclistIdToGive = availableSilver.OrderByDescending(c => (c.StatFlatEase + c.StatMountainEase)).ToList()[0].CyclistId;
					cyclistTrainingLevel = Mathf.Max(1, playerTrainLevel - trainingSilverLowerThanAvg);

					//override with training range if needed
					if (trainingRangeMin >= 0 && trainingRangeMax > 0) { cyclistTrainingLevel = UnityEngine.Random.Range(trainingRangeMin, trainingRangeMax); }
				}
				else
				{
					Debug.LogError("PromotionData::SetCustomDataForGivingCyclist - no available cyclist to propose!");
					hasValidContent = false;
				}

				// An id of 0 counts as no pick. Example: a level of 1 with a minimum of 5 stores
				// 5.
				if (cyclistIdToGive > 0 && cyclistTrainingLevel >= 0)
				{
					CyclistIdDataToGive = cyclistIdToGive;
					CyclistTrainingData = Mathf.Max(trainingMinimumNeeded, cyclistTrainingLevel); //training cannot be lower than promotion minimum
				}
				else
				{
					hasValidContent = false;
				}
			}
			else
			{
				Debug.LogError("PomotionData::SetCustomDataForGivingCyclist - static data does not contain needed data!");
				hasValidContent = false;
			}

			return hasValidContent;
		}

		/// <summary>
		/// Rolls BikePartsAmountToGive parts through BikeManager and stores them. It returns false
		/// when the roll yields nothing, which makes StartPromotion reject the promotion.
		/// </summary>
		private bool SetCustomDataForBikePartsNeededPromotion(bool debug)
        {
			bool hasValidContent = true;
			BikePartsSpecialData = BikeManager.RandomizeBikePartRewards(StaticData.BikePartsAmountToGive, 1000, onlyRequiredType: false, BikePartType.FRAME, 1000, -1, false);

			if (BikePartsSpecialData == null || BikePartsSpecialData.Count <= 0)
			{
				Debug.LogWarning("PromotionData::SetCustomDataForBikePartsNeededPromotion - no bike parts needed");
				hasValidContent = false;
			}
			return hasValidContent;
		}

		/// <summary>
		/// Stores the selected boosters and returns true whenever an amount is configured, even if
		/// the selection is empty.
		/// </summary>
		private bool SetCustomDataForBoostersPromotion()
        {
			if (StaticData.BoostersAmountToGive > 0)
			{
				BoostersSpecialData = BoostersManager.Instance.SelectNeededBoosters(StaticData.BoostersAmountToGive);
				return true;
            }
			return false;
		}

		/// <summary>
		/// Rolls the optional extra boosters and bike parts. A zero amount leaves the matching list
		/// as it was, and nothing here affects whether the promotion is valid.
		/// </summary>
		private void SetCustomDataForAdditionalContentIfNeeded()
        {
			//additional
			if (StaticData.AdditionalBoostersAmountToGive > 0) { AdditionalBoostersSpecialData = BoostersManager.Instance.SelectNeededBoosters(StaticData.AdditionalBoostersAmountToGive); }
			if (StaticData.AdditionalBikePartsAmountToGive > 0) { AdditionalBikePartsSpecialData = BikeManager.RandomizeBikePartRewards(StaticData.AdditionalBikePartsAmountToGive, 1000, onlyRequiredType: false, BikePartType.FRAME, 1000, -1, false); }
		}

		/// <summary>
		/// Runs once the player confirms. It checks the balance, takes the price, grants every
		/// rolled and configured reward through the rewards service, then runs
		/// PromotionBoughtCallback. callback runs at the end of that chain or after a reward error,
		/// but not when the player cannot afford the price.
		/// </summary>
		public void PurchaseConfirmed(Action callback, bool fromPopup, bool iapAlreadyMadeJustGiveContents = false, bool fromMainHub = false)
		{
			if (StaticData != null)
			{
				//check if has enough - needed by server (usually, except special cases
				bool currencyShouldBeSoft = StaticData.PriceItemType.Equals("C_SOFT");
				// Any price type other than C_SOFT is checked against hard currency. With a
				// PriceQuantity of 0, the check passes for any non-negative balance.
				if ((currencyShouldBeSoft && PlayerInventory.Instance.SoftCurrencyAmount < StaticData.PriceQuantity)
					|| (!currencyShouldBeSoft && PlayerInventory.Instance.HardCurrencyAmount < StaticData.PriceQuantity))
				{
					//show pop-up
					ScreenManager.Instance.NotEnoughCashModal.SetModalType(currencyShouldBeSoft ? NotEnoughCashModalController.CashModalType.COIN : NotEnoughCashModalController.CashModalType.CASH, true);
					ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughCashModal);
				}
				else
				{
					//steps:
					//	1. take off cost of promotion
					//	2. give items state data - server already has the state data saved needed
					//	3. hide waiting popup
					//	4. check if custom actions should be taken (change screens??) 

					//1. take
					TakeItemsForCostOfPromotion(() =>
					{
						//2. give items - client can call it's own contents manager system due to smart way
						List<BikePartItemReward> bikePartsList = new List<BikePartItemReward>();
						// The main and additional lists are merged, and each amount below is the
						// main value plus the additional one, so a single grant call covers
						// everything.
						if (BikePartsSpecialData != null && BikePartsSpecialData.Count > 0) { bikePartsList.AddRange(BikePartsSpecialData); }
						if (AdditionalBikePartsSpecialData != null && AdditionalBikePartsSpecialData.Count > 0) { bikePartsList.AddRange(AdditionalBikePartsSpecialData); }
						List<BoosterRewardData> boostersDataList = new List<BoosterRewardData>();
						if (BoostersSpecialData != null && BoostersSpecialData.Count > 0) { boostersDataList.AddRange(BoostersSpecialData); }
						if (AdditionalBoostersSpecialData != null && AdditionalBoostersSpecialData.Count > 0) { boostersDataList.AddRange(AdditionalBoostersSpecialData); }

						// Example: a SoftCurrencyToGive of 500 plus an
						// AdditionalSoftCurrencyToGive of 100 grants 600 soft currency. The
						// success callback handles navigation and bookkeeping, while the error
						// callback only reports the error and runs callback.
						ServiceLocator.Instance.Rewards.GrantSpecificRewards(StaticData.SoftCurrencyToGive + StaticData.AdditionalSoftCurrencyToGive,
																			 StaticData.HardCurrencyToGive + StaticData.AdditionalHardCurrencyToGive,
																			 StaticData.PackNameToGive,
																			 bikePartsList,
																			 StaticData.SpinTokensAmountToGive + StaticData.AdditionalSpinTokensAmountToGive,
																			 boostersDataList,
																			 StaticData.StaminaToGive + StaticData.AdditionalStaminaToGive,
																			 CyclistIdDataToGive,
																			 CyclistTrainingData,
																			 "Promotion",
																			 () =>
						{
							//3. hide waiting - not needed since the next step will hide it 

							//4. custom actions
							if (this as ClanIAPPromotionData == null)
							{
								//not called from a form of the clan promotion
								if (BikePartsSpecialData != null && BikePartsSpecialData.Count > 0 && ScreenManager.Instance != null)
								{
									((ScreenManager.Instance as TDFScreenManager).topUI).BikeButtonTapped();
								}
								else if (StaticData.ShouldGiveCyclist && CyclistIdDataToGive > 0 && CyclistTrainingData >= 0 && ScreenManager.Instance != null)
								{
									// At most one screen change happens, in priority order: bike
									// parts open the bike screen, otherwise a granted cyclist
									// opens team management, otherwise spin tokens open the wheel.
									// Clan IAP promotions skip all of these.
									ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).TeamManagment);
								}
								else if (StaticData.SpinTokensAmountToGive > 0 && ScreenManager.Instance != null)
								{
									ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).WheelOfFortuneScreen);
								}
							}

							//analytics - called if no exceptions happened on webrequest!
							PromotionBoughtCallback(callback, fromPopup, fromMainHub: fromMainHub);
						}, (ex) =>
						{
							// On a grant error PromotionBoughtCallback is skipped, so no purchase
							// counters, bought analytics or buy-once handling take place for this
							// attempt.
							Debug.LogError("PromotionData::PurchaseConfirmed - error when giving rewards: " + (ex != null ? ex.ToString() : "NULL EXCEPTION"));

							PlayliveManager.Instance.HandleErrors(ex);

							//3. hide waiting - not needed since the next step will hide it 
							if (callback != null) { callback(); }
						});

						// These run right after GrantSpecificRewards is called, outside both of
						// its callbacks. The not-bought flag and the tier update therefore do not
						// depend on the grant's result.
						GameDataManager.Instance.PromotionHistory.SetAmountOfTimePromotionNotBought(StaticData.Type, true);
						GameDataManager.Instance.PromotionHistory.SetPlayerPromoTier(StaticData.Type, StaticData.HigherTierId);
					}, iapAlreadyMadeJustGiveContents);
				}
			}
		}

		/// <summary>
		/// There are three paths. A positive currency price is removed locally and then callback
		/// runs. Otherwise a resolvable IAP package is bought and callback runs only on success.
		/// With no package, or when the IAP was already made, callback runs at once.
		/// </summary>
		private void TakeItemsForCostOfPromotion(Action callback, bool iapAlreadyMadeJustGiveContents)
		{
			Helpers.ShowWaitingPopup(true);

			if (StaticData.PriceQuantity > 0 && !iapAlreadyMadeJustGiveContents)
			{
				//local resource
				bool isSoftCurrencyPrice = StaticData.PriceItemType.Equals("C_SOFT");
				// Exactly one of the two amounts is non-zero. The sink analytics event uses the
				// currency name with its underscore removed.
				PlayerInventory.Instance.RemoveCurrencies(isSoftCurrencyPrice ? StaticData.PriceQuantity : 0,
														  isSoftCurrencyPrice ? 0 : StaticData.PriceQuantity,
														  (success) =>
				{
					GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, (isSoftCurrencyPrice ? "C_SOFT" : "C_HARD").Replace("_", string.Empty), StaticData.PriceQuantity, "Promotion", "Bought");
					Helpers.ShowWaitingPopup(false);
					if (callback != null) { callback(); }
				});
			}
			else 
			{
				//IAP or already done
				IAPPackage package = GetIAPPackage_NullAllowed();
				// On IAP failure only the popup is hidden. callback does not run, so no rewards
				// are granted.
				if (package != null && !iapAlreadyMadeJustGiveContents)
				{
					BuyPromotionByIAP(() => { 
						Helpers.ShowWaitingPopup(false); 
						if (callback != null) { callback(); } 
					}, () => { 
						Helpers.ShowWaitingPopup(false); 
					});
				}
				else
				{
					Helpers.ShowWaitingPopup(false);
					if (callback != null) { callback();  }
				}
			}
		}

		/// <summary>
		/// Bookkeeping after a successful grant: clan notification, buy-once removal, a header
		/// refresh, counters and the last-bought date, a forced save, then bought analytics.
		/// Counters are raised before HandleAnalytics, so its AmountBought event reports a count
		/// that includes this purchase.
		/// </summary>
		private void PromotionBoughtCallback(Action callback, bool fromPopup, bool forceBeingPossibleToBuyOnlyOnce = false, bool fromMainHub = false)
		{
			//clan promotion
			if (StaticData.Type == -10 && ClanSystem.myClansID != null)
			{
				// The list starts empty and is handed to GetClanInfo. Info goes to clubmates only
				// if the list holds profiles when the success callback runs.
				List<Profile> clubmates = new List<Profile>();
				//send info to cubmates
				Coroutiner.StartCoroutine(PlayliveCoroutineHandler.Instance.GetClanInfo(ClanSystem.myClansID,
					(clanInfo, isSuccessful) =>
					{
						if (isSuccessful && clubmates != null && clubmates.Count > 0)
						{
							ServiceLocator.Instance.ClubIAPInfo.SendInfoToClubmates(clubmates, StaticData.Id);
						}
					}, clubmates, new List<string>(), PlayliveManager.ResourcesInitializer, true));

				//refresh clan chat
				ClanScreenController csc = (ScreenManager.Instance as TDFScreenManager).ClanScreen as ClanScreenController;
				if (csc != null && csc.GetClanChatController() != null)
				{
					csc.GetClanChatController().PostIAPMadeMessage();
				}
			}

			//handle those that players can buy only once
			if (StaticData.IsPossibleToBuyOnlyOnce || forceBeingPossibleToBuyOnlyOnce)
			{
				// endImmediately sets the end time to now and records no history. StartPromotion
				// also saves player state here, before the removal below, and the forced save
				// further down stores the list after the removal.
				StartPromotion(StaticData.Id, endImmediately: true);
				if (GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions.Contains(this))
				{
					GameDataManager.Instance.PlayerStateData.CurrentPlayerPromotions.Remove(this);
				}
			}

			//refresh left header UI
			if (ScreenManager.Instance != null)
			{
				(ScreenManager.Instance as TDFScreenManager).topUI.refresh();
				(ScreenManager.Instance as TDFScreenManager).topUI.ShowShopNotificationIfNeeded(false);
			}

			//analytics
			GameDataManager.Instance.PlayerStateData.AmountOfPromosBoughtWithoutLeavingOutgame += 1;
            // The bike counter counts only promotions configured with bike parts.
            if (StaticData.BikePartsAmountToGive > 0)
            {
				GameDataManager.Instance.PlayerStateData.AmountOfBikePromosBoughtWithoutLeavingOutgame += 1;
			}

			int amountOfPromoTypeBought = GameDataManager.Instance.PromotionHistory.GetAmountOfBoughtPromotion(StaticData.Type);
			GameDataManager.Instance.PromotionHistory.SetAmountOfBoughtPromotion(StaticData.Type, amountOfPromoTypeBought + 1);
			// Moves the type's last-promotion date to the purchase time, replacing the end time
			// that StartPromotion stored.
			GameDataManager.Instance.PromotionHistory.SetLastPromotionDate(StaticData.Type, ServerTime.Now);

			//save state data since this is not done by server
			global::TdF.Player.PlayerProfile.Instance.SavePlayerStateData(null, true, null, saveLater: false);

			//analytics
			HandleAnalytics(false, true, fromPopup, fromMainHub);

			//hide waiting
			Helpers.ShowWaitingPopup(false);
			if (callback != null) { callback(); }
		}

		/// <summary>
		/// Maps the attached cyclist to an index from 0 to 11. Gold and higher leagues use 6 to 11,
		/// other leagues 0 to 5, stepping at training levels above 10, 20, 35, 40 and 45. Example:
		/// Gold at training 42 gives 10, and Silver at 15 gives 1. Without a cyclist the result is
		/// 0, and both the IAP list and the text list must follow this order.
		/// </summary>
		private int GetCyclistPromotionSpecificIAPListIndex()
        {
			//special INFO: the list of IAPs is used to determine the position in list when specific promopack text message should be shown
			//must have cyclist!!!
			if (StaticData != null && StaticData.ShouldGiveCyclist && CyclistIdDataToGive > 0)
			{
				CyclistStaticData cyclistData = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == CyclistIdDataToGive);
				if (cyclistData != null)
				{
					//respective IAP is choosen
					//determine which index should be used base on cyclist league and cyclist training level
					if (cyclistData.LeagueLevel == LeagueCategory.GOLD || cyclistData.LeagueLevel == LeagueCategory.PLATINUM || cyclistData.LeagueLevel == LeagueCategory.DIAMOND || cyclistData.LeagueLevel == LeagueCategory.MASTER)
					{
						if (CyclistTrainingData > 45)
						{
							return 11;
						}
						else if (CyclistTrainingData > 40)
						{
							return 10;
						}
						else if (CyclistTrainingData > 35)
						{
							return 9;
						}
						else if (CyclistTrainingData > 20)
						{
							return 8;
						}
						else if (CyclistTrainingData > 10)
						{
							return 7;
						}
						else
						{
							return 6;
						}
					}
					else
                    {
						if (CyclistTrainingData > 45)
						{
							return 5;
						}
						else if (CyclistTrainingData > 40)
						{
							return 4;
						}
						else if (CyclistTrainingData > 35)
						{
							return 3;
						}
						else if (CyclistTrainingData > 20)
						{
							return 2;
						}
						else if (CyclistTrainingData > 10)
						{
							return 1;
						}
						else
						{
							return 0;
						}
					}
				}
			}
			return 0;
		}

		public string GetPopupDescriptionId()
        {
			//special INFO: the list of IAPs is used to determine the position in list when specific promopack text message should be shown
			if (StaticData.PopupTextLocalizationIdsList != null)
			{
				// An index past the end of the list, or a missing list, falls back to the single
				// PopupTextLocalizationId.
				int index = GetCyclistPromotionSpecificIAPListIndex();
				if (index >= 0 && index < StaticData.PopupTextLocalizationIdsList.Count) { return StaticData.PopupTextLocalizationIdsList[index]; }
			}
			return StaticData.PopupTextLocalizationId;
		}

		/// <summary>
		/// Starts from the default label and swaps in the list entry at the cyclist index when that
		/// index is in range. It then returns the Feature shop package whose Label matches exactly.
		/// A label of length 0 or 1, or a label with no match, gives null.
		/// </summary>
		public IAPPackage GetIAPPackage_NullAllowed()
		{
			//special INFO: the list of IAPs is used to determine the position in list when specific promopack text message should be shown
			string iapLabel = StaticData.PriceIAPDefault;
			List<string> iapListLabels = StaticData.PriceIAPsDefaultList; 
			if (iapListLabels != null && iapListLabels.Count > 0)
			{
				//determine which iap it should use
				int iapListIndex = GetCyclistPromotionSpecificIAPListIndex();

				//respective IAP is choosen and is given to the iapLabel to buy
				if (iapListIndex >= 0 && iapListIndex < iapListLabels.Count)
				{
					iapLabel = iapListLabels[iapListIndex];
				}
			}
			//set IAP for purchase, regardless of viability
			if (iapLabel != null && iapLabel.Length > 1)
			{
				List<IAPPackage> iapPackageList = ItemDatabase.Instance.GetIAPShopList(IAPShopViewEnum.Feature);
				for (int i = 0; i < iapPackageList.Count; i++)
				{
					if (iapPackageList[i].Label.Equals(iapLabel))
					{
						return iapPackageList[i];
					}
				}
			}
			return null;
		}

		public UnityEngine.Purchasing.Product GetIAPProduct_NullAllowed()
        {
			IAPPackage ip = GetIAPPackage_NullAllowed();
			if (ip != null && ip.Content != null)
            {
				// The store product is resolved through the StoreId of the package content. The
				// method returns null when there is no package or no content.
				return IAPManager.Instance.GetStoreProduct(ip.Content.StoreId);
            }
			return null;
		}

		/// <summary>
		/// Returns the store's localized price text, or an empty string when no product or metadata
		/// is available.
		/// </summary>
		public string GetRealMoneyPrice()
        {
			UnityEngine.Purchasing.Product ip = GetIAPProduct_NullAllowed();
			string toReturn = string.Empty;
			if (ip != null && ip.metadata != null)
			{
				toReturn = ip.metadata.localizedPriceString;
			}
			return toReturn;
		}

		/// <summary>
		/// When no IAP package resolves, nothing happens and neither callback runs. The
		/// pre-purchase record is written before the purchase starts, and both purchase callbacks
		/// clear PromotionDataBeingBoughtReference.
		/// </summary>
		public void BuyPromotionByIAP(Action onSuccessCallback, Action onFailCallback)
		{
			//setting up a promotion type that is being bought right now to handle it in the callbacks of purchasing
			//known fail - save this data regardless of its state even for non-gift packages - next time the same popup will not be shown if IAP did not respond and client aborted process
			if (GetIAPPackage_NullAllowed() != null)
			{
				//not null, save data
				PlayerProfile.Instance.PrePurchaseHistory.SavePurchaseData(StaticData.Id);

				IAPPackage ip = GetIAPPackage_NullAllowed();
				PlayerProfile.Instance.PurchaseHistory.PromotionDataBeingBoughtReference = this;
				Helpers.ShowWaitingPopup(true);
				ShopManager.Instance.BuyIAPPackage(ip, () =>
				{
					PlayerProfile.Instance.PurchaseHistory.PromotionDataBeingBoughtReference = null;

					//give rewards - inventory first to be sure it took money
					PlayerInventory.Instance.LoadPlayerInventory(() =>
					{
						// The inventory is reloaded before onSuccessCallback runs. A reload error
						// shows the server error popup and runs onFailCallback, although the store
						// purchase itself succeeded.
						Helpers.ShowWaitingPopup(false);

						if (onSuccessCallback != null)
						{
							onSuccessCallback();
						}
					}, (ex) =>
					{
						PlayliveManager.Instance.HandleErrors(ex);
						(ScreenManager.Instance as TDFScreenManager).ShowServerErrorPopup();

						Helpers.ShowWaitingPopup(false);

						if (onFailCallback != null)
						{
							onFailCallback();
						}
					});
				}, (ex) =>
				{
					PlayerProfile.Instance.PurchaseHistory.PromotionDataBeingBoughtReference = null;
					Helpers.ShowWaitingPopup(false);

					if (onFailCallback != null)
					{
						onFailCallback();
					}
				});
			}
		}

		/// <summary>
		/// seen and bought are independent, so one call can send both sets of events. Placement
		/// events check fromPopup first, then fromMainHub, and otherwise count the purchase as from
		/// the shop.
		/// </summary>
		public void HandleAnalytics(bool seen, bool bought, bool fromPopup, bool fromMainHub)
		{
			//TRACKING IN GAME EVENTS
			if (StaticData != null)
			{
				TestGroupType testGroupType = GameDataManager.Instance.PlayerStateData.TestGroupType;

				//additional info
				CyclistStaticData cyclistDataReference = (StaticData != null && StaticData.ShouldGiveCyclist && CyclistIdDataToGive > 0) ? GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == CyclistIdDataToGive) : null;
				IAPPackage iapPackageReference = GetIAPPackage_NullAllowed();

				if (bought)
				{
					SendPromotionAnalyticEvent("Bought:PromoId_" + StaticData.Id.ToString(), testGroupType);
					if (iapPackageReference != null) { SendPromotionAnalyticEvent("BoughtByIAP:" + iapPackageReference.Label, testGroupType); }

					int amountOfPromoTypeBought = GameDataManager.Instance.PromotionHistory.GetAmountOfBoughtPromotion(StaticData.Type);
					// Counts above 10 are reported as 11, so 14 sends _11 while 7 sends _7, which
					// keeps the number of event names bounded.
					amountOfPromoTypeBought = amountOfPromoTypeBought > 10 ? 11 : amountOfPromoTypeBought;
					SendPromotionAnalyticEvent("AmountBought:PromoType_" + StaticData.Type.ToString() + "_" + amountOfPromoTypeBought.ToString(), testGroupType);

					SendPromotionAnalyticEvent("ConsecutiveBoughts:Generic_" + GameDataManager.Instance.PlayerStateData.AmountOfPromosBoughtWithoutLeavingOutgame.ToString(), testGroupType);
					SendPromotionAnalyticEvent("ConsecutiveBoughtsBikeParts:BikePartsOnly_" + GameDataManager.Instance.PlayerStateData.AmountOfBikePromosBoughtWithoutLeavingOutgame.ToString(), testGroupType);

					if (cyclistDataReference != null)
					{
						SendPromotionAnalyticEvent("Cyclist:Bought_" + cyclistDataReference.LeagueLevel.ToString(), testGroupType);
						SendPromotionAnalyticEvent("CyclistTraining:" + cyclistDataReference.LeagueLevel.ToString() + "_Level_" + CyclistTrainingData, testGroupType);
					}

					//place where the promotion was bought
					if (fromPopup)
					{
						SendPromotionAnalyticEvent("BoughtFromPopup:PromoId_" + StaticData.Id.ToString(), testGroupType);
						if (iapPackageReference != null) { SendPromotionAnalyticEvent("BoughtFromPopupByIAP:" + iapPackageReference.Label, testGroupType); }
						if (cyclistDataReference != null) { SendPromotionAnalyticEvent("CyclistBoughtFromPopup:Bought_" + cyclistDataReference.LeagueLevel.ToString(), testGroupType); }
					}
					else if (fromMainHub)
					{
						SendPromotionAnalyticEvent("BoughtFromMainHub:PromoId_" + StaticData.Id.ToString(), testGroupType);
						if (iapPackageReference != null) { SendPromotionAnalyticEvent("BoughtFromMainHubByIAP:" + iapPackageReference.Label, testGroupType); }
						if (cyclistDataReference != null) { SendPromotionAnalyticEvent("CyclistBoughtFromMainHub:Bought_" + cyclistDataReference.LeagueLevel.ToString(), testGroupType); }
					}
					else
					{
						SendPromotionAnalyticEvent("BoughtFromShop:PromoId_" + StaticData.Id.ToString(), testGroupType);
						if (iapPackageReference != null) { SendPromotionAnalyticEvent("BoughtFromShopByIAP:" + iapPackageReference.Label, testGroupType); }
						if (cyclistDataReference != null) { SendPromotionAnalyticEvent("CyclistBoughtFromShop:Bought_" + cyclistDataReference.LeagueLevel.ToString(), testGroupType); }
					}
				}

				if (seen)
				{
					SendPromotionAnalyticEvent("Seen:PromoId_" + StaticData.Id, testGroupType);
					if (iapPackageReference != null) { SendPromotionAnalyticEvent("SeenByIAP:" + iapPackageReference.Label, testGroupType); }

					if (cyclistDataReference != null)
					{
						SendPromotionAnalyticEvent("CyclistPromoSeen:Seen_" + cyclistDataReference.LeagueLevel.ToString(), testGroupType);
					}
				}
			}
			else
			{
				Debug.LogError("PromotionData::HandleAnalytics - StaticData is null!");
			}
		}

		/// <summary>
		/// Every event goes out under Promotions, and again under a group prefix for test groups A
		/// and B. For example, Bought:PromoId_12 in group A yields Promotions:Bought:PromoId_12 and
		/// Promotions_GroupA:Bought:PromoId_12.
		/// </summary>
		void SendPromotionAnalyticEvent(string name, TestGroupType testGroup)
        {
			GameAnalytics.NewDesignEvent("Promotions:" + name);
			if (testGroup == TestGroupType.TEST_GROUP_A)
            {
				GameAnalytics.NewDesignEvent("Promotions_GroupA:" + name);
            }
			else if (testGroup == TestGroupType.TEST_GROUP_B)
            {
				GameAnalytics.NewDesignEvent("Promotions_GroupB:" + name);
			}
		}
	}
}
