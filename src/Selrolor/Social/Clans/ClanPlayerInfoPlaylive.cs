/*
 * Provides the current player's clan data through Playlive server coroutines, once a profile ID
 * has been cached by LoadPlayerProfile. Each request method reads the profile ID first; an empty
 * ID shows a localized popup and logs an error. Otherwise it starts a server coroutine only if
 * none of that kind is in flight, and adds the caller's callback to a multicast delegate. The
 * matching response handler shows a localized error popup on failure, calls every queued callback,
 * then clears the in-flight flag and the delegate so the next call sends a new request.
 */
using UnityEngine;
using UnityEngine.UI;
using Selrolor.Playlive.Entities;
using Selrolor.UI;
using TdF.Player;
using Zenject;

namespace Selrolor.Social.Clans
{
	public class ClanPlayerInfoPlaylive : ClanMemberInfoFromPlaylive, ICurrentPlayerInfoGetterAndSetter
	{
		/// <summary>
		/// An empty string means no profile is loaded; ClearPlayerProfile and IsPlayerProfileReady
		/// both use string.Empty as that marker.
		/// </summary>
		string _playerProfileID = string.Empty;

		[Inject]
		IPopup Popup { get; set; }
		[Inject]
		ILocalizationService LocalizationService { get; set; }
        
        public void GetCurrentPlayerMemberInfo(System.Action<ClanMemberInfo> _onMemberInfoReceived)
        {
            // Reading PlayerProfileID here already shows the error popup when it is empty; this
            // branch then logs and returns without calling the callback.
            if(string.IsNullOrEmpty(PlayerProfileID))
            {
                Debug.LogError("The player profile should be loaded before trying to get the player info!!... Make sure that the player profile is ready by calling ICurrentPlayerInfoGetter.IsPlayerProfileReady()");
                return;
            }

            GetMemberInfo(PlayerProfileID, _onMemberInfoReceived);
        }

        public void GetCurrentPlayerClanID(System.Action<string, bool> _onClanIDReceived)
        {
            if(string.IsNullOrEmpty(PlayerProfileID))
            {
                Debug.LogError("The player profile should be loaded before trying to get the player clan ID!!... Make sure that the player profile is ready by calling ICurrentPlayerInfoGetter.IsPlayerProfileReady()");
                return;
            }

			GetClanID(PlayerProfileID, _onClanIDReceived);
        }

		public void GetCurrentPlayerProfileID(System.Action<string, bool> _onProfileIDReceived)
		{
			if (string.IsNullOrEmpty(PlayerProfileID))
			{
				Debug.LogError("The player profile should be loaded before trying to get it!!... Make sure that is ready by calling ICurrentPlayerInfoGetter.IsPlayerProfileReady()");
				return;
			}
			// Unlike the other getters, this one answers at once from the cached ID, with no
			// server call, and always reports success.
			if (_onProfileIDReceived != null)
			{
				_onProfileIDReceived(PlayerProfileID, true);
			}
		}

		public void ClearPlayerProfile()
		{
			_playerProfileID = string.Empty;
		}

        /// <summary>
        /// Callbacks that wait for the one pending currency request; the flag below marks that
        /// request as in flight.
        /// </summary>
        System.Action<int> onCurrencyAmountReceived;
        bool waitingForGetPlayliveCurrency = false;
		public void GetCurrentPlayerCurrency(System.Action<int> _onCurrencyAmountReceived)
        {
            if(string.IsNullOrEmpty(PlayerProfileID))
            {
                Debug.LogError("The player profile should be loaded before trying to get the player currency!!... Make sure that the player profile is ready by calling ICurrentPlayerInfoGetter.IsPlayerProfileReady()");
                return;
            }

			// Only the first caller while a request is pending starts the coroutine. For example,
			// two calls before the reply cause one server request, and both callbacks get the same
			// amount.
			if(!waitingForGetPlayliveCurrency)
			{
				PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.GetPlayerCurrency(PlayerProfileID, OnPlayerCurrencyReceivedFromPlaylive));
				waitingForGetPlayliveCurrency = true;
			}

			onCurrencyAmountReceived += _onCurrencyAmountReceived;

		}

