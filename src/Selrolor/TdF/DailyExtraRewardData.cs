/*
 * Holds one day's extra-reward choice: the day it was made for, three slot reward IDs, the chosen
 * slot and a bike-part level. It saves and loads through the same flat key map as the daily
 * challenge data, either as a JSON string or as a dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.TdF
{
    public class DailyExtraRewardData
    {
        public int SelectedForDay;
        public int Slot1RewardId;
        public int Slot2RewardId;
        public int Slot3RewardId;
        public int SelectedSlotId;
        public int SelectedBikePartLevel;

        public DailyExtraRewardData(int day, int slot1, int slot2, int slot3, int selectedSlotId, int selectedBikeLevel)
        {
            SelectedForDay = day;
            Slot1RewardId = slot1;
            Slot2RewardId = slot2;
            Slot3RewardId = slot3;
            SelectedSlotId = selectedSlotId;
            SelectedBikePartLevel = selectedBikeLevel;
        }

        public string SaveToJSON() => MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));

        /// <summary>
        /// No field is nested, so both save forms build the same map.
        /// </summary>
        public Dictionary<string, object> SaveToJSONObject() => SaveToJSONInternal(true);

        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            // Values are stored as ints. The loader parses them through ToString, so maps decoded
            // from JSON and live dictionaries both load.
            Dictionary<string, object> data = new Dictionary<string, object>();

            data.Add("D", SelectedForDay);
            data.Add("S1", Slot1RewardId);
            data.Add("S2", Slot2RewardId);
            data.Add("S3", Slot3RewardId);
            data.Add("SS", SelectedSlotId);
            data.Add("BP", SelectedBikePartLevel);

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
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> dictData = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(dictData));
            }
        }

        private void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                // Every missing key resets its field rather than keeping the current value: 0 for
                // the day, slots and selection, and 2 for the bike-part level. Loading an empty
                // map therefore yields day 0 with level 2.
                SelectedForDay = data.ContainsKey("D") ? int.Parse(data["D"].ToString()) : 0;
                Slot1RewardId = data.ContainsKey("S1") ? int.Parse(data["S1"].ToString()) : 0;
                Slot2RewardId = data.ContainsKey("S2") ? int.Parse(data["S2"].ToString()) : 0;
                Slot3RewardId = data.ContainsKey("S3") ? int.Parse(data["S3"].ToString()) : 0;
                SelectedSlotId = data.ContainsKey("SS") ? int.Parse(data["SS"].ToString()) : 0;
                SelectedBikePartLevel = data.ContainsKey("BP") ? int.Parse(data["BP"].ToString()) : 2;
            }
        }
    }
}
