/*
 * Drives the loading screen shown before a race and hands control to gameplay once loading ends.
 * Update polls every frame until GameDataManager has a selected competition, then calls Build once
 * and starts the in-game music. Build either spawns a multiplayer loader prefab and hides this
 * screen, or fills in stage details such as cover, logo, objectives, weather, cities and summed
 * sprint and mountain points. After that, Update feeds GameplayController's starting progress into
 * UpdateLoader. When progress reaches 1, UpdateLoader enables the start button, and during a
 * mandatory tutorial it calls RedirectToGame itself, which fades the screen out, unpauses and
 * starts the game.
 */
using UnityEngine;
using System.Collections.Generic;
using Selrolor.TdF;
using DG.Tweening;
using TMPro;
using TdF.ResourcesManagement.Loading;
using TdF.Localization;
using Selrolor.Playlive.Request;
using UnityEngine.UI;
using TdF.Player;

public class GameLoaderScreen : AbstractScreen 
{
	public GameObject WeeklyEventLoaderPrefab;
    public GameObject HeadToHeadLoaderPrefab;
    public TextMeshProUGUI LabelTitle;
    [SerializeField] private TextMeshProUGUI stageNumberLabel;
    [SerializeField] private TextMeshProUGUI weatherLabel;
    [SerializeField] private Image weatherImage;
    [SerializeField] private Sprite weatherSunIcon, weatherFogIcon, weatherRainIcon, weatherSnowIcon;
	public TextMeshProUGUI LabelStartCity;
	public TextMeshProUGUI LabelArrivalCity;
	public TextMeshProUGUI LabelSprintPoints;
	public TextMeshProUGUI LabelMouintainPoints;
	public TextMeshProUGUI LabelLoader;

	public CompetitionThumbView CompetitionThumb;
	public SingleObjectiveController CompetitionObjective;
	public SingleObjectiveController StageObjective;
	public Image ImageStageLogo;
	public Image ImageStageCover;
	public RectTransform LoadBar;
	public Button StartButton;
	public CanvasGroup CanvasGroup;
	public Image ImageMountainPoints;
	public Color MountainPointsColor;

	/// <summary>
	/// Set by Build and checked there and in Update, so the screen is built only once even though
	/// Update keeps polling.
	/// </summary>
	private bool initialized = false;
	/// <summary>
	/// Set by UpdateLoader once progress reaches 1; after that Update stops overwriting
	/// LabelLoader, so the start text stays on screen.
	/// </summary>
	private bool loadingFinished;

	[SerializeField] private GameObject genericLoadingParent;

	private void Update()
	{
		// Build reads the selected competition straight away, so it waits until the data manager,
		// career data and selection all exist.
		if (!initialized && Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.CareerStateData != null
			&& Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition() != null)
		{
			Build();
			Singleton<SoundManager>.Instance.PlayMusic("INGAME_MUSIC", true);
		}

		if (initialized)
		{	
			// The bar follows the raw progress each frame, and the later check forces it to full
			// when everything is loaded, even if the reported progress is lower.
			UpdateLoader(GameplayController.Instance.GetStartingProgress());

			if (!loadingFinished)
			{
				// The text shows which phase is running: asset bundles first, then the general
				// loading text once scene preparation has begun.
				LabelLoader.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(GameplayController.Instance.ScenePreparationStarted ? "ID_LOADING" : "ID_LOADING_STEP_ASSET_BUNDLES");
			}

			if (GameplayController.Instance.IsEverythingLoaded())
			{
				UpdateLoader(1);
			}
		}
	}


	private void OnDestroy()
	{
		this.ImageStageCover = null;
		this.ImageStageLogo = null;
	}

