/*
 * Turns one row of daily-reward configuration, given as a string-keyed dictionary, into typed
 * reward amounts, and builds item collections from them. The constructor parses every field once.
 * GenerateCurrency and GenerateBikeParts package the base reward. ClaimExtraReward looks up the
 * current day's extra reward through the service locator and pushes it into the player inventory.
 * An integer extra-reward index runs through the class: 0 is hard currency, 1 soft currency, 2 to
 * 6 bike part kinds and 7 to 9 boosters. The amount, label, analytics and classification methods
 * must all agree on that numbering.
 */
using UnityEngine;
using Selrolor.Playlive.Entities;
using System;
using System.Collections.Generic;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;

public class DailyRewardData
{
    /// <summary>
    /// These are the dictionary keys the constructor reads; every key except the pack key must be
    /// present in each row.
    /// </summary>
    private const string DAY_IN_ROW_FIELD_NAME = "day";
    private const string XP_REQUIRED_FIELD_NAME = "req_xp";
    private const string SOFT_CURRENCY_REWARD_FIELD_NAME = "soft";
    private const string HARD_CURRENCY_REWARD_FIELD_NAME = "hard";
    private const string BIKE_PARTS_REWARD_FIELD_NAME = "bp";
    private const string PACK_REWARD_FIELD_NAME = "pack";
    private const string EXTRA_REWARD_HARD_FIELD_NAME = "er_hard";
    private const string EXTRA_REWARD_SOFT_FIELD_NAME = "er_soft";
    private const string EXTRA_REWARD_BP_FRAMES_FIELD_NAME = "er_b_f";
    private const string EXTRA_REWARD_BP_HANDLEBARS_FIELD_NAME = "er_b_h";
    private const string EXTRA_REWARD_BP_CRANKSETS_FIELD_NAME = "er_b_c";
    private const string EXTRA_REWARD_BP_DERAILLEURS_FIELD_NAME = "er_b_d";
    private const string EXTRA_REWARD_BP_WHEELS_FIELD_NAME = "er_b_w";
    private const string EXTRA_REWARD_BOOSTER1_FIELD_NAME = "er_booster1";
    private const string EXTRA_REWARD_BOOSTER2_FIELD_NAME = "er_booster2";
    private const string EXTRA_REWARD_BOOSTER3_FIELD_NAME = "er_booster3";
    private const string EXTRA_REWARD_SLOT1_FIELD_NAME = "slot1";
    private const string EXTRA_REWARD_SLOT2_FIELD_NAME = "slot2";
    private const string EXTRA_REWARD_SLOT3_FIELD_NAME = "slot3";


    public int XpRequired { get; private set; }
    public int DayInRow { get; private set; }

    /// <summary>
    /// isCurrency, isBikeParts and isPack are not read from the row; the constructor derives them
    /// from the amounts and pack name.
    /// </summary>
    public bool isCurrency { get; private set; }
    public int softCurrency { get; private set; }
    public int hardCurrency { get; private set; }

    public bool isBikeParts { get; private set; }
    public int bikePartsAmount { get; private set;}

    public bool isPack { get; private set; }
    public string packName { get; private set; }

    /// <summary>
    /// These hold one extra amount per extra-reward index from 0 to 9, in field order, and
    /// GetExtraRewardAmount returns them by that index.
    /// </summary>
    public int ExtraHardCurrencyToSelect;
    public int ExtraSoftCurrencyToSelect;

    public int ExtraBikeFramesToSelect;
    public int ExtraBikeHandlebarsToSelect;
    public int ExtraBikeCranksetsToSelect;
    public int ExtraBikeDerailleursToSelect;
    public int ExtraBikeWheelsToSelect;

    public int ExtraBooster1ToSelect;
    public int ExtraBooster2ToSelect;
    public int ExtraBooster3ToSelect;

    /// <summary>
    /// These are integer arrays parsed from the slot1, slot2 and slot3 columns by
    /// Helpers.ParseStringToIntArray.
    /// </summary>
    public int[] Slot1Probabilities;
    public int[] Slot2Probabilities;
    public int[] Slot3Probabilities;

