/*
 * Tracks one rate-the-app trigger: its static rules, a counter, and when it last fired.
 * IsConditionMet passes only when five checks all hold: the counter reached the target, this
 * trigger's own wait has passed, the wait since any trigger has passed, enough sessions have been
 * played, and enough sessions have passed since a not-liked answer. Reset restarts this trigger's
 * wait and zeroes its counter. Save and load use the keys T (condition type), D (date) and V
 * (value).
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Selrolor.Playlive.Common;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
    public class RateAppConditionData
    {
        public RateAppConditionStaticData StaticData;

        public DateTime LastTriggerTime;

        public int CurrentConditionValue;
        
        public RateAppConditionData(RateAppConditionStaticData _staticData)
        {
            StaticData = _staticData;
            // A fixed past date, so a new condition's own waiting check depends only on its
            // configured minutes.
            LastTriggerTime = new DateTime(2000, 1, 1);
            CurrentConditionValue = 0;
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
            
            returnDict.Add("T", (int)StaticData.ConditionType);
            returnDict.Add("D", Helpers.DateTimeToString(LastTriggerTime));
            returnDict.Add("V", CurrentConditionValue);
            
            return returnDict;
        }

        public void LoadFromJSON(string json)
        {
            if( json != null )
            {
                var data = MiniJSON.JsonDecode(json) as Hashtable;
                if( data != null )
                {
                    LoadFromJSONInternal(data);
                }
            }
        }

        public void LoadFromJSONObject(object json)
        {
            if( json != null && json is Dictionary<string, object> )
            {
                Dictionary<string, object> clanUpgradeData = (json as Dictionary<string, object>);
                LoadFromJSONInternal(new Hashtable(clanUpgradeData));
            }
        }

        private void LoadFromJSONInternal(Hashtable data)
        {
            if( data != null )
            {
                // Matches the saved type against the loaded conditions. If none matches, Find
                // returns null and StaticData is null. Unlike other loaders here, all three keys
                // are read without a presence check.
                StaticData = Singleton<GameDataManager>.Instance.RateAppConditions.Find(c => (int)c.ConditionType == int.Parse(data["T"].ToString()));
                LastTriggerTime = Helpers.StringToDateTime(data["D"].ToString());
                CurrentConditionValue = int.Parse(data["V"].ToString());
            }
        }
        
        #endregion
        
        public bool IsConditionMet(DateTime anyOtherTriggerLastDate, bool resetValue = true)
        {
            // A target of zero or less never passes. For example, with a target of 3, a value of 3
            // passes and a value of 2 does not.
            var conditionMet = StaticData.ConditionValue > 0 && StaticData.ConditionValue <= CurrentConditionValue;
            // With a 60-minute wait and a last trigger 30 minutes ago, 30 minutes ago is not
            // earlier than 60 minutes ago, so this check is false.
            var timeMet = LastTriggerTime < ServerTime.Now - new TimeSpan(0, StaticData.TimeInMinutesToNotShowAgain, 0);
            // The caller passes in the latest time any rate-app trigger fired, so one trigger
            // blocks the others for this many minutes.
            var anythingTimeMet = anyOtherTriggerLastDate < ServerTime.Now - new TimeSpan(0, StaticData.TimeInMinutesToNotShowAgainAnything, 0);
            var sessionsMet = Singleton<GameDataManager>.Instance.PlayerStateData.SessionNumber >= StaticData.ShowRateAppAfterThisAmountOfSessions;
            // Compares the sessions counted since a not-liked answer against the configured block
            // length.
            var notLikedMet = Singleton<GameDataManager>.Instance.PlayerStateData.SessionNumberFromNotLiked >= StaticData.BlockForAmountOfSessionIfNotLiked;
            return conditionMet && timeMet && anythingTimeMet && sessionsMet && notLikedMet;
        }

        /// <summary>
        /// Called after the trigger fires. The wait starts from now and the counter starts over.
        /// </summary>
        public void Reset()
        {
            LastTriggerTime = ServerTime.Now;
            CurrentConditionValue = 0;
        }
    }
}
