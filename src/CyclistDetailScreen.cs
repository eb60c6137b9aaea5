/*
 * Fills a cyclist detail screen from one cyclist's data and statistics, then switches between
 * three detail panels: main, bike and skills. Setup is the entry point: it stores the cyclist,
 * builds or reuses one card view, writes the labels, and rebuilds the statistics table before
 * showing the requested panel. SetCorrectDetails is the single switch for panel visibility, the
 * header text and the card's bike mode; the button handlers and OnEnable all go through it. The
 * sell flow asks for confirmation and checks again whether selling is blocked before it calls the
 * sell service.
 */
using GameAnalyticsSDK;
using Selrolor.TdF;
using System;
using System.Collections.Generic;
using TdF.Localization;
using TdF.ResourcesManagement;
using TdF.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;
public class CyclistDetailScreen : AbstractScreen
{
    [SerializeField]

    private Image flag;

    [SerializeField]
    private TMPro.TextMeshProUGUI cyclistNameTitleLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI detailsTypeLabel;
    [SerializeField]
    private GameObject detailsTypeBackButton;

    [SerializeField]
    private Transform cyclistCardParent;
    [SerializeField]
    private GameObject cyclistCardPrefab;

    [SerializeField]
    private GameObject mainDetailsParent;
    [SerializeField]
    private Image rarityLeft;
    [SerializeField]
    private Image rarityRight;
    [SerializeField]
    private TMPro.TextMeshProUGUI rarityLabel;
    [SerializeField]
    private Image specialityIcon;
    [SerializeField]
    private TMPro.TextMeshProUGUI specialityLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI levelLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI bikeMainLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI riderSkillValue;
    [SerializeField]
    private TMPro.TextMeshProUGUI ageLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI weightLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI heightLabel;

    [SerializeField]
    private GameObject bikeDetailsParent;
    [SerializeField]
    private List<TMPro.TextMeshProUGUI> bikeParamsLabels;
    [SerializeField]
    private List<TMPro.TextMeshProUGUI> bikeParamsValues;
    [SerializeField]
    private List<Image> bikePartsIcons;
    [SerializeField]
    private List<TMPro.TextMeshProUGUI> bikePartsLabels;
    [SerializeField]
    private List<TMPro.TextMeshProUGUI> bikePartsValues;

    [SerializeField]
    private GameObject skillsDetailsParent;
    [SerializeField]
    private List<TMPro.TextMeshProUGUI> skillLabels;
    [SerializeField]
    private List<TMPro.TextMeshProUGUI> skillValues;

    [SerializeField]
    private TMPro.TextMeshProUGUI victoriesLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI podiumsLabel;
    [SerializeField]
    private TMPro.TextMeshProUGUI statisticsNoDataLabel;
    [SerializeField]
    private RectTransform table;
    [SerializeField]
    private GameObject competitionsStatsPrefab;

    /// <summary>
    /// Only declared in this class and not read by any method shown here.
    /// </summary>
    private bool notUpdatedScrollViewTextsWorkaroundFlag;
    [SerializeField]
    private List<Material> rarityMaterials;

    private CyclistCardView cardViewInstance;
    private CyclistData cyclistData;
    /// <summary>
    /// Holds every row added to the statistics table, including the transparent filler rows, so
    /// that the next Setup can destroy all of them.
    /// </summary>
    private List<CyclistDetailsStatistisTableCell> cells = new List<CyclistDetailsStatistisTableCell>();

    /// <summary>
    /// Flips on each enable, so the card nudges alternate direction and cancel out over every pair
    /// of enables.
    /// </summary>
    private bool dissapearingLabelsFixFlag;

    public enum DetailContent
    {
        Main,
        Bike,
        Skills
    }

    /// <summary>
    /// Panel chosen by the last Setup, restored on every enable. It defaults to Main until Setup
    /// runs.
    /// </summary>
    private CyclistDetailScreen.DetailContent originalDetailContent;

    private void OnEnable()
    {
        // Resets to the panel chosen in Setup, so a bike or skills panel the user opened is
        // dropped when the screen is shown again.
        SetCorrectDetails((int)this.originalDetailContent);
        if (cardViewInstance != null)
        {
            // Moves the card by (1,1,1) or (-1,-1,-1) in turn, so its position changes on each
            // enable but never drifts more than one unit from where it started.
            cardViewInstance.transform.position +=  dissapearingLabelsFixFlag ? Vector3.one : Vector3.one * -1;
            dissapearingLabelsFixFlag = !dissapearingLabelsFixFlag;
        }

        GameAnalytics.NewDesignEvent("Selling:EnteredDetailsScreen");
    }

