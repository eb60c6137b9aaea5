/*
 * Acts as the single entry point for the game's Playlive server work: profile, training, in-app
 * purchases, settings, maintenance checks, leagues, head-to-head and cyclist data. Most server
 * calls start a coroutine from one of the request helpers built in the constructor and wrap the
 * caller's onFail so HandleErrors runs first: it hides the waiting popup, raises the public
 * events, logs, and then passes the exception on. Settings, training items and IAP packages come
 * from the static ResourcesInitializer cache when its lists are non-null, and from the server
 * otherwise. HandleErrors keeps the shared noInternetConnection and errorCount state across calls,
 * while the league, head-to-head and cyclist methods simply forward to their helper objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Logging;
using Selrolor.Playlive.Services;
using Selrolor.Resources;
using Selrolor.TdF;
using TdF.Player;
using UnityEngine;
using Item = Selrolor.Playlive.Entities.Item;
using ServiceLocator = Selrolor.TdF.ServiceLocator;
using Selrolor.CrossPromo.CrossPromoInternal;
using Selrolor.FenvaLin;

/// <summary>
/// Server coroutines run on this instance through the inherited StartCoroutine; SelectNewRival is
/// the one call that starts its coroutine through Coroutiner instead.
/// </summary>
public class PlayliveManager : Singleton<PlayliveManager> {
	/// <summary>
	/// Both lookup paths use this as a label filter, and the cache path matches any label that
	/// contains it, so "SpeedupFactors_Extra" would be returned too.
	/// </summary>
	private const string TRAINING_SETTINGS_NAME = "SpeedupFactors";
	private const string ADS_PLAYER_TYPES_SETTINGS_NAME = "Ads_Config";
	private const string ADS_REWARDS_SETTINGS_NAME = "AdsRewards_Config";		// settings with this name are not in application ResourcePack so we cannot use cache for them
	private const string PACKS_SETTINGS_NAME = "Packs_SOFT_C_Multiplier";
	private const string TUTORIAL_REWARDS_SETTINGS_NAME = "ingame_part";
	private const string CLUB_SETTINGS_NAME = "CLUB_SETTING";
	/// <summary>
	/// Public because GetAdditionalLoginSettings is not the only place that may need the label; the
	/// lookup is the same substring match as the other settings names.
	/// </summary>
	public const string ADDITIONAL_LOGIN_SETTINGS_NAME = "ADDI_LOG_SETTING";
	/// <summary>
	/// Used twice: as the custom resource label fetched by GetGameMaintenanceSetting, and as the
	/// PlayerPrefs key that stores the maintenance end date string for which the ended popup was
	/// already handled.
	/// </summary>
	private const string GAME_MAINTENANCE_SETTINGS_NAME = "GAME_MAINTENANCE_INFO";

	/// <summary>
	/// Backing field for WaitingModal, filled on first access that finds a ModalManager.
	/// </summary>
	private AbstractModalController _waitingModal;

	/// <summary>
	/// Set true only by HandleErrors on the first ServerUnreachableException and cleared only by
	/// SetNoInternetDetected(false), so the lost and restored events each fire once per outage
	/// rather than once per failed request.
	/// </summary>
	private bool noInternetConnection = false;
	/// <summary>
	/// Counts locally handled errors in a cycle of 1 to 5 and then 0; the maintenance check in
	/// HandleErrors fires whenever the count is 1.
	/// </summary>
	private int errorCount = 0;

	public static bool ADDITIONAL_LOGIN_ENABLED = false;		// CHANGE THIS LINE AND APP VERSION SETTING TO ENABLE/DISABLE ADDITIONAL SECURITY OF LOGIN PROCESS

	public Action OnSessionExpiredException;
	public Action OnInternetConnectionLost;
	public Action OnInternetConnectionRestored;
	/// <summary>
	/// Raised with "request too big", "uri too long", or null for a null exception or an
	/// unclassified server error.
	/// </summary>
	public Action<string> OnServerErrorException;
	public Action OnServerBusyErrorException;
	public Action<ulong, ulong> OnNoFreeSpaceOnDevice;
	public Action<TdF.ResourcesManagement.Loading.IPlayliveDownloader> OnDownloadStarted;

	/// <summary>
	/// Both dates stay at this default until GetGameMaintenanceInfo parses the maintenance
	/// resource; with the defaults, the in-progress test (start before now and end after now) is
	/// false.
	/// </summary>
	public DateTime GameMaintenanceStartDate = new DateTime(2000, 1, 1);
	public DateTime GameMaintenanceEndDate = new DateTime(2000, 1, 1);

	/// <summary>
	/// When this is set and the relevant list is non-null, the getters below answer synchronously
	/// from it, so onSuccess runs before the getter returns instead of on a later frame.
	/// </summary>
	public static ResourcesInitializer ResourcesInitializer = null;

	#region PRIVATE MANAGERS
	private PlayliveLeaguesManager leaguesManager;
	private PlayliveHeadToHeadManager headToHeadManager;
	private PlayliveCyclistStatisticsManager cyclistStatisticsDataManager;
	private CyclistManageHelper cyclistManageHelper;
	private PlayliveProfileRequests profileRequests;
	private PlayliveTrainingRequests trainingRequests;
	private PlayliveItemsRequests itemsRequests;
	private PlayliveIAPRequests iapRequests;
	#endregion

    #region PUBLIC API
	/*********** PROFILE ************/
	#region SINGLETON IMPLEMENTATION

	private PlayliveManager() {
		// Each helper is created once per manager instance, and the forwarding methods below rely
		// on these fields never being reassigned.
		leaguesManager = new PlayliveLeaguesManager();
		headToHeadManager = new PlayliveHeadToHeadManager();
		cyclistStatisticsDataManager = new PlayliveCyclistStatisticsManager();
		cyclistManageHelper = new CyclistManageHelper();
		profileRequests = new PlayliveProfileRequests();
		trainingRequests = new PlayliveTrainingRequests();
		itemsRequests = new PlayliveItemsRequests();
		iapRequests = new PlayliveIAPRequests();
	}

	/// <summary>
	/// Looks the modal up lazily by the "WaitingModal" key; if ModalManager has no instance yet,
	/// the property returns null and tries again on the next access.
	/// </summary>
	private AbstractModalController WaitingModal {
		get {
			if (_waitingModal == null && ModalManager.Instance != null) {
				_waitingModal = ModalManager.Instance.GetModal<AbstractModalController>("WaitingModal");
			}
			return _waitingModal;
		}
	}

	#endregion

	/// <summary>
	/// onSuccess goes to the request helper unchanged, but onFail is wrapped so the shared
	/// HandleErrors pipeline runs before the caller sees the exception; the profile, training,
	/// settings and relation methods all follow this pattern.
	/// </summary>
	public void GetProfile(Action<Profile> onSuccess, Action<Exception> onFail) {
		StartCoroutine(profileRequests.GetProfileCoroutine(
			onSuccess: onSuccess,
			onFail: (ex) => this.HandleErrors(ex, onFail)
		));
	}

	public void CreateProfileFromTemplate(Action<Profile> onSuccess, Action<Exception> onFail) {
		StartCoroutine(profileRequests.CreateProfileCoroutine(
			onSuccess: onSuccess,
			onFail: (ex) => this.HandleErrors(ex, onFail)
		));
	}

	/// <summary>
	/// The uniqueness result reaches onSuccess as a bool, and request failures take the
	/// HandleErrors path rather than being reported as false.
	/// </summary>
	public void IsProfileTeamNameUnique(string teamName, Action<bool> onSuccess, Action<Exception> onFail) {
		StartCoroutine(profileRequests.CheckTeamNameCoroutine(
			teamName: teamName,
			onSuccess: onSuccess,
			onFail: (ex) => this.HandleErrors(ex, onFail)
		));
	}

	public void UpdateProfile(Profile playerProfile, Action onSuccess, Action<Exception> onFail) {
		StartCoroutine(profileRequests.UpdateProfileCoroutine(
			playerProfile: playerProfile,
			onSuccess: onSuccess, 
			onFail: (ex) => this.HandleErrors(ex, onFail)
		));
	}

	/// <summary>
	/// The cache path keeps every item whose Label contains the prefix anywhere, not only at the
	/// start, and an empty prefix returns all items; the server path passes the same string as the
	/// data type.
	/// </summary>
	public void LoadTrainingStaticData(string itemNamePrefix, Action<IList<Item>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.Items != null) {
			onSuccess(ResourcesInitializer.Items.FindAll(it => it.Label.Contains(itemNamePrefix)));
		}
		else {
			// server call
			StartCoroutine(trainingRequests.LoadStaticDataCoroutine(
				dataType: itemNamePrefix,
				onSuccess: onSuccess,
				onFail: (ex) => this.HandleErrors(ex, onFail)
			));
		}
	}

	public void StartTraining(Item targetItem, Action<ItemUpgrade> onSuccess, Action<Exception> onFail) {
		StartCoroutine(trainingRequests.StartTrainingCoroutine(
			targetItem: targetItem,
			onSuccess: onSuccess,
			onFail: (ex) => this.HandleErrors(ex, onFail)
		));
	}

	public void FinishTraining(ItemUpgrade upgradedItem, Action<ItemUpgradeTransaction> onSuccess, Action<Exception> onFail) {
		StartCoroutine(trainingRequests.FinishTrainingCoroutine(
			upgradedItem: upgradedItem,
			onSuccess: onSuccess,
			onFail: (ex) => this.HandleErrors(ex, onFail)
		));
	}

	public void GetRunningTrainings(Action<IList<ItemUpgrade>> onSuccess, Action<Exception> onFail) {
		StartCoroutine(trainingRequests.GetRunningTrainingsCoroutine(
			onSuccess: onSuccess,
			onFail: (ex) => this.HandleErrors(ex, onFail)
		));
	}

	/// <summary>
	/// The speedup fee is passed through untouched, and the resulting transaction reaches onSuccess
	/// just as in FinishTraining.
	/// </summary>
	public void SpeedUpTraining(ItemUpgrade upgradedItem, Price speedupFee, Action<ItemUpgradeTransaction> onSuccess, Action<Exception> onFail) {
		StartCoroutine(trainingRequests.SpeedUpTrainingCoroutine(
			upgradedItem: upgradedItem,
			speedupFee: speedupFee,
			onSuccess: onSuccess,
			onFail: (ex) => this.HandleErrors(ex, onFail)
		));
	}

	/// <summary>
	/// FindAll returns a new list, which is empty rather than null when no label matches, so
	/// callers on the cache path always get a list.
	/// </summary>
	public void GetTrainingSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null) {
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(TRAINING_SETTINGS_NAME)));
		}
		else {
			// server call
			StartCoroutine(trainingRequests.GetSettingsCoroutine(
				settingsName: TRAINING_SETTINGS_NAME,
				onSuccess: onSuccess,
				onFail: (ex) => this.HandleErrors(ex, onFail)
			));
		}
	}

	/// <summary>
	/// The relation id for this type is kept in PlayerProfile; if it exists, the relation's
	/// elements are downloaded and exactly one is expected, otherwise a new relation is created and
	/// its id stored, so the next call takes the download path.
	/// </summary>
	public void GetSingleElementRelation(string relationTypeName, Action<Relation> onSuccess, Action<Exception> onFail, bool onlyReadDontCreateRelation = false) {
		string relationId = PlayerProfile.Instance.GetRelationId(relationTypeName);
		if (relationId != null) {
			// download relation elements - should be only one
			PlayliveRelationRequests.GetRelationElements(relationId, 
				(elements) => RelationLoadedCallback(elements, onSuccess, onFail),
				(ex) => HandleErrors(ex, onFail)
            );
		} else {
			// In read-only mode a missing relation id is reported as success with null, and
			// nothing is created on the server.
			if (onlyReadDontCreateRelation) {
				onSuccess(null);
				return;
			}

			// create new relation
			PlayliveRelationRequests.CreateRelation(PlayerProfile.Instance.GetProfile().Id, Helpers.IntToGuid(0).ToString(), relationTypeName, (element) => {
				// The id is saved before onSuccess runs, so a callback that calls this method
				// again for the same type finds the relation instead of creating a second one.
				PlayerProfile.Instance.SetRelationId(relationTypeName, element.RelationId);
				onSuccess(element);
			},
				(ex) => HandleErrors(ex, onFail)
			);
		}
	}

	/// <summary>
	/// Any count other than one, including an empty list, goes to onFail; this onFail is the
	/// caller's own callback, so HandleErrors does not run for a count mismatch.
	/// </summary>
	private void RelationLoadedCallback(List<Relation> elements, Action<Relation> onSuccess, Action<Exception> onFail) {
		if (elements.Count != 1) {
			onFail(new Exception("PlayliveManager::RelationLoadedCallback - Got more than one relation instead of one!"));
			return;
		}

		onSuccess(elements[0]);
	}
	#endregion


	#region IAP
    /// <summary>
    /// The IAP methods pass onFail straight through with its extra bool, so HandleErrors does not
    /// run for them: they neither hide the waiting popup nor raise the error events or count toward
    /// errorCount.
    /// </summary>
    public void StartIAPTransaction(IAPPackage package, Action<IAPTransaction> onSuccess, Action<Exception, bool> onFail) {
		StartCoroutine(iapRequests.StartIAPTransactionCoroutine(
			package: package,
			onSuccess: onSuccess,
			onFail: onFail
		));
    }

	/// <summary>
	/// The optional callback is passed to the request helper as given, null included.
	/// </summary>
	public void InvalidateIAPTransaction(string transactionId, Action callback = null) {
		StartCoroutine(iapRequests.InvalidateTransaction(transactionId, callback));
    }

	/// <summary>
	/// The overload is chosen by payload type: a string payload runs the iOS purchase coroutine,
	/// and the Hashtable overload below runs the Google one.
	/// </summary>
	public void IAPBuy(string transactionID, string payload, string localizedPriceString, Action<IAPTransaction> onSuccess, Action<Exception, bool> onFail) {
		StartCoroutine(iapRequests.IAPBuyiOSCoroutine(
			transactionID: transactionID,
			payload: payload,
			localizedPriceString: localizedPriceString,
			onSuccess: onSuccess,
			onFail: onFail
		));
    }

	public void IAPBuy(string transactionID, Hashtable payloadDecode, string localizedPriceString, Action<IAPTransaction> onSuccess, Action<Exception, bool> onFail) {
		StartCoroutine(iapRequests.IAPBuyGoogleCoroutine(
			transactionID: transactionID,
			payloadDecode: payloadDecode,
			localizedPriceString: localizedPriceString,
			onSuccess: onSuccess,
			onFail: onFail
		));
    }
    #endregion

	/// <summary>
	/// Unlike the settings getters, the cache path hands back the cached package list itself,
	/// without filtering or copying.
	/// </summary>
	public void GetIAPPackages(Action<IList<IAPPackage>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.IAPPackages != null) {
			onSuccess(ResourcesInitializer.IAPPackages);
		}
		else {
			StartCoroutine(iapRequests.GetIAPPackagesCoroutine(
				onSuccess: onSuccess,
				onFail: (ex) => this.HandleErrors(ex, onFail)
            ));
		}
	}

	/// <summary>
	/// Same cache-or-server pattern as GetTrainingSettings; the server path also goes through the
	/// training request helper, which serves every named settings group here.
	/// </summary>
	public void GetPacksSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null) {
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(PACKS_SETTINGS_NAME)));
		}
		else {
			// server call
			StartCoroutine(trainingRequests.GetSettingsCoroutine(
				settingsName: PACKS_SETTINGS_NAME,
				onSuccess: onSuccess,
				onFail: (ex) => this.HandleErrors(ex, onFail)
			));
		}
	}

    public void GetAdsPlayerTypesSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null) {
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(ADS_PLAYER_TYPES_SETTINGS_NAME)));
		}
		else {
			// server call
			StartCoroutine(trainingRequests.GetSettingsCoroutine(
				settingsName: ADS_PLAYER_TYPES_SETTINGS_NAME,
				onSuccess: onSuccess,
				onFail: (ex) => this.HandleErrors(ex, onFail)
			));
		}
	}

	public void GetTutorialRewardsSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null) {
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(TUTORIAL_REWARDS_SETTINGS_NAME)));
		}
		else {
			StartCoroutine(trainingRequests.GetSettingsCoroutine(TUTORIAL_REWARDS_SETTINGS_NAME, onSuccess, (ex) => HandleErrors(ex, onFail)));
        }
	}

	/// <summary>
	/// Generic form of the named getters; since the cache match is a substring test, a short name
	/// such as "CLUB" also returns "CLUB_SETTING" entries.
	/// </summary>
	public void GetSettingsByName(string name, Action<IList<Setting>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null) {
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(name)));
		} else {
			StartCoroutine(trainingRequests.GetSettingsCoroutine(name, onSuccess, (ex) => HandleErrors(ex, onFail)));
        }
	}

	public void GetClubSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null) {
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(CLUB_SETTINGS_NAME)));
		}
		else {
			StartCoroutine(trainingRequests.GetSettingsCoroutine(CLUB_SETTINGS_NAME, onSuccess, (ex) => HandleErrors(ex, onFail)));
        }
	}

	public void GetAdditionalLoginSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail) {
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null) {
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(ADDITIONAL_LOGIN_SETTINGS_NAME)));
		} else {
			StartCoroutine(trainingRequests.GetSettingsCoroutine(ADDITIONAL_LOGIN_SETTINGS_NAME, onSuccess, (ex) => HandleErrors(ex, onFail)));
        }
	}

	/// <summary>
	/// Requests the maintenance resource for the verified resources version; success needs both
	/// IsSuccessful and a non-null Result, otherwise onFail gets the request's error or a generic
	/// exception, and HandleErrors is not involved.
	/// </summary>
	private IEnumerator GetGameMaintenanceSetting(Action<Selrolor.Playlive.Entities.CustomResource> onSuccess, Action<Exception> onFail) {
		IRequest<CustomResource> request = Registry.CustomResourceRequestFactory.PrepareGetResourceByLabelRequest(GAME_MAINTENANCE_SETTINGS_NAME, CommonSettings.VERIFIED_APPLICATION_RESOURCES_VERSION);
		yield return request.Send();
		if (request.IsSuccessful && request.Result != null) {
			onSuccess(request.Result);
		} else {
			onFail(request.Error != null ? request.Error : new Exception("GetGameMaintenanceSetting unknown error!"));
		}
	}

	/// <summary>
	/// Reports whether the waiting modal's GameObject is active, which is what TransitionIn and
	/// TransitionOut control.
	/// </summary>
	public bool IsShowingWaitingPopup() {
		return WaitingModal.gameObject.activeSelf;
	}

	/// <summary>
	/// Does nothing when the modal cannot be found, so it can be called before the UI is ready.
	/// </summary>
	public void ShowWaitingPopup(bool show) {
		if (WaitingModal == null) {
			return;
		}

		if (show) {
			WaitingModal.TransitionIn();
		}
		else {
			WaitingModal.TransitionOut();
		}
	}

	/// <summary>
	/// Only a false argument while an outage is recorded does anything; passing true never sets the
	/// flag, which only HandleErrors does.
	/// </summary>
	public void SetNoInternetDetected(bool isInternetUnvailable) {
		if (!isInternetUnvailable && noInternetConnection) {
			noInternetConnection = false;

			if (OnInternetConnectionRestored != null) {
				OnInternetConnectionRestored();
            }
		}
	}

	/// <summary>
	/// The callback gets (true,false,false) while maintenance is in progress, (false,true,false)
	/// when the installed version is older than the published Android one, (false,false,true) when
	/// the ended popup should show, and (false,false,false) in every other case, including all
	/// failures.
	/// </summary>
	public void GetGameMaintenanceInfo(Action<bool, bool, bool> callback, bool rightAfterLaunch) {
		StartCoroutine(GetGameMaintenanceSetting(
			customResource => {
				try {
					// The resource content must be a dictionary holding a "data" dictionary; a
					// missing key or wrong shape throws and ends in the catch below with
					// (false,false,false).
					Dictionary<string, object> contentDictionary = customResource.Content as Dictionary<string, object>;
					Dictionary<string, object> internalDict = contentDictionary["data"] as Dictionary<string, object>;

					string startDateString = null;
					string endDateString = null;
					string android = null;
					string ios = null;
					// Keys are matched exactly, unknown keys are ignored, and a key that is absent
					// leaves its string null.
					foreach (var element in internalDict) {
						if (element.Key.Equals("maintenance_start")) {
							startDateString = element.Value.ToString();
						} else if (element.Key.Equals("maintenance_end")) {
							endDateString = element.Value.ToString();
						} else if (element.Key.Equals("android")) {
							android = element.Value.ToString();
						} else if (element.Key.Equals("ios")) {
							ios = element.Value.ToString();
						}
					}

					GameMaintenanceStartDate = Helpers.StringToDateTime(startDateString);
					GameMaintenanceEndDate = Helpers.StringToDateTime(endDateString);
					
					// force update
					bool shouldForceUpdate = false;
					// Versions are compared part by part as integers over the shorter length, and
					// the first differing part decides: "1.4.2" against "1.10.0" gives 4 < 10 and
					// forces an update, "2.0" against "1.5" stops at 2 > 1, and "1.4" against
					// "1.4.1" ties, so no update.
					string[] currentVersion = CommonSettings.APP_VERSION.Split('.');
					string[] newVersion = android.Split('.');
					for (int i = 0; i < currentVersion.Length && i < newVersion.Length; i++) {
						// A non-numeric part makes int.Parse throw, which also ends in the catch
						// with (false,false,false).
						int currentSubVersion = int.Parse(currentVersion[i]);
						int newSubVersion = int.Parse(newVersion[i]);
						
						if (currentSubVersion < newSubVersion) {
							shouldForceUpdate = true;
							break;
						} else if (currentSubVersion > newSubVersion) {
							shouldForceUpdate = false;
							break;
						}
					}
					// The force-update result returns before the maintenance checks, so the
					// PlayerPrefs key is left untouched in this case.
					if (shouldForceUpdate) {
						if (callback != null) {
							callback(false, true, false);
						}
						return;
					}
					
					// maintenance popup
					string modalKey = PlayerPrefs.HasKey(GAME_MAINTENANCE_SETTINGS_NAME) ? PlayerPrefs.GetString(GAME_MAINTENANCE_SETTINGS_NAME) : null;
					
					DateTime maintenanceModalShownEndDate = Helpers.StringToDateTime(endDateString);
					// In progress means strictly between start and end by server time; otherwise
					// the stored key read above decides whether the ended popup has already been
					// handled for this end date.
					if (Singleton<PlayliveManager>.Instance.GameMaintenanceStartDate < ServerTime.UtcNow && Singleton<PlayliveManager>.Instance.GameMaintenanceEndDate > ServerTime.UtcNow) {
						// maintenance is in progress
						if (callback != null) {
							callback(true, false, false);
						}
					} else if ((GameMaintenanceEndDate < ServerTime.UtcNow && !endDateString.Equals(modalKey)) || rightAfterLaunch) {
						// maiteanance already ended, should show popup
						PlayerPrefs.SetString(GAME_MAINTENANCE_SETTINGS_NAME, endDateString);
						// Saving right away keeps the handled end date even if the app is closed
						// before PlayerPrefs would otherwise be written.
						PlayerPrefs.Save();
						
						// When rightAfterLaunch is true, the end date is still stored but no popup
						// is requested, so a later call for the same end date finds the key equal
						// and also shows nothing.
						if (!rightAfterLaunch && callback != null) {
							callback(false, false, true);
						} else if (callback != null) {
							callback(false, false, false);
						}
					} else { 
						// maintenance already ended, do not show any popup
						if (callback != null) {
							callback(false, false, false);
						}
					}
				} catch (Exception ex) {
					// Parse failures are logged and reported the same way as a failed request at
					// the fail callback below, so callers only ever receive the three flags.
					Debug.LogError("Game maintenance setting error: " + ex);
					if (callback != null) {
						callback(false, false, false);
					}
				}
			}, 
			ex => {
				if (callback != null) {
					callback(false, false, false);
				}
			}
        ));
	}

	/// <summary>
	/// This is not started internally: the caller must run it as a coroutine. It waits for the
	/// maintenance service, logs the three known exception types, sends other errors through
	/// HandleErrors, and reports false on any error.
	/// </summary>
	public IEnumerator GetPlayliveMaintenanceInfo(Action<bool> callback) {
		yield return Registry.ServerMaintenance.GetInfo();

		if (Registry.ServerMaintenance.Error != null) {
			if (Registry.ServerMaintenance.Error is System.ArgumentException) {
				Debug.LogError("ArgumentException - maintenance info has invalid content - contact Playlive Team!"); // This is otherwise very improbable exception, and can be only thrown if server has bugs.
			} else if (Registry.ServerMaintenance.Error is ProtocolBrokenException) {
				Debug.LogError("Protocol Broken Exception - server responded in a way that was not expected by SDK, you should report this to Playlive Team!");
			} else if (Registry.ServerMaintenance.Error is IllegalAccessException) {
				Debug.LogError("Illegal Access Exception - when using invalid identifier");
			} else {
				this.HandleErrors(Registry.ServerMaintenance.Error);
			}

			if (callback != null) callback(false);
		} else {
			// Without an error, the result is the current in-progress state of the fetched info,
			// read by server time.
			if (callback != null) callback(this.IsPlayliveInMaintenanceState());
		}
	}

	/// <summary>
	/// Returns false when the service or its info is missing, so it is safe to call before
	/// GetPlayliveMaintenanceInfo has ever finished.
	/// </summary>
	public bool IsPlayliveInMaintenanceState() {
		if (Registry.ServerMaintenance != null && Registry.ServerMaintenance.Info != null) {
			return Registry.ServerMaintenance.Info.IsMaintenanceInProgress(ServerTime.UtcNow);
		} else {
			return false;
		}
	}

	/// <summary>
	/// Runs in a fixed order: a null guard, hiding the waiting popup, classification by exception
	/// type with logging, analytics and events, the errorCount cycle, and last the caller's
	/// errorCallback, which always receives the original exception.
	/// </summary>
	public void HandleErrors(Exception exception, Action<Exception> errorCallback = null) {
		if (exception == null) {
			// A null exception still raises OnServerErrorException(null) and reaches
			// errorCallback, but skips the popup, counter and maintenance steps below.
			Debug.LogError("PlayliveManager::HandleErrors - exception is null!");

			if (OnServerErrorException != null) {
				OnServerErrorException(null);
            }
			GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, "PlayliveManager::HandleErrors - exception is null!");

			// redirect to local
			if (errorCallback != null) {
				errorCallback(exception);
			}
			return;
        }

		// do not hide waiting popup for UndefinedObjectException - in GetRelationsElements request we want to blok game until relation is created
		if (exception is UndefinedObjectException || exception is ServerIsBusyException || exception is NotQualifiedException) {
			// - do not hide stop waiting popup
		} else { 
			// The popup is hidden through Helpers here, not through ShowWaitingPopup;
			// ServerIsBusyException and NotQualifiedException keep it shown but are not excluded
			// from the local handling below.
			Helpers.ShowWaitingPopup(false);
		}

		// local handling
		// do not handle UndefinedObjectException and InvalidOperationException locally - handle them only at http request level - this passes them through containing blocks (like PlayliveRequest_Static class) to caller
		if (!(exception is UndefinedObjectException) && !(exception is Selrolor.Playlive.InvalidOperationException)) {

			// session expired
			if (exception is IllegalAccessException) {
				// Session expiry raises its own event and sets the "ErrorPopup" step flag but does
				// not raise OnServerErrorException.
				string error = "Session expired! [version: " + Selrolor.Playlive.CommonSettings.APP_VERSION + $"] [asset: {CommonSettings.VERIFIED_APPLICATION_RESOURCES_VERSION}]";
				if (OnSessionExpiredException != null) {
					OnSessionExpiredException();
                }
				Debug.LogError(error);
				GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, error);

				// temp flag for error popup
				PlayerProfile.Instance.SetStepDone("ErrorPopup");
				
				ServiceLocator.Instance.Logging.Log(LoggingCategory.SERVER, LoggingPiority.ERROR, "IllegalAccessException - " + (exception != null && exception.Message != null ? exception.Message : "null"));
			}
			// connection lost
			else if (exception is ServerUnreachableException) {
				string error = "Can't connect to server! [version: " + Selrolor.Playlive.CommonSettings.APP_VERSION + "] [asset: " + CommonSettings.VERIFIED_APPLICATION_RESOURCES_VERSION + "]";

				// Only the first unreachable error of an outage raises OnInternetConnectionLost;
				// later ones just log until SetNoInternetDetected(false) clears the flag.
				if (noInternetConnection == false) {
					noInternetConnection = true;

					if (OnInternetConnectionLost != null) {
						OnInternetConnectionLost();
                    } else {
						Debug.LogError("OnInternetConnectionLost is null");
                    }
				}

				Debug.LogError(error);
				GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, error);

				// temp flag for error popup
				PlayerProfile.Instance.SetStepDone("ErrorPopup");

				ServiceLocator.Instance.Logging.Log(LoggingCategory.SERVER, LoggingPiority.ERROR, "ServerUnreachableException");
			}
			// Request send to server was previously made
			else if (exception is PreconditionFailedException) {
				// Only logged: no event, analytics entry or ErrorPopup flag, though it still
				// advances errorCount.
				Debug.LogError("Request was already made!");
			}
			// Request too big - can only happen for POST and PUT requests - this exception is handled directly in request class - this way all requests will attempt to make new requests after cutting the response in half
			else if (exception is EntityTooBigException || exception is BodyTooLargeException) {
				// The exception type tells the two sources apart: EntityTooBigException is tagged
				// as coming from the SDK, and BodyTooLargeException as coming from the server.
				bool isSDKError = exception is EntityTooBigException;
				if (OnServerErrorException != null) {
					OnServerErrorException("request too big");
				}
				string error = "Server request too big error" + (isSDKError ? " (from SDK)" : " (from server)") + $" [version: {CommonSettings.APP_VERSION}] [asset: {CommonSettings.VERIFIED_APPLICATION_RESOURCES_VERSION}] : " + exception + " - " + (exception.StackTrace != null ? exception.StackTrace : "(no stack trace)");
				Debug.LogError(error);
				GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, error);

				// safe version of additional information - can be null - event will always be added to game analytics
				string additionalInformation = "[id: " 
					+ ((PlayerProfile.Instance != null && PlayerProfile.Instance.GetProfile() != null) ? PlayerProfile.Instance.GetProfile().Id : "NULL")
					+ "]";

				// A second analytics event adds the profile id, or "NULL" when no profile is
				// loaded, so the base event is recorded even if building this one fails.
				GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, error + " - ERROR COPY WITH ADDITIONAL DATA - " + additionalInformation);

				// temp flag for error popup
				PlayerProfile.Instance.SetStepDone("ErrorPopup");

				ServiceLocator.Instance.Logging.Log(LoggingCategory.SERVER, LoggingPiority.ERROR, "Request Too Big");
			}
			// Request uri too long - can only happen for GET requests
			else if (exception is URITooLargeException) {
				if (OnServerErrorException != null) {
					OnServerErrorException("uri too long");
                }
				string error = $"Server request uri too long error [version: {CommonSettings.APP_VERSION}] [asset: {CommonSettings.VERIFIED_APPLICATION_RESOURCES_VERSION}] : " + exception + " - " + (exception.StackTrace != null ? exception.StackTrace : "(no stack trace)");
				Debug.LogError(error);
				GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, error);

				// temp flag for error popup
				PlayerProfile.Instance.SetStepDone("ErrorPopup");

				ServiceLocator.Instance.Logging.Log(LoggingCategory.SERVER, LoggingPiority.ERROR, "Uri Too Long");
			}
			// not handled server errors
			else {
				// Every exception not matched above ends here, including ServerIsBusyException and
				// NotQualifiedException unless their types match an earlier branch.
				string message = exception.ToString();
				if (OnServerErrorException != null) {
					OnServerErrorException(null);
				}
				string error = $"Server error [version: {CommonSettings.APP_VERSION}] [asset: {CommonSettings.VERIFIED_APPLICATION_RESOURCES_VERSION}] : " + message + " - " + (exception.StackTrace != null ? exception.StackTrace : "(no stack trace)");
				Debug.LogError(error);
				GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, error);

				// temp flag for error popup
				PlayerProfile.Instance.SetStepDone("ErrorPopup");

				ServiceLocator.Instance.Logging.Log(LoggingCategory.SERVER, LoggingPiority.ERROR, "GenericServerError - exception msg: " + (exception != null && exception.Message != null ? exception.Message : "NULL"));
			}

			// From 0 the counter goes 1 to 5; the sixth error makes it 6, which resets it to 0, so
			// the check below runs on the 1st, 7th, 13th handled error and so on.
			errorCount++;
			if(errorCount > 5) {
				errorCount = 0; // reset counter
			}

			// ugly work around
			if (errorCount == 1 
				&& ScreenManager.Instance != null
				&& GameplayController.Instance == null) { //HOTFIX - popup was shown after using carrot while window is without "OK" button and replay stopped
				((TDFScreenManager)ScreenManager.Instance).CheckPlayliveMaintenance();
			}
		}
	
		// Runs after all local handling, so the caller's fail callback sees the popup already
		// hidden and the events already raised.
		if (errorCallback != null) {
			errorCallback(exception);
		}
	}

	/// <summary>
	/// Builds the name left to right from the string baseName, so the char separators are appended
	/// as text rather than added numerically; month and day are not zero-padded, so the third month
	/// appears as "-3-".
	/// </summary>
	public static string GetLeaderBoardNameFromDates(DateTime startTime, DateTime endTime, string baseName) {
		return baseName + '_' + startTime.Year + '-' + startTime.Month + '-' + startTime.Day + "_to_" + endTime.Year + '-' + endTime.Month + '-' + endTime.Day;
	}

	#region LEAGUES API
	/// <summary>
	/// The league methods forward to leaguesManager and add no logic of their own, except that
	/// IsPlayerNotAssignedToLeague inverts its flag.
	/// </summary>
	public void ResetLeagues() {
		this.leaguesManager.Reset();
	}

	public void SetupLeagues() {
		this.leaguesManager.Setup();
	}

	/// <summary>
	/// Checking the season end is done by the league manager's Update.
	/// </summary>
	public void CheckLeagueSeasonEnd() {
		this.leaguesManager.Update();
	}

	public TimeSpan GetLeagueSeasonEndTime() {
		return this.leaguesManager.GetLeagueSeasonEndTime();
	}

	public League GetPlayerLeague() {
		return this.leaguesManager.PlayerLeague;
	}

	public bool IsPlayerNotAssignedToLeague() {
		return !this.leaguesManager.PlayerAssignedToLeague;
	}

	public bool AllLeaguesDataInitialized() {
		return this.leaguesManager.AllInitialized;
	}

	public int GetPlayerLeagueRank() {
		return this.leaguesManager.GetPlayerLeagueRank();
	}

	public LeagueLeaderboard GetMainLeagueLeaderboard() {
		return this.leaguesManager.GetMainLeagueLeaderboard();
	}

	public List<Score> GetPlayerLeagueGroupScores() {
		return this.leaguesManager.GetPlayerLeagueScores();
	}

	public List<Score> GetBestLeaguePlayersScores() {
		return this.leaguesManager.GetBestPlayersScores();
	}

	/// <summary>
	/// The save flag and callback go to the league manager unchanged.
	/// </summary>
	public void SubmitLeagueScore(int score, Action<Score> callback, bool save = true) {
		this.leaguesManager.SubmitLeagueScore(score, callback, save);
	}
    #endregion

    #region HEAD TO HEAD API
	/// <summary>
	/// The head-to-head methods forward to headToHeadManager in the same way.
	/// </summary>
	public void SetupHeadToHead() {
		this.headToHeadManager.Setup();
    }

	public bool AllHeadToHeadDataInitialized() {
		return this.headToHeadManager.AllInitialized;
	}

	public void SelectNewRival(Action<HeadToHeadRivalData> callback, string playerLeagueInternalName, bool shouldSelectFakePlayerAndMoreSideOpponents = false, bool shouldSelectShortStage = false) {
		// Passes 0 as the third argument of the manager's SelectNewRival and starts it on
		// Coroutiner rather than on this instance.
		Coroutiner.StartCoroutine(this.headToHeadManager.SelectNewRival(callback, playerLeagueInternalName, 0, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage));
	}

	public void SetCurrentHeadToHeadRival(HeadToHeadRivalData rival) {
		this.headToHeadManager.SetCurrentHeadToHeadRival(rival);
    }

	public HeadToHeadRivalData GetCurrentHeadToHeadRival() {
		return this.headToHeadManager.CurrentHeadToHeadRival;
    }

	public List<HeadToHeadRivalData> GetCurrentRivalsData() {
		return this.headToHeadManager.GetCurrentRivalsData();
    }

	public int GetHeadToHeadMatchesAwaiting() {
		return this.headToHeadManager.GetHeadToHeadMatchesAwaiting();
    }

	public void PlayRivalStarted(HeadToHeadRivalData rival) {
        this.headToHeadManager.PlayRivalStarted(rival);
    }

	public void PlayRivalFinished(HeadToHeadRivalData rival, bool playerWon) {
		this.headToHeadManager.PlayRivalFinished(rival, playerWon);
	}

	public bool ShouldBlockNewHeadToHeadRivals() {
		return this.headToHeadManager.ShouldBlockNewHeadToHeadRivals();
	}

	public void SetupHeadToHeadResultPopupIfNeeded() {
		this.headToHeadManager.SetupResultPopupIfNeeded();
	}
    #endregion

	/// <summary>
	/// Outside the head-to-head region, but also a pure pass-through to headToHeadManager.
	/// </summary>
	public void UpdateHeadToHead() {
		this.headToHeadManager.Update();
	}
	
	public void HeadToHeadSimulateRivalPlaying(HeadToHeadRivalData rival) {
		this.headToHeadManager.HeadToHeadSimulateRivalPlaying(rival);
	}

	/// <summary>
	/// The default of -1 for bikeEachPartLevel is passed to the helper unchanged, along with both
	/// callbacks.
	/// </summary>
	public void GiveCyclist(int cyclistId, int trainingLevel, Action callback, Action<Exception> errorCallback, int bikeEachPartLevel = -1) {
		this.cyclistManageHelper.GiveCyclist(cyclistId, trainingLevel, callback, errorCallback, bikeEachPartLevel);
	}

	public void SellCyclist (int cyclistId, Action callback, Action<Exception> errorCallback) {
		this.cyclistManageHelper.SellCyclist(cyclistId, callback, errorCallback);
	}

	/// <summary>
	/// Selling checks and rewards are computed by cyclistManageHelper; this class adds nothing to
	/// them.
	/// </summary>
	public SellingCyclistsBlockers CanSellCyclist(int cyclistId) {
		return this.cyclistManageHelper.CanSellCyclist(cyclistId);
    }

	public SellingCyclistReward GetSellingCyclistReward(int cyclistId) {
		return this.cyclistManageHelper.GetSellingCyclistReward(cyclistId);
    }

	/// <summary>
	/// The statistics methods forward to cyclistStatisticsDataManager, and the save flag in
	/// UpdateCyclistStatisticsData is passed through as given.
	/// </summary>
	public void LoadCyclistStatisticsData() {
		this.cyclistStatisticsDataManager.LoadData();
	}

	public CyclistStatisticData GetCyclistStatisticsData(int cyclistId) {
		return this.cyclistStatisticsDataManager.GetCyclistStatisticsData(cyclistId);
	}
	
	public void UpdateCyclistStatisticsData(CyclistStatisticData data, bool save = true) {
		this.cyclistStatisticsDataManager.UpdateCyclistStatisticsData(data, save);
	}

	public void SendToServerDataAboutCyclistsStatistics(List<CyclistData> list) {
		this.cyclistStatisticsDataManager.SendToServerDataAboutCyclistsStatistics(list);
	}

	public void ClearCyclistStatistics(int cyclistId) {
		this.cyclistStatisticsDataManager.ClearCyclistStatistics(cyclistId);
    }
}
