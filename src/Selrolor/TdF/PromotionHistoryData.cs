/*
 * Holds one saved record per promotion type: bought and passed-over counts, tier, whether it was
 * seen, and two dates. The first constructor makes a fresh record. The other two load one from a
 * JSON string or a dictionary. SaveToJSONInternal writes seven short keys, and
 * LoadFromJSONInternal reads back only the keys present. Fields whose keys are missing keep their
 * defaults, except the tier, which falls back to the profile's value.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TdF.Player;

namespace Selrolor.TdF
{
    public class PromotionHistoryData
    {
        public int PromotionType;
        public int AmountOfBought;

        public int AmountOfNotBought;

        public bool Seen;

        public DateTime LastDate;

        public DateTime LastDateForTimeRequirement;

        public int PlayerPromoTier;

        public PromotionHistoryData(int type, int bought, int notBought, int tier)
        {
            PromotionType = type;
            AmountOfBought = bought;
            AmountOfNotBought = notBought;
            PlayerPromoTier = tier;
            Seen = false;
            // Fixed early date, so a new record compares as older than any purchase date.
            // PurchaseHistory relies on this when it checks whether a promotion was bought since a
            // purchase.
            LastDate = new DateTime(1404, 1, 1);
            // The waiting time for this type's time requirement counts from when the record is
            // created, not from LastDate.
            LastDateForTimeRequirement = ServerTime.Now;
        }

        /// <summary>
        /// Only a Dictionary&lt;string, object&gt; is read. Any other input leaves every field at
        /// its C# default: 0, false, or DateTime.MinValue.
        /// </summary>
        public PromotionHistoryData(object json, bool asObject)
        {
            LoadFromJSONObject(json);
        }

        public PromotionHistoryData(string json)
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

        /// <summary>
        /// Both save paths get the same dictionary; SaveToJSON only encodes it to a string.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> returnDict = new Dictionary<string, object>();

            returnDict.Add("I", PromotionType);
            returnDict.Add("B", AmountOfBought);
            returnDict.Add("N", AmountOfNotBought);
            returnDict.Add("R", PlayerPromoTier);
            // Stored as 1 or 0, and the loader treats only 1 as true.
            returnDict.Add("S", Seen ? 1 : 0);
            returnDict.Add("D", Helpers.DateTimeToString(LastDate));
            returnDict.Add("T", Helpers.DateTimeToString(LastDateForTimeRequirement));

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
                // Set before the keys are read, so a record saved without "R" gets the profile's
                // current fallback tier instead of 0.
                PlayerPromoTier = Singleton<PlayerProfile>.Instance.GetPlayerPromotionTierFallBackValue();
                if (data.ContainsKey("I"))
                {
                    PromotionType = int.Parse(data["I"].ToString());
                }

                if (data.ContainsKey("B"))
                {
                    AmountOfBought = int.Parse(data["B"].ToString());
                }

                if (data.ContainsKey("N"))
                {
                    AmountOfNotBought = int.Parse(data["N"].ToString());
                }

                if (data.ContainsKey("R"))
                {
                     PlayerPromoTier = int.Parse(data["R"].ToString());
                }

                if (data.ContainsKey("S"))
                {
                    Seen = int.Parse(data["S"].ToString()) == 1;
                }

                if (data.ContainsKey("D"))
                {
                    LastDate = Helpers.StringToDateTime(data["D"].ToString());
                }

                if (data.ContainsKey("T"))
                {
                    LastDateForTimeRequirement = Helpers.StringToDateTime(data["T"].ToString());
                }
            }
        }

        #endregion
    }
}