		void OnPlayerCurrencyReceivedFromPlaylive(int _currencyAmount, bool _isSuccessful)
		{
			if(!_isSuccessful)
			{
				Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)LocKey.CLANS_ERROR_SERVER_GETTING_CURRENCY));
			}
			// Queued callbacks run even on failure and receive whatever amount the failed reply
			// passed in.
			if(onCurrencyAmountReceived != null) onCurrencyAmountReceived(_currencyAmount);
			// Resetting the flag and dropping the callbacks after the call lets the next request
			// start a fresh coroutine.
			waitingForGetPlayliveCurrency = false;
			onCurrencyAmountReceived = null;
		}

		System.Action<bool> onCurrencyAmountRemoved;
		bool waitingForRemovedPlayliveCurrency = false;
		/// <summary>
		/// Uses the same pattern as the currency getter: one pending removal at a time, and the
		/// callbacks get the success flag. The _amount of any later call made while a removal is
		/// pending is not sent.
		/// </summary>
		public void RemoveClanCreationCostFromTheCurrentPlayer(int _amount, System.Action<bool> _onCurrencyAmoutRemoved)
		{
            if(string.IsNullOrEmpty(PlayerProfileID))
            {
                Debug.LogError("The player profile should be loaded before trying to remove the player cost to create a new clan!!... Make sure that the player profile is ready by calling ICurrentPlayerInfoGetter.IsPlayerProfileReady()");
                return;
            }
			
			if(!waitingForRemovedPlayliveCurrency)
			{
				PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.RemovePlayerClanCostCurrency(PlayerProfileID, _amount, OnRemovedCurrencyReceivedFromPlaylive));
				waitingForRemovedPlayliveCurrency = true;
			}
			onCurrencyAmountRemoved += _onCurrencyAmoutRemoved;
		}

		void OnRemovedCurrencyReceivedFromPlaylive(bool _isSuccessful)
		{
			if(!_isSuccessful)
			{
				Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)LocKey.CLANS_ERROR_SERVER_SETTING_CURRENCY));
			}
			if(onCurrencyAmountRemoved != null) onCurrencyAmountRemoved(_isSuccessful);
			waitingForRemovedPlayliveCurrency = false;
			onCurrencyAmountRemoved = null;
		}

		/// <summary>
		/// Reading this property has a side effect: while the ID is empty, each read shows the
		/// CLANS_ERROR_NO_PLAYER_PROFILE_YET popup.
		/// </summary>
		string PlayerProfileID
		{
			get
			{
				if(string.IsNullOrEmpty(_playerProfileID))
				{
					Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)LocKey.CLANS_ERROR_NO_PLAYER_PROFILE_YET));
				}
				return _playerProfileID;
			}
		}

		public bool IsPlayerProfileReady()
		{
			// Reads the field directly, so checking readiness never triggers the popup that the
			// PlayerProfileID getter shows.
			return _playerProfileID != string.Empty;
		}

		System.Action onPlayerProfileLoaded;
		bool waitingForGetPlaylivePlayerProfile = false;
		/// <summary>
		/// There is no in-flight guard here: each call raises OnPlayerProfileIDRequested again.
		/// Callbacks pile up until the first reply runs them all and clears them.
		/// </summary>
		public void LoadPlayerProfile(System.Action _onPlayerProfileLoaded)
		{
			DebugClans.Log(DebugTopic.CACHING, "Player profile is loading again! ");

			waitingForGetPlaylivePlayerProfile = true;
			onPlayerProfileLoaded += _onPlayerProfileLoaded;
			OnPlayerProfileIDRequested(OnPlayerProfileIDReceived);
		}

		/// <summary>
		/// The default no-op lambda lets LoadPlayerProfile run without a subscriber, but then no ID
		/// arrives and the queued callbacks never run. A subscriber must call the action it
		/// receives with the profile ID.
		/// </summary>
		public static System.Action<System.Action<string>> OnPlayerProfileIDRequested = (a) => { };

		void OnPlayerProfileIDReceived(string id)
		{
			// The ID is stored as received; if it is empty, IsPlayerProfileReady stays false after
			// the callbacks run.
			_playerProfileID = id;
			if(onPlayerProfileLoaded != null) onPlayerProfileLoaded();
			waitingForGetPlaylivePlayerProfile = false;
			onPlayerProfileLoaded = null;
		}

		void OnPlayerProfileReceivedFromPlaylive(string _playerProfileIDReceived, bool _isSuccesful)
		{
			if(!_isSuccesful)
			{
				Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)LocKey.CLANS_ERROR_SERVER_LOADING_PROFILE));
			}
			else
			{
				if(onPlayerProfileLoaded != null)
				{
					_playerProfileID = _playerProfileIDReceived;
					onPlayerProfileLoaded();
				}
			}
			waitingForGetPlaylivePlayerProfile = false;
			onPlayerProfileLoaded = null;
		}

		System.Action<bool> onPlayerLeftClan;
		bool waitingForPlaylivePlayerLeftClan = false;
		/// <summary>
		/// Only one leave request goes out at a time; a later call made while one is pending just
		/// adds its callback, and its _clanID is not sent.
		/// </summary>
		public void CurrentPlayerLeavesClan(string _clanID, System.Action<bool> _onClanLeaved)
		{
            if(string.IsNullOrEmpty(PlayerProfileID))
            {
                Debug.LogError("The player profile should be loaded before trying to get the player leaving his current clan!!... Make sure that the player profile is ready by calling ICurrentPlayerInfoGetter.IsPlayerProfileReady()");
                return;
            }

			if(!waitingForPlaylivePlayerLeftClan)
			{
				PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.PlayerLeavesClan(PlayerProfileID, _clanID, OnPlayerLeftClanInPlaylive));
				waitingForPlaylivePlayerLeftClan = true;
			}
			onPlayerLeftClan += _onClanLeaved;
		}

		void OnPlayerLeftClanInPlaylive(bool _isSuccessful)
		{
			if(!_isSuccessful)
			{
				Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)LocKey.CLANS_ERROR_SERVER_LEAVING_CLAN));
			}
			// The local clan state is reset whether or not the server call succeeded: inventory
			// clan data, ClanSystem's clan ID and owner flag, and the profile's in-clan flag.
			// Callbacks then get the success value.
			Singleton<PlayerInventory>.Instance.ResetClanDataInternal(false);
			ClanSystem.myClansID = null;
			ClanSystem.clanOwner = false;
			Singleton<PlayerProfile>.Instance.SetPlayerIsInClan(false);

			if(onPlayerLeftClan != null) onPlayerLeftClan(_isSuccessful);
			waitingForPlaylivePlayerLeftClan = false;
			onPlayerLeftClan = null;
		}

		System.Action<bool> onSetPlayerOnClan;
		bool waitingForPlayliveSetPlayerOnClan = false;
		/// <summary>
		/// Follows the single-pending-request pattern; a _clanID passed while a request is pending
		/// is not sent, but its callback still gets the pending request's result.
		/// </summary>
		public void SetCurrentPlayerClanID(string _clanID, System.Action<bool> _onSetPlayerOnClan)
		{
            if(string.IsNullOrEmpty(PlayerProfileID))
            {
                Debug.LogError("The player profile should be loaded before trying to get the player leaving his current clan!!... Make sure that the player profile is ready by calling ICurrentPlayerInfoGetter.IsPlayerProfileReady()");
                return;
            }

			if(!waitingForPlayliveSetPlayerOnClan)
			{
				PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.SetPlayerClanID(PlayerProfileID, _clanID, OnSetPlayerOnClanInPlaylive));
				waitingForPlayliveSetPlayerOnClan = true;
			}
			onSetPlayerOnClan += _onSetPlayerOnClan;
		}

		void OnSetPlayerOnClanInPlaylive(bool _isSuccessful)
		{
			if(!_isSuccessful)
			{
				Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)LocKey.CLANS_ERROR_SERVER_SETTING_PLAYER_CLAN));
			}
			// Unlike the leave handler, this handler changes no local clan state; it only reports
			// success to the queued callbacks.
			if(onSetPlayerOnClan != null) onSetPlayerOnClan(_isSuccessful);
			waitingForPlayliveSetPlayerOnClan = false;
			onSetPlayerOnClan = null;
		}

		System.Action<int> onTrophyCountReceived;
		bool waitingForGetPlayliveTrophyCount = false;
		/// <summary>
		/// Trophy count uses the same pattern: one in-flight coroutine, and callbacks queued until
		/// the reply comes back.
		/// </summary>
		public void GetCurrentPlayerTrophyCount(System.Action<int> _onTrophyCountReceived)
		{
            if(string.IsNullOrEmpty(PlayerProfileID))
            {
                Debug.LogError("The player profile should be loaded before trying to get the player trophy count!!... Make sure that the player profile is ready by calling ICurrentPlayerInfoGetter.IsPlayerProfileReady()");
                return;
            }
			
			if(!waitingForGetPlayliveTrophyCount)
			{
				PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.GetPlayerTrophyCount(PlayerProfileID, OnPlayerTrophyCountReceivedFromPlaylive));
				waitingForGetPlayliveTrophyCount = true;
			}

			onTrophyCountReceived += _onTrophyCountReceived;

		}

		void OnPlayerTrophyCountReceivedFromPlaylive(int _trophyCount, bool _isSuccessful)
		{
			if(!_isSuccessful)
			{
				Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)LocKey.CLANS_ERROR_SERVER_GETTING_TROPHY_COUNT));
			}
			// On failure the callbacks still run and receive the count the failed reply carried.
			if(onTrophyCountReceived != null) onTrophyCountReceived(_trophyCount);
			waitingForGetPlayliveTrophyCount = false;
			onTrophyCountReceived = null;
		}
	}
}
