/*
 * Prepares the clan event screen shown before a race. It fills a row of rider slots from the team
 * the player picked for the event, shows the event's stamina cost, and passes the event with its
 * stage and weather data to the stage details view. The Play button, wired in the inspector, hands
 * control back to the clan event controller to start the race.
 */
using Selrolor.Social.Clans;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Selrolor.TdF
{
    public class ClanEventBeforeGameplay : MonoBehaviour
    {
        [SerializeField] private ClanEventController clanEventController;

        [SerializeField] private ClanEventStageDetails stageDetails;

        [SerializeField] private Transform selectedRidersParent;
        [SerializeField] private GameObject selectedRiderPrefab;

        [SerializeField] private TextMeshProUGUI staminaCost;

        /// <summary>
        /// Number of rider slots built on the first Setup; it also caps how many selected ids can
        /// be shown.
        /// </summary>
        public const int SELECTED_RIDERS_COUNT = 5;

        private ClanEventData currentEventData = null;

        private List<ClanEventSelectedCyclistView> selectedCyclistsViewList = new List<ClanEventSelectedCyclistView>();

        #region Update Before Gameplay

        public void Setup(ClanEventData _currentEventData)
        {
            currentEventData = _currentEventData;

            // Slots are built only once. Later calls reuse them, so calling Setup again does not
            // add more children under the parent.
            if (selectedCyclistsViewList == null || selectedCyclistsViewList.Count <= 0)
            {
                for (int i = 0; i < SELECTED_RIDERS_COUNT; i++)
                {
                    ClanEventSelectedCyclistView newSelectedCyclist = Instantiate(selectedRiderPrefab, selectedRidersParent).GetComponent<ClanEventSelectedCyclistView>();

                    // Each new slot starts empty (null) until a selected rider fills it below.
                    newSelectedCyclist.Setup(null);
                    selectedCyclistsViewList.Add(newSelectedCyclist);
                }
            }
            // Fills slots by index up to whichever count is smaller. For example, three selected
            // ids fill slots 0 to 2, and slots 3 and 4 are not touched.
            for (int i = 0; i < selectedCyclistsViewList.Count && i < currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds.Count; i++)
            {
                // Static data is found by matching the id in a linear search over the whole
                // cyclist list.
                CyclistStaticData cyclistStaticData = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == currentEventData.PlayerDataReference.CurrentlySelectedTeamCyclistsIds[i]);
                selectedCyclistsViewList[i].Setup(new CyclistData(cyclistStaticData,null));
            }

            staminaCost.text = currentEventData.StaticDataReference.StaminaCost.ToString();

            stageDetails.Setup(currentEventData, GameDataManager.Instance.MultiplayerStateData.FindClanEventEtapeData(), GameDataManager.Instance.MultiplayerStateData.FindClanEventWeatherConfigData());
        }

        #endregion

        #region UI

        //called from the unity inspector
        public void PlayTapped()
        {
            clanEventController.StartGameplay();
        }
        #endregion
    }
}
