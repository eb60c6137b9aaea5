using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using TdF.Player;
using Selrolor.Playlive.Common;

namespace Selrolor.TdF
{
    /// <summary>
    /// Recent purchases, kept so promotion content can be granted again if granting did not finish.
    /// </summary>
    public class PurchaseHistory
    {
        private const int HISTORY_LIMIT = 40;
        
        /// <summary>
        /// Limit on the summed entry counts of the stored promotion copies across saved purchases.
        /// </summary>
        private const int HISTORY_SIZE_LIMIT = 320;

        private const int REMOVE_FROM_HISTORY_AFTER_DAYS = 30;
        
        List<PurchaseHistoryData> purchaseHistoryList = new List<PurchaseHistoryData>();

        public PromotionData PromotionDataBeingBoughtReference;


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

            int id = 0;
            var promotionSize = 0;

            if (purchaseHistoryList != null)
            {
                //Order by decrescent to make sure we are ovewriting the oldest purchase date, not the current 
                purchaseHistoryList = purchaseHistoryList.OrderByDescending(p => p.Date).ToList();
                for (int i = 0; i < purchaseHistoryList.Count; i++)
                {
                    // Purchases older than 30 days by server time are not written, so they
                    // disappear on the next load.
                    if (purchaseHistoryList[i].Date > ServerTime.Now - new TimeSpan(REMOVE_FROM_HISTORY_AFTER_DAYS, 0, 0, 0))
                    {
                        string key = "P" + id;
                        if (asObject)
                        {
                            returnDict.Add(key, purchaseHistoryList[i].SaveToJSONObject());
                        }
                        else
                        {
                            returnDict.Add(key, purchaseHistoryList[i].SaveToJSON());
                        }

                        //Check if going to save too many promotion keys
                        promotionSize += purchaseHistoryList[i]._DictionarySize;
                        id++;
                        
                    }
                    
                    // The size check runs after the entry is added, so the save can exceed 320 by
                    // one purchase's copy size.
                    if (promotionSize > HISTORY_SIZE_LIMIT)
                    {
                        break;
                    }
                    
                    // id is checked after it is incremented, so up to 41 entries (P0..P40) can be
                    // written; the loader reads through P40 to match.
                    if (id > HISTORY_LIMIT)
                    {
                        break;
                    }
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
                purchaseHistoryList = new List<PurchaseHistoryData>();
                // Uses <= so that P40 is loaded, matching the save loop that can write up to 41
                // entries.
                for (int i = 0; i <= HISTORY_LIMIT; i++)
                {
                    string key = "P" + i;
                    if (data.ContainsKey(key))
                    {
                        //old save
                        if (data[key] is string)
                        {
                            purchaseHistoryList.Add(new PurchaseHistoryData((string)data[key]));
                        }else{
                            purchaseHistoryList.Add(new PurchaseHistoryData(data[key], true));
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
            purchaseHistoryList = new List<PurchaseHistoryData>();
        }

        public void SavePurchaseData(string transactionId, string externalId, string productId, string label)
        {
            // Purchases are recorded only while a promotion is being bought; other purchases are
            // not added to the history.
            if( PromotionDataBeingBoughtReference != null )
            {
                purchaseHistoryList.Add(new PurchaseHistoryData(ServerTime.Now, transactionId, externalId, productId, label, PromotionDataBeingBoughtReference != null ? PromotionDataBeingBoughtReference.SaveToJsonObject() : null));
                Singleton<PlayerProfile>.Instance.SavePurchaseHistoryData(()=> { });
            }
        }

        /// <summary>
        /// Every entry with GrantToPlayer set is granted again, so the flag must be cleared only
        /// after content is delivered.
        /// </summary>
        public void CheckIfAnyPromotionContentToGive()
        {
            if( purchaseHistoryList != null )
            {
                for( int i = 0; i < purchaseHistoryList.Count; i++ )
                {
                    if( purchaseHistoryList[i].GrantToPlayer )
                    {
                        GrantPromotionContentToPlayer(purchaseHistoryList[i]);
                    }
                }
            }
        }

        /// <summary>
        /// The promotion is rebuilt from the stored copy, so granting does not depend on the live
        /// promotion still existing.
        /// </summary>
        private void GrantPromotionContentToPlayer(PurchaseHistoryData purchaseData)
        {
            if( purchaseData != null && purchaseData.PromotionDataCopy != null )
            {
                PromotionData promoDataBeingPurchased = new PromotionData();
                promoDataBeingPurchased.LoadFromJsonObject(purchaseData.PromotionDataCopy);
                promoDataBeingPurchased.PurchaseConfirmed(()=>
                {
                    // The flag is cleared and saved only inside the confirmation callback; if the
                    // callback never runs, the grant is tried again on the next check.
                    purchaseData.GrantToPlayer = false;
                    Singleton<PlayerProfile>.Instance.SavePurchaseHistoryData(()=> { });
                });
            }
        }
    }
}
