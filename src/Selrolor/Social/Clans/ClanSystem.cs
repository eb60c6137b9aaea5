/*
 * Static navigator for the clan screens. It tracks one non-additive first-level view and one
 * additive second-level view, plus the current and previous views and the selected member and clan
 * ids. It also holds the player's own id, clan id and owner flag. LoadView runs the bookkeeping in
 * a coroutine started with MEC's Timing. That coroutine tells the screen controller and
 * OnSceneOpen subscribers about the change, using the scene name "Clan" plus the view name.
 * CloseView handles only the tracked additive view: it restores CurrentView and notifies the
 * controller and OnSceneClose subscribers.
 */
using System;
using System.Collections.Generic;
using MovementEffects;

using UnityEngine;


namespace Selrolor.Social.Clans
{
    public static class ClanSystem
    {
        /// <summary>
        /// Starts as a no-op lambda, so Invoke needs no null check. OnLoadingNewViewHolder calls it
        /// with the scene name and OnNewViewloaded as the completion callback.
        /// </summary>
        public static System.Action<string, System.Action> OnLoadingNewView = (a,b) => { };

        private const string CLAN_OWNER_KEY = "ClanOwner";

        public static TdF.ClanScreenController ClanScreenControllerInstance;
        public delegate void OnSceneOpenDelegate(string _sceneName, bool _additive);
        public static event OnSceneOpenDelegate OnSceneOpen = null;
        public delegate void OnSceneCloseDelegate(string _sceneName, bool _additive);
        public static event OnSceneCloseDelegate OnSceneClose = null;

        /// <summary>
        /// Changes only when one first-level view replaces another.
        /// </summary>
        public static ClanView PrevFirstLevelScreen { get { return prevFirstLevelScreen; } }
        public static ClanView PreviousView
        {
            get
            {
                return previousView;
            }

            private set
            {
                previousView = value;
            }
        }

        public static ClanView CurrentView { get; private set; }

        public static string CurrentMemberID { get; private set; }
        public static string CurrentClanID { get; private set; }
        public static bool PopupOpened = false;
        public static bool firstPhotonLoad = false;

       
        /// <summary>
        /// Last non-additive view; CloseViewInternal refuses to close it.
        /// </summary>
        private static ClanView loadedFirstLevelScene = ClanView.None;
        /// <summary>
        /// Additive view shown over the first-level one, or None.
        /// </summary>
        private static ClanView loadedSecondLevelScene = ClanView.None;

        private static bool loadingInProgress = false;
        private static bool unloadingInProgress = false;
        private static ClanView prevFirstLevelScreen;
        private static ClanView previousView = ClanView.None;

        /// <summary>
        /// Depends only on myClansID being non-null; Reset sets it back to null.
        /// </summary>
        public static bool IsInClan{ get{ return (myClansID != null);} }
        public static bool clanOwner = false;
        public static string myID = null;
        public static string myClansID = null;

        public static bool refreshClanCachedData = false;

        public static Action OnLostClanOwnership;
        public static Action OnClearMarketData;
        public static Action CloseAdditionalPopup;

        public const string CLANS_SCENE_PREFIX = "Clan";

        /// <summary>
        /// Clears identity and selection only; ClearCurrentView resets the view tracking.
        /// </summary>
        public static void Reset()
        {
            CurrentMemberID = null;
            CurrentClanID = null;
            clanOwner = false;
            myID = null;
            myClansID = null;
        }

        /// <summary>
        /// Seven views count as first level; any other, such as Detail or MemberProfile, returns
        /// false.
        /// </summary>
        public static bool IsViewFirstLevel(ClanView _view)
        {
            if(_view == ClanView.AdvancedSearch || _view == ClanView.Chat || _view == ClanView.Create || _view == ClanView.List ||
              _view == ClanView.Progress || _view == ClanView.Market || _view == ClanView.Event)
            {
                return true;
            }
            return false;
        }

        public static void LoadView(ClanView _view)
        {
            LoadView(_view, false);
        }

        public static void LoadView(ClanView _view, bool _additive)
        {
            // The bookkeeping runs inside the MEC coroutine, not in this call.
            Timing.RunCoroutine(LoadViewCoroutine(_view, _additive));
        }

