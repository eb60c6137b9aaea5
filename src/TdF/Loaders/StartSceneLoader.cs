/*
 * Drives the start scene's loading steps and shows their progress. Awake points PlayliveManager's
 * network, server-error and free-space callbacks at this object's popups. Update writes progress
 * to the bar and step text, tracks download percent, and restarts loading with cleared cached
 * files after 40 seconds without change or when GameDataManager reports a failed load.
 * StartNewLoading hooks each FilesLoading step so the download panel appears, OnConnectionRestored
 * retries that step, and OnLoadingDone picks the login or main-menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TdF.ResourcesManagement.Loading;
using TdF.ResourcesManagement;
using Selrolor.TdF;
using TdF.Player;
using TdF.Localization;
using TMPro;
using Selrolor.Playlive.Entities;
using System;
using FenvaLin.ResourcesManagement.Loading;

namespace TdF.Loaders
{
    public class StartSceneLoader : Loader
    {
        [Header("Start Scene")]
        public PlayliveBundleSceneLoader loginSceneLoader;
        public PlayliveBundleSceneLoader mainMenuSceneLoader;
        
        public Slider LoadingProgressBar;
        public TextMeshProUGUI progressText;
        public TextMeshProUGUI progressDescriptionText;
        
        public GenericInformationPopup ServerErrorPopup;

        public GameObject NoInternetPopup;
        public GameObject downloadPanel;
		
        [SerializeField]
        private DownloadAssetsModalController downloadController;
        private float downloadProgress;

        /// <summary>
        /// -1 matches no real step, so the first Update always writes the step text.
        /// </summary>
        private int progressStep = -1;

        private NoSpaceAvailableModalController _NoSpaceAvailablePopup;
        /// <summary>
        /// Looked up on first use and cached; it stays null until ModalManager exists, and the
        /// lookup is retried on later reads.
        /// </summary>
        private NoSpaceAvailableModalController NoSpaceAvailablePopup
        {
            get
            {
                if(_NoSpaceAvailablePopup == null && ModalManager.Instance != null)
                {
                    _NoSpaceAvailablePopup = ModalManager.Instance.GetModal<NoSpaceAvailableModalController>("NoSpaceAvailableModal");
                }

                return _NoSpaceAvailablePopup;
            }
        }

        private DownloadAssetsModalController _DownloadAssetsModal;
        private DownloadAssetsModalController DownloadAssetsModal
        {
            get
            {
                if(_DownloadAssetsModal == null && ModalManager.Instance != null)
                {
                    _DownloadAssetsModal = ModalManager.Instance.GetModal<DownloadAssetsModalController>("DownloadAssetsModal");
                }
                return _DownloadAssetsModal;
            }
        }

        /// <summary>
        /// Seconds of unchanged progress allowed before loading restarts; Update resets it to 40
        /// whenever progress moves.
        /// </summary>
        private float timeoutTimer = 40f;
        
        public void Awake()
        {
            // Assignments replace any handler set earlier on these PlayliveManager callbacks.
            PlayliveManager.Instance.OnDownloadStarted = null;
            PlayliveManager.Instance.OnNoFreeSpaceOnDevice = ShowNoSpaceAvailablePopup;
            downloadPanel.SetActive(false);

            PlayliveManager.Instance.OnInternetConnectionRestored = OnConnectionRestored;
            PlayliveManager.Instance.OnSessionExpiredException = OnServerError;
            PlayliveManager.Instance.OnInternetConnectionLost = OnConnectionLost;
            PlayliveManager.Instance.OnServerBusyErrorException = OnServerError;
            PlayliveManager.Instance.OnServerErrorException = OnServerErrorWithParam;
        }

        private void Update()
        {
            bool step = false;
            bool download = false;

            if (LoadingProgressBar != null)
                LoadingProgressBar.value = ProcessProgress;

            // Turns the average back into a count of finished steps: with 9 steps and 4 done, 4/9
            // × 9 rounds to 4.
            int newStep = Mathf.RoundToInt(ProcessProgress * TotalBehaviours);
            
            if (newStep != progressStep && progressText != null)
            {
                step = true;
                progressText.text = string.Format("[{0}/{1}]", newStep, TotalBehaviours);
                
                var crBehavior = CurrentBehavior;
                if (crBehavior != null)
                {
                    progressDescriptionText.text = LocalizationManager.Instance.GetLocalizedString(crBehavior.DisplayableDescriptionLocalizationID);
                }
                else
                {                   
                    progressDescriptionText.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING_STEP_LAUNCHING");
                }
                progressStep = newStep;
            }

            if (downloadController != null)
            {
                // Progress as a whole percent rounded up: 0.421 gives 43.
                int newDownloadProgress = Mathf.CeilToInt(downloadController.GetDownloadProgress() * 100);
                if (newDownloadProgress != downloadProgress)
                {
                    downloadProgress = newDownloadProgress;
                    download = true;
                }
            }
            
            // The countdown runs only when neither the step nor the download percent changed this
            // frame and the step is 1 to 10.
            if (!step && !download && progressStep > 0 && progressStep <= 10)
            {
                // Frames of a second or longer, such as after a pause, don't count toward the
                // timeout.
                if (Time.unscaledDeltaTime < 1f)
                    timeoutTimer -= Time.unscaledDeltaTime;
                // Also fires, at any timer value, when GameDataManager reports that static or
                // dynamic data failed to load.
                if (timeoutTimer <= 0 || 
                    ((Singleton<GameDataManager>.Instance != null) && (!Singleton<GameDataManager>.Instance.StaticDataLoadedCorrectly || !Singleton<GameDataManager>.Instance.DynamicDataLoadedCorrectly)))
                {
                    Debug.LogError("Restarting loading with cleared cache! - timeoutTimer: " + timeoutTimer);
                    if (Singleton<GameDataManager>.Instance != null)
                    {
                        Debug.LogError("Static data loaded: " + Singleton<GameDataManager>.Instance.StaticDataLoadedCorrectly);
                        Debug.LogError("Dynamic data loaded: " + Singleton<GameDataManager>.Instance.DynamicDataLoadedCorrectly);
                    }
                    Helpers.RestartLoadingWithClearedCachedFiles();
                    GameAnalyticsSDK.GameAnalytics.NewErrorEvent(
                        GameAnalyticsSDK.GAErrorSeverity.Warning, 
                        "Loading - restarting loading -"+
                        " - step: " + newStep + 
                        " - timeout: " + (timeoutTimer < 0) + 
                        " - fb logged: " + (PlayerProfile.Instance != null && PlayerProfile.Instance.GetFacebookId() != null));

                }
            }
            else
            {
                // Any change, or a step outside 1 to 10, restores the full 40 seconds.
                timeoutTimer = 40f;
            }
        }

        private void OnServerErrorWithParam(string param)
        {
            if (ServerErrorPopup != null)
            {
                // A null param shows the popup with an empty extra label.
                ServerErrorPopup.SetAdditionalTextLabel(param != null ? "error: " + param : string.Empty);
                ServerErrorPopup.gameObject.SetActive(true);
            }
        }

        private void OnServerError()
        {
            if (ServerErrorPopup != null)
            {
                ServerErrorPopup.SetAdditionalTextLabel(string.Empty);
                ServerErrorPopup.gameObject.SetActive(true);
            }
        }

        private void OnConnectionLost()
        {
            if (NoInternetPopup != null)
            {
                NoInternetPopup.SetActive(true);
            }
        }

        private void OnConnectionRestored()
        {
            if (NoInternetPopup != null)
            {
                NoInternetPopup.SetActive(false);
            }

            // Only a file download step is retried; other steps go on waiting.
            if (CurrentBehavior is Behaviours.FilesLoading)
            {
                (CurrentBehavior as Behaviours.FilesLoading).Retry();
            }
        }
        
        public override void RunLoadingProcess()
        {
            base.RunLoadingProcess();
        }

        protected override void OnLoadingDone()
        {
            base.OnLoadingDone();

            // A player past tutorial step 10 with no team name is sent to the login scene;
            // everyone else goes to the main menu.
            if (PlayerProfile.Instance.GetTutorialStep() >= 10 && string.IsNullOrEmpty(PlayerProfile.Instance.UniqueTeamName))
            {
                loginSceneLoader.StartLoading();
            }
            else
            {
                PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_KEY", Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_DOWNLOADED_VALUE);
                // Records the static-data check flag and a fixed asset version string, saved
                // before the scene switch.
                PlayerPrefs.SetString("NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA_ASSET_VERSION_KEY", 129.ToString());
                PlayerPrefs.Save();
                Globals.NEED_TO_CHECK_FOR_DOWNLOAD_STATIC_DATA = true;

                // The login scene's bundle is unloaded, as that scene is not used on this path.
                AssetBundleManager.Instance.UnloadAssetBundle(loginSceneLoader.SceneAssetBundleName, true);
                mainMenuSceneLoader.StartLoading();
            }
        }

        protected override void OnLoadFail(Behaviours.LoadingBehaviour loading, Exception ex)
        {
            base.OnLoadFail(loading, ex);
        }

        private void ShowNoSpaceAvailablePopup(ulong spaceNeeded, ulong spaceLeft)
        {
            if(NoSpaceAvailablePopup != null)
            {
                NoSpaceAvailablePopup.Open(spaceNeeded, spaceLeft);
            }
        }

        protected override void StartNewLoading(Behaviours.LoadingBehaviour loader)
        {
            var fileLoader = loader as Behaviours.FilesLoading;
            // The panel is hidden at the start of every step and shown again only when a file
            // step's downloading begins.
            downloadPanel.SetActive(false);
            if(fileLoader != null)
            {
                fileLoader.groupDownloader.OnDownloadingStart = OnDownloadingStart;
            }
        }

        private void OnDownloadingStart(PlayliveFileGroupDownloader obj)
        {
            downloadPanel.SetActive(true);
        }
    }
}
