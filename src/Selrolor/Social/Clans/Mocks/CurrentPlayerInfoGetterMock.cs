/*
 * Simulates the current player's profile service on a Unity asset, answering from inspector
 * fields. Each getter checks the shared init flag: before any lookup has completed it starts a
 * coroutine that waits one second, sets init and then replies, and once init is set the getters
 * reply synchronously. Nothing here resets the flag, so only the first lookups pay the delay, and
 * calls made while it is still false each start their own delayed reply.
 */
using MovementEffects;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Selrolor.Social.Clans.Mocks
{

    [Serializable]
    public class CurrentPlayerInfoGetterMock : ScriptableObject, ICurrentPlayerInfoGetter, IClanMemberInfoGetter
    {
        public int currentCurrency;
        public string playerID;
        public string playerName;
        public int playerTrophyCount;
        public bool isOwner;
        /// <summary>
        /// Empty clan ID and rank -1 are the no-clan values that ClearClanData restores.
        /// </summary>
        public string playerClanID = string.Empty;
        public int playerRank = -1;

        /// <summary>
        /// Shared by all getters; becomes true when any delayed lookup finishes.
        /// </summary>
        private bool init;
        /// <summary>
        /// Runs once, then is cleared by the member-info coroutine, if it is set.
        /// </summary>
        private Action onPlayerProfileLoaded;

        #region IClanMemberInfoGetter implementation

        public void GetCurrentPlayerMemberInfo(Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            if (init)
            {
                // Fast path: the callback runs before this method returns.
                _onMemberInfoReceived(new ClanMemberInfo(playerID, playerName, playerRank, playerTrophyCount, playerClanID, isOwner));
            }
            else
            {
                Timing.RunCoroutine(GetCurrentPlayerInfoFromService(_onMemberInfoReceived));
            }
        }

        private IEnumerator<float> GetCurrentPlayerInfoFromService(Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            yield return Timing.WaitForSeconds(1);
            init = true;
            // Runs the pending profile-loaded callback at most once and then clears it, so a later
            // lookup does not repeat it.
            if (onPlayerProfileLoaded != null)
            {
                onPlayerProfileLoaded();
                onPlayerProfileLoaded = null;
            }
            _onMemberInfoReceived(new ClanMemberInfo(playerID, playerName, playerRank, playerTrophyCount, playerClanID, isOwner));
            yield return 0.0f;

        }

        public void GetCurrentPlayerCurrency(Action<int> _onCurrencyAmountReceived)
        {
            if (init)
            {
                _onCurrencyAmountReceived(currentCurrency);
            }
            else
            {
                Timing.RunCoroutine(GetCurrentCurrencyFromService(_onCurrencyAmountReceived));
            }
        }

        private IEnumerator<float> GetCurrentCurrencyFromService(Action<int> _onCurrencyAmountReceived)
        {
            yield return Timing.WaitForSeconds(1);
            init = true;
            _onCurrencyAmountReceived(currentCurrency);
            yield return 0.0f;
        }

        public void GetCurrentPlayerClanID(Action<string, bool> _onClanIDReceived)
        {
            if (init)
            {
                _onClanIDReceived(playerClanID, true);
            }
            else
            {
                Timing.RunCoroutine(GetClanIDFromService(_onClanIDReceived));
            }
        }

        private IEnumerator<float> GetClanIDFromService(Action<string, bool> _onClanIDReceived)
        {
            yield return Timing.WaitForSeconds(1);
            init = true;
            _onClanIDReceived(playerClanID, true);
            yield return 0.0f;
        }

        public void LoadPlayerProfile(Action _onPlayerProfileLoaded)
        {
            // Calls back immediately, without waiting and without touching init.
            _onPlayerProfileLoaded();
        }

        public void GetMemberInfo(string _profileID, Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            // The profile ID is not consulted; every request gets the current player's info,
            // delayed or immediate depending on init.
            GetCurrentPlayerMemberInfo(_onMemberInfoReceived);
        }

        public void GetClanID(string _profileID, Action<string, bool> _onClanIDReceived)
        {
            // Replies at once with the current player's clan ID, whatever init or the profile ID
            // is.
            _onClanIDReceived(playerClanID, true);
        }

        #endregion

        #region ICurrentPlayerInfoGetter implementation

        public void GetCurrentPlayerTrophyCount(Action<int> _onTrophyCountReceived)
        {
            if (init)
            {
                _onTrophyCountReceived(playerTrophyCount);
            }
            else
            {
                Timing.RunCoroutine(GetCurrentTrophyCountFromService(_onTrophyCountReceived));
            }
        }

        private IEnumerator<float> GetCurrentTrophyCountFromService(Action<int> _onTrophyCountReceived)
        {
            yield return Timing.WaitForSeconds(1);
            init = true;
            _onTrophyCountReceived(playerTrophyCount);
            yield return 0.0f;
        }

        public void GetCurrentPlayerProfileID(Action<string, bool> _onProfileIDReceived)
        {
            if (init)
            {
                _onProfileIDReceived(playerID, true);
            }
            else
            {
                Timing.RunCoroutine(GetCurrentPlayerProfileIDFromService(_onProfileIDReceived));
            }
        }

        private IEnumerator<float> GetCurrentPlayerProfileIDFromService(Action<string, bool> _onProfileIDReceived)
        {
            yield return Timing.WaitForSeconds(1);
            init = true;
            _onProfileIDReceived(playerID, true);
            yield return 0.0f;
        }

        public void ClearPlayerProfile()
        {
            throw new NotImplementedException();
        }

        public void ClearClanData()
        {
            // Restores the no-clan values; init stays set, so later lookups return them at once.
            playerClanID = string.Empty;
            playerRank = -1;
        }

        #endregion

        public bool IsPlayerProfileReady()
        {
            return playerID != string.Empty;
        }

        public string GetID()
        {
            return playerID;
        }

        public string GetName()
        {
            return playerName;
        }


    }
}
