/*
 * Runs the fourth outgame tutorial stage as a state machine polled from Update, reading the base
 * class's CurrentStep and advancing through Next or GoToStep once the screen state it waits for
 * appears. Steps 0 to 3 open the bike tab, highlight an owned sprinter's bike and wait for an
 * upgrade to be shown, simulated and then made real. Steps 4 to 8 lead the player from the main
 * screen to events and the daily challenge, then into a game or back to the main menu. The fields
 * csd, popupTimer and popupWasActive carry state from one step to the next.
 */
using UnityEngine;
using System;
using TdF.Player;
using TdF.ResourcesManagement;
using System.Collections.Generic;
using Selrolor.TdF;
using Zenject;
using Selrolor.FenvaLin;

//IV. Team tutorial (team management screen)
public class FourthOutgameTutorialScenario : AbstractOutgameTutorialScenario
{
	public override GlobalTutorialStep tutorialStep
	{
		get { return GlobalTutorialStep.OUTGAME_IV; }
	}
		
	#region Tutorial

	/// <summary>
	/// Step 0 re-runs every frame, so this flag limits the sprinter lookup and the tab switch to
	/// its first frame.
	/// </summary>
	private bool setupDone = false;
	/// <summary>
	/// Grows with unscaled time in steps 1 and 2, and is reset only when step 1 completes, so step
	/// 2's one-second wait starts from zero.
	/// </summary>
	private float popupTimer = 0;

	[SerializeField] private List<GameObject> objectsToDisable;
	/// <summary>
	/// Latches to true once the upgrade popup has been seen open during step 1 and never resets.
	/// </summary>
	private bool popupWasActive = false;

	/// <summary>
	/// The first static cyclist of type SPRINTER that the player owns, or null if there is none, in
	/// which case steps 1 and 2 hide the highlight.
	/// </summary>
	private CyclistStaticData csd;

