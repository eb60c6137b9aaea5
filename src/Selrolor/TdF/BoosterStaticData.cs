/*
 * Holds per-booster configuration and offers static helpers that read the GameDataManager booster
 * list or live gameplay state. The time and modifier lookups use the first entry of the matching
 * type. FindTargetCyclistInGame picks the leading cyclist by x position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// All information about all boosters
    /// </summary>
    public class BoosterStaticData
    {
        public BoosterType BoosterType;
        public bool Active;
        public string TitleId;
        public string DescriptionId;
        public int Pack1Quantity;
        public int Pack1Price;
        public int Pack1Bonus;
        public int Pack2Quantity;
        public int Pack2Price;
        public int Pack2Bonus;
        public int Pack3Quantity;
        public int Pack3Price;
        public int Pack3Bonus;
        public float GameEffectModifier;
        public float GameEffectTime;

        /// <summary>
        /// Enum value 0 loads nothing. Any other value loads the sprite named by its numeric value
        /// from the "generic-booster-card-assets" bundle.
        /// </summary>
        public static void LoadCorrectIcon(Image image, BoosterType boosterType)
        {
            var value = (int)boosterType;
            if (value == 0)
                return;

            global::TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(image, "generic-booster-card-assets", value.ToString(), false, true);
        }

        /// <summary>
        /// Returns 0 when no entry of that type exists.
        /// </summary>
        public static float GetBoosterTime(BoosterType boosterType)
        {
            BoosterStaticData boosterStaticData = GameDataManager.Instance.BoostersDataList.Find(b => b.BoosterType == boosterType);
            return boosterStaticData != null ? boosterStaticData.GameEffectTime : 0;
        }
        /// <summary>
        /// Falls back to 1 rather than 0 when no entry exists.
        /// </summary>
        public static float GetBoosterModifier(BoosterType boosterType)
        {
            BoosterStaticData boosterStaticData = GameDataManager.Instance.BoostersDataList.Find(b => b.BoosterType == boosterType);
            return boosterStaticData != null ? boosterStaticData.GameEffectModifier : 1;
        }

        /// <summary>
        /// For the cannonball, dancer and shark types, returns the player cyclist in the main
        /// player group with the greatest x position. For allies, it returns the non-player peloton
        /// cyclist with the greatest x. For any other type, or when there are no candidates, it
        /// returns null.
        /// </summary>
        public static Cyclist FindTargetCyclistInGame(BoosterType boosterType)
        {
            if(boosterType == BoosterType.BOOSTER_TYPE_1_CANNONBALL
                || boosterType == BoosterType.BOOSTER_TYPE_4_DANCER
                || boosterType == BoosterType.BOOSTER_TYPE_5_SHARK)
            {
                List<Cyclist> playerCyclists = GameplayController.Instance.Cyclists.FindAll(c => c.IsPlayerCyclist && !c.IsNotInMainPlayerGroup());
                if (playerCyclists != null && playerCyclists.Count > 0)
                {
                    // OrderByDescending is stable, so when two cyclists have equal x, the one
                    // earlier in the list wins.
                    List<Cyclist> sortedPlayerCyclists = playerCyclists.OrderByDescending(c => c.Position.x).ToList();
                    return sortedPlayerCyclists[0];
                }
            }
            else if(boosterType == BoosterType.BOOSTER_TYPE_9_ALLIES)
            {
                List<Cyclist> peletonCyclists = GameplayController.Instance.Peloton.Cyclists.FindAll(c => !c.IsPlayerCyclist);
                if (peletonCyclists != null && peletonCyclists.Count > 0)
                {
                    List<Cyclist> sortedPeletonCyclists = peletonCyclists.OrderByDescending(c => c.Position.x).ToList();
                    return sortedPeletonCyclists[0];
                }
            }

            return null;
        }
    }
}
