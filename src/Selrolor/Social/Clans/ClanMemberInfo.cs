/*
 * Data for one clan member: id, name, rank, trophy count, clan id and owner flag. Every property
 * except IsOwner has a private setter, so IsOwner is the only value that can change after
 * construction.
 */
using System;

namespace Selrolor.Social.Clans
{
    [Serializable]
    public class ClanMemberInfo
    {
        public string MemberID { get; private set; }
        public string MemberName { get; private set; }
        public int MemberRank { get; private set; }
        public int TrophyCount { get; private set; }
        public string ClanID { get; private set; }
        public bool IsOwner { get; set; }

        public ClanMemberInfo(string _memberId, string _memberName, int _memberRank, int _trophyCount, string _clanID, bool _isOwner)
        {
            MemberID = _memberId;
            MemberName = _memberName;
            MemberRank = _memberRank;
            TrophyCount = _trophyCount;
            ClanID = _clanID;
            IsOwner = _isOwner;
        }
    }
}
