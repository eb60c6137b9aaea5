/*
 * Clan event rider list that sums the overall value of the listed cyclists into a total power. It
 * shows the total in a label whenever the cyclist data is reset, and passes it with the list to
 * the clan event controller when assign all is tapped.
 */
using TMPro;
using TdF.Localization;
using UnityEngine;

namespace Selrolor.TdF
{
    public class ClanEventRidersList : RiderSelectionFilters
    {
        [SerializeField] private ClanEventController clanEventController;
        [SerializeField] private TextMeshProUGUI totalPowerLabel;

        public override void Awake()
        {
            // Set before base.Awake so that the base class already sees it during its own Awake.
            noActionPossible = true;
            base.Awake();
        }

        public void AssignAllButtonTapped()
        {
            clanEventController.AssignAllButtonTapped(GetTotalPower(), currentCyclistsData);
        }

        /// <summary>
        /// Sums GetOverallValueAsInt over the list; an empty list gives 0.
        /// </summary>
        private int GetTotalPower()
        {
            int totalPower = 0;
            for (int i = 0; i < currentCyclistsData.Count; ++i)
            {
                totalPower += currentCyclistsData[i].GetOverallValueAsInt();
            }

            return totalPower;
        }

        public override void ResetCyclistData()
        {
            base.ResetCyclistData();
            totalPowerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_CLAN_EVENT_TOTAL_POWER").ToLower() + ": <color=#ffbb00>" + GetTotalPower().ToString() + "</color>";
        }
    }
}
