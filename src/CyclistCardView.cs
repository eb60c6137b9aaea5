/*
 * Drives one cyclist card on screen. buildCard fills the portrait, flag, league materials, level
 * shapes, stars and labels from a CyclistData, then updateState picks which single action control
 * or marker is visible. In training or bike-upgrade mode, Update polls the matching manager on a
 * countdown of unscaled time, refreshes the countdown text and speed-up price, and switches the
 * card to the complete state when the remaining time reaches zero. While a server request for the
 * cyclist is pending, the thinking flag shows a loader and makes updateState stop early;
 * stopThinking clears it and rebuilds. CardTapped sends taps, by mode, to the detail screen or to
 * the team management screen's train and upgrade calls.
 */
using System;
using System.Collections.Generic;
using TdF.ResourcesManagement.Loading;
using DG.Tweening;
using Selrolor.TdF;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CyclistCardView : MonoBehaviour
{
	/// <summary>
	/// Indexed by league in buildCard: 0 Bronze, 1 Silver, 2 Gold, 3 Platinum, 4 Diamond, 5 Master.
	/// Entry 0 is also the default, so the list needs six entries before Master cards can be built.
	/// </summary>
	[SerializeField] private List<Material> rarityMaterials;

	/// <summary>
	/// Takes the place of the league material on frames and on the except-master images when the
	/// cyclist is Master league.
	/// </summary>
	[SerializeField] private Material simpleMaterial;

	/// <summary>
	/// Indexed by the shapeIndex computed in buildCard. Any index outside the list falls back to
	/// entry 0, so at least one sprite must be assigned.
	/// </summary>
	[SerializeField] private List<Sprite> levelBackgroundShapesSprites = new List<Sprite>();

	[SerializeField] private List<Sprite> levelBackgroundFramesShapesSprites = new List<Sprite>();

	/// <summary>
	/// Tint used for Master league frames, name and value labels instead of white or black.
	/// </summary>
	[SerializeField] private Color masterColor = new Color(1f, 0.91f, 0.38f, 1f);

	public RectTransform cardRect;

	public List<Image> BackgroundFrameShapes;

	public List<Image> BackgroundFrameShapesWithoutColorChange;

	public List<Image> BackgroundShapes;

	public List<Image> ForegroundShapes;

	/// <summary>
	/// Take the league material and white like the others, except for Master, where they get
	/// simpleMaterial and masterColor.
	/// </summary>
	public List<Image> OtherImagesToChangeMaterialExceptMaster;

	/// <summary>
	/// Always take the league material, Master included.
	/// </summary>
	public List<Image> OtherImagesToChangeMaterial;

	public CanvasGroup canvasGroup;

	public CyclistData cyclistModel;

	public Button actionButton;

	public GameObject replaceButton;

	public GameObject assignButton;

	public GameObject exchangeButton;

	public GameObject trainButton;

	public GameObject infoFrontButton;

	public GameObject infoFrontIcon;

	public GameObject leaderBadge;

	[SerializeField] private GameObject trainLockedButton;

	public GameObject trainingButton;

	public GameObject trainingCompleteButton;

	[SerializeField] private TextMeshProUGUI trainingCompleteButtonText;

	public GameObject checkIcon;

	public GameObject energyContainer;

	public Image energyBar;

	public TextMeshProUGUI labelName;

	[SerializeField] private TextMeshProUGUI labelLevelBottom;

	public TextMeshProUGUI labelValue;

	public Image labelValueBg;

	public Image specialityIcon;

	public TextMeshProUGUI timerLabel;

	[SerializeField] private TextMeshProUGUI trainingLevelLabel;

	[SerializeField] private TextMeshProUGUI trainingLabel;

	[SerializeField] private TextMeshProUGUI trainingSpeedUpCostLabel;

	[SerializeField] private Image trainingSpeedUpIcon;

	[SerializeField] private TextMeshProUGUI trainingSpeedUpFreeLabel;

	[SerializeField] private TextMeshProUGUI trainingLockedReachLevelLabel;

	[SerializeField] private GameObject trainingLoader;

	[SerializeField] private GameObject starsGroup;

	[SerializeField] private StarView[] starList;

	public GameObject foregroundContainer;

	public Image flagImage;

	public GameObject ImageCyclistBackground;

	public Image ImageCyclist;

	public TextMeshProUGUI MaxLevelLabel;

	[SerializeField] private GameObject bikeLevelValueGroup;

	[SerializeField] private TextMeshProUGUI bikeLevelValueLabel;

	[SerializeField] private GameObject bikeGroup;

	[SerializeField] private TextMeshProUGUI bikeCaptionLabel;

	[SerializeField] private TextMeshProUGUI bikeLevelCaptionLabel;

	[SerializeField] private Image bikeFrontWheelImage;

	[SerializeField] private Image bikeRearWheelImage;

	[SerializeField] private Image bikeFrameImage;

	[SerializeField] private Image bikeShifterImage;

	[SerializeField] private Image bikePedalImage;

	[SerializeField] private List<GameObject> tutorialUpgradeButtonGlow;

	[SerializeField] private GameObject clanEventAlreadyUsedMarker;

	[SerializeField] private GameObject clanEventSelectedMarker;

	[SerializeField] private GameObject glowOutlineParent;

	/// <summary>
	/// When true, updateState leaves every action control hidden. It is checked before the clan
	/// markers.
	/// </summary>
	public bool isNoActionPossible;

	public bool inChange;

	/// <summary>
	/// Together with not being in the current team, this shows the assign button.
	/// </summary>
	public bool repleceable;

	public bool inCurrentTeam;

	public bool isAbleToTraining;

	public bool Shown;

	/// <summary>
	/// Switches the card to show bike part images and the bike upgrade level in place of the
	/// portrait, flag, speciality and stars.
	/// </summary>
	public bool IsForBike;

	public bool IsForBikeUpgrade;

	/// <summary>
	/// Enables the training poll in Update and the training branch of CardTapped.
	/// </summary>
	public bool IsForTraining;

	public bool IsForScoutingPopup;

	public bool IsForShowingMoreInfo;

	public bool IsForShowingMoreInfoOnFront;

	/// <summary>
	/// Shows the replace button when no earlier branch of updateState applies.
	/// </summary>
	public bool inTemSet;

	public bool IsForClan;

	/// <summary>
	/// When IsForClan is set, updateState recomputes this and the next flag from the profile's clan
	/// event data. Otherwise they keep whatever value was assigned to them.
	/// </summary>
	public bool IsClanEventAlreadyUsed;

	public bool IsClanEventSelected;

	private bool isBought;

	private int trainingSlotId = 1;

	/// <summary>
	/// Seconds left until the next poll. UpdateTrainingState and UpdateBikeUpgradeState both count
	/// this same timer down. buildCard sets it to 0, so the next frame polls at once.
	/// </summary>
	private float updateStateTimer = 1f;

	/// <summary>
	/// Star count from training data; buildCard uses it to fill the stars.
	/// </summary>
	private float lvl;

	/// <summary>
	/// Card level shown in the bottom "level" label. It is 1 when there is no training data.
	/// </summary>
	private float lvlOverall;

	/// <summary>
	/// Overall value, rounded when shown in labelValue on non-bike cards.
	/// </summary>
	private float lvlLabel;

	private int lvlBike;

	private TrainingState currentTrainingState;

	/// <summary>
	/// Together with trainingComplete, this lets finishTraining run only once when a timer ends.
	/// reset clears it.
	/// </summary>
	private bool isTrainingFinished;

	private BikeUpgradeData currentBikeUpgradeState;

	/// <summary>
	/// True while a timed training or bike upgrade is running. Both poll methods share it.
	/// </summary>
	private bool training;

	private bool trainingComplete;

	/// <summary>
	/// Set by startThinking and cleared by stopThinking. While it is set, updateState returns right
	/// after hiding all controls and training taps are ignored.
	/// </summary>
	private bool thinking;

	private bool noButton;

	private void Awake()
	{
		// Hidden at start, so the card does not look busy until startThinking is called.
		trainingLoader.SetActive(false);
		noButton = false;
	}

	private void Start()
	{
		inChange = false;
	}

	private void Update()
	{
		// Both polls run every frame. Each returns at once unless its mode flag is set.
		UpdateTrainingState();
		UpdateBikeUpgradeState();
	}

	private void OnDestroy()
	{
		flagImage = null;
		ImageCyclist = null;
	}

	private void UpdateTrainingState()
	{
		if (!IsForTraining)
		{
			return;
		}
		// Unscaled time keeps the countdown moving even when Time.timeScale is changed, for
		// example to 0.
		updateStateTimer -= Time.unscaledDeltaTime;
		if (updateStateTimer <= 0f)
		{
			updateStateTimer = 1f;
			List<TrainingState> currentTrainings = Singleton<TrainingManager>.Instance.GetCurrentTrainings();
			foreach (TrainingState _ in currentTrainings)
			{
				// Picks this cyclist's training by cyclist id. Find returns null when the cyclist
				// has none.
				currentTrainingState = currentTrainings.Find((TrainingState t) => t.CyclistId == cyclistModel.StaticData.CyclistId);
			}
			// During the third outgame tutorial the poll runs every half second. If the scenario
			// blocks training UIs, the cyclist is treated as not training.
			if (TutorialController.OUTGAME_TUTORIAL_III)
			{
				updateStateTimer = 0.5f;
				if (ThirdOutgameTutorialScenario.BLOCK_TRAINING_UIS)
				{
					currentTrainingState = null;
				}
			}
			bool hasOngoingRequest = false;
			// Checks whether a server request for this cyclist is still pending.
			for (int i = 0; i < Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests.Count; i++)
			{
				if (Singleton<TrainingManager>.Instance.CyclistIdWithOngoingRequests[i] == cyclistModel.StaticData.CyclistId)
				{
					hasOngoingRequest = true;
				}
			}
			// The loader is toggled only when the pending state changes, so startThinking and
			// stopThinking are not repeated on every poll.
			if (hasOngoingRequest && !thinking)
			{
				startThinking();
			}
			else if (!hasOngoingRequest && thinking)
			{
				stopThinking();
			}
			if (currentTrainingState != null)
			{
				// Enters the running state once, and only if more than 2 seconds remain. For
				// example, with 1 second left the card keeps its current controls until the timer
				// reaches zero.
				if (!training && currentTrainingState.RemainingTimeInSeconds > 2)
				{
					training = true;
					updateState();
				}
				// Runs finishTraining when the timer reaches zero. Once both flags are set, later
				// polls skip it.
				if (currentTrainingState.RemainingTimeInSeconds <= 0 && (!isTrainingFinished || !trainingComplete))
				{
					finishTraining();
				}
				TimeSpan timeSpan = TimeSpan.FromSeconds(currentTrainingState.RemainingTimeInSeconds);
				// Whole days are folded into the hours. For example, 93784 seconds is 1 day 2 h 3
				// min 4 s and shows as "26:03:04".
				string timerText = $"{timeSpan.Days * 24 + timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
				timerLabel.text = timerText;
				int currentSpeedUpPrice = currentTrainingState.CurrentSpeedUpPrice;
				trainingSpeedUpCostLabel.text = currentSpeedUpPrice.ToString();
				// A price of zero or less hides the cost and currency icon and shows the free
				// label instead.
				trainingSpeedUpCostLabel.gameObject.SetActive(currentSpeedUpPrice > 0);
				trainingSpeedUpIcon.gameObject.SetActive(currentSpeedUpPrice > 0);
				trainingSpeedUpFreeLabel.gameObject.SetActive(currentSpeedUpPrice <= 0);
			}
			else
			{
				// With no training found, the controls are rebuilt on every poll.
				updateState();
			}
		}
	}

	private void UpdateBikeUpgradeState()
	{
		if (!IsForBikeUpgrade)
		{
			return;
		}
		updateStateTimer -= Time.unscaledDeltaTime;
		// While the team management screen waits for the server, the timer is held at 0 and the
		// poll is skipped. The first frame after the wait then polls at once.
		bool isWaitingForServer = ((ScreenManager.Instance as TDFScreenManager).TeamManagment as TeamManagmentScreen).IsWaitingForServer();
		if (isWaitingForServer)
		{
			updateStateTimer = 0f;
		}
		if (!(updateStateTimer <= 0f) || isWaitingForServer)
		{
			return;
		}
		updateStateTimer = 1f;
		List<BikeUpgradeData> ongoingUpgrades = Singleton<BikeManager>.Instance.GetOngoingUpgrades();
		foreach (BikeUpgradeData _ in ongoingUpgrades)
		{
			// Picks this cyclist's upgrade through GetCyclistId. Find returns null when the
			// cyclist has none.
			currentBikeUpgradeState = ongoingUpgrades.Find((BikeUpgradeData t) => t.GetCyclistId() == cyclistModel.StaticData.CyclistId);
		}
		if (TutorialController.OUTGAME_TUTORIAL_III)
		{
			updateStateTimer = 0.5f;
			if (ThirdOutgameTutorialScenario.BLOCK_BIKE_UPGRADE_UIS)
			{
				currentBikeUpgradeState = null;
			}
		}
		if (currentBikeUpgradeState != null)
		{
			// Uses the same training flags as the training poll, so the same button states and
			// finishTraining path serve bike upgrades.
			if (!training && currentBikeUpgradeState.RemainingTimeInSeconds > 2)
			{
				training = true;
				updateState();
			}
			if (currentBikeUpgradeState.RemainingTimeInSeconds <= 0 && (!isTrainingFinished || !trainingComplete))
			{
				finishTraining();
			}
			TimeSpan timeSpan = TimeSpan.FromSeconds(currentBikeUpgradeState.RemainingTimeInSeconds);
			string timerText = $"{timeSpan.Days * 24 + timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
			timerLabel.text = timerText;
			// Same rule as for training: zero or less shows the free label.
			int speedUpPrice = currentBikeUpgradeState.SpeedUpPrice;
			trainingSpeedUpCostLabel.text = speedUpPrice.ToString();
			trainingSpeedUpCostLabel.gameObject.SetActive(speedUpPrice > 0);
			trainingSpeedUpIcon.gameObject.SetActive(speedUpPrice > 0);
			trainingSpeedUpFreeLabel.gameObject.SetActive(speedUpPrice <= 0);
		}
		else
		{
			updateState();
		}
	}

	/// <summary>
	/// Rebuilds the card only when the cyclist is in the player's bought list. Other cards stay as
	/// they are.
	/// </summary>
	public void update()
	{
		if (cyclistModel != null)
		{
			isBought = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistModel.StaticData.CyclistId);
			if (isBought)
			{
				buildCard(cyclistModel);
			}
		}
	}

	public void ShowEnergy()
	{
		energyContainer.SetActive(true);
	}

	public void ShowBottomLevelValue()
	{
		if (labelLevelBottom != null)
		{
			labelLevelBottom.transform.parent.gameObject.SetActive(true);
		}
	}

	public void OverrideBottomLevelLabel(int level)
	{
		if (labelLevelBottom != null)
		{
			// Shows the given level in place of the one buildCard computed, then makes its
			// container visible.
			labelLevelBottom.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEVEL") + " " + level;
		}
		ShowBottomLevelValue();
	}

	/// <summary>
	/// Floors the value to tenths before animating. For example, 0.57 becomes 5.7, then 5, then
	/// 0.5. DOKill stops a running fill tween so the new one starts from the current fill.
	/// </summary>
	public void UpdateEnergy(float value, float time = 0.2f, float delay = 0f)
	{
		float precision = 10f;
		value = Mathf.FloorToInt(value * precision) / precision;
		energyBar.DOKill();
		energyBar.DOFillAmount(value, time).SetDelay(delay);
	}

	/// <summary>
	/// Turns off every action control, marker and the energy bar. The info buttons and the glow are
	/// not touched here.
	/// </summary>
	public void HideAllStates()
	{
		if (labelLevelBottom != null)
		{
			labelLevelBottom.transform.parent.gameObject.SetActive(false);
		}
		replaceButton.SetActive(false);
		assignButton.SetActive(false);
		exchangeButton.SetActive(false);
		trainButton.SetActive(false);
		trainLockedButton.SetActive(false);
		trainingButton.SetActive(false);
		trainingCompleteButton.SetActive(false);
		checkIcon.SetActive(false);
		energyContainer.SetActive(false);
		MaxLevelLabel.gameObject.SetActive(false);
		MaxLevelLabel.transform.parent.gameObject.SetActive(false);
		clanEventAlreadyUsedMarker.gameObject.SetActive(false);
		clanEventSelectedMarker.gameObject.SetActive(false);
	}

	public void updateState()
	{
		// Clears everything first, so at most one control is shown after the chain below.
		HideAllStates();
		if (noButton)
		{
			return;
		}
		if (thinking)
		{
			return;
		}
		trainingLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_TRAIN");
		trainingCompleteButtonText.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_COMPLETE_TRAINING");
		// Bike cards show the bike upgrade level. Other cards show the overall value rounded, for
		// example 73.6 shows as "74".
		labelValue.text = ((!IsForBike) ? Mathf.Round(lvlLabel).ToString() : lvlBike.ToString());
		infoFrontButton.SetActive(IsForShowingMoreInfoOnFront);
		infoFrontIcon.SetActive(IsForShowingMoreInfoOnFront);
		flagImage.gameObject.transform.parent.gameObject.SetActive(!IsForBike);
		specialityIcon.gameObject.SetActive(!IsForBike);
		bikeLevelValueGroup.SetActive(!IsForBike);
		bikeLevelValueLabel.gameObject.SetActive(!IsForBike);
		ImageCyclist.gameObject.SetActive(!IsForBike);
		ImageCyclistBackground.gameObject.SetActive(!IsForBike);
		starsGroup.SetActive(!IsForBike);
		bikeGroup.SetActive(IsForBike);
		if (IsForBike)
		{
			// Looks up each part's image by its current level. The wheel part supplies both the
			// front and rear wheel images.
			BikePartItem wheelPart = Singleton<GameDataManager>.Instance.BikeStaticData.GetPart(BikePartType.WHEEL, cyclistModel.BikeData.GetCurrentLevel(BikePartType.WHEEL));
			BikePartItem framePart = Singleton<GameDataManager>.Instance.BikeStaticData.GetPart(BikePartType.FRAME, cyclistModel.BikeData.GetCurrentLevel(BikePartType.FRAME));
			BikePartItem shifterPart = Singleton<GameDataManager>.Instance.BikeStaticData.GetPart(BikePartType.SHIFTER, cyclistModel.BikeData.GetCurrentLevel(BikePartType.SHIFTER));
			BikePartItem pedalPart = Singleton<GameDataManager>.Instance.BikeStaticData.GetPart(BikePartType.PEDAL, cyclistModel.BikeData.GetCurrentLevel(BikePartType.PEDAL));
			SpriteLoader.LoadSprite(bikeFrontWheelImage, wheelPart.BundleName, wheelPart.ImageName);
			SpriteLoader.LoadSprite(bikeRearWheelImage, wheelPart.BundleName, wheelPart.ImageName);
			SpriteLoader.LoadSprite(bikeFrameImage, framePart.BundleName, framePart.ImageName);
			SpriteLoader.LoadSprite(bikeShifterImage, shifterPart.BundleName, shifterPart.ImageName);
			SpriteLoader.LoadSprite(bikePedalImage, pedalPart.BundleName, pedalPart.ImageName);
			// Bike captions take the name label's colour, which buildCard sets by league.
			Color color = (bikeCaptionLabel.color = labelName.color);
			bikeLevelCaptionLabel.color = color;
		}
		if (IsForClan)
		{
			// With no cyclist model, both clan flags come out false.
			IsClanEventAlreadyUsed = cyclistModel != null && Singleton<PlayerProfile>.Instance.CurrentClanEventPlayerData.UsedCyclistsIds.Contains(cyclistModel.StaticData.CyclistId);
			IsClanEventSelected = cyclistModel != null && Singleton<PlayerProfile>.Instance.CurrentClanEventPlayerData.CurrentlySelectedTeamCyclistsIds.Contains(cyclistModel.StaticData.CyclistId);
		}
		// The first branch that matches wins, in this order: no action, clan used, clan selected,
		// bike upgrade, scouting, training running, training complete, trainable, in team set,
		// assignable, in change.
		if (isNoActionPossible)
		{
			// No action is offered on this card.
		}
		else if (IsClanEventAlreadyUsed)
		{
			clanEventAlreadyUsedMarker.gameObject.SetActive(true);
		}
		else if (IsClanEventSelected)
		{
			clanEventSelectedMarker.gameObject.SetActive(true);
		}
		else if (IsForBikeUpgrade)
		{
			trainingLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_UPGRADE");
			BikeUpgradeData bikeUpgradeData = Singleton<BikeManager>.Instance.GetOngoingUpgrades().Find((BikeUpgradeData u) => u.GetCyclistId() == cyclistModel.StaticData.CyclistId);
			if (TutorialController.OUTGAME_TUTORIAL_III && ThirdOutgameTutorialScenario.BLOCK_BIKE_UPGRADE_UIS)
			{
				bikeUpgradeData = null;
			}
			if (bikeUpgradeData != null)
			{
				// Still running if the grant time minus one second is later than the server time.
				// In the last second the card already switches to complete and sets the flags
				// finishTraining would set.
				if (bikeUpgradeData.DateOfGrantingUpgrade - new TimeSpan(0, 0, 1) > ServerTime.Now)
				{
					trainingButton.SetActive(true);
				}
				else
				{
					training = false;
					trainingComplete = true;
					isTrainingFinished = true;
					trainingCompleteButton.SetActive(true);
				}
			}
			else if (Singleton<BikeManager>.Instance.DoesBikeHaveMaxLevel(cyclistModel.BikeData))
			{
				MaxLevelLabel.gameObject.SetActive(true);
				MaxLevelLabel.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				// The count of missing parts replaces {1} in the locked message. A count of 0
				// allows the upgrade button.
				int missingParts = Singleton<BikeManager>.Instance.CantAffordUpgradeBecauseOfBikeParts(cyclistModel);
				if (missingParts > 0)
				{
					trainingLockedReachLevelLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_BIKE_UPGRADE_NOT_POSSIBLE_PARTS_NEEDED").Replace("{1}", missingParts.ToString());
					trainLockedButton.SetActive(true);
				}
				else
				{
					trainButton.SetActive(true);
					// Target level is the current overall upgrade level plus one, so level 3 shows
					// "4".
					trainingLevelLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_TRAIN_TO_LEVEL").Replace("{1}", (cyclistModel.BikeData.GetOverallUpgradesLevel() + 1).ToString());
				}
			}
		}
		else if (IsForScoutingPopup)
		{
			// Disabling the Button component stops taps from acting; the card itself stays
			// visible.
			actionButton.enabled = false;
		}
		else if (training)
		{
			trainingButton.SetActive(true);
		}
		else if (trainingComplete)
		{
			trainingCompleteButton.SetActive(true);
		}
		else if (isAbleToTraining)
		{
			TrainingBenefits nextLevelBenefitsForCyclist = Singleton<TrainingManager>.Instance.GetNextLevelBenefitsForCyclist(cyclistModel.StaticData.CyclistId);
			if (cyclistModel != null && Singleton<TrainingManager>.Instance.DoesCyclistHaveMaxLevel(cyclistModel.StaticData.CyclistId, cyclistModel.StaticData.LeagueLevel))
			{
				MaxLevelLabel.gameObject.SetActive(true);
				MaxLevelLabel.transform.parent.gameObject.SetActive(true);
			}
			else
			{
				trainButton.SetActive(true);
				// When there are no next-level benefits, the label shows level 2.
				trainingLevelLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_TRAIN_TO_LEVEL").Replace("{1}", (nextLevelBenefitsForCyclist?.CardLevel ?? 2).ToString());
			}
		}
		else if (inTemSet)
		{
			replaceButton.SetActive(true);
		}
		else if (!inCurrentTeam && repleceable)
		{
			assignButton.SetActive(true);
		}
		else if (!inCurrentTeam && inChange)
		{
			actionButton.enabled = false;
		}
		// Both glow flags are false, so every glow object in the list is switched off. Indexes 0
		// and 1 are the ones read from glowFirstButtons.
		bool glowFirstButtons = false;
		bool glowOtherButtons = false;
		if (tutorialUpgradeButtonGlow == null)
		{
			return;
		}
		for (int i = 0; i < tutorialUpgradeButtonGlow.Count; i++)
		{
			if (tutorialUpgradeButtonGlow[i] != null)
			{
				if (i <= 1)
				{
					tutorialUpgradeButtonGlow[i].SetActive(glowFirstButtons);
				}
				else
				{
					tutorialUpgradeButtonGlow[i].SetActive(glowOtherButtons);
				}
			}
		}
	}

	/// <summary>
	/// Shows the loader and hides the action buttons and max-level label. Unlike HideAllStates, it
	/// leaves the check icon, energy bar and clan markers alone.
	/// </summary>
	internal void startThinking()
	{
		trainingLoader.SetActive(true);
		thinking = true;
		replaceButton.SetActive(false);
		assignButton.SetActive(false);
		exchangeButton.SetActive(false);
		trainButton.SetActive(false);
		trainLockedButton.SetActive(false);
		trainingButton.SetActive(false);
		trainingCompleteButton.SetActive(false);
		MaxLevelLabel.gameObject.SetActive(false);
		MaxLevelLabel.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears the flag before calling updateState, because updateState returns early while thinking
	/// is set.
	/// </summary>
	internal void stopThinking()
	{
		trainingLoader.SetActive(false);
		thinking = false;
		updateState();
	}

	public void buildCard(CyclistData _cyclistModel, bool isPlayerCyclist = true)
	{
		// Flag and portrait sprites are loaded by bundle name and the key from static data.
		SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", _cyclistModel.StaticData.Nationality);
		SpriteLoader.LoadSprite(ImageCyclist, "portraits-gfx", _cyclistModel.StaticData.Portrait);
		cyclistModel = _cyclistModel;
		training = false;
		trainingComplete = false;
		// Clears the running and complete flags and zeroes the timer, so the next poll finds any
		// ongoing training again.
		updateStateTimer = 0f;
		Helpers.SetSpecialityImage(cyclistModel.StaticData.Type, specialityIcon);
		isBought = Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistModel.StaticData.CyclistId);
		foregroundContainer.SetActive(value: false);
		// Card level 1, or no training data, gives 0. Otherwise it is Stars plus one, so card
		// level 3 with 2 stars gives 3.
		int shapeIndex = ((cyclistModel.TrainingData == null || cyclistModel.TrainingData.CardLevel <= 1) ? 0 : (cyclistModel.TrainingData.Stars + 1));
		// A league not listed below keeps the first material.
		Material material = rarityMaterials[0];
		if (cyclistModel.StaticData.LeagueLevel == LeagueCategory.BRONZE)
		{
			material = rarityMaterials[0];
		}
		else if (cyclistModel.StaticData.LeagueLevel == LeagueCategory.SILVER)
		{
			material = rarityMaterials[1];
		}
		else if (cyclistModel.StaticData.LeagueLevel == LeagueCategory.GOLD)
		{
			material = rarityMaterials[2];
		}
		else if (cyclistModel.StaticData.LeagueLevel == LeagueCategory.PLATINUM)
		{
			material = rarityMaterials[3];
		}
		else if (cyclistModel.StaticData.LeagueLevel == LeagueCategory.DIAMOND)
		{
			material = rarityMaterials[4];
		}
		else if (cyclistModel.StaticData.LeagueLevel == LeagueCategory.MASTER)
		{
			material = rarityMaterials[5];
		}
		for (int i = 0; i < BackgroundShapes.Count; i++)
		{
			BackgroundShapes[i].sprite = ((shapeIndex >= 0 && shapeIndex < levelBackgroundShapesSprites.Count) ? levelBackgroundShapesSprites[shapeIndex] : levelBackgroundShapesSprites[0]);
			BackgroundShapes[i].material = material;
		}
		for (int j = 0; j < OtherImagesToChangeMaterial.Count; j++)
		{
			OtherImagesToChangeMaterial[j].material = material;
		}
		for (int k = 0; k < OtherImagesToChangeMaterialExceptMaster.Count; k++)
		{
			// Master cards get masterColor with simpleMaterial. Every other league gets white with
			// its league material.
			OtherImagesToChangeMaterialExceptMaster[k].color = ((cyclistModel.StaticData.LeagueLevel != LeagueCategory.MASTER) ? Color.white : masterColor);
			OtherImagesToChangeMaterialExceptMaster[k].material = ((cyclistModel.StaticData.LeagueLevel != LeagueCategory.MASTER) ? material : simpleMaterial);
		}
		for (int l = 0; l < ForegroundShapes.Count; l++)
		{
			ForegroundShapes[l].sprite = ((shapeIndex >= 0 && shapeIndex < levelBackgroundShapesSprites.Count) ? levelBackgroundShapesSprites[shapeIndex] : levelBackgroundShapesSprites[0]);
		}
		for (int m = 0; m < BackgroundFrameShapes.Count; m++)
		{
			BackgroundFrameShapes[m].sprite = ((shapeIndex >= 0 && shapeIndex < levelBackgroundFramesShapesSprites.Count) ? levelBackgroundFramesShapesSprites[shapeIndex] : levelBackgroundFramesShapesSprites[0]);
			BackgroundFrameShapes[m].color = ((cyclistModel.StaticData.LeagueLevel != LeagueCategory.MASTER) ? Color.white : masterColor);
			BackgroundFrameShapes[m].material = ((cyclistModel.StaticData.LeagueLevel != LeagueCategory.MASTER) ? material : simpleMaterial);
		}
		for (int n = 0; n < BackgroundFrameShapesWithoutColorChange.Count; n++)
		{
			BackgroundFrameShapesWithoutColorChange[n].sprite = ((shapeIndex >= 0 && shapeIndex < levelBackgroundFramesShapesSprites.Count) ? levelBackgroundFramesShapesSprites[shapeIndex] : levelBackgroundFramesShapesSprites[0]);
		}
		// The speciality icon is black on every league except Master, where it is white.
		specialityIcon.color = ((cyclistModel.StaticData.LeagueLevel != LeagueCategory.MASTER) ? Color.black : Color.white);
		labelName.text = cyclistModel.Name;
		// Without training data the card shows 0 stars and level 1.
		lvl = ((cyclistModel.TrainingData != null) ? cyclistModel.TrainingData.Stars : 0);
		lvlOverall = ((cyclistModel.TrainingData != null) ? cyclistModel.TrainingData.CardLevel : 1);
		lvlLabel = cyclistModel.GetOverallValue();
		lvlBike = cyclistModel.BikeData.GetOverallUpgradesLevel();
		bikeLevelValueLabel.text = lvlBike.ToString();
		labelValue.text = ((!IsForBike) ? Mathf.Round(lvlLabel).ToString() : lvlBike.ToString());
		labelName.color = ((cyclistModel.StaticData.LeagueLevel != LeagueCategory.MASTER) ? Color.black : masterColor);
		labelValue.color = ((cyclistModel.StaticData.LeagueLevel != LeagueCategory.MASTER) ? Color.white : masterColor);
		// Star i is filled when i is at most lvl minus 1. So lvl 2 fills stars 0 and 1, and lvl 0
		// fills none.
		for (int starIndex = 0; starIndex < starList.Length; starIndex++)
		{
			if (starIndex <= lvl - 1f)
			{
				starList[starIndex].fill();
			}
			else
			{
				starList[starIndex].unfill();
			}
		}
		if (labelLevelBottom != null)
		{
			labelLevelBottom.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEVEL") + " " + lvlOverall;
		}
		// Runs last because updateState reads the model, lvlLabel and lvlBike set above. The glow
		// outline is then switched off.
		updateState();
		GlowCard(glow: false);
	}

	internal void hide()
	{
		Shown = false;
	}

	internal void show()
	{
		Shown = true;
	}

	internal void forceHide()
	{
		// Deactivates the card and leaves its alpha at 0.3. forceShow sets alpha back to 1.
		base.gameObject.SetActive(value: false);
		Shown = false;
		canvasGroup.alpha = 0.3f;
	}

	internal void forceShow()
	{
		base.gameObject.SetActive(value: true);
		Shown = true;
		canvasGroup.alpha = 1f;
	}

	internal void notAllowedState()
	{
		// Shows the foreground overlay without the check icon and keeps the card tappable.
		checkIcon.SetActive(value: false);
		foregroundContainer.SetActive(value: true);
		actionButton.enabled = true;
	}

	internal void removeNotAllowedState()
	{
		foregroundContainer.SetActive(value: false);
	}

	internal void setSelectedState()
	{
		// Shows the overlay with the check icon and disables taps. removeSelectedState turns taps
		// back on.
		checkIcon.SetActive(value: true);
		foregroundContainer.SetActive(value: true);
		actionButton.enabled = false;
	}

	internal void removeSelectedState()
	{
		foregroundContainer.SetActive(value: false);
		actionButton.enabled = true;
	}

	internal void ShowBusy()
	{
	}

	/// <summary>
	/// Shows the given number in place of the computed bike level until the next buildCard.
	/// </summary>
	internal void OverrideBikeLevel(int bikeLevel)
	{
		bikeLevelValueLabel.text = bikeLevel.ToString();
	}

	internal void OverrideOverallLevel(int overallLevel)
	{
		labelValue.text = overallLevel.ToString();
	}

	public Vector3 GetCardPosition(out float widthOfRectangle)
	{
		// Used to widen horizontal positions on screens wider than 1.95:1.
		float aspectRatio = Screen.width / (float)Screen.height;
		Vector3[] corners = new Vector3[4];
		cardRect.GetWorldCorners(corners);
		Vector3 center = Vector3.zero;
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		for (int i = 0; i < corners.Length; i++)
		{
			// Stretches x around the screen centre by aspect divided by 1.95. On 2340x1080 (about
			// 2.167) the factor is about 1.111, so a corner at 1470 moves to (1470 - 1170) × 1.111
			// + 1170 ≈ 1503.3.
			float x = (corners[i].x - Screen.width / 2) * ((aspectRatio > 1.95f) ? (aspectRatio / 1.95f) : 1f) + Screen.width / 2;
			center += new Vector3(x, corners[i].y, corners[i].z);
			if (x < minX)
			{
				minX = x;
			}
			if (x > maxX)
			{
				maxX = x;
			}
		}
		// Width as a fraction of screen width. For example, corners spanning 900 to 1440 on a 2340
		// screen give about 0.23. The returned centre is the mean of the four adjusted corners.
		widthOfRectangle = (maxX - minX) / Screen.width;
		return center / corners.Length;
	}

	public void CardTapped()
	{
		if (IsForShowingMoreInfo)
		{
			ShowCyclistDetailScreen();
		}
		else if (IsForBikeUpgrade)
		{
			// A bike at max level still goes through TryToUpgradeBike with the cyclist.
			if (Singleton<BikeManager>.Instance.DoesBikeHaveMaxLevel(cyclistModel.BikeData))
			{
				TeamManagmentScreen.TryToUpgradeBike(null, cyclistModel, 0, null, null);
			}
			else if (trainingCompleteButton.gameObject.activeSelf)
			{
				SeeBikeBenefits();
			}
			else if (trainingButton.gameObject.activeSelf && currentBikeUpgradeState != null && currentBikeUpgradeState.RemainingTimeInSeconds > 2)
			{
				SpeedUpBike();
			}
			else
			{
				TeamManagmentScreen.TryToUpgradeBike(null, cyclistModel, 0, null, null);
			}
		}
		else if (IsForTraining)
		{
			// Taps are ignored while a training request is pending.
			if (thinking)
			{
				return;
			}
			if (Singleton<TrainingManager>.Instance.DoesCyclistHaveMaxLevel(cyclistModel.StaticData.CyclistId, cyclistModel.StaticData.LeagueLevel))
			{
				TeamManagmentScreen.TryToTrainCyclist(null, cyclistModel);
			}
			else if (trainingCompleteButton.gameObject.activeSelf)
			{
				SeeBenefits();
			}
			else if (trainingButton.gameObject.activeSelf && currentTrainingState != null)
			{
				// In the last 2 seconds a tap on a running training does nothing.
				if (currentTrainingState.RemainingTimeInSeconds > 2)
				{
					SpeedUp();
				}
			}
			else
			{
				TeamManagmentScreen.TryToTrainCyclist(null, cyclistModel);
			}
		}
	}

	public void ShowCyclistDetailScreen()
	{
		// Nothing happens during the mandatory tutorial. Bike-upgrade cards open the detail screen
		// on its bike content, all others on the main content.
		if (!TutorialController.IsMandatoryTutorialInProgress())
		{
			CyclistDetailScreen.DetailContent showMode = ((!IsForBikeUpgrade) ? CyclistDetailScreen.DetailContent.Main : CyclistDetailScreen.DetailContent.Bike);
			((ScreenManager.Instance as TDFScreenManager).CyclistDetailScreen as CyclistDetailScreen).Setup(cyclistModel, Singleton<PlayliveManager>.Instance.GetCyclistStatisticsData(cyclistModel.StaticData.CyclistId), showMode);
			ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).CyclistDetailScreen);
		}
	}

	public void SetGerscoreColor(Color color)
	{
		if (labelValue != null)
		{
			labelValue.color = color;
		}
	}

	public void SetGerscoreBGColor(Color color)
	{
		if (labelValueBg != null)
		{
			labelValueBg.color = color;
			// With the material cleared, the background shows the plain colour instead of the
			// league material.
			labelValueBg.material = null;
		}
	}

	public void GlowCard(bool glow = true)
	{
		glowOutlineParent.SetActive(glow);
	}

	/// <summary>
	/// Same steps as clear: drop the loader, then reset and rebuild.
	/// </summary>
	public void finalizeWork()
	{
		stopThinking();
		reset();
	}

	internal void clear()
	{
		stopThinking();
		reset();
	}

	/// <summary>
	/// The flags are set before updateState, so the complete branch is the one shown. The top UI is
	/// refreshed as well.
	/// </summary>
	private void finishTraining()
	{
		training = false;
		trainingComplete = true;
		isTrainingFinished = true;
		trainingButton.gameObject.SetActive(false);
		trainingCompleteButton.gameObject.SetActive(true);
		(ScreenManager.Instance as TDFScreenManager).topUI.refresh();
		updateState();
	}

	/// <summary>
	/// Shows the loader and passes the cyclist's current training to the team screen. The next
	/// training poll calls stopThinking once no request is pending; SpeedUp runs the same steps.
	/// </summary>
	public void SeeBenefits()
	{
		startThinking();
		TeamManagmentScreen.TryToTrainCyclist(Singleton<TrainingManager>.Instance.GetCurrentTrainingOfCyclist(cyclistModel.StaticData.CyclistId), null);
	}

	public void SpeedUp()
	{
		startThinking();
		TeamManagmentScreen.TryToTrainCyclist(Singleton<TrainingManager>.Instance.GetCurrentTrainingOfCyclist(cyclistModel.StaticData.CyclistId), null);
	}

	/// <summary>
	/// Uses the same call as SpeedUpBike and shows no loader.
	/// </summary>
	public void SeeBikeBenefits()
	{
		SpeedUpBike();
	}

	public void SpeedUpBike()
	{
		if (currentBikeUpgradeState != null)
		{
			TeamManagmentScreen.TryToUpgradeBike(currentBikeUpgradeState, null, 0, null, null);
		}
		else
		{
			// With no upgrade cached there is nothing to pass on, so only an error is logged.
			Debug.LogError("CyclistCardView::SpeedUpBike - currentBikeUpgradeState is null!");
		}
	}

	/// <summary>
	/// Clears the cached training and upgrade states and the finished flag, then calls update. For
	/// bought cyclists, update rebuilds the card and zeroes the timer, so the next frame polls
	/// again.
	/// </summary>
	public void reset()
	{
		isTrainingFinished = false;
		currentTrainingState = null;
		currentBikeUpgradeState = null;
		update();
	}
}
