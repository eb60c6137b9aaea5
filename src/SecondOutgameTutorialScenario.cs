/*
 * Runs the second outgame tutorial stage from Update: it walks the player from the career screen
 * to competition 1001's first stage, through the shop to buy a pack, then to replacing a team
 * cyclist with the received one, and back to the stage screen with the team shown. Each frame it
 * forces listed objects off or on, then runs the branch for CurrentStep. Steps 0, 6 and 11 do
 * nothing per frame, so they advance only through a Next call made elsewhere, such as the one in
 * GetNeededCyclist's success callback. GoToStore, ConfirmReplacement and GetNeededCyclist are the
 * public entry points outside Update, and receivedCyclist links the purchase to the replacement
 * steps.
 */
using UnityEngine;
using System;
using TdF.Player;
using TdF.ResourcesManagement;
using System.Collections.Generic;
using Zenject;
using Selrolor.CrossPromo.CrossPromoInternal;

//II. Do a gameplay (career screen) has replacement in it
public class SecondOutgameTutorialScenario : AbstractOutgameTutorialScenario
{
	public override GlobalTutorialStep tutorialStep
	{
		get { return GlobalTutorialStep.OUTGAME_II; }
	}
		
	#region Tutorial

	[SerializeField] private List<GameObject> objectsToDisableNew;
	[SerializeField] private List<GameObject> objectsToDisable;
	[SerializeField] private List<GameObject> objectsToActivate;

	private CyclistStaticData sprinterCyclist;

	/// <summary>
	/// These flags make each asynchronous load run once, even while the load and the screen change
	/// are still pending over many frames.
	/// </summary>
	private bool transitionToStagesScreenStarted = false;
	private bool secondTransitionToStagesScreenStarted = false;
	private bool secondTransitionToStagesScreenTeam = false;
	/// <summary>
	/// Blocks repeated GetNeededCyclist requests while AddItems is pending. It is cleared on
	/// success, on failure and on exception.
	/// </summary>
	private bool isBuyingPackInProgress = false;
	private CyclistStaticData receivedCyclist;
	private PacksController packsController;

