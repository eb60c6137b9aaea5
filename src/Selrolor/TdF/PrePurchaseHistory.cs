/*
 * Keeps a list of attempts to buy promotions, each stamped with server time, and serializes it
 * either as a JSON string or as a nested dictionary under the keys "P0", "P1" and so on. Saving
 * sorts the list newest first and skips entries older than three days. Loading reads consecutive
 * keys from "P0" and stops at the first missing one. SavePurchaseData and RemovePromotionsWithId
 * change the list and then ask PlayerProfile to persist it. Loading replaces the whole list, so
 * attempts recorded before a load are lost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TdF.Player;

namespace Selrolor.TdF
{
    public class PrePurchaseHistory
    {
        /// <summary>
        /// Both saving and loading use this cap, so at most 41 entries (keys P0 through P40) are
        /// written and read back.
        /// </summary>
        private const int HISTORY_LIMIT = 40;
        /// <summary>
        /// Entries not newer than ServerTime.Now minus this many days are skipped on save, so they
        /// are gone after the next load.
        /// </summary>
        private const int HISTORY_TIME_LIMIT_DAYS = 3;

        private List<PrePurchaseHistoryData> prePurchaseDataList = new List<PrePurchaseHistoryData>();

        public PrePurchaseHistory()
        {
        }

        public string SaveToJSON()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }

        /// <summary>
        /// When asObject is true each entry is nested as a dictionary; otherwise each entry becomes
        /// its own JSON string. Keys are numbered by count, not index, so skipped entries leave no
        /// gaps. For example, entries 1, 5 and 2 days old sort to 1, 2, 5 and are written as P0 and
        /// P1, and the 5-day entry is dropped.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            int count = 0;

            if (prePurchaseDataList != null)
            {
                // The list itself is replaced, so the in-memory order also becomes newest first.
                prePurchaseDataList = prePurchaseDataList.OrderByDescending(p => p.TryPurchaseDate).ToList<PrePurchaseHistoryData>();

                for (int i = 0; i < prePurchaseDataList.Count; i++)
                {
                    if (prePurchaseDataList[i].TryPurchaseDate > ServerTime.Now - new TimeSpan(HISTORY_TIME_LIMIT_DAYS, 0, 0, 0))
                    {
                        String key = "P" + count.ToString();

                        if (asObject)
                        {
                            json.Add(key, prePurchaseDataList[i].SaveToJSONObject());
                        }
                        else
                        {
                            json.Add(key, prePurchaseDataList[i].SaveToJSON());
                        }

                        count++;
                    }

                    // This is checked after the increment, so the loop stops once 41 entries have
                    // been written.
                    if (count > HISTORY_LIMIT)
                    {
                        break;
                    }
                }
            }

            return json;
        }

        /// <summary>
        /// If the input is null or decodes to null, the current list is left unchanged.
        /// </summary>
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
        /// Any input that is not a Dictionary&lt;string, object&gt;, including null, is ignored.
        /// </summary>
        public void LoadFromJSONObject(object json)
        {
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> dictionary = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(dictionary));
            }
        }

        /// <summary>
        /// The list is cleared first. String values go to the string constructor and any other
        /// value goes to the object constructor, which matches the two save formats.
        /// </summary>
        void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                prePurchaseDataList = new List<PrePurchaseHistoryData>();

                for (int i = 0; i <= HISTORY_LIMIT; i++)
                {
                    String key = "P" + i.ToString();

                    // The first missing key ends the loop, so keys after a gap are never read.
                    if (data.ContainsKey(key))
                    {
                        if (data[key] is string)
                        {
                            prePurchaseDataList.Add(new PrePurchaseHistoryData((string)data[key]));
                        }
                        else
                        {
                            prePurchaseDataList.Add(new PrePurchaseHistoryData(data[key], true));
                        }
                    }
                    else break;
                }
            }
        }

        public void Reset()
        {
            prePurchaseDataList = new List<PrePurchaseHistoryData>();
        }

        /// <summary>
        /// The new entry is appended without sorting; ordering happens only on save.
        /// </summary>
        public void SavePurchaseData(int promotionId)
        {
            prePurchaseDataList.Add(new PrePurchaseHistoryData(ServerTime.Now, promotionId));
            PlayerProfile.Instance.SavePrePurchaseHistoryData(() => { });
        }

        /// <summary>
        /// This matches entries of any age still in memory, because the three-day cutoff applies
        /// only when saving.
        /// </summary>
        public bool WasTryingToBuyPromotion(int promoId)
        {
            if (prePurchaseDataList != null && prePurchaseDataList.Count > 0)
            {
                return prePurchaseDataList.Find(p => p.PromotionId == promoId) != null;
            }

            return false;
        }

        /// <summary>
        /// Matches are collected first and then removed. A save is requested only if something was
        /// removed.
        /// </summary>
        public void RemovePromotionsWithId(int promoId)
        {
            List<PrePurchaseHistoryData> toRemove = new List<PrePurchaseHistoryData>();

            if (prePurchaseDataList != null && prePurchaseDataList.Count > 0)
            {
                toRemove = prePurchaseDataList.FindAll(p => p.PromotionId == promoId);
            }

            if (toRemove != null && toRemove.Count > 0)
            {
                for (int i = 0; i < toRemove.Count; i++)
                {
                    prePurchaseDataList.Remove(toRemove[i]);
                }

                PlayerProfile.Instance.SavePrePurchaseHistoryData(() => { });
            }
        }
    }
}
