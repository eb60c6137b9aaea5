/*
 * Runs the third out-of-game tutorial as a per-frame state machine. Each Update reads CurrentStep
 * and does that step's work: it switches screens, places highlight rectangles, fakes or performs
 * trainings, bike upgrades and action upgrades, and gives a booster. It then moves on with Next()
 * or GoToStep() once the player's progress or the upgrade popup's visibility meets the step's
 * condition. Step 0 looks at the progress the player already has and jumps past the parts already
 * done. One-shot flags stop setup work from repeating across frames, and csd carries the chosen
 * sprinter into the highlight steps. At the end of every frame two serialized object lists are
 * switched in opposite directions, and only step 26 reverses them.
 */
using DG.Tweening;
using Selrolor.Playlive.Entities;
using System;
using System.Collections.Generic;
using TdF.Player;
using UnityEngine;
using Selrolor.CrossPromo.CrossPromoInternal;

public class ThirdOutgameTutorialScenario : AbstractOutgameTutorialScenario
{
	/// <summary>
	/// The code at the end of Update passes `active` to each non-null entry, so these stay hidden
	/// on every step and are shown again only on step 26; objectsToActivate gets the inverse.
	/// </summary>
	[SerializeField] private List<GameObject> objectsToDisable;
	[SerializeField] private List<GameObject> objectsToActivate;
	/// <summary>
	/// Hint animation turned on in step 25 after two seconds on that step; it may be left
	/// unassigned because the code checks it for null.
	/// </summary>
	[SerializeField] private GameObject boosterDragAndDropAnimation;
	/// <summary>
	/// These flags are static so other code can read them without a reference. Update recomputes
	/// all three from CurrentStep every frame; at step 12, for example, training and bike upgrade
	/// UIs are blocked and action upgrade UIs are not.
	/// </summary>
	public static bool BLOCK_TRAINING_UIS = false;
	public static bool BLOCK_BIKE_UPGRADE_UIS = false;
	public static bool BLOCK_ACTION_UPGRADE_UIS = false;

	/// <summary>
	/// One-shot guard for the sprinter lookup and training-tab switch in step 2; setup2Done plays
	/// the same role for step 8.
	/// </summary>
	private bool setupDone = false;
	private bool setup2Done = false;
	/// <summary>
	/// Unscaled seconds spent in steps 9 and 10; it is set back to 0 only when step 9 advances, so
	/// step 10 also counts from zero.
	/// </summary>
	private float popupTimer = 0;
	/// <summary>
	/// The first sprinter in static data that the player owns, or null if they own none, in which
	/// case the highlight steps hide their rectangle.
	/// </summary>
	private CyclistStaticData csd;
	/// <summary>
	/// Latches true the first time step 9 sees the upgrade popup open and is never cleared.
	/// </summary>
	private bool popupWasActive;
	private bool step4SetupDone = false;
	/// <summary>
	/// Prevents a second booster grant in step 23; step 20 also sets it when the player already
	/// holds more than one cannonball booster.
	/// </summary>
	private bool boosterGiven = false;
	private float boosterDragAndDropAnimationShowTimer = 0;
	/// <summary>
	/// Starting at -1 makes the first Update refresh the team screen, because no step equals -1.
	/// </summary>
	private int previousStep = -1;

	public override GlobalTutorialStep tutorialStep { get { return GlobalTutorialStep.OUTGAME_III; } }




