/*
 * Staff upgrade contract covering leveling data, a popup queue, static data loading, per-type
 * level and effect lookups, and upgrade, finish and speed-up actions. It also provides claim and
 * progress counts plus JSON save and load. Init and LoadStaffLevelingStaticData report completion
 * only through their callback argument.
 */
namespace Selrolor.TdF {
	using System;
	using System.Collections.Generic;

	public interface IStaffUpgradeService
	{
		List<StaffLevelingData> GetStaffLevelingDataList();
		List<StaffLevelingData> GetUpgradePopupsQueue();
		void AddToUpgradePopupsQueue(StaffLevelingData entry);
		void RemoveUpgradePopupsQueue(StaffLevelingData entry);

		void Init(Action callback);
		void LoadStaffLevelingStaticData(Action callback);
		void ReloadUpgrades();
		
		bool AreStaffUpgradeRequirementsMet(StaffLevelingData data);
		/// <summary>
		/// As the _AllowNull suffix says, callers should be ready for a null result for a staff
		/// type.
		/// </summary>
		StaffLevelingData GetStaffData_AllowNull(StaffType staffType);
		StaffLevelStaticData GetCurrentLevelStaffData_AllowNull(StaffType staffType);
		int GetCurrentStaffUpgradeLevel(StaffType staffType);
		/// <summary>
		/// Results come back through callback or errorCallback; forceForTutorial defaults to false.
		/// </summary>
		void UpgradeStaff(StaffLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false);
		void FinishUpgrade(StaffLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false);
		/// <summary>
		/// fromSpeedUp defaults to true and sits before forceForTutorial, so naming the arguments
		/// keeps the two bools from being swapped.
		/// </summary>
		void SpeedUpUpgrade(StaffLevelingData data, Action callback, Action<Exception> errorCallback, bool fromSpeedUp = true, bool forceForTutorial = false);
		void SpeedUpAllExistingUpgrades();

		bool AnyUpgradeDone();
		bool AnyUpgradeInProgress();
		int GetOngoingUpgradesCount();
		List<StaffLevelingData> GetOngoingUpgrades();
		int HowManyUpgradesToClaim();
		bool ToBeClaimed(StaffLevelingData data);
		int FindLowestUpgradeLevel();
		bool IsStaffAtMaxLevel(StaffLevelingData data);
		void AddFakeUpgrade();

		string GetStaffName(StaffType staffType);
		List<string> GetStaffBenefitsNames(StaffType staffType);
		/// <summary>
		/// specificLevel defaults to -1 when no particular level is requested.
		/// </summary>
		float GetCurrentStaffEffect(StaffType staffType, bool max = false, int specificLevel = -1);

		#region ISavedData
		string SaveToJSON();
		System.Collections.Generic.Dictionary<string, object> SaveToJSONObject();
		void LoadFromJSON(string json);
		void LoadFromJSONObject(object json);
		#endregion
	}
}