        static IEnumerator<float> LoadViewCoroutine(ClanView _view, bool _additive)
        {
            if (_view == ClanView.None)
            {
                Debug.LogWarning("An unassigned clan's scene attempts to load!");
                yield break;
            }

            //Prevents that the same request to be called more than once
            if (loadingInProgress)
            {
                Debug.LogWarningFormat("Loading clan's scene in progress, so trying to load {0} was skipped!", _view.ToString());
                yield break;
            }
            // Cleared again further down with no yield in between, so this guard only rejects
            // LoadView calls made by handlers during this same step.
            loadingInProgress = true;

            //To avoid issues with compatibility, the TdF's canvas controller will be in charge to change the clan screens
            if (ClanScreenControllerInstance != null)
            {
                ClanScreenControllerInstance.SetClanScreen(_view);
            }

            // Opening a first-level view closes any open additive view. Example: with List loaded
            // and Detail additive (previous List), opening Chat sets CurrentView back to List and
            // closes Detail. loadingInProgress is true at this point, so CloseViewInternal won't
            // reopen Detail.
            if (IsViewFirstLevel(_view) && loadedSecondLevelScene != ClanView.None)
            {
                CurrentView = previousView;
                CloseViewInternal(loadedSecondLevelScene);
            }

            if (IsViewFirstLevel(CurrentView) && IsViewFirstLevel(_view))
            {
                prevFirstLevelScreen = CurrentView;
            }

            // After ClearCurrentView, previousView is None, so the first load sets previousView to
            // the new view itself. Example: from None, loading List gives previous = current =
            // List; loading Detail next gives previous List and current Detail.
            previousView = (previousView == ClanView.None) ? _view : CurrentView;
            CurrentView = _view;

            // For example, ClanView.Chat gives "ClanChat".
            string sceneName = CLANS_SCENE_PREFIX + _view.ToString();

            if (OnSceneOpen != null)
            {
                OnSceneOpen(sceneName, _additive);
            }

            // An additive load replaces the tracked second-level view without closing it; a
            // non-additive load clears it.
            if (_additive)
            {
                loadedSecondLevelScene = _view;
            }
            else
            {
                loadedFirstLevelScene = _view;
                loadedSecondLevelScene = ClanView.None;
            }

            loadingInProgress = false;
      

            bool wasLoadedViewFirstLevel = IsViewFirstLevel(CurrentView);

            yield return 0f;
        }

        private static void OnLoadingNewViewHolder(string sceneName)
        {
            OnLoadingNewView.Invoke(sceneName, OnNewViewloaded);
        }

        /// <summary>
        /// Completion callback passed by OnLoadingNewViewHolder; it clears transitioningFlag.
        /// </summary>
        private static void OnNewViewloaded()
        {
            transitioningFlag = false;
        }

        /// <summary>
        /// With previousView None, the next LoadView records the loaded view as its own previous
        /// view.
        /// </summary>
        public static void ClearCurrentView()
        {
            CurrentView = ClanView.None;
            prevFirstLevelScreen = ClanView.None;
            previousView = ClanView.None;
        }

        public static void LoadMemberView(ClanView _view, bool _additive, string _memberID)
        {
            // The ids are set before loading, because views such as ClanMemberProfileController
            // read them when enabled.
            CurrentMemberID = _memberID;
            LoadView(_view, _additive);
        }

        public static void LoadClanView(ClanView _view, bool _additive, string _clanID)
        {
            CurrentClanID = _clanID;
            LoadView(_view, _additive);
        }

        public static void LoadMemberAndClanView(ClanView _view, bool _additive, string _memberID, string _clanID)
        {
            CurrentMemberID = _memberID;
            CurrentClanID = _clanID;
            LoadView(_view, _additive);
        }

        /// <summary>
        /// With no additive view tracked, this passes None, which logs a warning.
        /// </summary>
        public static void CloseSecondLevelScene()
        {
            CloseViewInternal(loadedSecondLevelScene);
        }

        public static void CloseView(ClanView _view)
        {
            CloseViewInternal(_view);
        }

        private static void CloseViewInternal(ClanView _view)
        {
            if (_view == ClanView.None)
            {
                Debug.LogWarning("An unassigned clan's scene attempts to close!!");
                return;
            }

            //Prevents that the same request to be called more than once
            if (unloadingInProgress)
            {
                Debug.LogWarningFormat("Unloading clan's scene in progress, so trying to unload {0} was skipped!!", _view.ToString());
                return;
            }

            // A first-level view can be replaced only by loading another view, not closed.
            if (_view == loadedFirstLevelScene)
            {
                Debug.LogWarningFormat("Trying to unload the clan's scene {0}, but is not possible because is not additive scene!!", _view.ToString());
                return;
            }
            unloadingInProgress = true;

            string sceneName = CLANS_SCENE_PREFIX + _view.ToString();

            if (OnSceneClose != null)
            {
                // The additive flag is true only when the view being closed is the tracked
                // second-level view.
                OnSceneClose(sceneName, loadedSecondLevelScene == _view);
            }

            // Closes the tracked second level screen, whichever view was passed in.
            if (ClanScreenControllerInstance != null)
            {
                ClanScreenControllerInstance.CloseClanScreen(loadedSecondLevelScene);
            }

            if (loadedFirstLevelScene == _view)
            {
                loadedFirstLevelScene = ClanView.None;
            }
            else if (loadedSecondLevelScene == _view)
            {
                // Returns to the view that was current when the additive view opened.
                CurrentView = previousView;
                loadedSecondLevelScene = ClanView.None;
                // A member's profile opened from a clan's details gives the details back, over the
                // first level view.
                if (_view == ClanView.MemberProfile && CurrentView == ClanView.Detail && !loadingInProgress)
                {
                    // Setting CurrentView first makes the LoadView below record the first-level
                    // view as previousView. Example: with List first level, closing MemberProfile
                    // over Detail gives previous List and current Detail.
                    CurrentView = loadedFirstLevelScene;
                    LoadView(ClanView.Detail, true);
                }
            }
            unloadingInProgress = false;
        }

        static Action afs;

        static bool transitioningFlag;

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public static void ClearMarketRequestsAndDonations()
        {
            if (OnClearMarketData != null)
                OnClearMarketData();
        }
    }
}
