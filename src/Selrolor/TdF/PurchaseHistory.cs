using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TdF.Player;

namespace Selrolor.TdF
{
    /// <summary>
    /// The real-money purchases the store confirmed (one PurchaseHistoryData each, newest kept
    /// within a size limit). A purchase made for a promotion keeps a copy of that promotion and is
    /// marked to be granted; if its contents never arrived (the game stopped between the store's
    /// answer and the grant: no promotion of its type counts as bought since), they are granted
    /// later from the copy.
    /// </summary>
    public class PurchaseHistory
    {
        private const int HISTORY_LIMIT = 40;
        // Promotion copies are the bulk of the saved data, so their entries are limited too.
        private const int HISTORY_DICTIONARY_SIZE_LIMIT = 400;

        private List<PurchaseHistoryData> purchaseDataList = new List<PurchaseHistoryData>();

        /// <summary>
        /// The promotion whose package is being bought right now, null otherwise.
        /// </summary>
        public PromotionData PromotionDataBeingBoughtReference;

        public void SavePurchaseData(string transactionId, string externalId, string productId, string label)
        {
            PromotionData promotion = PromotionDataBeingBoughtReference;
            PurchaseHistoryData data = new PurchaseHistoryData(ServerTime.Now, transactionId, externalId, productId, label, promotion != null ? promotion.SaveToJsonObject() : null);
            data.GrantToPlayer = promotion != null;
            purchaseDataList.Add(data);
            PlayerProfile.Instance.SavePurchaseHistoryData();
        }

        public void CheckIfAnyPromotionContentToGive()
        {
            if (PromotionDataBeingBoughtReference != null)
            {
                return;
            }
            PurchaseHistoryData pending = purchaseDataList.Find(p => p.GrantToPlayer && p.PromotionDataCopy != null);
            if (pending == null)
            {
                return;
            }
            pending.GrantToPlayer = false;
            PromotionData promotion = new PromotionData();
            promotion.LoadFromJsonObject(pending.PromotionDataCopy);
            if (promotion.StaticData != null && GameDataManager.Instance.PromotionHistory.GetLastPromotionDate(promotion.StaticData.Type) < pending.Date)
            {
                promotion.PurchaseConfirmed(() => PlayerProfile.Instance.SavePurchaseHistoryData(), false, true, false);
            }
            else
            {
                PlayerProfile.Instance.SavePurchaseHistoryData();
            }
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
        /// Newest first under P0, P1, ..., until either limit is passed.
        /// </summary>
        private Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            purchaseDataList = purchaseDataList.OrderByDescending(p => p.Date).ToList();
            int dictionarySize = 0;
            for (int i = 0; i < purchaseDataList.Count && i < HISTORY_LIMIT && dictionarySize <= HISTORY_DICTIONARY_SIZE_LIMIT; i++)
            {
                json.Add("P" + i, asObject ? purchaseDataList[i].SaveToJSONObject() : purchaseDataList[i].SaveToJSON());
                dictionarySize += purchaseDataList[i]._DictionarySize;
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
            purchaseDataList = new List<PurchaseHistoryData>();
            for (int i = 0; data.ContainsKey("P" + i); i++)
            {
                object entry = data["P" + i];
                purchaseDataList.Add(entry is string ? new PurchaseHistoryData((string)entry) : new PurchaseHistoryData(entry, true));
            }
        }
        #endregion
    }
}
