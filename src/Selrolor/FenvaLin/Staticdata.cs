/*
 * Holds static configuration for events, jersey prize brackets, multiplayer opponents, promotions
 * and remote-config values, along with the logic that reads it. Jersey rewards are found by rank
 * bracket and scaled by the local player's level from GameDataManager. Multiplayer player data
 * derives a cached team value from cyclist static data and TrainingManager benefits.
 * ShouldPromotionBeStarted decides whether a promotion starts by walking each of its triggers
 * through tier, inventory, timing, screen, spending and gameplay checks. It hands the gameplay
 * part to IsGameplayTriggerRequirementMet. Several of these checks read shared singleton state,
 * and one writes the promotion tier stored in PromotionHistory.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Selrolor.FenvaLin;
using Selrolor.Playlive.Entities;
using System.Security.Cryptography;
using Vectrosity;
using TdF.Player;
using Selrolor.TdF;

#region Promotions

/// <summary>
/// One rank bracket of a jersey prize. HighThreshold is the best (numerically smallest) rank in the
/// bracket and LowThreshold the worst, so HighThreshold 1 with LowThreshold 3 covers ranks 1 to 3,
/// as the lookups in MultiEventStaticData test it.
/// </summary>
public class PrizeReward
{
    /// <summary>
    /// The argument order is low (worst-rank) threshold first, then high threshold.
    /// </summary>
    public PrizeReward(int _lowThreshold, int _highThreshold, ItemsCollection _reward, int _bikeRewardsCountOverride, int _rewardMultiplierByXPLevel)
    {
        HighThreshold = _highThreshold;
        LowThreshold = _lowThreshold;
        reward = _reward;
        bikeRewardsCountOverride = _bikeRewardsCountOverride;
        rewardMultiplierByXPLevel = _rewardMultiplierByXPLevel;
    }

    public int HighThreshold { get; private set; }
    public int LowThreshold { get; private set; }
    /// <summary>
    /// The jersey lookups use only the item keys of this collection; the amounts they hand out come
    /// from rewardMultiplierByXPLevel.
    /// </summary>
    public ItemsCollection reward;
    public int bikeRewardsCountOverride;
    /// <summary>
    /// Amount per player level; the lookups give multiplier times PlayerStateData.Level of each
    /// item, so 5 at level 12 gives 60.
    /// </summary>
    public int rewardMultiplierByXPLevel;
}

/// <summary>
/// Configuration of one multiplayer event, with prize brackets for the yellow, green and polka-dot
/// rankings.
/// </summary>
public class MultiEventStaticData
{
    public string EventID;
    public CompetitionType Type;

    public string EventName;
    public string EventNameShort;
    public int StaminaCost;
    public int MatchmakingSystemId;
    public int WeatherId;
    public WeatherConfigStaticData WeatherConfigReference;
    public long StageEtapeId;
    public string StageImage;

    /// <summary>
    /// Alias that always returns MaxStageParticipations.
    /// </summary>
    public int MaxtotalParticipations { get { return MaxStageParticipations; } }
    public int MaxStageParticipations;
    public DateTime StartTime;
    public DateTime EndTime;
    public ParticipationReward[] ParticipationRewards;

    public PrizeReward[] YellowJerseyRewards;
    public PrizeReward[] GreenJerseyRewards;
    public PrizeReward[] PolkaDotJerseyRewards;

    /// <summary>
    /// Walks the brackets in array order and answers from the first one whose range holds the rank,
    /// so overlapping brackets resolve to the earlier entry. Each key of that bracket gets
    /// multiplier times player level, cast to uint, in a new collection, and the bracket itself is
    /// left untouched. Returns null when no bracket matches, e.g. rank 12 against brackets 1–3 and
    /// 4–10.
    /// </summary>
    public static ItemsCollection GetJerseyRewardForRank(int rank, PrizeReward[] rewards)
    {
        foreach (PrizeReward r in rewards)
        {
            if (rank <= r.LowThreshold && rank >= r.HighThreshold)
            {
                var reward = new ItemsCollection();
                foreach(var item in r.reward)
                {
                    // The stored amount for the key is not read; multiplier 5 at level 12 adds 60
                    // of this key.
                    reward.Add(item.Key, (uint)(r.rewardMultiplierByXPLevel * Singleton<GameDataManager>.Instance.PlayerStateData.Level));
                }
                return reward;
            }
        }
        return null;
    }

    public ItemsCollection GetYellowJerseyRewardForRank(int rank, TournamentType type)
    {
        // Delegates to the static lookup with the yellow brackets; a rank outside every bracket
        // gives null.
        return GetJerseyRewardForRank(rank, YellowJerseyRewards);
    }
    public ItemsCollection GetGreenJerseyRewardForRank(int rank, TournamentType type)
    {
        return GetJerseyRewardForRank(rank, GreenJerseyRewards);
    }
    public ItemsCollection GetPolkaDotJerseyRewardForRank(int rank, TournamentType type)
    {
        return GetJerseyRewardForRank(rank, PolkaDotJerseyRewards);
    }

    /// <summary>
    /// Uses the same bracket search as GetJerseyRewardForRank, but returns the PrizeReward itself
    /// after replacing its reward with the level-scaled collection. The entry in the array is
    /// changed in place, so later reads of it, including GetJerseyRewardForRank, see the scaled
    /// collection. Only keys are read, so a repeat call gives the same amounts for the current
    /// level.
    /// </summary>
    public static PrizeReward GetJerseyRewardDataForRank(int rank, PrizeReward[] rewards)
    {
        foreach (PrizeReward r in rewards)
        {
            if (rank <= r.LowThreshold && rank >= r.HighThreshold)
            {
                var reward = new ItemsCollection();
                foreach (var item in r.reward)
                {
                    reward.Add(item.Key, (uint)(r.rewardMultiplierByXPLevel * Singleton<GameDataManager>.Instance.PlayerStateData.Level));
                }
                // Writes into the shared array entry, not into a separate object.
                r.reward = reward;
                return r;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the updated bracket, so callers get the thresholds and bike override together with
    /// the scaled items.
    /// </summary>
    public PrizeReward GetYellowJerseyRewardDataForRank(int rank, TournamentType type)
    {
        return GetJerseyRewardDataForRank(rank, YellowJerseyRewards);
    }
    public PrizeReward GetGreenJerseyRewardDataForRank(int rank, TournamentType type)
    {
        return GetJerseyRewardDataForRank(rank, GreenJerseyRewards);
    }
    public PrizeReward GetPolkaDotJerseyRewardDataForRank(int rank, TournamentType type)
    {
        return GetJerseyRewardDataForRank(rank, PolkaDotJerseyRewards);
    }
}


/// <summary>
/// Describes a multiplayer opponent with five cyclist ids and their training levels and five
/// bike-part levels; ids and part levels default to 1 and the name to "Error".
/// </summary>
public class MultiplayerPlayerStaticData
{
    public int Id = 1;
    public string Name = "Error";
    public int Cyclist1Id = 1;
    public int Cyclist2Id = 1;
    public int Cyclist3Id = 1;
    public int Cyclist4Id = 1;
    public int Cyclist5Id = 1;
    public int Cyclist1TrainingLevel;
    public int Cyclist2TrainingLevel;
    public int Cyclist3TrainingLevel;
    public int Cyclist4TrainingLevel;
    public int Cyclist5TrainingLevel;

    public int BikePart1UpgradeLevel = 1;
    public int BikePart2UpgradeLevel = 1;
    public int BikePart3UpgradeLevel = 1;
    public int BikePart4UpgradeLevel = 1;
    public int BikePart5UpgradeLevel = 1;

    /// <summary>
    /// -1 marks the value as not yet computed; any value of zero or more is treated as final.
    /// </summary>
    private float teamValueCache = -1;

    /// <summary>
    /// Computed once and then cached for the life of the object, so later changes to cyclist ids or
    /// training levels are not reflected. The value is the flat and mountain ease of all five
    /// cyclists plus their training flat and mountain benefits, divided by 10; stats summing 100
    /// and benefits summing 30 give 13.
    /// </summary>
    public float GetTeamValue()
    {
        if (teamValueCache < 0)
        {
            // Reset to 0 before summing so the -1 sentinel does not enter the total.
            teamValueCache = 0;
            CyclistStaticData c1 = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist1Id);
            CyclistStaticData c2 = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist2Id);
            CyclistStaticData c3 = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist3Id);
            CyclistStaticData c4 = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist4Id);
            CyclistStaticData c5 = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == Cyclist5Id);

            // All five cyclists must resolve; if any is missing, nothing is added and the result
            // stays 0.
            if (c1 != null && c2 != null && c3 != null && c4 != null && c5 != null)
            {
                teamValueCache += c1.StatFlatEase + c1.StatMountainEase;
                teamValueCache += c2.StatFlatEase + c2.StatMountainEase;
                teamValueCache += c3.StatFlatEase + c3.StatMountainEase;
                teamValueCache += c4.StatFlatEase + c4.StatMountainEase;
                teamValueCache += c5.StatFlatEase + c5.StatMountainEase;

                // Benefits depend on each card's league level and on the training level stored for
                // that slot.
                TrainingBenefits t1 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(c1.LeagueLevel, Cyclist1TrainingLevel);
                TrainingBenefits t2 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(c2.LeagueLevel, Cyclist2TrainingLevel);
                TrainingBenefits t3 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(c3.LeagueLevel, Cyclist3TrainingLevel);
                TrainingBenefits t4 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(c4.LeagueLevel, Cyclist4TrainingLevel);
                TrainingBenefits t5 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(c5.LeagueLevel, Cyclist5TrainingLevel);

                teamValueCache += t1.FlatBenefit;
                teamValueCache += t1.MountainBenefit;
                teamValueCache += t2.FlatBenefit;
                teamValueCache += t2.MountainBenefit;
                teamValueCache += t3.FlatBenefit;
                teamValueCache += t3.MountainBenefit;
                teamValueCache += t4.FlatBenefit;
                teamValueCache += t4.MountainBenefit;
                teamValueCache += t5.FlatBenefit;
                teamValueCache += t5.MountainBenefit;
            }
            else
            {
                // Reports which ids resolved. Execution then continues, so 0 is divided and cached
                // and later calls return 0 without looking up the cyclists again.
                Helpers.AssertError(false, "TournamentFakePlayerStaticData::GetTeamValue - couldnt found one or more cyclists!(" + Cyclist1Id + ((c1 != null) ? "-OK" : "-NULL") + ")(" + Cyclist2Id + ((c2 != null) ? "-OK" : "-NULL") + ")(" + Cyclist3Id + ((c3 != null) ? "-OK" : "-NULL") + ")(" + Cyclist4Id + ((c4 != null) ? "-OK" : "-NULL") + ")(" + Cyclist5Id + ((c5 != null) ? "-OK" : "-NULL") + ")");
            }

            // Runs in both branches; after a failed lookup 0 stays 0.
            teamValueCache /= 10;
        }
        return teamValueCache;
    }
}

namespace Selrolor.FenvaLin
{
	/// <summary>
	/// Holds three configured values chosen by a zero-based tier index.
	/// </summary>
	public class MultiRewardsConfig
	{
		public int Tier1;
		public int Tier2;
		public int Tier3;

        /// <summary>
        /// 0 gives Tier1, 1 gives Tier2, and every other value, including negatives and 2 or more,
        /// gives Tier3.
        /// </summary>
        public int GetTier(int tier)
        {
            if (tier == 0)
            {
                return Tier1;
            }
            else if (tier == 1)
            {
                return Tier2;
            }
            return Tier3;
        }
	}

    /// <summary>
    /// Pack-reward event configuration with lazily localized display names.
    /// </summary>
    public class PackEventStaticData : EventStaticDataWithPackRewards
	{
		public string EventName;
        public string EventNameShort;

        private String _eventNameLocalized = null;
        /// <summary>
        /// A value starting with "ID_" is treated as a localization key and resolved through
        /// LocalizationManager; anything else is shown as written. The result is cached on first
        /// read, so later changes to EventName are not picked up. EventName must be non-null on
        /// first read because StartsWith is called on it.
        /// </summary>
        public String EventNameLocalized
        {
            get
            {
                if (_eventNameLocalized != null) return _eventNameLocalized;
                if (EventName.StartsWith("ID_")) _eventNameLocalized = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(EventName);
                else _eventNameLocalized = EventName;
                return _eventNameLocalized;
            }
        }

        private String _eventNameShortLocalized = null;
        /// <summary>
        /// Uses the same lazy lookup and caching rule as EventNameLocalized, applied to
        /// EventNameShort.
        /// </summary>
        public String EventNameShortLocalized
        {
            get
            {
                if (_eventNameShortLocalized != null) return _eventNameShortLocalized;
                if (EventNameShort.StartsWith("ID_")) _eventNameShortLocalized = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(EventNameShort);
                else _eventNameShortLocalized = EventNameShort;
                return _eventNameShortLocalized;
            }
        }

        public string LogoName;
		public int AmountOfComingSoonNotifications;

		public long StageEtapeId;
        public float StageDifficultyOverrider;
        public int WeatherId;
        public WeatherConfigStaticData WeatherConfigReference;
    }

	/// <summary>
	/// Pairs a points threshold with the name of the pack granted when it is reached.
	/// </summary>
	public class PackRewardStaticData
	{
		public int PointsNeededToGetReward;
		public string RewardPackName;

        public PackRewardStaticData(int points, string packName)
        {
            PointsNeededToGetReward = points;
            RewardPackName = packName;
        }
	}

	/// <summary>
	/// One promotion offer with its tier links, timing, entry conditions, price and grants. Cyclist
	/// fields left at -1 count as unset.
	/// </summary>
	public class PromotionStaticData
	{
		public int Id;
		public bool IsActive;
		public int TierId;
		public int HigherTierId;
		public int LowerTierId;
		public int Type;
		public int Priority;
		public bool IsPossibleToBuyOnlyOnce;
		public int TimeInMinutes;
		public int RenewTimeInMinutes;
		public int RenewTimeInMinutesWhenNotBought;
		public int RenewTimeInMinutesWhenNotBoughtTwoTimesInARow;
		/// <summary>
		/// ShouldPromotionBeStarted evaluates each trigger on its own, and one passing trigger is
		/// enough.
		/// </summary>
		public List<PromotionTriggerStaticData> PromotionTriggerStaticDataReferenceList;

        public int CyclistToGive_TrainingMinimum = -1;
        public int CyclistToGive_TrainingLevelMaster_LowerThanAvg = -1;
        public int CyclistToGive_TrainingLevelDiamond_LowerThanAvg = -1;
        public int CyclistToGive_TrainingLevelPlatinum_LowerThanAvg = -1;
        public int CyclistToGive_TrainingLevelGold_LowerThanAvg = -1;
        public int CyclistToGive_TrainingLevelSilver_LowerThanAvg = -1;
        public int CyclistToGive_TrainingLevelMin = -1;
        public int CyclistToGive_TrainingLevelMax = -1;
        public int CyclistToGive_RarityDeciderForMaster = -1;            
        public int CyclistToGive_RarityDeciderForDiamond = -1;            
        public int CyclistToGive_RarityDeciderForPlatinum = -1;            
        public int CyclistToGive_RarityDeciderForGold = -1;
        public int CyclistToGive_ForcedRarity = -1;
        public int CyclistToGive_ForcedType = -1;

        /// <summary>
        /// Each rider condition pairs a training level with a required count; a pair is disabled
        /// when either value is zero or less.
        /// </summary>
        public int ConditionMasterRiderLevel;
		public int ConditionMasterRiderLevelAmount;
		public int ConditionDiamondRiderLevel;
		public int ConditionDiamondRiderLevelAmount;
		public int ConditionPlatinumRiderLevel;
		public int ConditionPlatinumRiderLevelAmount;
		public int ConditionGoldRiderLevel;
		public int ConditionGoldRiderLevelAmount;
		public int ConditionSilverRiderLevel;
		public int ConditionSilverRiderLevelAmount;
		/// <summary>
		/// These amount conditions are disabled at zero or less; otherwise the player must hold
		/// strictly more than the value.
		/// </summary>
		public int ConditionBikePartsAmount;
		public int ConditionBoostersAmount;
		public int ConditionSpinTokensAmount;
		public int ConditionSoftCurrencyAmount;
		public int ConditionHardCurrencyAmount;
		public int ConditionStaminaAmount;
		public string TitleLocalizationId;
		public string PopupTextLocalizationId;
		public List<string> PopupTextLocalizationIdsList;
		public string ShopTextLocalizationId;
		public string PriceIAPDefault;
		public List<string> PriceIAPsDefaultList;
		public int PriceQuantity;
		public string PriceItemType;
        public int SoftCurrencyToGive;
        public int HardCurrencyToGive;
        public int StaminaToGive;
        public int BikePartsAmountToGive;
        public int BoostersAmountToGive;
        public int SpinTokensAmountToGive;
        public string PackNameToGive;

        public int AdditionalSoftCurrencyToGive;
        public int AdditionalHardCurrencyToGive;
        public int AdditionalStaminaToGive;
        public int AdditionalBikePartsAmountToGive;
        public int AdditionalBoostersAmountToGive;
        public int AdditionalSpinTokensAmountToGive;

        /// <summary>
        /// True when any rarity decider or training field tested here is zero or more. ForcedRarity
        /// and ForcedType are not part of the test, so setting only those leaves this false.
        /// </summary>
        public bool ShouldGiveCyclist
        {
            get
            {
                return CyclistToGive_RarityDeciderForMaster >= 0 || CyclistToGive_RarityDeciderForDiamond >= 0 || CyclistToGive_RarityDeciderForPlatinum >= 0 || CyclistToGive_RarityDeciderForGold >= 0 || CyclistToGive_TrainingMinimum >= 0 || CyclistToGive_TrainingLevelMaster_LowerThanAvg >= 0 || CyclistToGive_TrainingLevelDiamond_LowerThanAvg >= 0 || CyclistToGive_TrainingLevelPlatinum_LowerThanAvg >= 0 || CyclistToGive_TrainingLevelGold_LowerThanAvg >= 0 || CyclistToGive_TrainingLevelSilver_LowerThanAvg >= 0 || CyclistToGive_TrainingLevelMin >= 0 || CyclistToGive_TrainingLevelMax >= 0;
            }
        }

        /// <summary>
        /// Requires a name longer than one character; null, empty and one-character names mean no
        /// pack.
        /// </summary>
        public bool ShouldGivePack
        {
            get
            {
                return PackNameToGive != null && PackNameToGive.Length > 1;
            }
        }

        /// <summary>
        /// Tries each trigger in list order and returns true on the first one that clears every
        /// nested check. Returns false for an inactive promotion, a null trigger list, or when no
        /// trigger passes. The debug flag only bypasses the days-not-played, when-to-show, gameplay
        /// and screen-name checks; tier, inventory, timing, renewal and spending checks still
        /// apply. Evaluating a trigger can reset the stored promotion tier even when the method
        /// then returns false.
        /// </summary>
        public static bool ShouldPromotionBeStarted(PromotionStaticData staticData, string exitingScreenName, PromotionWhenToStart whatHapended, DateTime lastTimeThisPromotionEnded, bool playedCareer, bool debug)
        {
            if (staticData.IsActive && staticData.PromotionTriggerStaticDataReferenceList != null)
            {
                PlayerStateData playerStateData = Singleton<GameDataManager>.Instance.PlayerStateData;

                for (int l = 0; l < staticData.PromotionTriggerStaticDataReferenceList.Count; l++)
                {
                    var triggerData = staticData.PromotionTriggerStaticDataReferenceList[l];

                    // Depends only on the promotion type, so every trigger gets the same value;
                    // both the tier reset and the trigger cool-down use it.
                    DateTime lastTimeEndedOfTheSamePromotionType = Singleton<GameDataManager>.Instance.PromotionHistory.GetLastPromotionDateForTimeRequirement(staticData.Type);

                    // Once the configured number of days has passed since any promotion of this
                    // type ended, the player's tier for the type is reset. The new tier is the
                    // lowest TierId among active tiered promotions of the same type, or the
                    // profile fallback when there are none.
                    if (triggerData.BackToPromotionsLoopAfterDays > 0)
                    {
                        if (lastTimeEndedOfTheSamePromotionType + new TimeSpan(triggerData.BackToPromotionsLoopAfterDays, 0, 0, 0, 0) < ServerTime.Now)
                        {
                            int tier = Singleton<PlayerProfile>.Instance.GetPlayerPromotionTierFallBackValue();
                            List<PromotionStaticData> staticDatasOfSameType = Singleton<GameDataManager>.Instance.PromotionsStaticDataList.FindAll(p => p.IsActive && p.TierId > 0 && p.Type == staticData.Type);
                            if (staticDatasOfSameType != null && staticDatasOfSameType.Count > 0)
                            {
                                tier = staticDatasOfSameType.OrderBy(p => p.TierId).ToList()[0].TierId;
                            }
                            Singleton<GameDataManager>.Instance.PromotionHistory.SetPlayerPromoTier(staticData.Type, tier);
                        }
                    }

                    // Read after the possible reset, so a reset tier already applies to this
                    // check.
                    int playerCurrentTier = Singleton<GameDataManager>.Instance.PromotionHistory.GetPlayerPromoTier(staticData.Type);

                    // A negative TierId makes the promotion available at any tier.
                    if (staticData.TierId < 0 || staticData.TierId == playerCurrentTier)
                    {
                        // A rider check passes when it is disabled or when the player has at least
                        // the required number of cyclists at that level in the category; level 5
                        // with amount 2 needs two or more such cyclists.
                        if ((staticData.ConditionMasterRiderLevel <= 0 || staticData.ConditionMasterRiderLevelAmount <= 0) || staticData.ConditionMasterRiderLevelAmount <= Singleton<TrainingManager>.Instance.FindAmountOfCyclistsWithTrainingLevel(LeagueCategory.MASTER, staticData.ConditionMasterRiderLevel))
                        {
                            if ((staticData.ConditionDiamondRiderLevel <= 0 || staticData.ConditionDiamondRiderLevelAmount <= 0) || staticData.ConditionDiamondRiderLevelAmount <= Singleton<TrainingManager>.Instance.FindAmountOfCyclistsWithTrainingLevel(LeagueCategory.DIAMOND, staticData.ConditionDiamondRiderLevel))
                            {
                                if ((staticData.ConditionPlatinumRiderLevel <= 0 || staticData.ConditionPlatinumRiderLevelAmount <= 0) || staticData.ConditionPlatinumRiderLevelAmount <= Singleton<TrainingManager>.Instance.FindAmountOfCyclistsWithTrainingLevel(LeagueCategory.PLATINUM, staticData.ConditionPlatinumRiderLevel))
                                {
                                    if ((staticData.ConditionGoldRiderLevel <= 0 || staticData.ConditionGoldRiderLevelAmount <= 0) || staticData.ConditionGoldRiderLevelAmount <= Singleton<TrainingManager>.Instance.FindAmountOfCyclistsWithTrainingLevel(LeagueCategory.GOLD, staticData.ConditionGoldRiderLevel))
                                    {
                                        if ((staticData.ConditionSilverRiderLevel <= 0 || staticData.ConditionSilverRiderLevelAmount <= 0) || staticData.ConditionSilverRiderLevelAmount <= Singleton<TrainingManager>.Instance.FindAmountOfCyclistsWithTrainingLevel(LeagueCategory.SILVER, staticData.ConditionSilverRiderLevel))
                                        {
                                            // Unlike the rider counts, these compare strictly:
                                            // ConditionBikePartsAmount 10 needs 11 or more parts.
                                            if ((staticData.ConditionBikePartsAmount <= 0) || staticData.ConditionBikePartsAmount < Singleton<BikeManager>.Instance.GetTotalAmountOfBikeParts())
                                            {
                                                if ((staticData.ConditionBoostersAmount <= 0) || staticData.ConditionBoostersAmount < Singleton<BoostersManager>.Instance.GetTotalAmountOfBoosters())
                                                {
                                                    if ((staticData.ConditionSpinTokensAmount <= 0) || staticData.ConditionSpinTokensAmount < Singleton<PlayerInventory>.Instance.GetAmountOfItemsPlayerHas("SPIN_TOKEN"))
                                                    {
                                                        if ((staticData.ConditionSoftCurrencyAmount <= 0) || staticData.ConditionSoftCurrencyAmount < Singleton<PlayerInventory>.Instance.SoftCurrencyAmount)
                                                        {
                                                            if ((staticData.ConditionHardCurrencyAmount <= 0) || staticData.ConditionHardCurrencyAmount < Singleton<PlayerInventory>.Instance.HardCurrencyAmount)
                                                            {
                                                                if ((staticData.ConditionStaminaAmount <= 0) || staticData.ConditionStaminaAmount < Singleton<GameDataManager>.Instance.PlayerStateData.TourTickets)
                                                                {
                                                                    // A cool-down of 0 skips this check; otherwise the
                                                                    // last promotion of this type must have ended more
                                                                    // than that many minutes before server time.
                                                                    if (triggerData.RequirementOfTimeNotTriggeredBeforeInMin == 0 || lastTimeEndedOfTheSamePromotionType + new TimeSpan(0, triggerData.RequirementOfTimeNotTriggeredBeforeInMin, 0) < ServerTime.Now)
                                                                    {
                                                                        // Only one ongoing promotion per type is allowed, so
                                                                        // a running one blocks this start.
                                                                        var promotion = playerStateData.CurrentPlayerPromotions.Find(p => p.StaticData != null && p.StaticData.Type == staticData.Type && p.PromotionStillOngoing());
                                                                        if (promotion == null)
                                                                        {
                                                                            // A DaysNotPlayed of -1 passes whatever the
                                                                            // configured requirement is.
                                                                            if (debug || playerStateData.DaysNotPlayed == -1 || playerStateData.DaysNotPlayed >= triggerData.HowManyDaysNotPlayedToTriggerPromotion)
                                                                            {                                                                                
                                                                                // Besides an exact match, a trigger set to
                                                                                // launch-or-after-gameplay accepts both GAME_LAUNCH
                                                                                // and AFTER_GAMEPLAY events.
                                                                                if (debug || whatHapended == triggerData.WhenToShowTypeValue ||  (whatHapended == PromotionWhenToStart.AFTER_GAMEPLAY && triggerData.WhenToShowTypeValue == PromotionWhenToStart.ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY) || (whatHapended == PromotionWhenToStart.GAME_LAUNCH && triggerData.WhenToShowTypeValue == PromotionWhenToStart.ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY))
                                                                                {
                                                                                    // The debug flag is passed through, so in debug this
                                                                                    // check passes as well.
                                                                                    if (IsGameplayTriggerRequirementMet(new PromotionStaticData { PromotionTriggerStaticDataReferenceList = new List<PromotionTriggerStaticData> { triggerData } }, playedCareer, debug))
                                                                                    {
                                                                                        // Only SCREEN_EXIT events need a matching screen
                                                                                        // name; other event kinds pass here.
                                                                                        if (debug || whatHapended != PromotionWhenToStart.SCREEN_EXIT || (whatHapended == PromotionWhenToStart.SCREEN_EXIT && triggerData.WhenToShowScreenName != null && triggerData.WhenToShowScreenName.Equals(exitingScreenName)))
                                                                                        {
                                                                                            int timesNotBought = Singleton<GameDataManager>.Instance.PromotionHistory.AmountOfTimePromotionNotBought(staticData.Type);
                                                                                            // The renewal wait depends on refusals: two or more
                                                                                            // unbought in a row use the two-in-a-row setting,
                                                                                            // one uses the not-bought setting, and none uses
                                                                                            // RenewTimeInMinutes. With one refusal and a
                                                                                            // 60-minute setting, the promotion must have ended
                                                                                            // more than 60 minutes ago.
                                                                                            int waitXMinsBeforeThisSameI = (timesNotBought >= 2) ? staticData.RenewTimeInMinutesWhenNotBoughtTwoTimesInARow : ((timesNotBought >= 1) ? staticData.RenewTimeInMinutesWhenNotBought : staticData.RenewTimeInMinutes);

                                                                                            if (lastTimeThisPromotionEnded + new TimeSpan(0, waitXMinsBeforeThisSameI, 0) < ServerTime.Now)
                                                                                            {
                                                                                                // When both spend requirements are 0, the trigger
                                                                                                // passes only for players with no money spent and no
                                                                                                // purchases. Otherwise either requirement is enough:
                                                                                                // 10 dollars or 3 purchases passes a player with 12
                                                                                                // dollars and 1 purchase. If only one requirement is
                                                                                                // 0, that comparison holds for any non-negative
                                                                                                // total.
                                                                                                if (triggerData.AmountOfUSDollarsSpentRequired == 0 && triggerData.AmountOfIAPMadeRequired == 0)
                                                                                                {
                                                                                                    if (playerStateData.totalMoneySpentOnIAPs == 0 && playerStateData.InAppPurchasesMade == 0)
                                                                                                    {
                                                                                                        return true;
                                                                                                    }
                                                                                                }
                                                                                                else if (triggerData.AmountOfUSDollarsSpentRequired <= playerStateData.totalMoneySpentOnIAPs || triggerData.AmountOfIAPMadeRequired <= playerStateData.InAppPurchasesMade)
                                                                                                {
                                                                                                    return true;
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as any trigger in the list passes. ShouldPromotionBeStarted passes
        /// a list holding only the trigger it is currently iterating, so each trigger is checked
        /// on its own.
        /// </summary>
        private static bool IsGameplayTriggerRequirementMet(PromotionStaticData staticData, bool playedCareer, bool debug)
        {
            // In debug every trigger passes without its fields being read.
            if (debug) return true;

            if (staticData.PromotionTriggerStaticDataReferenceList != null)
            {
                for (int l = 0; l < staticData.PromotionTriggerStaticDataReferenceList.Count; l++)
                {
                    var triggerData = staticData.PromotionTriggerStaticDataReferenceList[l];

                    // A paywall list counts as unset when it is null, empty, or has no entry above
                    // 0.
                    bool ignorePaywallTrigger = triggerData.PaywallReached_ListOfCompetitions == null || !(triggerData.PaywallReached_ListOfCompetitions.Count > 0);
                    if (triggerData.PaywallReached_ListOfCompetitions != null)
                    {
                        bool wasNotInitialized = true;
                        for (int k = 0; k < triggerData.PaywallReached_ListOfCompetitions.Count; k++)
                        {
                            if (triggerData.PaywallReached_ListOfCompetitions[k] > 0)
                            {
                                wasNotInitialized = false;
                                break;
                            }
                        }
                        if (wasNotInitialized) ignorePaywallTrigger = true;
                    }
                    // The first-season ignore list is judged the same way; this flag is read only
                    // by the no-condition shortcut below.
                    bool ignoreGameplayCareerTrigger = triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason == null || !(triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason.Count > 0);
                    if (triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason != null)
                    {
                        bool wasNotInitialized = true;
                        for (int k = 0; k < triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason.Count; k++)
                        {
                            if (triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason[k] > 0)
                            {
                                wasNotInitialized = false;
                                break;
                            }
                        }
                        if (wasNotInitialized) ignoreGameplayCareerTrigger = true;
                    }

                    // A trigger with no paywall and no streak conditions passes at once.
                    if (ignorePaywallTrigger && triggerData.PaywallReached_AfterWhichStageToTrigger == -1 && triggerData.PaywallReached_TriggerAfterLose == -1 && ignoreGameplayCareerTrigger && triggerData.Gameplay_AmountOfStagesLostInARow == -1 && triggerData.Gameplay_AmountOfStagesWonInARow == -1)
                    {
                        return true;
                    }

                    // Paywall checks apply only after career play, and only when the selected
                    // competition is in the paywall list. Reaching the configured stage passes,
                    // and so does losing the last stage when TriggerAfterLose is 1.
                    if (playedCareer)
                    {
                        CompetitionStateData currentCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

                        if (currentCompetition != null && triggerData.PaywallReached_ListOfCompetitions != null && triggerData.PaywallReached_ListOfCompetitions.Contains(currentCompetition.StaticData.CompetitionId))
                        {
                            if (triggerData.PaywallReached_AfterWhichStageToTrigger >= 0 && currentCompetition.CurrentEtapeNumber >= triggerData.PaywallReached_AfterWhichStageToTrigger)
                            {
                                return true;
                            }

                            if (triggerData.PaywallReached_TriggerAfterLose == 1 && !currentCompetition.PlayerWonLastStage)
                            {
                                return true;
                            }
                        }
                    }

                    // Decides whether the streak counts are checked. Outside career play they
                    // always are. In career play they are checked from season 2 on, when there is
                    // no ignore list, or in season 1 when the current competition is not in the
                    // ignore list.
                    bool shouldCheckThisTrigger = false;

                    if (playedCareer)
                    {
                        int seasonNumber = Singleton<PlayerProfile>.Instance.GetSeasonNumber();
                        if (seasonNumber > 1 || triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason == null || triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason.Count <= 0)
                        {
                            shouldCheckThisTrigger = true;
                        }

                        CompetitionStateData currentCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

                        if (seasonNumber <= 1 && currentCompetition != null)
                        {
                            if (triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason != null && !triggerData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason.Contains(currentCompetition.StaticData.CompetitionId))
                            {
                                shouldCheckThisTrigger = true;
                            }
                        }
                    }
                    else
                    {
                        shouldCheckThisTrigger = true;
                    }

                    if(shouldCheckThisTrigger)
                    {
                        // The sign carries the streak direction: negative for losses, positive for
                        // wins. -3 with a lost-in-a-row threshold of 3 passes, 0 matches neither
                        // branch, and a -1 threshold disables that direction.
                        int gameplaysInARow = Singleton<GameDataManager>.Instance.PlayerStateData.GameplaysInARow;
                        if (gameplaysInARow < 0 && triggerData.Gameplay_AmountOfStagesLostInARow >= 0)
                        {
                            if(Mathf.Abs(gameplaysInARow) >= triggerData.Gameplay_AmountOfStagesLostInARow)
                            {
                                return true;
                            }
                        }
                        else if (gameplaysInARow > 0 && triggerData.Gameplay_AmountOfStagesWonInARow >= 0)
                        {
                            if (Mathf.Abs(gameplaysInARow) >= triggerData.Gameplay_AmountOfStagesWonInARow)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached when no trigger passed.
            return false;
        }
    }

    /// <summary>
    /// Trigger conditions for one promotion; integer fields that default to -1 are disabled until
    /// set to 0 or more.
    /// </summary>
    public class PromotionTriggerStaticData
    {
        /// <summary>
        /// Maps the stored int to the enum; 1 and any unlisted value fall back to GAME_LAUNCH.
        /// </summary>
        public PromotionWhenToStart WhenToShowTypeValue
        {
            get
            {
                switch (WhenToShow)
                {
                    case 0: return PromotionWhenToStart.SCREEN_EXIT;
                    case 2: return PromotionWhenToStart.AFTER_GAMEPLAY;
                    case 3: return PromotionWhenToStart.ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY;
                    case 4: return PromotionWhenToStart.AFTER_PURCHASE;
                    case 5: return PromotionWhenToStart.ON_TUTORIAL_END;
                    case 1:
                    default: return PromotionWhenToStart.GAME_LAUNCH;
                }
            }
        }

		public int TriggerId;
		/// <summary>
		/// ShouldPromotionBeStarted reads the two spending requirements together: both 0 means
		/// non-payers only, otherwise meeting either one is enough.
		/// </summary>
		public int AmountOfUSDollarsSpentRequired;
		public int AmountOfIAPMadeRequired;
		/// <summary>
		/// Compared with PlayerStateData.DaysNotPlayed; a player value of -1 always passes.
		/// </summary>
		public int HowManyDaysNotPlayedToTriggerPromotion;
		/// <summary>
		/// Zero or less disables the tier reset that runs before tier matching.
		/// </summary>
		public int BackToPromotionsLoopAfterDays;

		public int PaywallReached_AfterWhichStageToTrigger = -1;
		/// <summary>
		/// Only the value 1 has an effect; it makes a lost last stage in a paywall competition
		/// pass.
		/// </summary>
		public int PaywallReached_TriggerAfterLose = -1;
		public int Gameplay_AmountOfStagesLostInARow = -1;
        public int Gameplay_AmountOfStagesWonInARow = -1;
		/// <summary>
		/// Competition ids matched against the selected career competition for the paywall checks.
		/// </summary>
		public List<int> PaywallReached_ListOfCompetitions;
		public List<int> Gameplay_ListOfCompetitionsToIgnoreFirstSeason;
        /// <summary>
        /// Minutes since any promotion of the same type last ended; 0 disables the check.
        /// </summary>
        public int RequirementOfTimeNotTriggeredBeforeInMin;
        // 0 screen exit
        // 2 after gameplay
        public int WhenToShow;
		/// <summary>
		/// Compared for equality with the exiting screen name, for SCREEN_EXIT triggers only.
		/// </summary>
		public string WhenToShowScreenName;
	}


    #endregion

    #region remotecfg

    /// <summary>
    /// Rate-app display rule; the constructor assigns its parameters to the fields in order.
    /// </summary>
    public class RateAppConditionStaticData
    {
        public RateAppConditionStaticData(RateAppConditionType _type, int _conditionValue, int _timeOfSame, int _timeOfAny, int _startSession, int _blockSession)
        {
            ConditionType = _type;
            ConditionValue = _conditionValue;
            TimeInMinutesToNotShowAgain = _timeOfSame;
            TimeInMinutesToNotShowAgainAnything = _timeOfAny;
            ShowRateAppAfterThisAmountOfSessions = _startSession;
            BlockForAmountOfSessionIfNotLiked = _blockSession;
        }

        public RateAppConditionType ConditionType;
        public int ConditionValue;
        public int TimeInMinutesToNotShowAgain;
        public int TimeInMinutesToNotShowAgainAnything;
        public int ShowRateAppAfterThisAmountOfSessions;
        public int BlockForAmountOfSessionIfNotLiked;
    }

    /// <summary>
    /// Soft and hard currency, bike parts and XP amounts for one reward entry identified by Id.
    /// </summary>
    public class RewardsConfigStaticData
    {
        public int Id;
        public int SoftAmount;
        public int HardAmount;
        public int BikePartsAmount;
        public int XPAmount;
    }
    #endregion
}
