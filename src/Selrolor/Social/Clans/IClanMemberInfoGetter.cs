/*
 * Looks up a profile's member info or clan ID through callbacks, and clears clan data.
 */
using System;

namespace Selrolor.Social.Clans
{
    public interface IClanMemberInfoGetter
    {
        void GetMemberInfo(string _profileID, Action<ClanMemberInfo> _onMemberInfoReceived);

        void GetClanID(string _profileID, Action<string, bool> _onClanIDReceived);

        void ClearClanData();
    }
}
