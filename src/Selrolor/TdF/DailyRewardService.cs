/*
 * Keeps the player's per-day extra reward choices as a list of DailyExtraRewardData records, each
 * tagged with the day it belongs to. A record for a day is created on first request, with three
 * slot levels drawn at random from the current daily reward's probability arrays. It is updated
 * later when the player picks a slot. Every change is persisted through PlayerProfile, and the
 * save methods write the list either as a JSON string or as a nested dictionary. Loading rebuilds
 * the list from the same "DER_" keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TdF.Player;
using UnityEngine;

namespace Selrolor.TdF
{
    public class DailyRewardService : IDailyRewardService
    {
        /// <summary>
        /// Records are looked up by their SelectedForDay value, not by position, and the list order
        /// changes whenever it is saved.
        /// </summary>
        private List<DailyExtraRewardData> selectedRewardsForDay = new List<DailyExtraRewardData>();

        #region constructor

        public DailyRewardService()
        {
        }

        #endregion

        #region save / load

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
            Dictionary<string, object> hashtable = new Dictionary<string, object>();

            int currentDailyReward = GetCurrentDailyRewardDay();

            //the rewardsForDays have to be ordered descendent, as some of them are deleted; the DailyExtraRewardData positions in the list don't represent the reward day
            if (selectedRewardsForDay != null && selectedRewardsForDay.Count > 0)
            {
                // Sorting rewrites the stored list itself, newest day first, so the cap below
                // keeps the most recent days; for days 3, 9 and 5 the keys become DER_0 = day 9,
                // DER_1 = day 5, DER_2 = day 3.
                selectedRewardsForDay = selectedRewardsForDay.OrderByDescending(r => r.SelectedForDay).ToList();
            }
            for (int i = 0; i < selectedRewardsForDay.Count; i++)
            {
                DailyExtraRewardData data = selectedRewardsForDay[i];
                if (asObject)
                {
                    hashtable.Add("DER_" + i, selectedRewardsForDay[i].SaveToJSONObject());
                }
                else
                {
                    hashtable.Add("DER_" + i, selectedRewardsForDay[i].SaveToJSON());
                }

                // The check runs after the add, so indexes 0 to 6 are written and at most seven
                // records are saved.
                if (i > 5)
                {
                    break;
                }
            }
            return hashtable;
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
            if (json != null &&
                json is Dictionary<string, System.Object>)
            {
                IDictionary data = json as Dictionary<string, System.Object>;
                LoadFromJSONInternal(new Hashtable(data));
            }
        }

        private void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                if (selectedRewardsForDay == null)
                {
                    selectedRewardsForDay = new List<DailyExtraRewardData>();
                }
                selectedRewardsForDay.Clear();
                // Keys are read in order from DER_0 up to DER_20 and reading stops at the first
                // missing key, so a gap drops every later record.
                for (int i = 0; i <= 20; i++)
                {
                    string rewardKey = "DER_" + i;
                    if (data.ContainsKey(rewardKey))
                    {
                        // After Clear the count equals i at each step, so a fresh placeholder
                        // record is added for each key before its data is loaded into it.
                        if (i >= selectedRewardsForDay.Count)
                        {
                            selectedRewardsForDay.Add(new DailyExtraRewardData(0, 0, 0, 0, 0, 2));
                        }
                        // The entry is a string when it was saved through SaveToJSON and a
                        // dictionary when it was saved through SaveToJSONObject.
                        if (data[rewardKey] is string)
                        {
                            selectedRewardsForDay[i].LoadFromJSON((string)data[rewardKey]);
                        }
                        else
                        {
                            selectedRewardsForDay[i].LoadFromJSONObject(data[rewardKey]);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        #endregion

        public void SetExtraRewardForDay(int day, int extraRewardSlotId)
        {
            // An existing record for the day only has its chosen slot changed; its rolled slot
            // levels stay as they were.
            DailyExtraRewardData data = selectedRewardsForDay.Find(r => r.SelectedForDay == day);
            if (data != null)
            {
                data.SelectedSlotId = extraRewardSlotId;
            }
            else
            {               
                var defaultRewardForDay = GetCurrencyDailyReward();
                int slot1RewardLevel = 0;
                int slot2RewardLevel = 0;
                int slot3RewardLevel = 0;
                if (defaultRewardForDay != null)
                {
                    // Each slot level is a random element of that slot's array; the integer
                    // RandomRange excludes its upper bound, so an array of 4 yields an index from
                    // 0 to 3. A missing or empty array, or no reward for today, leaves the level
                    // at 0.
                    slot1RewardLevel = defaultRewardForDay.Slot1Probabilities != null && defaultRewardForDay.Slot1Probabilities.Length > 0 ? defaultRewardForDay.Slot1Probabilities[UnityEngine.Random.RandomRange(0, defaultRewardForDay.Slot1Probabilities.Length)] : 0;
                    slot2RewardLevel = defaultRewardForDay.Slot2Probabilities != null && defaultRewardForDay.Slot2Probabilities.Length > 0 ? defaultRewardForDay.Slot2Probabilities[UnityEngine.Random.RandomRange(0, defaultRewardForDay.Slot2Probabilities.Length)] : 0;
                    slot3RewardLevel = defaultRewardForDay.Slot3Probabilities != null && defaultRewardForDay.Slot3Probabilities.Length > 0 ? defaultRewardForDay.Slot3Probabilities[UnityEngine.Random.RandomRange(0, defaultRewardForDay.Slot3Probabilities.Length)] : 0;
                }

                List<BikePartItemReward> generatedBikeParts = BikeManager.RandomizeBikePartRewards(1, 1, true, DailyRewardData.GetBikePartType(slot1RewardLevel, slot2RewardLevel, slot3RewardLevel));
                // The item level comes from one generated bike part whose type is derived from the
                // three levels, and falls back to 2 when no part is produced.
                var itemLevel = generatedBikeParts != null && generatedBikeParts.Count > 0 ? generatedBikeParts[0].Item.Level : 2;

                selectedRewardsForDay.Add(new DailyExtraRewardData(day, slot1RewardLevel, slot2RewardLevel, slot3RewardLevel, extraRewardSlotId, itemLevel));
            }
            // Every call saves immediately, including when GetExtraRewardDataForDay uses this
            // method to create a record.
            Save(true);
        }

        public int GetExtraRewardForDay(int day)
        {
            DailyExtraRewardData data = selectedRewardsForDay.Find(r => r.SelectedForDay == day);
            if (data != null)
            {
                // Slots are numbered 1 to 3; slot 0 or any other value gives -1, the same as a
                // missing record.
                if (data.SelectedSlotId == 1)
                {
                    return data.Slot1RewardId;
                }
                else if (data.SelectedSlotId == 2)
                {
                    return data.Slot2RewardId;
                }

                else if (data.SelectedSlotId == 3)
                {
                    return data.Slot3RewardId;
                }
            }
            return -1;
        }

        public int GetExtraRewardSelectedSlotForDay(int day)
        {
            DailyExtraRewardData data = selectedRewardsForDay.Find(r => r.SelectedForDay == day);
            if (data != null)
            {
                return data.SelectedSlotId;
            }
            // 0 means no record exists for the day; it is also the slot value given to records
            // created by GetExtraRewardDataForDay.
            return 0;
        }

        public DailyExtraRewardData GetExtraRewardDataForDay(int day)
        {
            DailyExtraRewardData data = selectedRewardsForDay.Find(r => r.SelectedForDay == day);
            if (data != null)
            {
                return data;
            }
            else
            {
                // Creating the record with slot 0 rolls its levels and saves it, so the second
                // Find returns the new record.
                SetExtraRewardForDay(day, 0);
                return selectedRewardsForDay.Find(r => r.SelectedForDay == day);
            }
        }

        #region DEBUG

        public void PushRewardsADay_DEBUG()
        {
            for (int i = 0; i < selectedRewardsForDay.Count; i++)
            {
                // Shifts every record one day earlier, so the record for day 5 is then found under
                // day 4.
                selectedRewardsForDay[i].SelectedForDay--;
            }

            Save(true);
        }

        public void Reset_DEBUG()
        {
            selectedRewardsForDay.Clear();
            Save(true);
        }

        #endregion

        #region methods

        public int GetCurrentDailyRewardDay()
        {
            return DailyRewardsContainer.GetCurrentDay();
        }

        #endregion

        #region save data

        void Save(bool saveImmediately)
        {
            Singleton<PlayerProfile>.Instance.SaveDailyRewardData(saveImmediately);
        }

        #endregion

        private DailyRewardData GetCurrencyDailyReward()
        {
            // The day-in-row count is clamped first and then used as the key into the selected
            // daily rewards; a missing key or a null list gives null.
            int clampedDayInRow = DailyRewardsContainer.GetClampedDayInRow(PlayerProfile.Instance.GetDaysInRow_DailyReward());
            var dailyRewardDatasList = DailyRewardsContainer.SelectDailyRewardsFromList(GameDataManager.Instance.DailyRewardsList);

            return dailyRewardDatasList != null && dailyRewardDatasList.ContainsKey(clampedDayInRow) ? dailyRewardDatasList[clampedDayInRow] : null;
        }
    }
}
