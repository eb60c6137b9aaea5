using System;
using System.Collections;
using System.Collections.Generic;

using Selrolor.Playlive.Entities;
using TdF.ResourcesManagement;

namespace Selrolor.TdF
{
	/// <summary>
	/// One action's timed upgrade state: the current level, the level being upgraded to, and when
	/// that upgrade finishes.
	/// </summary>
	public class ActionLevelingData
	{
		public ActionLevelingStaticData StaticData;
		public int Level;
		public int TargetLevel;
		public DateTime UpgradeEndTime;

		public ActionLevelingData(ActionLevelingStaticData _staticData, int _level, int _targetLevel, DateTime _upgradeEndTime)
		{
			StaticData = _staticData;
			Level = _level;
			TargetLevel = _targetLevel;
			UpgradeEndTime = _upgradeEndTime;
		}

		/// <summary>
		/// Gets the remaining upgrade time in seconds.
		/// </summary>
		/// <value>The remaining time in seconds.</value>
		public int RemainingTimeInSeconds 
		{
			get 
			{
				// Clamped to 0 so a finished upgrade never reports negative time.
				return Math.Max((int)UpgradeEndTime.Subtract(ServerTime.Now).TotalSeconds, 0);
			}
		}

		/// <summary>
		/// Resets the ActionLevelingData.
		/// </summary>
		public void Reset()
		{
			// Levels start at 1, and an end time of now means no upgrade is running.
			Level = 1;
			TargetLevel = 1;
			UpgradeEndTime = ServerTime.Now;
		}

		/// <summary>
		/// Gets level data of current level, without checking if it's in range.
		/// </summary>
		/// <returns>Data of current level.</returns>
		public ActionLevelStaticData GetCurrentLevelStaticDataAllowNull() 
		{
			return GetLevelStaticDataAllowNull(Level);
		}
		
		/// <summary>
		/// Gets level data of next level, without checking if it's in range.
		/// </summary>
		/// <returns>Data of next level.</returns>
		public ActionLevelStaticData GetNextLevelStaticDataAllowNull() 
		{
			return GetLevelStaticDataAllowNull(Level + 1);
		}

		/// <summary>
		/// Gets level data of previous level, without checking if it's in range.
		/// </summary>
		/// <returns>Data of previous level.</returns>
		public ActionLevelStaticData GetPreviousLevelStaticDataAllowNull() 
		{
			return GetLevelStaticDataAllowNull(Level - 1);
		}
		
		/// <summary>
		/// Gets level data of given number of level, without checking if it's in range.
		/// </summary>
		/// <param name="level">The level number to check.</param>
		/// <returns>Data of level with specified number.</returns>
		private ActionLevelStaticData GetLevelStaticDataAllowNull(int level) 
		{
			ActionLevelStaticData levelStaticData = null;
			
			// Levels are 1-based: level 1 reads index 0, and 0, negative or past-the-end levels
			// give null.
			if (StaticData.LevelsList != null && level > 0 && StaticData.LevelsList.Count > level - 1) 
			{
				levelStaticData = StaticData.LevelsList[level - 1];
			}
			
			return levelStaticData;
		}

		/// <summary>
		/// Gets the speed up cost - cost for completing current upgrade.
		/// </summary>
		/// <returns>The speed up cost.</returns>
		public int GetSpeedUpCost() 
		{
			// Only an upgrade still running costs anything; one with no next level is free.
			if (UpgradeEndTime > ServerTime.Now) 
			{
				ActionLevelStaticData nextLevelStaticData = GetNextLevelStaticDataAllowNull();
				if (nextLevelStaticData != null)
				{
					TimeSpan remainingTimeSpan = (UpgradeEndTime - ServerTime.Now);
					if (remainingTimeSpan.TotalSeconds <= 0) 
					{
						return 0;
					}
					else
					{
						// Uses the bike upgrade curve a * t^b + c, floored, then scaled by the
						// next level's multiplier and floored again.
						return UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.FloorToInt(BikeUpgradeData.SpeedUpFactorA * UnityEngine.Mathf.Pow((float)remainingTimeSpan.TotalSeconds, BikeUpgradeData.SpeedUpFactorB) + BikeUpgradeData.SpeedUpFactorC) * nextLevelStaticData.PriceSpeedUpMultiplier);
					}
				}
			}

