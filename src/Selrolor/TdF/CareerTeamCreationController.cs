/*
 * Lets the player pick five owned riders for the selected career competition. OnEnable creates the
 * five slot views once, clears the selection, sets up the play button and rebuilds the owned-rider
 * pool through ResetCyclistData. The pool copies one CyclistData for each static cyclist the
 * inventory owns. currentCyclistsData, inherited from the base class, holds the same riders sorted
 * by overall value, highest first, and buildCard reads from it. Tapping a card toggles that rider
 * in or out of the selection. Once five riders are picked, they are written into the competition's
 * slots in order and the start button becomes interactable.
 */
using System.Collections.Generic;
using System.Linq;
using TdF.Player;
using TdF.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.TdF
{
	public class CareerTeamCreationController : RiderSelectionFilters
	{
		[SerializeField]
		private StagesScreen stageScreenReference;

		[SerializeField]
		private Transform selectedRidersParent;

		[SerializeField]
		private GameObject selectedRiderPrefab;

		[SerializeField]
		private List<Image> compatibilityProgressBarElements;

		[SerializeField]
		private Button startButton;

		[SerializeField]
		private TextMeshProUGUI startButtonLabel;

		[SerializeField]
		private TextMeshProUGUI startButtonCostLabel;

		private List<CyclistData> allCyclistsData = new List<CyclistData>();

		private List<ClanEventSelectedCyclistView> selectedCyclistsViewList = new List<ClanEventSelectedCyclistView>();

		private List<CyclistData> selectedCyclists = new List<CyclistData>();

		private void OnEnable()
		{
			// The five slot views are created only the first time. Later enables reuse them.
			if (selectedCyclistsViewList == null || selectedCyclistsViewList.Count <= 0)
			{
				for (int i = 0; i < 5; i++)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(selectedRiderPrefab, selectedRidersParent);
					ClanEventSelectedCyclistView component = gameObject.GetComponent<ClanEventSelectedCyclistView>();
					component.Setup(null, null);
					selectedCyclistsViewList.Add(component);
				}
			}
			selectedCyclists.Clear();
			CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
			CareerTeamController.SetupPlayButton(selectedCompetition, startButtonCostLabel, startButtonLabel, startButton, stageScreenReference);
			// Setting the pool to null makes ResetCyclistData rebuild it from the inventory, so
			// riders acquired since the last visit appear.
			allCyclistsData = null;
			ResetCyclistData();
			updateCardPage();
		}

		public override void ResetCyclistData()
		{
			if (allCyclistsData == null || allCyclistsData.Count <= 0)
			{
				allCyclistsData = new List<CyclistData>();
				List<CyclistItem> ownedCyclists = Singleton<PlayerInventory>.Instance.GetOwnedCyclists();
				for (int i = 0; i < Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Count; i++)
				{
					CyclistStaticData cyclistStaticData = Singleton<GameDataManager>.Instance.CyclistsStaticDataList[i];
					// The pool follows the order of the static cyclist list and keeps only riders
					// whose id is found among the owned items.
					if (ownedCyclists.Find((CyclistItem ci) => ci.CyclistId == cyclistStaticData.CyclistId) != null)
					{
						allCyclistsData.Add(new CyclistData(cyclistStaticData, null));
					}
				}
			}
			currentCyclistsData = new List<CyclistData>();
			currentCyclistsData.AddRange(allCyclistsData);
			currentCyclistsData = currentCyclistsData.OrderByDescending((CyclistData c) => c.GetOverallValueAsInt()).ToList();
			RefreshSelectedRiders();
		}

		private void RefreshSelectedRiders()
		{
			for (int i = 0; i < selectedCyclistsViewList.Count; i++)
			{
				// Slots past the number of selected riders get id -1. That id matches no rider, so
				// Find returns null and the slot is set up with null.
				int cyclistId = ((i < selectedCyclists.Count) ? selectedCyclists[i].StaticData.CyclistId : (-1));
				selectedCyclistsViewList[i].Setup(allCyclistsData.Find((CyclistData c) => c.StaticData.CyclistId == cyclistId), SelectedCyclistTapped);
			}
			if (cardList != null)
			{
				for (int j = 0; j < cardList.Count; j++)
				{
					int id = ((cardList[j].cyclistModel != null) ? cardList[j].cyclistModel.StaticData.CyclistId : (-1));
					cardList[j].IsClanEventSelected = selectedCyclists.Find((CyclistData c) => c.StaticData.CyclistId == id) != null;
					cardList[j].updateState();
				}
			}
			CareerTeamController.SetupCompatibilityBar(compatibilityProgressBarElements, selectedCyclists);
			// Start is allowed only at five riders. selectedCardID never adds more than five.
			startButton.interactable = selectedCyclists.Count >= 5;
		}

		protected override bool buildCard(int cardID, int dataID)
		{
			// The selected flag is set before base.buildCard so the card is built with its
			// highlight already correct. The bounds check covers data indexes the base call may
			// reject.
			if (dataID < currentCyclistsData.Count && dataID >= 0)
			{
				int catchId = currentCyclistsData[dataID].StaticData.CyclistId;
				cardList[cardID].IsClanEventSelected = selectedCyclists.Find((CyclistData c) => c.StaticData.CyclistId == catchId) != null;
			}
			if (base.buildCard(cardID, dataID))
			{
				// The rider id is copied when the card is built, so the listener keeps this rider
				// even if the sorted list changes later. Old listeners are removed first because
				// cards are reused.
				int catchId = currentCyclistsData[dataID].StaticData.CyclistId;
				cardList[cardID].actionButton.onClick.RemoveAllListeners();
				cardList[cardID].actionButton.onClick.AddListener(delegate
				{
					selectedCardID(catchId);
				});
				return true;
			}
			return false;
		}

		private void selectedCardID(int id)
		{
			// Tapping an unselected rider adds it if a slot is free, and a sixth pick is ignored.
			// Tapping a selected rider removes it instead.
			if (selectedCyclists.Find((CyclistData c) => c.StaticData.CyclistId == id) == null)
			{
				if (selectedCyclists.Count < 5)
				{
					selectedCyclists.Add(new CyclistData(Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find((CyclistStaticData c) => c.CyclistId == id), null));
					Refresh();
					RefreshSelectedRiders();
				}
			}
			else
			{
				SelectedCyclistTapped(id);
			}
			// With five riders selected, they are copied into the competition's slots 0 to 4 in
			// the order they were picked.
			if (selectedCyclists.Count >= 5)
			{
				CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
				for (int i = 0; i < selectedCyclists.Count; i++)
				{
					selectedCompetition.ReplaceCyclist(i, selectedCyclists[i]);
				}
			}
		}

		public void SelectedCyclistTapped(int cyclistId)
		{
			CyclistData cyclistData = selectedCyclists.Find((CyclistData c) => c.StaticData.CyclistId == cyclistId);
			if (cyclistData != null)
			{
				selectedCyclists.Remove(cyclistData);
			}
			Refresh();
			RefreshSelectedRiders();
		}

		public void ResetSelectionForRecommended()
		{
			selectedCyclists.Clear();
			RefreshSelectedRiders();
			updateCardPage();
		}

		public void SelectCyclistFromRecommended(int cyclistId)
		{
			selectedCardID(cyclistId);
		}

		public void GlowCardOnSlot(int slotId, bool glow = true)
		{
			if (selectedCyclistsViewList != null && slotId >= 0 && slotId < selectedCyclistsViewList.Count)
			{
				selectedCyclistsViewList[slotId].GlowCard(glow);
			}
		}
	}
}
