/*
 * Builds and refreshes the staff leveling screen, with one card per staff leveling entry, laid out
 * in a parent whose vertical anchors depend on the screen aspect. Start asks the staff service to
 * load static data, and Refresh runs when that data arrives. Build runs once, on the first Update
 * after Awake. Refresh calls UpdateCards, which does nothing until Build has filled cardList.
 * Refresh also toggles a lock overlay based on staff availability and writes the required XP level
 * into the lock text. GetPositionOfStaff returns the screen centre of the card for a staff type
 * and its width relative to the screen.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TdF.Localization;

namespace Selrolor.TdF
{
    public class StaffLevelingController : MonoBehaviour
    {
        [SerializeField]
        private GameObject staffCardPrefab;

        [SerializeField]
        private RectTransform cardsParent;

        [SerializeField]
        private GameObject lockParent;

        [SerializeField]
        private TextMeshProUGUI lockText;

        private List<StaffCardView> cardList;

        /// <summary>
        /// Makes Build run on the first Update after Awake rather than during Awake or Start.
        /// </summary>
        private bool firstEntry = true;

        private void Awake()
        {
            firstEntry = true;
        }

        private void Start()
        {
            Singleton<ServiceLocator>.Instance.Staff.LoadStaffLevelingStaticData(DataReceived);
            Singleton<Controller>.Instance.InitCheck();
        }

        private void Update()
        {
            if (firstEntry)
            {
                firstEntry = false;
                Build();
            }
        }

        private void DataReceived()
        {
            Refresh();
        }

        public void Refresh()
        {
            UpdateCards();
            if (lockParent != null)
            {
                // The overlay is visible while staff is not available to the player.
                lockParent.SetActive(!global::TdF.Player.PlayerInventory.IsStaffAvailable());
            }
            if (lockText != null)
            {
                // Replaces the {1} placeholder with the required level wrapped in a color tag.
                lockText.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_LEVEL_REQUIRED").Replace("{1}", "<color=#FFCE4CFF>" + global::TdF.Player.PlayerInventory.RequiredXPLevelForStaff() + "</color>");
            }
        }

        private void Build()
        {
            // Skips the build when cards already exist, so repeated calls do not duplicate cards.
            if (cardList == null || cardList.Count <= 0)
            {
                List<StaffLevelingData> staffLevelingDataList = Singleton<ServiceLocator>.Instance.Staff.GetStaffLevelingDataList();
                cardList = new List<StaffCardView>();
                for (int i = 0; i < staffLevelingDataList.Count; i++)
                {
                    StaffCardView component = UnityEngine.Object.Instantiate(staffCardPrefab, cardsParent).GetComponent<StaffCardView>();
                    component.BuildCard(staffLevelingDataList[i], null, forUpgradePopup: false);
                    Helpers.ResetAnchorsPositionAndSize(component.transform.GetComponent<RectTransform>());
                    cardList.Add(component);
                }
                // The factor is 1 at aspect 1.33 and 0 at aspect 2.16. A 4:3 screen gives anchors
                // 0.4 to 0.8, and 2.16 gives 0.3 to 0.9. Wider screens give a negative factor and
                // a taller band; for example, aspect 2.5 gives about 0.26 to 0.94.
                float narrowScreenFactor = 1f - (Screen.width / (float)Screen.height - 1.33f) / 0.83f;
                cardsParent.anchorMin = new Vector2(0f, 0.3f + 0.1f * narrowScreenFactor);
                cardsParent.anchorMax = new Vector2(1f, 0.9f - 0.1f * narrowScreenFactor);
                // Clears the offset so the rect follows the new anchors exactly.
                cardsParent.anchoredPosition = Vector2.zero;
            }
        }

        public void UpdateCards()
        {
            if (cardList != null)
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    cardList[i].Refresh();
                }
            }
        }

        public Vector3 GetPositionOfStaff(StaffType staffType, out float widthOfRectangle)
        {
            // Stays 0, with Vector3.zero returned, when no card matches or before Build has run.
            widthOfRectangle = 0f;
            RectTransform rectTransform = null;
            if (cardList != null)
            {
                for (int i = 0; i < cardList.Count; i++)
                {
                    // The loop does not break, so if several cards share a type the last one wins.
                    if (cardList[i].Data.StaticData.StaffType == staffType)
                    {
                        rectTransform = cardList[i].transform.GetComponent<RectTransform>();
                    }
                }
            }
            if (rectTransform != null)
            {
                float aspectRatio = Screen.width / (float)Screen.height;
                Vector3[] corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                Vector3 cornerSum = Vector3.zero;
                float minX = float.MaxValue;
                float maxX = float.MinValue;
                for (int j = 0; j < corners.Length; j++)
                {
                    // On screens wider than 1.95, each corner's x is stretched away from the
                    // screen centre by aspect/1.95; at aspect 2.34, a corner 100 px right of
                    // centre moves to 120 px. Screen.width / 2 uses integer division.
                    float scaledX = (corners[j].x - Screen.width / 2) * (aspectRatio > 1.95f ? aspectRatio / 1.95f : 1f) + Screen.width / 2;
                    cornerSum += new Vector3(scaledX, corners[j].y, corners[j].z);
                    if (scaledX < minX)
                    {
                        minX = scaledX;
                    }
                    if (scaledX > maxX)
                    {
                        maxX = scaledX;
                    }
                }
                // The width is a fraction of the screen width, measured on the stretched x values.
                widthOfRectangle = (maxX - minX) / Screen.width;
                // The average of the four corners gives the rect's centre.
                return cornerSum / corners.Length;
            }
            return Vector3.zero;
        }
    }
}
