using System;
using System.Collections.Generic;
using System.Collections;
using TdF.Player;
using Selrolor.Playlive.Common;
using UnityEngine.Serialization;

namespace Selrolor.TdF
{
    /// <summary>
    /// Per-type record of how the player has interacted with each promotion, persisted as numbered
    /// "P0", "P1", ... entries.
    /// </summary>
    public class PromotionHistory
    {
        private List<PromotionHistoryData> promotionsHistoryList = new List<PromotionHistoryData>();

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

            // saveId counts only written entries, so keys stay contiguous even when inactive or
            // unknown promotion types are skipped; the loader stops at the first missing key.
            var saveId = 0;
            for (var i = 0; i < promotionsHistoryList.Count; i++)
            {
                // A promotion type is looked up in the regular list first and then in the clan IAP
                // list; if it is in neither, or is inactive, its history is dropped from the save.
                var promotionStaticData = Singleton<GameDataManager>.Instance.PromotionsStaticDataList.Find(p => p.Type == promotionsHistoryList[i].PromotionType);
                if (promotionStaticData == null)
                {
                    promotionStaticData = Singleton<GameDataManager>.Instance.ClanIAPPromotions.Find(p => p.Type == promotionsHistoryList[i].PromotionType);
                }
             
                if (promotionStaticData != null && promotionStaticData.IsActive)
                {
                    string key = "P" + saveId;
                    // asObject writes nested dictionaries; otherwise each entry is stored as its
                    // own encoded JSON string, which the loader still accepts.
                    if (asObject)
                    {
                        returnDict.Add(key, promotionsHistoryList[i].SaveToJSONObject());
                    }
                    else
                    {
                        returnDict.Add(key, promotionsHistoryList[i].SaveToJSON());
                    }

                    saveId++;
                }
            }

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
                // Loading replaces the whole list rather than merging into it.
                promotionsHistoryList = new List<PromotionHistoryData>();
                // Reads keys "P0" upward and stops at the first gap, so a gap in the saved keys
                // hides every later entry. At most 1000 entries are read.
                for (var i = 0; i < 1000; i++)
                {
                    string key = "P" + i;
                    if (data.ContainsKey(key))
                    {
                        //old save
                        if (data[key] is string)
                        {
                            promotionsHistoryList.Add(new PromotionHistoryData((string)data[key]));
                        }else{
                            promotionsHistoryList.Add(new PromotionHistoryData(data[key], true));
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

        public void Reset()
        {
            promotionsHistoryList = new List<PromotionHistoryData>();
        }
        

        /// <summary>
        /// Every getter goes through here, so even reading an unknown promotion type adds a record
        /// and triggers a profile save.
        /// </summary>
        PromotionHistoryData GetDataCreateIfNeeded(int promotionType)
        {
            var data = promotionsHistoryList.Find(p => p.PromotionType == promotionType);
            if (data != null)
            {
                return data;
            }

            // A new record starts with zero bought and not-bought counts, unseen, and the
            // profile's fallback tier.
            var newData = new PromotionHistoryData(promotionType, 0, 0, Singleton<PlayerProfile>.Instance.GetPlayerPromotionTierFallBackValue());
            promotionsHistoryList.Add(newData);
            Singleton<PlayerProfile>.Instance.SavePromotionHistoryData(null);
            return newData;
        }

        public bool WasGenericPromotionSeen(int promotionType)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            return data.Seen;
        }

        public void SetGenericPromotionSeen(int promotionType, bool seen)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            data.Seen = seen;
            Singleton<PlayerProfile>.Instance.SavePromotionHistoryData(null);
        }

        public int GetAmountOfBoughtPromotion(int promotionType)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            return data.AmountOfBought;
        }

        public void SetAmountOfBoughtPromotion(int promotionType, int amount)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            data.AmountOfBought = amount;
            Singleton<PlayerProfile>.Instance.SavePromotionHistoryData(null);
        }

        public int AmountOfTimePromotionNotBought(int promotionType)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            return data.AmountOfNotBought;
        }

        /// <summary>
        /// Passing bought=true resets the streak of offers not bought to 0; otherwise the streak
        /// grows by one per call.
        /// </summary>
        public void SetAmountOfTimePromotionNotBought(int promotionType, bool bought = false)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            data.AmountOfNotBought = bought ? 0 : data.AmountOfNotBought + 1;
            Singleton<PlayerProfile>.Instance.SavePromotionHistoryData(null);
        }

        public void SetPlayerPromoTier(int promotionType, int tier)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            data.PlayerPromoTier = tier;
            Singleton<PlayerProfile>.Instance.SavePromotionHistoryData(null);
        }

        public int GetPlayerPromoTier(int promotionType)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            return data.PlayerPromoTier;
        }

        public void SetLastPromotionDate(int promotionType, DateTime promotionEnd)
        {
            // Both dates are set to the promotion end here; only the constructor gives them
            // different starting values.
            var data = GetDataCreateIfNeeded(promotionType);
            data.LastDate = promotionEnd;
            data.LastDateForTimeRequirement = promotionEnd;
            Singleton<PlayerProfile>.Instance.SavePromotionHistoryData(null);
        }

        public DateTime GetLastPromotionDate(int promotionType)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            return data.LastDate;
        }

        public DateTime GetLastPromotionDateForTimeRequirement(int promotionType)
        {
            var data = GetDataCreateIfNeeded(promotionType);
            return data.LastDateForTimeRequirement;
        }

    }
}