	private void Update()
	{
		// These objects are switched off again every frame, so anything that reactivates them is
		// undone on the next frame.
		if (this.objectsToDisable != null)
		{
			for (int i = 0; i < this.objectsToDisable.Count; i++)
			{
				if (this.objectsToDisable[i] != null)
				{
					this.objectsToDisable[i].SetActive(false);
				}
			}
		}

		if (CurrentStep == 0)
		{
			if (!setupDone)
			{
				setupDone = true;

				csd = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c => c.Type == CyclistType.SPRINTER && Singleton<PlayerInventory>.Instance.GetOwnedCyclists().Find(ci => ci.CyclistId == c.CyclistId) != null);
				(screenManager.TeamManagment as TeamManagmentScreen).GoToBikeTab();
			}

			// A player who already has an upgrade done or running skips the highlight steps and
			// jumps straight to step 3.
			if (Singleton<BikeManager>.Instance.AnyUpgradeDone() || Singleton<BikeManager>.Instance.AnyUpgradesInProgress())
			{
				GoToStep(3);
			}
			if (this.screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 1)
		{
			// The bike is highlighted only while the popup is closed, and 90% of the returned
			// height is passed as the rectangle's width.
			if (csd != null && !screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				float height;
				Vector3 pos = ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).GetPositionOfCyclistInBike(out height, csd);
				ListTutorialSteps[CurrentStep].SetRectangleAndFades(pos, height * 0.9f);
			}
			else
			{
				// Analytics fire once for each time the highlight goes from shown to hidden,
				// because it is no longer visible after the hide call.
				if (ListTutorialSteps[CurrentStep].IsRectangleVisible())
				{
					TutorialController.SendTutorialAnalytics(true, 4, -10);
				}
                ListTutorialSteps[CurrentStep].HideRectangleAndFades();
			}

			popupTimer += Time.unscaledDeltaTime;

			// The timer counts from the start of the step. For example, if the popup opens at 0.3s
			// and closes at 0.8s, the fake upgrade still waits until the timer passes 1s.
			if (popupWasActive)
			{
				if (popupTimer > 1f && !screenManager.UpgradePopup.gameObject.activeInHierarchy)
				{
					Singleton<BikeManager>.Instance.AddFakeUpgrade();

					// The price shown is the start price of the first pedal upgrade, animated off
					// the soft currency display over one second.
					BikePartItem pedal = Singleton<GameDataManager>.Instance.BikeStaticData.GetNextPart(BikePartType.PEDAL, 1);
					BikeUpgradeItem upgrade = Singleton<BikeManager>.Instance.FindBikeUpgradeFromBikePart(pedal);
					int price = upgrade.UpgradeStartPriceSoftCurrency;
					(ScreenManager.Instance as TDFScreenManager).topUI.AnimateSoftCurrencyBy(-price, 1f, 0);

					((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).Refresh();

					popupTimer = 0f;
					Next();
				}
			}
			else
			{
				popupWasActive = popupWasActive || this.screenManager.UpgradePopup.gameObject.activeInHierarchy;
			}
		}
		else if (CurrentStep == 2)
		{
			if (csd != null)
			{
				float height;
				Vector3 pos = ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).GetPositionOfCyclistInBike(out height, csd);
				ListTutorialSteps[CurrentStep].SetRectangleAndFades(pos, height * 0.9f);
			}
			else
			{
                ListTutorialSteps[CurrentStep].HideRectangleAndFades();
			}

			popupTimer += Time.unscaledDeltaTime;

			if (popupTimer > 1f && this.screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Next();
			}
		}
		else if (CurrentStep == 3)
		{
			if (!screenManager.UpgradePopup.gameObject.activeInHierarchy)
			{
				Singleton<BikeManager>.Instance.ReloadBikeUpgrades();
				// A real pedal upgrade is started only if none exists yet, and its callback speeds
				// up all running upgrades.
				if (!Singleton<BikeManager>.Instance.AnyUpgradeDone())
				{
					int id = ScreenManager.Instance.UpgradePopup.CyclistId;
					// Falls back to the first owned cyclist when the popup holds no valid id,
					// which needs at least one owned cyclist.
					if (id <= 0)
					{
						id = Singleton<PlayerInventory>.Instance.GetOwnedCyclists()[0].CyclistId;
					}
					BikePartItem pedal = Singleton<GameDataManager>.Instance.BikeStaticData.GetPart(BikePartType.PEDAL, 1);

					string label = Singleton<BikeManager>.Instance.GetCurrentBikeForCyclist(id).GetCyclistLabelThatHasThisBike();

					Singleton<BikeManager>.Instance.UpgradeBikeForCyclist(label, pedal, delegate ()
					{
						Singleton<BikeManager>.Instance.SpeedUpAllExistingUpgrades();
					}, true);
				}

				screenManager.Change(screenManager.MainScreen);

				Next();
			}
		}
		else if (CurrentStep == 4)
		{
			(screenManager.MainScreen as MainScreen).SetupStateForTutorial();

			// Any screen other than events or main is forced back to main, and reaching events
			// advances the step.
			if (screenManager.currentScreen != screenManager.EventsScreen && screenManager.currentScreen != screenManager.MainScreen)
			{
				screenManager.Change(screenManager.MainScreen);
			}

			if (screenManager.currentScreen == screenManager.EventsScreen)
			{
				Next();
			}
		}
		else if (CurrentStep == 5)
		{
			// Either the challenge screen opening or no challenge being in progress moves past
			// this step.
			if (this.screenManager.DailyChallengeScreen.gameObject.activeInHierarchy)
			{
				Next();
			}

			if (Singleton<GameDataManager>.Instance.MultiplayerStateData.DailyChallengeIsOngoing() == false)
			{
				Next();
			}
		}
		else if (CurrentStep == 6)
		{
			(this.screenManager.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(true, false, false);

			if (Singleton<GameDataManager>.Instance.MultiplayerStateData.DailyChallengeIsOngoing() == false)
			{
				Next();
			}
		}
		else if (CurrentStep == 7)
		{
			(this.screenManager.DailyChallengeScreen as DailyChallengeScreen).SetupTutorialGlows(false, true, false);

			if (Singleton<GameDataManager>.Instance.MultiplayerStateData.DailyChallengeIsOngoing() == false)
			{
				Next();
			}
		}
		else if (CurrentStep == 8)
		{
			// Next runs before the exit is chosen: a game is started if a daily challenge is
			// ongoing, otherwise the main menu scene is loaded.
			Next();
            if (Singleton<GameDataManager>.Instance.MultiplayerStateData.DailyChallengeIsOngoing())
            {
                (this.screenManager.DailyChallengeScreen as DailyChallengeScreen).TryGoToGoGame();
            }
            else
            {
                SceneRedirector.LoadScene("MainMenu", "menu-scene");
            }
			
		}
	}
	#endregion
}
