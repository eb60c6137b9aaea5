using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.Player;

namespace Selrolor.TdF {
	/// <summary>
	/// Weather upgrades, run as StaffUpgradeService runs the staff ones: one leveling entry per
	/// weather type, timed upgrades paid in soft currency, speed-ups and claims paid in hard
	/// currency, saved in the player profile.
	/// </summary>
	public class WeatherUpgradeService : IWeatherUpgradeService {
		public List<WeatherLevelingData> WeatherLevelingDataList = new List<WeatherLevelingData>();
		public List<WeatherLevelingData> UpgradePopupsQueue = new List<WeatherLevelingData>();

		public List<WeatherLevelingData> GetLevelingDataList() {
			return WeatherLevelingDataList;
		}

		public List<WeatherLevelingData> GetUpgradePopupsQueue() {
			return UpgradePopupsQueue;
		}

		public void AddToUpgradePopupsQueue(WeatherLevelingData entry) {
			if (!UpgradePopupsQueue.Contains(entry)) {
				UpgradePopupsQueue.Add(entry);
			}
		}

		public void RemoveUpgradePopupsQueue(WeatherLevelingData entry) {
			UpgradePopupsQueue.Remove(entry);
		}

		public void Init(Action callback) {
			UpgradePopupsQueue = new List<WeatherLevelingData>();
			LoadLevelingStaticData(callback);
		}

		/// <summary>
		/// The entries are built once from the static data; every load resets them and then reads
		/// the saved progress over them.
		/// </summary>
		public void LoadLevelingStaticData(Action callback) {
			if (WeatherLevelingDataList == null || WeatherLevelingDataList.Count <= 0) {
				WeatherLevelingDataList = new List<WeatherLevelingData>();
				foreach (WeatherLevelingStaticData staticData in GameDataManager.Instance.WeatherLevelingDataList) {
					WeatherLevelingDataList.Add(new WeatherLevelingData(staticData, 1, 1, ServerTime.Now));
				}
			}

			foreach (WeatherLevelingData data in WeatherLevelingDataList) {
				data.Reset();
			}
			PlayerProfile.Instance.LoadPlayerWeatherUpgradesData();

			if (callback != null) {
				callback();
			}
		}

		public void ReloadUpgrades() {
			LoadLevelingStaticData(null);
		}

		public bool AreUpgradeRequirementsMet(WeatherLevelingData data) {
			WeatherLevelStaticData nextLevel = data.GetNextLevelStaticDataAllowNull();
			return nextLevel != null && nextLevel.AreAllRequirementsMet() && data.Level < data.StaticData.LevelsList.Count;
		}

		public WeatherLevelingData GetData_AllowNull(WeatherType type) {
			return WeatherLevelingDataList.Find(a => a.StaticData.WeatherType == type);
		}

		public WeatherLevelStaticData GetCurrentLevelData_AllowNull(WeatherType type) {
			WeatherLevelingData data = GetData_AllowNull(type);
			return data != null ? data.GetCurrentLevelStaticDataAllowNull() : null;
		}

		/// <summary>
		/// An unknown weather reports level 1, the level every entry starts at.
		/// </summary>
		public int GetCurrentUpgradeLevel(WeatherType type) {
			WeatherLevelingData data = GetData_AllowNull(type);
			return data != null ? data.Level : 1;
		}

