/*
 * Weather upgrade contract that parallels the staff one but is keyed by WeatherType. It covers
 * leveling data, a popup queue, static data loading, and level and effect lookups. It also covers
 * upgrade actions with success and error callbacks, claim counts, and JSON save and load.
 */
using System.Collections.Generic;
using LitJson;

namespace Selrolor.TdF
{
    using System;
	
	public interface IWeatherUpgradeService
    {
        List<WeatherLevelingData> GetLevelingDataList();
        List<WeatherLevelingData> GetUpgradePopupsQueue();
        void AddToUpgradePopupsQueue(WeatherLevelingData entry);
        void RemoveUpgradePopupsQueue(WeatherLevelingData entry);

        /// <summary>
        /// Completion is reported only through the callback argument.
        /// </summary>
        void Init(Action callback);
        void LoadLevelingStaticData(Action callback);
        void ReloadUpgrades();
        
        bool AreUpgradeRequirementsMet(WeatherLevelingData data);
        /// <summary>
        /// As the _AllowNull suffix says, results here may be null for a weather type.
        /// </summary>
        WeatherLevelingData GetData_AllowNull(WeatherType type);
        WeatherLevelStaticData GetCurrentLevelData_AllowNull(WeatherType type);
        int GetCurrentUpgradeLevel(WeatherType type);
        void Upgrade(WeatherLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false);
        void FinishUpgrade(WeatherLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false);
        /// <summary>
        /// fromSpeedUp defaults to true; naming the arguments keeps the two trailing bools from
        /// being swapped.
        /// </summary>
        void SpeedUpUpgrade(WeatherLevelingData data, Action callback, Action<Exception> errorCallback, bool fromSpeedUp = true, bool forceForTutorial = false);
        void SpeedUpAllExistingUpgrades();

        bool AnyUpgradeDone();
        bool AnyUpgradeInProgress();
        int GetOngoingUpgradesCount();
        List<WeatherLevelingData> GetOngoingUpgrades();
        int HowManyUpgradesToClaim();
        bool ToBeClaimed(WeatherLevelingData data);
        int FindLowestUpgradeLevel();
        bool IsAtMaxLevel(WeatherLevelingData data);
        void AddFakeUpgrade();

        string GetWeatherName(WeatherType type);
        /// <summary>
        /// Unlike the staff version, this takes a required staminaEffect flag as its second
        /// argument.
        /// </summary>
        float GetCurrentEffect(WeatherType type, bool staminaEffect, bool max = false, int specificLevel = -1);
        
        #region ISavedData
        string SaveToJSON();
        System.Collections.Generic.Dictionary<string, object> SaveToJSONObject();
        void LoadFromJSON(string json);
        void LoadFromJSONObject(object json);
        #endregion
    }
}
