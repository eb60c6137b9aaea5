/*
 * Declares the same members as ICurrentPlayerInfoGetter together with those of
 * IClanMemberInfoGetter, but inherits neither, so an object typed only by this interface cannot be
 * passed where those types are expected. It adds three write operations: setting the player's clan
 * ID, deducting a clan creation amount, and leaving a clan. Each of the three reports a bool
 * through its callback.
 */
using System;

namespace Selrolor.Social.Clans
{
    public interface ICurrentPlayerInfoGetterAndSetter
    {
        void LoadPlayerProfile(Action _onPlayerProfileLoaded);

        bool IsPlayerProfileReady();

        void GetCurrentPlayerMemberInfo(Action<ClanMemberInfo> _onMemberInfoReceived);

        void GetCurrentPlayerProfileID(Action<string, bool> _onProfileIDReceived);

        void GetCurrentPlayerClanID(Action<string, bool> _onClanIDReceived);

        void GetCurrentPlayerCurrency(Action<int> _onCurrencyAmountReceived);

        void GetCurrentPlayerTrophyCount(Action<int> _onTrophyCountReceived);

        void ClearPlayerProfile();

        void GetMemberInfo(string _profileID, Action<ClanMemberInfo> _onMemberInfoReceived);

        void GetClanID(string _profileID, Action<string, bool> _onClanIDReceived);

        void ClearClanData();

        void SetCurrentPlayerClanID(string _clanID, Action<bool> _onPlayerSetOnClan);

        void RemoveClanCreationCostFromTheCurrentPlayer(int _amount, Action<bool> _onCurrencyRemoved);

        void CurrentPlayerLeavesClan(string _clanID, Action<bool> _onClanLeaved);
    }
}
