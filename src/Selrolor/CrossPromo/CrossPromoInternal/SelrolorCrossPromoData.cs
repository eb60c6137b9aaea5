/*
 * Tracks one cross promo's progress on this device alongside its settings in StaticDataReference,
 * and decides from both whether the promo may show for a given trigger. The owner calls
 * HandleTriggers when a trigger fires, then AreConditionsMet to test eligibility, then
 * CountDisplay once this promo is actually picked. The counters are written to a JSON dictionary
 * with short keys and read back from it. StaticDataReference must be set before saving or testing
 * conditions, because both read it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using fastJSONModPlaylive;
using UnityEngine;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
    public class SelrolorCrossPromoData
    {
        public SelrolorCrossPromoStaticData StaticDataReference;
        public DateTime LastDisplayDate;
        public int ShownOnLaunchTotalCount;

        /// <summary>
        /// Counts gameplays finished since this promo last showed after gameplay. HandleTriggers
        /// raises it, CountDisplay resets it to 0, and AreConditionsMet compares it with
        /// AfterGameplayHowOften.
        /// </summary>
        public int GameplayCounter;
        /// <summary>
        /// This is the only counter left out of the saved dictionary, so a freshly loaded instance
        /// starts at 0 and the per-session limit restarts with it.
        /// </summary>
        public int ShownAfterGameplayThisSessionCount;
        public int ShownAfterGameplayTotalCount;

        public string SaveToJSON()
        {
            return JSON.ToJSON(SaveToJSONInternal());
        }

        /// <summary>
        /// The keys are i for the promo Id, d for the last display date, l for launch displays, gc
        /// for gameplays since the last display, and g for after-gameplay displays. The date uses
        /// the invariant culture so it parses back the same way under any device locale.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal()
        {
            Dictionary<string, object> returnValue = new Dictionary<string, object>();

            returnValue.Add("i", StaticDataReference.Id);
            returnValue.Add("d", LastDisplayDate.ToString(CultureInfo.InvariantCulture));
            returnValue.Add("l", ShownOnLaunchTotalCount);
            returnValue.Add("gc", GameplayCounter);
            returnValue.Add("g", ShownAfterGameplayTotalCount);

            return returnValue;
        }

        /// <summary>
        /// When json is null or does not parse to a dictionary, all fields are left untouched.
        /// </summary>
        public void LoadFromJSON(string json)
        {
            if (json != null)
            {
                var resultDictionary = JSON.Parse(json);
                if (resultDictionary is Dictionary<string, object>)
                {
                    Dictionary<string, object> dictResult = resultDictionary as Dictionary<string, object>;
                    if (dictResult != null) LoadFromJSONInternal(dictResult);
                }
            }
        }

        /// <summary>
        /// The stored Id under i is not read back, and keys that are missing leave their fields at
        /// their current values. int.Parse and DateTime.Parse throw on malformed text, and that
        /// exception escapes LoadFromJSON with any earlier fields already assigned.
        /// </summary>
        private void LoadFromJSONInternal(Dictionary<string, object> data)
        {
            if (data != null)
            {
                if (data.ContainsKey("l")) ShownOnLaunchTotalCount = int.Parse(data["l"].ToString());
                if (data.ContainsKey("d")) LastDisplayDate = DateTime.Parse(data["d"].ToString(), CultureInfo.InvariantCulture);
                if (data.ContainsKey("gc")) GameplayCounter = int.Parse(data["gc"].ToString());
                if (data.ContainsKey("g")) ShownAfterGameplayTotalCount = int.Parse(data["g"].ToString());
            }
        }

        /// <summary>
        /// Example: with AfterGameplayHowOften 3, AfterGameplayCountPerSession 2 and
        /// AfterGameplayCountTotal 5, the third finished gameplay makes GameplayCounter 3, which
        /// passes. After CountDisplay resets it, three more gameplays are needed, and a third
        /// display in the same session is refused. DEBUG passes regardless of flags and limits, and
        /// any other trigger returns false.
        /// </summary>
        public bool AreConditionsMet(SelrolorCrossPromoTriggerType triggerType)
        {
            if (triggerType == SelrolorCrossPromoTriggerType.ON_LAUNCH)
            {
                if (StaticDataReference.ShouldPopupAppearOnLaunch &&
                    ShownOnLaunchTotalCount < StaticDataReference.OnLaunchCount)
                {
                    return true;
                }
            }
            else if (triggerType == SelrolorCrossPromoTriggerType.AFTER_GAMEPLAY)
            {
                if (StaticDataReference.ShouldPopupAppearAfterGameplay &&
                    ShownAfterGameplayTotalCount < StaticDataReference.AfterGameplayCountTotal &&
                    ShownAfterGameplayThisSessionCount < StaticDataReference.AfterGameplayCountPerSession &&
                    GameplayCounter >= StaticDataReference.AfterGameplayHowOften)
                {
                    return true;
                }
            }
            else if (triggerType == SelrolorCrossPromoTriggerType.DEBUG)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only AFTER_GAMEPLAY changes state here. Launch and debug triggers affect counters only
        /// through CountDisplay, when a popup is chosen.
        /// </summary>
        public void HandleTriggers(SelrolorCrossPromoTriggerType triggerType)
        {
            if (triggerType == SelrolorCrossPromoTriggerType.AFTER_GAMEPLAY)
            {
                GameplayCounter++;
            }
        }

        /// <summary>
        /// Call this only for the promo actually picked. Resetting GameplayCounter restarts the gap
        /// measured against AfterGameplayHowOften, and a DEBUG display changes no counter and only
        /// logs.
        /// </summary>
        public void CountDisplay(SelrolorCrossPromoTriggerType triggerType, bool debugLogging)
        {
            if (triggerType == SelrolorCrossPromoTriggerType.ON_LAUNCH)
            {
                ShownOnLaunchTotalCount++;
            }
            else if (triggerType == SelrolorCrossPromoTriggerType.AFTER_GAMEPLAY)
            {
                GameplayCounter = 0;
                ShownAfterGameplayThisSessionCount++;
                ShownAfterGameplayTotalCount++;
            }

            if (debugLogging)
            {
                Debug.Log("SelrolorCrossPromoPopupData::CountDisplay - trigger: " + triggerType.ToString() +
                          " - cross promo id: " + StaticDataReference.Id.ToString() +
                          " - launch total: " + ShownOnLaunchTotalCount.ToString() + 
                          " - after gameplay this session: " + ShownAfterGameplayThisSessionCount.ToString() +
                          " - after gameplay total: " + ShownAfterGameplayTotalCount.ToString());
            }
        }
    }
}
