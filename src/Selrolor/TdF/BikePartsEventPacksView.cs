/*
 * Shows the five reward packs of a bike-parts event along with the player's points against each
 * threshold. Setup walks the packs from the highest level down. Only the highest pack the score
 * has reached is highlighted, and the progress bar is hidden on every pack above the next target.
 * PackTapped uses the static data saved by Setup to open the shop pack modal for the chosen
 * reward.
 */
using UnityEngine;
using UnityEngine.UI;
using Selrolor.Resources;

namespace Selrolor.TdF
{
    public class BikePartsEventPacksView : MonoBehaviour
    {
        [SerializeField] private PackEventPackView reward1;
        [SerializeField] private PackEventPackView reward2;
        [SerializeField] private PackEventPackView reward3;
        [SerializeField] private PackEventPackView reward4;
        [SerializeField] private PackEventPackView reward5;
        /// <summary>
        /// Optional; the points text is skipped when this is not assigned.
        /// </summary>
        [SerializeField] private TMPro.TextMeshProUGUI pointsLabel;

        /// <summary>
        /// Saved by Setup and read by PackTapped; it stays null, and taps do nothing, until Setup
        /// receives non-null data.
        /// </summary>
        private BikePartsEventStaticData staticData;

        public void Setup(BikePartsEventStaticData _staticData, int currentScore, int previousScore)
        {
            if(_staticData != null)
            {
                staticData = _staticData;

                if(pointsLabel != null)
                {
                    // {1} becomes the current score in a color tag, and {2} becomes the level 5
                    // threshold, used as the total to reach.
                    pointsLabel.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_PACK_EVENT_YOUR_POINTS")
                                                                                 .Replace("{1}", "<color=#E2B503FF>" + currentScore + "</color>")
                                                                                 .Replace("{2}", staticData.RewardLevel5.PointsNeededToGetReward.ToString());
                }

                // Each call passes on whether a higher pack was already highlighted. After a level
                // is set up with no highlight found yet, the level above it loses its progress
                // bar, so only the next target keeps one. Example with thresholds 100 to 500 and a
                // score of 150: levels 5 to 3 lose their bars, level 1 is highlighted and level 2
                // keeps its bar. With a score of 500 or more, level 5 is highlighted and no bar is
                // hidden.
                bool highlightedPackFoundAlready = false;
                highlightedPackFoundAlready = SetupPackView(reward5, _staticData, _staticData.RewardLevel5, currentScore, previousScore, highlightedPackFoundAlready);
                highlightedPackFoundAlready = SetupPackView(reward4, _staticData, _staticData.RewardLevel4, currentScore, previousScore, highlightedPackFoundAlready);

                if (!highlightedPackFoundAlready)
                {
                    reward5.HideProgressBar();
                }

                highlightedPackFoundAlready = SetupPackView(reward3, _staticData, _staticData.RewardLevel3, currentScore, previousScore, highlightedPackFoundAlready);

                if (!highlightedPackFoundAlready)
                {
                    reward4.HideProgressBar();
                }

                highlightedPackFoundAlready = SetupPackView(reward2, _staticData, _staticData.RewardLevel2, currentScore, previousScore, highlightedPackFoundAlready);

                if (!highlightedPackFoundAlready)
                {
                    reward3.HideProgressBar();
                }

                highlightedPackFoundAlready = SetupPackView(reward1, _staticData, _staticData.RewardLevel1, currentScore, previousScore, highlightedPackFoundAlready);

                if (!highlightedPackFoundAlready)
                {
                    reward2.HideProgressBar();
                }
            }
            else
            {
                Debug.LogError("BikePartsEventPacksView::Setup - staticData is null!");
            }
        }

        private bool SetupPackView(PackEventPackView packView, BikePartsEventStaticData staticData, BikePartsRewardStaticData packRewardStaticData,
                                    int currentScore, int previousScore, bool highlightedPackFoundAlready)
        {
            // A pack is highlighted only if no higher pack was and the score meets its threshold.
            // The current and previous fill ratios are each clamped to 0..1; for example, 150 of
            // 200 gives 0.75. A missing reward pack passes null id and image values.
            bool highlighted = !highlightedPackFoundAlready && currentScore >= packRewardStaticData.PointsNeededToGetReward;
            packView.Setup(packRewardStaticData.RewardPack != null ? packRewardStaticData.RewardPack.PackId : null,
                            packRewardStaticData.RewardPack != null ? packRewardStaticData.RewardPack.ImageName : null,
                            packRewardStaticData.RewardPack != null ? packRewardStaticData.RewardPack.ImageBundleName : null,
                            packRewardStaticData.PointsNeededToGetReward,
                            highlighted, highlightedPackFoundAlready,
                            Mathf.Min(1.0f, Mathf.Max(0.0f, currentScore / (float)packRewardStaticData.PointsNeededToGetReward)),
                            Mathf.Min(1.0f, Mathf.Max(0.0f, previousScore / (float)packRewardStaticData.PointsNeededToGetReward)));

            // Once this is true, it stays true for every lower pack.
            return highlightedPackFoundAlready || highlighted;
        }
        
        /// <summary>
        /// index goes straight to GetPackReward; a null result, or a tap before Setup, opens
        /// nothing.
        /// </summary>
        public void PackTapped(int index)
        {
            if (this.staticData != null)
            {
                BikePartsRewardStaticData packRewardStaticData = this.staticData.GetPackReward(index);
                if(packRewardStaticData != null)
                {
                    ScreenManager.Instance.BuyShopPackModal.setDataForBikePartsPack(packRewardStaticData.RewardPack, packRewardStaticData.SoftReward, packRewardStaticData.HardReward, justPreview: false);
                    ScreenManager.Instance.BuyShopPackModal.Open();
                }
            }
        }
    }
}
