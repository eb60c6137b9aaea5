/*
 * Holds clan event progress at two levels: ClanEventData keeps one event's clan-wide total, this
 * player's points and the reward flags, while ClanEventDataPlayer keeps the local player's
 * attempts, win streak and cyclist usage. Both serialize to short-keyed dictionaries, either as a
 * MiniJSON string or as a nested object, and reload by finding the event's static data by ID in
 * GameDataManager. ClanEventData reaches the player data through PlayerProfile and forwards
 * gameplay results to it, then has PlayerProfile save the clan event history. Reward tiers compare
 * the clan total with four thresholds in the static data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    public class ClanEventData
    {
        /// <summary>
        /// Shared by every instance: AddPoints stores here the clan total from before its addition,
        /// so it holds 40 when an instance's total moves from 40 to 50.
        /// </summary>
        public static int PreviousPointsThisEventWholeClan = 0;

        public ClanEventStaticData StaticDataReference;

        /// <summary>
        /// SaveToJSONInternal does not write this, so a loaded record starts at 0; the history
        /// loader rebuilds it by summing each member's PointsAcquiredThisEvent for the same event
        /// ID.
        /// </summary>
        public int CurrentPointsThisEventWholeClan;
        /// <summary>
        /// When true, AddPoints rejects all points and the history never offers this event's reward
        /// for claiming.
        /// </summary>
        public bool JoinedClanAfterEventStarted;
        public bool RewardClaimed;
        public int PointsAcquiredThisEvent;

        /// <summary>
        /// Not stored per event: every instance, including ended events in history, reads the same
        /// player record from PlayerProfile.
        /// </summary>
        public ClanEventDataPlayer PlayerDataReference
        {
            get
            {
                return Singleton<global::TdF.Player.PlayerProfile>.Instance.CurrentClanEventPlayerData;
            }
        }        

        public ClanEventData(ClanEventStaticData staticDataReference, bool excludeCurrentPlayerFromParticipating)
        {
            this.StaticDataReference = staticDataReference;
            this.CurrentPointsThisEventWholeClan = 0;
            this.RewardClaimed = false;
            this.JoinedClanAfterEventStarted = excludeCurrentPlayerFromParticipating;
            this.PointsAcquiredThisEvent = 0;
        }
        /// <summary>
        /// LoadFromJSON or LoadFromJSONObject fills the fields afterwards; until then
        /// StaticDataReference is null.
        /// </summary>
        public ClanEventData() { }

        public string SaveToJSON()
        {
            // Wraps the dictionary in a Hashtable for MiniJSON to encode; SaveToJSONObject returns
            // the same dictionary unencoded for nesting in a parent object.
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }

        /// <summary>
        /// Writes ID, p, c and jl, with the flags as 1 or 0; the clan total is left out because the
        /// loader rebuilds it. The event ID is read from StaticDataReference, so that must be set.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            // EventId
            data.Add("ID", this.StaticDataReference.EventID);

            // PointsAcquiredThisEvent
            data.Add("p", this.PointsAcquiredThisEvent);
            
            // RewardClaimed
            data.Add("c", this.RewardClaimed ? 1 : 0);

            // JoinedClanAfterEventStarted
            data.Add("jl", this.JoinedClanAfterEventStarted ? 1 : 0);

            return data;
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
                Dictionary<string, object> jsonDic = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(jsonDic));
            }
        }
        /// <summary>
        /// ID and p are required: a missing key gives null from the Hashtable, and ToString then
        /// throws. c and jl default to false. An ID with no matching static event leaves
        /// StaticDataReference null.
        /// </summary>
        private void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                // EventId
                string eventId = data["ID"].ToString();
                // setting reference
                StaticDataReference = Singleton<GameDataManager>.Instance.ClanEventsStaticDataList.Find(e => e.EventID.Equals(eventId));

                // PointsAcquiredThisEvent
                this.PointsAcquiredThisEvent = int.Parse(data["p"].ToString());

                // RewardClaimed
                this.RewardClaimed = data.ContainsKey("c") ? int.Parse(data["c"].ToString()) == 1 : false;

                // JoinedClanAfterEventStarted
                this.JoinedClanAfterEventStarted = data.ContainsKey("jl") ? int.Parse(data["jl"].ToString()) == 1 : false;
            }
        }

        /// <summary>
        /// Needs the player's own points to be above 1, so exactly 1 point earns nothing, then
        /// checks tiers from level 4 down against the clan total. With thresholds of 100, 250, 500
        /// and 1000 and a clan total of 300, level 2's pack name is returned; below level 1 the
        /// result is null.
        /// </summary>
        public string GetReachedPackName()
        {
            if (this.PointsAcquiredThisEvent > 1)
            {
                if (this.CurrentPointsThisEventWholeClan >= this.StaticDataReference.RewardLevel4.PointsNeededToGetReward)
                {
                    return this.StaticDataReference.RewardLevel4.RewardPackName;
                }
                else if (this.CurrentPointsThisEventWholeClan >= this.StaticDataReference.RewardLevel3.PointsNeededToGetReward)
                {
                    return this.StaticDataReference.RewardLevel3.RewardPackName;
                }
                else if (this.CurrentPointsThisEventWholeClan >= this.StaticDataReference.RewardLevel2.PointsNeededToGetReward)
                {
                    return this.StaticDataReference.RewardLevel2.RewardPackName;
                }
                else if (this.CurrentPointsThisEventWholeClan >= this.StaticDataReference.RewardLevel1.PointsNeededToGetReward)
                {
                    return this.StaticDataReference.RewardLevel1.RewardPackName;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same conditions and order as GetReachedPackName but returns the tier 1 to 4, or
        /// 0 where that method returns null; the two must change together.
        /// </summary>
        public int GetReachedPackIndex()
        {
            if (this.PointsAcquiredThisEvent > 1)
            {
                if (this.CurrentPointsThisEventWholeClan >= this.StaticDataReference.RewardLevel4.PointsNeededToGetReward)
                {
                    return 4;
                }
                else if (this.CurrentPointsThisEventWholeClan >= this.StaticDataReference.RewardLevel3.PointsNeededToGetReward)
                {
                    return 3;
                }
                else if (this.CurrentPointsThisEventWholeClan >= this.StaticDataReference.RewardLevel2.PointsNeededToGetReward)
                {
                    return 2;
                }
                else if (this.CurrentPointsThisEventWholeClan >= this.StaticDataReference.RewardLevel1.PointsNeededToGetReward)
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Only positive points count, and only for a player who is not excluded; player points and
        /// clan total grow by the same amount. Any other call logs an error and changes nothing.
        /// Nothing is saved here.
        /// </summary>
        public void AddPoints(int points)
        {
            if (points > 0 && !this.JoinedClanAfterEventStarted)
            {
                this.PointsAcquiredThisEvent += points;
                ClanEventData.PreviousPointsThisEventWholeClan = this.CurrentPointsThisEventWholeClan;
                this.CurrentPointsThisEventWholeClan += points;
            }
            else
            {
                Debug.LogError("ClanEventData::AddPoints - POINTS NOT ADDED - points: " + points + ", JoinedClanAfterEventStarted: " + this.JoinedClanAfterEventStarted);
            }
        }

        /// <summary>
        /// Needs this event's static data; the result goes to the shared player record, then
        /// PlayerProfile saves the whole clan event history.
        /// </summary>
        public void AchievedScore(int bestStageRank, int sprintPoints, int mountainPoints)
        {
            if (StaticDataReference != null)
            {
                PlayerDataReference.AchievedScore(bestStageRank, sprintPoints, mountainPoints);

                Singleton<global::TdF.Player.PlayerProfile>.Instance.SaveClanEventHistory(null, true);
            }
            else
            {
                Debug.LogError("ClanEventData::AchievedScore - StaticData is null!");
            }
        }

        public int GetCurrentAttemptsCount()
        {
            return PlayerDataReference.Attempts;
        }
        public int GetMaxAttemptsCount()
        {
            return PlayerDataReference.GetMaxAttemptsCount();
        }

        public void SetCyclistsAssigned(List<CyclistData> cyclists)
        {
            PlayerDataReference.SetCyclistsAssigned(cyclists);

            Singleton<global::TdF.Player.PlayerProfile>.Instance.SaveClanEventHistory(null, true);
        }

        public void SetCyclistsUsed(List<int> cyclistIds)
        {
            PlayerDataReference.SetCyclistsUsed(cyclistIds);

            Singleton<global::TdF.Player.PlayerProfile>.Instance.SaveClanEventHistory(null, true);
        }
    }

    /// <summary>
    /// The local player's per-event state, kept on PlayerProfile.CurrentClanEventPlayerData and
    /// replaced whenever a new event is selected.
    /// </summary>
    public class ClanEventDataPlayer
    {
        public ClanEventStaticData StaticDataReference;

        public int Attempts;
        /// <summary>
        /// A streak, not a total: AchievedScore sets it to 0 on any loss, and the daily reset on
        /// load clears it too.
        /// </summary>
        public int Wins;
        public List<int> AssignedCyclistsIds;
        public bool LastRaceWon;
        public List<int> UsedCyclistsIds;
        /// <summary>
        /// Day of year of the last daily reset. Only the day of year is compared on load, so the
        /// same day in another year does not trigger a reset.
        /// </summary>
        public int UsedCyclistsDayOfYearToReset;
        public List<int> CurrentlySelectedTeamCyclistsIds = new List<int>();        

        public ClanEventDataPlayer(ClanEventStaticData staticDataReference, bool excludeCurrentPlayerFromParticipating)
        {
            this.StaticDataReference = staticDataReference;
            this.Reset();
        }

        public void Reset()
        {
            Attempts = 0;
            Wins = 0;
            AssignedCyclistsIds = new List<int>();
            LastRaceWon = false;
            UsedCyclistsIds = new List<int>();
            UsedCyclistsDayOfYearToReset = 0;
            CurrentlySelectedTeamCyclistsIds = new List<int>();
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
        /// Lists become indexed keys: assigned cyclists as a0, a1, ..., used ones as u0, u1, ...,
        /// and the selected team as c0, c1, ...; plain a is the attempts count. Assigned [7, 9]
        /// with 2 attempts gives a=2, a0=7, a1=9. won is written only when true, as the string 1.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            // EventId
            data.Add("ID", this.StaticDataReference.EventID);

            // Wins
            data.Add("w", this.Wins);

            // Attempts
            data.Add("a", this.Attempts);

            // AssignedCyclistsIds
            if (this.AssignedCyclistsIds != null)
            {
                for (int i = 0; i < this.AssignedCyclistsIds.Count; i++)
                {
                    data.Add("a" + i.ToString(), this.AssignedCyclistsIds[i]);
                }
            }

            // LastRaceWon
            if (this.LastRaceWon)
            {
                data.Add("won", "1");
            }

            // UsedCyclistsIds
            if (this.UsedCyclistsIds != null)
            {
                for (int i = 0; i < this.UsedCyclistsIds.Count; i++)
                {
                    data.Add("u" + i.ToString(), this.UsedCyclistsIds[i]);
                }
            }

            // UsedCyclistsDayOfYearToReset
            data.Add("u_d", this.UsedCyclistsDayOfYearToReset);

            // CurrentlySelectedTeamCyclistsIds
            if (this.CurrentlySelectedTeamCyclistsIds != null)
            {
                for (int i = 0; i < this.CurrentlySelectedTeamCyclistsIds.Count; i++)
                {
                    data.Add("c" + i.ToString(), this.CurrentlySelectedTeamCyclistsIds[i]);
                }
            }

            return data;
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
                Dictionary<string, object> jsonDic = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(jsonDic));
            }
        }
        private void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                // EventId
                string eventId = data["ID"].ToString();
                // setting reference
                StaticDataReference = Singleton<GameDataManager>.Instance.ClanEventsStaticDataList.Find(e => e.EventID.Equals(eventId));


                // AssignedCyclistsIds
                AssignedCyclistsIds = new List<int>();
                // Reads a0, a1, ... until the first missing index, at most 1000 entries; with keys
                // a0, a1 and a3 only two IDs load. The u and c lists below follow the same scheme.
                for (int i = 0; i < 1000; i++)
                {
                    string key = "a" + i.ToString();
                    if (data.ContainsKey(key))
                    {
                        AssignedCyclistsIds.Add(int.Parse(data[key].ToString()));
                    }
                    else
                    {
                        break;
                    }
                }

                // Wins
                this.Wins = data.ContainsKey("w") ? int.Parse(data["w"].ToString()) : 0;

                // Attempts
                this.Attempts = data.ContainsKey("a") ? int.Parse(data["a"].ToString()) : 0;

                // LastRaceWon
                if (data.ContainsKey("won"))
                {
                    LastRaceWon = int.Parse(data["won"].ToString()) == 1;
                }
                else
                {
                    LastRaceWon = false;
                }

                // UsedCyclistsIds
                UsedCyclistsIds = new List<int>();
                // A missing u_d key below defaults to today's day of year, so a save without it
                // skips the daily reset.
                for (int i = 0; i < 1000; i++)
                {
                    string key = "u" + i.ToString();
                    if (data.ContainsKey(key))
                    {
                        UsedCyclistsIds.Add(int.Parse(data[key].ToString()));
                    }
                    else
                    {
                        break;
                    }
                }

                // UsedCyclistsDayOfYearToReset
                UsedCyclistsDayOfYearToReset = data.ContainsKey("u_d") ? int.Parse(data["u_d"].ToString()) : ServerTime.Now.DayOfYear;

                // CurrentlySelectedTeamCyclistsIds
                CurrentlySelectedTeamCyclistsIds = new List<int>();
                for (int i = 0; i < 1000; i++)
                {
                    string key = "c" + i.ToString();
                    if (data.ContainsKey(key))
                    {
                        CurrentlySelectedTeamCyclistsIds.Add(int.Parse(data[key].ToString()));
                    }
                    else
                    {
                        break;
                    }
                }

                // reset cyclists force is local event date reached the cyclists reset time
                if (UsedCyclistsDayOfYearToReset != ServerTime.Now.DayOfYear)
                {
                    // analytics
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:Attempts", Attempts);

                    // reseting player cyclist event data
                    UsedCyclistsIds.Clear();
                    // Daily reset: on a new server day the attempts count goes to analytics, then
                    // used cyclists, attempts and wins are cleared and the stamp moves to today.
                    // Assigned cyclists and the selected team are kept.
                    Attempts = 0;
                    Wins = 0;
                    UsedCyclistsDayOfYearToReset = ServerTime.Now.DayOfYear;
                }
            }
        }

        /// <summary>
        /// A stage rank of 1 or lower is a win and extends the Wins streak, for example from 2 to
        /// 3. A loss reports the streak to analytics, sets it to 0 and clears the selected team.
        /// Attempts are counted in SetCyclistsUsed, not here.
        /// </summary>
        public void AchievedScore(int bestStageRank, int sprintPoints, int mountainPoints)
        {
            if (StaticDataReference != null)
            {
                bool wonClanEvent = bestStageRank <= 1;
                this.LastRaceWon = wonClanEvent;

                if (wonClanEvent)
                {
                    Wins++;

                    // analytics
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:GameplayWon");
                }
                else
                {                    
                    // analytics
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:GameplayLost");
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubEvent:GameplayWinsInRow", Wins);

                    Wins = 0;

                    // reset cyclist event data
                    this.CurrentlySelectedTeamCyclistsIds.Clear();
                }
            }
            else
            {
                Debug.LogError("ClanEventDataPlayer::AchievedScore - StaticData is null!");
            }
        }
        
        public int GetCurrentAttemptsCount()
        {
            return Attempts;
        }
        public int GetMaxAttemptsCount()
        {
            return Singleton<GameDataManager>.Instance.GetSimpleDataInt("club_event_max_attempts", 5);
        }
        /// <summary>
        /// With 4 attempts and a maximum of 5, play is possible; at 5 it stays blocked until a
        /// daily reset sets Attempts to 0.
        /// </summary>
        public bool IsPlayPossible()
        {
            return (GetCurrentAttemptsCount() < GetMaxAttemptsCount());
        }

        /// <summary>
        /// True with a selected team of at least 5, or with at least 5 assigned beyond the used
        /// count; 12 assigned and 8 used leave only 4. Counts are raw list sizes, so a cyclist used
        /// twice counts twice.
        /// </summary>
        public bool AreCyclistsAvailable()
        {
            return ((this.CurrentlySelectedTeamCyclistsIds != null && this.CurrentlySelectedTeamCyclistsIds.Count >= 5) || (AssignedCyclistsIds.Count - UsedCyclistsIds.Count >= 5));
        }

        /// <summary>
        /// Replaces any previous assignment with each cyclist's static CyclistId.
        /// </summary>
        public void SetCyclistsAssigned(List<CyclistData> cyclists)
        {
            if (AssignedCyclistsIds == null)
            {
                AssignedCyclistsIds = new List<int>();
            }
            AssignedCyclistsIds.Clear();
            for (int i = 0; i < cyclists.Count; i++)
            {
                AssignedCyclistsIds.Add(cyclists[i].StaticData.CyclistId);
            }
        }

        /// <summary>
        /// Used IDs are appended, duplicates included, and each call counts as one attempt. The
        /// selected team is the caller's list itself, not a copy, so the Clear in AchievedScore
        /// empties the caller's list too.
        /// </summary>
        public void SetCyclistsUsed(List<int> cyclistIds)
        {
            if (UsedCyclistsIds == null)
            {
                UsedCyclistsIds = new List<int>();
            }

            UsedCyclistsIds.AddRange(cyclistIds);
            Attempts++;

            CurrentlySelectedTeamCyclistsIds = cyclistIds;
        }
    }

    public class ClanEventGameplayRewardData
    {
        public int ClanPoints;
        public int SoftCurrency;
        public int HardCurrency;
        public int XP;
        public int BikeParts;

        public ClanEventGameplayRewardData() { }

    }
}
