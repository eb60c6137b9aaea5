/*
 * Shows a career competition's objectives screen: its map, a count of stages per stage type, the
 * current objective, the next-level rewards and a claim button. setStateData stores the
 * competition state and calls updateState, which redraws everything. A claim passes updateState to
 * Claim as its callback, so the screen redraws itself once the claim is handled. The stage listing
 * is rebuilt only when the competition id changes, but the bike-part reward icons are destroyed
 * and recreated on every redraw. The tutorial methods overwrite the labels and the objective with
 * fixed values, and they share blockClaimOnTutorial with the claim button so a claim cannot start
 * again while one is pending.
 */
using System.Collections.Generic;
using DG.Tweening;
using Selrolor.TdF;
using TdF.Localization;
using TdF.Player;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectivesController : MonoBehaviour
{
    [SerializeField]
    private Image competitionMap;

    [SerializeField]
    private TextMeshProUGUI etapesCountLabel;

    [SerializeField]
    private GameObject typeOfStageListingPrefab;

    [SerializeField]
    private RectTransform typeOfStagesListingElementsParent;

    [SerializeField]
    private GameObject allObjectivesDoneContainer;

    [SerializeField]
    private GameObject standardObjectivesContainer;

    [SerializeField]
    private GameObject standardRewardsContainer;

    [SerializeField]
    private TextMeshProUGUI objectiveLabel;

    [SerializeField]
    private SingleObjectiveController objective;

    [SerializeField]
    private TextMeshProUGUI rewardsLabel;

    [SerializeField]
    private TextMeshProUGUI rewardSoftCurrency;

    [SerializeField]
    private TextMeshProUGUI rewardSoftFromManagerCurrency;

    [SerializeField]
    private TextMeshProUGUI rewardXp;

    [SerializeField]
    private RectTransform bikePartsRewardsIconsParent;

    [SerializeField]
    private GameObject bikePartsRewardPrefab;

    [SerializeField]
    private Button claimButton;

    [SerializeField]
    private GameObject continueToNextCompetitionButton;

    [SerializeField]
    private GameObject backButton;

    private CompetitionStateData competitionStateData;

    private List<CompetitionThumbView> typeOfStagesListingElements = new List<CompetitionThumbView>();

    private List<BikePartRewardUI> bikePartsRewardsImagesList = new List<BikePartRewardUI>();

    /// <summary>
    /// Set to true when a claim starts. While it is true, the claim button listener and
    /// TutorialClaim do nothing. It is cleared by updateState, which is the callback given to
    /// Claim, or by afterClaim after a tutorial XP grant.
    /// </summary>
    private bool blockClaimOnTutorial;

    /// <summary>
    /// Holds the competition id the stage-type listing was last built for.
    /// InstantiateStagesTypeListing compares against it so that showing the same competition again
    /// keeps the existing elements.
    /// </summary>
    private int etapeTypeListingInstantiatedForCompetitionId;

    private void LateUpdate()
    {
        // Checked every frame after all updates. Clearing the flag right after Setup opens the
        // season-over modal once each time the profile raises the flag.
        if (Singleton<PlayerProfile>.Instance.ShowSeasonEndPopup)
        {
            ScreenManager.Instance.SeasonOverModal.Setup();
            Singleton<PlayerProfile>.Instance.ShowSeasonEndPopup = false;
        }
    }

    internal void setStateData(CompetitionStateData _competitionStateData)
    {
        competitionStateData = _competitionStateData;
        // Starts hidden. updateState shows the button again only if the objectives report
        // something to claim.
        claimButton.gameObject.SetActive(false);
        updateState();
    }

    private void updateState()
    {
        SpriteLoader.LoadSprite(competitionMap, competitionStateData.StaticData.ImageBundleName, competitionStateData.StaticData.ImageName);
        InstantiateStagesTypeListing();
        // When every objective is done, the all-done container replaces the objective and reward
        // panels. SetObjectives and SetRewards still run below and fill the hidden widgets.
        if (competitionStateData.Objectives.AllDone)
        {
            allObjectivesDoneContainer.SetActive(true);
            standardObjectivesContainer.SetActive(false);
            standardRewardsContainer.SetActive(false);
        }
        else
        {
            allObjectivesDoneContainer.SetActive(false);
            standardObjectivesContainer.SetActive(true);
            standardRewardsContainer.SetActive(true);
        }
        objectiveLabel.text = competitionStateData.StaticData.Name;
        rewardsLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_REWARDS_TITLE");
        SetObjectives();
        SetRewards();
        // Cleared on every redraw. Because updateState is the Claim callback, the button works
        // again once a claim finishes.
        blockClaimOnTutorial = false;
        if (competitionStateData.Objectives.IsThereAnythingToClaim())
        {
            // updateState runs again after each claim. Without removing the old listeners first,
            // every redraw would add another one, and a single tap would try several claims.
            claimButton.onClick.RemoveAllListeners();
            claimButton.gameObject.SetActive(true);
            claimButton.onClick.AddListener(delegate
            {
                if (!blockClaimOnTutorial)
                {
                    Singleton<SoundManager>.Instance.PlaySound("CLAIM_REWARD", extraGrouped: false);
                    // Checked again at tap time, because the state can change after the listener
                    // was added. The button is hidden whether or not a claim actually starts.
                    if (competitionStateData.Objectives.IsThereAnythingToClaim())
                    {
                        blockClaimOnTutorial = true;
                        competitionStateData.Objectives.Claim(updateState);
                    }
                    claimButton.gameObject.SetActive(false);
                }
            });
        }
        else
        {
            claimButton.gameObject.SetActive(false);
        }
        ((TDFScreenManager)ScreenManager.Instance).updateUI();
        ((TDFScreenManager)ScreenManager.Instance).topUI.refresh();
        // Must run after the claim button's visibility is decided, because SetContinueButton reads
        // its activeSelf.
        SetContinueButton();
    }

    public void LeaveCompetition()
    {
        CompetitionStateData.SkipToNextCompetition(3);
    }

    public void ContinueToNextCompetitionClicked()
    {
        ScreenManager.Instance.GoToUILevel(3, 1, null);
        // Sets the career's selected competition to the season's current one, to go with the
        // navigation call above.
        Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
    }

    private void SetContinueButton()
    {
        // This local hides the field of the same name, so the next line reaches the shown
        // competition through this. The continue button appears only when nothing is claimable and
        // the shown competition is not the season's current one. For example, showing competition
        // 4 while the season is on 5, with no pending claim, shows the button.
        CompetitionStateData competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetition(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
        continueToNextCompetitionButton.SetActive(!claimButton.gameObject.activeSelf && this.competitionStateData.StaticData.CompetitionId != competitionStateData.StaticData.CompetitionId);
    }

    private void InstantiateStagesTypeListing()
    {
        if (etapeTypeListingInstantiatedForCompetitionId != competitionStateData.StaticData.CompetitionId)
        {
            etapeTypeListingInstantiatedForCompetitionId = competitionStateData.StaticData.CompetitionId;
            // Old elements are removed with DestroyImmediate so they leave the layout at once,
            // before the new ones are added in the same frame.
            if (typeOfStagesListingElements != null && typeOfStagesListingElements.Count > 0)
            {
                for (int i = 0; i < typeOfStagesListingElements.Count; i++)
                {
                    Object.DestroyImmediate(typeOfStagesListingElements[i].gameObject);
                }
                typeOfStagesListingElements.Clear();
            }
            // Stage counts are merged into four categories: solo and team time trials count
            // together, as do flat and cobblestone-named stages. For example, 1 solo and 1 team
            // time trial with no mountain stages gives one TIME_TRIAL element showing 2 and no
            // mountain element.
            InstantiateStageTypeListingElementIfNeeded(EtapeSubType.TIME_TRIAL, competitionStateData.StaticData.NumberOfSoloTimeTrials + competitionStateData.StaticData.NumberOfTeamTimeTrials);
            InstantiateStageTypeListingElementIfNeeded(EtapeSubType.NORMAL_FLAT, competitionStateData.StaticData.NumberOfFlatStages + competitionStateData.StaticData.NumberOfClobberstoneStages);
            InstantiateStageTypeListingElementIfNeeded(EtapeSubType.NORMAL_BUMPY, competitionStateData.StaticData.NumberOfAccidentalStages);
            InstantiateStageTypeListingElementIfNeeded(EtapeSubType.NORMAL_MOUNTAIN, competitionStateData.StaticData.NumberOfMountainStages);
            // The total shown comes from the length of the stage list, not from the sum of the
            // per-type counts above.
            etapesCountLabel.text = competitionStateData.StaticData.EtapeStaticDataList.Count.ToString();
        }
    }

    private void InstantiateStageTypeListingElementIfNeeded(EtapeSubType type, int numberOfStages)
    {
        // Types with zero stages, or fewer, get no element at all.
        if (numberOfStages > 0)
        {
            GameObject gameObject = Object.Instantiate(typeOfStageListingPrefab, Vector2.zero, Quaternion.identity);
            // With worldPositionStays false, the element takes the parent's local UI layout
            // instead of keeping the world position it was created at.
            gameObject.transform.SetParent(typeOfStagesListingElementsParent, worldPositionStays: false);
            CompetitionThumbView component = gameObject.GetComponent<CompetitionThumbView>();
            component.SetNumberOfEtapes(type, numberOfStages);
            typeOfStagesListingElements.Add(component);
        }
    }

    private void SetObjectives()
    {
        // Only the first current objective is drawn. If the list is empty, whatever the objective
        // widget showed before stays on screen.
        List<CompetitionObjectivesSingleData> currentObjectives = competitionStateData.Objectives.GetCurrentObjectives();
        if (currentObjectives.Count > 0)
        {
            objective.drawObjective(currentObjectives[0], competitionStateData.StaticData.Type);
        }
    }

    private void SetRewards()
    {
        rewardXp.text = competitionStateData.Objectives.GetNextLevelRewardExperience().ToString();
        rewardSoftCurrency.text = competitionStateData.Objectives.GetNextLevelRewardSoftCurrency().ToString();
        // The manager bonus is the soft-currency reward times the manager staff effect, rounded
        // up. For example, 150 × 0.25 = 37.5 becomes 38.
        rewardSoftFromManagerCurrency.text = Mathf.CeilToInt(competitionStateData.Objectives.GetNextLevelRewardSoftCurrency() * Singleton<ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(StaffType.MANAGER)).ToString();
        // Icons from the previous redraw are destroyed before new ones are made, so redraws never
        // stack icons.
        for (int i = 0; i < bikePartsRewardsImagesList.Count; i++)
        {
            Object.DestroyImmediate(bikePartsRewardsImagesList[i].gameObject);
        }
        bikePartsRewardsImagesList.Clear();
        // While a claim is pending, the icons show the bike rewards actually chosen. Otherwise
        // they show the possible rewards for the configured reward bike count.
        List<BikePartItemReward> bikeRewards = competitionStateData.Objectives.IsThereAnythingToClaim() ? competitionStateData.Objectives.SelectedBikeRewards : BikeManager.GetAllPossibleRewards(competitionStateData.StaticData.ObjectivesStaticData.RewardBikeCount);
        for (int j = 0; j < bikeRewards.Count; j++)
        {
            GameObject rewardIcon = Object.Instantiate(bikePartsRewardPrefab, bikePartsRewardsIconsParent.transform, worldPositionStays: false);
            BikePartRewardUI component = rewardIcon.GetComponent<BikePartRewardUI>();
            component.Setup(bikeRewards[j]);
            bikePartsRewardsImagesList.Add(component);
        }
    }

    public void ShowBackButton(bool show = true)
    {
        backButton.gameObject.SetActive(show);
    }

    internal void TutorialRewards()
    {
        uint softCurrencyReward = 0u;
        uint hardCurrencyReward = 0u;
        // Reads the first level's reward table. A key that is absent leaves its value at 0.
        foreach (KeyValuePair<string, uint> reward in Singleton<GameDataManager>.Instance.LevelStaticData.RewardsForLevels[0])
        {
            if (reward.Key == "C_SOFT")
            {
                softCurrencyReward = reward.Value;
            }
            if (reward.Key == "C_HARD")
            {
                hardCurrencyReward = reward.Value;
            }
        }
        // Each label is overwritten only when the real next-level reward is above zero. Otherwise
        // it keeps the value SetRewards wrote. XP is always shown as the fixed text "20".
        if (competitionStateData.Objectives.GetNextLevelRewardExperience() > 0)
        {
            rewardXp.text = "20";
        }
        if (competitionStateData.Objectives.GetNextLevelRewardSoftCurrency() > 0)
        {
            rewardSoftCurrency.text = softCurrencyReward.ToString();
        }
        if (competitionStateData.Objectives.GetNextLevelRewardSoftCurrency() > 0)
        {
            // Uses the same rounded-up manager formula as SetRewards, but applied to the tutorial
            // soft-currency reward.
            rewardSoftFromManagerCurrency.text = Mathf.CeilToInt(softCurrencyReward * Singleton<ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(StaffType.MANAGER)).ToString();
        }
    }

    internal void TutorialModeFirst()
    {
        // The list always has three entries, so the first tutorial objective is always drawn.
        List<CompetitionObjectivesSingleData> tutorialObjectives = getTutorialObjectives();
        if (tutorialObjectives.Count > 0)
        {
            objective.drawObjective(tutorialObjectives[0], competitionStateData.StaticData.Type);
        }
        SetContinueButton();
    }

    internal void TutorialClaim()
    {
        if (!blockClaimOnTutorial)
        {
            blockClaimOnTutorial = true;
            // Grants exactly the XP needed to pass the first level entry. afterClaim is passed as
            // the callback that clears the guard, so repeated calls do nothing while the grant is
            // pending.
            Singleton<GameDataManager>.Instance.PlayerStateData.GrantXP(Singleton<GameDataManager>.Instance.LevelStaticData.ExpRequiredForNextLevel[0], afterClaim, true);
        }
    }

    internal void afterClaim()
    {
        blockClaimOnTutorial = false;
    }

    private List<CompetitionObjectivesSingleData> getTutorialObjectives()
    {
        // Builds three new objectives on every call, each at 0 out of 1. TutorialModeFirst uses
        // only the first one.
        List<CompetitionObjectivesSingleData> list = new List<CompetitionObjectivesSingleData>();
        CompetitionObjectivesSingleData competitionObjectivesSingleData = new CompetitionObjectivesSingleData
        {
            Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_1,
            CurrentValue = 0,
            TargetValue = 1
        };
        CompetitionObjectivesSingleData competitionObjectivesSingleData2 = new CompetitionObjectivesSingleData
        {
            Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_2,
            CurrentValue = 0,
            TargetValue = 1
        };
        CompetitionObjectivesSingleData competitionObjectivesSingleData3 = new CompetitionObjectivesSingleData
        {
            Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_3,
            CurrentValue = 0,
            TargetValue = 1
        };
        list.Add(competitionObjectivesSingleData);
        list.Add(competitionObjectivesSingleData2);
        list.Add(competitionObjectivesSingleData3);
        return list;
    }
}