    public DailyRewardData(Dictionary<string, object> entry)
    {
        // Every key except pack is indexed directly, so a missing key throws KeyNotFoundException
        // and non-integer text throws FormatException. ToString lets a value arrive either as a
        // number or as a string.
        this.XpRequired = int.Parse(entry[XP_REQUIRED_FIELD_NAME].ToString());
        this.DayInRow = int.Parse(entry[DAY_IN_ROW_FIELD_NAME].ToString());

        softCurrency = int.Parse(entry[SOFT_CURRENCY_REWARD_FIELD_NAME].ToString());
        hardCurrency = int.Parse(entry[HARD_CURRENCY_REWARD_FIELD_NAME].ToString());
        // This is true when either amount is positive: soft 0 and hard 50 gives true, while both 0
        // gives false.
        isCurrency = (softCurrency > 0 || hardCurrency > 0);

        bikePartsAmount = int.Parse(entry[BIKE_PARTS_REWARD_FIELD_NAME].ToString());
        isBikeParts = (bikePartsAmount > 0);


        // pack is the only optional key; when it is absent, packName is an empty string and isPack
        // is false.
        packName = entry.ContainsKey(PACK_REWARD_FIELD_NAME) ? entry[PACK_REWARD_FIELD_NAME].ToString() : string.Empty;
        isPack = !string.IsNullOrEmpty(packName);

        ExtraHardCurrencyToSelect = int.Parse(entry[EXTRA_REWARD_HARD_FIELD_NAME].ToString());
        ExtraSoftCurrencyToSelect = int.Parse(entry[EXTRA_REWARD_SOFT_FIELD_NAME].ToString());

        ExtraBikeFramesToSelect = int.Parse(entry[EXTRA_REWARD_BP_FRAMES_FIELD_NAME].ToString());
        ExtraBikeHandlebarsToSelect = int.Parse(entry[EXTRA_REWARD_BP_HANDLEBARS_FIELD_NAME].ToString());
        ExtraBikeCranksetsToSelect = int.Parse(entry[EXTRA_REWARD_BP_CRANKSETS_FIELD_NAME].ToString());
        ExtraBikeDerailleursToSelect = int.Parse(entry[EXTRA_REWARD_BP_DERAILLEURS_FIELD_NAME].ToString());
        ExtraBikeWheelsToSelect = int.Parse(entry[EXTRA_REWARD_BP_WHEELS_FIELD_NAME].ToString());

        ExtraBooster1ToSelect = int.Parse(entry[EXTRA_REWARD_BOOSTER1_FIELD_NAME].ToString());
        ExtraBooster2ToSelect = int.Parse(entry[EXTRA_REWARD_BOOSTER2_FIELD_NAME].ToString());
        ExtraBooster3ToSelect = int.Parse(entry[EXTRA_REWARD_BOOSTER3_FIELD_NAME].ToString());

        Slot1Probabilities = Helpers.ParseStringToIntArray(entry[EXTRA_REWARD_SLOT1_FIELD_NAME].ToString());
        Slot2Probabilities = Helpers.ParseStringToIntArray(entry[EXTRA_REWARD_SLOT2_FIELD_NAME].ToString());
        Slot3Probabilities = Helpers.ParseStringToIntArray(entry[EXTRA_REWARD_SLOT3_FIELD_NAME].ToString());
    }

    public Selrolor.Playlive.Entities.ItemsCollection GenerateCurrency()
    {
        var items = new Selrolor.Playlive.Entities.ItemsCollection();
        // Both keys are added even when an amount is 0, and each amount is cast to uint.
        items.Add("C_SOFT", (uint)softCurrency);
        items.Add("C_HARD", (uint)hardCurrency);
        return items;
    }

    public Selrolor.Playlive.Entities.ItemsCollection GenerateBikeParts()
    {
        List<BikePartItemReward> bikeParts = BikeManager.RandomizeBikePartRewards(bikePartsAmount, 1, false);
        var items = new Selrolor.Playlive.Entities.ItemsCollection();
        for (int i = 0; i < bikeParts.Count; i++)
        {
            // Only rewards with a positive Quantity are copied, each keyed by its item label.
            if (bikeParts[i].Quantity > 0)
            {
                items.Add(bikeParts[i].Item.label, (uint)bikeParts[i].Quantity);
            }
        }
        return items;
    }

