/*
 * Turns one remote setting into a typed ads profile: the conditions that describe a player group
 * (active days, IAP value range and period, started competition and stage) and the values applied
 * to it (ad spacing after stages and reward multipliers). The constructor reads every value once
 * from the setting's content dictionary by key, and the properties are read-only afterwards.
 * AdsRewardsConfiguration is a separate plain holder of reward values with public setters and no
 * parsing.
 */
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.TdF
{
    public class AdsPlayerTypeConfiguration
    {
        /// <summary>
        /// Every key read here must be present in the content, or the dictionary indexer throws
        /// KeyNotFoundException. Convert.ToInt32 accepts any numeric type the JSON parser produced,
        /// such as long or double.
        /// </summary>
        public AdsPlayerTypeConfiguration(Playlive.Entities.Setting setting)
        {
            configurationName = setting.Label;
            Dictionary<string, object> data = setting.Content.Data as Dictionary<string, object>;
            condition_ActiveDaysPlayed = Convert.ToInt32(data[ACTIVE_DAYS_PLAYED_FIELD_NAME]);
            List<object> purchasedIAPValue = data[VALUE_OF_MADE_IAPS_FIELD_NAME] as List<object>;
            // Exactly two entries become a Vector2 with x as the first and y as the second, so [5,
            // 20] gives (5, 20). Any other length gives Vector2.zero.
            condition_PurchasedIAPsValue = purchasedIAPValue.Count == 2 ? new Vector2(Convert.ToSingle(purchasedIAPValue[0]), Convert.ToSingle(purchasedIAPValue[1])) : Vector2.zero;
            condition_PeriodOfIAPsActivity = Convert.ToInt32(data[PERIOD_OF_IAPS_ACTIVITY_FIELD_NAME]);
            condition_StartedCompetitionID = Convert.ToInt32(data[COMPETITION_ID_FIELD_NAME]);
            condition_StartedEtapeID = Convert.ToInt32(data[ETAPE_ID_FIELD_NAME]);
            spanBetweenAdsAfterDefaultStages = Convert.ToInt32(data[DEFAULT_STAGFES_ADS_FIELD_NAME]);
            spanBetweenAdsAfterShortStages = Convert.ToInt32(data[SHORT_STAGES_ADS_FIELD_NAME]);
            staminaRefillMultiplier = Convert.ToInt32(data[STAMINA_REFILL_FIELD_NAME]);
            increaseRewardMultiplier = Convert.ToInt32(data[RACE_REWARDS_FIELD_NAME]);
            speedupsUpgradeMultiplier = Convert.ToInt32(data[UPGRADE_SPEEDUPS_FIELD_NAME]);
        }

        /// <summary>
        /// Taken from the setting's label and not from its content data.
        /// </summary>
        public string configurationName { get; private set; }

        const string ACTIVE_DAYS_PLAYED_FIELD_NAME = "active_days";
        public int condition_ActiveDaysPlayed { get; private set; }

        const string VALUE_OF_MADE_IAPS_FIELD_NAME = "iap_value";
        public Vector2 condition_PurchasedIAPsValue { get; private set; }

        const string PERIOD_OF_IAPS_ACTIVITY_FIELD_NAME = "iap_period";
        public int condition_PeriodOfIAPsActivity { get; private set; }

        const string COMPETITION_ID_FIELD_NAME = "competitionId";
        public int condition_StartedCompetitionID { get; private set; }

        const string ETAPE_ID_FIELD_NAME = "etapeId";
        public int condition_StartedEtapeID { get; private set; }

        const string PLAYER_TYPE_FIELD_NAME = "player_type";

        const string DEFAULT_STAGFES_ADS_FIELD_NAME = "default_stages_ads";
        public int spanBetweenAdsAfterDefaultStages { get; private set; }

        const string SHORT_STAGES_ADS_FIELD_NAME = "short_stages_ads";
        public int spanBetweenAdsAfterShortStages { get; private set; }

        const string STAMINA_REFILL_FIELD_NAME = "stamina_refill";
        public int staminaRefillMultiplier { get; private set; }

        const string UPGRADE_SPEEDUPS_FIELD_NAME = "upgrade_speedups";
        public int speedupsUpgradeMultiplier { get; private set; }

        const string RACE_REWARDS_FIELD_NAME = "race_rewards";
        public int increaseRewardMultiplier { get; private set; }
    }

    /// <summary>
    /// Unlike the class above it reads nothing itself. Its values are set from outside through the
    /// public setters.
    /// </summary>
    public class AdsRewardsConfiguration
    {
        #region PROPERTIES

        /// <summary>
        /// Soft currency gain multiplier that comes within the ads session.
        /// </summary>
        public float softCurrencyMultiplier { get; set; }

        public int additionalBikeParts { get; set; }

        public int amountOfGameplaysBetweenRewards { get; set; }

        public int amountOfGameplaysBetweenRefill { get; set; }

        #endregion

        public AdsRewardsConfiguration() : base() { }
    }
}