    public override AbstractScreen CustomPrevScreen()
    {
        // Returns to team management on page 2 when the screen was opened for the bike, and on
        // page 1 for any other content.
        TeamManagmentScreen.CURRENT_PAGE = ((originalDetailContent == CyclistDetailScreen.DetailContent.Bike) ? 2 : 1);
        return (ScreenManager.Instance as TDFScreenManager).TeamManagment;
    }

    public void Setup(CyclistData _cyclistData, CyclistStatisticData statisticData , CyclistDetailScreen.DetailContent detailContent = CyclistDetailScreen.DetailContent.Main)
    {
        // Must be set before SetupCyclistCard and before any skills panel is shown, because both
        // read this field.
        cyclistData = _cyclistData;

        CyclistStaticData cyclistStaticData = cyclistData.StaticData;

        originalDetailContent = detailContent;

        cyclistNameTitleLabel.text = cyclistStaticData.Name;

        SpriteLoader.LoadSprite(flag, "flagssmall-gfx", cyclistStaticData.Nationality, false, false);

        SetupCyclistCard();

        // The localization key is "ID_" plus the upper-cased enum member name, so a member named X
        // looks up "ID_X".
        rarityLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_" + cyclistStaticData.LeagueLevel.ToString().ToUpper());
        rarityLeft.color = Color.white;
        rarityRight.color = Color.white;
        // League levels map one-based onto the material list: level value 1 uses
        // rarityMaterials[0]. The value must lie between 1 and the list count, or the indexer
        // throws.
        rarityLeft.material = rarityRight.material = rarityMaterials[((int)cyclistStaticData.LeagueLevel) - 1];
        specialityLabel.text = Helpers.GetSpecialityName(cyclistStaticData.Type);
        Helpers.SetSpecialityImage(cyclistStaticData.Type, this.specialityIcon);

        TrainingBenefits currentCurrentBenefitsForCyclist = TrainingManager.Instance.GetCurrentBenefitsForCyclist(cyclistStaticData.CyclistId);
        float bonusLevel = (currentCurrentBenefitsForCyclist.FlatBenefit + currentCurrentBenefitsForCyclist.MountainBenefit) / 2f;
        // Shown as current card level over the league's training cap, for example "3/10".
        levelLabel.text = (currentCurrentBenefitsForCyclist.CardLevel).ToString() + "/" + TrainingManager.Instance.MaxLevelOfTrainingForLeague(cyclistStaticData.LeagueLevel).ToString();
        this.bikeMainLabel.text = (cyclistData.BikeData.GetOverallUpgradesLevel()).ToString() + "/" + Selrolor.TdF.BikeManager.Instance.BikeMaxLevel();
        this.riderSkillValue.text = this.cyclistData.GetOverallValueAsInt().ToString("0");
        this.ageLabel.text = cyclistStaticData.Age.ToString("0");
        this.weightLabel.text = cyclistStaticData.Weight.ToString("0");
        this.heightLabel.text = cyclistStaticData.Height.ToString("0");
        // The whole block is skipped unless at least four labels and four values are wired, which
        // leaves the prefab's own text in place.
        if (this.bikeParamsLabels != null && this.bikeParamsLabels.Count >= 4 && this.bikeParamsValues != null && this.bikeParamsValues.Count >= 4)
        {
            this.bikeParamsLabels[0].text = LocalizationManager.Instance.GetLocalizedString("ID_BKE_FLAT");
            this.bikeParamsLabels[1].text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_MOUNTAIN");
            this.bikeParamsLabels[2].text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_FINISHING");
            this.bikeParamsLabels[3].text = LocalizationManager.Instance.GetLocalizedString("ID_BIKE_AERODYNAMICS");
            // Whole effect, then the mechanic bonus in a tinted tag. A bonus under 10 keeps one
            // decimal and 10 or more keeps none: an effect of 42.4 with a bonus of 3.14 reads "42
            // +3.1", and a bonus of 12.6 reads "+13".
            this.bikeParamsValues[0].text = (this.cyclistData.BikeData.FlatEffect).ToString("0") + " <color=#A4C7C5FF>+" + (cyclistData.BikeData.FlatEffectMechanic).ToString(this.cyclistData.BikeData.FlatEffectMechanic < 10f ? "0.0" : "0.") + "</color>";
            this.bikeParamsValues[1].text = (this.cyclistData.BikeData.MountainEffect).ToString("0") + " <color=#A4C7C5FF>+" + (this.cyclistData.BikeData.MountainEffectMechanic).ToString(this.cyclistData.BikeData.MountainEffectMechanic < 10f ? "0.0" : "0.") + "</color>";
            this.bikeParamsValues[2].text = (cyclistData.BikeData.FinishingEffect).ToString("0") + " <color=#A4C7C5FF>+" + (this.cyclistData.BikeData.FinishingEffectMechanic).ToString(this.cyclistData.BikeData.FinishingEffectMechanic < 10f ? "0.0" : "0.") + "</color>";
            this.bikeParamsValues[3].text = (this.cyclistData.BikeData.AerodynamicsEffect).ToString("0") + " <color=#A4C7C5FF>+" + (this.cyclistData.BikeData.AerodynamicsEffectMechanic).ToString(this.cyclistData.BikeData.AerodynamicsEffectMechanic < 10f ? "0.0" : "0.") + "</color>";
        }
        if (this.bikePartsIcons != null && this.bikePartsIcons.Count >= 5 && this.bikePartsLabels != null && this.bikePartsLabels.Count >= 5 && this.bikePartsValues != null && this.bikePartsValues.Count >= 5)
        {
            // Part levels are one-based. They are used below as list indices minus one, so a level
            // of 0 would make the indexer throw.
            int currentLevel = cyclistData.BikeData.GetCurrentLevel(BikePartType.FRAME);
            int currentLevel2 = cyclistData.BikeData.GetCurrentLevel(BikePartType.HANDLEBAR);
            int currentLevel3 = cyclistData.BikeData.GetCurrentLevel(BikePartType.PEDAL);
            int currentLevel4 = cyclistData.BikeData.GetCurrentLevel(BikePartType.SHIFTER);
            int currentLevel5 = cyclistData.BikeData.GetCurrentLevel(BikePartType.WHEEL);
            string text = " " + LocalizationManager.Instance.GetLocalizedString("ID_LEVEL");
            this.bikePartsLabels[0].text = LocalizationManager.Instance.GetLocalizedString("FRAME") + text;
            this.bikePartsLabels[1].text = LocalizationManager.Instance.GetLocalizedString("HANDLEBAR") + text;
            this.bikePartsLabels[2].text = LocalizationManager.Instance.GetLocalizedString("PEDAL") + text;
            this.bikePartsLabels[3].text = LocalizationManager.Instance.GetLocalizedString("SHIFTER") + text;
            this.bikePartsLabels[4].text = LocalizationManager.Instance.GetLocalizedString("WHEEL") + text;
            this.bikePartsValues[0].text = currentLevel.ToString();
            this.bikePartsValues[1].text = currentLevel2.ToString();
            this.bikePartsValues[2].text = currentLevel3.ToString();
            this.bikePartsValues[3].text = currentLevel4.ToString();
            this.bikePartsValues[4].text = currentLevel5.ToString();
            BikePartItem bikePartItem = ItemDatabase.Instance.GetBikePartList(BikePartType.FRAME)[currentLevel - 1];
            BikePartItem bikePartItem2 = ItemDatabase.Instance.GetBikePartList(BikePartType.HANDLEBAR)[currentLevel2 - 1];
            BikePartItem bikePartItem3 = ItemDatabase.Instance.GetBikePartList(BikePartType.PEDAL)[currentLevel3 - 1];
            BikePartItem bikePartItem4 = ItemDatabase.Instance.GetBikePartList(BikePartType.SHIFTER)[currentLevel4 - 1];
            BikePartItem bikePartItem5 = ItemDatabase.Instance.GetBikePartList(BikePartType.WHEEL)[currentLevel5 - 1];
            SpriteLoader.LoadSprite(this.bikePartsIcons[0], bikePartItem.BundleName, bikePartItem.ImageName, false, false);
            SpriteLoader.LoadSprite(this.bikePartsIcons[1], bikePartItem2.BundleName, bikePartItem2.ImageName, false, false);
            SpriteLoader.LoadSprite(this.bikePartsIcons[2], bikePartItem3.BundleName, bikePartItem3.ImageName, false, false);
            SpriteLoader.LoadSprite(this.bikePartsIcons[3], bikePartItem4.BundleName, bikePartItem4.ImageName, false, false);
            SpriteLoader.LoadSprite(this.bikePartsIcons[4], bikePartItem5.BundleName, bikePartItem5.ImageName, false, false);
        }

        // The "{1}" placeholder receives the count. Without statistics, both counts show 0.
        victoriesLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_VICTORIES").Replace("{1}", statisticData != null ? statisticData.VictoriesCount.ToString() : "0");
        podiumsLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_PODIUMS").Replace("{1}", statisticData != null ? statisticData.PodiumsCount.ToString() : "0");
        // Setup can run many times on the same screen, so the rows from the previous cyclist,
        // fillers included, are destroyed at once rather than at the end of the frame.
        for (int i = 0; i < this.cells.Count; i++)
        {
            UnityEngine.Object.DestroyImmediate(this.cells[i].gameObject);
        }
        this.cells.Clear();
        bool isStatisticData = false;
        // With no participation data, no rows are built at all and only the no-data label shows.
        if (statisticData != null && statisticData.CompetitionsParticipationCounts != null && statisticData.CompetitionsParticipationCounts.Count > 0)
        {
            // Default size for the filler rows. It is replaced by the size of the last
            // instantiated row that has a RectTransform.
            Vector2 cellSize = new Vector2(100f, 200f);
            int j = 0;
            foreach (KeyValuePair<int, int> keyValuePair in statisticData.CompetitionsParticipationCounts)
            {
                int key = keyValuePair.Key;
                int value = keyValuePair.Value;
                CompetitionStaticData competitionStaticData = GameDataManager.Instance.CareerStateData.FindCompetitionStaticData(key);
                // Competitions that can't be found are skipped without advancing j, so the
                // alternating row colours stay continuous.
                if (competitionStaticData != null)
                {
                    // -1 marks "no best rank recorded"; the cell then shows "-".
                    int bestRank = -1;
                    if (statisticData.BestCompetitionsRanks != null && statisticData.BestCompetitionsRanks.ContainsKey (key))
                    {
                        bestRank = statisticData.BestCompetitionsRanks[key];
                    }				
                        
                    GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.competitionsStatsPrefab);
                    gameObject.transform.SetParent(this.table);
                    gameObject.transform.localPosition = Vector3.zero;
                    gameObject.transform.localScale = Vector3.one;
                    RectTransform component = gameObject.GetComponent<RectTransform>();
                    cellSize = ((component != null) ?  component.sizeDelta : cellSize);
                    CyclistDetailsStatistisTableCell component2 = gameObject.GetComponent<CyclistDetailsStatistisTableCell>();
                    // j % 2 alternates the row colour: rows 0, 2 and 4 get false, rows 1 and 3 get
                    // true.
                    component2.Setup(j % 2 == 1, bestRank, value, competitionStaticData);
                    this.cells.Add(component2);
                    isStatisticData = true;
                    j++;
                }
            }
            // Pads the table to six rows with invisible rows sized like real ones. For example, 2
            // real rows get 4 fillers, and 6 or more get none. If every competition was skipped,
            // six fillers are added and the no-data label still shows.
            for (int k = j; k < 6; k++)
            {
                // The fillers get a cell component but no Setup call. They are tracked in cells
                // only so that they are destroyed with the real rows.
                GameObject gameObject2 = new GameObject();
                gameObject2.transform.SetParent(this.table);
                gameObject2.transform.localPosition = Vector3.zero;
                gameObject2.transform.localScale = Vector3.one;
                CyclistDetailsStatistisTableCell item = gameObject2.AddComponent<CyclistDetailsStatistisTableCell>();
                this.cells.Add(item);
                Image image = gameObject2.AddComponent<Image>();
                image.color = new Color(0f, 0f, 0f, 0f);
                RectTransform component3 = gameObject2.GetComponent<RectTransform>();
                if (component3 != null)
                {
                    component3.sizeDelta = cellSize;
                }
            }
        }
        this.table.transform.localPosition = new Vector3(0f, -5000f, 0f);