	void Update()
    {
		// Only step 26 sets this, and it decides the direction of the object toggling at the end
		// of the frame.
		bool active = false;
        // The `>=` comparisons keep each lock on for every later step, including steps reached by
        // GoToStep jumps.
        BLOCK_TRAINING_UIS = CurrentStep >= 7;
        BLOCK_BIKE_UPGRADE_UIS = CurrentStep >= 12;
        BLOCK_ACTION_UPGRADE_UIS = CurrentStep >= 17;

        // Refreshes the team management screen once per step change, right after the block flags
        // have been updated for the new step.
        if (previousStep != CurrentStep)
		{
			(screenManager.TeamManagment as TeamManagmentScreen).Refresh();
			previousStep = CurrentStep;
		}
		// Checks for later progress first so a returning player is not walked through done work. A
		// selected booster jumps to 25, action upgrades to 20, bike upgrades to 11 and trainings
		// to 7; a player with only a training in progress lands on 7.
		if (CurrentStep == 0)
		{
			var pp = PlayerProfile.Instance;
			if (pp.GetSelectedBooster(1) != Selrolor.TdF.BoosterType.NONE || pp.GetSelectedBooster(2) != Selrolor.TdF.BoosterType.NONE)
				GoToStep(25);
			else if (Selrolor.TdF.ActionsLevelingManager.Instance.AnyUpgradeDone() || Selrolor.TdF.ActionsLevelingManager.Instance.AnyUpgradeInProgress())
			{
				screenManager.Change(screenManager.TeamManagment);
				Helpers.ShowWaitingPopup(false);
				GoToStep(20);
			}
			else if (Selrolor.TdF.BikeManager.Instance.AnyUpgradeDone() || Selrolor.TdF.BikeManager.Instance.AnyUpgradesInProgress())
			{
				screenManager.Change(screenManager.TeamManagment);
				GoToStep(11);
			}
			else if (TrainingManager.Instance.AnyTrainingDone() || TrainingManager.Instance.AnyTrainingsInProgress())
			{
                screenManager.Change(screenManager.TeamManagment);
                GoToStep(7);
			}
			else
			{
				// With no progress found, the step stays at 0 and only the daily task menu glow is
				// shown; this method itself never advances from here.
				screenManager.topUI.ShowDailyTaskMenuGlow(true);
			}
		}
        
		else if (CurrentStep == 1)
		{
			// Forces the daily tasks screen back if the player leaves it and keeps its tutorial
			// glow on every frame.
			if (screenManager.currentScreen != screenManager.DailyTasksScreen)
			{
				screenManager.Change(screenManager.DailyTasksScreen);
			}
			var taskScreen = screenManager.DailyTasksScreen as Selrolor.TdF.DailyTasksScreen;
			taskScreen.ShowTutorialGlow(true);
		}
		else if (CurrentStep == 2)
		{
            if (screenManager.currentScreen != screenManager.TeamManagment)
            {
                screenManager.Change(screenManager.TeamManagment);
            }
            // On the first frame of step 2, csd is chosen and the training tab is opened. Any
            // training, whether done or running, skips straight to step 7.
            if (!setupDone)
			{
                setupDone = true;

                // For each static cyclist this searches the owned list, so the result is the first
                // SPRINTER in static-data order that the player owns.
                csd = GameDataManager.Instance.CyclistsStaticDataList.Find(c=> c.Type == CyclistType.SPRINTER && PlayerInventory.Instance.GetOwnedCyclists().Find(ci=> ci.CyclistId == c.CyclistId) != null);
                (screenManager.TeamManagment as TeamManagmentScreen).GoToTrainingTab();
            }
			if (TrainingManager.Instance.AnyTrainingDone() || TrainingManager.Instance.AnyTrainingsInProgress())
			{
				GoToStep(7);
			}
		}
		else if (CurrentStep == 4)
		{
			// The rectangle tracks the sprinter's training slot every frame and is drawn at 90% of
			// the height reported by the screen.
			if (csd != null)
			{
				float height = 0;
				Vector3 position = (screenManager.TeamManagment as TeamManagmentScreen).GetPositionOfCyclistInTraining(out height, csd);
				ListTutorialSteps[CurrentStep].SetRectangleAndFades(position, height * 0.9f);
			}
			else
			{
				ListTutorialSteps[CurrentStep].HideRectangleAndFades();
			}

			// The upgrade popup opening is the cue that the player tapped the highlighted slot.
			if (screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 5)
		{
			// Waits for the popup to close, then adds a fake training rather than a real one and
			// counts the top bar down by its price.
			if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				int cyclistId = TrainingManager.Instance.AddFakeTutorialTraining();

				var c = GameDataManager.Instance.CyclistsStaticDataList.Find(_c => _c.CyclistId == cyclistId);
				// A cyclist with LeagueLevel 2 gives leagueId 1, so the price is entry [1] of
				// TrainingStaticDataList[1] when that list has more than one entry, and 0
				// otherwise; an unknown cyclist uses leagueId 0.
				int leagueId = c != null ? (int)c.LeagueLevel - 1 :0;
				uint price = TrainingManager.Instance.TrainingStaticDataList[leagueId].Count > 1 ? TrainingManager.Instance.TrainingStaticDataList[leagueId][1].SoftCurrencyPrice : 0;
				screenManager.topUI.AnimateSoftCurrencyBy(-(int)price, 1, 0);

                (screenManager.TeamManagment as TeamManagmentScreen).Refresh();
                Next();
			}
		}
		else if (CurrentStep == 6)
		{
            if (csd != null)
            {
                float height = 0;
                Vector3 position = (screenManager.TeamManagment as TeamManagmentScreen).GetPositionOfCyclistInTraining(out height, csd);
                ListTutorialSteps[CurrentStep].SetRectangleAndFades(position, height * 0.9f);
            }
            else
            {
                ListTutorialSteps[CurrentStep].HideRectangleAndFades();
            }
            if (screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Next();
			}			
		}
		else if (CurrentStep == 7)
		{
			// When the popup closes, the fake trainings are removed and a real training is
			// completed in the background. The code then moves to the bike tab and advances at
			// once, without waiting for the asynchronous callbacks.
			if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
                TrainingManager.Instance.ClearAllFakeTrainings();
				(screenManager.TeamManagment as TeamManagmentScreen).Refresh();


				// A non-positive popup id falls back to the first owned cyclist, so the player
				// must own at least one cyclist here.
				int cyclistId = ScreenManager.Instance.UpgradePopup.CyclistId;
				if (cyclistId <= 0)
					cyclistId = PlayerInventory.Instance.GetOwnedCyclists()[0].CyclistId;
				TrainingManager.Instance.RefreshTrainingBenefits(() =>
				{
					Action speedUp = () =>
					{
						TrainingManager.Instance.SpeedUpTraining(cyclistId, () =>
						{
							// Both the success and failure callbacks refresh the team screen and
							// the top bar, so the UI updates whatever the currency call returns.
							PlayerInventory.Instance.AddCurrencies(0, 1, success => { (screenManager.TeamManagment as TeamManagmentScreen).Refresh(); screenManager.topUI.refresh(); }, ex => { (screenManager.TeamManagment as TeamManagmentScreen).Refresh(); screenManager.topUI.refresh();});
						}, null);
					};

					// A running training is sped up and a missing one is started and then sped up,
					// each after 0.5 seconds. If a training is already done, neither branch runs.
					if (TrainingManager.Instance.AnyTrainingsInProgress())
					{
						Coroutiner.CallMethodWithDelay(() => 
						{
							speedUp();
						}, 0.5f);
					}
					else if(!TrainingManager.Instance.AnyTrainingDone())
					{
						Coroutiner.CallMethodWithDelay(() =>
						{
							var tsd = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.CyclistId == cyclistId);
							TrainingManager.Instance.TrainCyclist(tsd, 1, () => { speedUp(); });
						}, 0.5f);
					}
				}, null);

				(screenManager.TeamManagment as TeamManagmentScreen).GoToBikeTab();
				Next();
			}
		}
		else if (CurrentStep == 8)
		{
			// csd is chosen here as well because jumping from step 0 straight to step 7 never runs
			// step 2.
			if (!setup2Done)
			{
				setup2Done = true;
				csd = GameDataManager.Instance.CyclistsStaticDataList.Find(c => c.Type == CyclistType.SPRINTER && PlayerInventory.Instance.GetOwnedCyclists().Find(ci => ci.CyclistId == c.CyclistId) != null);
			}
			// Existing bike progress skips the upgrade walkthrough and goes to step 11.
			if ( Selrolor.TdF.BikeManager.Instance.AnyUpgradeDone() || Selrolor.TdF.BikeManager.Instance.AnyUpgradesInProgress())
			{
				GoToStep(11);
			}

			if (screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 9)
		{
			// The bike slot is highlighted only while the popup is closed. The analytics event
			// fires on the frame the rectangle goes from visible to hidden, which happens once per
			// hide.
			if (csd != null)
			{
				float height = 0;
				if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
				{
					Vector3 position = (screenManager.TeamManagment as TeamManagmentScreen).GetPositionOfCyclistInBike(out height, csd);
					ListTutorialSteps[CurrentStep].SetRectangleAndFades(position, height * 0.9f);
				}
				else
				{
                    if (ListTutorialSteps[CurrentStep].IsRectangleVisible())
                    {
                        TutorialController.SendTutorialAnalytics(true, 3, -10);
                    }
                    ListTutorialSteps[CurrentStep].HideRectangleAndFades();
				}
			}
			else
			{
				if (ListTutorialSteps[CurrentStep].IsRectangleVisible())
				{
					TutorialController.SendTutorialAnalytics(true, 3, -10);
				}
				ListTutorialSteps[CurrentStep].HideRectangleAndFades();
			}

			// Step 9 advances only after the popup has been seen open, then closed, with more than
			// one second on this step. If the popup opens at 0.4 s and closes at 0.7 s, the
			// advance happens on the first frame after 1.0 s.
			popupTimer += Time.unscaledDeltaTime;
			if (popupWasActive)
			{
				if (popupTimer > 1 && !screenManager.UpgradePopup.gameObject.activeInHierarchy)
				{
					Selrolor.TdF.BikeManager.Instance.AddFakeUpgrade();
					// The displayed cost is the start price of the upgrade that follows the
					// level-1 pedal part, passed negated to the top bar.
					var nextPart = GameDataManager.Instance.BikeStaticData.GetNextPart(BikePartType.PEDAL, 1);
					var bikeUpgade = Selrolor.TdF.BikeManager.Instance.FindBikeUpgradeFromBikePart(nextPart);
					var price = bikeUpgade.UpgradeStartPriceSoftCurrency;
					screenManager.topUI.AnimateSoftCurrencyBy(-price, 1, 0);

                    (screenManager.TeamManagment as TeamManagmentScreen).Refresh();

                    popupTimer = 0;
					Next();
				}
			}
			else
			{
				popupWasActive = popupWasActive || screenManager.UpgradePopup.gameObject.activeInHierarchy;
			}
		}
		else if (CurrentStep == 10)
		{
			if (csd != null)
			{
				float height = 0;
				Vector3 position = (screenManager.TeamManagment as TeamManagmentScreen).GetPositionOfCyclistInBike(out height, csd);
				ListTutorialSteps[CurrentStep].SetRectangleAndFades(position, height * 0.9f);
			}
			else
			{
				ListTutorialSteps[CurrentStep].HideRectangleAndFades();
			}

			popupTimer += Time.unscaledDeltaTime;
			// Because step 9 reset the timer, the popup must be open after more than one second in
			// this step before it advances.
			if (popupTimer > 1 && screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 11)
		{
			// Mirrors step 7 for bikes. After reloading, running upgrades are sped up; if none
			// exist and none are done, the level-1 pedal is upgraded on the cyclist's bike and
			// then sped up. The step advances at once in both cases.
			if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
                Selrolor.TdF.BikeManager.Instance.ReloadBikeUpgrades();
				if (Selrolor.TdF.BikeManager.Instance.AnyUpgradesInProgress())
				{
                    Selrolor.TdF.BikeManager.Instance.SpeedUpAllExistingUpgrades();
				}
				else if(!Selrolor.TdF.BikeManager.Instance.AnyUpgradeDone()){
					int cyclistId = ScreenManager.Instance.UpgradePopup.CyclistId;
					if (cyclistId <= 0)
						cyclistId = PlayerInventory.Instance.GetOwnedCyclists()[0].CyclistId;
					TdF.ResourcesManagement.BikePartItem part = GameDataManager.Instance.BikeStaticData.GetPart(BikePartType.PEDAL, 1);
					// The upgrade targets the bike by the label of the cyclist that currently
					// holds the chosen cyclist's bike.
					string labelOfBike = Selrolor.TdF.BikeManager.Instance.GetCurrentBikeForCyclist(cyclistId).GetCyclistLabelThatHasThisBike();
					Selrolor.TdF.BikeManager.Instance.UpgradeBikeForCyclist(labelOfBike, part, () => {
                        Selrolor.TdF.BikeManager.Instance.SpeedUpAllExistingUpgrades();
                    });
				}
				Next();
			}
		}
		else if(CurrentStep == 12)
		{
			// Step 12 leaves here only when action upgrade progress already exists, jumping to
			// step 18; otherwise it waits.
			if(Selrolor.TdF.ActionsLevelingManager.Instance.AnyUpgradeDone() || Selrolor.TdF.ActionsLevelingManager.Instance.AnyUpgradeInProgress())
			{
                Helpers.ShowWaitingPopup(false);
                GoToStep(18);
            }
		}
		else if (CurrentStep == 13)
		{
			// Step 13 only keeps its rectangle updated each frame.
			ListTutorialSteps[CurrentStep].UpdateRectangle();
		}
		else if (CurrentStep == 14)
		{
			// The rectangle tracks the sprint-behind action. The first frame opens the actions
			// tab, and later frames bring the player back to the team screen and that tab if they
			// left.
			float height = 0;
            Vector3 position = (screenManager.TeamManagment as TeamManagmentScreen).ActionsLevelingController.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out height);
            ListTutorialSteps[CurrentStep].SetRectangleAndFades(position, height);
			if (!step4SetupDone)
			{
				step4SetupDone = true;
				(screenManager.TeamManagment as TeamManagmentScreen).GoToActionsTab();
			}
			else if (screenManager.currentScreen != screenManager.TeamManagment)
			{
                screenManager.Change(screenManager.TeamManagment);
                (screenManager.TeamManagment as TeamManagmentScreen).GoToActionsTab();
            }
			else if (!(screenManager.TeamManagment as TeamManagmentScreen).IsOnActionsTab())
			{
				(screenManager.TeamManagment as TeamManagmentScreen).GoToActionsTab();
			}


			if (screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if(CurrentStep == 15)
		{
			if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
                Selrolor.TdF.ActionsLevelingManager.Instance.AddFakeUpgrade();
                var action = Selrolor.TdF.ActionsLevelingManager.Instance.ActionLevelingDataList.Find(a => a.StaticData.ActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
				Selrolor.TdF.ActionLevelStaticData alsd = action.GetNextLevelStaticDataAllowNull();
				// When the action has no next level data, the animated price falls back to 1000.
				int price = alsd != null ? alsd.PriceSoft : 1000;
				screenManager.topUI.AnimateSoftCurrencyBy(-price, 1, 0);

                (screenManager.TeamManagment as TeamManagmentScreen).Refresh();
                Next();
			}
		}
		else if (CurrentStep == 16)
		{
			float height = 0;
			Vector3 position = (screenManager.TeamManagment as TeamManagmentScreen).ActionsLevelingController.GetPositionOfAction(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE, out height);
			ListTutorialSteps[CurrentStep].SetRectangleAndFades(position, height);

			if (screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if(CurrentStep == 17)
		{
			// Same pattern as step 11 for action upgrades: reload, speed up running ones, or
			// upgrade the sprint-behind action and speed it up. It then returns to the main
			// screen.
			if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
                Selrolor.TdF.ActionsLevelingManager.Instance.ReloadUpgrades();
				if (Selrolor.TdF.ActionsLevelingManager.Instance.AnyUpgradeInProgress())
				{
                    Selrolor.TdF.ActionsLevelingManager.Instance.SpeedUpAllExistingUpgrades();
				}
				else if (!Selrolor.TdF.ActionsLevelingManager.Instance.AnyUpgradeDone())
				{
                    var fakeAction = Selrolor.TdF.ActionsLevelingManager.Instance.ActionLevelingDataList.Find(a => a.StaticData.ActionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
                    Selrolor.TdF.ActionsLevelingManager.Instance.UpgradeAction(fakeAction, () =>
                    {
                        Selrolor.TdF.ActionsLevelingManager.Instance.SpeedUpAllExistingUpgrades();
                    }, null);
				}

				screenManager.Change(screenManager.MainScreen);
				Next();
			}
		}
		else if(CurrentStep == 18)
		{
			// Keeps the main screen in its tutorial state and the daily task glow on every frame.
			if (screenManager.currentScreen != screenManager.MainScreen)
			{
				screenManager.Change(screenManager.MainScreen);
			}
            (screenManager.MainScreen as MainScreen).SetupStateForTutorial();
			screenManager.topUI.ShowDailyTaskMenuGlow(true);
		}
        else if (CurrentStep == 19)
		{
            // The tutorial task is marked done only on frames where this step has to switch to the
            // daily tasks screen.
            if (screenManager.currentScreen != screenManager.DailyTasksScreen)
            {
                screenManager.Change(screenManager.DailyTasksScreen);
				(screenManager.DailyTasksScreen as Selrolor.TdF.DailyTasksScreen).SetTutorialTaskAsDone(true);
            }
            var taskScreen = screenManager.DailyTasksScreen as Selrolor.TdF.DailyTasksScreen;
            taskScreen.ShowTutorialGlow(true);
        }
        else if (CurrentStep == 20)
		{
			// Claims any daily task rewards and returns to the main screen. Owning more than one
			// cannonball booster (two, say) skips the purchase to step 23 with boosterGiven
			// already set; owning exactly one leaves the step unchanged.
			screenManager.topUI.ShowDailyTaskMenuGlow(false);
			if (screenManager.currentScreen == screenManager.DailyTasksScreen)
			{
                var taskScreen = screenManager.DailyTasksScreen as Selrolor.TdF.DailyTasksScreen;
                taskScreen.ClaimIfThereIsAnythingToClaim();
			}
            if (screenManager.currentScreen != screenManager.MainScreen)
            {
                screenManager.Change(screenManager.MainScreen);
            }
			if (PlayerInventory.Instance.OwnedBoosters != null)
			{
                var booster = PlayerInventory.Instance.OwnedBoosters.Find(b => b.BoosterType == Selrolor.TdF.BoosterType.BOOSTER_TYPE_1_CANNONBALL);
				if (booster != null)
				{
					if (booster.Item != null)
					{
                        if (PlayerInventory.Instance.GetAmountOfItemsPlayerHas(booster.Item) > 1)
                        {
                            boosterGiven = true;
                            GoToStep(23);
                        }

                    }
				}
			}
			

        }
		else if (CurrentStep == 21)
		{
			// The buy popup for the cannonball booster is reopened whenever it is closed while
			// that booster is active; missing or inactive data advances instead.
			var boostersData = GameDataManager.Instance.BoostersDataList.Find(b=> b.BoosterType == Selrolor.TdF.BoosterType.BOOSTER_TYPE_1_CANNONBALL);
			if(boostersData!=null && boostersData.Active)
			{
				if (!ScreenManager.Instance.BuyBoosterPopup.gameObject.activeSelf)
				{
					ScreenManager.Instance.BuyBoosterPopup.Setup(boostersData);
				}
			}
			else
			{
				Next();
			}
		}
		else if(CurrentStep == 23)
		{
            // Closes any open buy popup and grants one cannonball pack once. The waiting popup
            // covers the request and is hidden on both success and failure.
            screenManager.topUI.ShowTeamWidgetButtonGlow(true);
			if (ScreenManager.Instance.BuyBoosterPopup.gameObject.activeSelf)
			{
				ScreenManager.Instance.BuyBoosterPopup.Close();
			}

			if (!boosterGiven)
			{
				boosterGiven = true;
                var boostersData = GameDataManager.Instance.BoostersDataList.Find(b => b.BoosterType == Selrolor.TdF.BoosterType.BOOSTER_TYPE_1_CANNONBALL);
                var boosterItem = boostersData != null ? TdF.ResourcesManagement.ItemDatabase.Instance.GetBoosterItemsList().Find(b => b.BoosterType == boostersData.BoosterType) : null;
				if (boosterItem != null)
				{
					Helpers.ShowWaitingPopup(true);
                    ItemsCollection itemsToAdd = new ItemsCollection();
                    // The grant uses the booster item's label with the Pack1Quantity amount from
                    // the booster data.
                    itemsToAdd.Add(boosterItem.label, (uint)boostersData.Pack1Quantity);
                    TdF.Player.PlayerInventory.Instance.AddItems(itemsToAdd, success =>
                    {
                        screenManager.topUI.refresh();
                        (screenManager.TeamManagment as TeamManagmentScreen).Refresh();
                        Helpers.ShowWaitingPopup(false);
						Selrolor.TdF.BoostersManager.Instance.OnBoosterChanged();
                    }, ex =>
                    {
						UnityEngine.Debug.LogError("GiveTutorialBoostersError: " + (ex != null ? ex.ToString() : "(exception is null)"));
                        screenManager.topUI.refresh();
                        (screenManager.TeamManagment as TeamManagmentScreen).Refresh();
                        Helpers.ShowWaitingPopup(false);
                    });
				}
            }


		}
		else if(CurrentStep == 24)
		{
            // Moves the glow from the team widget button to its boosters entry and opens the
            // widget. The step advances when the player opens the boosters widget.
            screenManager.topUI.ShowTeamWidgetButtonGlow(false);
            screenManager.TeamWidget.ShowBoostersGlow(true);
            if (!screenManager.TeamWidget.IsOpened)
            {
                screenManager.TeamWidget.OpenClicked();
            }
            if (screenManager.BoostersWidget.IsOpened)
			{
                Next();
            }
		}
		else if (CurrentStep == 25)
		{
            if (!screenManager.BoostersWidget.IsOpened)
            {
                screenManager.BoostersWidget.OpenClicked();
            }

			// The drag-and-drop hint appears after more than two unscaled seconds in this step.
			boosterDragAndDropAnimationShowTimer += Time.unscaledDeltaTime;
			if(boosterDragAndDropAnimationShowTimer>2f && boosterDragAndDropAnimation!=null)
			{
				boosterDragAndDropAnimation.SetActive(true);
			}

			var pp = PlayerProfile.Instance;
			// Same booster-selection test as step 0; selecting a booster in either slot finishes
			// this step.
			if (pp.GetSelectedBooster(1) != Selrolor.TdF.BoosterType.NONE || pp.GetSelectedBooster(2) != Selrolor.TdF.BoosterType.NONE)
				Next();
		}
		else if(CurrentStep == 26)
		{
			// Final step: restores the main screen, closes both widgets and turns every tutorial
			// glow off. It also sets `active`, which reverses the object lists below.
			if (screenManager.currentScreen != screenManager.MainScreen)
			{
				screenManager.Change(screenManager.MainScreen);
			}
			if (screenManager.TeamWidget.IsOpened)
			{
				screenManager.TeamWidget.CloseClicked();
			}
			if (screenManager.BoostersWidget.IsOpened)
			{
				screenManager.BoostersWidget.CloseClicked();
			}
			active = true;
			screenManager.topUI.ShowDailyTaskMenuGlow(false);
            screenManager.topUI.ShowTeamWidgetButtonGlow(false);
            screenManager.TeamWidget.ShowBoostersGlow(false);
            var taskScreen = screenManager.DailyTasksScreen as Selrolor.TdF.DailyTasksScreen;
            taskScreen.ShowTutorialGlow(false);
        }

		// Runs on every frame and every step, including steps with no branch above, so the lists
		// always match `active`.
		if (objectsToDisable != null)
		{
			for (int i = 0; i < objectsToDisable.Count; i++)
			{
				if (objectsToDisable[i] != null)
					objectsToDisable[i].SetActive(active);
			}
		}
		if (objectsToActivate != null)
		{
			for (int i = 0; i < objectsToActivate.Count; i++)
			{
				if (objectsToActivate[i] != null)
					objectsToActivate[i].SetActive(!active);
			}
		}
	}
}
