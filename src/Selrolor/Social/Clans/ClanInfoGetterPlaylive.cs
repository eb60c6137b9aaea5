/*
 * Supplies clan info through a one-entry cache keyed by clan id. A request for the cached clan is
 * answered at once; any other starts a Playlive fetch whose result goes to the stored callback and
 * then becomes the cache. CacheClanInfo and ClearCacheClanInfo let other code set or drop that
 * entry. Member lists are fetched on every call and are not cached.
 */
using Selrolor.UI;
using System;
using System.Collections.Generic;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanInfoGetterPlaylive : IClanInfoGetter
    {
        Action<ClanInfo> onClanInfoReceived;

        ClanInfo clanInfo;
        bool isClanInfoBeingRetrieved = false;

        [Inject]
        private IPopup Popup { get; set; }
        [Inject]
        private ILocalizationService LocalizationService { get; set; }

        public void GetClanInfo(string _clanID, System.Action<ClanInfo> _onClanInfoReceived)
        {
            if (clanInfo != null && clanInfo.ClanID == _clanID)
            {
                _onClanInfoReceived(clanInfo);
                return;
            }

            DebugClans.Log(DebugTopic.CACHING, "The clan info is being LOADED AGAIN!");
            PlayliveCoroutineHandler.Instance.StartCoroutine(
               PlayliveCoroutineHandler.Instance.GetClanInfo_NoMembers(_clanID, OnClanInfoReceivedFromPlaylive, null));

            // Only the most recent caller's callback is kept, so overlapping requests overwrite
            // one another.
            onClanInfoReceived = _onClanInfoReceived;
        }

        void OnClanInfoReceivedFromPlaylive(ClanInfo _clanInfo, bool _isSuccesful)
        {
            if (!_isSuccesful)
            {
                Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CLAN_CANNOT_GET_CLAN_INFO));
            }

            if (onClanInfoReceived != null)
                onClanInfoReceived(_clanInfo);

            // A failed fetch still replaces the cache with whatever was returned; if that is null,
            // the next GetClanInfo fetches again.
            clanInfo = _clanInfo;
        }

        public void CacheClanInfo(ClanInfo _clanInfo)
        {
            clanInfo = _clanInfo;
        }

        public void ClearCacheClanInfo()
        {
            clanInfo = null;
        }

        public void GetClanMembers(string _clanID, Action<List<ClanMemberInfo>, bool> _onMembersReceived)
        {
            PlayliveCoroutineHandler.Instance.StartCoroutine(
                PlayliveCoroutineHandler.Instance.GetClanMembers(_clanID, _onMembersReceived,
                new List<Selrolor.Playlive.Entities.Profile>() {}, new List<string>() {}));
        }
    }
}
