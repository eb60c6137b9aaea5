/*
 * Builds and opens a popup that lists a bike-parts event's rewards: bike parts grouped by part
 * type and level, plus soft and hard currency. Setup stores the close callback, colors and shows
 * the level headers for the levels present in the reward list, and configures one row per part
 * type. It then toggles the currency blocks and resizes the rewards area to the number of rows
 * used before opening. TransitionOut disables the popup and runs the stored callback.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using UIManager;
using DG.Tweening;
using Selrolor.FenvaLin;

namespace Selrolor.TdF
{
    public class BikePartsEventClaimPopup : AbstractModalController
    {
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private RectTransform rewardsParent;

        [Header("Bike rewards")]
        [SerializeField] private GameObject bikeRewardParent;
        /// <summary>
        /// Index i must line up with BikePartType value i, because Setup casts the list index to
        /// the enum.
        /// </summary>
        [SerializeField] private List<BikePartRewardViewWithAllLevels> bikeRewards;
        /// <summary>
        /// Header entry i stands for part level i + 2, so levels 2 to 10 use up to nine labels.
        /// levelsColors is read with the same index.
        /// </summary>
        [SerializeField] private List<TextMeshProUGUI> levelsLabels;
        [SerializeField] private List<UnityEngine.UI.Image> levelsLabelsBackgrounds;
        [SerializeField] private List<Color> levelsColors;

        [Header("Soft currency rewards")]
        [SerializeField] private TextMeshProUGUI softRewardLabel;
        [SerializeField] private GameObject softRewardParent;

        [Header("Hard currency rewards")]
        [SerializeField] private TextMeshProUGUI hardRewardLabel;
        [SerializeField] private GameObject hardRewardParent;

        /// <summary>
        /// Replaced by each Setup and run on every TransitionOut.
        /// </summary>
        private Action callback;

        public void Setup(
                            Action _callback,
                            string popupTitleLocId,
                            List<BikePartItemReward> bikePartsReward,
                            int softReward,
                            int hardReward
                          )
        {
            callback = _callback;

            titleLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(popupTitleLocId);

            // The loop stops at the shorter list, so any extra labels keep their prefab color.
            for (int i = 0; i < levelsLabels.Count && i < levelsColors.Count; ++i)
            {
                levelsLabels[i].color = levelsColors[i];
            }

            int maxLevelReached = 0;
            int maxLevel = 0;
            // A level header is shown only if some reward has level i + 2. maxLevel ends as the
            // index of the highest shown header, or 0 when none is shown. For rewards at levels 2
            // and 4, headers 0 and 2 show and maxLevel is 2.
            for (int i = 0; i < levelsLabels.Count && i < levelsLabelsBackgrounds.Count; ++i)
            {
                bool shouldBeActive = bikePartsReward.Find(b => b.Item.Level == i + 2) != null;
                levelsLabels[i].gameObject.SetActive(shouldBeActive);
                levelsLabelsBackgrounds[i].gameObject.SetActive(shouldBeActive);

                if (shouldBeActive)
                {
                    maxLevel = i;
                }
            }

            bikeRewardParent.SetActive(bikePartsReward.Count > 0);

            // Each row gets the reward for its type at each of levels 2 to 10 (null where Find
            // finds none), along with maxLevel and the shared colors.
            for (int i = 0; i < bikeRewards.Count; ++i)
            {
                var type = (BikePartType)i;

                bikeRewards[i].Setup(
                                        maxLevel,
                                        type,
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 2),
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 3),
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 4),
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 5),
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 6),
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 7),
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 8),
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 9),
                                        bikePartsReward.Find(b => b.Item.Type == type && b.Item.Level == 10),
                                        levelsColors
                                    );
            }

            softRewardLabel.text = softReward.ToString();
            softRewardParent.SetActive(softReward > 0);

            hardRewardLabel.text = hardReward.ToString();
            hardRewardParent.SetActive(hardReward > 0);

            // Rows are counted as maxLevel + 1, plus two for each currency block shown, and the
            // anchors slide with progress clamped to 0..1. Example: maxLevel 2 with only soft
            // currency gives 5 rows and progress 0.2, so anchorMin y is 0.176 and anchorMax y is
            // 0.88. Three rows or fewer give progress 0.
            int usedRows = maxLevel + 1 + (softReward > 0 ? 2 : 0) + (hardReward > 0 ? 2 : 0);
            float progress = Mathf.Max(0, Mathf.Min(1, (usedRows - 3) / 10.0f));
            rewardsParent.anchorMin = new Vector2(0.0f, 0.22f - 0.22f * progress);
            rewardsParent.anchorMax = new Vector2(1.0f, 1.0f - 0.14999998f * (1 - progress));
            // With no bike parts at all, fixed anchors replace the computed ones, and the area is
            // taller when both currencies are shown.
            if (bikePartsReward.Count <= 0)
            {
                bool softAndHardRewards = softReward > 0 && hardReward > 0;
                rewardsParent.anchorMin = new Vector2(0.0f, softAndHardRewards ? 0.42f : 0.49f);
                rewardsParent.anchorMax = new Vector2(1.0f, 0.81f);
            }
            // Zeroing the anchored position makes the area follow the new anchors exactly.
            rewardsParent.anchoredPosition = Vector2.zero;

            Open();
        }

        /// <summary>
        /// Overrides without calling the base, so this transition only disables the popup and runs
        /// the callback given to Setup.
        /// </summary>
        public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
        {
            Disable();
            if (callback != null)
            {
                callback();
            }
        }

        public void ClaimButtonTapped()
        {
            Close();
        }
    }
}