			return 0;
		}

		public int GetTotalEffectValue(int index)
		{
			return GetEffect(index, StaticData.LevelsList.Count);
		}

		public int GetCurrentEffect(int index)
		{
			return GetEffect(index, Level);
		}

		/// <summary>
		/// Sums the effect at this index over levels 1 to untilLevel, capped at the number of
		/// levels; an index out of range for a level adds 0.
		/// </summary>
		public int GetEffect(int index, int untilLevel)
		{
			int result = 0;
			for (int i = 0; i <=  untilLevel - 1 && i < StaticData.LevelsList.Count; i++)
			{
				if (index >= 0 && index < StaticData.LevelsList[i].EffectParamsValuesList.Count)
				{
					result += StaticData.LevelsList[i].EffectParamsValuesList[index];
				}
			}
			return result;
		}

		/// <summary>
		/// Saves the action leveling data to json.
		/// </summary>
		/// <returns>Json as string.</returns>
		public string SaveToJSON()
		{
			Hashtable data = new Hashtable(SaveToJSONInternal(false));
		
			return MiniJSON.JsonEncode(data);
		}

		/// <summary>
		/// Saves the action leveling data to json Object (used when serializing to other structure).
		/// </summary>
		/// <returns>Json as Object.</returns>
		public Dictionary<string, object> SaveToJSONObject() 
		{
			return SaveToJSONInternal(true);
		}
		
		/// <summary>
		/// Saves the action leveling data to json.
		/// </summary>
		/// <returns>Json as Dictionary string / object.</returns>
		/// <param name="asObject">If set to <c>true</c> as object.</param>
		public Dictionary<string, object> SaveToJSONInternal(bool asObject) 
		{
			Dictionary<string, object> data = new Dictionary<string, object>();

			// Short keys L, T and D must match the ones read in LoadFromJSONInternal.
			data.Add("L", Level);
			data.Add("T", TargetLevel);
			data.Add("D", Helpers.DateTimeToString(UpgradeEndTime));
		
			return data;
		}

		/// <summary>
		/// Loads the ActionLevelingData basing on json string.
		/// </summary>
		/// <param name="json">Json string, that will be deserialized and mixed with the object.</param>
		public void LoadFromJSON(string json)
		{
			if (json != null)
			{
				Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
			
				if (data != null)
				{
					LoadFromJSONInternal(data);
				}
			}
		}

		/// <summary>
		/// Loads the ActionLevelingData basing on json Object (used when serializing to other structure).
		/// </summary>
		/// <param name="json">Json Object that will deserialized and mixed with the ActionLevelingData object.</param>
		public void LoadFromJSONObject(System.Object json)
		{
			if (json != null && json is Dictionary<string, object>)
			{
				Dictionary<string, object>  data = (Dictionary<string, object>)json;
				// The dictionary is copied into a Hashtable so both load paths share one parser.
				LoadFromJSONInternal(new Hashtable(data));
			}
		}
		
		/// <summary>
		/// Loads the ActionLevelingData basing on deserialized json data.
		/// </summary>
		/// <param name="data">Data Object that will deserialized and mixed with the ActionLevelingData object.</param>
		private void LoadFromJSONInternal(Hashtable data)
		{
			if (data != null)
			{
				// Missing keys fall back to the Reset state: level 1, target 1, end time now.
				Level = data.ContainsKey("L") ? int.Parse(data["L"].ToString()) : 1;
				TargetLevel = data.ContainsKey("T") ? int.Parse(data["T"].ToString()) : 1;
				UpgradeEndTime = data.ContainsKey("D") ? Helpers.StringToDateTime(data["D"].ToString()) : ServerTime.Now;
			}
		}
	}
}
