/*
 * Shows a confirmation modal before a rider is sold. Setup stores the rider id, the reward bundle
 * and two callbacks, builds a rider card and a bike card from the same static rider record, fills
 * the reward labels and opens the popup through the screen manager. Both card views come from one
 * prefab, are created on the first Setup and are reused on later calls. ConfirmTapped and
 * CancelTapped each run their stored callback, if one is set, and then close the modal, so Setup
 * must run before either button is used.
 */
using System;
using TMPro;
using UnityEngine;

namespace Selrolor.TdF
{
    public class SellRiderConfirmationPopup : AbstractModalController
    {
        [SerializeField]
        private GameObject cardPrefab;

        [SerializeField]
        private RectTransform cyclistCardParent;

        [SerializeField]
        private RectTransform bikeCardParent;

        [SerializeField]
        private GameObject rewardsParent;

        [SerializeField]
        private TextMeshProUGUI softRewardLabel;

        [SerializeField]
        private TextMeshProUGUI hardRewardLabel;

        [SerializeField]
        private TextMeshProUGUI bikePartsRewardLabel;

        private CyclistCardView cyclistCardView;

        private CyclistCardView bikeCardView;

        private int cyclistId;

        private SellingCyclistReward rewards;

        private Action confirmCallback;

        private Action cancelCallback;

        public void Setup(int _cyclistId, SellingCyclistReward _rewards, Action _confirmCallback, Action _cancelCallback)
        {
            cyclistId = _cyclistId;
            rewards = _rewards;
            confirmCallback = _confirmCallback;
            cancelCallback = _cancelCallback;
            // Looks up the static record whose CyclistId matches the stored id and wraps it with
            // null as the second argument.
            CyclistData data = new CyclistData(Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find((CyclistStaticData c) => c.CyclistId == cyclistId), null);
            if (data != null)
            {
                if (cyclistCardView == null)
                {
                    // Created only once; later Setup calls rebuild the existing view instead of
                    // instantiating a new one.
                    cyclistCardView = UnityEngine.Object.Instantiate(cardPrefab, cyclistCardParent).GetComponent<CyclistCardView>();
                    Helpers.ResetAnchorsPositionAndSize(cyclistCardView.GetComponent<RectTransform>());
                }
                cyclistCardView.IsForScoutingPopup = true;
                cyclistCardView.buildCard(data, isPlayerCyclist: true);
                cyclistCardView.HideAllStates();
                if (bikeCardView == null)
                {
                    bikeCardView = UnityEngine.Object.Instantiate(cardPrefab, bikeCardParent).GetComponent<CyclistCardView>();
                    Helpers.ResetAnchorsPositionAndSize(bikeCardView.GetComponent<RectTransform>());
                }
                bikeCardView.IsForScoutingPopup = true;
                // Uses the same prefab and data as the rider card; IsForBike switches this
                // instance to the bike presentation.
                bikeCardView.IsForBike = true;
                bikeCardView.buildCard(data, isPlayerCyclist: true);
                bikeCardView.HideAllStates();
                // Hidden by default, so a null reward bundle leaves no reward row visible.
                rewardsParent.SetActive(value: false);
                if (rewards != null)
                {
                    // Bike parts of levels 2 to 10 are shown as one total; for example, 3 level-2
                    // parts and 1 level-5 part display as 4.
                    int bikePartsRewardCount = rewards.BikePartsLvl2Reward + rewards.BikePartsLvl3Reward + rewards.BikePartsLvl4Reward + rewards.BikePartsLvl5Reward + rewards.BikePartsLvl6Reward + rewards.BikePartsLvl7Reward + rewards.BikePartsLvl8Reward + rewards.BikePartsLvl9Reward + rewards.BikePartsLvl10Reward;
                    softRewardLabel.text = rewards.SoftReward.ToString();
                    hardRewardLabel.text = rewards.HardReward.ToString();
                    bikePartsRewardLabel.text = bikePartsRewardCount.ToString();
                    // Each label's grandparent holds the whole reward row, which is hidden when
                    // that amount is zero.
                    softRewardLabel.transform.parent.parent.gameObject.SetActive(rewards.SoftReward > 0);
                    hardRewardLabel.transform.parent.parent.gameObject.SetActive(rewards.HardReward > 0);
                    bikePartsRewardLabel.transform.parent.parent.gameObject.SetActive(bikePartsRewardCount > 0);
                    // The group shows when at least one of the three amounts is positive.
                    rewardsParent.SetActive(rewards.SoftReward > 0 || rewards.HardReward > 0 || bikePartsRewardCount > 0);
                }
                global::ScreenManager.Instance.OpenInteractiveElement(this);
            }
        }

        public void ConfirmTapped()
        {
            if (confirmCallback != null)
            {
                // The callback runs before Close, while the popup is still open.
                confirmCallback();
            }
            Close();
        }

        public void CancelTapped()
        {
            if (cancelCallback != null)
            {
                cancelCallback();
            }
            Close();
        }
    }
}
