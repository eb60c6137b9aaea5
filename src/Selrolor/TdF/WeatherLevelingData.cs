/*
 * Tracks one weather upgrade track: its current level, the level an upgrade is heading to, and
 * when that upgrade ends. Per-level data comes from a shared WeatherLevelingStaticData, where
 * level N sits at index N-1 of LevelsList. Remaining time and speed-up price are measured from
 * ServerTime.Now, so both shrink as server time moves. The effect getters add up per-level bonuses
 * from level 1 upward, and the JSON methods store only Level, TargetLevel and the end time.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Selrolor.TdF;
using System.Linq;
using UnityEngine;

namespace Selrolor.TdF
{
    public class WeatherLevelingData
    {
        /// <summary>
        /// Shared per-level table; every lookup and bonus sum reads its LevelsList, so it must be
        /// set before those methods are called.
        /// </summary>
        public WeatherLevelingStaticData StaticData;

        /// <summary>
        /// Current level
        /// </summary>
        public int Level;

        /// <summary>
        /// Level we are upgrading to, when upgrade is done, we are at this level [Level will equal targetLevel]
        /// </summary>
        public int TargetLevel;

        /// <summary>
        /// When we are done with an upgrade
        /// </summary>
        public DateTime UpgradeEndTime;

        public WeatherLevelingData(WeatherLevelingStaticData _staticData, int _level, int _targetLevel, DateTime _upgradeEndTime)
        {
            StaticData = _staticData;
            Level = _level;
            TargetLevel = _targetLevel;
            UpgradeEndTime = _upgradeEndTime;
        }

        #region REMAINING TIME & SPEEDUP
        /// <summary>
        /// Remaining time for an upgrade to finish, 0 if finished
        /// </summary>
        public int RemainingTimeInSeconds
        {
            // Truncates toward zero and clamps at zero: 2.9 seconds left reads as 2, and an end
            // time already past reads as 0.
            get
            {
                return Math.Max((int)UpgradeEndTime.Subtract(ServerTime.Now).TotalSeconds, 0);
            }
        }
        #endregion

        public void Reset()
        {
            // Returns to level 1 with no upgrade pending, so RemainingTimeInSeconds and
            // GetSpeedUpCost both give 0.
            Level = 1;
            TargetLevel = 1;
            UpgradeEndTime = ServerTime.Now;
        }

        #region LEVEL GET HELPERS
        /// <summary>
        /// Return level data for current level, allows null if at maximum or minimum level
        /// </summary>
        /// <returns></returns>
        public WeatherLevelStaticData GetCurrentLevelStaticDataAllowNull()
        {
            return GetLevelStaticDataAllowNull(Level);
        }
        /// <summary>
        /// Return level data for next level, allows null if at maximum or minimum level
        /// </summary>
        /// <returns></returns>
        public WeatherLevelStaticData GetNextLevelStaticDataAllowNull()
        {
            return GetLevelStaticDataAllowNull(Level + 1);
        }
        /// <summary>
        /// Return level data for previous level, allows null if at maximum or minimum level
        /// </summary>
        /// <returns></returns>
        public WeatherLevelStaticData GetPreviousLevelStaticDataAllowNull()
        {
            return GetLevelStaticDataAllowNull(Level - 1);
        }

        /// <summary>
        /// Levels are 1-based while LevelsList is 0-based, so level 3 reads index 2; a level above
        /// the list's size, or a missing list, gives null.
        /// </summary>
        private WeatherLevelStaticData GetLevelStaticDataAllowNull(int level)
        {
            WeatherLevelStaticData result = null;

            if (StaticData.LevelsList != null && StaticData.LevelsList.Count > level - 1)
            {
                result = StaticData.LevelsList[level - 1];
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Gets the cost of speed up in lightning bolts
        /// </summary>
        /// <returns></returns>
        public int GetSpeedUpCost()
        {
            // The price applies to the upgrade in progress, so it reads the next level's data;
            // with no pending time or no next level the cost is 0.
            if (this.UpgradeEndTime > ServerTime.Now)
            {
                WeatherLevelStaticData currentLevelData = this.GetNextLevelStaticDataAllowNull();
                if (currentLevelData != null)
                {
                    // Cost is floor(A * seconds^B + C) times the next level's
                    // PriceSpeedUpMultiplier, floored again, with A, B and C from BikeUpgradeData:
                    // an inner floor of 12 and a multiplier of 1.5 give 18. Now is read again
                    // here, so the guard below returns 0 if the end time passed since the first
                    // check.
                    TimeSpan remainingTime = this.UpgradeEndTime - ServerTime.Now;
                    if (remainingTime.TotalSeconds <= 0) { return 0; }

                    // same as for bike and staff, see BikeUpgradeData.cs, BikeEffectsSystem.cs
                    return Mathf.FloorToInt(Mathf.FloorToInt(BikeUpgradeData.SpeedUpFactorA * Mathf.Pow((float)remainingTime.TotalSeconds, BikeUpgradeData.SpeedUpFactorB) + BikeUpgradeData.SpeedUpFactorC) * currentLevelData.PriceSpeedUpMultiplier);
                }
            }
            return 0;
        }

        #region BENEFITS
        public int GetTotalEffectValue(bool staminaEffect)
        {
            // Sums every level in the list, giving the value at maximum level.
            return GetEffect(staminaEffect, StaticData.LevelsList.Count);
        }

        public int GetTotalDisplayEffectValue(bool staminaEffect)
        {
            return GetDisplayEffect(staminaEffect, StaticData.LevelsList.Count);
        }

        public int GetCurrentEffect(bool staminaEffect)
        {
            return GetEffect(staminaEffect, Level);
        }

        public int GetCurrentDisplayEffect(bool staminaEffect)
        {
            return GetDisplayEffect(staminaEffect, Level);
        }

        /// <summary>
        /// Adds the stamina or speed bonus of levels 1 through untilLevel, capped at the list size,
        /// and truncates only the final float: bonuses 1.5, 2.5 and 0.7 give 4 for untilLevel 2 and
        /// also 4 for untilLevel 3 (4.7); untilLevel 0 or below gives 0.
        /// </summary>
        public int GetEffect(bool staminaEffect, int untilLevel)
        {
            float result = 0f;

            for (int i = 0; i <= untilLevel - 1 && i < StaticData.LevelsList.Count; ++i)
            {
                result += staminaEffect ? StaticData.LevelsList[i].StaminaBonus : StaticData.LevelsList[i].SpeedBonus;
            }

            return (int) result;
        }

        /// <summary>
        /// Same summing and truncation as GetEffect, but over the display values, so its result can
        /// differ from GetEffect's.
        /// </summary>
        public int GetDisplayEffect(bool staminaEffect, int untilLevel)
        {
            float result = 0f;

            for (int i = 0; i <= untilLevel - 1 && i < StaticData.LevelsList.Count; ++i)
            {
                result += staminaEffect ? StaticData.LevelsList[i].StaminaBonusDisplayVal : StaticData.LevelsList[i].SpeedBonusDisplayVal;
            }

            return (int)result;
        }
        #endregion

        #region JSON
        public string SaveToJSON()
        {
            // MiniJSON encodes a Hashtable, so the dictionary is copied into one first.
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }

        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            // The keys L, T and D must match the ones LoadFromJSONInternal reads.
            data.Add("L", Level);
            data.Add("T", TargetLevel);
            data.Add("D", Helpers.DateTimeToString(UpgradeEndTime));

            return data;
        }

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

        public void LoadFromJSONObject(object json)
        {
            // Only a Dictionary<string, object> is accepted; any other object leaves the current
            // values unchanged.
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> data = json as Dictionary<string, object>;

                LoadFromJSONInternal(new Hashtable(data));
            }
        }

        private void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                // Each missing key falls back to the Reset values (level 1, end time now); a
                // present value that is not an integer makes int.Parse throw.
                Level = data.ContainsKey("L") ? int.Parse(data["L"].ToString()) : 1;
                TargetLevel = data.ContainsKey("T") ? int.Parse(data["T"].ToString()) : 1;
                UpgradeEndTime = data.ContainsKey("D") ? Helpers.StringToDateTime(data["D"].ToString()) : ServerTime.Now;
            }
        }
        #endregion
    }
}
