/*
 * Applies player-state changes by writing straight into a shared CurrentPlayerInfoGetterMock
 * asset, so code reading that asset sees them immediately. Each method that takes a callback
 * reports success synchronously if one is given.
 */
using System;
using UnityEngine;

namespace Selrolor.Social.Clans.Mocks
{
    public partial class PlayerInfoSetterMock : ScriptableObject, ICurrentPlayerInfoGetterAndSetter
    {
        /// <summary>
        /// Must be assigned in the inspector, because every method dereferences it.
        /// </summary>
        public CurrentPlayerInfoGetterMock currentPlayerInfoMock;
        public void RemoveClanCreationCostFromTheCurrentPlayer(int _amount, Action<bool> _onCurrencyRemoved)
        {
            // Plain subtraction; for example, a balance of 100 minus a cost of 150 leaves -50.
            currentPlayerInfoMock.currentCurrency -= _amount;
            if (_onCurrencyRemoved != null)
                _onCurrencyRemoved(true);
        }

        public void SetCurrentPlayerClanID(string _clanID, Action<bool> _onPlayerSetOnClan)
        {
            currentPlayerInfoMock.playerClanID = _clanID;
            if (_onPlayerSetOnClan != null)
                _onPlayerSetOnClan(true);
        }

        public void CachePlayerInfo(ClanMemberInfo _memberInfo)
        {
            // Copies the id, name, trophy count and clan id; rank and owner flag are not stored.
            currentPlayerInfoMock.playerID = _memberInfo.MemberID;
            currentPlayerInfoMock.playerName = _memberInfo.MemberName;
            currentPlayerInfoMock.playerTrophyCount = _memberInfo.TrophyCount;
            currentPlayerInfoMock.playerClanID = _memberInfo.ClanID;
        }

        public void CurrentPlayerLeavesClan(string _clanID, Action<bool> _onClanLeaved)
        {
            // Clears the clan id to empty whatever _clanID was passed.
            currentPlayerInfoMock.playerClanID = string.Empty;
            if (_onClanLeaved != null)
                _onClanLeaved(true);
        }
    }
}
