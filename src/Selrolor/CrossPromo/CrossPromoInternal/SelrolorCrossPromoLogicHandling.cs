/*
 * Drives cross promo popups and a bubble from game events. GameLaunched, GameplayFinished and
 * DebugForceShow feed HandleTriggers, which updates each promo's counters, picks at most one
 * eligible popup, rebuilds the bubble and persists progress to PlayerPrefs. Promo settings arrive
 * through StaticDataReady; until then, triggers are queued and replayed in arrival order once
 * saved progress has been merged in. Each promo's progress sits under its own key built from its
 * Id, while one int key holds the safety blockage, which counts as on until SetSafetyBlockageEnd
 * runs. The gameplay and open-popup flags gate every display, and the promo shown longest ago goes
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
    /// <summary>
    /// This class handles all cross promos:
    /// - displays correct cross promo popup if required, at correct time
    /// - stores cross promo information on PlayerPrefs, reading and writing happens when game is about to close or when safe to do so
    /// </summary>
    public class SelrolorCrossPromoLogicHandling
    {
        /// <summary>
        /// Stores 1 for blocked and 0 for unblocked. It is read with a default of 1, so a device
        /// that has never called SetSafetyBlockageEnd hides every promo with SafetyBlockageEnabled
        /// set.
        /// </summary>
        private const string SAVE_KEY_SAFETY_BLOCKAGE = "SelrolorCrossPromoLogicSafetyBlock";
        /// <summary>
        /// This is only a prefix: GetCrossPromoSaveKey appends the promo Id, so Id 7 is stored
        /// under this text followed by 7.
        /// </summary>
        private const string SAVE_KEY_CROSS_PROMO_DATA = "SelrolorCrossPromoLogicSingleData";

        private bool loggingEnabled;
        
        private List<SelrolorCrossPromoData> savedDataList = new List<SelrolorCrossPromoData>();

        private SystemLanguage selectedLanguage;
        private bool initialized;
        /// <summary>
        /// Holds triggers received before StaticDataReady; they are replayed once, in order, and
        /// then cleared.
        /// </summary>
        private List<SelrolorCrossPromoTriggerType> enqueuedTriggers = new List<SelrolorCrossPromoTriggerType>();

        /// <summary>
        /// True between GameplayStarted and GameplayFinished. While it is set, no popup is chosen
        /// and the bubble is not rebuilt.
        /// </summary>
        private bool blockDisplayingBecauseInGameplay;
        /// <summary>
        /// True from a successful popup setup until PopupClosedCallback runs, which keeps a second
        /// popup from opening over the first.
        /// </summary>
        private bool popupDisplayed;
        private SelrolorCrossPromoBubble bubbleReference;

        public SelrolorCrossPromoLogicHandling(bool _loggingEnabled)
        {
            loggingEnabled = _loggingEnabled;
        }

        // data saved in player prefs is loaded when all initial required data is loaded, in StaticDataReady function
        public void Init()
        {
            // The system language is the default; SetLanguage can replace it at any time before
            // the next popup looks up its text.
            selectedLanguage = Application.systemLanguage;
        }

        /// <summary>
        /// Nothing can show until this runs: before it, HandleTriggers only queues and
        /// DebugForceShow does nothing. Replayed triggers skip their individual saves, and one
        /// PlayerPrefs.Save follows the loop.
        /// </summary>
        public void StaticDataReady(List<SelrolorCrossPromoStaticData> _dataList)
        {
            LoadSavedData(_dataList);
            // This is set after loading so that the replay below takes the live path instead of
            // enqueuing the triggers again.
            initialized = true;

            // check enqueued triggers
            if (enqueuedTriggers != null && enqueuedTriggers.Count > 0)
            {
                for (var i = 0; i < enqueuedTriggers.Count; i++)
                {
                    HandleTriggers(enqueuedTriggers[i], false);
                }

                enqueuedTriggers.Clear();

                ForceSavePlayerPrefs();
            }
        }

        // this function is also used to work around cases when initial data could not be downloaded (e.g. no internet),
        // but user already has some cross promo data stored locally in PlayerPrefs
        private void LoadSavedData(List<SelrolorCrossPromoStaticData> dataList)
        {
            // The list is rebuilt from scratch on each call, so per-session counts restart. A null
            // list leaves no promos, and no later trigger will then count or show anything.
            savedDataList = new List<SelrolorCrossPromoData>();

            if (dataList != null)
            {
                for (var i = 0; i < dataList.Count; i++)
                {
                    var data = dataList[i];
                    var trueData = new SelrolorCrossPromoData();
                    // The reference must be set before GetCrossPromoData, because the PlayerPrefs
                    // key is built from its Id.
                    trueData.StaticDataReference = data;

                    savedDataList.Add(trueData);

                    string savedPlayerPrefsData = GetCrossPromoData(trueData);
                    if (savedPlayerPrefsData != null)
                    {
                        trueData.LoadFromJSON(savedPlayerPrefsData);
                    }
                }
            }
        }

        // public triggers
        public void GameLaunched()
        {
            HandleTriggers(SelrolorCrossPromoTriggerType.ON_LAUNCH);

            if (loggingEnabled)
            {
                Debug.Log("SelrolorCrossPromoLogicHandling::GameLaunched");
            }
        }

        public void GameplayStarted()
        {
            // Hides any bubble at once. It returns only through the next trigger handled outside
            // gameplay.
            blockDisplayingBecauseInGameplay = true;
            EnableBubble(false);
            
            if (loggingEnabled)
            {
                Debug.Log("SelrolorCrossPromoLogicHandling::GameplayStarted");
            }
        }

        public void GameplayFinished()
        {
            // The flag is cleared before the trigger so that the after-gameplay check in this same
            // call can show a popup and the bubble.
            blockDisplayingBecauseInGameplay = false;
            HandleTriggers(SelrolorCrossPromoTriggerType.AFTER_GAMEPLAY);
            
            if (loggingEnabled)
            {
                Debug.Log("SelrolorCrossPromoLogicHandling::GameplayFinished");
            }
        }

        public void SetSafetyBlockageEnd()
        {
            // This does not rebuild the bubble. Promos with SafetyBlockageEnabled become eligible
            // from the next handled trigger.
            SetSafetyBlockage(false);
            
            if (loggingEnabled)
            {
                Debug.Log("SelrolorCrossPromoLogicHandling::SetSafetyBlockageEnd");
            }
        }

        public void SetSafetyBlockageStart()
        {
            // The flag is stored and saved immediately, so the blockage also holds on later
            // launches until SetSafetyBlockageEnd runs.
            SetSafetyBlockage(true);
            EnableBubble(false);
            
            if (loggingEnabled)
            {
                Debug.Log("SelrolorCrossPromoLogicHandling::SetSafetyBlockageStart");
            }
        }

        public void SetLanguage(SystemLanguage language)
        {
            selectedLanguage = language;
        }

        public void DebugForceShow()
        {
            // DEBUG triggers are dropped here, not queued. Once initialized, a DEBUG popup still
            // needs no gameplay in progress and no open popup, but it skips every count limit.
            if (!initialized) return;

            HandleTriggers(SelrolorCrossPromoTriggerType.DEBUG);
        }

        // internal triggers
        public void HandleTriggers(SelrolorCrossPromoTriggerType triggerType, bool save = true)
        {
            if (!initialized)
            {
                // if SDK was not initialized yet, then this logic class doesn't have initial data to work on,
                // so let's enqueue triggers
                enqueuedTriggers.Add(triggerType);
            }
            else
            {
                // first handle triggering operations (e.g. increase counters)
                for (var i = 0; i < savedDataList.Count; i++)
                {
                    // Uses the same active flag and strict date window as
                    // GetOrderedActiveCrossPromos. Promos outside it keep their counters, so
                    // gameplays before StartDate do not count toward AfterGameplayHowOften.
                    if (savedDataList[i].StaticDataReference.IsActive &&
                        savedDataList[i].StaticDataReference.StartDate < DateTime.Now &&
                        savedDataList[i].StaticDataReference.EndDate > DateTime.Now)
                    {
                        savedDataList[i].HandleTriggers(triggerType);
                        // Writes to PlayerPrefs without Save. The flush happens once at the end,
                        // or after the queued replay when save is false.
                        SetCrossPromoData(savedDataList[i], false);
                    }
                }

                // next check if popups should appear on this trigger
                CheckIfPopupShouldAppear(triggerType);

                // The bubble is destroyed and recreated on every trigger handled outside gameplay,
                // so it follows the current rotation order and blockage state.
                if (!blockDisplayingBecauseInGameplay)
                {
                    EnableBubble(true);
                }

                if (save)
                {
                    ForceSavePlayerPrefs();
                }
            }
        }

        private void CheckIfPopupShouldAppear(SelrolorCrossPromoTriggerType triggerType)
        {
            // A trigger arriving during gameplay or while a popup is open shows nothing; only its
            // counter changes from HandleTriggers remain.
            if (!blockDisplayingBecauseInGameplay && !popupDisplayed)
            {
                var activePromos = GetOrderedActiveCrossPromos();

                // filter list, leave only cross promos with conditions met
                if (activePromos != null && activePromos.Count > 0)
                {
                    activePromos = activePromos.FindAll(p => p.AreConditionsMet(triggerType));
                }

                if (activePromos != null && activePromos.Count > 0)
                {
                    // The oldest LastDisplayDate comes first, and a never-shown promo still holds
                    // DateTime.MinValue, so it wins. Example: if A was shown yesterday and B
                    // never, and both are eligible, B shows; B's date then becomes now, so A leads
                    // next time.
                    var activePromo = activePromos[0];
                    if (activePromo != null)
                    {
                        // Counting and storing happen before DisplayPopupForPromo and do not
                        // depend on whether the popup is instantiated.
                        activePromo.LastDisplayDate = DateTime.Now;
                        activePromo.CountDisplay(triggerType, loggingEnabled);

                        SetCrossPromoData(activePromo, false);

                        DisplayPopupForPromo(activePromo);
                    }
                }
            }
        }

        private void DisplayPopupForPromo(SelrolorCrossPromoData promoData)
        {
            if (loggingEnabled)
            {
                Debug.Log("SelrolorCrossPromoLogicHandling::DisplayPopupForPromo");
            }
            
            // let's get text for selected language
            string promoText = promoData.StaticDataReference.GetPromoLocalizedText(selectedLanguage);

            // instantiate popup ui
            if (SelrolorCrossPromoConfig.SelrolorCrossPromoPopupUIPrefab != null)
            {
                var go = UnityEngine.Object.Instantiate(SelrolorCrossPromoConfig.SelrolorCrossPromoPopupUIPrefab);
                if (go != null)
                {
                    var popup = go.GetComponent<SelrolorCrossPromoPopup>();
                    if (popup != null)
                    {
                        // PopupClosedCallback is passed in here; while popupDisplayed stays true,
                        // no further popup is chosen.
                        popup.SetupPopup(promoData.StaticDataReference, promoText, PopupClosedCallback);
                        // Set only on this success path, so after any error branch a later trigger
                        // can try again.
                        popupDisplayed = true;
                    }
                    else
                    {
                        Debug.LogError("SelrolorCrossPromoLogicHandling::DisplayPopupForPromo - SelrolorCrossPromoPopup reference from instantiated game object is null!");
                    }
                }
                else
                {
                    Debug.LogError("SelrolorCrossPromoLogicHandling::DisplayPopupForPromo - instantiated object from prefab is null!");
                }
            }
            else
            {
                Debug.LogError("SelrolorCrossPromoLogicHandling::DisplayPopupForPromo - popup prefab reference is null!");
            }
        }

        private void PopupClosedCallback()
        {
            popupDisplayed = false;
        }

        /// <summary>
        /// The current bubble is always removed first, so false only hides it and true replaces it.
        /// </summary>
        private void EnableBubble(bool enable)
        {
            if (loggingEnabled)
            {
                Debug.Log("SelrolorCrossPromoLogicHandling::EnableBubble " + enable.ToString());
            }
            
            if (bubbleReference != null)
            {
                if (bubbleReference.gameObject != null)
                {
                    // DestroyImmediate removes the object in this frame, before any replacement is
                    // instantiated below.
                    UnityEngine.Object.DestroyImmediate(bubbleReference.gameObject);
                }

                bubbleReference = null;
            }

            if (enable)
            {
                var activePromos = GetOrderedActiveCrossPromos();
                 if (activePromos != null && activePromos.Count > 0)
                 {
                     // Takes the first promo in rotation order that has a bubble image link. If
                     // none has one, no bubble is created.
                     var userPromo = activePromos.Find((p) => p.StaticDataReference.BubbleImageLink != null);
                     if (userPromo != null)
                     {
                         if (SelrolorCrossPromoConfig.SelrolorCrossPromoBubbleUIPrefab != null)
                         {
                             var go = UnityEngine.Object.Instantiate(SelrolorCrossPromoConfig.SelrolorCrossPromoBubbleUIPrefab);
                             if (go != null)
                             {
                                 bubbleReference = go.GetComponent<SelrolorCrossPromoBubble>();
                                 if (bubbleReference != null)
                                 {
                                     bubbleReference.SetupBubble(userPromo.StaticDataReference);
                                 }
                                 else
                                 {
                                     Debug.LogError("SelrolorCrossPromoLogicHandling::EnableBubble - bubble reference from instantiated game object is null!");
                                 }
                             }
                             else
                             {
                                 Debug.LogError("SelrolorCrossPromoLogicHandling::EnableBubble - bubble game object reference from instantiated game object is null!");
                             }
                         }
                         else
                         {
                             Debug.LogError("SelrolorCrossPromoLogicHandling::EnableBubble - bubble prefab reference is null!");
                         }
                     }
                 }
            }
        }

        #region private helper functions

        /// returns list of cross promos that are:
        /// - active (IsActive == true)
        /// - conditional - active cross promos have time restrictions, this functions checks only those are met
        /// - filtered by the safety blockage 
        /// - and sorted by last display date
        private List<SelrolorCrossPromoData> GetOrderedActiveCrossPromos()
        {
            List<SelrolorCrossPromoData> returnValue;

            // The comparisons are strict, so a promo is excluded at exactly its StartDate or
            // EndDate.
            returnValue = savedDataList.FindAll(p =>
                    p.StaticDataReference.IsActive && p.StaticDataReference.StartDate < DateTime.Now &&
                    p.StaticDataReference.EndDate > DateTime.Now);

            // The blockage is read from PlayerPrefs on every call and counts as on when it has
            // never been set.
            if (GetSafetyBlockage())
            {
                if (returnValue != null && returnValue.Count > 0)
                {
                    returnValue = returnValue.FindAll(p => !p.StaticDataReference.SafetyBlockageEnabled);
                }
            }

            if (returnValue != null && returnValue.Count > 0)
            {
                if (returnValue.Count > 1)
                {
                    // LINQ OrderBy is stable, so promos with equal dates keep the order of the
                    // static data list.
                    returnValue = returnValue.OrderBy(p => p.LastDisplayDate).ToList();
                }

                return returnValue;
            }

            // Always returns a list, which is empty when nothing qualifies.
            return new List<SelrolorCrossPromoData>();
        }

        private void SetSafetyBlockage(bool enabled)
        {
            PlayerPrefs.SetInt(SAVE_KEY_SAFETY_BLOCKAGE, enabled ? 1 : 0);
            PlayerPrefs.Save();
        }

        private void SetCrossPromoData(SelrolorCrossPromoData data, bool save)
        {
            var key = GetCrossPromoSaveKey(data);

            PlayerPrefs.SetString(key, data.SaveToJSON());
            if (save)
            {
                PlayerPrefs.Save();
            }
        }

        private bool GetSafetyBlockage()
        {
            return PlayerPrefs.GetInt(SAVE_KEY_SAFETY_BLOCKAGE, 1) == 1;
        }

        private string GetCrossPromoData(SelrolorCrossPromoData data)
        {
            var key = GetCrossPromoSaveKey(data);

            if (PlayerPrefs.HasKey(key))
            {
                // A null result means the promo has never been stored on this device, and
                // LoadSavedData then keeps fresh counters.
                return PlayerPrefs.GetString(key, null);
            }

            return null;
        }

        private string GetCrossPromoSaveKey(SelrolorCrossPromoData data)
        {
            return SAVE_KEY_CROSS_PROMO_DATA + data.StaticDataReference.Id.ToString();
        }

        private void ForceSavePlayerPrefs()
        {
            PlayerPrefs.Save();
        }

        #endregion
    }
}
