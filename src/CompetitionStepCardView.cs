/*
 * Drives one career-competition card: buildCard stores a CompetitionStateData, loads the card's
 * images, then calls RefreshState. RefreshState works out which of three views to show: a
 * coming-soon panel, a lock panel, or the playable view with an étape progress count. It also sets
 * the performance stars and the season title. OnEnable calls RefreshState again so that a
 * reactivated card shows the player's current progress. GetSlotPosition gives other code the
 * card's world-space centre and its width as a fraction of the screen.
 */
using System.Collections.Generic;
using TMPro;
using TdF.Localization;
using TdF.Player;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
using TdF.ResourcesManagement.Loading;

public class CompetitionStepCardView : MonoBehaviour
{
    public TextMeshProUGUI careerLabel;
    public TextMeshProUGUI competitionStepLabel;
    public TextMeshProUGUI progressLabel;
    public TextMeshProUGUI warningLabel;
    public TextMeshProUGUI finishToUnlockLabel;

    public Button mainButton;

    public GameObject warningContainer;
    public GameObject lockPanel;
    public GameObject commingSoonPanel;
    public GameObject LetsGoParent;

    public Image Logo;
    public Image ImageCompetition;


    [SerializeField] List<StarView> performanceStars;
    [SerializeField] GameObject rewardsAwaitingButton;

    public Image LockImage;
    private RectTransform rectTransform;
    /// <summary>
    /// Null until buildCard runs, and RefreshState does nothing until then.
    /// </summary>
    private CompetitionStateData stateData;

    [SerializeField] GameObject tutorialGlow;

    void OnEnable()
    {
        RefreshState();
    }

    /// <summary>
    /// Clears only the two image references, after which these fields no longer point at their
    /// Image components.
    /// </summary>
    void OnDestroy()
    {
        Logo = null;
        ImageCompetition = null;
    }
    void Init()
    {
        warningContainer.SetActive(false);
        commingSoonPanel.SetActive(false);
    }
    /// <summary>
    /// Must run before the card shows anything. The season logo is hidden when LogoImageName is
    /// null. The box image always loads from the "careersteps-gfx" bundle.
    /// </summary>
    public void buildCard(CompetitionStateData _stateData)
    {
        stateData = _stateData;

        //season logo
        var logoImageName = stateData.StaticData.LogoImageName;
        if (logoImageName != null)
        {
            Logo.gameObject.SetActive(true);
            SpriteLoader.LoadSprite(Logo, stateData.StaticData.LogoImageAssetBundle, logoImageName);
        }
        else
        {
            Logo.gameObject.SetActive(false);
        }

        SpriteLoader.LoadSprite(ImageCompetition, "careersteps-gfx", stateData.StaticData.BoxImageName);

        RefreshState();
    }