	private void Update()
	{
		if (this.objectsToDisableNew != null)
		{
			for (int i = 0; i < this.objectsToDisableNew.Count; i++)
			{
				if (this.objectsToDisableNew[i] != null)
				{
					this.objectsToDisableNew[i].SetActive(false);
				}
			}
		}

		if (this.objectsToActivate != null)
		{
			for (int i = 0; i < this.objectsToActivate.Count; i++)
			{
				if (this.objectsToActivate[i] != null)
				{
					this.objectsToActivate[i].SetActive(true);
				}
			}
		}

		if (CurrentStep == 0)
		{
		}
		else if (CurrentStep == 1)
		{
			if ((ScreenManager.Instance as TDFScreenManager).currentScreen != (ScreenManager.Instance as TDFScreenManager).CareerScreen)
			{
				(ScreenManager.Instance as TDFScreenManager).Change((ScreenManager.Instance as TDFScreenManager).CareerScreen);
			}
		}
		else if (CurrentStep == 2)
		{
			// Step 2 never calls Next itself. It only loads competition 1001, starts it with a
			// fresh team if it is not in progress, selects stage 100101 and opens the stage
			// screen.
			if ((ScreenManager.Instance as TDFScreenManager).currentScreen != (ScreenManager.Instance as TDFScreenManager).StageScreen && !transitionToStagesScreenStarted)
			{
				transitionToStagesScreenStarted = true;
				Helpers.ShowWaitingPopup(true);
				Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
				Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(1001);
				Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(delegate ()
				{
					Helpers.ShowWaitingPopup(false);
					CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
					if (!competition.IsInProgress)
					{
						competition.InitializeWithTeam(new TeamData(null, true), true);
					}
					competition.CurrentEtapeId = 100101L;
					competition.SelectedEtapeId = competition.CurrentEtapeId;

					(ScreenManager.Instance as TDFScreenManager).Change((ScreenManager.Instance as TDFScreenManager).StageScreen);
				});
			}
		}
		else if (CurrentStep == 3)
		{
			if (((ScreenManager.Instance as TDFScreenManager).StageScreen as StagesScreen).stageController != null)
			{
				((ScreenManager.Instance as TDFScreenManager).StageScreen as StagesScreen).stageController.ShowTutorialGlow(false);
			}
			// The recommendations popup is set up again whenever it is closed. If the stage's
			// static data cannot be found, the step is skipped instead.
			if (!ScreenManager.Instance.CareerStageRecommendationsPopup.gameObject.activeSelf)
			{
				CompetitionStaticData data = Singleton<GameDataManager>.Instance.CareerStaticData.Competitions.Find(c => c.CompetitionId == 1001);
				EtapeStaticData stage = data != null ? data.EtapeStaticDataList.Find(e => e.EtapeId == 100101L) : null;
				if (stage != null)
				{
					ScreenManager.Instance.CareerStageRecommendationsPopup.Setup(stage);
				}
				else
				{
					Next();
				}
			}
		}
		else if (CurrentStep == 4)
		{
			// Closes the popup on every frame and advances once the shop screen is current.
			if (ScreenManager.Instance.CareerStageRecommendationsPopup.gameObject.activeSelf)
			{
				ScreenManager.Instance.CareerStageRecommendationsPopup.Close(null);
			}

			if (screenManager.currentScreen == screenManager.ShopScreen)
			{
				Next();
			}
		}
		else if (CurrentStep == 5)
		{
			// Switches to page 1 when the current page is not labelled packs. The controller is
			// looked up once and cached for later frames.
			if ((screenManager.ShopScreen as ShopScreen).pageView.currentContent.label != "packs")
				(screenManager.ShopScreen as ShopScreen).pageView.GoTo(1);
			if (packsController == null)
				packsController = (screenManager.ShopScreen as ShopScreen).pageView.currentContent.container.GetComponent<PacksController>();
			float width;
			Vector3 pos = packsController.GetPositionOfCardAndCenterIfNecessary("ID_SMALL_SHOP_PACK", out width);
			// The card highlight is widened by 10% of the returned width.
			ListTutorialSteps[CurrentStep].SetRectangleAndFades(pos, width * 1.1f);

			if (ScreenManager.Instance.BuyShopPackModal.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 6)
		{
		}
		else if (CurrentStep == 7)
		{
			// Advances when the pack opening modal closes.
			if (!ScreenManager.Instance.PackOpenModal.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 8)
		{
			float width;
			Vector3 pos = (ScreenManager.Instance as TDFScreenManager).TeamWidget.GetPositionOfFirstCyclist(out width);
			ListTutorialSteps[CurrentStep].SetRectangleAndFades(pos, width * 0.9f);

			// Opens the team widget in its tutorial state, highlights the first cyclist, and
			// advances when the widget enters replace mode.
			if (!(ScreenManager.Instance as TDFScreenManager).TeamWidget.IsOpened)
			{
				(ScreenManager.Instance as TDFScreenManager).TeamWidget.OpenClicked();
				(ScreenManager.Instance as TDFScreenManager).TeamWidget.SetupStateForTutorial(true);
			}

			if ((ScreenManager.Instance as TDFScreenManager).TeamWidget.InReplace)
			{
				Next();
			}
		}
		else if (CurrentStep == 9)
		{
			float width;
			// Highlights the cyclist granted by GetNeededCyclist inside the replacement list.
			Vector3 pos = (ScreenManager.Instance as TDFScreenManager).TeamWidget.GetPositionOfCyclistInReplacementController(receivedCyclist, out width);
			ListTutorialSteps[CurrentStep].SetRectangleAndFades(pos, width * 0.9f);

			if (ScreenManager.Instance.ChangeCardsModal.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 10)
		{
			if (!ScreenManager.Instance.ChangeCardsModal.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 11)
		{
		}
		else if (CurrentStep == 12)
		{
			// Repeats step 2's loading, then keeps the waiting popup up for 2.5 seconds before
			// showing the team with a glow on the stage screen.
			if ((ScreenManager.Instance as TDFScreenManager).currentScreen != (ScreenManager.Instance as TDFScreenManager).StageScreen && !secondTransitionToStagesScreenStarted)
			{
				secondTransitionToStagesScreenStarted = true;
                Helpers.ShowWaitingPopup(true);
                Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
                Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(1001);
                Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(delegate ()
				{
					Helpers.ShowWaitingPopup(false);
                    CompetitionStateData competition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
                    if (!competition.IsInProgress)
                    {
                        competition.InitializeWithTeam(new TeamData(null, true), true);
                    }
                    competition.CurrentEtapeId = 100101L;
                    competition.SelectedEtapeId = competition.CurrentEtapeId;

                    (ScreenManager.Instance as TDFScreenManager).Change((ScreenManager.Instance as TDFScreenManager).StageScreen);
					Helpers.ShowWaitingPopup(true);
					Coroutiner.CallMethodWithDelay(() =>
					{
					  ((ScreenManager.Instance as TDFScreenManager).StageScreen as StagesScreen).ShowTeamBeforeGameplay();
					  ((ScreenManager.Instance as TDFScreenManager).StageScreen as StagesScreen).CareerTeamController.ShowTutorialGlow(true);
					  Helpers.ShowWaitingPopup(false);
					}, 2.5f);
				});
			}
		}
		else if (CurrentStep == 13)
		{
			if (tutorialOverlay.color.a < 1f)
			{
				// 0.5 times 2 raises the overlay alpha by 1 per second, while the step's own
				// canvas fades by the same amount. For example, an overlay at 0.25 leaves the step
				// at 0.75.
				float alpha = Mathf.Min(tutorialOverlay.color.a + Time.deltaTime * 0.5f * 2f, 1f);
				tutorialOverlay.color = new Color(tutorialOverlay.color.r, tutorialOverlay.color.g, tutorialOverlay.color.b, alpha);
				ListTutorialSteps[CurrentStep].CanvasGroup.alpha = 1 - alpha;
			}
			else
			{
				Next();
			}
		}
		else if (CurrentStep == 14)
		{
			Next();
		}
	}

	public void GoToStore()
	{
		screenManager.Change(screenManager.ShopScreen);
	}

	public void ConfirmReplacement()
	{
		// Confirms only while the change cards modal is still open, so extra calls do nothing.
		if (ScreenManager.Instance.ChangeCardsModal.IsStillOpen())
		{
			ScreenManager.Instance.ChangeCardsModal.onConfirm();
		}
	}

	public void GetNeededCyclist()
	{
		if (!isBuyingPackInProgress)
		{
			ShopPackItem shopPackItem = Singleton<ItemDatabase>.Instance.GetShopPacksList().Find(item => item.NameLocId.Equals("ID_SMALL_SHOP_PACK"));
			// Builds the small shop pack's reward with a forced silver sprinter, bike parts and
			// soft currency.
			ShopPackReward reward = new ShopPackReward(shopPackItem.ForceSilverSprinter(), shopPackItem.GenerateBikePartsReward(), shopPackItem.GenerateSoftCurrencyReward(), 2u);
			Helpers.ShowWaitingPopup(true);
			isBuyingPackInProgress = true;
			Singleton<PlayerInventory>.Instance.AddItems(reward.GenerateItemCollection(), delegate (bool itemsAdded)
			{
				if (itemsAdded)
				{
					// Once the items are added, the profile's tutorial step is saved as the next
					// stage before the scenario advances. The buy modal is then swapped for the
					// pack opening modal showing this reward.
					Singleton<PlayerProfile>.Instance.SetTutorialStep((int)tutorialStep + 1, true);
					receivedCyclist = reward.cyclistData;
					Next();
					Helpers.ShowWaitingPopup(false);
					isBuyingPackInProgress = false;
					ScreenManager.Instance.BuyShopPackModal.Close(null);
					ScreenManager.Instance.PackOpenModal.setData(shopPackItem.NameLocId, shopPackItem.RarityId, reward);
					ScreenManager.Instance.PackOpenModal.Open(null);
					PacksController.SendPackRewardAnalytics(shopPackItem, reward, "Rewards", "Tutorial", false);
				}
				else
				{
					isBuyingPackInProgress = false;
					Helpers.ShowWaitingPopup(false);
				}
			}, delegate (Exception ex)
			{
				isBuyingPackInProgress = false;
				Helpers.ShowWaitingPopup(false);
			}, null);
		}
	}
	#endregion
}
