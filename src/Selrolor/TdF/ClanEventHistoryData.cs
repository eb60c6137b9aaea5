/*
 * Keeps this player's record of clan events and reconciles it with the copies saved on other
 * members' profiles. Loading parses the local record and adopts the history of the member copy
 * with the newest update time, while keeping this player's own points and flags. It then rebuilds
 * each event's clan total from all members' points and drops events that ended over 14 days ago.
 * GetCurrentClanEvent returns the running event or creates one through SelectNewEvent, which also
 * replaces the player data on PlayerProfile. Saving goes through PlayerProfile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TdF.Player;
using Selrolor.Playlive.Entities;

namespace Selrolor.TdF
{
    public class ClanEventHistoryData
    {
        public static int CurrentPlayerCurrentClanOverallPointsCount = 0;

        public List<ClanEventData> History = new List<ClanEventData>();
        /// <summary>
        /// Compared across members on load: the copy with the latest value supplies the history.
        /// SaveToJSONInternal sets it to server time whenever the history is not empty.
        /// </summary>
        public DateTime LastUpdateTime;



        public ClanEventHistoryData() { }

        /// <summary>
        /// Checks events latest-ending first and returns the first with a reached tier, no claim
        /// yet and the player not excluded. Tiers use the clan totals, so the result depends on
        /// LoadFromJSONInternal having rebuilt them; an empty history returns null.
        /// </summary>
        public ClanEventData GetClanEventWhereThereIsSomethingToClaim()
        {
            if (History != null && History.Count > 0)
            {
                List<ClanEventData> sortedList = History.OrderByDescending(g => g.StaticDataReference.EndTime).ToList();
                for (int i = 0; i < sortedList.Count; i++)
                {
                    if (sortedList[i].GetReachedPackName() != null && !sortedList[i].RewardClaimed && !sortedList[i].JoinedClanAfterEventStarted)
                    {
                        return sortedList[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the latest-ending event while it is still running. When none is running and
        /// endPreviousIfNeeded is false, the latest ended event is returned instead; otherwise a
        /// new one is selected. Selecting shows an event-ended message if history existed and the
        /// pack open modal is hidden, and partly resets the CLAN_EVENT_WIN tutorial. It can still
        /// return null when no static event is active, and the next call then repeats all of this.
        /// </summary>
        public ClanEventData GetCurrentClanEvent(bool endPreviousIfNeeded)
        {
            ClanEventData currentEvent = null;
            if (History != null && History.Count > 0)
            {
                List<ClanEventData> sortedList = History.OrderByDescending(g => g.StaticDataReference.EndTime).ToList();
                if (sortedList != null && sortedList.Count > 0 && sortedList[0].StaticDataReference.EndTime > ServerTime.Now)
                {
                    currentEvent = sortedList[0];
                } 
                else
                {
                    currentEvent = History.Find(g => g.StaticDataReference.EndTime > ServerTime.Now);
                }

                // return event
                if (currentEvent == null && !endPreviousIfNeeded && sortedList != null && sortedList.Count > 0)
                {
                    currentEvent = sortedList[0];
                }
            }

            // event is null - we need to create a new event
            if (currentEvent == null)
            {
                // show message modal if event was previously exist
                if (History != null && History.Count > 0 && !(ScreenManager.Instance.PackOpenModal).gameObject.activeSelf)
                {
                    (ScreenManager.Instance as TDFScreenManager).DisappearingMessageModal.Setup(Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_EVENT_ENDED_LONG"));
                }
            
                currentEvent = SelectNewEvent();

                // when finished with current event reset tutorial partly
                TutorialData data = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;
                if (data != null && data.StaticData.TutorialType == TutorialType.CLAN_EVENT_WIN)
                {
                    data.Reset();
                }

                // analytics
                if (currentEvent != null)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:Defined");
                }
            }            

            return currentEvent;
        }

        /// <summary>
        /// Takes the first static event that started before now and ends at or after now. The
        /// player is excluded when the clan join date falls after the start, for example joining on
        /// day 12 for an event that starts on day 10. The new player record replaces the previous
        /// one on PlayerProfile and drops its attempts and cyclists. Saves even when no event is
        /// found.
        /// </summary>
        private ClanEventData SelectNewEvent()
        {
            ClanEventData currentEvent = null;

            ClanEventStaticData staticData = Singleton<GameDataManager>.Instance.ClanEventsStaticDataList.Find(e => (e.StartTime < ServerTime.Now && e.EndTime >= ServerTime.Now));
            if (staticData != null)
            {
                DateTime clanJoinDate = Singleton<global::TdF.Player.PlayerProfile>.Instance.GetClanJoinDate();
                bool excludeCurrentPlayerFromParticipating = clanJoinDate > staticData.StartTime;

                currentEvent = new ClanEventData(staticData, excludeCurrentPlayerFromParticipating);
                Singleton<global::TdF.Player.PlayerProfile>.Instance.CurrentClanEventPlayerData = new ClanEventDataPlayer(staticData, excludeCurrentPlayerFromParticipating);

                History.Add(currentEvent);
            }

            Save(null, true);

            return currentEvent;
        }

        public void Save(System.Action callback, bool save = true)
        {
            Singleton<global::TdF.Player.PlayerProfile>.Instance.SaveClanEventHistory(callback, save);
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
        /// Serializing changes state: a non-empty history moves LastUpdateTime to now, so this copy
        /// becomes the newest at the next reconciliation, while an empty one keeps its old stamp.
        /// Events go under Ev_0, Ev_1, ..., as nested objects or encoded strings depending on
        /// asObject.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            // Update time
            if (History != null && History.Count > 0)
            {
                LastUpdateTime = ServerTime.Now;
            }
            data.Add("T", Helpers.DateTimeToString(LastUpdateTime));

            // History
            for (int i = 0; i < History.Count; i++)
            {
                if (asObject)
                {
                    data.Add("Ev_" + i.ToString(), History[i].SaveToJSONObject());
                }
                else
                {
                    data.Add("Ev_" + i.ToString(), History[i].SaveToJSON());
                }
            }

            return data;
        }

        public void LoadFromJSON(string json, List<Profile> membersProfiles, bool readingOtherPlayerData = false, bool savePlayerProfileIfNeeded = true)
        {
            if (json != null)
            {
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null)
                {
                    LoadFromJSONInternal(data, membersProfiles, readingOtherPlayerData, savePlayerProfileIfNeeded);
                }
            }
        }

        public void LoadFromJSONObject(object json, List<Profile> membersProfiles, bool readingOtherPlayerData = false, bool savePlayerProfileIfNeeded = true)
        {
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> jsonDic = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(jsonDic), membersProfiles, readingOtherPlayerData, savePlayerProfileIfNeeded);
            }
        }

        private void LoadFromJSONInternal(Hashtable data, List<Profile> membersProfiles, bool readingOtherPlayerData = false, bool savePlayerProfileIfNeeded = true)
        {
            bool needSave = false;

            // parse info about current player founded clan events history            
            if (data != null)
            {
                // Last update time
                if (data.ContainsKey("T"))
                {
                    LastUpdateTime = Helpers.StringToDateTime(data["T"].ToString());
                }

                // History
                History = new List<ClanEventData>();
                // Reads Ev_0, Ev_1, ... until the first gap, at most 100 events; each entry may be
                // a string or a nested dictionary, matching the two save forms. Clan totals are
                // not stored and start at 0.
                for (int i = 0; i < 100; i++)
                {
                    string key = "Ev_" + i.ToString();
                    if (data.ContainsKey(key))
                    {
                        ClanEventData newHistoryItem = new ClanEventData();
                        if (data[key] is string)
                        {
                            newHistoryItem.LoadFromJSON(data[key].ToString());
                        }
                        else
                        {
                            newHistoryItem.LoadFromJSONObject(data[key]);
                        }
                        History.Add(newHistoryItem);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // storing copy local player history data            
            List<ClanEventData> previousHistoryCopy = new List<ClanEventData>();
            // A shallow copy of the same record objects, kept because a member's list may replace
            // History below; this player's own points and flags are restored from it.
            if (History != null)
            {
                for (int i = 0; i < History.Count; i++)
                {
                    previousHistoryCopy.Add(History[i]);
                }
            }

            // check if we need to update local ( we need to do it only once on deserialization )
            bool updateLocalData = false;

            // find member with biggest update time - and set its history as own
            if (membersProfiles != null)
            {                   
                // The local player's entry is swapped for PlayerProfile's own profile. Each member
                // copy is parsed with no member list and with readingOtherPlayerData true, so the
                // nested load neither syncs members nor saves. Because LastUpdateTime rises with
                // each adoption, History ends up as the copy with the latest time, if any copy is
                // newer than the local one.
                for (int i = 0; i < membersProfiles.Count; i++)
                {
                    Profile profile = membersProfiles[i];
                    if (profile.Id.Equals(Singleton<global::TdF.Player.PlayerProfile>.Instance.GetProfile().Id))
                    {
                        profile = Singleton<global::TdF.Player.PlayerProfile>.Instance.GetProfile();
                    }

                    if (profile.Properties != null && profile.Properties.ContainsKey("ClanEventData"))
                    {
                        object clanEventDataObject = profile.Properties["ClanEventData"];
                        if (clanEventDataObject != null)
                        {
                            ClanEventHistoryData memberClanEventHistoryData = new ClanEventHistoryData();
                            if (clanEventDataObject is string)
                            {
                                memberClanEventHistoryData.LoadFromJSON(clanEventDataObject.ToString(), null, true, true);
                            }
                            else
                            {
                                memberClanEventHistoryData.LoadFromJSONObject(clanEventDataObject, null, true, true);
                            }

                            if (memberClanEventHistoryData.LastUpdateTime > LastUpdateTime)
                            {
                                History = memberClanEventHistoryData.History;
                                LastUpdateTime = memberClanEventHistoryData.LastUpdateTime;

                                updateLocalData = true;
                                needSave = true;
                            }
                        }
                    }
                }
            }

            // update local data => daily data    
            if (updateLocalData && (previousHistoryCopy != null && History != null))
            {
                // Per-player fields are not taken from the adopted copy; they come from this
                // player's previous record with the same event ID. An event missing there gets 0
                // points and no claim, and excludes the player when it started before the clan
                // join date, for example a start on day 5 and a join on day 8.
                for (int i = 0; i < History.Count; i++)
                {
                    ClanEventData previousObject = previousHistoryCopy.Find(h => h.StaticDataReference.EventID.Equals(History[i].StaticDataReference.EventID));
                    if (previousObject != null)
                    {
                        History[i].PointsAcquiredThisEvent = previousObject.PointsAcquiredThisEvent;
                        History[i].RewardClaimed = previousObject.RewardClaimed;
                        History[i].JoinedClanAfterEventStarted = previousObject.JoinedClanAfterEventStarted;
                    }
                    else
                    {
                        History[i].PointsAcquiredThisEvent = 0;
                        History[i].RewardClaimed = false;
                        History[i].JoinedClanAfterEventStarted = (History[i].StaticDataReference.StartTime < Singleton<global::TdF.Player.PlayerProfile>.Instance.GetClanJoinDate());
                    }
                }
            }

            // update clan overall points if needed            
            if (membersProfiles != null)
            {
                // Totals are set to 0 and rebuilt from every member's PointsAcquiredThisEvent
                // matched by event ID, so members with 10, 0 and 25 points give 35. With an empty
                // member list, an error is logged and the totals stay as loaded.
                if (membersProfiles.Count > 0)
                {
                    // reseting overal points to synchronize it whole again
                    for (int i = 0; i < History.Count; i++)
                    {
                        History[i].CurrentPointsThisEventWholeClan = 0;
                    }
                }
                else
                {
                    Debug.LogError("ClanEventHistoryData::LoadFromJSON - when synchronizing clan event data - clan member list is: " + ((membersProfiles != null) ? membersProfiles.Count.ToString() : "NULL"));
                }

                for (int i = 0; i < membersProfiles.Count; i++)
                {
                    Profile profile = membersProfiles[i];
                    if (profile.Id.Equals(Singleton<global::TdF.Player.PlayerProfile>.Instance.GetProfile().Id))
                    {
                        profile = Singleton<global::TdF.Player.PlayerProfile>.Instance.GetProfile();
                    }

                    // updating points for member
                    if (profile.Properties != null && profile.Properties.ContainsKey("ClanEventData"))
                    {
                        object clanEventDataObject = profile.Properties["ClanEventData"];
                        if (clanEventDataObject != null)
                        {
                            ClanEventHistoryData memberClanEventHistoryData = new ClanEventHistoryData();
                            if (clanEventDataObject is string)
                            {
                                memberClanEventHistoryData.LoadFromJSON(clanEventDataObject.ToString(), null, true, true);
                            }
                            else
                            {
                                memberClanEventHistoryData.LoadFromJSONObject(clanEventDataObject, null, true, true);
                            }

                            for (int j = 0; j < History.Count; j++)
                            {
                                ClanEventData objectMatchedById = memberClanEventHistoryData.History.Find(h => h.StaticDataReference.EventID.Equals(History[j].StaticDataReference.EventID));
                                if (objectMatchedById != null)
                                {
                                    History[j].CurrentPointsThisEventWholeClan += objectMatchedById.PointsAcquiredThisEvent;
                                }
                            }
                        }
                    }
                }                        
            }
                        
            // we are only interested in recent ones ( within 14 days after end )
            if (History != null && History.Count > 0)
            {
                int count = History.Count;
                // Keeps only events whose end plus 14 days is still ahead; an event that ended 15
                // days ago is dropped, and any drop also marks the data for saving.
                History = History.FindAll(h => (h.StaticDataReference.EndTime + new TimeSpan(14,0,0,0)) > ServerTime.Now).ToList();
                needSave = needSave || count > History.Count;
            }

            // save if anything changed
            if(!readingOtherPlayerData && needSave)
            {                
                // Only the player's own data is saved, and only after adopting a member's history
                // or dropping old events; savePlayerProfileIfNeeded is passed on as the save flag.
                Save(null, savePlayerProfileIfNeeded);
            }
        }

        /// <summary>
        /// Tick 0 lets any member copy with a later stamp win on the next load.
        /// </summary>
        public void Reset()
        {
            History = new List<ClanEventData>();
            LastUpdateTime = new DateTime(0);
        }
    }
}
