/*
 * Tracks upgrade progress for each cyclist action. Each entry has a current Level, a TargetLevel
 * and an UpgradeEndTime, and an upgrade counts as ongoing whenever Level differs from TargetLevel.
 * Init and ReloadUpgrades build the list from GameDataManager static data when it is empty, reset
 * every entry, and then ask PlayerProfile to load saved upgrade data. UpgradeAction raises
 * TargetLevel for soft currency. FinishUpgrade and SpeedUpUpgrade then copy TargetLevel into
 * Level, with hard currency taken for a positive speed-up cost. Both paths save through
 * PlayerProfile first and take payment inside the save callback, and saved state is keyed "A" plus
 * the action id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TdF.Player;
using TdF.Shop;
using UnityEngine;

namespace Selrolor.TdF
{
	public class ActionsLevelingManager : Singleton<ActionsLevelingManager>
	{
		/// <summary>
		/// Holds one entry per static action definition. Lookups by action type use Find, so the
		/// first matching entry wins.
		/// </summary>
		public List<ActionLevelingData> ActionLevelingDataList = new List<ActionLevelingData>();
		public List<ActionLevelingData> UpgradePopupsQueue = new List<ActionLevelingData>();

		public void Init(Action callback)
		{
			// Replacing the queue on every Init means it starts empty each time.
			UpgradePopupsQueue = new List<ActionLevelingData>();
			LoadActionsLevelingStaticData(callback);
		}

		public ActionLevelingData GetActionData_AllowNull(CyclistActionType actionType)
		{
			// Returns null when no entry has this action type.
			return ActionLevelingDataList.Find(a => a.StaticData.ActionType == actionType);
		}

		public void ReloadUpgrades()
		{
			LoadActionsLevelingStaticData(null);
		}

		public void AddFakeUpgrade()
		{
			// Sets TargetLevel to 2 with an end time 30 seconds ahead, without touching Level or
			// saving. The entry reads as ongoing at once and becomes claimable once the time
			// passes, unless its Level is already 2.
			ActionLevelingData action = Singleton<ActionsLevelingManager>.Instance.ActionLevelingDataList.Find(a => a.StaticData.ActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
			action.TargetLevel = 2;
			action.UpgradeEndTime = ServerTime.Now + new TimeSpan(0, 0, 30);
		}

		public ActionLevelStaticData GetCurrentLevelActionData_AllowNull(CyclistActionType actionType)
		{
			ActionLevelingData data = GetActionData_AllowNull(actionType);
			if (data != null)
			{
				return data.GetCurrentLevelStaticDataAllowNull();
			}

			return null;
		}

		public int FindHighestUpgradeLevel()
		{
			// On an empty list no entry replaces the seed, so the result is int.MinValue.
			int level = int.MinValue;

			for (int i = 0; i < ActionLevelingDataList.Count; i++)
			{
				int currentLevel = ActionLevelingDataList[i].Level;
				if (level < currentLevel)
				{
					level = currentLevel;
				}
			}

			return level;
		}

		public int FindLowestUpgradeLevel()
		{
			// On an empty list the result is int.MaxValue.
			int level = int.MaxValue;

			for (int i = 0; i < ActionLevelingDataList.Count; i++)
			{
				int currentLevel = ActionLevelingDataList[i].Level;
				if (level > currentLevel)
				{
					level = currentLevel;
				}
			}

			return level;
		}

		public void LoadActionsLevelingStaticData(Action callback)
		{
			// The list is built only when it is null or empty, so ReloadUpgrades keeps the
			// existing entry objects. New entries get the values 1 and 1 and the current server
			// time.
			if (ActionLevelingDataList == null || ActionLevelingDataList.Count <= 0)
			{
				ActionLevelingDataList = new List<ActionLevelingData>();
				for (int i = 0; i < GameDataManager.Instance.ActionsLevelingDataList.Count; i++)
				{
					ActionLevelingStaticData actionLevelingStaticData = GameDataManager.Instance.ActionsLevelingDataList[i];
					ActionLevelingDataList.Add(new ActionLevelingData(actionLevelingStaticData, 1, 1, ServerTime.Now));
				}
			}

			for (int i = 0; i < ActionLevelingDataList.Count; i++)
			{
				// Every entry is reset before PlayerProfile loads saved data. Saved values are
				// then applied over reset entries, and entries with no saved key keep the reset
				// state.
				ActionLevelingDataList[i].Reset();
			}

			Singleton<PlayerProfile>.Instance.LoadPlayerActionUpgradesData();

			if (callback != null)
			{
				callback();
			}
		}

		public bool CanUpgradeActionRequirementsMet(ActionLevelingData data)
		{
			ActionLevelStaticData targetLevel = data.GetNextLevelStaticDataAllowNull();
			// Needs a next level whose requirements are met and a Level below the level count.
			// With five levels defined, Level 5 fails.
			return targetLevel != null && targetLevel.AreAllRequirementsMet() && data.Level < data.StaticData.LevelsList.Count;
		}

		public int HowManyUpgradesToClaim()
		{
			if (ActionLevelingDataList != null)
			{
				List<ActionLevelingData> toClaim = ActionLevelingDataList.FindAll(a => ToBeClaimed(a));

				if (toClaim != null)
				{
					return toClaim.Count;
				}
			}

			return 0;
		}

		public bool ToBeClaimed(ActionLevelingData data)
		{
			// Example: Level 2, TargetLevel 3 and an end time already past gives true. An end time
			// in the future gives false.
			return data.Level != data.TargetLevel && data.UpgradeEndTime <= ServerTime.Now;
		}

		public List<ActionLevelingData> GetOngoingUpgrades()
		{
			if (ActionLevelingDataList != null)
			{
				// List.FindAll returns an empty list rather than null, so the fallback below is
				// reached only when the list itself is null.
				List<ActionLevelingData> ongoing = ActionLevelingDataList.FindAll(a => a.Level != a.TargetLevel);

				if (ongoing != null)
				{
					return ongoing;
				}
			}

			return new List<ActionLevelingData>();
		}

		public int GetOngoingUpgradesCount()
		{
			if (ActionLevelingDataList != null)
			{
				List<ActionLevelingData> ongoing = ActionLevelingDataList.FindAll(a => a.Level != a.TargetLevel);

				if (ongoing != null)
				{
					return ongoing.Count;
				}
			}

			return 0;
		}

		public bool AnyUpgradeDone()
		{
			if (ActionLevelingDataList != null)
			{
				return ActionLevelingDataList.Find(a => a.Level > 1) != null;
			}

			return false;
		}

		public bool AnyUpgradeInProgress()
		{
			if (ActionLevelingDataList != null)
			{
				// TargetLevel stays equal to Level after finishing, so finished upgrades above
				// level 1 also make this true.
				return ActionLevelingDataList.Find(a => a.TargetLevel > 1) != null;
			}

			return false;
		}

		public void UpgradeAction(ActionLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false)
		{
			// During a mandatory tutorial, unless forced, this reports success through callback
			// and changes nothing.
			if (TutorialController.IsMandatoryTutorialInProgress() && !forceForTutorial)
			{
				if (callback != null)
				{
					callback();
				}

				return;
			}

			// forceForTutorial skips the requirement check, but a next level and enough soft
			// currency are still needed.
			if (CanUpgradeActionRequirementsMet(data) || forceForTutorial)
			{
				ActionLevelStaticData nextLevel = data.GetNextLevelStaticDataAllowNull();
				if (nextLevel != null)
				{
					int softCurrencyCost = nextLevel.PriceSoft;
					int calculatedUpgradeTime = nextLevel.UpgradeTimeInSeconds;

					if (Singleton<PlayerInventory>.Instance.SoftCurrencyAmount >= softCurrencyCost)
					{
						// State changes in memory before saving. Example: Level 2 gives
						// TargetLevel 3 and an end time of now plus the next level's
						// UpgradeTimeInSeconds.
						data.UpgradeEndTime = ServerTime.Now + Helpers.TimeSpanFromSeconds(calculatedUpgradeTime);
						data.TargetLevel = data.Level + 1;

						// Currency is removed only in the save callback. If removal reports
						// failure, errorCallback fires, but the raised TargetLevel and end time
						// stay set.
						Save(() => Singleton<PlayerInventory>.Instance.RemoveCurrencies(softCurrencyCost, 0, (bool success) =>
						{
							if (success)
							{
								if (callback != null)
								{
									callback();
								}
							}
							else if (errorCallback != null)
							{
								errorCallback(new Exception("ActionsLevelingManager::UpgradeAction - something wrong with paying for upgrade cost"));
							}
						}));

						// Analytics fire right after the save starts, before payment is confirmed.
						// The resource events use the currency name with its underscore removed.
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ActionUpgradeStart:" + data.StaticData.ActionType.ToString() + ":" + nextLevel.Level);
						GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), softCurrencyCost, "ActionUpgrade", "BuyUpgrade");

						if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
						{
							GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_SOFT".Replace("_", string.Empty), softCurrencyCost, "AfterIAP", "ActionUpgrade");
						}

						PlayerProfile.Instance.SetStepDone("ActionUpgradeStart");
					}
					else if (errorCallback != null)
					{
						errorCallback(new Exception("Not enough currency!"));
					}
				}
				else if (errorCallback != null)
				{
					errorCallback(new Exception("Upgrade cannot be done - no next upgrade available!"));
				}
			}
			else if (errorCallback != null)
			{
				errorCallback(new Exception("Upgrade cannot be done - requirements are not met!"));
			}
		}

		public void FinishUpgrade(ActionLevelingData data, Action callback, Action<Exception> errorCallback, bool forceForTutorial = false)
		{
			// Differs from a speed-up only in which analytics and step are recorded. The
			// hard-currency charge still applies whenever GetSpeedUpCost returns more than zero.
			SpeedUpUpgrade(data, callback, errorCallback, false, forceForTutorial);
		}

		public void SpeedUpUpgrade(ActionLevelingData data, Action callback, Action<Exception> errorCallback, bool fromSpeedUp = true, bool forceForTutorial = false)
		{
			if (TutorialController.IsMandatoryTutorialInProgress() && !forceForTutorial)
			{
				if (callback != null)
				{
					callback();
				}

				return;
			}

			// Only levels are compared here, not the end time, so any upgrade with Level below
			// TargetLevel completes at once.
			if (data.Level < data.TargetLevel)
			{
				// The cost is read before the end time and level are overwritten below, so it
				// reflects the state at the moment of the call.
				int hardCurrencyCost = data.GetSpeedUpCost();

				data.UpgradeEndTime = ServerTime.Now;
				data.Level = data.TargetLevel;

				Save(() =>
				{
					// The tutorial is checked again at payment time, so nothing is charged while a
					// mandatory tutorial runs, even on the forced path.
					if (hardCurrencyCost > 0 && !TutorialController.IsMandatoryTutorialInProgress())
					{
						PlayerInventory.Instance.RemoveCurrencies(0, hardCurrencyCost, (bool success) =>
						{
							if (success)
							{
								if (callback != null)
								{
									callback();
								}
							}
							else if (errorCallback != null)
							{
								errorCallback(new Exception("ActionsLevelingManager::SpeedUpUpgrade - something wrong with paying for upgrade cost"));
							}
						});
					}
					else if (callback != null)
					{
						callback();
					}
				});

				if (fromSpeedUp)
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ActionUpgradeSpeedUp:" + data.StaticData.ActionType.ToString() + ":" + data.TargetLevel);
					GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), hardCurrencyCost, "ActionUpgrade", "SpeedUpUpgrade");

					if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
					{
						GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "C_HARD".Replace("_", string.Empty), hardCurrencyCost, "AfterIAP", "ActionUpgrade");
					}

					PlayerProfile.Instance.SetStepDone("ActionUpgradeSpeedUp");
				}
				else
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ActionUpgradeClaim:" + data.StaticData.ActionType.ToString() + ":" + data.TargetLevel);
					PlayerProfile.Instance.SetStepDone("ActionUpgradeClaim");
				}
			}
			else if (errorCallback != null)
			{
				errorCallback(new Exception("Speed up Upgrade impossible, its not finished (end date) or target level not higher than current level!"));
			}
		}

		public bool DoesActionAtMaxLevel(ActionLevelingData data)
		{
			// A null level list counts as already at max level.
			if (data.StaticData.LevelsList != null)
			{
				return data.StaticData.LevelsList.Count <= data.Level;
			}

			return true;
		}

		public void SpeedUpAllExistingUpgrades()
		{
			for (int i = 0; i < ActionLevelingDataList.Count; i++)
			{
				ActionLevelingData data = ActionLevelingDataList[i];
				if (data.TargetLevel != data.Level)
				{
					// Forced, with no callbacks, so this runs even during a tutorial, failures go
					// unreported, and each finish triggers its own save.
					FinishUpgrade(data, null, null, true);
				}
			}
		}

		public string SaveToJSON()
		{
			// Each entry is first encoded to its own JSON string, so the outer object holds nested
			// JSON strings rather than objects.
			Hashtable ht = new Hashtable(SaveToJSONInternal(false));
			return MiniJSON.JsonEncode(ht);
		}

		public Dictionary<string, object> SaveToJSONObject()
		{
			return SaveToJSONInternal(true);
		}

		public Dictionary<string, object> SaveToJSONInternal(bool asObject)
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			for (int i = 0; i < ActionLevelingDataList.Count; i++)
			{
				int actionId = CyclistActionHelpers.GeIdFromActionType(ActionLevelingDataList[i].StaticData.ActionType);
				// Example: action id 7 gives key "A7". Dictionary.Add throws if two entries map to
				// the same id.
				string key = "A" + actionId;

				if (asObject)
				{
					dict.Add(key, ActionLevelingDataList[i].SaveToJSONObject());
				}
				else
				{
					dict.Add(key, ActionLevelingDataList[i].SaveToJSON());
				}
			}

			return dict;
		}

		public void LoadFromJSON(string json)
		{
			if (json != null)
			{
				Hashtable actionUpgradesData = (Hashtable)MiniJSON.JsonDecode(json);

				// A null decode result is ignored, leaving every entry unchanged.
				if (actionUpgradesData != null)
				{
					LoadFromJSONInternal(actionUpgradesData);
				}
			}
		}

		public void LoadFromJSONObject(object json)
		{
			// Values of any other type are ignored silently.
			if (json != null && json is Dictionary<string, object>)
			{
				Dictionary<string, object> dict = json as Dictionary<string, object>;
				LoadFromJSONInternal(new Hashtable(dict));
			}
		}

		private void LoadFromJSONInternal(Hashtable data)
		{
			if (data != null)
			{
				for (int i = 0; i < ActionLevelingDataList.Count; i++)
				{
					int actionId = CyclistActionHelpers.GeIdFromActionType(ActionLevelingDataList[i].StaticData.ActionType);
					string key = "A" + actionId;
					// Entries whose key is missing keep their current state, and keys that match
					// no entry are ignored.
					if (data.ContainsKey(key))
					{
						// A string value is the nested JSON written by SaveToJSON. Anything else
						// is handed over in object form.
						if (data[key] is string)
						{
							ActionLevelingDataList[i].LoadFromJSON(data[key].ToString());
						}
						else
						{
							ActionLevelingDataList[i].LoadFromJSONObject(data[key]);
						}
					}
				}
			}
		}

		private void Save(Action callback)
		{
			// PlayerProfile does the actual persisting and runs callback, which UpgradeAction and
			// SpeedUpUpgrade use to take payment.
			PlayerProfile.Instance.SavePlayerActionUpgradesData(callback);
		}
	}
}
