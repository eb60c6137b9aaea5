/*
 * Holds one attempt to buy a promotion, a date and a promotion id, stored under the keys "D" and
 * "ID" either as a JSON string or as a dictionary. Three constructors build it from plain values,
 * from a dictionary, or from a JSON string.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selrolor.TdF
{
    public class PrePurchaseHistoryData
    {
        public DateTime TryPurchaseDate;
        public int PromotionId;

        public PrePurchaseHistoryData(DateTime _tryPurchaseDate, int _promotionId)
        {
            TryPurchaseDate = _tryPurchaseDate;
            PromotionId = _promotionId;
        }

        /// <summary>
        /// If json is not a Dictionary&lt;string, object&gt;, both fields keep their defaults
        /// (DateTime.MinValue and 0).
        /// </summary>
        public PrePurchaseHistoryData(object json, bool asObject)
        {
            LoadFromJSONObject(json);
        }

        public PrePurchaseHistoryData(string json)
        {
            LoadFromJSON(json);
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
        /// The date is written as text by Helpers.DateTimeToString and read back with
        /// Helpers.StringToDateTime, so the two must agree on the format.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> json = new Dictionary<string, object>();

            json.Add("D", Helpers.DateTimeToString(TryPurchaseDate));
            json.Add("ID", PromotionId);

            return json;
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
                Dictionary<string, object> dictionary = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(dictionary));
            }
        }

        /// <summary>
        /// A missing or null key leaves that field unchanged. The id goes through ToString and then
        /// int.Parse, so any decoded type whose text is a whole number is accepted; other text
        /// makes int.Parse throw FormatException.
        /// </summary>
        void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                if (data.ContainsKey("D") && data["D"] != null)
                {
                    TryPurchaseDate = Helpers.StringToDateTime(data["D"].ToString());
                }

                if (data.ContainsKey("ID") && data["ID"] != null)
                {
                    PromotionId = int.Parse(data["ID"].ToString());
                }
            }
        }
    }
}
