#if UNITY_PURCHASING
using UnityEngine.Purchasing;
#endif

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Selrolor.Playlive.Entities;
using Selrolor.TdF;

namespace TdF.Player
{
    public class PlayerProfile : Singleton<PlayerProfile>
    {
        public Action<int> OnLeagueScoreSet = (a) => { };
        public Action<int> OnLeagueScoreAdded = (a) => { };

        private const string UPGRADE_ACTIONS_SAVE_TAG = "UpgradesActions";
        private const string UPGRADE_STAFF_SAVE_TAG = "UpgradesStaff";
        private const string UPGRADE_WEATHER_SAVE_TAG = "UpgradesWeather";
        private const string PLAYER_BEHAVIOUR_SAVE_TAG = "PlayerBehaviour";
        private const string DAILY_REWARD_SAVE_TAG = "DailyRewardSave";
        private const string RATE_APP_SAVE_TAG = "RateApp";

        private const string PLAYER_STATE_SAVE_TAG = "PlayerStateData";
        private const string PLAYER_DAILY_TASKS_STATE_SAVE_TAG = "DailyTasks";
        private const string MULTIPLAYER_STATE_SAVE_TAG = "MultiplayerStateData";
        private const string TUTORIAL_STATE_SAVE_TAG = "TutorialData";

        public const string CLAN_STATE_SAVE_TAG = "ClanData";
        public const string CLAN_EVENT_STATE_SAVE_TAG = "ClanEventData";
        public const string CLAN_EVENT_PLAYER_STATE_SAVE_TAG = "ClanEventDataPlayer";
        private const string PROMOTION_HISTORY_STATE_SAVE_TAG = "PromoHistoryData";
        private const string PURCHASE_HISTORY_STATE_SAVE_TAG = "IAPHistoryData";
        private const string PRE_PURCHASE_HISTORY_STATE_SAVE_TAG = "PreIAPPromoData";

        private Profile playerProfile = null;
        private Profile playerProfileForUpdate = null;

        public PlayerStateData PlayerStateData;
        public Selrolor.TdF.PlayerDailyTasks PlayerDailyTasks;
        public MultiplayerStateData MultiplayerStateData;
        public Tutorial.TutorialStateData TutorialState;
        public Selrolor.TdF.PromotionHistory PromotionHistory;
        public Selrolor.TdF.PrePurchaseHistory PrePurchaseHistory;
        public Selrolor.TdF.PurchaseHistory PurchaseHistory;

        public Action<int, ItemsCollection, Action, int> LevelUpCallback;
        public Action SpecialRewardCallback;

        public bool ShowSeasonEndPopup = false;

        private bool playerProfileUpdateNeeded = false;

        public string UniqueTeamName
        {
            get
            {
                return GetPropertyAsString("UniqueTeamName");
            }

            private set
            {
                SetProperty("UniqueTeamName", value);
            }
        }

        private float profileUpdateTimer = 5f;
        private Queue<string> lastPlayerSteps = new Queue<string>();

        private PlayerProgress playerProgress;
        public PlayerProgress PlayerProgress 
        {
            get 
            {
                if (playerProfile == null)
                {
                    Debug.LogError("[PlayerProfile] PlayerProgress. Profile not loaded, getting invalid progress.");
                }

                if (playerProgress == null)
                {
                    playerProgress = new PlayerProgress();
                }

                return playerProgress;
            }
        }

        #region ClanData

        public ClanGoalHistory ClanGoalHistory;
        public ClanEventHistoryData ClanEventHistory;
        public ClanEventDataPlayer CurrentClanEventPlayerData;

        #endregion

        #region PlayerSessionLengthData

        public const int AMOUNT_OF_SESSIONS_PLAYTIME_IS_COUNTED = 20;
        private bool countPreviousSessionPlayTime = false;

        #endregion
        
        private void Update()
        {
            CheckIfPlayerProfileShouldBeUpdated();
        }
        
        #region Profile

        public void LoadPlayerProfile(Action onSuccess, Action<Exception> onFail)
        {
            Singleton<PlayliveManager>.Instance.GetProfile((profile) =>
            {
                OnGetProfile(profile, onSuccess, onFail);

            }, (ex) =>
            {
                OnGetProfileFail(ex, onFail);
            });
        }

        public Profile GetProfile()
        {
            if (playerProfile == null)
            {
                Debug.LogError("[PlayerProfile] GetProfile(). Profile not loaded, returning null");
            }

            return playerProfile;
        }

        public void UpdateProfile(Action callback = null, Action errorCallback = null)
        {
            if (callback != null)
            {
                playerProfileUpdateNeeded = false;

                if (string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName) || playerProfileForUpdate.Properties.Count > 0)
                {
                    SetPreviousSessionPlayTime();
                    Singleton<PlayliveManager>.Instance.UpdateProfile(playerProfileForUpdate, () =>
                    {
                        profileUpdateTimer = 10;
                        if (callback != null)
                        {
                            callback();
                        }
                    }, (ex) =>
                    {
                        OnUpdateProfileFail(ex, errorCallback);
                    });

                    ClearPlayerProfileForUpdate();
                }
                else
                {
                    profileUpdateTimer = 10;
                    if (callback != null)
                    {
                        callback();
                    }
                }
            }
            else
            {
                playerProfileUpdateNeeded = true;
            }
        }

        private void ClearPlayerProfileForUpdate()
        {
            playerProfileForUpdate = new Profile();
            playerProfileForUpdate.Id = playerProfile.Id;

            if (string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName))
            {
                playerProfileForUpdate.Name = playerProfile.Name;
            }

