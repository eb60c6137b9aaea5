/*
 * Records one confirmed store purchase: its date, store identifiers, label, whether promotion
 * contents still need granting, and an optional saved copy of that promotion. PurchaseHistory
 * builds these in SavePurchaseData and serializes them under P0, P1, and so on. Saving writes the
 * date and grant flag every time, and the string fields and copy only when they are not null.
 * Loading skips keys that are missing or null, so those fields keep their previous values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TdF.Player;

namespace Selrolor.TdF
{
    public class PurchaseHistoryData
    {
        public DateTime Date;
        public string TransactionId;
        public string ExternalId;
        public string ProductId;
        public string Label;
        /// <summary>
        /// Dictionary produced by the promotion's SaveToJsonObject. PurchaseHistory rebuilds a
        /// PromotionData from it to grant contents the player never received.
        /// </summary>
        public Dictionary<string, object> PromotionDataCopy;
        /// <summary>
        /// True while the promotion's contents are still owed to the player.
        /// CheckIfAnyPromotionContentToGive clears it before attempting the grant.
        /// </summary>
        public bool GrantToPlayer = false;

        /// <summary>
        /// Set only as a side effect of SaveToJSONInternal, so it stays 0 until the entry has been
        /// serialized. PurchaseHistory reads it right after serializing each entry and sums the
        /// values against its size limit.
        /// </summary>
        public int _DictionarySize;

        public PurchaseHistoryData(DateTime date, string transactionId, string externalId, string productId, string label, Dictionary<string, object> promoData = null)
        {
            Date = date;
            TransactionId = transactionId;
            ExternalId = externalId;
            ProductId = productId;
            Label = label;
            PromotionDataCopy = promoData;
        }

        public PurchaseHistoryData(object json, bool asObject)
        {
            LoadFromJSONObject(json);
        }

        public PurchaseHistoryData(string json)
        {
            LoadFromJSON(json);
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

            returnDict.Add("D", Helpers.DateTimeToString(Date));

            if( TransactionId != null )
            {
                returnDict.Add("T", TransactionId);
            }
            if( ExternalId != null )
            {
                // ExternalId is stored under "St", not under a key of its own initial.
                returnDict.Add("St", ExternalId);
            }
            if( ProductId != null )
            {
                returnDict.Add("P", ProductId);
            }
            if( Label != null )
            {
                returnDict.Add("L", Label);
            }
            
            returnDict.Add("Grant", GrantToPlayer ? 1 : 0);

            if( PromotionDataCopy != null )
            {
                returnDict.Add("C", PromotionDataCopy);
            }
            
            // Counts only the top-level keys of the promotion copy. For example, a copy with 12
            // keys adds 12 toward PurchaseHistory's limit of 400, and an entry without a copy adds
            // 0.
            this._DictionarySize = PromotionDataCopy != null ? PromotionDataCopy.Count : 0;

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
                if( data.ContainsKey("D") && data["D"] != null )
                {
                    Date = Helpers.StringToDateTime(data["D"].ToString());
                }

                if( data.ContainsKey("T") && data["T"] != null )
                {
                    TransactionId = data["T"].ToString();
                }

                if( data.ContainsKey("St") && data["St"] != null )
                {
                    ExternalId = data["St"].ToString();
                }

                if( data.ContainsKey("P") && data["P"] != null )
                {
                    ProductId = data["P"].ToString();
                }

                if( data.ContainsKey("L") && data["L"] != null )
                {
                    Label = data["L"].ToString();
                }

                if( data.ContainsKey("Grant") && data["Grant"] != null )
                {
                    // Compares the text, so the saved integer 1 reads back as true and any other
                    // value reads back as false.
                    GrantToPlayer = data["Grant"].ToString().Equals("1");
                }

                if( data.ContainsKey("C") && data["C"] != null )
                {
                    // If "C" holds any type other than Dictionary<string, object>, the as cast
                    // yields null and the copy is null.
                    PromotionDataCopy = data["C"] != null ? data["C"] as Dictionary<string, object> : null;
                }
            }
        }
        #endregion
    }
}
