/*
 * Tracks rider training against the Playlive backend: a static table of training levels per
 * league, each owned cyclist's finished level, and the trainings still running. Levels live in one
 * relation element that holds one entry per cyclist, recording current and target item labels, a
 * start date and the target level. Running trainings come from server upgrades and are matched to
 * those entries by target label and start date. Start, finish and speed-up each write the
 * cyclist's entry first, then call the server, then run RefreshTrainingBenefits, which re-reads
 * the relation, rebuilds levels, fills in level 1 for owned cyclists and reloads running
 * trainings. Initialize must finish first, since most lookups index the static table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.TdF;
using TdF.Player;
using TdF.ResourcesManagement;
using TdF.Shop;
using Selrolor.FenvaLin;

/// <summary>
/// All callbacks and SaveBusySlotAndCyclist address the singleton instance. Initialize replaces its
/// lists rather than clearing them, so references taken before a re-initialize keep the old
/// contents.
/// </summary>
public class TrainingManager : Singleton<TrainingManager>
{
    /// <summary>
    /// Each cyclist's relation entry is stored under this prefix plus the cyclist id, so writing an
    /// entry for the same cyclist replaces the old one rather than adding a second.
    /// </summary>
    private const string CYCLIST_TRAINING_PREFIX = "CyclistTraining_";
    /// <summary>
    /// Field names used inside every relation entry. OnGetTrainingBenefits parses the current label
    /// to get the finished level. OnGetRunningTrainings uses the target label and start date to tie
    /// a server upgrade to its cyclist. The id and target level are read back with Convert.ToInt32.
    /// </summary>
    private const string TRAIN_RELATION_CURRENT_ITEM_NAME = "currentItemLabel";
    private const string TRAIN_RELATION_TARGET_ITEM_NAME = "targetItemLabel";
    private const string TRAIN_RELATION_START_DATE_NAME = "startDate";
    private const string TRAIN_RELATION_CYCLIST_ID_NAME = "cyclistId";
    private const string TRAIN_RELATION_TARGET_LEVEL_NAME = "targetLevel";

    /// <summary>
    /// Running trainings, rebuilt from the server's upgrades on every GetRunningTrainings. It also
    /// holds the local tutorial entry from AddFakeTutorialTraining until the next rebuild clears
    /// it.
    /// </summary>
    private List<TrainingState> trainings = new List<TrainingState>();
    /// <summary>
    /// Card level and stats per cyclist id. OnGetTrainingBenefits rebuilds it from the relation,
    /// and CheckCompletenessOfBenefits pads it to level 1 for owned cyclists. In the level
    /// arithmetic below, a missing key counts as next level 1.
    /// </summary>
    private Dictionary<int, TrainingBenefits> cyclistsBenefits = new Dictionary<int, TrainingBenefits>();
    /// <summary>
    /// The outer index is the league enum value minus one. Once OnLoadTrainingStaticData has sorted
    /// each list, the inner index is the training level minus one; for example, the row for league
    /// 2, level 3 sits at [1][2].
    /// </summary>
    public List<List<TrainingStaticData>> TrainingStaticDataList = new List<List<TrainingStaticData>>();

    /// <summary>
    /// Hard-currency fee taken from the last successful speed-up transaction; a failed speed-up
    /// leaves it unchanged.
    /// </summary>
    public uint LastSpeedupCost { get; private set; }

    /// <summary>
    /// For each league, the stat bonuses of that league's highest training level.
    /// OnLoadTrainingStaticData fills these lists in the same league order as
    /// TrainingStaticDataList.
    /// </summary>
    public List<float> MaxFlatTrainingEffect;
    public List<float> MaxMountainTrainingEffect;
    public List<float> MaxCooperationTrainingEffect;
    public List<float> MaxDeterminationTrainingEffect;
    public List<float> MaxFinishingTrainingEffect;

    /// <summary>
    /// Set to true after refreshes and speed-ups. Within this class, only Initialize, and
    /// FinishTraining called with updateUI false, set it back to false.
    /// </summary>
    public bool ShouldRefreshUI = false;
    /// <summary>
    /// Slots and cyclist ids with a request in flight, managed by SaveBusySlotAndCyclist. Entries
    /// are unique, so two requests on the same slot or cyclist share one entry and the first to
    /// finish removes it.
    /// </summary>
    public List<int> SlotsWithOngoingRequests = new List<int>();
    public List<int> CyclistIdWithOngoingRequests = new List<int>();

    public List<CyclistData> TrainingPopupsQueue = new List<CyclistData>();
    public List<CyclistData> TrainingPopupsQueueFromSpeedUp = new List<CyclistData>();


    /// <summary>
    /// Cached single element of the CyclistsTraining relation; its Properties hold one dictionary
    /// per cyclist. It stays null until RefreshTrainingBenefits succeeds, and every relation write
    /// or delete needs it.
    /// </summary>
    private Relation relationElementReference = null;
    /// <summary>
    /// Number of missing benefit entries whose relation writes CheckCompletenessOfBenefits has not
    /// yet seen confirmed.
    /// </summary>
    private int correctingTrainingsRequestCounter = 0;

    #region Initializing
    /// <summary>
    /// Resets all state, then loads settings, then static data, then benefits, in that order.
    /// Benefit parsing indexes the static tables, so they must load first. A static-data failure
    /// logs and calls the callback with false.
    /// </summary>
    public void Initialize(Action<bool> callback)
    {
        // Fresh collections replace the old ones instead of clearing them, so lists handed out
        // earlier, for example by GetCurrentTrainings, keep their previous contents.
        trainings = new List<TrainingState>();
        cyclistsBenefits = new Dictionary<int, TrainingBenefits>();
        TrainingStaticDataList = new List<List<TrainingStaticData>>();
        ShouldRefreshUI = false;
        relationElementReference = null;
        SlotsWithOngoingRequests = new List<int>();
        CyclistIdWithOngoingRequests = new List<int>();
        TrainingPopupsQueue = new List<CyclistData>();
        TrainingPopupsQueueFromSpeedUp = new List<CyclistData>();
        correctingTrainingsRequestCounter = 0;
        // Settings are applied before anything else, so the speed-up factors reach TrainingState
        // before any training is created from server data.
        Singleton<PlayliveManager>.Instance.GetTrainingSettings(
            (settings) =>
            {
                SetTrainingSettings(settings);
                LoadTrainingStaticData(
                    () =>
                    {
                        // RefreshTrainingBenefits also reloads running trainings, so a true result
                        // means tables, benefits and the running list are all in place.
                        RefreshTrainingBenefits(
                            () =>
                            {
                                if (callback != null)
                                {
                                    callback(true);
                                }
                            },
                            (ex) =>
                            {
                                Debug.LogError("[GetTrainingBenefits] Exception: " + ex.Message);

                                if (callback != null)
                                {
                                    callback(false);
                                }
                            });
                    },
                    (ex) =>
                    {
                        if (callback != null)
                        {
                            callback(false);
                        }
                    });
            },
            (ex) =>
            {
                Debug.LogError("[GetSettings] Exception: " + ex.Message);

                if (callback != null)
                {
                    callback(false);
                }
            });
    }

    /// <summary>
    /// Loads every item of the C_TrainConfig catalogue and rebuilds TrainingStaticDataList from it.
    /// The failure handler logs before passing the exception on.
    /// </summary>
    public void LoadTrainingStaticData(Action callback, Action<Exception> errorCallback = null)
    {
        Singleton<PlayliveManager>.Instance.LoadTrainingStaticData(
            "C_TrainConfig",
            (data) => OnLoadTrainingStaticData(data, callback),
            (ex) =>
            {
                OnLoadTrainingStaticDataFail(ex);
                if (errorCallback != null)
                {
                    errorCallback(ex);
                }
            }
        );
    }

    /// <summary>
    /// Replaces the running-training list with the server's current upgrades. The list changes only
    /// when results arrive; errors go straight to errorCallback.
    /// </summary>
    public void GetRunningTrainings(Action callback, Action<System.Exception> errorCallback = null)
    {
        Singleton<PlayliveManager>.Instance.GetRunningTrainings(
            (results) =>
            {
                OnGetRunningTrainings(results, callback);
            },
            errorCallback
        );
    }

    /// <summary>
    /// Adds a local-only training with target level 2 for the cyclist shown in the upgrade popup,
    /// passing null where OnGetRunningTrainings passes the server upgrade. It returns -1 when any
    /// training already exists or the id is not positive. Nothing is sent to the server, and the
    /// next GetRunningTrainings clears the entry.
    /// </summary>
    public int AddFakeTutorialTraining()
    {
        if (trainings.Count > 0)
        {
            return -1;
        }
        var id = ScreenManager.Instance.UpgradePopup.CyclistId;

        if (id > 0)
        {
            trainings.Add(new TrainingState(null, id, 2));
            return id;
        }

        return -1;
    }

    /// <summary>
    /// Empties the running list, real entries included, until the next GetRunningTrainings refills
    /// it.
    /// </summary>
    public void ClearAllFakeTrainings()
    {
        trainings.Clear();
    }

    #endregion

    #region Data Getters

    /// <summary>
    /// Returns the live list, not a copy. OnGetRunningTrainings clears and refills it, and
    /// Initialize replaces it.
    /// </summary>
    public List<TrainingState> GetCurrentTrainings()
    {
        return trainings;
    }

    /// <summary>
    /// Returns the first training for the cyclist, or null when there is none; the null-conditional
    /// also yields null if the list itself is null.
    /// </summary>
    public TrainingState GetCurrentTrainingOfCyclist(int cyclistId)
    {
        return trainings?.Find(t => t.CyclistId == cyclistId);
    }

    public bool IsCyclistInTraining(int cyclistId)
    {
        return trainings.Exists((tr) => tr.CyclistId == cyclistId);
    }

    /// <summary>
    /// Takes a 1-based level and a league enum value and returns that row's benefits. Level 0 or
    /// below gives empty benefits with card level 0; a level or league past the table gives null.
    /// Example: league value 2, level 3 reads [1][2]. GetNextLevelBenefitsForCyclist and
    /// GetPrevLevelBenefitsForCyclist pass the card level plus or minus one through here.
    /// </summary>
    public TrainingBenefits GetBenefitsForCyclistCard(LeagueCategory league, int cyclistLevel)
    {
        cyclistLevel -= 1;
        if (cyclistLevel < 0)
        {
            return new TrainingBenefits(null, 0, null);
        }
        int leagueIndex = (int)league - 1;
        if (leagueIndex < TrainingStaticDataList.Count && cyclistLevel < TrainingStaticDataList[leagueIndex].Count)
        {
            return TrainingStaticDataList[leagueIndex][cyclistLevel].Benefits;
        }
        return null;
    }

    /// <summary>
    /// Checks the price of the next level: card level plus one, or level 1 without an entry. The
    /// level is clamped to the league's row count, so a cyclist at the top keeps checking the last
    /// level's price. Example: 10 rows and card level 10 give 11, clamped to 10, row index 9.
    /// Returns false when the cyclist item is unknown.
    /// </summary>
    public bool HaveEnoughResourcesToTrainCyclist(CyclistData cyclistData)
    {
        var cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.StaticData.CyclistId);
        Price price = null;

        if (cyclistItem != null)
        {
            int nextTrainingLevel = cyclistsBenefits.ContainsKey(cyclistItem.CyclistId)
                    ? (Convert.ToInt32(cyclistsBenefits[cyclistItem.CyclistId].CardLevel) + 1) : 1;
            nextTrainingLevel = Mathf.Clamp(nextTrainingLevel, 0, TrainingStaticDataList[(int)cyclistData.StaticData.LeagueLevel - 1].Count);
            price = TrainingStaticDataList[(int)cyclistData.StaticData.LeagueLevel - 1][nextTrainingLevel - 1].TrainingPrice;
        }
        return price != null && PlayerInventory.Instance.HasEnoughResourcesForPrice(price);
    }

    /// <summary>
    /// Both resources and upgrade requirements must hold; resources are checked first and
    /// short-circuit the rest.
    /// </summary>
    public bool CanTrainCyclist(CyclistData cyclistData)
    {
        return HaveEnoughResourcesToTrainCyclist(cyclistData) &&  RequirementsForUpgradeMet(cyclistData);
    }

    /// <summary>
    /// Uses the current card level directly as an index into RiderUpgradeRequirementsList, so entry
    /// 1 governs the step up from level 1. A level outside the list means there are no
    /// requirements, and the method returns true.
    /// </summary>
    public bool RequirementsForUpgradeMet(CyclistData cyclistData)
    {
        int currentTrainingLevel = cyclistData.TrainingData.CardLevel;
        UpgradeRequirementsListData requirements =
            currentTrainingLevel >= 0 && currentTrainingLevel < GameDataManager.Instance.RiderUpgradeRequirementsList.Count ?
            GameDataManager.Instance.RiderUpgradeRequirementsList[currentTrainingLevel] : null;

        return requirements == null || requirements.AreAllRequirementsMet(cyclistData);
    }

    /// <summary>
    /// Uses the same next-level lookup as HaveEnoughResourcesToTrainCyclist but returns only the
    /// soft-currency part of the price, or 0 when the cyclist item is unknown.
    /// </summary>
    public uint GetCostOfTraining(CyclistStaticData cyclistData)
    {
        var cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);
        Price price = null;
        if (cyclistItem != null)
        {
            int nextTrainingLevel = cyclistsBenefits.ContainsKey(cyclistItem.CyclistId)
                ? (Convert.ToInt32(cyclistsBenefits[cyclistItem.CyclistId].CardLevel) + 1) : 1;
            nextTrainingLevel = Mathf.Clamp(nextTrainingLevel, 0, TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1].Count);
            price = TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][nextTrainingLevel - 1].TrainingPrice;
        }
        return price != null ? price[kVirtualCurrency.C_SOFT] : 0;

    }
    public bool CanSpeedUpCyclist(CyclistStaticData cyclistData)
    {
        return CanSpeedUpCyclistById(cyclistData.CyclistId);
    }
    /// <summary>
    /// Uses the speed-up price of the cyclist's running training at this moment. With no running
    /// training, or an unknown item, the price stays null and the answer is false.
    /// </summary>
    public bool CanSpeedUpCyclistById(int cyclistId)
    {
        var cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
        Price price = null;

        if (trainings != null && cyclistItem != null)
        {
            foreach (var t in trainings)
            {
                if (t.CyclistId == cyclistItem.CyclistId)
                {
                    price = t.GetCurrentSpeedUpPrice();
                    break;
                }
            }
        }
        return price != null && PlayerInventory.Instance.HasEnoughResourcesForPrice(price);
    }
    #endregion

    #region Training actions

    /// <summary>
    /// Writes a relation entry whose current and target labels are both the given item, with a
    /// fixed past start date, then refreshes. Because OnGetTrainingBenefits reads the level from
    /// the current label, the cyclist gets that item's level without any training on the server.
    /// </summary>
    public void SetHigherTrainingLevelAsDefaultForCyclist(int cyclistId, int targetLevel, Item targetItem, Action callback, System.Action<System.Exception> errorCallback)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, targetItem.Label);
        data.Add(TRAIN_RELATION_TARGET_ITEM_NAME, targetItem.Label);
        data.Add(TRAIN_RELATION_START_DATE_NAME, new System.DateTime(2000, 1, 1).Ticks.ToString());
        data.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclistId);
        data.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, targetLevel);

        var properties = new Dictionary<string, object>() {
                {
                   CYCLIST_TRAINING_PREFIX + cyclistId,
                   data
                }
            };

        SendRelationUpdate(properties,
                        () =>
                        {
                            RefreshTrainingBenefits(() =>
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                            }, errorCallback);
                        },
                        errorCallback);
    }

    /// <summary>
    /// During the mandatory tutorial this is skipped unless forced, and callback is still called.
    /// Otherwise the relation entry is written first and the server training starts only after that
    /// write succeeds. OnGetRunningTrainings accepts only a relation whose start date is not after
    /// the upgrade's, and writing first with the current server time keeps that order.
    /// </summary>
    public void TrainCyclist(CyclistStaticData cyclistData, int slot, Action callback, System.Action<System.Exception> errorCallback = null, bool forceForTutorial = false)
    {
        if (TutorialController.IsMandatoryTutorialInProgress() && !forceForTutorial)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }

        var cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistData.CyclistId);

        // Next level is card level plus one, or 1 without an entry. Example: card level 2 gives
        // target 3, target item row [league][2] and current item row [league][1].
        int targetLevel = cyclistsBenefits.ContainsKey(cyclistItem.CyclistId)
                ? (Convert.ToInt32(cyclistsBenefits[cyclistItem.CyclistId].CardLevel) + 1) : 1;

        var targetItem =  TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 1].Item;
        Item currentItem = targetLevel > 1 ? TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 2].Item : null;

        Dictionary<string, object> data = new Dictionary<string, object>();
        // With no previous level, the string null is stored; OnGetTrainingBenefits skips it, so no
        // finished level is read for this cyclist from this entry.
        data.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, currentItem != null ? currentItem.Label : "null");
        data.Add(TRAIN_RELATION_TARGET_ITEM_NAME, targetItem.Label );
        data.Add(TRAIN_RELATION_START_DATE_NAME, ServerTime.Now.Ticks.ToString());
        data.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclistItem.CyclistId);
        data.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, targetLevel);

        var properties = new Dictionary<string, object>() {
                {
                   CYCLIST_TRAINING_PREFIX + cyclistItem.CyclistId,
                   data
                }
            };

        // Marks the slot and cyclist busy before any request; every completion path below clears
        // them again.
        SaveBusySlotAndCyclist(slot, cyclistData.CyclistId);

        SendRelationUpdate(properties,
                        () =>
                        {
                          Singleton<PlayliveManager>.Instance.StartTraining(
                                          targetItem,
                                          (itemUpgrade) =>
                                          {
                                              if (ScreenManager.Instance != null)
                                              {
                                                  // The inventory is reloaded so the spent currency
                                                  // shows, and the top UI refreshes when a screen
                                                  // manager exists.
                                                  PlayerInventory.Instance.LoadPlayerInventory(((TDFScreenManager)ScreenManager.Instance).topUI.refresh, null);
                                              }
                                              else
                                              {
                                                  PlayerInventory.Instance.LoadPlayerInventory(null, null);
                                              }

                                                  var slotNumber = slot;
                                                  var cyclistId = cyclistData.CyclistId;

                                              // Busy markers are cleared only when this refresh
                                              // ends, so the slot and cyclist stay marked until
                                              // the rebuilt training list is in place.
                                              RefreshTrainingBenefits(
                                                  () =>
                                                  {
                                                      if (callback != null)
                                                      {
                                                          callback();
                                                      }

                                                          SaveBusySlotAndCyclist(slotNumber, cyclistId, false);
                                                      },
                                                      (ex) =>
                                                      {
                                                          if (ex != null)
                                                          {
                                                              Debug.LogError(ex.ToString());
                                                          }
                                                          if (errorCallback != null)
                                                          {
                                                              errorCallback(ex);
                                                          }

                                                              SaveBusySlotAndCyclist(slotNumber, cyclistId, false);
                                                      });

                                              NotificationScheduler.RescheduleLocalNotification();

                                              GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel.ToString() + ":XP", GameDataManager.Instance.PlayerStateData.XP);
                                              GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel.ToString() + ":CareerSeason", PlayerProfile.Instance.GetSeasonNumber());
                                              if (PlayliveManager.Instance.GetPlayerLeague() != null)
                                              {
                                                  GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel.ToString() + ":League:" + PlayliveManager.Instance.GetPlayerLeague().Name);
                                              }
                                              else
                                              {
                                                  GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Training:" + cyclistData.LeagueLevel.ToString() + ":League:None");
                                              }

                                              // The analytics amount is the soft price of the
                                              // target level, read from static data rather than
                                              // from the server's reply. The second sink is logged
                                              // only when IAPManager reports its recent-purchase
                                              // condition.
                                              uint amount = TrainingStaticDataList[(int)cyclistData.LeagueLevel - 1][targetLevel - 1].SoftCurrencyPrice;

                                              GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                                                  GameAnalyticsSDK.GAResourceFlowType.Sink,
                                                  kVirtualCurrency.C_SOFT.Replace("_", string.Empty),
                                                  amount,
                                                  "Training",
                                                  "BuyTraining");

                                              if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
                                              {
                                                  GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                                                      GameAnalyticsSDK.GAResourceFlowType.Sink,
                                                      kVirtualCurrency.C_SOFT.Replace("_", string.Empty),
                                                      amount,
                                                      "AfterIAP",
                                                      "Training");
                                              }
                                          },
                                          (ex) =>
                                          {
                                              if (ex != null)
                                              {
                                                  Debug.LogError(ex.ToString());
                                              }
                                              SaveBusySlotAndCyclist(slot, cyclistData.CyclistId, false);
                                              if (errorCallback != null)
                                              {
                                                  errorCallback(ex);
                                              }
                                          });
                        },
                        (ex) =>
                        {
                            if (ex != null)
                            {
                                Debug.LogError(ex.ToString());
                            }

                            SaveBusySlotAndCyclist(slot, cyclistData.CyclistId, false);
                            if (errorCallback != null)
                            {
                                errorCallback(ex);
                            }
                        });

        // Runs as soon as the requests are dispatched, whether or not they later succeed.
        PlayerProfile.Instance.SetStepDone("CyclistTrainStart");
    }

    /// <summary>
    /// Removes the cyclist's entry from the relation and refreshes. The refresh rebuilds benefits
    /// without it, so CheckCompletenessOfBenefits writes a fresh level 1 entry if the cyclist is
    /// still owned. Without a cached relation, neither callback runs and the error goes to
    /// HandleErrors.
    /// </summary>
    public void DeleteCyclistTrainingData(int cyclistId, Action callback = null, Action<Exception> errorCallback = null)
    {
        if (relationElementReference != null)
        {
            var cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
            string[] propertiesNames = new string[] { CYCLIST_TRAINING_PREFIX + cyclistItem.CyclistId};
            PlayliveRelationRequests.RemoveRelationElementProperties(relationElementReference.RelationId, relationElementReference.ElementId, propertiesNames,
               success =>
               {
                   if (success)
                   {
                       RefreshTrainingBenefits(
                           () =>
                           {
                               if (callback != null)
                               {
                                   callback();
                               }
                           },
                           (ex) =>
                           {
                               if (ex != null)
                               {
                                   Debug.LogError(ex.ToString());
                               }
                               if (errorCallback != null)
                               {
                                   errorCallback(ex);
                               }
                           });
                   }
                   else if (errorCallback != null)
                   {
                       // A false result that comes without an exception is turned into a generic
                       // exception here.
                       errorCallback(new Exception("DeleteCyclistTrainingData - unidentified error"));
                   }
               },
               (ex) =>
               {
                   Debug.LogError("TrainingManager::DeleteCyclistTrainingData - exception: " + ex.ToString());

                   if (errorCallback != null)
                   {
                       errorCallback(ex);
                   }
               }
           );
        }
        else
        {
            Debug.LogError("TrainingManager::DeleteCyclistTrainingData - relationElementReference is null!");
            PlayliveManager.Instance.HandleErrors(new System.Exception("Training relation is null!"), null);
        }
    }

    /// <summary>
    /// Merges the given per-cyclist entries into the cached relation element. A false success flag
    /// becomes a generic exception. With no cached element, only HandleErrors is told and neither
    /// callback runs.
    /// </summary>
    private void SendRelationUpdate(Dictionary<string, object> properties, Action callback = null, Action<Exception> errorCallback = null)
    {
        if (relationElementReference != null)
        {
            PlayliveRelationRequests.UpdateRelationElement(relationElementReference.RelationId, relationElementReference.ElementId, properties,
                               success =>
                               {
                                   if (success)
                                   {
                                       if (callback != null)
                                       {
                                           callback();
                                       }
                                   }
                                   else if (errorCallback != null)
                                   {
                                       errorCallback(new Exception("Training unidentified error"));
                                   }
                               },
                               (ex) =>
                               {
                                   Debug.LogError("TrainingManager::SendRelationUpdate - exception: " + ex.ToString());

                                   if (errorCallback != null)
                                   {
                                       errorCallback(ex);
                                   }
                               }
                           );
        }
        else
        {
            Debug.LogError("TrainingManager::SendRelationUpdate - relationElementReference is null!");
            PlayliveManager.Instance.HandleErrors(new System.Exception("Training relation is null!"), null);
        }
    }

    /// <summary>
    /// Claims a finished training. The relation entry is rewritten with the upgraded item as both
    /// current and target label and the upgrade's own start date, then the server finish is
    /// requested, then benefits are refreshed. OnGetTrainingBenefits then reads the new level from
    /// the current label. During the mandatory tutorial it only calls callback, and unlike the
    /// other actions it has no force flag.
    /// </summary>
    public void FinishTraining(int cyclistId, Action callback, System.Action<Exception> errorCallback = null, bool updateUI = true, int slot = -1)
    {
        if (TutorialController.IsMandatoryTutorialInProgress())
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        var cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
        TrainingState training = trainings?.Find((t) => t.CyclistId == cyclistItem.CyclistId);

        if (training.UpgradedItem != null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, training.UpgradedItem.ItemLabel );
            data.Add(TRAIN_RELATION_TARGET_ITEM_NAME, training.UpgradedItem.ItemLabel );
            data.Add(TRAIN_RELATION_START_DATE_NAME, training.UpgradedItem.StartDate.Ticks.ToString() );
            data.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclistItem.CyclistId);
            data.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, training.TargetLevel);

            var properties = new Dictionary<string, object>() {
                {
                    CYCLIST_TRAINING_PREFIX + cyclistItem.CyclistId,
                    data
                }
            };

            SaveBusySlotAndCyclist(slot, cyclistId);
            // Target level is copied before the asynchronous calls so the achievement checks below
            // can use it.
            int targetLevel = training.TargetLevel;
            SendRelationUpdate(properties,
                               () =>
                               {
                                   Singleton<PlayliveManager>.Instance.FinishTraining(
                                       training.UpgradedItem,
                                       transaction =>
                                       {
                                           // With updateUI false, the inventory reload is skipped.
                                           if (updateUI)
                                           {
                                               if (ScreenManager.Instance != null)
                                               {
                                                   PlayerInventory.Instance.LoadPlayerInventory(((TDFScreenManager)ScreenManager.Instance).topUI.refresh, errorCallback);
                                               }
                                               else
                                               {
                                                   PlayerInventory.Instance.LoadPlayerInventory(null, errorCallback);
                                               }
                                           }

                                           GameDataManager.Instance.PlayerStateData.TotalTrainingsDone++;

                                           // RefreshTrainingBenefits sets the flag to true again
                                           // when it completes, so updateUI false only holds until
                                           // then.
                                           ShouldRefreshUI = updateUI;
                                           RefreshTrainingBenefits(callback, errorCallback);

                                           NotificationScheduler.RescheduleLocalNotification();

                                           // Busy markers clear right after the refresh is
                                           // started, not when it ends.
                                           SaveBusySlotAndCyclist(slot, cyclistId, false);

                                           // Levels 3, 5 and 10 each report their own achievement;
                                           // other levels report none.
                                           if (targetLevel == 3)
                                           {
                                               SocialManager.Instance.ReportAchievement(ChallengeType.TRAINED_TO_LEVEL_3);
                                           }
                                           if (targetLevel == 5)
                                           {
                                               SocialManager.Instance.ReportAchievement(ChallengeType.TRAINED_TO_LEVEL_5);
                                           }
                                           if (targetLevel == 10)
                                           {
                                               SocialManager.Instance.ReportAchievement(ChallengeType.TRAINED_TO_LEVEL_10);
                                           }

                                       },
                                       ex =>
                                       {
                                           Debug.LogError("Training finish error");
                                           if (ex != null)
                                           {
                                               Debug.LogError(ex.ToString());
                                           }

                                           if (errorCallback != null)
                                           {
                                               errorCallback(ex);
                                           }
                                           ShouldRefreshUI = updateUI;
                                           SaveBusySlotAndCyclist(slot, cyclistId, false);

                                           // A refresh runs even after a failed finish, so local
                                           // state follows whatever the server now holds.
                                           RefreshTrainingBenefits(() => ShouldRefreshUI = updateUI, errorCallback);
                                       });
                               },
                               (ex) =>
                               {
                                   SaveBusySlotAndCyclist(slot, cyclistId, false);
                                   if (errorCallback != null)
                                   {
                                       errorCallback(ex);
                                   }
                               });

            // Marked done once the finish is dispatched, and only when the training has an
            // upgraded item.
            PlayerProfile.Instance.SetStepDone("CyclistTrainFinish");
        }
    }

    /// <summary>
    /// Follows the same relation-first order as FinishTraining, but the server call completes the
    /// training early for its current speed-up price. Bypassing the tutorial guard needs
    /// forceForTutorial. Nothing happens when the cyclist has no running training with an upgraded
    /// item.
    /// </summary>
    public void SpeedUpTraining(int cyclistId, Action callback, System.Action<Exception> errorCallback, int slot = -1, bool forceForTutorial = false)
    {
        if (TutorialController.IsMandatoryTutorialInProgress() && !forceForTutorial)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        var cyclistItem = ItemDatabase.Instance.GetCyclistItemByID(cyclistId);
        TrainingState training = trainings?.Find((t) => t.CyclistId == cyclistItem.CyclistId);

        if (training != null && training.UpgradedItem != null)
        {
            var targetLevel = training.TargetLevel;

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add(TRAIN_RELATION_CURRENT_ITEM_NAME, training.UpgradedItem.ItemLabel);
            data.Add(TRAIN_RELATION_TARGET_ITEM_NAME, training.UpgradedItem.ItemLabel);
            data.Add(TRAIN_RELATION_START_DATE_NAME, training.UpgradedItem.StartDate.Ticks.ToString());
            data.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclistItem.CyclistId);
            data.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, training.TargetLevel);

            var properties = new Dictionary<string, object>() {
                {
                    CYCLIST_TRAINING_PREFIX + cyclistItem.CyclistId,
                    data
                }
            };

            SaveBusySlotAndCyclist(slot, cyclistId);

            SendRelationUpdate(properties,
                                () =>
                                {
                                    Singleton<PlayliveManager>.Instance.SpeedUpTraining(
                                        training.UpgradedItem,
                                        training.GetCurrentSpeedUpPrice(),
                                        transaction =>
                                        {
                                            if (ScreenManager.Instance != null)
                                            {
                                                PlayerInventory.Instance.LoadPlayerInventory(((TDFScreenManager)ScreenManager.Instance).topUI.refresh, errorCallback);
                                            }
                                            else
                                            {
                                                PlayerInventory.Instance.LoadPlayerInventory(null, errorCallback);
                                            }

                                                // The recorded cost is the transaction's
                                                // hard-currency fee, the same figure the analytics
                                                // sinks below use.
                                                LastSpeedupCost = transaction.Properties.SpeedupFee[kVirtualCurrency.C_HARD];

                                            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                                                GameAnalyticsSDK.GAResourceFlowType.Sink,
                                                kVirtualCurrency.C_HARD.Replace("_", string.Empty),
                                                transaction.Properties.SpeedupFee[kVirtualCurrency.C_HARD],
                                                "Training",
                                                "SpeedUpTraining");

                                            if (IAPManager.Instance.LastIAPMade30MinsAgoIngame())
                                            {
                                                GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                                                    GameAnalyticsSDK.GAResourceFlowType.Sink,
                                                    kVirtualCurrency.C_HARD.Replace("_", string.Empty),
                                                    transaction.Properties.SpeedupFee[kVirtualCurrency.C_HARD],
                                                    "AfterIAP",
                                                    "Training");
                                            }

                                            ShouldRefreshUI = true;

                                            RefreshTrainingBenefits(
                                                  () =>
                                                  {
                                                      if (callback != null)
                                                      {
                                                          callback();
                                                      }                                                  
                                                      ShouldRefreshUI = true;
                                                  },
                                                  errorCallback);
                                              // Unlike TrainCyclist, the busy markers clear
                                              // immediately rather than after the refresh.
                                              SaveBusySlotAndCyclist(slot, cyclistId, false);
                                            NotificationScheduler.RescheduleLocalNotification();

                                            if (targetLevel == 3)
                                            {
                                                SocialManager.Instance.ReportAchievement(ChallengeType.TRAINED_TO_LEVEL_3);
                                            }
                                            if (targetLevel == 5)
                                            {
                                                SocialManager.Instance.ReportAchievement(ChallengeType.TRAINED_TO_LEVEL_5);
                                            }
                                            if (targetLevel == 10)
                                            {
                                                SocialManager.Instance.ReportAchievement(ChallengeType.TRAINED_TO_LEVEL_10);
                                            }

                                        },
                                        ex =>
                                        {
                                            // An InvalidOperationException from the backend falls
                                            // back to a plain finish with UI update on.
                                            // FinishTraining marks the same slot and cyclist,
                                            // which are already listed, and clears them itself.
                                            if (ex is Selrolor.Playlive.InvalidOperationException)
                                            {
                                                Debug.LogError("Force finish training");
                                                FinishTraining(cyclistId, callback, errorCallback, true, slot);
                                            }
                                            else
                                            {
                                                Debug.LogError("Training speed up error");
                                                errorCallback(ex);
                                                ShouldRefreshUI = true;
                                                SaveBusySlotAndCyclist(slot, cyclistId, false);
                                                RefreshTrainingBenefits(
                                                    () =>
                                                    {
                                                        ShouldRefreshUI = true;
                                                    },
                                                    errorCallback);
                                            }
                                        });
                                },
                                (ex) =>
                                {
                                    SaveBusySlotAndCyclist(slot, cyclistId, false);
                                    if (errorCallback != null)
                                    {
                                        errorCallback(ex);
                                    }
                                });

            PlayerProfile.Instance.SetStepDone("CyclistTrainFinish");
        }
    }

    /// <summary>
    /// Forces a speed-up of each running training with the tutorial guard bypassed, no slot and
    /// no-op callbacks, so failures produce no feedback here.
    /// </summary>
    public void SpeedUpAllExistingTrainings()
    {
        foreach (TrainingState tr in trainings)
        {
            SpeedUpTraining(tr.CyclistId, () => { }, (ex) => { }, -1, true);
        }
    }

    #endregion

    #region Benefits

    /// <summary>
    /// Returns the live dictionary, not a copy; every refresh rebuilds it.
    /// </summary>
    public Dictionary<int, TrainingBenefits> GetCyclistsBenefits()
    {
        return cyclistsBenefits;
    }

    /// <summary>
    /// Clears only local state; the next refresh rebuilds it from the relation.
    /// </summary>
    public void ClearCyclistBenefits()
    {
        cyclistsBenefits.Clear();
    }

    /// <summary>
    /// Returns the stored benefits, creating a level 1 entry from the first row of the cyclist's
    /// league when none exists. The league comes from the owned item's 1-based league property. The
    /// new entry is added only locally, not written to the relation. Returns null when the cyclist
    /// is not owned.
    /// </summary>
    public TrainingBenefits GetCurrentBenefitsForCyclist(int id)
    {
        var cyclist = PlayerInventory.Instance.GetOwnedCyclist(id);
        if (cyclist == null)
        {
            return null;
        }
        if (!cyclistsBenefits.ContainsKey(cyclist.CyclistId))
        {
            int leagueIndex = Convert.ToInt32(cyclist.playliveItem.Properties["league"]) - 1;
            var staticData = TrainingStaticDataList[leagueIndex][0];
            var benefits = new TrainingBenefits(cyclist.label, 1, staticData.Benefits.Stats);
            cyclistsBenefits.Add(cyclist.CyclistId, benefits);
        }
        return cyclistsBenefits[cyclist.CyclistId];
    }

    /// <summary>
    /// Passes card level plus one to GetBenefitsForCyclistCard, which subtracts one, so the row
    /// read is the next level's. Example: card level 2 passes 3 and reads index 2, the level 3 row;
    /// at the top level the index runs past the table and null comes back.
    /// </summary>
    public TrainingBenefits GetNextLevelBenefitsForCyclist(int id)
    {
        var cyclist = PlayerInventory.Instance.GetOwnedCyclist(id);
        if (cyclist == null)
        {
            return null;
        }

        if (cyclistsBenefits.ContainsKey(cyclist.CyclistId))
        {
            return GetBenefitsForCyclistCard(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, cyclistsBenefits[cyclist.CyclistId].CardLevel+1);
        }
        else //jako ze nie posiada zadnego poziomu lepszego, oznacza ze brakuje mu pierwszego poziomu, zatem robimy pierwszy jako ten nastepny
        {
            return GetBenefitsForCyclistCard(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, 1);
        }
    }

    /// <summary>
    /// Returns the highest level's benefits, the last row after sorting, or null for a league past
    /// the table.
    /// </summary>
    public TrainingBenefits GetMaxLevelBenefitForLeague(LeagueCategory league)
    {
        int leagueIndex = (int)league - 1;
        if (leagueIndex < TrainingStaticDataList.Count)
        {
            return TrainingStaticDataList[leagueIndex][TrainingStaticDataList[leagueIndex].Count - 1].Benefits;
        }
        return null;
    }

    /// <summary>
    /// Passes card level minus one to GetBenefitsForCyclistCard. At level 1 it passes 0 and gets
    /// empty benefits with card level 0, which is also what a cyclist without a stored entry gets.
    /// </summary>
    public TrainingBenefits GetPrevLevelBenefitsForCyclist(int id)
    {

        var cyclist = PlayerInventory.Instance.GetOwnedCyclist(id);
        if (cyclist == null)
        {
            return null;
        }

        if (this.cyclistsBenefits.ContainsKey(cyclist.CyclistId))
        {
            return GetBenefitsForCyclistCard(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, cyclistsBenefits[cyclist.CyclistId].CardLevel - 1);
        }
        else
        {
            return GetBenefitsForCyclistCard(GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == id).LeagueLevel, 0);
        }

    }

    #endregion


    #region Private methods to modyfy data

    /// <summary>
    /// Rebuilds the running list from the server's upgrades. For each upgrade, the row named by its
    /// label gives the target item. The relation entry whose target label matches, with a start
    /// date not after the upgrade's, is taken, and the closest start date wins. Upgrades with no
    /// matching entry are logged and left out. This needs relationElementReference, so
    /// RefreshTrainingBenefits calls it only after caching the element.
    /// </summary>
    private void OnGetRunningTrainings(IList<ItemUpgrade> elements, Action callback)
    {
        trainings.Clear();

        var properties = new Dictionary<string, object>();

        // find relation for each training
        foreach (ItemUpgrade training in elements)
        {
            // label is like: C_TrainConfig_01_1
            var trainConfig = training.ItemLabel.Replace("C_TrainConfig", string.Empty).Split('_');
            // After removing the prefix and splitting, the label gives an empty first part, then
            // the level, then the league. Example: C_TrainConfig_01_1 splits into empty, 01 and 1,
            // giving level index 0 and league index 0.
            int leagueIndex = Convert.ToInt32(trainConfig[2]) - 1;
            int trainLevel = Convert.ToInt32(trainConfig[1]) - 1;
            Item currentItem = TrainingStaticDataList[leagueIndex][trainLevel].Item;

            var relationObject = (Dictionary<string, object>)null;
            // This starting value is compared only after an entry has been chosen; the first
            // matching entry is taken unconditionally.
            var cyclistStartDate = ServerTime.Now;

            foreach (var propertyPair in relationElementReference.Properties)
            {
                var relationData = propertyPair.Value as Dictionary<string, object>;
                if (relationData != null)
                {
                    var relationStartDate = new DateTime(Convert.ToInt64(relationData[TRAIN_RELATION_START_DATE_NAME].ToString()));
                    // Example: for an upgrade started at 10:05 with matching entries from 10:00
                    // and 10:04, the 10:04 entry wins because its gap is 1 minute against 5; an
                    // entry from 10:06 is ignored.
                    if (relationData[TRAIN_RELATION_TARGET_ITEM_NAME].ToString().Equals(currentItem.Label) && relationStartDate <= training.StartDate)
                    {
                        // if closer differences in start date detected, use it
                        if (relationObject == null || training.StartDate - relationStartDate < training.StartDate - cyclistStartDate)
                        {
                            relationObject = relationData;
                            cyclistStartDate = relationStartDate;
                        }
                    }
                }
            }

            // if relation for training found, proceed
            if (relationObject != null)
            {
                int cyclistId = Convert.ToInt32(relationObject[TRAIN_RELATION_CYCLIST_ID_NAME]);
                int targetLevel = Convert.ToInt32(relationObject[TRAIN_RELATION_TARGET_LEVEL_NAME]);

                // if training start date doesn't equal with server response, update relation
                if (!cyclistStartDate.Equals(training.StartDate))
                {
                    // The chosen dictionary is the same object held in relationElementReference,
                    // so the cache is corrected along with the server copy.
                    relationObject[TRAIN_RELATION_START_DATE_NAME] = training.StartDate.Ticks.ToString();

                    properties.Add(CYCLIST_TRAINING_PREFIX + cyclistId, relationObject);
                }

                // The target level comes from the relation entry, not from the upgrade's label.
                var newTrainingData = new TrainingState(training, cyclistId, targetLevel);
                trainings.Add(newTrainingData);
            }

            // if not, let the user know
            else
            {
                Debug.LogWarning("[Training Manager] There is existing ItemUpgrade without attached relation - " + training.ItemLabel);
            }
        }

        // if properties to update, send a request
        if (properties != null && 0 < properties.Count)
        {
            // Corrections are sent together without callbacks; the list is already final, and the
            // callback below does not wait for them.
            SendRelationUpdate(properties, null, null);
        }

        // Only an exact count of five sets the flag, and nothing here clears it.
        if (trainings.Count == 5)
        {
            GameDataManager.Instance.PlayerStateData.EverTrained5CyclistsAtOnce = true;
        }

        if (callback != null)
        {
            callback();
        }

        NotificationScheduler.RescheduleLocalNotification();
    }

    /// <summary>
    /// Performs a full resync: it caches the relation element, rebuilds benefits from it, writes
    /// level 1 entries for owned cyclists still missing, then reloads running trainings. The order
    /// matters because OnGetRunningTrainings matches upgrades against the cached element. Callback
    /// runs before ShouldRefreshUI is set, and any failing step goes to errorCallback.
    /// </summary>
    public void RefreshTrainingBenefits(Action callback, Action<Exception> errorCallback)
    {
        Singleton<PlayliveManager>.Instance.GetSingleElementRelation("CyclistsTraining",
            (element) =>
            {
                relationElementReference = element;
                OnGetTrainingBenefits();
                CheckCompletenessOfBenefits(
                    () =>
                    {
                        GetRunningTrainings(() =>
                        {
                            if (callback != null)
                            {
                                callback();
                            }

                            ShouldRefreshUI = true;
                        }, errorCallback);
                    }, errorCallback);
            },
            errorCallback,
            false);
    }

    /// <summary>
    /// Every owned cyclist sits at level 1 by default, so only a level above 1 counts as a finished
    /// training.
    /// </summary>
    public bool AnyTrainingDone()
    {
        foreach (var bn in cyclistsBenefits)
        {
            if (bn.Value.CardLevel > 1)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Includes the local tutorial training when one is present.
    /// </summary>
    public bool AnyTrainingsInProgress()
    {
        return trainings != null && trainings.Count > 0;
    }

    /// <summary>
    /// Same test as IsCyclistInTraining, but also returns false when the list is null.
    /// </summary>
    public bool IsCyclistCurrentlyTrained(int cyclistId)
    {
        return (trainings != null) && (trainings.Count > 0) && (trainings.Find((c) => c.CyclistId == cyclistId) != null);
    }

    /// <summary>
    /// Makes sure every owned cyclist has a benefit entry. When the counts differ, each missing
    /// cyclist gets a level 1 entry locally and in the relation, sent in batches of up to three.
    /// Each confirmed batch lowers the counter by the batch size; the batch that brings it within
    /// one batch resets it and calls callback. Example: 7 missing gives batches of 3, 3 and 1, and
    /// confirmations leave 4, then 1, then 0 with callback.
    /// </summary>
    private void CheckCompletenessOfBenefits(Action callback, Action<Exception> errorCallback)
    {
        var cyclists = PlayerInventory.Instance.GetOwnedCyclists();
        if (cyclistsBenefits.Count != cyclists.Count)
        {
            correctingTrainingsRequestCounter = 0;
            for (int i = 0; i < cyclists.Count; i++)
            {
                if (!cyclistsBenefits.ContainsKey(cyclists[i].CyclistId))
                {
                    correctingTrainingsRequestCounter++;
                }
            }
            var properties = new Dictionary<string, object>();

            // The batch size is three, or fewer when fewer are missing; the last-index check below
            // still flushes a short remainder.
            int relationsAtATime = Mathf.Min(correctingTrainingsRequestCounter, 3);

            for (int i = 0; i < cyclists.Count; i++)
            {
                if (!cyclistsBenefits.ContainsKey(cyclists[i].CyclistId))
                {
                    int leagueIndex = Convert.ToInt32(cyclists[i].playliveItem.Properties["league"]) - 1;
                    // Missing cyclists start at the first row of their league, with the league
                    // read from the item's 1-based league property.
                    Item staticData = TrainingStaticDataList[leagueIndex][0].Item;

                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data.Add(TRAIN_RELATION_CURRENT_ITEM_NAME , staticData.Label);
                    data.Add(TRAIN_RELATION_TARGET_ITEM_NAME , staticData.Label);
                    data.Add(TRAIN_RELATION_START_DATE_NAME, ServerTime.Now.Ticks.ToString());
                    // Id and level are stored as strings here; readers convert them with
                    // Convert.ToInt32, which accepts either form.
                    data.Add(TRAIN_RELATION_CYCLIST_ID_NAME, cyclists[i].CyclistId.ToString());
                    data.Add(TRAIN_RELATION_TARGET_LEVEL_NAME, "1" );

                    properties.Add(CYCLIST_TRAINING_PREFIX + cyclists[i].CyclistId, data);
                    // Stats come straight from the level 1 item's properties.
                    var benefits = new TrainingBenefits(cyclists[i].CyclistId.ToString(), 1, staticData.Properties);
                    cyclistsBenefits.Add(cyclists[i].CyclistId, benefits);
                }

                if (properties.Count > 0)
                {
                    // Flushes when the batch is full or when the last cyclist is reached,
                    // whichever comes first.
                    if (properties.Count >= relationsAtATime || i == cyclists.Count - 1)
                    {
                        SendRelationUpdate(new Dictionary<string, object>(properties), () =>
                        {
                            // The batch that brings the remaining count within one batch size is
                            // the one that finishes, whatever order confirmations arrive in. A
                            // failed batch goes to errorCallback and never reaches callback.
                            if (correctingTrainingsRequestCounter <= relationsAtATime)
                            {
                                correctingTrainingsRequestCounter = 0;
                                if (callback != null)
                                {
                                    callback();
                                }
                            }
                            else
                            {
                                correctingTrainingsRequestCounter -= relationsAtATime;
                            }
                            
                        }, errorCallback);
                        // The batch is sent as a copy, so clearing the dictionary right after the
                        // send call leaves the request's properties intact.
                        properties.Clear();
                    }
                }
            }

            // Example: when the counts differ only because benefits hold ids of cyclists not
            // owned, nothing is missing and nothing is sent, so the counter is zero and callback
            // runs here.
            if (correctingTrainingsRequestCounter <= 0 && callback != null)
            {
                callback();
            }
        }
        else if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Rebuilds benefits from the cached relation. Each dictionary-valued entry gives its cyclist
    /// id and, from the current item label, the finished level and that row's item stats. Entries
    /// whose current label is the string null are skipped, leaving that cyclist without a level
    /// here. A later entry for the same id overwrites an earlier one.
    /// </summary>
    private void OnGetTrainingBenefits()
    {
        var data = relationElementReference.Properties.GetEnumerator();
        cyclistsBenefits.Clear();

        while (data.MoveNext())
        {
            var relationData = data.Current.Value as Dictionary<string, object>;
            if (relationData != null)
            {
                int cyclistId = Convert.ToInt32(relationData[TRAIN_RELATION_CYCLIST_ID_NAME]);
                int targetLevel = Convert.ToInt32(relationData[TRAIN_RELATION_TARGET_LEVEL_NAME]);

                var currentItemName = relationData[TRAIN_RELATION_CURRENT_ITEM_NAME].ToString();
                if (currentItemName != "null") //newly unlocked cyclist
                {
                    // label is like: C_TrainConfig_01_1
                    var trainConfig = currentItemName.Replace("C_TrainConfig", string.Empty).Split('_');
                    int leagueIndex = Convert.ToInt32(trainConfig[2]) - 1;
                    // Level stays 1-based as the card level and is lowered by one only for the row
                    // index. Example: C_TrainConfig_03_2 gives card level 3 from row [1][2].
                    int trainLevel = Convert.ToInt32(trainConfig[1]);
                    Item currentItem = TrainingStaticDataList[leagueIndex][trainLevel-1].Item;

                    TrainingBenefits newTrainigData = new TrainingBenefits(cyclistId.ToString(), trainLevel, currentItem.Properties);

                    if (this.cyclistsBenefits.ContainsKey(cyclistId))
                    {
                        this.cyclistsBenefits[cyclistId] = newTrainigData;
                    }
                    else
                    {
                        this.cyclistsBenefits.Add(cyclistId, newTrainigData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the league-by-level table from the catalogue items. Items arrive in any order, so the
    /// outer list grows to fit each league index and each inner list is sorted by level afterwards.
    /// Index equals level minus one only when a league's levels run from 1 without gaps. Each row
    /// takes its duration and prices from the item's first upgrade price.
    /// </summary>
    private void OnLoadTrainingStaticData(IList<Item> elements, Action callback)
    {
        TrainingStaticDataList.Clear();

        // iterate through all available trainings
        foreach (Item item in elements)
        {
            // label is like: C_TrainConfig_01_1
            var trainConfig = item.Label.Replace("C_TrainConfig", string.Empty).Split('_');
            var itemData = item.Properties;

            int leagueIndex = Convert.ToInt32(trainConfig[2]) - 1;

            int level = Convert.ToInt32(trainConfig[1]);

            var trainingLevelData = new TrainingStaticData(new TrainingBenefits(null, level, itemData), item);

            trainingLevelData.TrainingLevel = level;
            trainingLevelData.DurationInSeconds = item.Content.UpgradePrices[0].DurationSeconds;
            trainingLevelData.SoftCurrencyPrice = item.Content.UpgradePrices[0].Price[kVirtualCurrency.C_SOFT];
            trainingLevelData.TrainingPrice = item.Content.UpgradePrices[0].Price;
            trainingLevelData.SpeedUpFullHardCurrencyPrice = item.Content.UpgradePrices[0].BaseSpeedupPrice[kVirtualCurrency.C_HARD];
            trainingLevelData.SpeedupPrice = item.Content.UpgradePrices[0].BaseSpeedupPrice;

            // Adds empty lists for any leagues not yet seen; for example, league 3 arriving first
            // creates slots 0 to 2.
            while (leagueIndex >= TrainingStaticDataList.Count)
            {
                TrainingStaticDataList.Add(new List<TrainingStaticData>());
            }

            TrainingStaticDataList[leagueIndex].Add(trainingLevelData);
        }

        // sort list
        foreach (List<TrainingStaticData> trainings in TrainingStaticDataList)
        {
            trainings.Sort((x, y) => { return x.TrainingLevel.CompareTo(y.TrainingLevel); });
        }

        // These lists are recreated on every load, and each gets one value per league, taken from
        // that league's last sorted row.
        MaxFlatTrainingEffect = new List<float>();
        MaxMountainTrainingEffect = new List<float>();
        MaxCooperationTrainingEffect = new List<float>();
        MaxDeterminationTrainingEffect = new List<float>();
        MaxFinishingTrainingEffect = new List<float>();

        for (int i = 0; i < TrainingStaticDataList.Count; i++)
        {
            int maxLevelIndex = TrainingStaticDataList[i].Count - 1;
            MaxFlatTrainingEffect.Add(TrainingStaticDataList[i][maxLevelIndex].Benefits.FlatBenefit);
            MaxMountainTrainingEffect.Add(TrainingStaticDataList[i][maxLevelIndex].Benefits.MountainBenefit);
            MaxCooperationTrainingEffect.Add(TrainingStaticDataList[i][maxLevelIndex].Benefits.CooperationBenefit);
            MaxDeterminationTrainingEffect.Add(TrainingStaticDataList[i][maxLevelIndex].Benefits.DeterminationBenefit);
            MaxFinishingTrainingEffect.Add(TrainingStaticDataList[i][maxLevelIndex].Benefits.FinishingBenefit);
        }

        if (callback != null)
        {
            callback();
        }
    }

    private void OnLoadTrainingStaticDataFail(Exception obj)
    {
        Debug.LogError("[OnLoadTrainingStaticDataFail]: " + obj.Message);
    }

    /// <summary>
    /// Reads the SpeedupFactors setting, where each of factor_a, factor_b and factor_c overrides
    /// its own default. Missing settings keep all defaults. The same three factors go to both
    /// TrainingState and BikeUpgradeData.
    /// </summary>
    private void SetTrainingSettings(IList<Setting> settings)
    {
        float factorA = 0.0443f;
        float factorB = 0.7558f;
        float factorC = 1f;
        if (settings != null)
        {
            foreach (Setting singleSetting in settings)
            {
                if (singleSetting.Label == "SpeedupFactors")
                {
                    var dictionary = (singleSetting.Content.Data as Dictionary<string, object>);
                    foreach (var keyValuePair in dictionary)
                    {
                        if (keyValuePair.Key == "factor_a")
                        {
                            factorA = Convert.ToSingle(keyValuePair.Value);
                        }
                        if (keyValuePair.Key == "factor_b")
                        {
                            factorB = Convert.ToSingle(keyValuePair.Value);
                        }
                        if (keyValuePair.Key == "factor_c")
                        {
                            factorC = Convert.ToSingle(keyValuePair.Value);
                        }
                    }
                }
            }
        }
        TrainingState.SetSpeedUpFactors(factorA, factorB, factorC);
        BikeUpgradeData.SpeedUpFactorA = factorA;
        BikeUpgradeData.SpeedUpFactorB = factorB;
        BikeUpgradeData.SpeedUpFactorC = factorC;
    }

    /// <summary>
    /// Counts listed trainings whose remaining time has reached zero or less.
    /// </summary>
    public int HowManyRidersFinishedTrainingAndAwaitingClaim()
    {
        return trainings.Count(tr => tr.RemainingTimeInSeconds <= 0);
    }

    /// <summary>
    /// Includes the local tutorial entry when one is present.
    /// </summary>
    public int HowManyRidersUpgrading()
    {
        return trainings.Count;
    }

    /// <summary>
    /// For the six listed leagues, returns true only when the stored card level equals the league's
    /// row count, so a cyclist without an entry is not at max. Any other league value counts as
    /// maxed.
    /// </summary>
    public bool DoesCyclistHaveMaxLevel(int cyclistId, LeagueCategory league)
    {
        if (league == LeagueCategory.BRONZE
        || league == LeagueCategory.SILVER
        || league == LeagueCategory.GOLD
        || league == LeagueCategory.PLATINUM
        || league == LeagueCategory.DIAMOND
        || league == LeagueCategory.MASTER)
        {
            return cyclistsBenefits.ContainsKey(cyclistId) && cyclistsBenefits[cyclistId].CardLevel == TrainingStaticDataList[(int)league - 1].Count;
        }
        return true;
    }

    /// <summary>
    /// Returns the row count of the league's table; a league value outside the six listed gives 1.
    /// </summary>
    public int MaxLevelOfTrainingForLeague(LeagueCategory league)
    {
        if (league == LeagueCategory.BRONZE
        || league == LeagueCategory.SILVER
        || league == LeagueCategory.GOLD
        || league == LeagueCategory.PLATINUM
        || league == LeagueCategory.DIAMOND
        || league == LeagueCategory.MASTER)
        {
            return TrainingStaticDataList[(int)league - 1].Count;
        }
        return 1;
    }
    /// <summary>
    /// Adds or removes the slot and cyclist id in the busy lists through the singleton instance.
    /// Adding skips entries already present, and removing an absent entry does nothing. Callers
    /// pass slot -1 when they have no slot, so that value gets marked busy too.
    /// </summary>
    public void SaveBusySlotAndCyclist(int slot, int cyclistId, bool busy = true)
    {
        if (busy)
        {
            if (!Singleton<TrainingManager>.Instance.SlotsWithOngoingRequests.Contains(slot))
            {
                Singleton<TrainingManager>.Instance.SlotsWithOngoingRequests.Add(slot);
            }
            if (!Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Contains(cyclistId))
            {
                Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Add(cyclistId);
            }
        }
        else
        {
            if (Singleton<TrainingManager>.Instance.SlotsWithOngoingRequests.Contains(slot))
            {
                Singleton<TrainingManager>.Instance.SlotsWithOngoingRequests.Remove(slot);
            }
            if (Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Contains(cyclistId))
            {
                Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Remove(cyclistId);
            }
        }
    }

    public int FindHighestTrainingLevel()
    {
        // Starting at 1 means an empty dictionary gives 1.
        int highestLevel = 1;
        foreach (var benefit in cyclistsBenefits)
        {
            int cyclistLevel = benefit.Value.CardLevel;
            if (cyclistLevel > highestLevel)
            {
                highestLevel = cyclistLevel;
            }
        }

        return highestLevel;
    }

    /// <summary>
    /// Counts cyclists of the league in the static catalogue, owned or not, whose stored card level
    /// reaches the target. Cyclists without a stored entry are not counted.
    /// </summary>
    public int FindAmountOfCyclistsWithTrainingLevel(LeagueCategory league, int targetTraining)
    {
        int amount = 0;
        var cyclists = GameDataManager.Instance.CyclistsStaticDataList.FindAll(c => c.LeagueLevel == league);
        if (cyclists != null)
        {
            for (int i = 0; i < cyclists.Count; i++)
            {
                var benefit = cyclistsBenefits.ContainsKey(cyclists[i].CyclistId) ? cyclistsBenefits[cyclists[i].CyclistId] : null;
                if (benefit != null && benefit.CardLevel >= targetTraining)
                {
                    amount++;
                }
            }
        }
        return amount;
    }
    #endregion
}
