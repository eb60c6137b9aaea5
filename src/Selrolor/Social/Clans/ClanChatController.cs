/*
 * Drives the clan chat screen through a chain of callbacks: the player profile, then the clan ID,
 * then the clan info. With the clan info in hand it fills the header texts and logo, wires the
 * buttons and starts the chat service. From there it either posts a welcome message, when the
 * previous view was clan creation, or loads the messages and enables posting. It also shows an
 * active clan IAP promotion, and each frame it passes pending IAP reward data to the reward view
 * once clubmates have been supplied. Messages are shown through a pool of views that are reused
 * across refreshes. When the player owns a clan with other members, leaving first transfers
 * ownership.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Selrolor.UI;
using System;
using System.Linq;
using Selrolor.Playlive.Entities;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.TdF;

namespace Selrolor.Social.Clans
{
    public class ClanChatController : MonoBehaviour
    {
        [Inject] private IClanInfoGetter ClanInfoGetter{ get; set; }
        [Inject] private IClanChatService ClanChatProvider { get; set; }
        [Inject] private ILocalizationService LocalizationService { get; set; }
        [Inject] private ILocationGetter LocationGetter { get; set; }
        [Inject] private ICurrentPlayerInfoGetterAndSetter PlayerInfoSetter { get; set; }
        [Inject] IPopup Popup { get; set; }
        /// <summary>
        /// Public read access to the injected popup.
        /// </summary>
        public IPopup _Popup { get { return Popup; }}
        [SerializeField] Button ClanEfficiencyButton = default;
        [SerializeField] Button LeaveButton = default;
        [SerializeField] Image ClanLogoView = default;
        [Inject] private IClanLogoGetter logoGetter;
        [SerializeField] private Button clanLeaderboardButton = default;

        [SerializeField] TextMeshProUGUI abandonClanText = default;
        [SerializeField] private TextMeshProUGUI ClanName = default;
        [SerializeField] private TextMeshProUGUI ClanDescription = default;
        [SerializeField] private TextMeshProUGUI TrophiesCount = default;
        [SerializeField] private TextMeshProUGUI NextChestEnds = default;
        [SerializeField] private TextMeshProUGUI ClanLocation = default;

        /// <summary>
        /// Public input field; its onEndEdit event posts the typed message.
        /// </summary>
        public InputField PostMessage = default;

        /// <summary>
        /// Set in OnClanInfoReceived. The leave, detail and logo handlers read its ID or logo, so
        /// they depend on that callback having stored non-null info.
        /// </summary>
        private ClanInfo clanInfo;
        [SerializeField] private Transform messagesListParent = default;
        [SerializeField] private GameObject messagePrefab = default;
        /// <summary>
        /// Grows to the largest message count seen and never shrinks; views beyond the current
        /// count are disabled, not destroyed.
        /// </summary>
        private List<ClanChatMessageView> messagesObjectsPool = new List<ClanChatMessageView>();
        /// <summary>
        /// False until the first refresh, which scrolls after a delay; later refreshes scroll at
        /// once.
        /// </summary>
        private bool initialScrollPositionDone = false; 
        [SerializeField] private GameObject cannotCloseClanPopup = default;
        [SerializeField] private Button cannotCloseClanConfirmationButton = default;

        [SerializeField] private ClanIAPPromotionViewChat clanIAPPromotionOfferView = default;
        [SerializeField] private ClanRewardForIAPChatView clanRewardForIAPChatView = default;
        /// <summary>
        /// Null until HandleClanRewardForIAPView is called; Update does nothing while it is null or
        /// empty.
        /// </summary>
        private List<Profile> clubmatesForClanIAPReward = default;
        private void OnEnable()
        {
            abandonClanText.text = LocalizationService.GetTranslationByID("ID_CLANS_DETAIL_LEAVE");

            if (PlayerInfoSetter.IsPlayerProfileReady())
            {
                OnPlayerProfileLoaded();
            }
            else
            {
                PlayerInfoSetter.LoadPlayerProfile(OnPlayerProfileLoaded);
            }
            
            // Both IAP views start hidden on each enable; the promotion view is shown again only
            // when the checks below pass.
            clanIAPPromotionOfferView.gameObject.SetActive(false);
            clanRewardForIAPChatView.gameObject.SetActive(false);

            if (Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions != null && Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Count > 0)
            {
                // Takes the first current promotion whose type is CLAN_IAP, if any.
                TdF.PromotionData promotionData = Singleton<GameDataManager>.Instance.PlayerStateData.CurrentPlayerPromotions.Find((p) => p.StaticData.Type == PromotionType.CLAN_IAP);
                if (promotionData != null)
                {
                    TdF.ClanIAPPromotionData data = promotionData as TdF.ClanIAPPromotionData;

                    // The club IAP info service decides from the promotion's static data whether
                    // to show the offer.
                    if (Singleton<TdF.ServiceLocator>.Instance.ClubIAPInfo.ShouldClubIAPPromotionBeShown(data.ClanIAPPromotionStaticData))
                    {
                        clanIAPPromotionOfferView.Setup(data);
                        clanIAPPromotionOfferView.gameObject.SetActive(true);
                    }
                }
            }

        }
        
        /// <summary>
        /// Polls every frame. While the reward view is inactive, it asks for the next pending IAP
        /// item and passes it with the clubmate list to the view's Setup.
        /// </summary>
        private void Update()
        {
            // myClansID is set by OnClanInfoReceived, so polling waits for the clan info as well
            // as the clubmates.
            if (ClanSystem.myClansID != null && clubmatesForClanIAPReward != null && clubmatesForClanIAPReward.Count > 0)
            {
                bool rewardViewIsOpen = clanRewardForIAPChatView.gameObject.activeSelf;
                if (!rewardViewIsOpen)
                {
                    if (Singleton<TdF.ServiceLocator>.Instance.ClubIAPInfo.AnyInfoPending())
                    {
                        TdF.ClanIAPData data = Singleton<TdF.ServiceLocator>.Instance.ClubIAPInfo.GetNext();
                        if (data != null)
                        {
                            clanRewardForIAPChatView.Setup(data, clubmatesForClanIAPReward);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only logs, so no listener or pooled view is torn down.
        /// </summary>
        private void OnDisable()
        {
            DebugClans.LogMethod(DebugTopic.CLAN_CHAT);
        }

        private void OnPlayerProfileLoaded()
        {
            DebugClans.LogMethod(DebugTopic.CLAN_CHAT);

            PlayerInfoSetter.GetCurrentPlayerClanID(OnCurrentPlayerClanIDRecieved);
        }

        private void OnCurrentPlayerClanIDRecieved(string _clanID, bool _isSuccessful)
        {
            DebugClans.Log(DebugTopic.CLAN_CHAT, string.Format("About to retrieve the clan {0} info", _clanID));
            
            if (!_isSuccessful)
            {
                Debug.LogError("The ClanID couldn't be retrieved!!");
                return;
            }
            
            // An empty ID means the player has no clan, so the chain stops here and no clan info
            // is requested.
            if (_clanID == string.Empty)
            {
                Debug.LogError("The player doesn't have any clan, and the chat is being tried to be opened!!");
                return;
            }
            
            /// Load the information of a clan
            ClanInfoGetter.GetClanInfo(_clanID, OnClanInfoReceived);
            
        }

        /// <summary>
        /// With null info it shows an error popup and returns, so no buttons are wired and the chat
        /// service is not started. Otherwise it stores the info, loads the logo and texts, wires
        /// the buttons and starts the chat service.
        /// </summary>
        public void OnClanInfoReceived(ClanInfo _clanInfo)
        {
            if (_clanInfo == null)
            {
                Popup.ShowAndLogError(LocalizationService.GetTranslationByKey(63)); // Something went wrong. Please, retry.
                return;
            }
            else
            {
                clanInfo = _clanInfo;
                // Sharing the ID through ClanSystem is what lets Update start polling for IAP
                // rewards.
                ClanSystem.myClansID = clanInfo.ClanID;

                /// Checks that the logos are ready to load from ClanLogoGetter.
                if (logoGetter.AreLogosReady())
                {
                    OnLogosReady(true);
                }
                else
                {
                    /// if the logos are not ready yet, load them.
                    logoGetter.LoadLogos(OnLogosReady);
                }

                // A failure while writing the texts is logged and skipped, so the buttons and chat
                // service below are still set up.
                try
                {
                    ClanName.text = clanInfo.Info.ClanName;
                    ClanDescription.text = clanInfo.Info.Description;
                    TrophiesCount.text = clanInfo.Info.RequiredTrophies.ToString();
                    ClanLocation.text =
                        LocalizationService.GetTranslationByID(
                            LocationGetter.GetLocation(clanInfo.Info.LocationID).name);

                    // Without chest info, the chest text keeps whatever it showed before.
                    if (_clanInfo.NextChestInfo != null)
                    {
                        NextChestEnds.text = string.Format("{0} {1}",
                            LocalizationService.GetTranslationByKey(26),
                            FormatUtils.GetRemainingTime(_clanInfo.NextChestInfo.TimeLimit, LocalizationService));
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("Left scene and trying to set text mesh pro: " + ex.Message);
                }
            }
            
            /// Set the Leave clan button events
            LeaveButton.onClick.RemoveAllListeners();
            LeaveButton.onClick.AddListener(OnLeaveClick);

            /// Set the Clan button events
            ClanEfficiencyButton.onClick.RemoveAllListeners();
            ClanEfficiencyButton.onClick.AddListener(OpenClanEfficencyScreen);

            /// Initialize the chat service.
            ClanChatProvider.InitChatService(OnChatServiceInitialized);
        }

        /// <summary>
        /// Arriving from clan creation posts the welcome message and skips the list load and
        /// listener here; OnMessageStored does both for either outcome.
        /// </summary>
        private void OnChatServiceInitialized()
        {
            /// Retrieve the messages if the clan was already created before,
            /// or send a hi message if the clan has just been created
            if (ClanSystem.PreviousView == ClanView.Create)
            {
                ClanChatProvider.SetNewMessage(global::TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_CLANS_CHAT_WELCOME_MESSAGE"), OnMessageStored);
            }
            else
            {
                /// Retrieve the messages
                ClanChatProvider.GetData(true, RefreshMessagesList);

                /// Set the post message events
                AddPostMessageListener();
            }
        }

        public void ResetClanChat()
        {
            // Does nothing while the chat service is not injected.
            if(ClanChatProvider != null)
                ClanChatProvider.Reset();
        }

        public void HandleClanRewardForIAPView(List<Profile> _clubmatesForClanIAPReward)
        {
            this.clubmatesForClanIAPReward = _clubmatesForClanIAPReward;
        }

        /// <summary>
        /// Replaces any earlier listeners so a finished edit posts only once.
        /// </summary>
        public void AddPostMessageListener()
        {
            PostMessage.onEndEdit.RemoveAllListeners();
            PostMessage.onEndEdit.AddListener(OnPostMessage);
        }

        /// <summary>
        /// Null, empty or whitespace-only input is ignored. Otherwise the field is locked until
        /// OnMessageStored unlocks it, which blocks a second send while one is pending.
        /// </summary>
        public void OnPostMessage(string message)
        {
            if(string.IsNullOrEmpty(message) || message.Trim() == string.Empty) return;

            PostMessage.interactable = false;
            ClanChatProvider.SetNewMessage(message, OnMessageStored);
        }

        /// <summary>
        /// Both outcomes unlock the field, reload the list with false and restore the post
        /// listener. Only success clears the text, so a failed message stays in the field to be
        /// sent again.
        /// </summary>
        private void OnMessageStored(bool _isSuccessful)
        {
            if (!_isSuccessful)
            {
                PostMessage.interactable = true;
                _Popup.ShowAndLogError(LocalizationService.GetTranslationByKey(64)); // The message couldn't be sent!

                /// Retrieve the messages and keep posting possible, also when the welcome message failed.
                ClanChatProvider.GetData(false, RefreshMessagesList);
                AddPostMessageListener();
            }
            else
            {
                PostMessage.text = string.Empty;
                
                PostMessage.interactable = true;

                /// Retrieve the messages again.
                ClanChatProvider.GetData(false, RefreshMessagesList);

                AddPostMessageListener();
            }
        }

        public void PostIAPMadeMessage()
        {
            // Replaces the "{1}" placeholder in the localized text with the player's team name
            // wrapped in a rich-text color tag, and passes true as the extra flag.
            ClanChatProvider.SetNewMessage(global::TdF.Localization.LocalizationManager.Instance.GetLocalizedString("ID_CLUBMATE_MADE_IAP").Replace("{1}", "<color=#FFD906>" + global::TdF.Player.PlayerProfile.Instance.UniqueTeamName + "</color>"), OnMessageStored, true);
        }

        /// <summary>
        /// Reuses pooled views by index and creates new ones only past the pool's end. For example,
        /// with 5 pooled views, 3 messages reuse views 0 to 2 and disable views 3 and 4, while 7
        /// messages reuse all 5 and create 2 more.
        /// </summary>
        public void RefreshMessagesList(List<ClanChatMessageData> _messages)
        {
            int messageCount = 0;
            for (int i = 0; i < _messages.Count; i++)
            {
                ClanChatMessageView messageView = null;
                if (i < messagesObjectsPool.Count)
                {
                    messageView = messagesObjectsPool[i];
                }
                else
                {
                    messageView = Instantiate(messagePrefab, messagesListParent).GetComponent<ClanChatMessageView>();
                    messagesObjectsPool.Add(messageView);
                }

                messageView.gameObject.SetActive(true);

                messageView.SetData(_messages[i]);

                // Ends equal to the message count, or 0 for an empty list, in which case every
                // pooled view is disabled below.
                messageCount = i + 1;
            }
            
            // Disabling not needed messages.
            for (int i = messageCount; i < messagesObjectsPool.Count; i++)
            {
                messagesObjectsPool[i].gameObject.SetActive(false);
            }

            if (initialScrollPositionDone)
            {
                ScrollToBottom();
            }
            else
            {
                // The first refresh scrolls after 0.1 seconds through Coroutiner.
                Coroutiner.CallMethodWithDelay(ScrollToBottom, 0.1f);
            }

            initialScrollPositionDone = true;
        }

        private void ScrollToBottom()
        {
            // Sets the list parent's local y to the large fixed value 100000 and keeps x and z,
            // pushing the content up toward its last message.
            messagesListParent.transform.localPosition = new Vector3(messagesListParent.transform.localPosition.x, 100000f, messagesListParent.transform.localPosition.z);
        }

        private void OpenClanEfficencyScreen()
        {
            ClanSystem.LoadClanView(ClanView.Detail, true, clanInfo.ClanID);
        }

        /// <summary>
        /// A non-owner leaves at once. An owner first fetches the member list to decide whether
        /// ownership must move, and once a transfer succeeds this method runs again and takes the
        /// non-owner path.
        /// </summary>
        private void OnLeaveClick()
        {
            Helpers.ShowWaitingPopup(true);
            if (!ClanSystem.clanOwner)
            {
                PlayerInfoSetter.CurrentPlayerLeavesClan(clanInfo.ClanID, OnClanLeaved);
            }
            else
            {
                ClanInfoGetter.GetClanMembers(clanInfo.ClanID, OnLeaveClick_OnGetClanInfo);
            }
        }

        /// <summary>
        /// With other members present, ownership goes to the first member whose ID differs from the
        /// player's, and the cannot-close popup appears if none is found. A lone member leaves
        /// directly. A failed lookup shows a network error.
        /// </summary>
        private void OnLeaveClick_OnGetClanInfo(List<ClanMemberInfo> membersInfo, bool isSuccessful)
        {
            Helpers.ShowWaitingPopup(false);
            if (isSuccessful)
            {
                if (membersInfo.Count > 1)
                {
                    ClanMemberInfo clanMemberInfo = membersInfo.Find((m) => !m.MemberID.Equals(ClanSystem.myID));
                    if(clanMemberInfo != null)
                    {
                        Helpers.ShowWaitingPopup(true);
                        // The ownership change runs as a coroutine on the PlayliveCoroutineHandler
                        // instance and reports through OnClanOwnerChanged.
                        PlayliveCoroutineHandler.Instance.StartCoroutine(PlayliveCoroutineHandler.Instance.ChangeClanOwnership(clanInfo.ClanID, ClanSystem.myID, clanMemberInfo.MemberID, OnClanOwnerChanged));
                    }
                    else
                    {
                        OpenCannotCloseClanPopup();
                    }
                }
                else
                {
                    Helpers.ShowWaitingPopup(true);
                    PlayerInfoSetter.CurrentPlayerLeavesClan(clanInfo.ClanID, OnClanLeaved);
                }
            }
            else
            {
                Popup.Show(LocalizationService.GetTranslationByKey(57)); // Check your network connection and retry.
            }
        }

        /// <summary>
        /// On success the owner flag is cleared so the repeated OnLeaveClick leaves directly; a
        /// failure is handed to PlayliveManager as an exception.
        /// </summary>
        private void OnClanOwnerChanged(bool success)
        {
            Helpers.ShowWaitingPopup(false);
            if(success)
            {
                ClanSystem.clanOwner = false;
                OnLeaveClick();
            }
            else
            {
                Singleton<PlayliveManager>.Instance.HandleErrors(new Exception("Clan ownership not transferred"));
            }
        }

        /// <summary>
        /// Records the open popup and its close method in ClanSystem so code outside this class can
        /// close it; CloseCannotCloseClanPopup resets both.
        /// </summary>
        private void OpenCannotCloseClanPopup()
        {
            ClanSystem.PopupOpened = true;
            ClanSystem.CloseAdditionalPopup = CloseCannotCloseClanPopup;
            cannotCloseClanConfirmationButton.onClick.RemoveAllListeners();
            cannotCloseClanConfirmationButton.onClick.AddListener(CloseCannotCloseClanPopup);
            cannotCloseClanPopup.SetActive(true);
        }

        private void CloseCannotCloseClanPopup()
        {
            ClanSystem.PopupOpened = false;
            ClanSystem.CloseAdditionalPopup = null;
            cannotCloseClanConfirmationButton.onClick.RemoveListener(CloseCannotCloseClanPopup);
            cannotCloseClanPopup.SetActive(false);
        }

        /// <summary>
        /// A failure only logs, and the waiting popup is already hidden. On success, the profile,
        /// clan data, cached clan info, and market requests and donations are all cleared before
        /// the clan list loads.
        /// </summary>
        private void OnClanLeaved(bool _isSuccessful)
        {
            Helpers.ShowWaitingPopup(false);
            if (!_isSuccessful)
            {
                Debug.LogError("Was impossible to leave the Clan!!");
                return;
            }

            PlayerInfoSetter.ClearPlayerProfile();
            PlayerInfoSetter.ClearClanData();
            ClanInfoGetter.ClearCacheClanInfo();
            ClanSystem.ClearMarketRequestsAndDonations();
            ClanSystem.LoadView(ClanView.List, false);
        }

        /// <summary>
        /// Runs either at once or after the logos load. The logo request uses the stored clan
        /// info's LogoID, and the sprite is applied only if it arrived and the image still exists.
        /// </summary>
        private void OnLogosReady(bool _isSuccessful)
        {
            if (!_isSuccessful)
            {
                Debug.LogError("The logos couldn't be loaded from the server!!");
                return;
            }

            // Load the clan logo
            logoGetter.GetLogo(clanInfo.Info.LogoID, (_logoSprite) =>
            { 
                if (_logoSprite == null)
                {
                    Debug.LogError("The sprite logo couldn't be loaded!");
                    return;
                }

                if (ClanLogoView != null)
                {
                    ClanLogoView.sprite = _logoSprite;
                }       
            });
        }

        private void OnClanLeaderboardTabClick()
        {
            ClanSystem.LoadClanView(ClanView.VsClanLeaderboard, false, clanInfo.ClanID);
        }
    }
}
