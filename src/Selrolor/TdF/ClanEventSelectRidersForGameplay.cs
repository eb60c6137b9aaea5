/*
 * This screen fills the inherited card list with the event's eligible riders and turns each card's
 * button into a select or deselect toggle. Setup must run first; it stores the event data, wires
 * the confirm button, hides the details popup and calls the inherited Refresh. The selection lives
 * in the player's CurrentlySelectedTeamCyclistsIds list, which is edited in place. Card taps and
 * the confirm button read that list, and clanEventController is told once it holds enough riders.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
    /// <summary>
    /// Picks the five riders of the next club event race among the riders assigned to the event
    /// and not used yet; a tap on a card adds or removes the rider. Confirming with five picked
    /// goes on to the race details.
    /// </summary>
    public class ClanEventSelectRidersForGameplay : RiderSelectionFilters
    {
        [SerializeField] private ClanEventController clanEventController;
        [SerializeField] private Button confirmButton;
        [SerializeField] private GameObject detailsPopup;

        /// <summary>
        /// This is set by Setup, and the rider list, the card taps and the confirm checks all read
        /// the player's ID lists through it.
        /// </summary>
        private ClanEventData currentEventData;

        public void Setup(ClanEventData _currentEventData)
        {
            currentEventData = _currentEventData;
            if (confirmButton != null)
            {
                confirmButton.onClick.RemoveAllListeners();
                confirmButton.onClick.AddListener(ConfirmTapped);
            }
            // Each Setup starts with the details popup hidden.
            ClosePopup();
            Refresh();
            RefreshConfirmButton();
        }

        public override void ResetCyclistData()
        {
            // A fresh list is built each time, so missing event or player data gives an empty list
            // rather than the previous riders.
            currentCyclistsData = new List<CyclistData>();
            if (currentEventData == null || currentEventData.PlayerDataReference == null)
            {
                return;
            }
            ClanEventDataPlayer player = currentEventData.PlayerDataReference;
            // Riders come out in the order of the static cyclist list, not the order of the
            // assigned IDs.
            foreach (CyclistStaticData staticData in Singleton<GameDataManager>.Instance.CyclistsStaticDataList)
            {
                // A missing list counts as no match: a null assigned list offers no rider, and a
                // null used list excludes none.
                bool assigned = player.AssignedCyclistsIds != null && player.AssignedCyclistsIds.Contains(staticData.CyclistId);
                bool used = player.UsedCyclistsIds != null && player.UsedCyclistsIds.Contains(staticData.CyclistId);
                if (assigned && !used)
                {
                    currentCyclistsData.Add(new CyclistData(staticData, null));
                }
            }
        }

        protected override bool buildCard(int cardID, int dataID)
        {
            // The clan flag is set before the base build runs, and it stays set even when that
            // build returns false.
            cardList[cardID].IsForClan = true;
            if (!base.buildCard(cardID, dataID))
            {
                return false;
            }
            // The rider ID is taken when the card is built, so the tap handler keeps this rider
            // even if the data list changes later.
            int cyclistId = currentCyclistsData[dataID].StaticData.CyclistId;
            // Earlier handlers are cleared so that a reused card toggles only its current rider.
            cardList[cardID].actionButton.onClick.RemoveAllListeners();
            cardList[cardID].actionButton.onClick.AddListener(() => CyclistTapped(cyclistId));
            return true;
        }

        public void CyclistTapped(int cyclistId)
        {
            // For example, with five riders picked, tapping an unpicked rider does nothing, and
            // tapping a picked one removes it and frees a slot.
            List<int> selected = currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds;
            if (selected.Contains(cyclistId))
            {
                selected.Remove(cyclistId);
            }
            else if (selected.Count < ClanEventBeforeGameplay.SELECTED_RIDERS_COUNT)
            {
                selected.Add(cyclistId);
            }
            updateCardPage();
            RefreshConfirmButton();
        }

        public void ConfirmTapped()
        {
            // The count is checked again here, so a call while the button is disabled still has no
            // effect.
            if (currentEventData != null && currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Count >= ClanEventBeforeGameplay.SELECTED_RIDERS_COUNT)
            {
                clanEventController.RidersForGameplaySelected();
            }
        }

        public void OpenPopup()
        {
            if (detailsPopup != null)
            {
                detailsPopup.SetActive(true);
            }
        }

        public bool IsDetailsPopupVisible()
        {
            return detailsPopup != null && detailsPopup.activeSelf;
        }

        public void ClosePopup()
        {
            if (detailsPopup != null)
            {
                detailsPopup.SetActive(false);
            }
        }

        private void RefreshConfirmButton()
        {
            if (confirmButton != null)
            {
                // This uses the same rule as ConfirmTapped, so the button is enabled exactly when
                // confirming would proceed.
                confirmButton.interactable = currentEventData != null && currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Count >= ClanEventBeforeGameplay.SELECTED_RIDERS_COUNT;
            }
        }
    }
}
