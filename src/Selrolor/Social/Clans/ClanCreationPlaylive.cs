/*
 * Creates a clan for the current player through Playlive and reports the new clan id to one stored
 * callback. TryToCreateAClan stores the callback and clan info and makes sure the player profile
 * is loaded. It then fetches the player's profile id and starts the creation coroutine. A failed
 * creation shows a localized error popup, and the creation result is passed to the stored callback
 * whether it succeeded or not.
 */
using Selrolor.UI;
using System;
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanCreationPlaylive : IClanCreateService
    {
        /// <summary>
        /// Only one pending callback and one clan info are kept; a second call before the first
        /// completes replaces both, so the earlier request's result goes to the newest callback.
        /// </summary>
        System.Action<string> onCreationReceivedFromPlaylive = null;
        ClanBasicInfo clanInfo;

        [Inject]
        private IPopup Popup { get; set; }
        [Inject]
        private ILocalizationService LocalizationService { get; set; }
        [Inject]
        private ICurrentPlayerInfoGetterAndSetter PlayerInfoGetter { get; set; }

        public void TryToCreateAClan(ClanBasicInfo _clanInfo, Action<string> _onCreationRequestCallback)
        {
            onCreationReceivedFromPlaylive = _onCreationRequestCallback;
            clanInfo = _clanInfo;

            if (PlayerInfoGetter.IsPlayerProfileReady())
            {
                OnPlayerProfileLoaded();
            }
            else
            {
                PlayerInfoGetter.LoadPlayerProfile(OnPlayerProfileLoaded); 
            }
        }

        void OnPlayerProfileLoaded()
        {
            PlayerInfoGetter.GetCurrentPlayerProfileID((_playerID, _isSuccesful) =>
            {
                // On failure the creation callback receives no clan id.
                if (!_isSuccesful)
                {
                    Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CLAN_CANNOT_GET_CLAN_INFO));
                    if (onCreationReceivedFromPlaylive != null)
                    {
                        onCreationReceivedFromPlaylive(null);
                    }
                    return;
                }

                PlayliveCoroutineHandler.Instance.StartCoroutine(
                    PlayliveCoroutineHandler.Instance.CreateClan(_playerID, clanInfo, OnClanCreationReceivedFromPlaylive));
            });
        }

        /// <summary>
        /// Only a failure whose Playlive message matches the duplicate-name text shows the
        /// clan-exists error; any other failure shows the generic creation error. The callback
        /// still receives _clanID, whatever the coroutine reported for the failed call.
        /// </summary>
        void OnClanCreationReceivedFromPlaylive(string _clanID, bool _isSuccessful, string errorMessage = null)
        {
            if (!_isSuccessful)
            {
                if (!string.IsNullOrEmpty(errorMessage) && errorMessage.Equals("name Clan with provided name already exists")) // Standard Playlive error which is not translated
                {
                    Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CLAN_EXISTS_ERROR));
                }
                else
                {
                    Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CLAN_CANNOT_CREATE_CLAN));
                }
            }

            if(onCreationReceivedFromPlaylive != null)
            {
                onCreationReceivedFromPlaylive(_clanID);
            }
        }
    }
}