        // The cyclist's name replaces "{1}" after two line breaks. The label is visible only when
        // no real row was built.
        statisticsNoDataLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_STATISTICS_NO_DATA_YET").Replace("{1}", "\n\n" + cyclistStaticData.Name);
        statisticsNoDataLabel.gameObject.SetActive(!isStatisticData); 

        // Runs last, so the card already rebuilt above is switched into the right mode for the
        // requested panel.
        this.SetCorrectDetails((int)detailContent);
    }

    /// <summary>
    /// Creates the card only once and reuses it afterwards. It is made non-interactive and its
    /// button listeners are cleared, so tapping it does nothing. The card is rebuilt from
    /// cyclistData on every call.
    /// </summary>
    public void SetupCyclistCard()
    {
        if (this.cardViewInstance == null)
        {
            this.cardViewInstance = UnityEngine.Object.Instantiate<GameObject>(this.cyclistCardPrefab, this.cyclistCardParent).GetComponent<CyclistCardView>();
            this.cardViewInstance.isNoActionPossible = true;
            this.cardViewInstance.transform.SetParent(this.cyclistCardParent);
            Helpers.ResetAnchorsPositionAndSize(this.cardViewInstance.GetComponent<RectTransform>());
            cardViewInstance.actionButton.onClick.RemoveAllListeners();            
        }
        this.cardViewInstance.buildCard(this.cyclistData, true);
    }

    /// <summary>
    /// Returns to the main panel and plays the menu sound; the bike and skills handlers below do
    /// the same for their panels.
    /// </summary>
    public void ClickedElsewhere()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
        this.SetCorrectDetails(0);
    }

    public void BikeMoreDetailsClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
        this.SetCorrectDetails(1);
    }

    public void SkillsMoreDetailsClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
        this.SetCorrectDetails(2);
    }

    /// <summary>
    /// 0 is main, 1 is bike and 2 is skills. Any other value hides all three panels but still shows
    /// the main header with no back button.
    /// </summary>
    private void SetCorrectDetails(int detailContent)
    {
        if (this.cardViewInstance != null)
        {
            // The card shows its bike state only while the bike panel is open.
            this.cardViewInstance.IsForBike = (detailContent == 1);
            this.cardViewInstance.updateState();
        }
        this.mainDetailsParent.SetActive(detailContent == 0);
        this.bikeDetailsParent.SetActive(detailContent == 1);
        this.skillsDetailsParent.SetActive(detailContent == 2);
        switch (detailContent)
        {
            case 0:
            default:
                {
                    this.detailsTypeLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_DETAILS_MAIN_DETAILS");
                    this.detailsTypeBackButton.SetActive(false);
                    break;
                }
            case 1:
                {
                    this.detailsTypeLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_DETAILS_BIKE_DETAILS");
                    this.detailsTypeBackButton.SetActive(true);
                    break;
                }
            case 2:
                {
                    this.detailsTypeLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_DETAILS_FLAT_DETAILS");
                    // Skill values are computed each time this panel opens, from the current
                    // cyclistData.
                    this.SetupSkillsDetails();
                    this.detailsTypeBackButton.SetActive(true);
                    break;
                }
        }
    }

    /// <summary>
    /// Writes the five skill rows when at least five labels and five values are wired; otherwise it
    /// leaves them untouched.
    /// </summary>
    private void SetupSkillsDetails()
    {
        if (this.skillLabels != null && this.skillLabels.Count >= 5 && this.skillValues != null && this.skillValues.Count >= 5)
        {
            this.skillLabels[0].text = LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_PARAMETER_SPRINTING");
            this.skillLabels[1].text = LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_PARAMETER_FLAT");
            this.skillLabels[2].text = LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_PARAMETER_CLIMBING");
            this.skillLabels[3].text = LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_PARAMETER_RIDE_SPEED");
            this.skillLabels[4].text = LocalizationManager.Instance.GetLocalizedString("ID_TRAINING_PARAMETER_MAX_SPEED");
            TrainingBenefits trainingData = this.cyclistData.TrainingData;
            // The average of the flat and mountain benefits is added to every skill and rounded
            // up. For example, benefits of 4 and 3 give 3.5, and a base of 70.2 becomes 73.7,
            // which is shown as 74.
            float averageTrainingBenefit = (trainingData.FlatBenefit + trainingData.MountainBenefit) / 2f;
            this.skillValues[0].text = Mathf.CeilToInt(Helpers.GetCyclistSkillStaticData(cyclistData, SkillSetSubType.SPRINTING) + averageTrainingBenefit).ToString("0");
            this.skillValues[1].text = Mathf.CeilToInt(Helpers.GetCyclistSkillStaticData(cyclistData, SkillSetSubType.FLAT) + averageTrainingBenefit).ToString("0");
            this.skillValues[2].text = Mathf.CeilToInt(Helpers.GetCyclistSkillStaticData(cyclistData, SkillSetSubType.CLIMBING) + averageTrainingBenefit).ToString("0");
            this.skillValues[3].text = Mathf.CeilToInt(Helpers.GetCyclistSkillStaticData(cyclistData, SkillSetSubType.RIDE_SPEED) + averageTrainingBenefit).ToString("0");
            this.skillValues[4].text = Mathf.CeilToInt(Helpers.GetCyclistSkillStaticData(cyclistData, SkillSetSubType.MAX_SPEED) + averageTrainingBenefit).ToString("0");
        }
    }

    /// <summary>
    /// Sends an analytics event, fetches the sale reward for the popup, and does everything else
    /// only after the user confirms; cancelling runs an empty delegate.
    /// </summary>
    public void SellCyclistTapped()
    {
        GameAnalytics.NewDesignEvent("Selling:SellTapped");
        int cyclistId = cyclistData.StaticData.CyclistId;
        SellingCyclistReward sellRiderValues = Singleton<PlayliveManager>.Instance.GetSellingCyclistReward(cyclistId);
        ScreenManager.Instance.SellRiderConfirmationPopup.Setup(cyclistId, sellRiderValues, delegate ()
        {
            GameAnalytics.NewDesignEvent("Selling:SellConfirmed");

            // The blockers are checked at confirmation time, so the cyclist's state at that moment
            // decides the outcome.
            SellingCyclistsBlockers canSellCyclist = Singleton<PlayliveManager>.Instance.CanSellCyclist(cyclistId);
            if (canSellCyclist == SellingCyclistsBlockers.NONE)
            {
                Singleton<PlayliveManager>.Instance.SellCyclist(cyclistId,
                    delegate ()
                    {
                        // On a successful sale the screen leaves for team management, since this
                        // cyclist no longer exists to show.
                        ScreenManager.Instance.Change((ScreenManager.Instance as TDFScreenManager).TeamManagment);
                    }, delegate (Exception ex)
                    {
                        // On failure the screen stays, the error is logged, and the message is
                        // passed to the manager's server-error handler when one is registered.
                        UnityEngine.Debug.LogError("CyclistDetailsScreen::SellCyclistTapped - error: " + (ex != null ? ex.ToString() : "NULL"));
                        if (Singleton<PlayliveManager>.Instance.OnServerErrorException != null)
                        {
                            Singleton<PlayliveManager>.Instance.OnServerErrorException((ex != null ? ex.Message : null));
                        }
                    });
            }
            else
            {
                string reviewString = string.Empty;

                // Maps each blocker to the localization key for the text of the info modal.
                switch (canSellCyclist)
                {
                    case SellingCyclistsBlockers.USED_IN_CAREER:
                        reviewString = "ID_SELL_BLOCKED_BECAUSE_CAREER";
                        break;
                    case SellingCyclistsBlockers.ASSIGNED_TO_CLUB_EVENT:
                        reviewString = "ID_SELL_BLOCKED_BECAUSE_CLAN_EVENT";
                        break;
                    case SellingCyclistsBlockers.CURRENTLY_TRAINED:
                        reviewString = "ID_SELL_BLOCKED_BECAUSE_TRAINING";
                        break;
                    case SellingCyclistsBlockers.HIS_BIKE_CURRENTLY_UPGRADED:
                        reviewString = "ID_SELL_BLOCKED_BECAUSE_BIKE_UPGRADE";
                        break;
                    case SellingCyclistsBlockers.ASSIGNED_IN_TEAMSET:
                        reviewString = "ID_SELL_BLOCKED_BECAUSE_TEAMSET";
                        break;
                    case SellingCyclistsBlockers.LAST_OF_5_RIDERS:
                        reviewString = "ID_SELL_BLOCKED_BECAUSE_LAST_FIVE";
                        break;
                }

                ScreenManager.Instance.InfoModal.Setup(
                    LocalizationManager.Instance.GetLocalizedString("ID_SELL_BLOCKED_TITLE"),
                    LocalizationManager.Instance.GetLocalizedString(reviewString),
                    LocalizationManager.Instance.GetLocalizedString("ID_CLOSE"), null);

                // The event name ends with the blocker's enum name, so each reason is counted
                // separately.
                GameAnalytics.NewDesignEvent("Selling:SellBlocked:" + canSellCyclist.ToString());
            }
        },
        delegate ()
        {
        });
    }
}
