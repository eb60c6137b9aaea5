/*
 * Runs the startup gate. Awake creates the persistent SDK object once, clears local notifications
 * and sets the AdinCube app keys. It then either opens the GDPR consent modal or, when none is
 * found, declines all consent and continues at once. GDPRAnswered finishes consent setup and
 * requests the server maintenance status, and MaintenanceDataReceived picks one outcome: a
 * maintenance popup, a forced-update popup, or normal start, possibly with a one-time
 * maintenance-soon warning. Popups are looked up from ModalManager by name and cached. Confirming
 * them opens an external page and quits the app.
 */
using UnityEngine;
using System;
using Selrolor.Playlive;
using Selrolor.Playlive.Common;
using Selrolor.Playlive.Services;
using UnityEngine.UI;
using Selrolor.TdF;
using Playlive;
using TdF.Localization;
using Selrolor.CrossPromo.CrossPromoInternal;

namespace Playlive
{
public class PlayliveControllerAttacher : MonoBehaviour
{
    public GameObject NewPlayliveSDKPrefab;
	public GameObject GameObjectToEnable;

	/// <summary>
	/// PlayerPrefs key that holds the start date of the last game maintenance whose soon-warning
	/// was confirmed, written with Helpers.DateTimeToString. MaintenanceDataReceived compares it as
	/// a string to decide whether to warn again.
	/// </summary>
	private const string MAINTENANCE_WARNING_KEY = "GameMaintenanceDateWarning";
    
    /// <summary>
    /// Static, so it outlives this component and scene reloads. An attacher in a later scene skips
    /// instantiation, and only the first SDK instance, kept alive by DontDestroyOnLoad, exists.
    /// </summary>
    private static bool playliveControllerInstantiated = false;

	private GDPRPopup _GDPRPopup;
	/// <summary>
	/// Resolved on first use and cached. While the lookup returns null, or ModalManager has no
	/// instance, each access retries and yields null, which Awake treats as having no consent
	/// popup.
	/// </summary>
	private GDPRPopup GDPRPopup {
		get {
			if (_GDPRPopup == null && ModalManager.Instance != null)
			{
				_GDPRPopup = ModalManager.Instance.GetModal<GDPRPopup>("GDPRPopupModal");
			}
			return _GDPRPopup;
		}
	}

    private AbstractModalController _MaintenancePopup;
    /// <summary>
    /// Same cached lookup as GDPRPopup; callers check for null and simply skip the popup when it is
    /// absent.
    /// </summary>
    private AbstractModalController MaintenancePopup {
        get {
            if (_MaintenancePopup == null && ModalManager.Instance != null)
            {
                _MaintenancePopup = ModalManager.Instance.GetModal<AbstractModalController>("MaintenancePopupModal");
            }
            return _MaintenancePopup;
        }
    }

    private AbstractModalController _MaintenanceSoonPopup;
    private AbstractModalController MaintenanceSoonPopup
    {
        get
        {
            if (_MaintenanceSoonPopup == null && ModalManager.Instance != null)
            {
                _MaintenanceSoonPopup = ModalManager.Instance.GetModal<AbstractModalController>("MaintenanceSoonPopupModal");
            }
            return _MaintenanceSoonPopup;
        }
    }
    
    private AbstractModalController _UpdateRequiredPopup;
    private AbstractModalController UpdateRequiredPopup {
        get {
            if (_UpdateRequiredPopup == null && ModalManager.Instance != null)
            {
                _UpdateRequiredPopup = ModalManager.Instance.GetModal<AbstractModalController>("UpdateRequiredPopupModal");
            }
            return _UpdateRequiredPopup;
        }
    }
	
	private void Awake () {
		InstantiatePrefab();

        LocalNotificationManager.ClearLocalNotifications();
        
        AdinCube.SetAndroidAppKey("YOUR_ANDROID_APP_KEY");
        AdinCube.SetIOSAppKey("YOUR_IOS_APP_KEY");

		// Without a consent popup there is no answer to wait for, so all consent is declined and
		// GDPRAnswered runs immediately. With a popup this class never calls GDPRAnswered itself,
		// so the maintenance check starts only when something outside calls it.
		if (GDPRPopup != null) {
			GDPRPopup.gameObject.SetActive (true);
		} else {
			Debug.LogWarning ("There was not GDPR popup shown! Decline set automatically.");
			Singleton<ServiceLocator>.Instance.GDPR.SetAllDeclined ();
			GDPRAnswered ();
		}
	}

