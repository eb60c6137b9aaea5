/*
 * Resolves a profile's clan id and member record from a cached member list, loading the list from
 * Playlive by profile when the profile is not in it. Only one load runs at a time. GetClanID
 * callers join the pending callbacks, while GetMemberInfo for a different profile is deferred and
 * retried after the running load ends. ClearClanData drops the cache and the callbacks and raises
 * loadVersion, so a reply from a load started before the clear is discarded.
 */
using Selrolor.UI;
using System;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanMemberInfoFromPlaylive : IClanMemberInfoGetter
    {
        string currentClanID = string.Empty;
        bool isClanMembersInfoBeingRetrieved = false;
        string profileIDBeingRetrieved = string.Empty;
        /// <summary>
        /// Incremented by ClearClanData; each load captures this value and ignores its reply if the
        /// value has changed since.
        /// </summary>
        int loadVersion = 0;

        Action<string, bool> onClanIDReceived;
        Action<ClanMemberInfo> onMemberInfoReceived;

        List<ClanMemberInfo> clanMembers = new List<ClanMemberInfo>();

        [Inject]
        private IPopup Popup { get; set; }
        [Inject]
        private ILocalizationService LocalizationService { get; set; }

        void LoadMemberInfoFromPlaylive(string _profileID)
        {
            if (!isClanMembersInfoBeingRetrieved)
            {
                // For example, a load captures 3 and ClearClanData then raises loadVersion to 4,
                // so the late reply is dropped and the state stays as the clear left it.
                int version = loadVersion;
                PlayliveCoroutineHandler.Instance.StartCoroutine(
                    PlayliveCoroutineHandler.Instance.GetPlayerClanMembersInfoFromPlaylive(_profileID, (profileID, clanInfo, isSuccessful) =>
                    {
                        if (version == loadVersion)
                        {
                            OnPlayerInfoFromPlaylive(profileID, clanInfo, isSuccessful);
                        }
                    }, new List<Profile>() {}, new List<string>() {}));

                // Records which profile the running load is for; GetMemberInfo compares against it
                // to decide whether to wait or defer.
                profileIDBeingRetrieved = _profileID;
                isClanMembersInfoBeingRetrieved = true;
            }
        }

        void OnPlayerInfoFromPlaylive(string _profileID, List<ClanMemberInfo> _clanInfo, bool _isSuccessful)
        {
            if (!_isSuccessful)
            {
                Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CANNOT_LIST_CLAN_MEMBERS));
            }

            // The whole cache is replaced by the reply, even on failure; a null reply leaves
            // GetInfo finding nothing until the next load.
            clanMembers = _clanInfo;

            ClanMemberInfo memberSearched = GetInfo(_profileID);

            // A profile not found gets an empty clan id.
            currentClanID = memberSearched != null ? memberSearched.ClanID : string.Empty;

            Action<string, bool> clanIDCallbacks = onClanIDReceived;
            Action<ClanMemberInfo> memberInfoCallbacks = onMemberInfoReceived;

            // Callbacks are cleared and the busy flag reset before notifying, so each waiting
            // caller is told once and may start a new load.
            onClanIDReceived = null;
            onMemberInfoReceived = null;
            isClanMembersInfoBeingRetrieved = false;

            if (clanIDCallbacks != null)
            {
                clanIDCallbacks(currentClanID, _isSuccessful);
            }

            if (memberInfoCallbacks != null)
            {
                memberInfoCallbacks(memberSearched);
            }
        }

        public void GetClanID(string _profileID, Action<string, bool> _onClanIDReceived)
        {
            ClanMemberInfo memberInfo = GetInfo(_profileID);

            if (memberInfo != null)
            {
                if (_onClanIDReceived != null)
                {
                    _onClanIDReceived(memberInfo.ClanID, true);
                }

                return;
            }

            LoadMemberInfoFromPlaylive(_profileID);
            // The callback is registered after the load request. If another load is already
            // running, this call only adds the callback, which then receives the clan id found for
            // that load's profile.
            onClanIDReceived += _onClanIDReceived;
        }

        public void GetMemberInfo(string _profileID, Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            ClanMemberInfo memberInfo = GetInfo(_profileID);

            if (memberInfo != null)
            {
                if (_onMemberInfoReceived != null)
                {
                    _onMemberInfoReceived(memberInfo);
                }

                return;
            }

            if (isClanMembersInfoBeingRetrieved && profileIDBeingRetrieved != _profileID)
            {
                // The deferred lambda ignores its argument and calls GetMemberInfo again after the
                // current load, which either finds the profile in the new cache or starts its own
                // load.
                onMemberInfoReceived += _ => GetMemberInfo(_profileID, _onMemberInfoReceived);
                return;
            }

            LoadMemberInfoFromPlaylive(_profileID);
            onMemberInfoReceived += _onMemberInfoReceived;
        }

        /// <summary>
        /// Linear search by MemberID that returns null for a null cache or an unknown id.
        /// </summary>
        ClanMemberInfo GetInfo(string _profileID)
        {
            if (clanMembers == null)
            {
                return null;
            }

            foreach (ClanMemberInfo member in clanMembers)
            {
                if (member.MemberID == _profileID)
                {
                    return member;
                }
            }

            return null;
        }

        public void ClearClanData()
        {
            currentClanID = string.Empty;
            clanMembers = new List<ClanMemberInfo>();
            onClanIDReceived = null;
            onMemberInfoReceived = null;
            loadVersion++;

            isClanMembersInfoBeingRetrieved = false;
        }
    }
}
