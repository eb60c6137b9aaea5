/*
 * Acts as a clan info source backed by inspector fields on a Unity asset. GetClanInfo answers
 * after a one-second coroutine delay: a request for the stored clanID is built from these fields,
 * and any other ID gets a randomly generated clan that reuses the stored member list.
 * CacheClanInfo copies a received ClanInfo back into the fields, turning the next chest deadline
 * into day, hour and minute offsets that GetNextChestTime later adds to the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MovementEffects;
using Selrolor.UI;
using UnityEngine;

namespace Selrolor.Social.Clans.Mocks
{
    public class ClanInfoGetterMock : ScriptableObject, IClanInfoGetter
    {
        public LogoMock logoGetter;
        public string clanID = string.Empty;
        public string clanName = string.Empty;
        public string description = string.Empty;
        public string locationID;
        public int logoID;
        public int memberCount;
        public int trophyCount;
        public int chestTrophyCount;
        public int rank;

        public int requiredTrophies;
        /// <summary>
        /// Offsets from now rather than a fixed time; CacheClanInfo fills them from a TimeSpan and
        /// GetNextChestTime applies them again.
        /// </summary>
        public int minutesToNextChestTime;
        public int hoursToNextChestTime;
        public int daysToNextChestTime;
        public int nextChestTrophyAmount;

        public List<ClanMemberInfo> members = new List<ClanMemberInfo>();


        public string GetName()
        {
            return clanName;
        }



        public DateTime GetNextChestTime()
        {
            // Recomputed from the clock on each call, so the result moves forward with time; 1
            // day, 3 hours and 20 minutes gives now plus that span.
            return DateTime.Now.AddDays(daysToNextChestTime).AddHours(hoursToNextChestTime).AddMinutes(minutesToNextChestTime);
        }

        public int GetTrophyCount()
        {
            return trophyCount;
        }

        [ContextMenu("Generate random members")]
        public void GenerateRandomMembers()
        {
            members.Clear();
            // The bound is drawn again on every pass, so the loop ends at the first i not below a
            // fresh draw from 1–49; at least one member is always added because i starts at 0.
            for (int i = 0; i < UnityEngine.Random.Range(1, 50); i++) {
                // Argument order, as in CurrentPlayerInfoGetterMock, is ID, name, rank, trophies,
                // clan ID, owner flag; here the ID is 10 random characters, the rank is 0–9999 and
                // the trophies 0–499.
                members.Add(new ClanMemberInfo(RandomStrings.RandomText(10), RandomStrings.RandomName(), UnityEngine.Random.Range(0, 10000), UnityEngine.Random.Range(0, 500), clanID, false));
            }
        }

        public void ClearMembers()
        {
            members.Clear();
        }

        public string GetClanID()
        {
            return clanID;
        }

        public int GetClanLogoID()
        {
            return logoID;
        }

        public string GetDescription()
        {
            return description;
        }

        public string GetLocationID()
        {
            return locationID;
        }

        public List<ClanMemberInfo> GetMembers()
        {
            return members;
        }

        public int GetRequiredTrophies()
        {
            return requiredTrophies;
        }

        public int GetChestTrophyCount()
        {
            return chestTrophyCount;
        }

        public int GetNextChestTrophyAmount()
        {
            return nextChestTrophyAmount;
        }

        public void GetClanInfo(string _clanID, Action<ClanInfo> _onClanInfoReceived)
        {
            // Exact string match; any other ID, including null, takes the random path.
            if (_clanID == clanID)
            {
                Timing.RunCoroutine(GetCurrentClanInfo(_onClanInfoReceived));
            }
            else
            {
                Timing.RunCoroutine(_RetrieveClanInfo(_clanID, _onClanInfoReceived));
            }
        }

        private IEnumerator<float> _RetrieveClanInfo(string _clanID, Action<ClanInfo> _onClanReceived)
        {
            yield return Timing.WaitForSeconds(1);

            // The clan is built inside the logo count callback, so the random logo ID falls in
            // 0..count-1, and a count of 0 gives 0.
            logoGetter.GetLogoCount((_logoCount) =>
            {
                ClanBasicInfo clanBasicInfo = new ClanBasicInfo(RandomStrings.RandomName(), UnityEngine.Random.Range(0, _logoCount), RandomStrings.RandomText(80), UnityEngine.Random.Range(0, 100), "PL");
                // Passes the stored members list, so a random clan shows the same members as the
                // cached one.
                ClanInfo clanInfo = new ClanInfo(clanBasicInfo, _clanID, UnityEngine.Random.Range(0, 100), UnityEngine.Random.Range(0, 100), members, new ClanNextChestInfo(DateTime.Now.AddHours(UnityEngine.Random.Range(1, 200)), UnityEngine.Random.Range(0, 1000)));
                if (_onClanReceived != null)
                {
                    _onClanReceived(clanInfo);
                }
            });
        }


        private IEnumerator<float> GetCurrentClanInfo(Action<ClanInfo> _onClanInfoReceived)
        {
            yield return Timing.WaitForSeconds(1);
            // Without a callback nothing is built.
            if (_onClanInfoReceived != null)
            {
                ClanBasicInfo clanBasicInfo = new ClanBasicInfo(clanName, logoID, description, requiredTrophies, locationID);
                ClanInfo clanInfo = new ClanInfo(clanBasicInfo, clanID, trophyCount, rank, members, new ClanNextChestInfo(GetNextChestTime(), nextChestTrophyAmount));
                _onClanInfoReceived(clanInfo);
            }

        }

        public void CacheClanInfo(ClanInfo _clanInfo)
        {
            clanID = _clanInfo.ClanID;
            clanName = _clanInfo.Info.ClanName;
            description = _clanInfo.Info.Description;
            locationID = _clanInfo.Info.LocationID;
            logoID = _clanInfo.Info.LogoID;
            memberCount = _clanInfo.Members.Count;
            // Clan trophies are recomputed as the sum of member trophy counts; an empty member
            // list gives 0.
            trophyCount = _clanInfo.Members.Sum(member => member.TrophyCount);
            // Both chest trophy fields take the same TrophyAmount value.
            chestTrophyCount = _clanInfo.NextChestInfo.TrophyAmount;
            rank = _clanInfo.Rank;
            requiredTrophies = _clanInfo.Info.RequiredTrophies;
            // TimeSpan from now to the deadline; a deadline that has already passed gives negative
            // components.
            var nextChestTime = _clanInfo.NextChestInfo.TimeLimit - DateTime.Now;
            // Only whole days, hours and minutes are kept: 1 day 3 h 20 min 45 s stores 1, 3 and
            // 20 and drops the seconds.
            minutesToNextChestTime = nextChestTime.Minutes;
            hoursToNextChestTime = nextChestTime.Hours;
            daysToNextChestTime = nextChestTime.Days;
            nextChestTrophyAmount = _clanInfo.NextChestInfo.TrophyAmount;
            // Stores the ClanInfo's own list reference, so later changes made through either side
            // show up in both.
            members = _clanInfo.Members;
        }

        public void ClearCacheClanInfo()
        {
        }

        public void GetClanMembers(string _clanID, Action<List<ClanMemberInfo>, bool> _onMembersReceived)
        {
            Debug.LogError("Getting clan members not implemented!");
            throw new NotImplementedException();
        }
    }
}
