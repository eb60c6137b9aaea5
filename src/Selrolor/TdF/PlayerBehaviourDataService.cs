/*
 * Tracks stamina use per session and the last purchase time of each shop pack, and saves both
 * through PlayerProfile after each change. GameLaunched must run at the start of each session. It
 * reports the previous session's stamina to analytics, then starts a new count and numbers the
 * session within the current day. The save methods write these values under "sps_" and "pp_" keys.
 * Loading restores them, keeping only pack dates whose label matches a pack in the item database.
 */
using Selrolor.Playlive.Services;
using Selrolor.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Authentication;
using TdF.Player;
using TdF.ResourcesManagement;

namespace Selrolor.TdF
{
    public class PlayerBehaviourDataService : IPlayerBehaviourDataService
    {
    #region variables

        /// <summary>
        /// Summed by StaminaSpent and reset to 0 by GameLaunched.
        /// </summary>
        private int currentSessionStaminaSpent;
        /// <summary>
        /// 1-based number of the current session within the day; 0 before any launch has been
        /// recorded.
        /// </summary>
        private int sessionNumberToday;
        /// <summary>
        /// Day of year, taken from ServerTime, on which the session count was last reset.
        /// </summary>
        private int lastTimeSessionStaminaDayReset;
        private Dictionary<string, DateTime> lastPackPurchaseDates = new Dictionary<string, DateTime>();

    #endregion

        #region constructor

        public PlayerBehaviourDataService()
        {
        }

        #endregion

    #region methods

        public void GameLaunched()
        {
            // Runs before the counters are reset, so the report covers the session that just ended
            // and uses its number; with a count of 0 nothing is sent.
            if (sessionNumberToday > 0)
            {
                SentStaminaAnalytics();
            }

            currentSessionStaminaSpent = 0;
            sessionNumberToday++;

            // Only the day of year is compared: a launch on day 120 after a count stored for day
            // 119 sets the session to 1, while a second launch on day 120 makes it 2.
            if (ServerTime.Now.DayOfYear != lastTimeSessionStaminaDayReset)
            {
                sessionNumberToday = 1;
                lastTimeSessionStaminaDayReset = ServerTime.Now.DayOfYear;
            }

            Save(false);
        }

        public void StaminaSpent(int amount)
        {
            currentSessionStaminaSpent += amount;

            Save(false);
        }

        #region analyitics

        private void SentStaminaAnalytics()
        {
            int sessionId = sessionNumberToday;
            int staminaSpentValue = currentSessionStaminaSpent;

            // Session 3 with 40 stamina spent sends "StaminaPerSession:Session_03" with a value of
            // 40; the number is zero-padded to two digits.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StaminaPerSession:Session_" + sessionNumberToday.ToString("00"), staminaSpentValue);
        }

        #endregion

        public void PackPurchased(string packLabel)
        {
            if (lastPackPurchaseDates == null)
            {
                lastPackPurchaseDates = new Dictionary<string, DateTime>();
            }

            // A repeat purchase overwrites the earlier date, so only the latest time per label is
            // kept.
            if (lastPackPurchaseDates.ContainsKey(packLabel))
            {
                lastPackPurchaseDates[packLabel] = ServerTime.Now;
            }
            else
            {
                lastPackPurchaseDates.Add(packLabel, ServerTime.Now);
            }

            Save(false);
        }

        public DateTime GetLastDatePackPurchased(string packLabel)
        {
            if (lastPackPurchaseDates.ContainsKey(packLabel))
            {
                return lastPackPurchaseDates[packLabel];
            }

            // 1 January 2000 is returned when the label has no recorded purchase.
            return new DateTime(2000, 1, 1);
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

            //STAMINA - stamina spent per session
            hashtable.Add("sps_st", currentSessionStaminaSpent);
            hashtable.Add("sps_se", sessionNumberToday);
            hashtable.Add("sps_date", lastTimeSessionStaminaDayReset);

            //pack purchases
            if (lastPackPurchaseDates != null && lastPackPurchaseDates.Count > 0)
            {
                foreach (var pack in lastPackPurchaseDates)
                {
                    // Each date is stored as a string under "pp_" followed by the pack label.
                    hashtable.Add("pp_" + pack.Key, Helpers.DateTimeToString(pack.Value));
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
            // A missing key gives 0, and each number is parsed from its string form.
            if (data != null)
            {
                //STAMINA - stamina spent per session
                currentSessionStaminaSpent = data.ContainsKey("sps_st") ? int.Parse(data["sps_st"].ToString()) : 0;
                sessionNumberToday = data.ContainsKey("sps_se") ? int.Parse(data["sps_se"].ToString()) : 0;
                lastTimeSessionStaminaDayReset = data.ContainsKey("sps_date") ? int.Parse(data["sps_date"].ToString()) : 0;

                //PACK PURCHASES
                lastPackPurchaseDates = new Dictionary<string, DateTime>();

                // Dates held before the load are discarded. Only labels of packs in the current
                // shop list are looked up, so saved dates for any other label are not restored.
                List<ShopPackItem> shopPacksList = ItemDatabase.Instance.GetShopPacksList();
                foreach (var shopPack in shopPacksList)
                {
                    string packKey = "pp_" + shopPack.NameLocId;
                    if (data.ContainsKey(packKey))
                    {
                        lastPackPurchaseDates.Add(shopPack.NameLocId, Helpers.StringToDateTime(data[packKey].ToString()));
                    }
                }
            }
        }
        #endregion

        void Save(bool saveImmediately)
        {
            Singleton<PlayerProfile>.Instance.SavePlayerBehaviourData(saveImmediately);
        }
    }
}