	/// <summary>
	/// Consent flags are already set on both paths before InitAfterFlagsSet runs. The maintenance
	/// request then runs as a coroutine and reports its result to MaintenanceDataReceived.
	/// </summary>
	public void GDPRAnswered() {
		Singleton<ServiceLocator>.Instance.GDPR.InitAfterFlagsSet ();
		Coroutiner.StartCoroutine (Singleton<PlayliveManager>.Instance.GetPlayliveMaintenanceInfo (MaintenanceDataReceived));
	}

    private void MaintenanceDataReceived(bool serverMaintenanceOngoing)
    {
        // Server maintenance takes priority: game maintenance and update status are requested only
        // when the server reports no maintenance.
        if (serverMaintenanceOngoing)
        {
            if ((Registry.ServerMaintenance != null) && (Registry.ServerMaintenance.Info != null))
            {
                ShowMaintenancePopup(Registry.ServerMaintenance.Info.EndTime, IsMaintenanceShort (Registry.ServerMaintenance.Info.StartTime, Registry.ServerMaintenance.Info.EndTime));
            }
            else
            {
                // Without server-provided times, maintenance is assumed to end 15 minutes from now
                // and is shown in the short, minutes-based form.
                ShowMaintenancePopup(ServerTime.UtcNow + new TimeSpan(0, 15, 0), true);
            }
        }
        else
        {
            Singleton<PlayliveManager>.Instance.GetGameMaintenanceInfo((gameMaintenanceOngoing, forceUpdateNeeded, reloadNeeded) =>
            {
                // Game maintenance counts as ongoing if the flag says so, or if now lies strictly
                // inside the scheduled start and end window even when the flag is false.
                if (gameMaintenanceOngoing ||
                    ((Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate < ServerTime.UtcNow) && (Singleton<PlayliveManager>.Instance.GameMaintenanceEndDate > ServerTime.UtcNow)))
                {
                    ShowMaintenancePopup(Singleton<PlayliveManager>.Instance.GameMaintenanceEndDate, IsGameMaintenanceShort());
                }
                else if (forceUpdateNeeded)
                {
                    // A forced update blocks start: GameObjectToEnable stays inactive, and
                    // confirming opens the store link and quits.
                    if(UpdateRequiredPopup != null)
                    {
                        UpdateRequiredPopup.confirmCallback = GoToStoreAndQuit;
                        UpdateRequiredPopup.Open();
                    }
                }
                else
                {
                    // The warning window opens 1 day before start for short (under one hour)
                    // maintenance and 3 days before for longer ones. For example, a 4-hour
                    // maintenance starting in 2 days has start minus 3 days in the past, so the
                    // warning is due.
                    if (Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate > ServerTime.UtcNow)
                    {
                        var isShortMaintenance = IsGameMaintenanceShort();
                        if ((Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate - new TimeSpan(isShortMaintenance ? 1 : 3, 0, 0, 0)) < ServerTime.UtcNow)
                        {
                            var warningShown = PlayerPrefs.HasKey(MAINTENANCE_WARNING_KEY) ? PlayerPrefs.GetString(MAINTENANCE_WARNING_KEY) : null;
                            // Warns once per scheduled start. It is skipped when the stored string
                            // equals this start date, and that string is stored only when the
                            // popup is confirmed.
                            if (warningShown == null || !warningShown.Equals(Helpers.DateTimeToString(Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate)))
                            {
                                if (MaintenanceSoonPopup != null)
                                {
                                    string formattedFromTime = Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate.ToLocalTime().ToString("yyyy-MM-dd, HH:mm");
                                    string formattedToTime = Singleton<PlayliveManager>.Instance.GameMaintenanceEndDate.ToLocalTime().ToString("yyyy-MM-dd, HH:mm");

                                    // The short form shows the start time and the total length in
                                    // truncated whole minutes (45.5 minutes shows as 45). The long
                                    // form shows start and end, both converted to local time.
                                    TimeSpan interval = Singleton<PlayliveManager>.Instance.GameMaintenanceEndDate - Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate;
                                    string bodyTextToLocalize = string.Empty;
                                    if (isShortMaintenance)
                                    {
                                        bodyTextToLocalize = string.Format(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SHORT_MAINTENANCE_SOON_BODY"), formattedFromTime, ((int)interval.TotalMinutes).ToString());
                                    }
                                    else
                                    {
                                        bodyTextToLocalize = string.Format(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MAINTENANCE_SOON_BODY"), formattedFromTime, formattedToTime);
                                    }
                                    MaintenanceSoonPopup.SetBodyText(bodyTextToLocalize);
                                    MaintenanceSoonPopup.confirmCallback = DontShowAgainTheSameMaintenanceSoonMessage;
                                    MaintenanceSoonPopup.Open();
                                }
                            }
                        }
                    }

                    // Also reached when the soon-warning opens, so the game still starts behind
                    // that popup. The maintenance and forced-update branches never enable it.
                    if (GameObjectToEnable != null)
                    {
                        GameObjectToEnable.SetActive(true);
                    }
                }
            }, true);
        }
    }

    private void InstantiatePrefab()
    {
        if (!playliveControllerInstantiated)
        {
            GameObject playliveSdkInstance = Instantiate(NewPlayliveSDKPrefab);
            DontDestroyOnLoad(playliveSdkInstance);
            playliveControllerInstantiated = true;
        }
    }

    /// <summary>
    /// Same one-hour threshold as IsMaintenanceShort, applied to PlayliveManager's game maintenance
    /// dates.
    /// </summary>
    private static bool IsGameMaintenanceShort()
    {
        TimeSpan interval = Singleton<PlayliveManager>.Instance.GameMaintenanceEndDate - Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate;
        TimeSpan oneHour = new TimeSpan(1, 0, 0);
        return interval < oneHour;
    }

    /// <summary>
    /// Strictly under one hour is short, so exactly 60 minutes is long. An end before start gives a
    /// negative interval, which also counts as short.
    /// </summary>
    public static bool IsMaintenanceShort(DateTime start, DateTime end)
    {
        TimeSpan interval = end - start;
        TimeSpan oneHour = new TimeSpan(1, 0, 0);
        return interval < oneHour;
    }

    /// <summary>
    /// Confirm callback of the soon-warning. It stores the start date in the same format
    /// MaintenanceDataReceived compares against, which suppresses the warning until a different
    /// start date is scheduled. Save writes PlayerPrefs to disk immediately.
    /// </summary>
    private void DontShowAgainTheSameMaintenanceSoonMessage()
    {
        PlayerPrefs.SetString(MAINTENANCE_WARNING_KEY, Helpers.DateTimeToString(Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate));
        PlayerPrefs.Save();
    }

    private void ShowMaintenancePopup(DateTime maintenanceFinish, bool isShortMaintenance)
    {
        if (MaintenancePopup != null)
        {
            string bodyTextToLocalize = String.Empty;
            if (isShortMaintenance)
            {
                // One is added to the remaining time: 20.5 minutes left gives (int)21.5 = 21, and
                // 2.5 hours left gives 1 + 2 = 3. Remaining time is measured against
                // DateTime.UtcNow, not ServerTime.
                var minutesToMaintenanceEnd = (int)(1d + (maintenanceFinish - DateTime.UtcNow).TotalMinutes);
                bodyTextToLocalize = string.Format(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SHORT_MAINTENANCE_BODY"), minutesToMaintenanceEnd.ToString());
            }
            else
            {
                var hoursToMaintenanceEnd = 1 + (int)(maintenanceFinish - DateTime.UtcNow).TotalHours;
                bodyTextToLocalize = string.Format(Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_MAINTENANCE_BREAK_BODY"), hoursToMaintenanceEnd.ToString());
            }
            MaintenancePopup.SetBodyText(bodyTextToLocalize);
            // Confirming either maintenance form opens an external page and quits the application.
            MaintenancePopup.confirmCallback = GoToSelrolorFacebookAndQuit;
            MaintenancePopup.Open();
        }
    }

    private void GoToStoreAndQuit()
    {
        Application.OpenURL(Globals.RATE_APP_LINK);
        Application.Quit();
    }

    private void GoToSelrolorFacebookAndQuit()
    {
        Application.OpenURL("https://www.facebook.com/100000000000000");
        Application.Quit();
    }
}
}
