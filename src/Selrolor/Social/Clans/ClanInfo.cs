/*
 * Full clan record handed back by the clan info getter: basic info, ID, trophies, rank, member
 * list and next chest info, all set in the constructor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.Social.Clans
{
    [Serializable]
    public class ClanInfo
    {
        public ClanInfo(ClanBasicInfo _clanBasicInfo, string _clanID, int _trophyCount, int _rank, List<ClanMemberInfo> _members, ClanNextChestInfo _nextChestInfo)
        {
            Info = _clanBasicInfo;
            ClanID = _clanID;
            TrophyCount = _trophyCount;
            Rank = _rank;
            Members = _members;
            NextChestInfo = _nextChestInfo;
        }

        public ClanBasicInfo Info { get; private set; }

        public string ClanID { get; private set; }

        public int TrophyCount { get; private set; }

        public int Rank { get; private set; }

        public List<ClanMemberInfo> Members { get; private set; }

        public ClanNextChestInfo NextChestInfo { get; private set; }
        
        /// <summary>
        /// Replaces the member list with the given one rather than appending to it.
        /// </summary>
        public void AddMembers(List<ClanMemberInfo> _members)
        {
            Members = _members;
        }
    }
}
