/*
 * Tracks upgrade state for each staff type (current level, target level, end time), built from
 * game static data, and drives starting, speeding up and claiming those upgrades. Init clears the
 * popup queue, builds the list once from GameDataManager, resets every entry and asks
 * PlayerProfile to load saved upgrade data, so it should run before the other calls that read
 * StaffLevelingDataList. An upgrade counts as in progress while Level differs from TargetLevel:
 * UpgradeStaff raises TargetLevel and sets an end time, and SpeedUpUpgrade or FinishUpgrade copy
 * TargetLevel into Level. Each change is saved through PlayerProfile first, and currency is taken
 * only inside that save's callback. Save data keys each entry by "S" plus the integer value of its
 * StaffType.
 */
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.Player;
using TdF.Shop;

namespace Selrolor.TdF {
	public class StaffUpgradeService : IStaffUpgradeService {
		/// <summary>
		/// One entry per static leveling row, searched by StaffType with Find, so only the first
		/// entry of a type is ever returned. Each StaffType must appear once, because
		/// SaveToJSONInternal adds keys with Dictionary.Add, which throws on a repeated key.
		/// </summary>
		public List<StaffLevelingData> StaffLevelingDataList = new List<StaffLevelingData>();
		/// <summary>
		/// Entries waiting for an upgrade popup. AddToUpgradePopupsQueue keeps it free of
		/// duplicates, and Init replaces it with an empty list.
		/// </summary>
		public List<StaffLevelingData> UpgradePopupsQueue = new List<StaffLevelingData>();

		public List<StaffLevelingData> GetStaffLevelingDataList() {
			return StaffLevelingDataList;
		}

		public List<StaffLevelingData> GetUpgradePopupsQueue() {
			return UpgradePopupsQueue;
		}

		public void AddToUpgradePopupsQueue(StaffLevelingData entry) {
			// Contains compares with Equals, so adding the same entry twice leaves a single copy.
			if (!UpgradePopupsQueue.Contains(entry)) {
				UpgradePopupsQueue.Add(entry);
			}
		}

		public void RemoveUpgradePopupsQueue(StaffLevelingData entry) {
			if (UpgradePopupsQueue.Contains(entry)) {
				UpgradePopupsQueue.Remove(entry);
			}
		}
		
		public void Init(Action callback) {
			UpgradePopupsQueue = new List<StaffLevelingData>();
			LoadStaffLevelingStaticData(callback);
		}

		public void LoadStaffLevelingStaticData(Action callback) {
			// The list is built only when it is null or empty, so ReloadUpgrades reuses the
			// existing entries. New entries start at level 1 with target 1, so nothing is in
			// progress or claimable.
			if (StaffLevelingDataList == null || StaffLevelingDataList.Count <= 0) {
				StaffLevelingDataList = new List<StaffLevelingData>();

				for (int i = 0; i < GameDataManager.Instance.StaffLevelingDataList.Count; i ++) {
					StaffLevelingStaticData staticData = GameDataManager.Instance.StaffLevelingDataList[i];
					StaffLevelingDataList.Add(new StaffLevelingData(staticData, 1, 1, ServerTime.Now));
				}
			}
			
			// Every entry is reset on each call, including ReloadUpgrades, before the player's
			// saved upgrade data is loaded.
			for (int i = 0; i < StaffLevelingDataList.Count; i ++) {
				StaffLevelingDataList[i].Reset();
			}

			PlayerProfile.Instance.LoadPlayerStaffUpgradesData();
			
			if (callback != null) {
				callback();
			}
		}

		public void ReloadUpgrades() {
			LoadStaffLevelingStaticData(null);
		}

		public bool AreStaffUpgradeRequirementsMet(StaffLevelingData data) {
			StaffLevelStaticData nextLevel = data.GetNextLevelStaticDataAllowNull();
			// All three checks must pass: a next level exists, its requirements are met, and Level
			// is below the number of defined levels. For example, with 5 levels and Level 5 the
			// result is false.
			if (nextLevel == null || !nextLevel.AreAllRequirementsMet() || data.Level >= data.StaticData.LevelsList.Count) {
				return false;
			} else {
				return true;
			}
		}