		/// <summary>
		/// Starts the upgrade to the next level: the end time and target level are saved, then the
		/// soft currency is paid. During the mandatory tutorial an unforced call only calls back.
		/// </summary>
		public void Upgrade(WeatherLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false) {
			if (TutorialController.IsMandatoryTutorialInProgress() && !forceForTutorial) {
				if (callback != null) { callback(); }
				return;
			}

			if (!AreUpgradeRequirementsMet(data) && !forceForTutorial) {
				if (errorCallback != null) { errorCallback(new Exception("Upgrade cannot be done - requirements are not met!")); }
				return;
			}

			WeatherLevelStaticData nextLevel = data.GetNextLevelStaticDataAllowNull();
			if (nextLevel == null) {
				if (errorCallback != null) { errorCallback(new Exception("Upgrade cannot be done - no next upgrade available!")); }
				return;
			}

			int softCurrencyCost = nextLevel.PriceSoft;
			if (PlayerInventory.Instance.SoftCurrencyAmount < softCurrencyCost) {
				if (errorCallback != null) { errorCallback(new Exception("Not enough currency!")); }
				return;
			}

			data.UpgradeEndTime = ServerTime.Now + Helpers.TimeSpanFromSeconds(nextLevel.UpgradeTimeInSeconds);
			data.TargetLevel = data.Level + 1;
			Save(delegate {
				PlayerInventory.Instance.RemoveCurrencies(softCurrencyCost, 0, delegate (bool success) {
					if (success) {
						if (callback != null) { callback(); }
					} else if (errorCallback != null) {
						errorCallback(new Exception("WeatherUpgradeService::Upgrade - something wrong with paying for upgrade cost"));
					}
				});
			});

			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("WeatherUpgradeStart:" + data.StaticData.WeatherType + ":" + nextLevel.Level);
			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, kVirtualCurrency.C_SOFT.Replace("_", string.Empty), softCurrencyCost, "WeatherUpgrade", "BuyUpgrade");
			PlayerProfile.Instance.SetStepDone("WeatherUpgradeStart");
		}

		/// <summary>
		/// Claiming goes the speed-up way, paying whatever is left of the speed-up price.
		/// </summary>
		public void FinishUpgrade(WeatherLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false) {
			SpeedUpUpgrade(data, callback, errorCallback, false, forceForTutorial);
		}

