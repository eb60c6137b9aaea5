/*
 * Every read call is passed on unchanged to currentPlayerInfoMock, together with the caller's
 * callback. This includes the two clear calls. Whether and when a callback runs is therefore
 * decided by that object alone.
 */
using System;

namespace Selrolor.Social.Clans.Mocks
{
    /// <summary>
    /// The read side answers from the same current player mock that the writes change.
    /// </summary>
    public partial class PlayerInfoSetterMock
    {
        public void LoadPlayerProfile(Action _onPlayerProfileLoaded)
        {
            currentPlayerInfoMock.LoadPlayerProfile(_onPlayerProfileLoaded);
        }

        /// <summary>
        /// This is the only getter that returns its answer directly rather than through a callback.
        /// </summary>
        public bool IsPlayerProfileReady()
        {
            return currentPlayerInfoMock.IsPlayerProfileReady();
        }

        public void GetCurrentPlayerMemberInfo(Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            currentPlayerInfoMock.GetCurrentPlayerMemberInfo(_onMemberInfoReceived);
        }

        /// <summary>
        /// The callback gets the ID and a flag, and this class adds nothing to either of them.
        /// </summary>
        public void GetCurrentPlayerProfileID(Action<string, bool> _onProfileIDReceived)
        {
            currentPlayerInfoMock.GetCurrentPlayerProfileID(_onProfileIDReceived);
        }

        public void GetCurrentPlayerClanID(Action<string, bool> _onClanIDReceived)
        {
            currentPlayerInfoMock.GetCurrentPlayerClanID(_onClanIDReceived);
        }

        public void GetCurrentPlayerCurrency(Action<int> _onCurrencyAmountReceived)
        {
            currentPlayerInfoMock.GetCurrentPlayerCurrency(_onCurrencyAmountReceived);
        }

        public void GetCurrentPlayerTrophyCount(Action<int> _onTrophyCountReceived)
        {
            currentPlayerInfoMock.GetCurrentPlayerTrophyCount(_onTrophyCountReceived);
        }

        /// <summary>
        /// Clearing goes to the same mock object, so later reads through this class see that
        /// object's state after the clear.
        /// </summary>
        public void ClearPlayerProfile()
        {
            currentPlayerInfoMock.ClearPlayerProfile();
        }

        /// <summary>
        /// This looks up any profile by ID, not only the current player's, through the same mock
        /// object.
        /// </summary>
        public void GetMemberInfo(string _profileID, Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            currentPlayerInfoMock.GetMemberInfo(_profileID, _onMemberInfoReceived);
        }

        public void GetClanID(string _profileID, Action<string, bool> _onClanIDReceived)
        {
            currentPlayerInfoMock.GetClanID(_profileID, _onClanIDReceived);
        }

        public void ClearClanData()
        {
            currentPlayerInfoMock.ClearClanData();
        }
    }
}