	/// <summary>
	/// Returns early when already built. In the multiplayer-started branch this screen only spawns
	/// the matching loader prefab and deactivates itself. Otherwise it fills the stage view from
	/// the selected competition, or from the competition with id 1001 in the tutorial.
	/// </summary>
	public override void Build()
	{
		if (initialized)
		{
			return;
		}
		LabelLoader.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
		initialized = true;

		Singleton<SoundManager>.Instance.LoadSounds("Gameplay");
		base.Build();
	    if (Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted)
	    {
            if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
            {
                var gameObj = Instantiate(HeadToHeadLoaderPrefab);
                gameObj.transform.localScale = Vector3.one;
            }
            else
            {
                var gameObj = Instantiate(WeeklyEventLoaderPrefab);
                gameObj.transform.localScale = Vector3.one;
            }

	        gameObject.SetActive(false);
        }
        else
        {
            // The start button stays disabled and the bar empty until UpdateLoader sees progress
            // of at least 1.
            StartButton.enabled = false;
            LoadBar.localScale = new Vector3(0, 1, 1);
            bool isMultiplay = GameplayController.Instance.IsMultiplayer;

            CompetitionStateData competitionData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

            if (GameplayController.Instance.IsTutorial)
            {
                competitionData = Singleton<GameDataManager>.Instance.CareerStateData.CompetitionStateDataList.Find(c => c.StaticData.CompetitionId == 1001);
            }

            // CurrentEtapeNumber counts from 1, so stage 3 reads EtapesDataList[2]; the tutorial
            // always uses the first stage.
            EtapeData etapeData = GameplayController.Instance.IsTutorial ? competitionData.EtapesDataList[0] : competitionData.EtapesDataList[competitionData.CurrentEtapeNumber - 1];

            if (isMultiplay)
            {
                etapeData = GameplayController.Instance.GetCorrectEtapeData();
            }

            string imgLogo = competitionData.StaticData.LogoImageName;
            string imgLogoBundle = competitionData.StaticData.LogoImageAssetBundle;
            string imgBundle = competitionData.StaticData.ImageBundleName;

            string imgGfx = competitionData.StaticData.ImageName;
            // With no cover image configured, the stage subtype picks a generic mountain or flat
            // picture.
            if (string.IsNullOrEmpty(imgGfx))
            {
                imgGfx = etapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN ? "img_mountain" : "img_flat";
            }

            // Multiplayer ignores the competition's art and uses the default flat cover with no
            // logo.
            if (isMultiplay)
            {
                imgLogo = null;
                imgLogoBundle = null;
                imgBundle = "maps-default-gfx";
                imgGfx = "img_flat";
            }
            ImageStageLogo.gameObject.SetActive(true);
            
            if (imgLogo != null && imgLogo != string.Empty)
            {
                SpriteLoader.LoadSprite(this.ImageStageLogo, imgLogoBundle, imgLogo);
            }
            else
            {
                this.ImageStageLogo.gameObject.SetActive(false);
            }
            SpriteLoader.LoadSprite(this.ImageStageCover, imgBundle, imgGfx);

            ImageMountainPoints.color = MountainPointsColor;

            CompetitionObjective.gameObject.SetActive(false);
            StageObjective.gameObject.SetActive(false);
            if (!isMultiplay)
            {
                List<CompetitionObjectivesSingleData> objectives = competitionData.Objectives.GetCurrentObjectives();

                // Only the first current competition objective is drawn, even when the list holds
                // more.
                if (objectives != null && objectives.Count > 0)
                {
                    CompetitionObjective.gameObject.SetActive(true);
                    CompetitionObjective.drawObjective(objectives[0], competitionData.StaticData.Type);
                }

                EtapeObjectivesData stageObjectives = competitionData.GetCurrentStageObjective();

                if (stageObjectives != null)
                {
                    StageObjective.gameObject.SetActive(true);
                    StageObjective.drawStageObjective(etapeData.StaticData.ObjectivesStaticData, stageObjectives, competitionData.StaticData.Type, false);
                }
            }

            LabelTitle.text = competitionData.StaticData.Name;
            // The stage number comes from the stage's position in the list plus one, so index 2
            // shows the localized stage word followed by 3.
            stageNumberLabel.text = $"{Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_ETAPE_DETAILS_STAGE")} {(competitionData.EtapesDataList.IndexOf(etapeData)+1)}"; ;
            WeatherType weatherType;
            // Stages without a weather config are shown as sunny. A weather value not matched by
            // the switch below leaves the icon unchanged.
            if (etapeData.StaticData.WeatherConfigReference != null)
            {
                weatherType = etapeData.StaticData.WeatherConfigReference.WeatherType;
            }
            else
            {
                weatherType = WeatherType.SUN;
            }

            weatherLabel.text = Singleton<Selrolor.TdF.ServiceLocator>.Instance.Weather.GetWeatherName(weatherType);

            switch (weatherType)
            {
                case WeatherType.SUN:
                    this.weatherImage.sprite = this.weatherSunIcon;
                    break;
                case WeatherType.FOG:
                    this.weatherImage.sprite = this.weatherFogIcon;
                    break;
                case WeatherType.RAIN:
                    this.weatherImage.sprite = this.weatherRainIcon;
                    break;
                case WeatherType.SNOW:
                    this.weatherImage.sprite = this.weatherSnowIcon;
                    break;
            }

            LabelStartCity.text = etapeData.StaticData.StartCity;
            LabelArrivalCity.text = etapeData.StaticData.EndCity;
            if (isMultiplay)
            {
                LabelStartCity.gameObject.SetActive(false);
                LabelArrivalCity.gameObject.SetActive(false);
            }

