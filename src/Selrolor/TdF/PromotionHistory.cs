using System;
using System.Collections;
using System.Collections.Generic;
using TdF.Player;

namespace Selrolor.TdF
{
    /// <summary>
    /// What the player did with each promotion type (one PromotionHistoryData a type): when one
    /// last ended or was bought, how often it was bought or passed over in a row, the tier the
    /// player is at and whether the newest one was seen. Each change is saved in the profile.
    /// </summary>
    public class PromotionHistory
    {
        private List<PromotionHistoryData> historyList = new List<PromotionHistoryData>();

        /// <summary>
        /// A type met for the first time starts at the profile's fallback tier.
        /// </summary>
        private PromotionHistoryData Get(int type)
        {
            PromotionHistoryData data = historyList.Find(h => h.PromotionType == type);
            if (data == null)
            {
                data = new PromotionHistoryData(type, 0, 0, PlayerProfile.Instance.GetPlayerPromotionTierFallBackValue());
                historyList.Add(data);
            }
            return data;
        }

        private void Save()
        {
            PlayerProfile.Instance.SavePromotionHistoryData();
        }

        public DateTime GetLastPromotionDate(int type) => Get(type).LastDate;

        public DateTime GetLastPromotionDateForTimeRequirement(int type) => Get(type).LastDateForTimeRequirement;

        /// <summary>
        /// Also restarts the waiting time that the promotion triggers count from.
        /// </summary>
        public void SetLastPromotionDate(int type, DateTime date)
        {
            Get(type).LastDate = date;
            Get(type).LastDateForTimeRequirement = date;
            Save();
        }

        public int GetAmountOfBoughtPromotion(int type) => Get(type).AmountOfBought;

        public void SetAmountOfBoughtPromotion(int type, int amount)
        {
            Get(type).AmountOfBought = amount;
            Save();
        }

        public int AmountOfTimePromotionNotBought(int type) => Get(type).AmountOfNotBought;

        /// <summary>
        /// A pass counts one more in a row; anything else ends the row.
        /// </summary>
        public void SetAmountOfTimePromotionNotBought(int type, bool notBought)
        {
            Get(type).AmountOfNotBought = notBought ? Get(type).AmountOfNotBought + 1 : 0;
            Save();
        }

        public int GetPlayerPromoTier(int type) => Get(type).PlayerPromoTier;

        public void SetPlayerPromoTier(int type, int tier)
        {
            Get(type).PlayerPromoTier = tier;
            Save();
        }

        public bool WasGenericPromotionSeen(int type) => Get(type).Seen;

        public void SetGenericPromotionSeen(int type, bool seen)
        {
            Get(type).Seen = seen;
            Save();
        }

        #region json
        public string SaveToJSON()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }

        /// <summary>
        /// Entries go under H0, H1, ... in list order.
        /// </summary>
        private Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            for (int i = 0; i < historyList.Count; i++)
            {
                json.Add("H" + i, asObject ? historyList[i].SaveToJSONObject() : historyList[i].SaveToJSON());
            }
            return json;
        }

        public void LoadFromJSON(string json)
        {
            if (json != null)
            {
                Hashtable data = MiniJSON.JsonDecode(json) as Hashtable;
                if (data != null)
                {
                    LoadFromJSONInternal(data);
                }
            }
        }

        public void LoadFromJSONObject(object json)
        {
            if (json is Dictionary<string, object>)
            {
                LoadFromJSONInternal(new Hashtable(json as Dictionary<string, object>));
            }
        }

        /// <summary>
        /// Replaces the list, reading up to the first missing key.
        /// </summary>
        private void LoadFromJSONInternal(Hashtable data)
        {
            historyList = new List<PromotionHistoryData>();
            for (int i = 0; data.ContainsKey("H" + i); i++)
            {
                object entry = data["H" + i];
                historyList.Add(entry is string ? new PromotionHistoryData((string)entry) : new PromotionHistoryData(entry, true));
            }
        }
        #endregion
    }
}
