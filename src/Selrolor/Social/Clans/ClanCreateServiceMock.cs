/*
 * Simulates the clan creation service. TryToCreateAClan stores the request and callback, then a
 * MEC coroutine waits five seconds and compares the request with the two hard-coded clans. A match
 * on both name and logo ID reports an empty string, which callers read as failure. Any other
 * request reports a random ten-character ID.
 */
using MovementEffects;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.Social.Clans
{
    public class ClanCreateServiceMock : IClanCreateService
    {
        private ClanBasicInfo newClan;
        private Action<string> onCreationRequest;
        private ClanBasicInfo[] existingClans = {new ClanBasicInfo("Selrolor", 1, "Best Clan", 0, "PL"),
                                                 new ClanBasicInfo("Duplicated", 2, "Test of Clan", 0, "PL")};

        /// <summary>
        /// Both fields are overwritten on each call, so a second request within the five seconds
        /// makes both pending runs check and report the newer request.
        /// </summary>
        public void TryToCreateAClan(ClanBasicInfo _clanBasicInfo, Action<string> _onCreationRequestCallback)
        {
            newClan = _clanBasicInfo;
            onCreationRequest = _onCreationRequestCallback;
            Timing.RunCoroutine(_CreationRequest());            
        }

        private IEnumerator<float> _CreationRequest()
        {
            yield return Timing.WaitForSeconds(5f);
            foreach(var clan in existingClans)
            {
                if(clan.ClanName == newClan.ClanName && clan.LogoID == newClan.LogoID)
                {
                    Debug.LogError("Then clan couldn't be created because another clan with the same name already exists!!");

                    if(onCreationRequest != null)
                    {
                        onCreationRequest(string.Empty);
                    }

                    yield break;
                }
            }

            onCreationRequest(RandomStrings.RandomText(10, true));
            yield return 0f;
        }
    }
}
