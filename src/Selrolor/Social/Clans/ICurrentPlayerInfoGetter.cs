/*
 * Extends the member lookups with queries about the current player: profile ID, clan ID, currency
 * and trophy count, each answered through a callback. It also offers profile loading with a
 * readiness check and a way to clear the profile.
 */
using System;

namespace Selrolor.Social.Clans
{
    public interface ICurrentPlayerInfoGetter : IClanMemberInfoGetter
    {
        void LoadPlayerProfile(Action _onPlayerProfileLoaded);

        bool IsPlayerProfileReady();

        void GetCurrentPlayerMemberInfo(Action<ClanMemberInfo> _onMemberInfoReceived);

        void GetCurrentPlayerProfileID(Action<string, bool> _onProfileIDReceived);

        void GetCurrentPlayerClanID(Action<string, bool> _onClanIDReceived);

        void GetCurrentPlayerCurrency(Action<int> _onCurrencyAmountReceived);

        void GetCurrentPlayerTrophyCount(Action<int> _onTrophyCountReceived);

        void ClearPlayerProfile();
    }
}
