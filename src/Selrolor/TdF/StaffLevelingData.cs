/*
 * Tracks one staff member's level, the level being upgraded to, and when that upgrade ends. Levels
 * are 1-based and map to LevelsList at index level - 1. The lookup helpers return null outside the
 * list, while GetEffect clamps its index instead. GetSpeedUpCost prices finishing the running
 * upgrade from the remaining seconds using the bike-upgrade factors. Saving stores L, T and D, and
 * loading falls back to level 1, target 1 and now, the same as Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Playlive.Common;
using UnityEngine;

namespace Selrolor.TdF
{
	public class StaffLevelingData
	{
		public StaffLevelingData(StaffLevelingStaticData _staticData, int _level, int _targetLevel, DateTime _upgradeEndTime)
		{
			StaticData = _staticData;
			Level = _level;
			TargetLevel = _targetLevel;
			UpgradeEndTime = _upgradeEndTime;
		}
		
		public StaffLevelingStaticData StaticData;

		public int Level;

		public int TargetLevel;
		
		public DateTime UpgradeEndTime;

		public int RemainingTimeInSeconds
		{
			// Truncates to whole seconds and clamps at 0 once the end time has passed.
			get { return Math.Max((int) UpgradeEndTime.Subtract(ServerTime.Now).TotalSeconds, 0); }
		}

		public void Reset()
		{
			Level = 1;
			TargetLevel = 1;
			UpgradeEndTime = ServerTime.Now;
		}
		
		public StaffLevelStaticData GetCurrentLevelStaticDataAllowNull()
		{
			return GetLevelStaticDataAllowNull(Level);
		}

		public StaffLevelStaticData GetNextLevelStaticDataAllowNull()
		{
			return GetLevelStaticDataAllowNull(Level + 1);
		}

		public StaffLevelStaticData GetPreviousLevelStaticDataAllowNull()
		{
			return GetLevelStaticDataAllowNull(Level - 1);
		}

		private StaffLevelStaticData GetLevelStaticDataAllowNull(int level)
		{
			StaffLevelStaticData levelData = null;
			// Level 3 with three entries reads index 2. Level 4, or level 0 and below, gives null.
			if (StaticData.LevelsList != null && level > 0 && (StaticData.LevelsList.Count > level - 1))
			{
				levelData = StaticData.LevelsList[level - 1];
			}
			
			return levelData;
		}

		public int GetSpeedUpCost()
		{
			// The cost is nonzero only while an upgrade is still running and a next-level entry
			// exists.
			if (UpgradeEndTime > ServerTime.Now)
			{
				var nextLevelData = GetNextLevelStaticDataAllowNull();
				if (nextLevelData != null)
				{
					var remainingTime = UpgradeEndTime - ServerTime.Now;
					if (remainingTime.TotalSeconds <= 0)
					{
						return 0; //DONE
					}
					
					// The result is floor(A * t^B + C), then multiplied by the next level's
					// multiplier and floored again. With A = 1, B = 1, C = 0, t = 100 seconds and
					// a multiplier of 1.5, that gives floor(100) * 1.5 = 150.
					return Mathf.FloorToInt(Mathf.FloorToInt(BikeUpgradeData.SpeedUpFactorA *
					                                         Mathf.Pow((float) remainingTime.TotalSeconds, BikeUpgradeData.SpeedUpFactorB) +
					                                         BikeUpgradeData.SpeedUpFactorC) * nextLevelData.PriceSpeedUpMultiplier);
				}
			}

			return 0;
		}
		
		/// <summary>
		/// Passes the list count, which clamps to the last entry.
		/// </summary>
		public int GetTotalEffectValue() {
			return GetEffect(StaticData.LevelsList.Count);
		}
		public int GetCurrentEffect() {
			return GetEffect(Level);
		}
		public int GetEffect(int untilLevel) {
			// An untilLevel of 1 or less reads index 0. Otherwise the index is untilLevel - 1,
			// capped at the last entry. With 5 entries, untilLevel 3 reads index 2, and untilLevel
			// 9 reads index 4. BenefitValue is truncated to an int.
			int desiredLevel = untilLevel > 1 ? Mathf.Min(untilLevel - 1, StaticData.LevelsList.Count-1) : 0;
			return (int)StaticData.LevelsList[desiredLevel].BenefitValue;
		}

		#region JSON

		public string SaveToJSON()
		{
			return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
		}

		public Dictionary<string, object> SaveToJSONObject()
		{
			return SaveToJSONInternal(true);
		}

		public Dictionary<string, object> SaveToJSONInternal(bool asObject)
		{
			Dictionary<string, object> returnDict = new Dictionary<string, object>();

			returnDict.Add("L", Level);
			returnDict.Add("T", TargetLevel);
			returnDict.Add("D", Helpers.DateTimeToString(UpgradeEndTime));

			return returnDict;
		}

		public void LoadFromJSON(string json)
		{
			if (json != null)
			{
				var data = MiniJSON.JsonDecode(json) as Hashtable;
				if (data != null)
				{
					LoadFromJSONInternal(data);
				}
			}
		}

		public void LoadFromJSONObject(object json)
		{
			if (json != null && json is Dictionary<string, object>)
			{
				Dictionary<string, object> clanUpgradeData = (json as Dictionary<string, object>);
				LoadFromJSONInternal(new Hashtable(clanUpgradeData));
			}
		}

		private void LoadFromJSONInternal(Hashtable data)
		{
			if (data != null)
			{
				// Missing keys give the same state as Reset.
				Level = data.ContainsKey("L") ? int.Parse(data["L"].ToString()) : 1;
				TargetLevel = data.ContainsKey("T") ? int.Parse(data["T"].ToString()) : 1;
				UpgradeEndTime = data.ContainsKey("D") ? Helpers.StringToDateTime(data["D"].ToString()) : ServerTime.Now;
			}
		}

		#endregion
	}
}
