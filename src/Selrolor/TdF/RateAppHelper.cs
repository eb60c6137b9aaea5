/*
 * Tracks each player's progress toward "rate the app" conditions and decides when to open the
 * rating modal. Init or a load fills ConditionsData with one progress entry per condition type
 * configured in GameDataManager. Gameplay events then call the Handle methods, which bump or reset
 * the matching counter and persist it through PlayerProfile. ShowRateAppPopupIfNeeded tests the
 * requested condition types against the latest trigger time of all entries, resets those that are
 * met and opens the modal. The state round-trips either as a JSON string or as a nested
 * dictionary, with each condition stored under an indexed "RA_" key beside the rated flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TdF.Player;

namespace Selrolor.TdF
{
    public class RateAppHelper : Singleton<RateAppHelper>
    {
        /// <summary>
        /// The loader reads keys RA_0 through RA_20, so at most 21 condition slots are restored.
        /// </summary>
        private const int MAX_CONDITIONS = 20;

        /// <summary>
        /// When true, the popup is suppressed unless ShowRateAppPopupIfNeeded is called with debug
        /// set.
        /// </summary>
        public bool AppRatedDontShowAnymore;
        public List<RateAppConditionData> ConditionsData = new List<RateAppConditionData>();

        public RateAppHelper()
        {

        }

        /// <summary>
        /// Starts a fresh profile: the rated flag is cleared and one entry is created for every
        /// configured condition type.
        /// </summary>
        public void Init()
        {
            AppRatedDontShowAnymore = false;
            ConditionsData = new List<RateAppConditionData>();
            AddMissingConditions();
        }

        /// <summary>
        /// Each condition is nested as its own encoded JSON string, so the result is JSON
        /// containing JSON strings; LoadFromJSONInternal detects this by checking for string
        /// values.
        /// </summary>
        public string SaveToJSON()
        {
            Hashtable data = new Hashtable(SaveToJSONInternal(false));
            return MiniJSON.JsonEncode(data);
        }

        /// <summary>
        /// Same layout as SaveToJSON, but each condition is a nested dictionary rather than a
        /// string.
        /// </summary>
        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }

        /// <summary>
        /// Produces "Done" as 1 or 0 and one "RA_i" entry per condition in list order; for example,
        /// two conditions give keys Done, RA_0 and RA_1.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            result.Add("Done", AppRatedDontShowAnymore ? 1 : 0);
            for (int i = 0; i < ConditionsData.Count; ++i)
            {
                if (asObject)
                {
                    result.Add("RA_" + i.ToString(), ConditionsData[i].SaveToJSONObject());
                }
                else
                {
                    result.Add("RA_" + i.ToString(), ConditionsData[i].SaveToJSON());
                }
                if (i > MAX_CONDITIONS)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// A null string or a payload that decodes to null leaves the current state untouched.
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
        /// Only a Dictionary&lt;string, object&gt; is accepted; any other object is ignored. It is
        /// copied into a Hashtable so both load paths share LoadFromJSONInternal.
        /// </summary>
        public void LoadFromJSONObject(object json)
        {
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> data = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(data));
            }
        }

        private void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                // The "Done" key must be present and hold an integer; only the value 1 marks the
                // app as rated.
                AppRatedDontShowAnymore = int.Parse(data["Done"].ToString()) == 1;

                if (ConditionsData == null)
                    ConditionsData = new List<RateAppConditionData>();

                // Reset rates and build
                ConditionsData.Clear();

                // Index i maps to list position i, so a present key adds exactly one entry when
                // the list is still shorter than i + 1.
                for (int i = 0; i <= MAX_CONDITIONS; ++i)
                {
                    string key = "RA_" + i.ToString();

                    // for the first load, the content is empty, but the structure must be filled
                    if (data.ContainsKey(key))
                    {
                        // The entry starts with no static data; its own LoadFromJSON or
                        // LoadFromJSONObject is expected to fill it from the saved data.
                        if (i >= ConditionsData.Count)
                            ConditionsData.Add(new RateAppConditionData(null));

                        // A string value comes from the SaveToJSON format; anything else is
                        // treated as the nested dictionary from SaveToJSONObject.
                        if (data[key] is string)
                            ConditionsData[i].LoadFromJSON(data[key] as string);
                        else
                            ConditionsData[i].LoadFromJSONObject(data[key]);
                    }
                }

                // An entry whose condition type is no longer configured has no static data and is
                // dropped.
                ConditionsData.RemoveAll(c => c.StaticData == null);

                // Condition types configured since the save was made get a fresh entry here, so
                // every configured type is tracked after a load.
                AddMissingConditions();
            }
        }

        /// <summary>
        /// Matches by ConditionType, so at most one new entry is added per configured type, and
        /// existing progress is kept. Entries with null static data never match.
        /// </summary>
        private void AddMissingConditions()
        {
            if (ConditionsData == null)
                ConditionsData = new List<RateAppConditionData>();

            // Add missing conditions (for this player)
            for (int i = 0; i < GameDataManager.Instance.RateAppConditions.Count; ++i)
            {
                if (ConditionsData.Find(c => c.StaticData != null && c.StaticData.ConditionType == GameDataManager.Instance.RateAppConditions[i].ConditionType) == null)
                {
                    ConditionsData.Add(new RateAppConditionData(GameDataManager.Instance.RateAppConditions[i]));
                }
            }
        }

        /// <summary>
        /// Called when a game is won or lost
        /// </summary>
        /// <param name="playerWon"></param>
        public void HandleGameplay(bool playerWon)
        {
            // Win-sum grows only on wins. Win-in-row grows on a win and drops to 0 on any loss:
            // win, win, loss, win gives 1. Each change is saved at once; no popup check happens
            // here.
            if (ConditionsData != null && ConditionsData.Count > 0)
            {
                RateAppConditionData data;

                // Overall wins
                data = ConditionsData.Find(c => c.StaticData.ConditionType == RateAppConditionType.GAMEPLAY_WIN_SUM);
                if (data != null && playerWon)
                {
                    data.CurrentConditionValue++;
                    PlayerProfile.Instance.SaveRateAppData();
                }

                // Wins in a row
                data = ConditionsData.Find(c => c.StaticData.ConditionType == RateAppConditionType.GAMEPLAY_WIN_IN_ROW);
                if (data != null)
                {
                    if (playerWon)
                    {
                        data.CurrentConditionValue++;
                        PlayerProfile.Instance.SaveRateAppData();
                    }

                    else
                    {
                        data.CurrentConditionValue = 0;
                        PlayerProfile.Instance.SaveRateAppData();
                    }
                }
            }
        }

        /// <summary>
        /// Called when a competition is finished
        /// </summary>
        public void HandleCompetition()
        {
            if (ConditionsData != null && ConditionsData.Count > 0)
            {
                RateAppConditionData data;

                // Finished competitions
                data = ConditionsData.Find(c => c.StaticData.ConditionType == RateAppConditionType.COMPETITION_FINISHED);
                if (data != null)
                {
                    data.CurrentConditionValue++;
                    PlayerProfile.Instance.SaveRateAppData();
                }
            }
        }

        /// <summary>
        /// Called when a cyclist is received
        /// </summary>
        /// <param name="league"></param>
        /// <param name="triggerPopupImmediately"></param>
        public void HandleCyclist(LeagueCategory league, bool triggerPopupImmediately = false)
        {
            if (ConditionsData != null && ConditionsData.Count > 0)
            {
                RateAppConditionData data;

                // Gold or better cyclists received
                data = ConditionsData.Find(c => c.StaticData.ConditionType == RateAppConditionType.GOLD_CYCLIST_RECEIVED);
                if (data != null)
                {
                    // Gold and every higher league listed here count; lower leagues leave the
                    // counter unchanged.
                    if (league == LeagueCategory.GOLD || league == LeagueCategory.PLATINUM || league == LeagueCategory.DIAMOND || league == LeagueCategory.MASTER)
                    {
                        data.CurrentConditionValue++;
                        PlayerProfile.Instance.SaveRateAppData();
                    }
                }
            }

            // The same type is passed twice because only one condition is relevant; the check runs
            // even when nothing was incremented.
            if (triggerPopupImmediately)
                ShowRateAppPopupIfNeeded(RateAppConditionType.GOLD_CYCLIST_RECEIVED, RateAppConditionType.GOLD_CYCLIST_RECEIVED);
        }

        /// <summary>
        /// Called when the wheel of fortune gives a reward
        /// </summary>
        /// <param name="hardCurrencyReceived"></param>
        public void HandleWheelOfFortune(bool hardCurrencyReceived)
        {
            if (ConditionsData != null && ConditionsData.Count > 0)
            {
                RateAppConditionData data;

                data = ConditionsData.Find(c => c.StaticData.ConditionType == RateAppConditionType.HARD_CURRENCY_RECEIVED);
                if (data != null && hardCurrencyReceived)
                {
                    data.CurrentConditionValue++;
                    // The check runs before saving, so a reset made by a met condition is also
                    // persisted when the popup logic itself skips saving, for example during the
                    // tutorial.
                    ShowRateAppPopupIfNeeded(RateAppConditionType.HARD_CURRENCY_RECEIVED, RateAppConditionType.HARD_CURRENCY_RECEIVED);
                    PlayerProfile.Instance.SaveRateAppData();
                }
            }
        }

        /// <summary>
        /// Two types let one call test two conditions; passing the same type twice tests just one.
        /// The mandatory tutorial blocks everything, including debug.
        /// </summary>
        public void ShowRateAppPopupIfNeeded(RateAppConditionType conditionToCheck, RateAppConditionType additionalConditionToCheck, bool debug = false)
        {
            if (!TutorialController.IsMandatoryTutorialInProgress())
            {
                if (!AppRatedDontShowAnymore || debug)
                {
                    // Becomes the latest LastTriggerTime across all entries, starting from a fixed
                    // floor, and is passed to every IsConditionMet call as the reference time.
                    DateTime leastTime = new DateTime(2000, 1, 1);
                    for (int i = 0; i < ConditionsData.Count; ++i)
                    {
                        if (ConditionsData[i].LastTriggerTime > leastTime)
                        {
                            leastTime = ConditionsData[i].LastTriggerTime;
                        }
                    }

                    bool wasUpdated = false;
                    for (int i = 0; i < ConditionsData.Count; ++i)
                    {
                        if (ConditionsData[i].StaticData.ConditionType == conditionToCheck || ConditionsData[i].StaticData.ConditionType == additionalConditionToCheck)
                        {
                            // Every matching condition that is met is reset, but the modal opens
                            // only once per call.
                            if (ConditionsData[i].IsConditionMet(leastTime))
                            {
                                ConditionsData[i].Reset(); // Reset the condition
                                wasUpdated = true;
                            }
                        }
                    }

                    // Debug forces the modal open even when no condition was met.
                    if (wasUpdated || debug)
                    {
                        (ScreenManager.Instance as TDFScreenManager).RateAppModal.Open();
                    }

                    PlayerProfile.Instance.SaveRateAppData();
                }
            }
        }
    }
}
