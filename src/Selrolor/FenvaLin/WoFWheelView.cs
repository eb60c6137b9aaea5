/*
 * Lays out the wheel's reward slices and rotates them. SetData clears every existing entry; for a
 * non-empty reward list it then grows the entry pool with prefab instances and gives each reward a
 * slice angle and a background color. Entries beyond the reward count keep the cleared data. The
 * rotation is stored as given and applied to the wheel background. New entries are parented to
 * that background, so they turn with it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Selrolor.WheelOfFortune;
using Selrolor.TdF;

namespace Selrolor.FenvaLin
{
    public class WoFWheelView : MonoBehaviour
    {
        [Header("References")]

        [SerializeField]
        private List<WoFRewardEntry> RewardsEntries;
        [SerializeField]
        private RectTransform WheelBg;
        [SerializeField]
        private RectTransform WheelOutline;

        [Header("Prefabs")]

        [SerializeField]
        private WoFRewardEntry EntryPrefab;

        [Header("Parameters")]

        [SerializeField]
        private float initialRotation;
        [SerializeField]
        private Color[] freeBgColors;
        [SerializeField]
        private Color[] premiumBgColors;

        private WoFConfiguration rewardsConfiguration;
        private float currentRotationInDegrees;

        public float GetRotationInDegrees()
        {
            return currentRotationInDegrees;
        }

        public void SetRotationInDegrees(float _currentRotation)
        {
            currentRotationInDegrees = _currentRotation;
            // Values below initialRotation are held at it. With initialRotation 15, a rotation of
            // 10 shows as 15 and 100 shows as 100, while GetRotationInDegrees still returns the
            // raw 10.
            WheelBg.localRotation = Quaternion.Euler(0, 0, initialRotation + Mathf.Max(0, currentRotationInDegrees - initialRotation));
        }

        public void SetData(WoFConfiguration _configuration)
        {
            rewardsConfiguration = _configuration;
            DisableAllRewardEntries();

            if (rewardsConfiguration != null && rewardsConfiguration.RewardsList != null && rewardsConfiguration.RewardsList.Count > 0)
            {
                CreateMoreEntiresIfNeeded();
                AssignNewDataToEntries();
            }
        }

        public void GreyOutRewards(TdF.WoFRewardTdF wonReward)
        {
            for (int i = 0; i < RewardsEntries.Count; i++)
            {
                RewardsEntries[i].GreyOutWhenNotWon(wonReward);
            }
        }

        private void DisableAllRewardEntries()
        {
            for (int i = 0; i < RewardsEntries.Count; i++)
            {
                RewardsEntries[i].SetData(null, Color.white, false);
            }
        }

        private void CreateMoreEntiresIfNeeded()
        {
            // New entries start inactive, sit at the parent's origin with no size offset, and stay
            // in RewardsEntries so later calls reuse them. The pool never shrinks.
            while (rewardsConfiguration.RewardsList.Count > RewardsEntries.Count)
            {
                WoFRewardEntry newEntry = Instantiate(EntryPrefab);
                RectTransform newEntryRect = newEntry.GetComponent<RectTransform>();
                newEntryRect.SetParent(WheelBg);
                newEntryRect.localScale = Vector3.one;
                newEntryRect.anchoredPosition3D = Vector3.zero;
                newEntryRect.sizeDelta = Vector2.zero;
                newEntry.gameObject.SetActive(false);
                RewardsEntries.Add(newEntry);
            }

            WheelOutline.SetAsLastSibling(); //outline has to be on top of other cells
        }

        private void AssignNewDataToEntries()
        {
            // With 8 rewards each slice spans 45 degrees, a length of 0.5 in quarter-turn units,
            // and entry i is rotated by i * 45. Colors cycle through the palette by index, so 3
            // colors give 0,1,2,0,1,2,0,1.
            float rewardFragmentAngle = 360f / rewardsConfiguration.RewardsList.Count;
            float rewardFragmentLength = rewardFragmentAngle / 90f;

            // As on the screen, a price of 0 selects the free palette.
            bool freeConfig = rewardsConfiguration.PriceInTokens == 0;
            Color[] currentBgColor = freeConfig ? freeBgColors : premiumBgColors;

            for (int i = 0; i < rewardsConfiguration.RewardsList.Count; i++)
            {
                RewardsEntries[i].SetData(rewardsConfiguration.RewardsList[i] as TdF.WoFRewardTdF, currentBgColor[i % currentBgColor.Length], freeConfig);
                RewardsEntries[i].SetWidthAndRotation(rewardFragmentLength, i * rewardFragmentAngle);
            }
        }
    }
}