		public StaffLevelingData GetStaffData_AllowNull(StaffType staffType) {
			return StaffLevelingDataList.Find(a => a.StaticData.StaffType == staffType);
		}

		public StaffLevelStaticData GetCurrentLevelStaffData_AllowNull(StaffType staffType) {
			StaffLevelingData data = GetStaffData_AllowNull(staffType);
			if (data != null) {
				return data.GetCurrentLevelStaticDataAllowNull();
			} else {
				return null;
			}
		}

		/// <summary>
		/// A missing staff type reports 1, the same level new entries start at.
		/// </summary>
		public int GetCurrentStaffUpgradeLevel(StaffType staffType) {
			StaffLevelingData data = GetStaffData_AllowNull(staffType);
			if (data != null) {
				return data.Level;
			} else {
				return 1;
			}
		}
		
		public void UpgradeStaff(StaffLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false) {
			// During a mandatory tutorial without forceForTutorial, the success callback runs and
			// nothing changes.
			if (TutorialController.IsMandatoryTutorialInProgress() && !forceForTutorial) {
				if (callback != null) { callback(); }
				return;
			}

			bool isOngoingStaffTutorial = Tutorial.TutorialController.Instance.CurrentTutorialData != null && Tutorial.TutorialController.Instance.CurrentTutorialData.StaticData.TutorialType == TutorialType.STAFF;
			// An ongoing staff tutorial bypasses the requirement check and, below, the price
			// check.
			if (AreStaffUpgradeRequirementsMet(data) || forceForTutorial || isOngoingStaffTutorial) {
				StaffLevelStaticData nextLevel = data.GetNextLevelStaticDataAllowNull();
				if (nextLevel != null) {
					int softCurrencyCost = nextLevel.PriceSoft;
					int upgradeTimeInSeconds = nextLevel.UpgradeTimeInSeconds;

					// This only compares against the current balance. The deduction happens later,
					// in the save callback.
					if (PlayerInventory.Instance.SoftCurrencyAmount >= softCurrencyCost || isOngoingStaffTutorial) {
						// With UpgradeTimeInSeconds 3600, the end time is now plus one hour. In
						// the staff tutorial it is one hour in the past, so ToBeClaimed is true at
						// once.
						data.UpgradeEndTime = isOngoingStaffTutorial ? ServerTime.Now - new TimeSpan(1, 0, 0) : ServerTime.Now + Helpers.TimeSpanFromSeconds(upgradeTimeInSeconds);
						data.TargetLevel = data.Level + 1;

						// State is saved before soft currency is removed. A failed removal is
						// reported only through errorCallback; TargetLevel and UpgradeEndTime stay
						// as set here.
						Save(delegate {
							if (isOngoingStaffTutorial) {
								if (callback != null) { callback(); }
							} else {
								PlayerInventory.Instance.RemoveCurrencies(softCurrencyCost, 0, delegate (bool success) {
									if (success) {
										if (callback != null) { callback(); }
									} else {
										if (errorCallback != null) { errorCallback(new Exception("StaffUpgradeService::UpgradeStaff - something wrong with paying for upgrade cost")); }
									}
								});
							}
						});
						
						// Analytics and the step flag fire right after Save is called, without
						// waiting for its callback.
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StaffUpgradeStart:" + data.StaticData.StaffType.ToString() + ":" + nextLevel.Level);
						GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), softCurrencyCost, "StaffUpgrade", "BuyUpgrade");
						if (IAPManager.Instance.LastIAPMade30MinsAgoIngame()) {
							GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), softCurrencyCost, "AfterIAP", "StaffUpgrade");
						}
						
