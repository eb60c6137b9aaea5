/*
 * Answers member and clan-id queries with one fixed set of inspector-edited values, whatever id is
 * asked for. The first query waits one second in a MovementEffects coroutine and then sets init;
 * after that both queries answer synchronously. init is shared, so a call to either query also
 * ends the delay for the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;

namespace Selrolor.Social.Clans.Mocks
{
    [Serializable]
    public partial class MemberInfoGetterMock : ScriptableObject, IClanMemberInfoGetter
    {
        public string otherPlayerID;
        public string otherPlayerName;
        public string otherPlayerClanID = string.Empty;
        /// <summary>
        /// Defaults to -1 and is passed through unchanged as the member's rank.
        /// </summary>
        public int otherPlayerRank = -1;
        public int otherPlayerTrophyCount;
        public bool isOwner = false;
        bool init = false;

        public void GetMemberInfo(string _memberID, System.Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            if (init)
            {
                // Only the id comes from the request; name, rank, trophy count, clan id and owner
                // flag are the stored fields.
                _onMemberInfoReceived(new ClanMemberInfo(_memberID, otherPlayerName, otherPlayerRank, otherPlayerTrophyCount, otherPlayerClanID, isOwner));
            }
            else
            {
                Timing.RunCoroutine(GetMemberInfoFromService(_onMemberInfoReceived));
            }
        }

        IEnumerator<float> GetMemberInfoFromService(Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            yield return Timing.WaitForSeconds(1);
            init = true;
            _onMemberInfoReceived(new ClanMemberInfo(otherPlayerID, otherPlayerName, otherPlayerRank, otherPlayerTrophyCount, otherPlayerClanID, isOwner));
            yield return 0;
        }

        public void GetClanID(string _profileID, Action<string, bool> _onClanIDReceived)
        {
            if (init)
            {
                // The profile id is ignored, and the second argument is always true.
                _onClanIDReceived(otherPlayerClanID, true);
            }
            else
            {
                Timing.RunCoroutine(GetOtherPlayerClanIDFromService(_onClanIDReceived));
            }
        }

        IEnumerator<float> GetOtherPlayerClanIDFromService(Action<string, bool> _onClanIDReceived)
        {
            yield return Timing.WaitForSeconds(1);
            init = true;
            _onClanIDReceived(otherPlayerClanID, true);
            yield return 0;
        }
    }
}
