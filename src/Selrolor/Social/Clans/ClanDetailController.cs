/*
 * Shows one clan's details and lets the player join it or kick members. Enabling the panel starts
 * a callback chain: clan info for ClanSystem.CurrentClanID, then logos, then the player profile,
 * then the member list. Each step shows the waiting popup before its request and hides it in its
 * callback; a failed step logs and stops, leaving later fields unfilled. The join button is wired
 * before the members arrive. Kicks go through a confirmation panel whose answer is passed back to
 * the member list's callback.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Zenject;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Selrolor.Social.Clans
{
    public class ClanDetailController : MonoBehaviour
    {
        /// <summary>
        /// Raised with the kicked member's ID on confirmation. If nothing has subscribed, the kick
        /// is reported to the member list as declined.
        /// </summary>
        public static Action<string> KickPlayer;

        [SerializeField] private Image ClanLogo;
        [SerializeField] private TextMeshProUGUI ClanName;
        [SerializeField] private TextMeshProUGUI ClanDescription;
        [SerializeField] private TextMeshProUGUI ClanTrophyCount;
        [SerializeField] private TextMeshProUGUI ClanRequiredTrophies;
        [SerializeField] private TextMeshProUGUI ClanLocation;
        [SerializeField] private TextMeshProUGUI ClanID;
        [SerializeField] private TextMeshProUGUI ClanMembersCount;
        
        [SerializeField] private TextMeshProUGUI downloadingMembersDataText;

        [SerializeField] private ConditionalOnPlayerInAClanActivation joinButtonActivator;
        [SerializeField] private Button JoinButton;
        [SerializeField] private ClanMemberListController memberList;
        [SerializeField] private ClanKickOutConfirmationPopup kickOutPanel;
        ClanMemberInfo _memberToKick;
        [SerializeField] private Button confirmKickoutButton;
        [SerializeField] private Button cancelKickoutButton;

        [Inject]
        private IClanInfoGetter ClanInfoGetter { get; set; }

        [Inject]
        private IClanLogoGetter ClanLogoGetter { get; set; }

        [Inject]
        private ILocationGetter LocationGetter { get; set; }
        
        [Inject]
        private ICurrentPlayerInfoGetterAndSetter PlayerInfoSetter { get; set; }

        [Inject]
        private Selrolor.UI.IPopup Popup { get; set; }

        [Inject]
        private ILocalizationService LocalizationService { get; set; }

        private ClanInfo clanInfo;
        private ClanCreationInfo clanCreationInfo;
        /// <summary>
        /// Reply for the open kick popup. Callbacks are combined with += and the field is set back
        /// to null after each confirm or cancel, so only callbacks from opens since the last answer
        /// are invoked.
        /// </summary>
        private Action<bool> _onKickoutPopupReaction;


        /// <summary>
        /// Raised after the server accepts the player into this clan, just before the chat view
        /// loads.
        /// </summary>
        public static Action OnJoinedNewClan;

        private void OnEnable()
        {            
            Singleton<PlayliveManager>.Instance.ShowWaitingPopup(true);            
            ClanInfoGetter.GetClanInfo(ClanSystem.CurrentClanID, OnClanInforReceived);
        }

        /// <summary>
        /// A null result means the request failed. The waiting popup is already hidden, so the
        /// panel keeps whatever it showed before.
        /// </summary>
        private void OnClanInforReceived(ClanInfo _clanInfo)
        {
            Singleton<PlayliveManager>.Instance.ShowWaitingPopup(false);

            if (_clanInfo == null)
            {
                Debug.LogError("Clan info couldn't be retrieved!");
                return;
            }
            
            clanInfo = _clanInfo;
            // The member cap checked in OnJoinClick comes from the Default preset, not from the
            // received clan info.
            clanCreationInfo = ClanCreationInfo.Default;           


            if (ClanLogoGetter.AreLogosReady())
            {
                OnLogosReady(true);
            }
            else
            {
                Singleton<PlayliveManager>.Instance.ShowWaitingPopup(true);
                ClanLogoGetter.LoadLogos(OnLogosReady);
            }
        }

        private void OnLogosReady(bool _isSuccessful)
        {
            Singleton<PlayliveManager>.Instance.ShowWaitingPopup(false);

            if (!_isSuccessful)
            {
                Debug.LogError("The logos couldn't be loaded from the server!!");
                return;
            }

            // The logo is delivered through its own callback, and the text fields below are set
            // without waiting for it. A null sprite only logs and leaves the previous image in
            // place.
            ClanLogoGetter.GetLogo(clanInfo.Info.LogoID, delegate (Sprite _logoSprite)
            {
                if (_logoSprite == null)
                {
                    Debug.LogError("The sprite logo couldn't be loaded!");
                    return;
                }

                if (ClanLogo != null)
                {
                    ClanLogo.sprite = _logoSprite;
                }
            });

            ClanName.text = clanInfo.Info.ClanName;
            ClanDescription.text = clanInfo.Info.Description;

            if (PlayerInfoSetter.IsPlayerProfileReady())
            {
                OnPlayerProfileLoaded();
            }
            else
            {
                Singleton<PlayliveManager>.Instance.ShowWaitingPopup(true);
                PlayerInfoSetter.LoadPlayerProfile(OnPlayerProfileLoaded);
            }
        }

        private void OnPlayerProfileLoaded()
        {
            Singleton<PlayliveManager>.Instance.ShowWaitingPopup(false);

            // Cleared first so that re-enabling the panel does not stack a second OnJoinClick on
            // the button.
            JoinButton.onClick.RemoveAllListeners();
            JoinButton.onClick.AddListener(OnJoinClick);

            Singleton<PlayliveManager>.Instance.ShowWaitingPopup(true);
            ClanInfoGetter.GetClanMembers(clanInfo.ClanID, OnReceivedClanMembers);
            
        }

        private void OnReceivedClanMembers(List<ClanMemberInfo> _members, bool isSuccesfull)
        {
            Singleton<PlayliveManager>.Instance.ShowWaitingPopup(false);

            if (!isSuccesfull)
            {
                Debug.LogError("Couldn't retrive members data!");
                return;
            }                      

            clanInfo.AddMembers(_members);

            ClanMembersCount.text = clanInfo.Members.Count.ToString();
            memberList.SetData(clanInfo.ClanID, clanInfo.Members, OpenKickOutConfirmationPopup);

            downloadingMembersDataText.gameObject.SetActive(false);

            joinButtonActivator.enabled = true;
        }
        
        void OpenKickOutConfirmationPopup(ClanMemberInfo memberToKick, Action<bool> callback)
        {
            _onKickoutPopupReaction += callback;
            _memberToKick = memberToKick;
            confirmKickoutButton.onClick.RemoveAllListeners();
            confirmKickoutButton.onClick.AddListener(OnConfirmKickOutButtonClick);
            cancelKickoutButton.onClick.RemoveAllListeners();
            cancelKickoutButton.onClick.AddListener(OnCancelKickOutButtonClick);
            
            kickOutPanel.Setup(memberToKick);
            ClanSystem.PopupOpened = true;
            // Registers cancel as the close action, so anything that calls
            // ClanSystem.CloseAdditionalPopup declines the kick the same way the cancel button
            // does.
            ClanSystem.CloseAdditionalPopup = OnCancelKickOutButtonClick;
        }

        void OnConfirmKickOutButtonClick()
        {
			if (KickPlayer == null)
			{
				Debug.LogError("[ClanMemberListElementView::OnKickedOutPressed] AddPlayerIdToKickedList has no listener!");
                _onKickoutPopupReaction(false);
                _onKickoutPopupReaction = null;
                CloseKickOutPopup();
                return;
			}

            // Order matters: the kick is raised, the member list is told it succeeded, the popup
            // is torn down, and only then does the clan screen handle back navigation.
            KickPlayer(_memberToKick.MemberID);
            _onKickoutPopupReaction(true);            
            _onKickoutPopupReaction = null;
            CloseKickOutPopup();

            ((ScreenManager.Instance as TDFScreenManager).ClanScreen as Selrolor.TdF.ClanScreenController).HandleBackButton();
        }

        void OnCancelKickOutButtonClick()
        {
            _onKickoutPopupReaction(false);
            _onKickoutPopupReaction = null;
            CloseKickOutPopup();
        }

        /// <summary>
        /// Removes only the two handlers added on open and clears the ClanSystem popup state set
        /// there, so the next open starts clean.
        /// </summary>
        void CloseKickOutPopup()
        {
            confirmKickoutButton.onClick.RemoveListener(OnConfirmKickOutButtonClick);
            cancelKickoutButton.onClick.RemoveListener(OnCancelKickOutButtonClick);
            kickOutPanel.Close();
            ClanSystem.PopupOpened = false;
            ClanSystem.CloseAdditionalPopup = null;
        }


        private void OnJoinClick()
        {
            // The join listener is attached before the member request returns, so a click can find
            // no members list. In that case the join stops with a popup.
            if (clanInfo.Members == null)
            {
                Popup.Show(LocalizationService.GetTranslationByKey(43));
                return;
            }

            // Clans at the cap are refused. With the Default cap of 20, a clan that already has 20
            // members rejects the join.
            if (clanInfo.Members.Count >= clanCreationInfo.MaxMemberCount)
            {
                Popup.Show(LocalizationService.GetTranslationByKey(42));
                return;
            }

            Helpers.ShowWaitingPopup(true);
            PlayerInfoSetter.GetCurrentPlayerTrophyCount(delegate (int _trophyCount)
            {
                Helpers.ShowWaitingPopup(false);
                // Equal counts pass: a clan requiring 500 trophies accepts a player with exactly
                // 500 and refuses one with 499.
                if (clanInfo.Info.RequiredTrophies > _trophyCount)
                {
                    Popup.Show(LocalizationService.GetTranslationByKey(41));
                    return;
                }

                Helpers.ShowWaitingPopup(true);
                PlayerInfoSetter.SetCurrentPlayerClanID(clanInfo.ClanID, OnSetPlayerOnClan);
            });
        }

        /// <summary>
        /// A failed update only logs, leaving the player on the detail panel with no popup.
        /// </summary>
        private void OnSetPlayerOnClan(bool _isSuccessful)
        {
            Helpers.ShowWaitingPopup(false);
            if (!_isSuccessful)
            {   
                Debug.LogErrorFormat("Impossible to have the player joining to the clan {0}!!", clanInfo.ClanID);
                return;
            }            

            if(OnJoinedNewClan!=null)
            {
                OnJoinedNewClan();
            }

            ClanSystem.LoadClanView(ClanView.Chat, false, clanInfo.ClanID);
        }
    }
}