            // Calculate sprint and mountain points
            int gateSprintPointsSum = 0;
            int gateMountainPointsSum = 0;
            int type = competitionData.StaticData.TypeRawValue;
            if (isMultiplay)
            {
                type = 0;
            }
            float lastGateTilePosition = etapeData.StaticData.LastGateStaticData.TilePosition;

            // Sums points over every gate except the finish line; the competition type is forced
            // to 0 in multiplayer and -1 is passed for every gate.
            for (int j = 0; j < etapeData.StaticData.EtapeGatesStaticData.Length; j++)
            {
                EtapeGateStaticData gateStaticData = etapeData.StaticData.EtapeGatesStaticData[j];

                if (gateStaticData.Type != EtapeGateType.GATE_TYPE_FINISH_LINE)
                {
                    gateMountainPointsSum += StatisticsHelper.MountainPointForGate(etapeData.StaticData, gateStaticData, -1, type);
                    gateSprintPointsSum += StatisticsHelper.SprintPointForGate(etapeData.StaticData, gateStaticData, -1, type);
                }
            }

            LabelSprintPoints.text = gateSprintPointsSum.ToString();
            LabelMouintainPoints.text = gateMountainPointsSum.ToString();
            CompetitionThumb.SetNumberOfEtapes(etapeData.StaticData.SubType, -1);
            if (isMultiplay)
            {
                LabelSprintPoints.gameObject.SetActive(false);
                LabelMouintainPoints.gameObject.SetActive(false);
                CompetitionThumb.gameObject.SetActive(false);
            }
        }

		// Runs after either branch, so the generic loading view shows during a mandatory tutorial
		// in both single and multiplayer.
		if (TutorialController.IsMandatoryTutorialInProgress())
		{
			genericLoadingParent.SetActive(true);
		}
	}

	private List<CompetitionObjectivesSingleData> getTutorialObjectives()
	{
		List<CompetitionObjectivesSingleData> result = new List<CompetitionObjectivesSingleData>();
		CompetitionObjectivesSingleData tutorialObjective1 = new CompetitionObjectivesSingleData();
		tutorialObjective1.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_1;
		tutorialObjective1.CurrentValue = 0;
		tutorialObjective1.TargetValue = 1;
		CompetitionObjectivesSingleData tutorialObjective2 = new CompetitionObjectivesSingleData();
		tutorialObjective2.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_2;
		tutorialObjective2.CurrentValue = 0;
		tutorialObjective2.TargetValue = 1;
		CompetitionObjectivesSingleData tutorialObjective3 = new CompetitionObjectivesSingleData();
		tutorialObjective3.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_3;
		tutorialObjective3.CurrentValue = 0;
		tutorialObjective3.TargetValue = 1;

		result.Add(tutorialObjective1);
		result.Add(tutorialObjective2);
		result.Add(tutorialObjective3);
		return result;
	}

	/// <summary>
	/// percent is used directly as the bar's X scale, so 0.4 shows a bar at 40 percent width. At 1
	/// or more it switches to the start state. In a mandatory tutorial it also calls
	/// RedirectToGame.
	/// </summary>
	public void UpdateLoader(float percent)
	{
		LoadBar.localScale = new Vector3(percent, 1, 1);
		if (percent >= 1.0f)
		{
			StartButton.enabled = true;
			LabelLoader.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_START");
			loadingFinished = true;

			if (TutorialController.IsMandatoryTutorialInProgress())
			{
				RedirectToGame();
			}
		}
	}

	public void RedirectToGame()
	{
		// SetUpdate(true) runs the fade on unscaled time, so it still finishes while the game is
		// paused; the screen deactivates only after the fade completes.
		CanvasGroup.DOFade(0f, 0.5f).OnComplete(() => gameObject.SetActive(false)).SetUpdate(true);

		if (!TutorialController.IsMandatoryTutorialInProgress())
		{
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
		}
		GameplayUI.Instance.ShowGameplayUI(true);

		// In a mandatory tutorial only the pause overlay is hidden; otherwise the gameplay
		// controller is unpaused.
		if (TutorialController.IsMandatoryTutorialInProgress())
		{
			GameplayUI.Instance.OverlayUI.HandlePauseUI(false);
		}
		else
		{
			GameplayController.Instance.Pause(false);
		}

		

		// Checking Started keeps a repeated call from restarting a game already running.
		if (!GameplayController.Instance.Started)
		{
			GameplayController.Instance.StartGame();
		}
	}
}