    public Selrolor.Playlive.Entities.ItemsCollection GenerateExtraBikeParts(BikePartType partTypeRequired)
    {
        // This filters the same way as GenerateBikeParts, but requests a single reward restricted
        // to partTypeRequired, passing true as the third argument.
        List<BikePartItemReward> bikeParts = BikeManager.RandomizeBikePartRewards(1, 1, true, partTypeRequired);
        var items = new Selrolor.Playlive.Entities.ItemsCollection();
        for (int i = 0; i < bikeParts.Count; i++)
        {
            if (bikeParts[i].Quantity > 0)
            {
                items.Add(bikeParts[i].Item.label, (uint)bikeParts[i].Quantity);
            }
        }
        return items;
    }

    public List<BikePartItemReward> ClaimExtraReward()
    {
        // Both lookups use GetCurrentDay() - 1 as the day index, so they read the same day.
        // rewardType is the extra-reward index from 0 to 9 that picks the amount and the label
        // below.
        var extraRewardData = ServiceLocator.Instance.DailyReward.GetExtraRewardDataForDay(DailyRewardsContainer.GetCurrentDay() - 1);
        var rewardType = ServiceLocator.Instance.DailyReward.GetExtraRewardForDay(DailyRewardsContainer.GetCurrentDay() - 1);
        var amountToGive = GetExtraRewardAmount(rewardType);
        // The level matters only for bike part indices; the currency and booster cases ignore it.
        var productKey = this.GetExtraRewardItemLabel(rewardType, extraRewardData.SelectedBikePartLevel);

        // A null label (unknown index, no part at that level, or no booster of that type) or an
        // amount of 0 grants nothing and returns null.
        if (productKey != null && amountToGive > 0)
        {
            var items = new Selrolor.Playlive.Entities.ItemsCollection();
            items.Add(productKey, (uint)amountToGive);
            // The bike part list is built from the collection before AddItems is called, so it is
            // returned whatever the outcome of AddItems.
            var bikePartRewards = Helpers.GetBikePartsFromItemCollection(items);

            // The UI refresh, booster update and resource event run only in the success callback.
            // The design events below fire right after this call returns.
            PlayerInventory.Instance.AddItems(items, (success) =>
                    {
                        (ScreenManager.Instance as TDFScreenManager).topUI.refresh();
                        ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();
                        BoostersManager.Instance.OnBoosterChanged();
                        // Underscores are removed from the label for the resource name, so C_HARD
                        // becomes CHARD.
                        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, productKey.Replace("_", string.Empty) , amountToGive, "Reward", "DailyRewardExtra");
                    }, 
                    (exception) =>
                    {
                    },
                    null
            );

            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyReward:Extra:Used");
            // ExtraType and ExtraCount use the same analytics string, and ExtraCount also carries
            // amountToGive as its value.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyReward:ExtraType:" + GetExtraRewardAnalyticsString(rewardType));
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyReward:ExtraCount:" + GetExtraRewardAnalyticsString(rewardType), amountToGive);

            return bikePartRewards;
        }
        else
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("DailyReward:Extra:NotUsed");
            return null;
        }
    }

    /// <summary>
    /// Maps an extra-reward index to an inventory item label. It returns null for an index outside
    /// 0 to 9 or when no matching item exists.
    /// </summary>
    public string GetExtraRewardItemLabel(int index, int bikePartLevel)
    {
        switch (index)
        {
            case 0:
                return "C_HARD";
            case 1:
                return "C_SOFT";
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                // The index is remapped before the cast: 2 becomes BikePartType value 3, 3 becomes
                // 2, 4 becomes 0, 5 becomes 4 and 6 becomes 1. The first part whose Level equals
                // bikePartLevel supplies the name; otherwise the break reaches the final return of
                // null.
                List<BikePartItem> partList = ItemDatabase.Instance.GetBikePartList((BikePartType)(index == 2 ? 3 : index == 3 ? 2 : index == 4 ? 0 : index == 5 ? 4 : 1));
                if (partList != null && partList.Count > 0)
                {
                    BikePartItem part = partList.Find(b => b.Level == bikePartLevel);
                    if (part != null)
                        return part.ItemName;
                }
                break;
            case 7:
                // Each booster case returns the label of the first booster of one type in the
                // database list, or null if there is none.
                var booster = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == BoosterType.BOOSTER_TYPE_4_DANCER);
                return booster != null ? booster.label : null;
            case 8:
                var boost = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == BoosterType.BOOSTER_TYPE_5_SHARK);
                return boost != null ? boost.label : null;
            case 9:
                var boos = ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == BoosterType.BOOSTER_TYPE_7_FLAT_TIRE);
                return boos != null ? boos.label : null;
        }
        return null;
    }

    /// <summary>
    /// Uses the same index order as the fields. Any other index yields 0, which ClaimExtraReward
    /// treats as nothing to grant.
    /// </summary>
    public int GetExtraRewardAmount(int index)
    {
        switch (index)
        {
            case 0:
                return ExtraHardCurrencyToSelect;
            case 1:
                return ExtraSoftCurrencyToSelect;
            case 2:
                return ExtraBikeFramesToSelect;
            case 3:
                return ExtraBikeHandlebarsToSelect;
            case 4:
                return ExtraBikeCranksetsToSelect;
            case 5:
                return ExtraBikeDerailleursToSelect;
            case 6:
                return ExtraBikeWheelsToSelect;
            case 7:
                return ExtraBooster1ToSelect;
            case 8:
                return ExtraBooster2ToSelect;
            case 9:
                return ExtraBooster3ToSelect;
        }
        return 0;
    }

    public string GetExtraRewardAnalyticsString(int index)
    {
        switch (index)
        {
            case 0:
                // The two currency names have their underscores removed, giving CHARD and CSOFT,
                // the same form as the resource event names; an unknown index gives UNDEFINED.
                return "C_HARD".Replace("_", string.Empty);
            case 1:
                return "C_SOFT".Replace("_", string.Empty);
            case 2:
                return "FRAMES";
            case 3:
                return "HANDLEBARS";
            case 4:
                return "CRANKSETS";
            case 5:
                return "DERAILLEURS";
            case 6:
                return "WHEELS";
            case 7:
                return "BOOSTERDANCER";
            case 8:
                return "BOOSTERSHARK";
            case 9:
                return "BOOSTERFLATTIRE";
        }
        return "UNDEFINED";
    }

    /// <summary>
    /// This method and the two after it classify an index using the same numbering as
    /// GetExtraRewardAmount.
    /// </summary>
    public bool IsHardExtraReward(int index)
    {
        return (index == 0);
    }

    public bool IsSoftExtraReward(int index)
    {
        return (index == 1);
    }

    public bool IsBikeExtraReward(int index)
    {
        return (index == 2 || index == 3 || index == 4 || index == 5 || index == 6);
    }

    /// <summary>
    /// Converts booster indices 7, 8 and 9 to booster positions 0, 1 and 2; -1 means the index is
    /// not a booster.
    /// </summary>
    public int GetBoosterExtraRewardType(int index)
    {
        if (index == 7)
            return 0;
        else if (index == 8)
            return 1;
        else if (index == 9)
            return 2;
        return -1;
    }

    /// <summary>
    /// Checks ids 2 to 6 in ascending order across all three slots, so the lowest matching id wins:
    /// slots (6, 3, 9) match 3 before 6 and give HANDLEBAR. FRAME is also returned when no slot
    /// holds an id from 2 to 6.
    /// </summary>
    public static BikePartType GetBikePartType(int slot1RewardId, int slot2RewardId, int slot3RewardId)
    {
        if (slot1RewardId == 2 || slot2RewardId == 2 || slot3RewardId == 2)
        {
            return BikePartType.FRAME;
        }
        if (slot1RewardId == 3 || slot2RewardId == 3 || slot3RewardId == 3)
        {
            return BikePartType.HANDLEBAR;
        }
        if (slot1RewardId == 4 || slot2RewardId == 4 || slot3RewardId == 4)
        {
            return BikePartType.PEDAL;
        }
        if (slot1RewardId == 5 || slot2RewardId == 5 || slot3RewardId == 5)
        {
            return BikePartType.SHIFTER;
        }
        if (slot1RewardId == 6 || slot2RewardId == 6 || slot3RewardId == 6)
        {
            return BikePartType.WHEEL;
        }
        return BikePartType.FRAME;
    }
}
