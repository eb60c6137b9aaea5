/*
 * Drives the clan screen. It switches between first-level tabs and stacked second-level views,
 * keeps the bottom menu buttons matched to the current tab, and shows lock overlays when clubs are
 * not yet available or the player has no clan. From Awake to OnDestroy it is registered as
 * ClanSystem's static screen instance. Start hands the clubmates list to a clan-info coroutine.
 * Update then waits until that list has entries and popups are allowed before showing one pending
 * clubmate purchase reward. Back navigation undoes one layer per call: an additional popup first,
 * then a second-level view, then the event tab's nested views.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Selrolor.TdF;
using TdF;
using TdF.Localization;
using TdF.Player;
using Selrolor.Social.Clans;
using TMPro;
using Selrolor.Playlive.Entities;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace Selrolor.TdF
{
	public class ClanScreenController : AbstractScreen
	{
		//----------------------------------------------------------------------
        // UNITY INSPECTOR OBJECTS
		//----------------------------------------------------------------------
		[HeaderAttribute("Tabs")]
		[SerializeField] private GameObject ClanListTab					= null;
		[SerializeField] private GameObject ClanChatTab					= null;
		[SerializeField] private GameObject ClanAdvancedSearchTab		= null;
		[SerializeField] private GameObject ClanDetailTab				= null;
		[SerializeField] private GameObject ClanCreateTab				= null;
		[SerializeField] private GameObject ClanProgressTab				= null;
		[SerializeField] private GameObject ClanLogoSelectionTab		= null;
		[SerializeField] private GameObject ClanLocationSelectionTab	= null;
		[SerializeField] private GameObject ClanMemberProfileTab		= null;
		[SerializeField] private GameObject ClanEventTab				= null;
		[SerializeField] private GameObject ClanMarketTab				= null;
		/// <summary>
		/// Lock overlays; while either is active, every first-level tab is hidden.
		/// </summary>
		[SerializeField] private GameObject OverlayLockedBecauseXPLevel = null;
		[SerializeField] private TextMeshProUGUI lockedBecauseXPLevelLabel = null;
		[SerializeField] private GameObject OverlayLockedBecauseNotInClan = null;
		[SerializeField] private TextMeshProUGUI lockedBecauseNotInClanLabel = null;

		[HeaderAttribute("Menu")]
		[SerializeField] private GameObject ChatMenuButton				= null;
		[SerializeField] private GameObject ChatMenuButtonActive 		= null;
		[SerializeField] private GameObject ChatMenuButtonUnActive		= null;
		[SerializeField] private GameObject CreateClubMenuButton		= null;
		[SerializeField] private GameObject CreateClubMenuButtonActive 	= null;
		[SerializeField] private GameObject CreateClubMenuButtonUnActive= null;
		[SerializeField] private GameObject PackMenuButton				= null;
		[SerializeField] private GameObject PackMenuButtonActive 		= null;
		[SerializeField] private GameObject PackMenuButtonUnActive		= null;
		[SerializeField] private GameObject EventMenuButton				= null;
		[SerializeField] private GameObject EventMenuButtonActive 		= null;
		[SerializeField] private GameObject EventMenuButtonUnActive		= null;
		[SerializeField] private GameObject MarketMenuButton			= null;
		[SerializeField] private GameObject MarketMenuButtonActive 		= null;
		[SerializeField] private GameObject MarketMenuButtonUnActive	= null;
		[SerializeField] private GameObject SearchMenuButton			= null;
		[SerializeField] private GameObject SearchMenuButtonActive 		= null;
		[SerializeField] private GameObject SearchMenuButtonUnActive	= null;
		[SerializeField] private GameObject ClubListMenuButton			= null;
		[SerializeField] private GameObject ClubListMenuButtonActive 	= null;
		[SerializeField] private GameObject ClubListMenuButtonUnActive	= null;

		[HeaderAttribute("Other")]
		[SerializeField] private GameObject waitingForServerOverlay		= null;

        /// <summary>
        /// Event tab controller, checked by back navigation for its nested views.
        /// </summary>
        [SerializeField] private ClanEventController ClanEventTabController = null;
        [SerializeField] private ClanChatController ClanChatController = null;

        //----------------------------------------------------------------------
		// FIELDS
		//----------------------------------------------------------------------
        public ClanView ClanViewToFocusOnEnter = ClanView.Chat;
        /// <summary>
        /// Handed to the clan-info request in Start; while it is empty, Update shows no reward
        /// popup.
        /// </summary>
        private List<Profile> clubmates = new List<Profile>();
        /// <summary>
        /// Set once a pending record is taken, so at most one reward popup is handled in the life
        /// of this controller.
        /// </summary>
        private bool clanIAPRewardorClubmatePopupHandled = false;

        //----------------------------------------------------------------------
        // UNITY CALLS
        //----------------------------------------------------------------------
        private void Awake()
		{
		    ClanSystem.ClanScreenControllerInstance = this;
        }

        private void Start()
        {
            if (ClanSystem.myClansID != null)
            {
                clubmates.Clear();
                // The completion callback does nothing; Update relies only on the clubmates list
                // passed here having entries.
                Coroutiner.StartCoroutine(MonobehaviourSingleton<PlayliveCoroutineHandler>.Instance.GetClanInfo(ClanSystem.myClansID, (clanInfo, isSuccessful) =>
                {

                }, clubmates, new List<string>(), PlayliveManager.ResourcesInitializer));
            }
        }

        void Update()
        {
            // Checked every frame until handled; every condition must hold before the flag is set.
            if (!clanIAPRewardorClubmatePopupHandled)
            {
                if (TDFScreenManager.ArePopupsAllowed())
                {
                    if (ClanSystem.myClansID != null && clubmates != null && clubmates.Count > 0)
                    {
                        if (Singleton<ServiceLocator>.Instance.ClubIAPInfo.AnyInfoPending())
                        {
                            // The flag is set before GetNext, so a null record still ends handling
                            // and is not retried.
                            clanIAPRewardorClubmatePopupHandled = true;
                            ClanIAPData clanIAPData = Singleton<ServiceLocator>.Instance.ClubIAPInfo.GetNext();
                            if (clanIAPData != null)
                            {
                                // Setup may still decide not to open the popup, but the chat
                                // controller is told about the reward with the same member list
                                // either way.
                                ScreenManager.Instance.ClanRewardForIAPPopup.Setup(clanIAPData, clubmates);
                                ClanChatController.HandleClanRewardForIAPView(clubmates);
                            }
                        }
                    }
                }
            }
        }

        private void OnDestroy()
		{
			// Clears the static reference so ClanSystem no longer points at a destroyed screen.
			ClanSystem.ClanScreenControllerInstance = null;
        }

		//----------------------------------------------------------------------
		// VISUAL INTERFACE
		//----------------------------------------------------------------------
        public override void TransitionIn()
		{
			base.TransitionIn();

			// Replaces {1} in the localized text with the required level wrapped in a colour tag;
			// a required level of 12 becomes that tag around "12".
			lockedBecauseXPLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_XP_LEVEL_REQUIRED")
				.Replace("{1}", "<color=#FFCE4CFF>" + PlayerInventory.RequiredXPLevelForClubs().ToString() + "</color>");
			lockedBecauseNotInClanLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LOCKED_BECAUSE_NOT_IN_CLUB");
		}

		public override void TransitionOut(UIManager.IInteractiveElement nextScreen = null, List<Action> callbacks = null)
		{
			base.TransitionOut(nextScreen, callbacks);

            // Leaving the screen clears ClanSystem's current view and then runs one back step; its
            // return value is not used.
            ClanSystem.ClearCurrentView();
			HandleBackButton();
		}

        public override AbstractScreen CustomPrevScreen()
        {
            // When a back step was used up, returning this screen keeps the user here instead of
            // going to the previous screen.
            if (HandleBackButton())
            {
                return this;
            }

            return base.CustomPrevScreen();
        }

		/// <summary>
		/// Undoes the topmost open layer and returns true, or returns false when nothing was open.
		/// The order matters: an open additional popup closes before any view, and second-level
		/// views close before the event tab's nested views.
		/// </summary>
		public bool HandleBackButton()
		{
            if(ClanSystem.PopupOpened && ClanSystem.CloseAdditionalPopup != null)
            {
                ClanSystem.CloseAdditionalPopup();
                return true;
            }

            if (!ClanSystem.IsViewFirstLevel(ClanSystem.CurrentView))
            {
			    ClanSystem.CloseView(ClanSystem.CurrentView);
                return true;
            }

            if (ClanEventTabController.IsSelectRidersForGameplayTabPopupVisible())
            {
                ClanEventTabController.HideSelectRidersForGameplayTabPopup();
                return true;
            }
            if (ClanEventTabController.IsAssignRidersListVisible())
            {
                ClanEventTabController.ShowAssignRidersList(false);
                return true;
            }

			if (ClanEventTabController.IsContributorsViewVisible())
			{
				ClanEventTabController.ShowDefaultView();
				return true;
			}

			if (ClanEventTabController.IsSelectRidersForGameplayTabVisible())
            {
                ClanEventTabController.ShowDefaultView();
                return true;
            }
            // From the pre-race view: if the last race was not won, the selected riders are
            // cleared and rider selection reopens; otherwise the event tab goes back to its
            // default view.
            if (ClanEventTabController.IsBeforeGameplayViewVisible())
		    {
                ClanEventData clanEvent = Singleton<GameDataManager>.Instance.MultiplayerStateData.GetCurrentClanEvent();
                if (!clanEvent.PlayerDataReference.LastRaceWon)
                {
                    clanEvent.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Clear();
                    ClanEventTabController.ShowSelectRidersForGameplayView();
                }
                else
                {
                    ClanEventTabController.ShowDefaultView();
                }

                return true;
		    }

		    return false;
		}

		/// <summary>
		/// Only second-level views (detail, logo selection, location selection, member profile) are
		/// closed here; first-level views are left as they are.
		/// </summary>
		public void CloseClanScreen(ClanView view)
		{
			if (!ClanSystem.IsViewFirstLevel(view))
			{
				// second/level tabs
				if (view == ClanView.Detail)
				{
					ClanDetailTab.gameObject.SetActive(false);
				}
				if (view == ClanView.LogoSelection)
				{
					ClanLogoSelectionTab.gameObject.SetActive(false);
				}
				if (view == ClanView.LocationSelection)
				{
					ClanLocationSelectionTab.gameObject.SetActive(false);
				}
				if (view == ClanView.MemberProfile)
				{
					ClanMemberProfileTab.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// For a first-level view, switches the tabs, overlays and menu buttons. For a second-level
		/// view, enables only the matching view and leaves the first-level tab underneath as it is.
		/// </summary>
		public void SetClanScreen(ClanView view)
		{
			if (ClanSystem.IsViewFirstLevel(view))
			{
				// first level tabs
				bool isInClan = ClanSystem.IsInClan || view == ClanView.Chat;
				bool isAvailable = PlayerInventory.AreClubsAvailable();
				
				// isInClan is also true for the Chat view itself, so chat never gets the
				// not-in-clan overlay and the focus view becomes Chat.
				ClanViewToFocusOnEnter = isInClan ? ClanView.Chat : ClanView.List;

				// Locked overlays
				OverlayLockedBecauseXPLevel.SetActive(!isAvailable);
				// The not-in-clan lock spares Create, List and AdvancedSearch. Example: clubs
				// available, not in a clan, view Event: this overlay shows, isHidden becomes true
				// and every tab stays off.
				OverlayLockedBecauseNotInClan.SetActive(isAvailable && !isInClan && view != ClanView.Create && view != ClanView.List && view != ClanView.AdvancedSearch);

				// Reads back the overlay flags set just above, so an XP lock hides all tabs
				// whatever the clan state.
				bool isHidden = OverlayLockedBecauseXPLevel.activeSelf || OverlayLockedBecauseNotInClan.activeSelf;
				
				// Views
				ClanListTab.gameObject.SetActive((view == ClanView.List) && !isHidden);
				ClanChatTab.gameObject.SetActive((view == ClanView.Chat) && !isHidden);
				ClanAdvancedSearchTab.gameObject.SetActive((view == ClanView.AdvancedSearch) && !isHidden);
				ClanCreateTab.gameObject.SetActive((view == ClanView.Create) && !isHidden);
				ClanProgressTab.gameObject.SetActive((view == ClanView.Progress) && !isHidden);
				ClanEventTab.gameObject.SetActive((view == ClanView.Event) && !isHidden);
				ClanMarketTab.gameObject.SetActive((view == ClanView.Market) && !isHidden);
				
				// Buttons
				ChatMenuButton.SetActive(isInClan);
				ChatMenuButtonActive.SetActive(view != ClanView.Chat);
				ChatMenuButtonUnActive.SetActive(view == ClanView.Chat);

				// The Create and Chat buttons are never shown together, since one uses isInClan
				// and the other its negation.
				CreateClubMenuButton.SetActive(!isInClan);
				CreateClubMenuButtonActive.SetActive(view != ClanView.Create);
				CreateClubMenuButtonUnActive.SetActive(view == ClanView.Create);

				PackMenuButton.SetActive(true);
				PackMenuButtonActive.SetActive(view != ClanView.Progress);
				PackMenuButtonUnActive.SetActive(view == ClanView.Progress);

				EventMenuButton.SetActive(true);
				EventMenuButtonActive.SetActive(view != ClanView.Event);
				EventMenuButtonUnActive.SetActive(view == ClanView.Event);

                MarketMenuButton.SetActive(true);
                MarketMenuButtonActive.SetActive(view != ClanView.Market);
                MarketMenuButtonUnActive.SetActive(view == ClanView.Market);

				// Search is offered only to clan members who are away from the list; the list
				// button shows when outside a clan or when already on the list.
				SearchMenuButton.SetActive(isInClan && view != ClanView.List);
				SearchMenuButtonActive.SetActive(view != ClanView.AdvancedSearch);
				SearchMenuButtonUnActive.SetActive(view == ClanView.AdvancedSearch);

				ClubListMenuButton.SetActive(!isInClan || (view == ClanView.List));
				ClubListMenuButtonActive.SetActive(view != ClanView.List);
				ClubListMenuButtonUnActive.SetActive(view == ClanView.List);
			}
			else
			{
				// second/level tabs
				ClanDetailTab.gameObject.SetActive(view == ClanView.Detail);
				// Together with the line above, leaves only the matching second-level view
				// enabled; first-level tabs are not touched here.
				ClanLogoSelectionTab.gameObject.SetActive(view == ClanView.LogoSelection);
				ClanLocationSelectionTab.gameObject.SetActive(view == ClanView.LocationSelection);
				ClanMemberProfileTab.gameObject.SetActive(view == ClanView.MemberProfile);
			}
		}

		//----------------------------------------------------------------------
		// GETTERS AND SETTERS
		//----------------------------------------------------------------------
		public bool IsAssignRidersListVisible()
		{
			return ClanEventTabController.IsAssignRidersListVisible();
		}

		public void ShowAssignRidersList(bool show)
		{
			ClanEventTabController.ShowAssignRidersList(show);
		}

        public void RefreshEventScreen()
        {
            ClanEventTabController.ForceRefreshAfterGameplay();
        }

		/// <summary>
		/// Shows the overlay by default; pass false to hide it.
		/// </summary>
		public void ShowWaitingForServerOverlay(bool show = true)
		{
			waitingForServerOverlay.gameObject.SetActive(show);
		}

        public ClanChatController GetClanChatController()
        {
            return ClanChatController;
        }
    }
}