						PlayerProfile.Instance.SetStepDone("StaffUpgradeStart");
					} else {
						if (errorCallback != null) { errorCallback(new Exception("Not enough currency!")); }
					}
				} else {
					if (errorCallback != null) { errorCallback(new Exception("Upgrade cannot be done - no next upgrade available!")); }
				}
			} else {
				if (errorCallback != null) { errorCallback(new Exception("Upgrade cannot be done - requirements are not met!")); }
			}
		}

		/// <summary>
		/// Claiming uses the same path as speeding up. fromSpeedUp false changes only which
		/// analytics event and step flag are recorded.
		/// </summary>
		public void FinishUpgrade(StaffLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false) {
			SpeedUpUpgrade(data, callback, errorCallback, false, forceForTutorial);
		}

		public void SpeedUpUpgrade(StaffLevelingData data, Action callback, Action<Exception> errorCallback, bool fromSpeedUp = true, bool forceForTutorial = false) {
			if (TutorialController.IsMandatoryTutorialInProgress() && !forceForTutorial) {
				if (callback != null) { callback(); }
				return;
			}
			
			// This runs whenever Level is below TargetLevel, whether or not UpgradeEndTime has
			// passed. Otherwise errorCallback gets the exception below.
			if (data.Level < data.TargetLevel) {
				// The cost is read before UpgradeEndTime and Level are overwritten on the next
				// lines.
				int hardCurrencyCost = data.GetSpeedUpCost();
				data.UpgradeEndTime = ServerTime.Now;
				data.Level = data.TargetLevel;

				Save(delegate {
					// The mandatory-tutorial check is repeated when the save completes. Hard
					// currency is removed only for a positive cost outside that tutorial;
					// otherwise the callback runs directly.
					if (hardCurrencyCost > 0 && !TutorialController.IsMandatoryTutorialInProgress()) {
						PlayerInventory.Instance.RemoveCurrencies(0, hardCurrencyCost, delegate (bool success) {
							if (success) {
								if (callback != null) { callback(); }
							} else {
								if (errorCallback != null) { errorCallback(new Exception("StaffUpgradeService::SpeedUpUpgrade - something wrong with paying for upgrade cost")); }
							}
						});
					} else {
						if (callback != null) { callback(); }
					}
				});
				
				if (fromSpeedUp) {
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StaffUpgradeSpeedUp:" + data.StaticData.StaffType.ToString() + ":" + data.TargetLevel);
					GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), hardCurrencyCost, "StaffUpgrade", "SpeedUpUpgrade");
					if (IAPManager.Instance.LastIAPMade30MinsAgoIngame()) {
						GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), hardCurrencyCost, "AfterIAP", "StaffUpgrade");
					}
					
					PlayerProfile.Instance.SetStepDone("StaffUpgradeSpeedUp");
				} else {
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StaffUpgradeClaim:" + data.StaticData.StaffType.ToString() + ":" + data.TargetLevel);
					PlayerProfile.Instance.SetStepDone("StaffUpgradeClaim");
				}
			} else {
				if (errorCallback != null) { errorCallback(new Exception("Speed up Upgrade impossible, its not finished (end date) or target level not higher than current level!")); }
			}
		}

		/// <summary>
		/// Passes forceForTutorial true so the mandatory-tutorial gate does not skip the finish. No
		/// callbacks are given, so payment failures go unreported.
		/// </summary>
		public void SpeedUpAllExistingUpgrades() {
			for (int i = 0; i < StaffLevelingDataList.Count; i ++) {
				StaffLevelingData staffLevelingData = StaffLevelingDataList[i];
				if (staffLevelingData.TargetLevel != staffLevelingData.Level) {
					FinishUpgrade(staffLevelingData, null, null, true);
				}
			}
		}
		
		public bool AnyUpgradeDone() {
			// True once any entry has reached a level above the starting level 1.
			if (StaffLevelingDataList != null && StaffLevelingDataList.Find(a => a.Level > 1) != null) {
				return true;
			} else {
				return false;
			}
		}

		public bool AnyUpgradeInProgress() {
			// Finishing leaves TargetLevel equal to Level rather than resetting it, so this is
			// also true for entries whose upgrades are complete.
			if (StaffLevelingDataList != null && StaffLevelingDataList.Find(a => a.TargetLevel > 1) != null) {
				return true;
			} else {
				return false;
			}
		}

		public int GetOngoingUpgradesCount() {
			return GetOngoingUpgrades().Count;
		}

		public List<StaffLevelingData> GetOngoingUpgrades() {
			if (StaffLevelingDataList != null) {
				// Includes both running upgrades and upgrades whose end time has passed but are
				// not yet claimed.
				List<StaffLevelingData> result = StaffLevelingDataList.FindAll(a => a.Level != a.TargetLevel);
				if (result != null) {
					return result;
				} else {
					return new List<StaffLevelingData>();
				}
			} else {
				return new List<StaffLevelingData>();
			}
		}

		public int HowManyUpgradesToClaim() {
			if (StaffLevelingDataList != null) {
				// Counts entries that ToBeClaimed accepts, meaning finished timers whose level has
				// not been raised yet.
				List<StaffLevelingData> result = StaffLevelingDataList.FindAll(a => ToBeClaimed(a));
				if (result != null) {
					return result.Count;
				} else {
					return 0;
				}
			} else {
				return 0;
			}
		}

		public bool ToBeClaimed(StaffLevelingData data) {
			// The comparison uses <=, so an end time equal to now already counts as claimable.
			if (data.Level != data.TargetLevel && data.UpgradeEndTime <= ServerTime.Now) {
				return true;
			} else {
				return false;
			}
		}

		public int FindLowestUpgradeLevel() {
			// Stays Int32.MaxValue when the list is empty.
			int lowestUpgradeLevel = Int32.MaxValue;

			for (int i = 0; i < StaffLevelingDataList.Count; i ++) {
				int level = StaffLevelingDataList[i].Level;
				if (lowestUpgradeLevel > level) {
					lowestUpgradeLevel = level;
				}
			}

			return lowestUpgradeLevel;
		}

		public bool IsStaffAtMaxLevel(StaffLevelingData data) {
			// A null LevelsList counts as max level. With 5 levels, Level 4 is not max and Level 5
			// is.
			if (data.StaticData.LevelsList != null && data.StaticData.LevelsList.Count > data.Level) {
				return false;
			} else {
				return true;
			}
		}
		
		public void AddFakeUpgrade() {
		}

		public string GetStaffName(StaffType staffType) {
			string name = string.Empty;
			switch (staffType) {
				case StaffType.MANAGER:
					name = "ID_STAFF_MANAGER";
					break;
				case StaffType.MECHANIC:
					name = "ID_STAFF_MECHANIC";
					break;
				case StaffType.DOCTOR:
					name = "ID_STAFF_DOCTOR";
					break;
				case StaffType.COACH:
					name = "ID_STAFF_COACH";
					break;
			}
			return LocalizationManager.Instance.GetLocalizedString(name);
		}

		public List<string> GetStaffBenefitsNames(StaffType staffType) {
			List<string> result = new List<string>();
			
			// Fixed localization keys per type: manager 4, mechanic 5, doctor 4, coach 3. Any
			// other type gets an empty list.
			if (staffType == StaffType.MANAGER) {
				result.Add("ID_STAFF_MANAGER_BENEFIT_1");
				result.Add("ID_STAFF_MANAGER_BENEFIT_2");
				result.Add("ID_STAFF_MANAGER_BENEFIT_3");
				result.Add("ID_STAFF_MANAGER_BENEFIT_4");
			} else if (staffType == StaffType.MECHANIC) {
				result.Add("ID_STAFF_MECHANIC_BENEFIT_1");
				result.Add("ID_STAFF_MECHANIC_BENEFIT_2");
				result.Add("ID_STAFF_MECHANIC_BENEFIT_3");
				result.Add("ID_STAFF_MECHANIC_BENEFIT_4");
				result.Add("ID_STAFF_MECHANIC_BENEFIT_5");
			} else if (staffType == StaffType.DOCTOR) {
				result.Add("ID_STAFF_DOCTOR_BENEFIT_1");
				result.Add("ID_STAFF_DOCTOR_BENEFIT_2");
				result.Add("ID_STAFF_DOCTOR_BENEFIT_3");
				result.Add("ID_STAFF_DOCTOR_BENEFIT_4");
			} else if (staffType == StaffType.COACH) {
				result.Add("ID_STAFF_COACH_BENEFIT_1");
				result.Add("ID_STAFF_COACH_BENEFIT_2");
				result.Add("ID_STAFF_COACH_BENEFIT_3");
			}
			
			return result;
		}

		public float GetCurrentStaffEffect(StaffType staffType, bool max = false, int specificLevel = -1) {
			StaffLevelingData data = GetStaffData_AllowNull(staffType);
			if (data != null) {
				float val = 0;
				// Priority order is max, then a specificLevel of 0 or above, then the current
				// level.
				if (max) {
					val = data.GetTotalEffectValue();
				} else if (specificLevel >= 0) {
					val = data.GetEffect(specificLevel);
				} else {
					val = data.GetCurrentEffect();
				}
				
				// Divides by 100, so a stored 25 becomes 0.25. A staff type with no entry yields
				// 0.
				return val / 100;
			}

			return 0;
		}
		
		public string SaveToJSON() {
			// In this form each entry is nested as its own JSON string. The dictionary is wrapped
			// in a Hashtable for MiniJSON.JsonEncode.
			return MiniJSON.JsonEncode(new System.Collections.Hashtable(SaveToJSONInternal(false)));
		}
		
		public Dictionary<string, object> SaveToJSONObject() {
			return SaveToJSONInternal(true);
		}
		
		public Dictionary<string, object> SaveToJSONInternal(bool asObject) {
			Dictionary<string, object> o = new Dictionary<string, object>();
			
			for (int i = 0; i < StaffLevelingDataList.Count; i ++) {
				int target = (int)StaffLevelingDataList[i].StaticData.StaffType;
				// For example, a StaffType whose integer value is 2 is stored under "S2".
				string key = "S" + target.ToString();
				
				if (asObject) {
					o.Add(key, StaffLevelingDataList[i].SaveToJSONObject());
				} else {
					o.Add(key, StaffLevelingDataList[i].SaveToJSON());
				}
			}
			
			return o;
		}
		
		public void LoadFromJSON(string json) {
			// Null input and a null decode result leave all entries unchanged.
			if (json != null) {
		    	System.Collections.Hashtable data = (System.Collections.Hashtable)MiniJSON.JsonDecode(json);
				if (data != null) {
					LoadFromJSONInternal(data);
				}
			}
		}
		
		public void LoadFromJSONObject(object json) {
			// Input that is not a Dictionary<string, object> is ignored.
			if (json != null && json is Dictionary<string, object>) {
				Dictionary<string, object> data = json as Dictionary<string, object>;
				LoadFromJSONInternal(new System.Collections.Hashtable(data));
			}
		}
		
		private void LoadFromJSONInternal(System.Collections.Hashtable data) {
			if (data != null) {
				// Only entries already in the list are loaded. Unknown keys are ignored, and
				// entries missing from the data keep their current state.
				for (int i = 0; i < StaffLevelingDataList.Count; i ++) {
					int target = (int)StaffLevelingDataList[i].StaticData.StaffType;
					string key = "S" + target.ToString();

					if (data.ContainsKey(key)) {
						// String values come from SaveToJSON and anything else from
						// SaveToJSONObject, so both save formats load here.
						if (data[key] is string) {
							StaffLevelingDataList[i].LoadFromJSON(data[key].ToString());
						} else {
							StaffLevelingDataList[i].LoadFromJSONObject(data[key]);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Every state change is persisted through PlayerProfile. The callback is where the upgrade
		/// methods charge currency and report success.
		/// </summary>
		private void Save(Action callback) {
			PlayerProfile.Instance.SavePlayerStaffUpgradesData(callback);
		}
	}
}
