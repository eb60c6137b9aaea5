/*
 * Represents one daily task: its type, the day it appeared, a goal, current progress, a reward id
 * and a claimed flag. The task round-trips through a short-keyed dictionary. SaveToJSON encodes
 * that dictionary as a string with MiniJSON, and SaveToJSONObject returns the dictionary itself.
 * LoadFromJSON and LoadFromJSONObject accept those two forms and share one loader that updates
 * only the keys present. GetTitle and GetDescription map the task type to localization keys and
 * return the localized text.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selrolor.TdF
{
    public class DailyTaskData
    {
        public DailyTaskType DailyTaskType;
        public int DayWhenAppeared;
        public int Goal;
        public int CurrentAmount;
        public int RewardId;
        public bool Claimed;

        /// <summary>
        /// Every field keeps its default value until a Load method fills it.
        /// </summary>
        public DailyTaskData()
        {

        }

        public DailyTaskData(DailyTaskType _type, int _dayWhenAppeared, int _goal, int _currentAmount, int _rewardId, bool _claimed)
        {
            DailyTaskType = _type;
            DayWhenAppeared = _dayWhenAppeared;
            Goal = _goal;
            CurrentAmount = _currentAmount;
            RewardId = _rewardId;
            Claimed = _claimed;
        }

        public string SaveToJSON()
        {
            // The dictionary is wrapped in a Hashtable before encoding, and the resulting string
            // is the form LoadFromJSON decodes.
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        public Dictionary<string, object> SaveToJSONObject()
        {
            // Returns the unencoded dictionary, which is the form LoadFromJSONObject reads back.
            return SaveToJSONInternal(true);
        }

        /// <summary>
        /// The keys are type, time for DayWhenAppeared, g for Goal, r for CurrentAmount, rewId and
        /// c. The enum is stored as its int and Claimed as 1 or 0, so a claimed task writes c = 1.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            json.Add("type", (int)DailyTaskType);
            json.Add("time", DayWhenAppeared);
            json.Add("g", Goal);
            json.Add("r", CurrentAmount);
            json.Add("rewId", RewardId);
            json.Add("c", Claimed ? 1 : 0);
            return json;
        }

        public void LoadFromJSON(string json)
        {
            if (json != null)
            {
                // A null string is ignored, and a null decode result leaves every field unchanged.
                Hashtable deserializedJson = (Hashtable)MiniJSON.JsonDecode(json);
                if (deserializedJson != null)
                {
                    LoadFromJSONInternal(deserializedJson);
                }
            }
        }

        public void LoadFromJSONObject(object json)
        {
            // A value that is not a Dictionary<string, object> is ignored. A matching one is
            // copied into a Hashtable so that both load paths share LoadFromJSONInternal.
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> dictJson = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(dictJson));
            }
        }

        /// <summary>
        /// Each key is optional, and a missing key keeps the field's current value, so a partial
        /// record merges into an existing task. Values go through ToString before int.Parse, so
        /// numbers and numeric strings both load, while non-integer text throws FormatException.
        /// </summary>
        void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                if (data.ContainsKey("type"))
                {
                    DailyTaskType = (DailyTaskType)int.Parse(data["type"].ToString());
                }
                if (data.ContainsKey("time"))
                {
                    DayWhenAppeared = int.Parse(data["time"].ToString());
                }
                if (data.ContainsKey("g"))
                {
                    Goal = int.Parse(data["g"].ToString());
                }
                if (data.ContainsKey("r"))
                {
                    CurrentAmount = int.Parse(data["r"].ToString());
                }
                if (data.ContainsKey("rewId"))
                {
                    RewardId = int.Parse(data["rewId"].ToString());
                }
                if (data.ContainsKey("c"))
                {
                    // Only the value 1 counts as claimed; 0, 2 or any other integer loads as
                    // false.
                    Claimed = int.Parse(data["c"].ToString()) == 1;
                }
            }
        }

        /// <summary>
        /// Progress at or above the goal counts as achieved: with a goal of 5, both 5 and 7 done
        /// are achieved. A goal of 0 is achieved at any non-negative amount.
        /// </summary>
        public bool IsAchieved()
        {
            return CurrentAmount >= Goal;
        }

        public string GetTitle()
        {
            string title = string.Empty;
            // Each listed task type maps to one title key; a type not listed leaves the key empty
            // before the lookup.
            switch(DailyTaskType)
            {
                case DailyTaskType.PLAY_X_CAREER:
                    title = "ID_DAILY_TASK_TITLE_PLAY_X_CAREER";
                    break;
                case DailyTaskType.PLAY_X_DAILY_CHALLENGE:
                    title = "ID_DAILY_TASK_TITLE_PLAY_X_DAILY_CHALLENGE";
                    break;
                case DailyTaskType.PLAY_X_MULTI_EVENTS:
                    title = "ID_DAILY_TASK_TITLE_PLAY_X_MULTI_EVENTS";
                    break;
                case DailyTaskType.COLLECT_X_SOFT:
                    title = "ID_DAILY_TASK_TITLE_COLLECT_X_SOFT";
                    break;
                case DailyTaskType.COLLECT_X_BIKE:
                    title = "ID_DAILY_TASK_TITLE_COLLECT_X_BIKE";
                    break;
                case DailyTaskType.TRAIN_X_CYCLISTS:
                    title = "ID_DAILY_TASK_TITLE_TRAIN_X_CYCLISTS";
                    break;
                case DailyTaskType.USE_X_BOOSTERS:
                    title = "ID_DAILY_TASK_TITLE_USE_X_BOOSTERS";
                    break;
                case DailyTaskType.SPENT_X_STAMINA:
                    title = "ID_DAILY_TASK_TITLE_SPENT_X_STAMINA";
                    break;
                case DailyTaskType.FINISH_ALL_ABOVE:
                    title = "ID_DAILY_TASK_TITLE_FINISH_ALL_ABOVE";
                    break;
                case DailyTaskType.WIN_X_CAREER_STAGES:
                    title = "ID_DAILY_TASK_TITLE_WIN_X_CAREER_STAGES";
                    break;
                case DailyTaskType.WIN_X_DAILY_CHALLENGE:
                    title = "ID_DAILY_TASK_TITLE_WIN_X_DAILY_CHALLENGE";
                    break;
                case DailyTaskType.WIN_X_MULTI_EVENT:
                    title = "ID_DAILY_TASK_TITLE_WIN_X_MULTI_EVENT";
                    break;
                case DailyTaskType.WIN_X_ONE_ON_ONE_IN_A_ROW:
                    title = "ID_DAILY_TASK_TITLE_WIN_X_ONE_ON_ONE_IN_A_ROW";
                    break;
                default:
                    break;
            }
            return global::TdF.Localization.LocalizationManager.Instance.GetLocalizedString(title);
        }

	    /// <summary>
	    /// singular picks the key variant ending in _SINGLE. Every {1} in the localized text is
	    /// then replaced by Goal, so with Goal 3 each {1} becomes 3.
	    /// </summary>
	    public string GetDescription(bool singular)
        {
            string description = string.Empty;
            switch (DailyTaskType)
            {
                case DailyTaskType.PLAY_X_CAREER:
                    description = singular ? "ID_DAILY_TASK_DESC_PLAY_X_CAREER_SINGLE" : "ID_DAILY_TASK_DESC_PLAY_X_CAREER";
                    break;
                case DailyTaskType.PLAY_X_DAILY_CHALLENGE:
                    description = singular ? "ID_DAILY_TASK_DESC_PLAY_X_DAILY_CHALLENGE_SINGLE" : "ID_DAILY_TASK_DESC_PLAY_X_DAILY_CHALLENGE";
                    break;
                case DailyTaskType.PLAY_X_MULTI_EVENTS:
                    description = singular ? "ID_DAILY_TASK_DESC_PLAY_X_MULTI_EVENTS_SINGLE" : "ID_DAILY_TASK_DESC_PLAY_X_MULTI_EVENTS";
                    break;
                case DailyTaskType.COLLECT_X_SOFT:
                    description = singular ? "ID_DAILY_TASK_DESC_COLLECT_X_SOFT_SINGLE" : "ID_DAILY_TASK_DESC_COLLECT_X_SOFT";
                    break;
                case DailyTaskType.COLLECT_X_BIKE:
                    description = singular ? "ID_DAILY_TASK_DESC_COLLECT_X_BIKE_SINGLE" : "ID_DAILY_TASK_DESC_COLLECT_X_BIKE";
                    break;
                case DailyTaskType.TRAIN_X_CYCLISTS:
                    description = singular ? "ID_DAILY_TASK_DESC_TRAIN_X_CYCLISTS_SINGLE" : "ID_DAILY_TASK_DESC_TRAIN_X_CYCLISTS";
                    break;
                case DailyTaskType.USE_X_BOOSTERS:
                    description = singular ? "ID_DAILY_TASK_DESC_USE_X_BOOSTERS_SINGLE" : "ID_DAILY_TASK_DESC_USE_X_BOOSTERS";
                    break;
                case DailyTaskType.SPENT_X_STAMINA:
                    description = singular ? "ID_DAILY_TASK_DESC_SPENT_X_STAMINA_SINGLE" : "ID_DAILY_TASK_DESC_SPENT_X_STAMINA";
                    break;
                case DailyTaskType.FINISH_ALL_ABOVE:
                    description = singular ? "ID_DAILY_TASK_DESC_FINISH_ALL_ABOVE_SINGLE" : "ID_DAILY_TASK_DESC_FINISH_ALL_ABOVE";
                    break;
                case DailyTaskType.WIN_X_CAREER_STAGES:
                    description = singular ? "ID_DAILY_TASK_DESC_WIN_X_CAREER_STAGES_SINGLE" : "ID_DAILY_TASK_DESC_WIN_X_CAREER_STAGES";
                    break;
                case DailyTaskType.WIN_X_DAILY_CHALLENGE:
                    description = singular ? "ID_DAILY_TASK_DESC_WIN_X_DAILY_CHALLENGE_SINGLE" : "ID_DAILY_TASK_DESC_WIN_X_DAILY_CHALLENGE";
                    break;
                case DailyTaskType.WIN_X_MULTI_EVENT:
                    description = singular ? "ID_DAILY_TASK_DESC_WIN_X_MULTI_EVENT_SINGLE" : "ID_DAILY_TASK_DESC_WIN_X_MULTI_EVENT";
                    break;
                case DailyTaskType.WIN_X_ONE_ON_ONE_IN_A_ROW:
                    description = singular ? "ID_DAILY_TASK_DESC_WIN_X_ONE_ON_ONE_IN_A_ROW_SINGLE" : "ID_DAILY_TASK_DESC_WIN_X_ONE_ON_ONE_IN_A_ROW";
                    break;
                default:
                    break;
            }
            return global::TdF.Localization.LocalizationManager.Instance.GetLocalizedString(description).Replace("{1}", Goal.ToString());
        }
    }
}
