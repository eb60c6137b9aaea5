/*
 * Fetches a clan's info and members by clan ID through callbacks, where the member callback also
 * gets a bool, and stores or clears cached clan info.
 */
using System.Collections.Generic;
using System;

namespace Selrolor.Social.Clans
{
    public interface IClanInfoGetter
    {
        void GetClanInfo(string _clanID, Action<ClanInfo> _onClanInfoReceived);

        void GetClanMembers(string _clanID, Action<List<ClanMemberInfo>, bool> _onMembersReceived);

        void CacheClanInfo(ClanInfo _clanInfo);

        void ClearCacheClanInfo();
    }
}