            playerProfileForUpdate.Properties = new Dictionary<string, object>();
        }

        private void CheckIfPlayerProfileShouldBeUpdated()
        {
            if (playerProfileUpdateNeeded && profileUpdateTimer > 0)
            {
                profileUpdateTimer -= Time.unscaledDeltaTime;
                if (profileUpdateTimer <= 0)
                {
                    playerProfileUpdateNeeded = false;
                    UpdateProfile(() => { profileUpdateTimer = 10; }, null);
                }
            }
        }

        public string GetDefaultTeamName()
        {
            return (Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_NAME_PREFIX") + Singleton<PlayerProfile>.Instance.GetProfile().Id.Substring(8)).ToUpper();
        }

        public void SetUniqueTeamName(bool withUniqueCheck, string name, Action<bool> callback)
        {
            if (withUniqueCheck)
            {
                if (string.IsNullOrEmpty(name))
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                    return;
                }

                if (name == UniqueTeamName)
                {
                    if (callback != null)
                    {
                        callback(true);
                    }
                    return;
                }

                Singleton<PlayliveManager>.Instance.IsProfileTeamNameUnique(name, (isUnique) =>
                {
                    if (isUnique)
                    {
                        if (!string.IsNullOrEmpty(UniqueTeamName))
                        {
                            SetNameChanged();
                        }

                        UniqueTeamName = name;
                        playerProfile.Name = name;
                        playerProfileForUpdate.Name = name;
                        UpdateProfile(() => 
                        {
                            if (callback != null)
                            {
                                callback(isUnique);
                            }
                        }, null);
                    }
                    else if (callback != null)
                    {
                        callback(isUnique);
                    }
                }, null);
            }
            else
            {
                if (!string.IsNullOrEmpty(UniqueTeamName))
                {
                    SetNameChanged();
                }

                SetTeamName(name, callback);
            }
        }

        private void SetTeamName(string name, Action<bool> callback)
        {
            UniqueTeamName = name;
            playerProfile.Name = name;
            playerProfileForUpdate.Name = name;
            UpdateProfile(() =>
            {
                if (callback != null)
                {
                    callback(true);
                }
            }, null);
        }
        #endregion
        #region AutoSave

        IEnumerator AutoSaveCoroutine()
        {
            while (playerProfile != null && playerProfileForUpdate != null)
            {
                if (GameDataManager.Instance.CareerStateData != null)
                {
                    GameDataManager.Instance.CareerStateData.SaveProgressIfNeeded();
                }

				if (this.PlayerStateData != null && this.PlayerStateData.ShouldBeSaved)
				{
					SavePlayerStateData(null, true, null);
				}

				if (TutorialState != null && TutorialState.ShouldBeSaved)
				{
					SaveTutorialStateData(null, true);
				}

				yield return new WaitForSeconds(5f);
			}
		}
		#endregion

		#region Events
        private void OnGetProfile(Profile profile, Action onSuccess, Action<Exception> onFail)
        {
            if (profile != null)
            {
                playerProfile = profile;

				ClearPlayerProfileForUpdate();

                StopCoroutine("AutoSaveCoroutine");
                StartCoroutine(AutoSaveCoroutine());
                PlayerProgress.RefreshProfile();
                SetPlayerFlag();

                if (onSuccess != null)
                {
                    onSuccess();
                }

                LoadLastSteps();

                if (string.IsNullOrEmpty(UniqueTeamName))
                {
                    SetTeamName(GetDefaultTeamName(), null);
                }
            }
            else
            {
                if (onFail != null)
                {
                    onFail(new Exception("This player has to many profiles!"));
                }
            }
        }

        private void OnGetProfileFail(Exception ex, Action<Exception> onFail)
        {
            Debug.LogError("[PlayerProfile] OnGetProfileFail. ex:" + ex.Message);
            if (onFail != null)
            {
                onFail(ex);
            }
        }

        private void OnProfileUpdated()
        {
        }

        private void OnUpdateProfileFail(Exception ex, Action errorCallback)
        {
            Debug.LogError("[PlayerProfile] OnUpdateProfileFail. ex:" + ex.Message);
            if (errorCallback != null)
            {
                errorCallback();
            }
        }

        #endregion
        #region Profile Properties

        public int GetTutorialStep()
        {
            int oldTagValue = GetPropertyAsInt("TUTORIAL_STEP", 1);

            if (oldTagValue > 1)
            {
                // means that we are in the new version of the game, but current player didn't finish tutorial
                int newTagValue = GetPropertyAsInt("TUTORIAL_STEP_VER2", 1);

                if (newTagValue == 1)
                {
                    // this player didn't have the new tag, so it has to be set, based on current game progress

                    if (Singleton<PlayerInventory>.Instance.GetOwnedCyclists().Count > 5)
                    {
                        SetProperty("TUTORIAL_STEP_VER2", 10);
                        UpdateProfile(() => { }, null);

                        return 500;
                    }
                }
            }

            return GetPropertyAsInt("TUTORIAL_STEP_VER2", 1);
        }

        public void SetTutorialStep(int step, bool update = false)
        {
            if (GetTutorialStep() != step)
            {
                SetProperty("TUTORIAL_STEP_VER2", step);
                if (update)
                {
                    UpdateProfile(() => {  }, null);
                }
            }
        }

        public bool ShouldTutorialGlowingBeShown()
        {
            return (GetPropertyAsInt("TutorialGlow", 0) == 0);
        }

        public void DisableTutorialGlowing()
        {
            SetProperty("TutorialGlow", 1);
            UpdateProfile(null, null);
        }

        public void SetBoostersUsedCount()
        {
            int count = GetBoostersUsedCount(false) + 1;
            SetProperty("BoostsUY", count);
            UpdateProfile(null, null);

            Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.BOOSTER_USED_1_TIME);
            if (count % 5 == 0)
            {
                Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.BOOSTER_USED_5_TIMES);
            }
            if (count % 10 == 0)
            {
                Singleton<SocialManager>.Instance.ReportAchievement(ChallengeType.BOOSTER_USED_10_TIMES);
            }
        }

        public int GetBoostersUsedCount(bool reset = true)
        {
            int count = GetPropertyAsInt("BoostsUY", 0);
            if (reset)
            {
                SetProperty("BoostsUY", 0);
                UpdateProfile(null, null);
            }
            return count;
        }

        public void SetDailyTasksFinishedCount()
        {
            int count = GetDailyTasksFinishedCount(false);
            SetProperty("DTFin", count + 1);
            UpdateProfile(null, null);
        }

        public int GetDailyTasksFinishedCount(bool reset = true)
        {
            int count = GetPropertyAsInt("DTFin", 0);
            if (reset)
            {
                SetProperty("DTFin", 0);
                UpdateProfile(null, null);
            }
            return count;
        }

        public Selrolor.TdF.BoosterType GetSelectedBooster(int index)
        {
            if (index == 1 || index == 2)
            {
                return (Selrolor.TdF.BoosterType)GetPropertyAsInt("SelBoost_" + index, 0);
            }

            return Selrolor.TdF.BoosterType.NONE;
        }

        public void SetSelectedBooster(int index, Selrolor.TdF.BoosterType booster)
        {
            SetProperty("SelBoost_" + index, (int)booster);
            UpdateProfile(null, null);
        }

        public int GetSeasonCurrentCompetitionId()
        {
            return GetPropertyAsInt("SeasonCurreCompId", Globals.FIRST_COMPETITION_ID);
        }

        public void SetSeasonCurrentCompetitionId(int competitionId)
        {
            SetProperty("SeasonCurreCompId", competitionId);
            UpdateProfile(null, null);
        }

        public int GetSeasonNumber()
        {
            return GetPropertyAsInt("SeasonNumber", 1);
        }

        public void SetSeasonNumber(int number)
        {
            SetProperty("SeasonNumber", number);
            UpdateProfile(null, null);
        }

        public string GetBikePartRequest()
        {
            return GetPropertyAsString("BikePartRequest");
        }

        public void SetBikePartRequest(string json)
        {
            SetProperty("BikePartRequest", json);
            UpdateProfile(() => { }, null);
        }

        public void SetPlayerIsInClan(bool inClan)
        {
            SetProperty("InClan", inClan);
            UpdateProfile(() => { }, null);
        }

        public bool IsPlayerInClan()
        {
            return GetPropertyAsBool("InClan");
        }

        public int GetClubMarketMaxBikePartLevel(BikePartType type)
        {
            return GetPropertyAsInt("BM_" + type, 3);
        }

        public void SetClubMarketMaxBikePartLevel(BikePartType type, int level)
        {
            int oldLevel = GetClubMarketMaxBikePartLevel(type);
            if (oldLevel < level)
            {
                SetProperty("BM_" + type, level);
                UpdateProfile(null, null);
            }
        }

        public void SetBikePartDonations(string json, int count, bool sendAlsoNull = false)
        {
            if (json != null || sendAlsoNull)
            {
                if (count == 0)
                    SetProperty("BikePartDonation", json);
                else if (count == 1)
                    SetProperty("BikePartDonation1", json);
                else if (count == 2)
                    SetProperty("BikePartDonation2", json);
                else if (count == 3)
                    SetProperty("BikePartDonation3", json);
                else if (count == 4)
                    SetProperty("BikePartDonation4", json);
                else if (count == 5)
                    SetProperty("BikePartDonation5", json);
                else
                    Debug.LogError("PlayerProfile::SetBikePartDonations - count wrong: " + count);

                UpdateProfile(() => { }, null);
            }
        }

        public string GetBikePartDonations(int count)
        {
            if (count == 0)
                return GetPropertyAsString("BikePartDonation");
            else if (count == 1)
                return GetPropertyAsString("BikePartDonation1");
            else if (count == 2)
                return GetPropertyAsString("BikePartDonation2");
            else if (count == 3)
                return GetPropertyAsString("BikePartDonation3");
            else if (count == 4)
                return GetPropertyAsString("BikePartDonation4");
            else if (count == 5)
                return GetPropertyAsString("BikePartDonation5");

            Debug.LogError("PlayerProfile::GetBikePartDonations - count wrong: " + count);

            return null;
        }

        public void SetLastWoFPromotionDate(DateTime promotionEnd)
        {
            SetProperty("WoFPromotionEndTime", Helpers.DateTimeToString(promotionEnd));
            UpdateProfile(null, null);
        }

        public DateTime GetDateOfLastWoFTokenUsed()
        {
            DateTime lastCheck = new DateTime(2000, 1, 1);
            string lastCheckTimeSt = GetPropertyAsString("WoFLastToken");
            if (lastCheckTimeSt != null)
            {
                lastCheck = Helpers.StringToDateTime(lastCheckTimeSt);
            }

            return lastCheck;
        }

        public void SetDateOfLastWoFTokenUsed()
        {
            SetProperty("WoFLastToken", Helpers.DateTimeToString(ServerTime.Now));
            UpdateProfile(null, null);
        }

        public string GetNationality()
        {
            return GetPropertyAsString("Nationality");
        }

        public void SetNationality(string nationality)
        {
            SetProperty("Nationality", nationality);
            if (!global::TutorialController.IsMandatoryTutorialInProgress())
            {
                UpdateProfile(null, null);
            }
        }

        public JerseyStaticData GetJersey()
        {
            int jerseyId = GetPropertyAsInt("Jersey", -1);

            if (jerseyId < 0)
            {
                jerseyId = Globals.PLAYER_DEFAULT_JERSEY_ID;
                SetJerseyInternal(jerseyId);
            }

            return GameDataManager.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == jerseyId);
        }

        public void SetJersey(JerseyStaticData jersey)
        {
            SetJerseyInternal(jersey.JerseyDataId);
        }

        private void SetJerseyInternal(int jerseyDataId)
        {
            SetProperty("Jersey", jerseyDataId);
            UpdateProfile(null, null);
        }

        public List<int> GetBoughtJerseysIds()
        {
            string boughtJerseyIdsString = GetPropertyAsString("BoughtJerseysIds");
            List<int> boughtJerseysIds = new List<int>();

            if (boughtJerseyIdsString != null && boughtJerseyIdsString.Length > 0)
            {
                string[] boughtJerseyIdsArray = boughtJerseyIdsString.Split(',');
                for (int i = 0; i < boughtJerseyIdsArray.Length; i++)
                    boughtJerseysIds.Add(int.Parse(boughtJerseyIdsArray[i]));
            }

            return boughtJerseysIds;
        }

        public void SetBoughtJerseysIds(List<int> boughtJerseysIds, bool save = true)
        {
            string boughtJerseysIdsString = string.Empty;
            for (int i = 0; i < boughtJerseysIds.Count; i++)
            {
                boughtJerseysIdsString += boughtJerseysIds[i].ToString();

                if (i < boughtJerseysIds.Count - 1)
                    boughtJerseysIdsString += ",";
            }

            SetProperty("BoughtJerseysIds", boughtJerseysIdsString);

            if (save)
                UpdateProfile(() => { }, null);
        }

        public bool WasSurveyFilled(int id)
        {
            return GetPropertyAsInt("SurveyFilled_" + id, 0) == 1;
        }

        public void SetSurveyFilled(int id)
        {
            SetProperty("SurveyFilled_" + id, 1);
            UpdateProfile(null, null);
        }

        public bool ShouldShowStaminaOfferForAds()
        {
            return GetPropertyAsInt("StamOff", 1) == 1;
        }

        public void SetShowStaminaOfferForAds(bool toShow)
        {
            SetProperty("StamOff", toShow ? 1 : 0);
            UpdateProfile(null, null);
        }

        public void UpdateLastStaminaOfferTime()
        {
            SetProperty("StamOffTime", Helpers.DateTimeToString(ServerTime.Now));
            UpdateProfile(null, null);
        }

        public DateTime GetLastStaminaOfferTime()
        {
            DateTime lastCheck = new DateTime(2000, 1, 1);
            string lastCheckTimeSt = GetPropertyAsString("StamOffTime");
            if (lastCheckTimeSt != null)
            {
                lastCheck = Helpers.StringToDateTime(lastCheckTimeSt);
            }
            return lastCheck;
        }
        
        public bool WasDelayedPackReceived()
        {
            return true;
        }

        public void SetDelayedPackReceived()
        {
            SetProperty("IsDelayedPackTaken", true);
            UpdateProfile(null, null);
        }

        public void SetSurveyRewardsGiven(int id)
        {
            SetProperty("SurveyRewardsGiven_" + id, 1);
            UpdateProfile(null, null);
        }

        public int GetLastShownInfoIdAboutNewPackEvent(bool onlyStartedEvents)
        {
            if (onlyStartedEvents)
            {
                return GetPropertyAsInt("PackEventInfoStarted", 0);
            }
            else
            {
                return GetPropertyAsInt("PackEventInfoSoon", 0);
            }
        }

        public int GetLastShownInfoIdAboutNewPackEventCounter()
        {
            return GetPropertyAsInt("PackEventInfoSoonCounter", 0);
        }

        public void SetLastShownInfoIdAboutNewPackEvent(bool onlyStartedEvents, int eventId)
        {
            if (onlyStartedEvents)
            {
                SetProperty("PackEventInfoStarted", eventId);
            }
            else
            {
                int oldSoonEvent = GetPropertyAsInt("PackEventInfoSoon", 0);
                int counter = oldSoonEvent == eventId ? GetPropertyAsInt("PackEventInfoSoonCounter", 0) : 0;
                SetProperty("PackEventInfoSoonCounter", counter + 1);
                SetProperty("PackEventInfoSoon", eventId);
            }

            UpdateProfile(null, null);
        }

        public string GetFirstLoginTime()
        {
            return GetPropertyAsString("FirstLoginTime");
        }

        public void SetFirstLoginTime(string ticks)
        {
            SetProperty("FirstLoginTime", ticks);
            UpdateProfile(null, null);
        }

        public int GetActiveDaysOfPlaying()
        {
            return GetPropertyAsInt("ActiveDays", 0);
        }

        public void SetActiveDaysOfPlaying(int number, bool update = true)
        {
            SetProperty("ActiveDays", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetDefaultStagesSinceAd()
        {
            return GetPropertyAsInt("DefaultStagesSinceAd", 0);
        }

        public void SetDefaultStagesSinceAd(int number, bool update = true)
        {
            SetProperty("DefaultStagesSinceAd", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetShortStagesSinceAd()
        {
            return GetPropertyAsInt("ShortStagesSinceAd", 0);
        }

        public void SetShortStagesSinceAd(int number, bool update = true)
        {
            SetProperty("ShortStagesSinceAd", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetGameplaysSinceLastReward()
        {
            return GetPropertyAsInt("GameplaysSinceLastReward", 0);
        }

        public void SetGameplaysSinceLastReward(int number, bool update = true)
        {
            SetProperty("GameplaysSinceLastReward", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetGameplaysSinceLastRefill()
        {
            return GetPropertyAsInt("GameplaysSinceLastRefill", 0);
        }

        public void SetGameplaysSinceLastRefill(int number, bool update = true)
        {
            SetProperty("GameplaysSinceLastRefill", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetGameplaysSinceLastSpeedup()
        {
            return GetPropertyAsInt("GameplaysSinceLastSpeedup", 0);
        }

        public void SetGameplaysSinceLastSpeedup(int number, bool update = true)
        {
            SetProperty("GameplaysSinceLastSpeedup", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public string GetLastTimeOfDailyAdsAnalytics()
        {
            return GetPropertyAsString("LastAnalyticsAdsSentTime");
        }

        public void SetLastTimeOfDailyAdsAnalytics(string ticks, bool update = true)
        {
            SetProperty("LastAnalyticsAdsSentTime", ticks);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public void SetAmountOfMandatoryAdsWatched()
        {
            SetProperty("ManAdsCount", GetAmountOfMandatoryAdsWatched(false) + 1);
            UpdateProfile(null, null);
        }

        public int GetAmountOfMandatoryAdsWatched(bool reset = false)
        {
            int count = GetPropertyAsInt("ManAdsCount", 0);
            if (reset)
            {
                SetProperty("ManAdsCount", 0);
                UpdateProfile(null, null);
            }
            return count;
        }

        public void SetAmountOfAdsWatched()
        {
            SetProperty("AdsCount", GetAmountOfAdsWatched(false) + 1);
            UpdateProfile(null, null);
        }

        public int GetAmountOfAdsWatched(bool reset = false)
        {
            int count = GetPropertyAsInt("AdsCount", 0);
            if (reset)
            {
                SetProperty("AdsCount", 0);
                UpdateProfile(null, null);
            }
            return count;
        }

        public int GetIncreaseRewardAdsDisplayed()
        {
            return GetPropertyAsInt("IncRewardAdsDisplayed", 0);
        }

        public void SetIncreaseRewardAdsDisplayed(int number, bool update = true)
        {
            SetProperty("IncRewardAdsDisplayed", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetIncreaseRewardAdsWatched(string type)
        {
            return GetPropertyAsInt("IncRewardAdsWatched" + type, 0);
        }

        public void SetIncreaseRewardAdsWatched(int number, string type, bool update = true)
        {
            SetProperty("IncRewardAdsWatched" + type, number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetStaminaRefillAdsDisplayed()
        {
            return GetPropertyAsInt("StaminaRefillAdsDisplayed", 0);
        }

        public void SetStaminaRefillAdsDisplayed(int number, bool update = true)
        {
            SetProperty("StaminaRefillAdsDisplayed", number);
            SetProperty("StaminaRefillAdsDisplayedDate", Helpers.DateTimeToString(ServerTime.Now));
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public DateTime GetStaminaRefillAdsDisplayedDate()
        {
            DateTime lastCheck = new DateTime(2000, 1, 1);
            string lastCheckTimeSt = GetPropertyAsString("StaminaRefillAdsDisplayedDate");
            if (lastCheckTimeSt != null)
            {
                lastCheck = Helpers.StringToDateTime(lastCheckTimeSt);
            }
            return lastCheck;
        }
        #region BIKE_ANALYTICS_HELPER

        public string GetLastTimeOfDailyBikeAnalytics()
        {
            return GetPropertyAsString("LastAnalyticsBikeSentTime");
        }

        public void SetLastTimeOfDailyBikeAnalytics(string ticks, bool update = true)
        {
            SetProperty("LastAnalyticsBikeSentTime", ticks);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetBikeSpeedupsFromLastDay()
        {
            return GetPropertyAsInt("BikeSpeedupsFromLastDay", 0);
        }

        public void SetBikeSpeedupsFromLastDay(int number, bool update = true)
        {
            SetProperty("BikeSpeedupsFromLastDay", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetBikeSpeedupsTotal()
        {
            return GetPropertyAsInt("BikeSpeedupsTotal", 0);
        }

        public void SetBikeSpeedupsTotal(int number, bool update = true)
        {
            SetProperty("BikeSpeedupsTotal", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetBikeUpgradesFromLastDay()
        {
            return GetPropertyAsInt("BikeUpgradesFromLastDay", 0);
        }

        public void SetBikeUpgradesFromLastDay(int number, bool update = true)
        {
            SetProperty("BikeUpgradesFromLastDay", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetBikeUpgradesFromLastWeek()
        {
            return GetPropertyAsInt("BikeUpgradesFromLastWeek", 0);
        }

        public void SetBikeUpgradesFromLastWeek(int number, bool update = true)
        {
            SetProperty("BikeUpgradesFromLastWeek", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetBikeUpgradesFromLastMonth()
        {
            return GetPropertyAsInt("BikeUpgradesFromLastMonth", 0);
        }

        public void SetBikeUpgradesFromLastMonth(int number, bool update = true)
        {
            SetProperty("BikeUpgradesFromLastMonth", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetBikeUpgradesTotal()
        {
            return GetPropertyAsInt("BikeUpgradesTotal", 0);
        }

        public void SetBikeUpgradesTotal(int number, bool update = true)
        {
            SetProperty("BikeUpgradesTotal", number);
            if (update)
            {
                UpdateProfile(null, null);
            }
        }

        #endregion BIKE_ANALYTICS_HELPER

        #region COMPETITIVE_EVENTS
        public void SetCompEventInfoPopupSeen(string eventId)
        {
            SetProperty("CompEvSeen", eventId);
            UpdateProfile(null, null);
        }

        public bool GetCompEventInfoPopupSeen(string eventId)
        {
            var propertyValue = GetPropertyAsString("CompEvSeen");
            return propertyValue != null && eventId != null && propertyValue.Equals(eventId);
        }

        public void SetCompEventAnalyticsData(string eventId, int dailyGoalIndex = -1, bool increaseParticipations = false, int wins = -1)
        {
            if (dailyGoalIndex >= 0)
            {
                SetProperty("CompEvAnaRR", dailyGoalIndex);
            }
            if (increaseParticipations)
            {
                int p = GetPropertyAsInt("CompEvAnaP", 0);
                SetProperty("CompEvAnaP", p + 1);
            }
            if (wins >= 0)
            {
                SetProperty("CompEvAnaW", wins);
            }

            UpdateProfile(null, null);
        }

        public void SendCompEventAnalyticsIfNeeded(string eventId)
        {
            var propertyValue = GetPropertyAsString("CompEvAnalyticsSent");
            int lastEventSentId = 0;
            int.TryParse(propertyValue, out lastEventSentId);
            int eventIdInt = 0;
            int.TryParse(eventId, out eventIdInt);
            bool analyticsAlreadySent = eventIdInt <= lastEventSentId;
            if (!analyticsAlreadySent)
            {
                int dailyGoalIndex = GetPropertyAsInt("CompEvAnaRR", 0);
                int eventWins = GetPropertyAsInt("CompEvAnaW", 0);
                int eventParticipations = GetPropertyAsInt("CompEvAnaP", 0);
                int plLevel = Singleton<GameDataManager>.Instance.PlayerStateData.Level;

                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:DailyGoalReward:RewardTier_" + dailyGoalIndex);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:Wins", eventWins);
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:Participation", eventParticipations);
                if (plLevel > 44)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_45_Above", eventParticipations);
                }
                else if (plLevel > 40)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_41_44", eventParticipations);
                }
                else if (plLevel > 36)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_37_40", eventParticipations);
                }
                else if (plLevel > 32)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_33_36", eventParticipations);
                }
                else if (plLevel > 28)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_29_32", eventParticipations);
                }
                else if (plLevel > 24)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_25_28", eventParticipations);
                }
                else if (plLevel > AMOUNT_OF_SESSIONS_PLAYTIME_IS_COUNTED)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_21_24", eventParticipations);
                }
                else if (plLevel > 16)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_17_20", eventParticipations);
                }
                else if (plLevel > 12)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_13_16", eventParticipations);
                }
                else if (plLevel > 8)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_9_12", eventParticipations);
                }
                else if (plLevel > 4)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_5_8", eventParticipations);
                }
                else
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CompEvent:ParticipationByXP:XP_1_4", eventParticipations);
                }
                
                SetProperty("CompEvAnalyticsSent", eventId);
                SetProperty("CompEvAnaRR", 0);
                SetProperty("CompEvAnaW", 0);
                SetProperty("CompEvAnaP", 0);

                UpdateProfile(() => { }, null);
            }
        }
        #endregion COMPETITIVE_EVENTS

        private void SetPlayerFlag()
        {
            bool isActive = false;

            string firstLoginTime = GetFirstLoginTime();
            if (!string.IsNullOrEmpty(firstLoginTime))
            {
                DateTime firstLogin = new DateTime(Convert.ToInt64(firstLoginTime));

                isActive = (ServerTime.Now - firstLogin).TotalHours > 24;
            }
            else
            {
                SetProperty("PrflCretedOnAppVer", "1.3.6");
                SetFirstLoginTime(ServerTime.Now.Ticks.ToString());
            }

            GameAnalyticsSDK.GameAnalytics.SetCustomDimension01(isActive ? "ACTIVE_PLAYER" : "INACTIVE_PLAYER");
        }

        public string GetGameVersionOnWhichProfileWasCreated()
        {
            return GetPropertyAsString("PrflCretedOnAppVer");
        }

        public int GetLeagueScore()
        {
            return GetPropertyAsInt("LeagueLevel", 0);
        }

        public void AddLeagueScore(int score, bool save = true)
        {
            if (score > 0 && ClanGoalHistory != null)
            {
                ClanGoalHistory.AddFansToCurrentClanGoal(score);
            }

            OnLeagueScoreAdded(score);
            SetLeagueScore(GetLeagueScore() + score, save);
        }

        public void SetLeagueScore(int score, bool save = true)
        {
            SetProperty("LeagueLevel", score);

            OnLeagueScoreSet(score);

            if (!global::TutorialController.IsMandatoryTutorialInProgress() && save)
            {
                UpdateProfile(null, null);
            }
        }

        public void SetXP(int xp, bool save = true)
        {
            SetProperty("EXPoints", xp);
            if (save)
            {
                UpdateProfile(null, null);
            }
        }

        public int GetXP()
        {
            return GetPropertyAsInt("EXPoints", 0);
        }

        public string GetRelationId(string key)
        {
            return GetPropertyAsString("Relation_" + key);
        }

        public void SetRelationId(string key, string value)
        {
            SetProperty("Relation_" + key, value);
            UpdateProfile(null, null);
        }

        public void SetFacebookId(string facebookId)
        {
            if (facebookId == null || facebookId.Length <= 0)
            {
                return;
            }

            SetProperty("FacebookId", facebookId);
            UpdateProfile(null, null);
        }

        public string GetFacebookId()
        {
            return GetPropertyAsString("FacebookId");
        }

        public void SetCurrentHeadToHeadMatches(int count)
        {
            SetProperty("Matches", count);
            if (!global::TutorialController.IsMandatoryTutorialInProgress())
            {
                UpdateProfile(null, null);
            }
        }

        public int GetCurrentHeadToHeadMatches()
        {
            return GetPropertyAsInt("Matches", 0);
        }

        public int GetCareerStageTriesCount()
        {
            return GetPropertyAsInt("CareerTries", 0);
        }

        public void SetCareerStageTriesCount(bool reset = false)
        {
            if (reset)
            {
                SetProperty("CareerTries", 0);
            }
            else
            {
                SetProperty("CareerTries", GetPropertyAsInt("CareerTries", 0) + 1);
            }
            UpdateProfile(null, null);
        }
        
        public void SetLeagueInternalName(string leagueName)
        {
            SetProperty("LeagueInternalName", leagueName);
            UpdateProfile(() => { }, null);
        }

        public bool GetAutoplayEnabled()
        {
            return GetPropertyAsInt("Autoplay", 1) == 1;
        }

        public void SetAutoplayEnabled(bool enabled = true)
        {
            SetProperty("Autoplay", enabled ? 1 : 0);
            UpdateProfile(() => { }, null);
        }

        public void SetStepDone(string stepName)
        {
            DateTime start = GetLastStepTime();
            SetLastStepTime();

            TimeSpan diff = ServerTime.Now - start;

            lastPlayerSteps.Enqueue(stepName + "(" + Mathf.FloorToInt((float)diff.TotalHours).ToString("00") + ":" + diff.Minutes.ToString("00") + ")");
            if (lastPlayerSteps.Count > 10)
            {
                lastPlayerSteps.Dequeue();
            }
            SetProperty("LAST_STEPS", string.Join(";", lastPlayerSteps.ToArray()));
            UpdateProfile(null, null);
        }

        public void LoadLastSteps()
        {
            lastPlayerSteps.Clear();
            string lastSteps = GetPropertyAsString("LAST_STEPS");

            if (lastSteps != null)
            {
                var stepsArray = lastSteps.Split(';');
                foreach (string step in stepsArray)
                {
                    lastPlayerSteps.Enqueue(step);
                }
            }

            SetStepDone("GameLaunch");
        }

        public DateTime GetLastStepTime()
        {
            string startTimeString = GetPropertyAsString("LAST_STEP_TIME");
            return startTimeString != null ? Helpers.StringToDateTime(startTimeString) : ServerTime.Now;
        }

        public void SetLastStepTime()
        {
            SetProperty("LAST_STEP_TIME", Helpers.DateTimeToString(ServerTime.Now));
            UpdateProfile(null, null);
        }

        #region Player fallback promotion

        public int GetPlayerPromotionTierFallBackValue()
        {
            return GetPropertyAsInt("PromoTierId", 5);
        }

        public void SetPlayerPromotionTierFallBackValue(int tier)
        {
            SetProperty("PromoTierId", tier);
            UpdateProfile(() => { }, null);
        }

        #endregion Player fallback promotion

        public string GetLeagueInternalName()
        {
            return GetPropertyAsString("LeagueInternalName");
        }

        public void SetHighestEverLeagueInternalName(string leagueName)
        {
            SetProperty("LeagueInternalNameBest", leagueName);
            UpdateProfile(() => { }, null);
        }

        public string GetHighestEverLeagueInternalName()
        {
            string internalName = GetPropertyAsString("LeagueInternalNameBest");
            return internalName == null ? GetLeagueInternalName() : internalName;
        }

        public void SetBikeLevel(int level)
        {
            SetProperty("BikeLevel", level);
            UpdateProfile(null, null);
        }

        public int GetBikeLevel()
        {
            return GetPropertyAsInt("BikeLevel", 0);
        }
        #region PlaytimeHelpers

        public void SetPreviousSessionPlayTime()
        {
            if (countPreviousSessionPlayTime
                && GameDataManager.Instance != null
                && Singleton<GameDataManager>.Instance.PlayerStateData.SessionNumber < AMOUNT_OF_SESSIONS_PLAYTIME_IS_COUNTED)
            {
                SetProperty("LastPlayTime", Mathf.FloorToInt((float)GameDataManager.Instance.GetGameLaunchTime()));
            }
        }

        public int GetPreviousSessionPlayTime(bool reset = false)
        {
            if (reset)
            {
                countPreviousSessionPlayTime = true;
            }

            return GetPropertyAsInt("LastPlayTime", 0);
        }
        #endregion PlaytimeHelpers

        #region DailyReward

        public int GetDayOfLastDailyReward()
        {
            return GetPropertyAsInt("DayOfLastDailyReward", 0);
        }

        public void SetDayOfLastDailyReward(int lastDay, bool update = false)
        {
            SetProperty("DayOfLastDailyReward", lastDay);
            if (update)
            {
                UpdateProfile(() => { }, null);
            }
        }

		public int GetDaysInRow_DailyReward()
		{
			return GetPropertyAsInt("DaysInRow_DailyReward", 1);
		}

		public void SetDaysInRow_DailyReward(int daysInRow, bool update = false)
		{
			SetProperty("DaysInRow_DailyReward", daysInRow);
			if (update)
			{
				UpdateProfile(() => { }, null);
			}
		}

		#endregion DailyReward

		public int GetTimeZoneModifier()
        {
            return GetPropertyAsInt("TimeZoneModifier", int.MinValue);
        }

        public void SetTimeZoneModifier(int value)
        {
            SetProperty("TimeZoneModifier", value);
            UpdateProfile(null, null);
        }

        public void SetTeamRating(int rating)
        {
            SetProperty("TeamRating", rating);
            UpdateProfile(null, null);
        }

        public int GetTeamRating()
        {
            return GetPropertyAsInt("TeamRating", 0);
        }

        public void SetPlayerTournamentsTeam(object data)
        {
            SetProperty("MultiTeam", data);
            UpdateProfile(null, null);
        }

        public int GetCyclistRewardSeen(int cyclistId)
        {
            return GetPropertyAsInt("GetCyclistRewardSeen_" + cyclistId, 0);
        }

        public void SetCyclistRewardSeen(int cyclistId)
        {
            SetProperty("GetCyclistRewardSeen_" + cyclistId, 1);
            UpdateProfile(null, null);
        }

        public bool WasNameChanged()
        {
            return GetPropertyAsInt("NameChangeUsed", 0) > 0;
        }

        public void SetNameChanged()
        {
            SetProperty("NameChangeUsed", 1);
            UpdateProfile(null, null);
        }

        public bool ShouldSendOnceADayAnalytics()
        {
            int lastEventsSent = GetPropertyAsInt("ANLTDay", 0);
            if (lastEventsSent != ServerTime.Now.DayOfYear)
            {
                SetProperty("ANLTDay", ServerTime.Now.DayOfYear);
                UpdateProfile(null, null);
                return true;
            }
            return false;
        }
        #region AboutDaysFromProfileCreation

        public int GetNumberOfDaysFromProfileCreation()
        {
            int result = 0;

            DateTime now = DateTime.Now;
            if (ServerTime.IsUpdated)
            {
                now = ServerTime.Now;
            }
            if (playerProfile.Created != null)
            {
                if (playerProfile.Created.HasValue)
                {
                    result = (int)((now - (DateTime)playerProfile.Created).TotalDays);
                }
            }

            return result;
        }
        #endregion AboutDaysFromProfileCreation

        #region TutorialHelpers

        public void SetTutorialFinishTicks()
        {
            long ticks = ServerTime.Now.Ticks;
            SetProperty("TutorialFinishTicks", ticks.ToString());
            UpdateProfile(null, null);
        }

        public long GetTutorialFinishTicks()
        {
            string storedTicks = GetPropertyAsString("TutorialFinishTicks");

            if (storedTicks != null)
            {
                return long.Parse(storedTicks);
            }

            return -1;
        }
        #endregion TutorialHelpers

        public void SetDeviceType()
        {
            SetProperty("Device", 2);
        }

        public DateTime GetLastWoFPromotionDate()
        {
            DateTime lastCheck = new DateTime(2000, 1, 1);
            string lastCheckTimeSt = GetPropertyAsString("WoFPromotionEndTime");
            if (lastCheckTimeSt != null)
            {
                lastCheck = Helpers.StringToDateTime(lastCheckTimeSt);
            }
            return lastCheck;
        }

        #region MarketingOfferStarterPack

        public void SetStarterPackAsFinishedAndCollected()
        {
            SetProperty("StartedPackFinished", true);
            UpdateProfile(null, null);
        }

        public bool GetStartedPackFinishedAndCollected()
        {
            return GetPropertyAsBool("StartedPackFinished");
        }

        public bool IsStarterPackAvailable()
        {
            if (!global::TutorialController.IsMandatoryTutorialInProgress() && !GetStartedPackFinishedAndCollected())
            {
                if (GetStarterPackEndDate() > ServerTime.Now)
                {
                    return true;
                }
            }
            return false;
        }

        public DateTime GetStarterPackEndDate()
        {
            long ticks = PlayerProfile.Instance.GetTutorialFinishTicks() + 1728000000000;
            DateTime end = new DateTime(ticks);

            return end;
        }
        #endregion MarketingOfferStarterPack

        #region CustomMessages

        public void SetCustomMessagesSeen(Dictionary<int, int> _IDs)
        {
            string mess = null;

            int max = 50;
            List<KeyValuePair<int, int>> list = _IDs.OrderByDescending(c => c.Key).ToList();

            foreach (KeyValuePair<int, int> c in list)
            {
                if (max-- <= 0)
                    break;

                if (mess != null)
                    mess += ",";

                mess += c.Key + " - " + c.Value;
            }

            SetProperty("SeenCMessages", mess);
            UpdateProfile(() => { }, null);
        }

        public Dictionary<int, int> GetSeenCustomMessages()
        {
            string str = GetPropertyAsString("SeenCMessages");

            Dictionary<int, int> _IDs = new Dictionary<int, int>();

            if (str != null && str.Length > 0)
            {
                string[] strArr = str.Split(',');
                for (int i = 0; i < strArr.Length; i++)
                {
                    if (strArr[i] != null && strArr[i].Length > 0 && strArr[i].Contains("-"))
                    {
                        string[] strArr2 = strArr[i].Split('-');
                        if (strArr2 != null && strArr2.Length > 1)
                        {
                            _IDs.Add(int.Parse(strArr2[0]), int.Parse(strArr2[1]));
                        }
                    }
                }
            }

            return _IDs;
        }

        #endregion CustomMessages

        public void SetClanJoinDate(DateTime date)
        {
            SetProperty("ClanJoinDate", Helpers.DateTimeToString(date));
            UpdateProfile(null, null);
            SetPlayerIsInClan(true);
        }

        public DateTime GetClanJoinDate()
        {
            return Helpers.StringToDateTime(GetPropertyAsString("ClanJoinDate"));
        }

        #endregion

        #region DataSave

        #region ActionUpgradesData
        public void SavePlayerActionUpgradesData(Action callback)
        {
            SetProperty(UPGRADE_ACTIONS_SAVE_TAG, Selrolor.TdF.ActionsLevelingManager.Instance.SaveToJSONObject());
            if (callback != null)
            {
                UpdateProfile(callback, null);
                return;
            }
            UpdateProfile(() => { }, null);
        }

        public void LoadPlayerActionUpgradesData()
        {
            object savedData = GetProperty(UPGRADE_ACTIONS_SAVE_TAG);
            if (savedData != null)
            {
                Selrolor.TdF.ActionsLevelingManager.Instance.LoadFromJSONObject(savedData);
            }
        }
        #endregion ActionUpgradesData

        #region StaffUpgrades
        public void SavePlayerStaffUpgradesData(Action callback)
        {
            SetProperty(UPGRADE_STAFF_SAVE_TAG, Selrolor.TdF.ServiceLocator.Instance.Staff.SaveToJSONObject());
            if (callback != null)
            {
                UpdateProfile(callback, null);
                return;
            }
            UpdateProfile(() => { }, null);
        }

        public void LoadPlayerStaffUpgradesData()
        {
            object savedData = GetProperty(UPGRADE_STAFF_SAVE_TAG);
            if (savedData != null)
            {
                Selrolor.TdF.ServiceLocator.Instance.Staff.LoadFromJSONObject(savedData);
            }
        }
        #endregion StaffUpgrades

        #region WeatherUpgrades
        public void SavePlayerWeatherUpgradesData(Action callback)
        {
            SetProperty(UPGRADE_WEATHER_SAVE_TAG, Selrolor.TdF.ServiceLocator.Instance.Weather.SaveToJSONObject());
            if (callback != null)
            {
                UpdateProfile(callback, null);
                return;
            }
            UpdateProfile(() => { }, null);
        }

        public void LoadPlayerWeatherUpgradesData()
        {
            object savedData = GetProperty(UPGRADE_WEATHER_SAVE_TAG);
            if (savedData != null)
            {
                Selrolor.TdF.ServiceLocator.Instance.Weather.LoadFromJSONObject(savedData);
            }
        }
        #endregion WeatherUpgrades

        #region PlayerBehaviourData
        public void SavePlayerBehaviourData(bool saveImmediately = false)
        {
            SetProperty(PLAYER_BEHAVIOUR_SAVE_TAG, Selrolor.TdF.ServiceLocator.Instance.PlayerBehaviour.SaveToJSONObject());
            if (saveImmediately)
            {
                UpdateProfile(() => { }, null);
                return;
            }
            UpdateProfile(null, null);
        }

        public void LoadPlayerBehaviourData()
        {
            object savedData = GetProperty(PLAYER_BEHAVIOUR_SAVE_TAG);
            if (savedData != null && savedData is string)
            {
                Selrolor.TdF.ServiceLocator.Instance.PlayerBehaviour.LoadFromJSON(GetPropertyAsString(PLAYER_BEHAVIOUR_SAVE_TAG));
            }
            else if (savedData != null)
            {
                Selrolor.TdF.ServiceLocator.Instance.PlayerBehaviour.LoadFromJSONObject(savedData);
            }
        }
        #endregion PlayerBehaviourData

        #region DailyRewardData
        public void SaveDailyRewardData(bool saveImmediately = false)
        {
            SetProperty(DAILY_REWARD_SAVE_TAG, Selrolor.TdF.ServiceLocator.Instance.DailyReward.SaveToJSONObject());
            if (saveImmediately)
            {
                UpdateProfile(() => { }, null);
                return;
            }
            UpdateProfile(null, null);
        }

        public void LoadDailyRewardData()
        {
            object savedData = GetProperty(DAILY_REWARD_SAVE_TAG);
            if (savedData != null && savedData is string)
            {
                Selrolor.TdF.ServiceLocator.Instance.DailyReward.LoadFromJSON(GetPropertyAsString(DAILY_REWARD_SAVE_TAG));
            }
            else if (savedData != null)
            {
                Selrolor.TdF.ServiceLocator.Instance.DailyReward.LoadFromJSONObject(savedData);
            }
        }
        #endregion DailyRewardData

        #region RateAppData
        public void SaveRateAppData(bool saveImmediately = false)
        {
            SetProperty(RATE_APP_SAVE_TAG, Selrolor.TdF.RateAppHelper.Instance.SaveToJSONObject());
            if (saveImmediately)
            {
                UpdateProfile(() => { }, null);
                return;
            }
            UpdateProfile(null, null);
        }

        public void LoadRateAppData()
        {
            Selrolor.TdF.RateAppHelper.Instance.Init();
            object savedData = GetProperty(RATE_APP_SAVE_TAG);
            if (savedData != null && savedData is string)
            {
                Selrolor.TdF.RateAppHelper.Instance.LoadFromJSON(GetPropertyAsString(RATE_APP_SAVE_TAG));
            }
            else if (savedData != null)
            {
                Selrolor.TdF.RateAppHelper.Instance.LoadFromJSONObject(savedData);
            }
        }
        #endregion RateAppData
        #region PlayerStateData
        public void SavePlayerDailyTasksStateData(Action callback = null, Action errorCallback = null)
        {
            SetProperty(PLAYER_DAILY_TASKS_STATE_SAVE_TAG, PlayerDailyTasks.SaveToJSONObject());
            if (callback != null)
            {
                UpdateProfile(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }, errorCallback);
                return;
            }
            UpdateProfile(null, null);
        }

        public void LoadPlayerDailyTasksStateData(bool saveIfNeeded = true)
        {
            PlayerDailyTasks = new Selrolor.TdF.PlayerDailyTasks();

            object savedData = GetProperty(PLAYER_DAILY_TASKS_STATE_SAVE_TAG);
            if (savedData is string)
            {
                PlayerDailyTasks.LoadFromJSON(GetPropertyAsString(PLAYER_DAILY_TASKS_STATE_SAVE_TAG));
            }
            else
            {
                PlayerDailyTasks.LoadFromJSONObject(savedData);
            }
        }

		public void SavePlayerStateData(Action callback = null, bool save = true, Action errorCallback = null, bool saveLater = false)
		{
			PlayerStateData.Timestamp = Helpers.DateTimeToString(ServerTime.Now);

			SetProperty(PLAYER_STATE_SAVE_TAG, PlayerStateData.SaveToJSONObject());

			SaveHelper.SaveData(PLAYER_STATE_SAVE_TAG, PlayerStateData.SaveToJSON());
			SaveHelper.SaveTimestamp(PLAYER_STATE_SAVE_TAG, PlayerStateData.Timestamp);

			PlayerStateData.ShouldBeSaved = false;

			if (save)
			{
				UpdateProfile(() =>
				{
					if (callback != null)
					{
						callback();
					}
				}, errorCallback);
			}
			else
			{
				if (saveLater)
				{
					UpdateProfile(null, null);
				}

				if (callback != null)
				{
					callback();
				}
			}
		}

		public void LoadPlayerStateData(bool saveIfNeeded = true)
        {
            PlayerStateData = new PlayerStateData();

            object savedData = GetProperty(PLAYER_STATE_SAVE_TAG);
            if (savedData is string)
            {
                PlayerStateData.LoadFromJSON(GetPropertyAsString(PLAYER_STATE_SAVE_TAG));
            }
            else
            {
                PlayerStateData.LoadFromJSONObject(savedData);
            }

            // Load local save if needed
            string local_timestamp = SaveHelper.LoadTimestamp(PLAYER_STATE_SAVE_TAG);

            if (PlayerStateData.Timestamp == null || (local_timestamp != null && PlayerStateData.Timestamp != null && Helpers.StringToDateTime(local_timestamp) > Helpers.StringToDateTime(PlayerStateData.Timestamp)))
            {
                PlayerStateData.LoadFromJSON(SaveHelper.LoadData(PLAYER_STATE_SAVE_TAG));
                SavePlayerStateData(null, saveIfNeeded);
            }

            Singleton<PlayerProfile>.Instance.SetDeviceType();

            if (Singleton<FacebookManager>.Instance.IsLoggedIn)
            {
                Singleton<PlayerProfile>.Instance.SetFacebookId(Singleton<FacebookManager>.Instance.GetUserId());
            }
        }
        #endregion PlayerStateData

        #region MultiplayerStateData
        public void SaveMultiplayerStateData(Action callback = null, bool save = true)
        {
            MultiplayerStateData.Timestamp = Helpers.DateTimeToString(ServerTime.Now);

            SetProperty(MULTIPLAYER_STATE_SAVE_TAG, MultiplayerStateData.SaveToJSONObject());

            SaveHelper.SaveData(MULTIPLAYER_STATE_SAVE_TAG, MultiplayerStateData.SaveToJSON());
            SaveHelper.SaveTimestamp(MULTIPLAYER_STATE_SAVE_TAG, MultiplayerStateData.Timestamp);

            if (save)
            {
                UpdateProfile(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }, null);
            }
            else
            {
                playerProfileUpdateNeeded = true;
            }
        }

        public void LoadMultiplayerStateData(bool saveIfNeeded = true)
        {
            MultiplayerStateData = new MultiplayerStateData();

            object savedData = GetProperty(MULTIPLAYER_STATE_SAVE_TAG);
            if (savedData is string)
            {
                MultiplayerStateData.LoadFromJSON(GetPropertyAsString(MULTIPLAYER_STATE_SAVE_TAG));
            }
            else
            {
                MultiplayerStateData.LoadFromJSONObject(savedData);
            }

            // Load local save if needed
            string local_timestamp = SaveHelper.LoadTimestamp(MULTIPLAYER_STATE_SAVE_TAG);

            if (MultiplayerStateData.Timestamp == null || (local_timestamp != null && MultiplayerStateData.Timestamp != null && Helpers.StringToDateTime(local_timestamp) > Helpers.StringToDateTime(MultiplayerStateData.Timestamp)))
            {
                MultiplayerStateData.LoadFromJSON(SaveHelper.LoadData(MULTIPLAYER_STATE_SAVE_TAG));
                SaveMultiplayerStateData(null, saveIfNeeded);
            }
        }
        #endregion MultiplayerStateData
        #region TutorialStateData
        public void SaveTutorialStateData(Action callback = null, bool save = true)
        {
            TutorialState.Timestamp = Helpers.DateTimeToString(ServerTime.Now);

            SetProperty(TUTORIAL_STATE_SAVE_TAG, TutorialState.SaveToJSONObject());

            SaveHelper.SaveData(TUTORIAL_STATE_SAVE_TAG, TutorialState.SaveToJSON());
            SaveHelper.SaveTimestamp(TUTORIAL_STATE_SAVE_TAG, TutorialState.Timestamp);

            TutorialState.ShouldBeSaved = false;

            if (save)
            {
                UpdateProfile(() =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }, null);
            }
        }

        public void LoadTutorialStateData(bool saveIfNeeded = true)
        {
            TutorialState = new Tutorial.TutorialStateData();

            object savedData = GetProperty(TUTORIAL_STATE_SAVE_TAG);
            if (savedData is string)
            {
                TutorialState.LoadFromJSON(GetPropertyAsString(TUTORIAL_STATE_SAVE_TAG));
            }
            else
            {
                TutorialState.LoadFromJSONObject(savedData);
            }

            // Load local save if needed
            string local_timestamp = SaveHelper.LoadTimestamp(TUTORIAL_STATE_SAVE_TAG);

            if (TutorialState.Timestamp == null || (local_timestamp != null && TutorialState.Timestamp != null && Helpers.StringToDateTime(local_timestamp) > Helpers.StringToDateTime(TutorialState.Timestamp)))
            {
                TutorialState.LoadFromJSON(SaveHelper.LoadData(TUTORIAL_STATE_SAVE_TAG));
                SaveTutorialStateData(null, saveIfNeeded);
            }
        }
        #endregion TutorialStateData

        #region ClanGoalHistory

        public void SaveClanGoalHistory(Action callback = null, bool save = true)
        {
            if (ClanGoalHistory != null)
            {
                SetProperty(CLAN_STATE_SAVE_TAG, ClanGoalHistory.SaveToJSONObject());

                if (save)
                {
                    UpdateProfile(() =>
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                    }, null);
                }
            }
        }

        public void LoadClanGoalHistory(bool saveIfNeeded = true, List<Profile> temporaryClanMembersList = null)
        {
            ClanGoalHistory = new ClanGoalHistory();

            object savedData = GetProperty(CLAN_STATE_SAVE_TAG);
            if (savedData is string)
            {
                ClanGoalHistory.LoadFromJSON(GetPropertyAsString(CLAN_STATE_SAVE_TAG), temporaryClanMembersList, false, saveIfNeeded);
            }
            else
            {
                ClanGoalHistory.LoadFromJSONObject(savedData, temporaryClanMembersList, false, saveIfNeeded);
            }
        }

        #endregion ClanGoalHistory

        #region ClanEventHistory

        public void SaveClanEventHistory(Action callback = null, bool save = true)
        {
            if (ClanEventHistory != null && CurrentClanEventPlayerData != null)
            {
                SetProperty(CLAN_EVENT_PLAYER_STATE_SAVE_TAG, CurrentClanEventPlayerData.SaveToJSONObject());
                SetProperty(CLAN_EVENT_STATE_SAVE_TAG, ClanEventHistory.SaveToJSONObject());

                if (save)
                {
                    UpdateProfile(() =>
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                    }, null);
                }
            }
            else
            {
                Debug.LogError("PlayerProfile::SaveClanEventHistory - not saved, because history or player data was null!");
            }
        }

        public void LoadClanEventHistory(bool saveIfNeeded = true, List<Profile> temporaryClanMembersList = null)
        {
            var currentClanEvent = GameDataManager.Instance.ClanEventsStaticDataList.Find(
                x => x.StartTime < ServerTime.Now && x.EndTime >= ServerTime.Now);
            CurrentClanEventPlayerData = new ClanEventDataPlayer(currentClanEvent, true);

            object savedPlayerData = GetProperty(CLAN_EVENT_PLAYER_STATE_SAVE_TAG);
            if (savedPlayerData != null && savedPlayerData is string)
            {
                CurrentClanEventPlayerData.LoadFromJSON(GetPropertyAsString(CLAN_EVENT_PLAYER_STATE_SAVE_TAG));
            }
            else if (savedPlayerData != null)
            {
                CurrentClanEventPlayerData.LoadFromJSONObject(savedPlayerData);
            }


            ClanEventHistory = new ClanEventHistoryData();

            object savedMainData = GetProperty(CLAN_EVENT_STATE_SAVE_TAG);
            if (savedMainData is string)
            {
                ClanEventHistory.LoadFromJSON(GetPropertyAsString(CLAN_EVENT_STATE_SAVE_TAG), temporaryClanMembersList, false, saveIfNeeded);
            }
            else
            {
                ClanEventHistory.LoadFromJSONObject(savedMainData, temporaryClanMembersList, false, saveIfNeeded);
            }
        }

        #endregion ClanEventHistory
        #region PromotionHistory
        public void SavePromotionHistoryData(Action callback = null, Action errorCallback = null)
        {
            SetProperty(PROMOTION_HISTORY_STATE_SAVE_TAG, PromotionHistory.SaveToJSONObject());

            if (callback != null)
            {
                UpdateProfile(callback, errorCallback);
            }
            else
            {
                UpdateProfile(null, null);
            }
        }

        public void LoadPromotionHistoryData()
        {
            PromotionHistory = new Selrolor.TdF.PromotionHistory();

            object savedData = GetProperty(PROMOTION_HISTORY_STATE_SAVE_TAG);
            if (savedData is string)
            {
                PromotionHistory.LoadFromJSON(GetPropertyAsString(PROMOTION_HISTORY_STATE_SAVE_TAG));
            }
            else
            {
                PromotionHistory.LoadFromJSONObject(savedData);
            }
        }
        #endregion PromotionHistory

        #region PurchaseHistory
        public void SavePurchaseHistoryData(Action callback = null, Action errorCallback = null)
        {
            SetProperty(PURCHASE_HISTORY_STATE_SAVE_TAG, PurchaseHistory.SaveToJSONObject());

            if (callback != null)
            {
                UpdateProfile(callback, errorCallback);
            }
            else
            {
                UpdateProfile(null, null);
            }
        }

        public void LoadPurchaseHistoryData()
        {
            PurchaseHistory = new Selrolor.TdF.PurchaseHistory();

            object savedData = GetProperty(PURCHASE_HISTORY_STATE_SAVE_TAG);
            if (savedData is string)
            {
                PurchaseHistory.LoadFromJSON(GetPropertyAsString(PURCHASE_HISTORY_STATE_SAVE_TAG));
            }
            else
            {
                PurchaseHistory.LoadFromJSONObject(savedData);
            }
        }
        #endregion PurchaseHistory

        #region PrePurchaseHistory
        public void SavePrePurchaseHistoryData(Action callback = null, Action errorCallback = null)
        {
            SetProperty(PRE_PURCHASE_HISTORY_STATE_SAVE_TAG, PrePurchaseHistory.SaveToJSONObject());

            if (callback != null)
            {
                UpdateProfile(callback, errorCallback);
            }
            else
            {
                UpdateProfile(null, null);
            }
        }

        public void LoadPrePurchaseHistoryData()
        {
            PrePurchaseHistory = new Selrolor.TdF.PrePurchaseHistory();

            object savedData = GetProperty(PRE_PURCHASE_HISTORY_STATE_SAVE_TAG);
            if (savedData is string)
            {
                PrePurchaseHistory.LoadFromJSON(GetPropertyAsString(PRE_PURCHASE_HISTORY_STATE_SAVE_TAG));
            }
            else
            {
                PrePurchaseHistory.LoadFromJSONObject(savedData);
            }
        }
        #endregion PrePurchaseHistory

        #endregion DataSave

        #region Profile Methods

        public object GetProperty(string name)
        {
            object result = null;

            if (playerProfile != null && playerProfile.Properties.ContainsKey(name))
                result = playerProfile.Properties[name];

            return result;
        }

        public int GetPropertyAsInt(string name, int defaultValue = 0)
        {
            object result = GetProperty(name);
            if (result != null)
                return Convert.ToInt32(result);

            return defaultValue;
        }

        public bool GetPropertyAsBool(string name)
        {
            object result = GetProperty(name);
            if (result != null)
                return Convert.ToBoolean(result);

            return false;
        }

        public string GetPropertyAsString(string name)
        {
            object result = GetProperty(name);
            if (result != null)
                return Convert.ToString(result);

            return null;
        }

        public void SetProperty(string name, object value)
        {
            if (playerProfile.Properties.ContainsKey(name))
                playerProfile.Properties[name] = value;
            else
                playerProfile.Properties.Add(name, value);

            if (playerProfileForUpdate.Properties.ContainsKey(name))
                playerProfileForUpdate.Properties[name] = value;
            else
                playerProfileForUpdate.Properties.Add(name, value);
        }

        #endregion Profile Methods
    }
}