		/// <summary>
		/// Completes a pending upgrade at once; the hard currency price of the remaining time is
		/// paid after the save, except during the mandatory tutorial.
		/// </summary>
		public void SpeedUpUpgrade(WeatherLevelingData data, Action callback, Action<Exception> errorCallback, bool fromSpeedUp = true, bool forceForTutorial = false) {
			if (TutorialController.IsMandatoryTutorialInProgress() && !forceForTutorial) {
				if (callback != null) { callback(); }
				return;
			}

			if (data.Level >= data.TargetLevel) {
				if (errorCallback != null) { errorCallback(new Exception("Speed up Upgrade impossible, target level not higher than current level!")); }
				return;
			}

			int hardCurrencyCost = data.GetSpeedUpCost();
			data.UpgradeEndTime = ServerTime.Now;
			data.Level = data.TargetLevel;
			Save(delegate {
				if (hardCurrencyCost > 0 && !TutorialController.IsMandatoryTutorialInProgress()) {
					PlayerInventory.Instance.RemoveCurrencies(0, hardCurrencyCost, delegate (bool success) {
						if (success) {
							if (callback != null) { callback(); }
						} else if (errorCallback != null) {
							errorCallback(new Exception("WeatherUpgradeService::SpeedUpUpgrade - something wrong with paying for upgrade cost"));
						}
					});
				} else if (callback != null) {
					callback();
				}
			});

			string step = fromSpeedUp ? "WeatherUpgradeSpeedUp" : "WeatherUpgradeClaim";
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent(step + ":" + data.StaticData.WeatherType + ":" + data.TargetLevel);
			if (fromSpeedUp) {
				GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, kVirtualCurrency.C_HARD.Replace("_", string.Empty), hardCurrencyCost, "WeatherUpgrade", "SpeedUpUpgrade");
			}
			PlayerProfile.Instance.SetStepDone(step);
		}

		public void SpeedUpAllExistingUpgrades() {
			foreach (WeatherLevelingData data in WeatherLevelingDataList) {
				if (data.TargetLevel != data.Level) {
					FinishUpgrade(data, null, null, true);
				}
			}
		}

		public bool AnyUpgradeDone() {
			return WeatherLevelingDataList != null && WeatherLevelingDataList.Exists(a => a.Level > 1);
		}

		public bool AnyUpgradeInProgress() {
			return WeatherLevelingDataList != null && WeatherLevelingDataList.Exists(a => a.TargetLevel > 1);
		}

		public int GetOngoingUpgradesCount() {
			return GetOngoingUpgrades().Count;
		}

		public List<WeatherLevelingData> GetOngoingUpgrades() {
			return WeatherLevelingDataList != null ? WeatherLevelingDataList.FindAll(a => a.Level != a.TargetLevel) : new List<WeatherLevelingData>();
		}

		public int HowManyUpgradesToClaim() {
			return WeatherLevelingDataList != null ? WeatherLevelingDataList.FindAll(ToBeClaimed).Count : 0;
		}

		/// <summary>
		/// An upgrade is to be claimed once its end time is reached.
		/// </summary>
		public bool ToBeClaimed(WeatherLevelingData data) {
			return data.Level != data.TargetLevel && data.UpgradeEndTime <= ServerTime.Now;
		}

		/// <summary>
		/// Int32.MaxValue when there are no entries.
		/// </summary>
		public int FindLowestUpgradeLevel() {
			int lowest = Int32.MaxValue;
			foreach (WeatherLevelingData data in WeatherLevelingDataList) {
				lowest = Math.Min(lowest, data.Level);
			}
			return lowest;
		}

		public bool IsAtMaxLevel(WeatherLevelingData data) {
			return data.StaticData.LevelsList == null || data.StaticData.LevelsList.Count <= data.Level;
		}

		public void AddFakeUpgrade() {
		}

		public string GetWeatherName(WeatherType type) {
			return LocalizationManager.Instance.GetLocalizedString("ID_WEATHER_" + type);
		}

		/// <summary>
		/// The summed bonus of the levels reached (max: of all levels; specificLevel: up to that
		/// level), as a fraction: 15 gives 0.15.
		/// </summary>
		public float GetCurrentEffect(WeatherType type, bool staminaEffect, bool max = false, int specificLevel = -1) {
			WeatherLevelingData data = GetData_AllowNull(type);
			if (data == null) {
				return 0;
			}
			float val = max ? data.GetTotalEffectValue(staminaEffect) : specificLevel >= 0 ? data.GetEffect(staminaEffect, specificLevel) : data.GetCurrentEffect(staminaEffect);
			return val / 100;
		}

		public string SaveToJSON() {
			return MiniJSON.JsonEncode(new System.Collections.Hashtable(SaveToJSONInternal(false)));
		}

		public Dictionary<string, object> SaveToJSONObject() {
			return SaveToJSONInternal(true);
		}

		/// <summary>
		/// One entry a weather, keyed "W" and the WeatherType number.
		/// </summary>
		private Dictionary<string, object> SaveToJSONInternal(bool asObject) {
			Dictionary<string, object> o = new Dictionary<string, object>();
			foreach (WeatherLevelingData data in WeatherLevelingDataList) {
				string key = "W" + ((int)data.StaticData.WeatherType).ToString();
				o.Add(key, asObject ? data.SaveToJSONObject() : data.SaveToJSON());
			}
			return o;
		}

		public void LoadFromJSON(string json) {
			if (json != null) {
				LoadFromJSONInternal((System.Collections.Hashtable)MiniJSON.JsonDecode(json));
			}
		}

		public void LoadFromJSONObject(object json) {
			Dictionary<string, object> data = json as Dictionary<string, object>;
			if (data != null) {
				LoadFromJSONInternal(new System.Collections.Hashtable(data));
			}
		}

		private void LoadFromJSONInternal(System.Collections.Hashtable data) {
			if (data == null) {
				return;
			}
			foreach (WeatherLevelingData entry in WeatherLevelingDataList) {
				string key = "W" + ((int)entry.StaticData.WeatherType).ToString();
				if (data.ContainsKey(key)) {
					if (data[key] is string) {
						entry.LoadFromJSON(data[key].ToString());
					} else {
						entry.LoadFromJSONObject(data[key]);
					}
				}
			}
		}

		private void Save(Action callback) {
			PlayerProfile.Instance.SavePlayerWeatherUpgradesData(callback);
		}
	}
}