    /// <summary>
    /// Both lock and rewards elements are reset at the top so that a refresh starts from the same
    /// baseline. Each branch below then switches on only what its state needs.
    /// </summary>
    void RefreshState()
    {
        if (stateData == null)
            return;

        warningContainer.SetActive(false);
        rewardsAwaitingButton.SetActive(false);

        LVL1ProgressData progressData = PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData();

        // The progress block is hidden by default and is shown only in the current-competition
        // branch.
        progressLabel.gameObject.transform.parent.gameObject.SetActive(false);

        if (stateData.StaticData.IsActive)
        {
            commingSoonPanel.SetActive(false);
            // An active competition that is not the season's current one is shown as locked.
            if (!(PlayerProfile.Instance.GetSeasonCurrentCompetitionId() == stateData.StaticData.CompetitionId))
            {
                CompetitionStaticData seasonsStepData = GameDataManager.Instance.CareerStateData.FindCompetitionStaticData(PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
                // True when the season's current competition comes later in Order than this card,
                // meaning this card lies in the past. For example, current Order 4 and card Order
                // 2 gives the "past" text, with the padlock image hidden.
                bool locksBecausePass = seasonsStepData.Order > stateData.StaticData.Order;
                finishToUnlockLabel.text = LocalizationManager.Instance.GetLocalizedString(locksBecausePass ? "ID_CAREER_STEP_LOCKED_BECAUSE_OF_SEASONS_PAST" : "ID_CAREER_STEP_LOCKED_BECAUSE_OF_SEASONS");
                LockImage.gameObject.SetActive(!locksBecausePass);
                warningContainer.SetActive(false);
                lockPanel.SetActive(true);
                LetsGoParent.SetActive(false);
                // A locked card can still offer unclaimed rewards for its competition.
                rewardsAwaitingButton.SetActive(progressData.HasAnythingNotClaimedForCompetition(stateData.StaticData.CompetitionId));

            }
            else
            {
                lockPanel.SetActive(false);
                LetsGoParent.SetActive(true);



                // With no étapes, the progress block stays hidden, although its text is still
                // written.
                progressLabel.gameObject.transform.parent.gameObject.SetActive(stateData.EtapesDataList.Count > 0);
                // Shows completed étapes as CurrentEtapeNumber minus one, with 0 as the floor. For
                // example, étape 3 of 5 gives "2/5", and étape 0 gives "0/5".
                progressLabel.text = (stateData.CurrentEtapeNumber > 0 ? (stateData.CurrentEtapeNumber - 1).ToString() : "0") + "/" + stateData.EtapesDataList.Count.ToString();

                // The glow is only switched on here, during outgame tutorial II or III.
                if (TutorialController.OUTGAME_TUTORIAL_II || TutorialController.OUTGAME_TUTORIAL_III)
                {
                    if(tutorialGlow != null)
                    {
                        tutorialGlow.SetActive(true);
                    }
                }
            }
        }
        else
        {
            commingSoonPanel.SetActive(true);
            LetsGoParent.SetActive(false);
            lockPanel.SetActive(false);
        }

        int stars = progressData.GetCompetitionProgressInt(stateData.StaticData.CompetitionId);

        // All stars go on together once the competition progress value reaches 5, and all go off
        // below that. There is no partial fill.
        for (int i = 0; i < performanceStars.Count; i++)
        {
            if (stars >= 5)
            {
                performanceStars[i].fill();
            }
            else
            {
                performanceStars[i].unfill();
            }
        }

        // The "{0}" placeholder in the localized season string becomes the season number, and the
        // result is uppercased.
        careerLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_SEASON").Replace("{0}", PlayerProfile.Instance.GetSeasonNumber().ToString()).ToUpper();
        competitionStepLabel.text = stateData.StaticData.Name;
    }

    /// <summary>
    /// Reuses whatever listeners are attached to the main button, so the rewards button acts
    /// exactly like tapping the card.
    /// </summary>
    public void ClaimRewardsButtonTapped()
    {
        if (mainButton != null && mainButton.onClick != null)
        {
            mainButton.onClick.Invoke();
        }
    }

    /// <summary>
    /// Returns the mean of the four world corners as the card's centre. The out value is the
    /// horizontal world span divided by Screen.width. For example, corners at x 100 and x 300 on a
    /// 1000-pixel-wide screen give 0.2.
    /// </summary>
    public Vector3 GetSlotPosition(out float widthOfRectangle)
    {
        Vector3[] corners = new Vector3[4];
        // The RectTransform is fetched lazily and cached on first use.
        if (rectTransform == null)
        {         
            rectTransform = this.GetComponent<RectTransform>();
        }

        rectTransform.GetWorldCorners(corners);
        
        Vector3 avgCorner = Vector3.zero;

        float minX = float.MaxValue;
        float maxX = float.MinValue;

        for (int i = 0; i < corners.Length; i++)
        {
            avgCorner += corners[i];
            if( corners[i].x < minX)
            {
                minX = corners[i].x;
            }

            if (corners[i].x > maxX)
            {
                maxX = corners[i].x;
            }
        }
        widthOfRectangle = (maxX - minX) / Screen.width;

        return avgCorner / corners.Length;
    }
}
