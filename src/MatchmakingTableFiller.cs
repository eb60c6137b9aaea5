/*
 * Builds the pre-race table of teams, then shows scene-loading progress until the race can start.
 * Update waits until the game data holds a non-empty opponents list. Build then clones the first
 * row once per opponent and fills that first row with the player's own team, so the first element
 * serves as both template and player row. After that, each frame copies the gameplay controller's
 * starting progress into the bar and label, and Start is enabled only once loading completes.
 * RedirectToGame hides the table and starts or resumes play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Selrolor.Playlive.Entities;
using TMPro;
using TdF.ResourcesManagement.Loading;

public class MatchmakingTableFiller : MonoBehaviour
{
    public ScrollRect matchMakingContainer;
    public List<MatchmakingElement> matchMakingElements;

    public TextMeshProUGUI LabelLoader;
    public Image LoadBar;
    public UnityEngine.UI.Button StartButton;

    [SerializeField]
    private bool isForHeadToHead;

    [SerializeField]
    private TutorialTextBox tutorialTextBox;

    /// <summary>
    /// Set by Build on its first run; it keeps the rows from being built twice.
    /// </summary>
    private bool initialized = false;
    /// <summary>
    /// Once true, Update stops writing the loading text, so the start label set by UpdateLoader
    /// stays.
    /// </summary>
    private bool loadingFinished = false;

    void Start()
    {
        // Start stays disabled until UpdateLoader sees full progress.
        this.StartButton.enabled = false;

        if (this.isForHeadToHead)
        {
            TutorialData tuto = GameDataManager.Instance.TutorialState.GetTutorialOfType(TutorialType.ONE_ON_ONE);
            // The tutorial box is shown only on the head-to-head variant, and only for an
            // unfinished one-on-one tutorial that wants this loading screen now; otherwise it is
            // hidden.
            if (tuto != null && !tuto.IsFinished() && tuto.IsNeededNowForScreen("gameplay_loading_one_on_one"))
            {
                this.tutorialTextBox.Setup(tuto);
            }
            else
            {
                this.tutorialTextBox.gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        // An empty list has no template row to clone, so nothing happens.
        if (this.matchMakingElements.Count > 0)
        {
            if (!this.initialized && Singleton<GameDataManager>.Instance != null && GameDataManager.Instance.MultiplayerStateData != null && GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents != null && GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count > 0)
            {
                this.Build();
            }

            if (initialized)
            {
                float progress = GameplayController.Instance.GetStartingProgress();
                UpdateLoader(progress);

                if (!this.loadingFinished)
                {
                    // The label shows the generic loading text once scene preparation has started,
                    // and the asset-bundle step text before that.
                    this.LabelLoader.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(GameplayController.Instance.ScenePreparationStarted ? "ID_LOADING" : "ID_LOADING_STEP_ASSET_BUNDLES");
                }

                if(GameplayController.Instance.IsEverythingLoaded())
                {
                    // A finished load forces the bar to full and enables Start, even if the
                    // reported progress is below 1.
                    UpdateLoader(1f);
                }
            }
        }
    }

    public void SetPlayerRatingData(string teamName, int rating, int bikeLvl)
    {
        if(this.matchMakingElements[0].typeName != null)
        {
			this.matchMakingElements[0].typeName.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_TYPE_PLAYER");
        }
		this.matchMakingElements[0].teamName.text = teamName;
		// A negative rating marks a missing selected team and shows "ERROR" instead.
		this.matchMakingElements[0].rating.text = rating >= 0 ? rating.ToString() : "ERROR";
		this.matchMakingElements[0].bikeLvl.text = bikeLvl.ToString();

        // The player's row takes its jersey and nationality from the player's profile data, not
        // from the arguments.
        SpriteLoader.LoadSprite(this.matchMakingElements[0].jersey, JERSEY_LOADER, GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString());
        SpriteLoader.LoadSprite(this.matchMakingElements[0].flag, FLAGSMALL_LOADER, GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamNationality);
    }

    public void AddRatingData(string teamName, int rating, int bikeLvl, int jerseyId, string nationality, bool isMainRival)
    {
        // Each opponent row is a copy of the first row; its scale is reset to 1 after reparenting
        // into the container.
        MatchmakingElement go = UnityEngine.Object.Instantiate(this.matchMakingElements[0].gameObject).GetComponent<MatchmakingElement>();
        go.transform.SetParent(this.matchMakingContainer.transform);
        go.transform.localScale = Vector3.one;

        // Parity uses the list size before this row is added. With only the template present
        // (count 1), the first copy gets translucent black; the second (count 2) gets transparent,
        // and so on.
        go.backgroundImage.color = this.matchMakingElements.Count % 2 == 0 ? MatchmakingElement.pairTeamBackground : MatchmakingElement.oddTeamBackground;

        if (isMainRival)
        {
            go.backgroundImage.color = MatchmakingElement.rivalTeamBackground;
        }

        if(go.typeName != null)
        {
			go.typeName.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString( isMainRival ? "ID_TYPE_RIVAL" : "ID_TYPE_OTHER_OPPONENT" );
        }
        go.teamName.text = teamName;
        go.rating.text = rating.ToString();
        go.bikeLvl.text = bikeLvl.ToString();

        // A jersey id of zero or less falls back to id 23.
        SpriteLoader.LoadSprite(go.jersey, JERSEY_LOADER, jerseyId > 0 ? jerseyId.ToString() : 23.ToString());
        // The flag is hidden for a null or empty nationality and loaded only otherwise.
        go.flag.gameObject.SetActive(nationality != null && nationality != string.Empty);
        if (nationality != null && nationality != string.Empty)
        {
            SpriteLoader.LoadSprite(go.flag, FLAGSMALL_LOADER, nationality);
        }

        this.matchMakingElements.Add(go);
    }

    void Build()
    {
        if(this.initialized)
        {
            return;
        }

        this.initialized = true;

        if (GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents != null && GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count > 0)
        {
            for (int i = 0; i < GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Count; i++)
            {
                TeamData td = GameDataManager.Instance.MultiplayerStateData.CurrentMultiplayerOpponents[i];

                // Without a head-to-head rival the name is "[error]", and isRival stays false
                // because the rival check is repeated.
                string rivalName = this.isForHeadToHead && PlayliveManager.Instance.GetCurrentHeadToHeadRival() != null ? PlayliveManager.Instance.GetCurrentHeadToHeadRival().Name : "[error]";

                bool isRival = this.isForHeadToHead && PlayliveManager.Instance.GetCurrentHeadToHeadRival() != null && rivalName != null && rivalName.Equals(td.MultiplayerOpponentName);

                int[] bikeUpgradeLevels = td.GetMultiplayerBikeUpgradeLevels();
                // Bike level is the sum of all upgrade levels, e.g. 1, 2 and 3 give 6, or 5 when
                // no levels are reported.
                int bikeLevel = bikeUpgradeLevels != null ? bikeUpgradeLevels.ToList().Sum() : 5;
                // An opponent without a jersey passes -1, which AddRatingData turns into its
                // fallback jersey.
                this.AddRatingData(td.MultiplayerOpponentName, (int)td.GetValue(), bikeLevel, td.MultiplayerOpponentTeamJersey != null ? td.MultiplayerOpponentTeamJersey.JerseyDataId : -1, td.MultiplayerOpponentTeamNationality, isRival);
            }

			// -1 stands for no selected team; the rating then shows "ERROR" and the bike level
			// shows "-1".
			int myTeamValue = GameDataManager.Instance.MultiplayerStateData.SelectedTeam != null ? (int)GameDataManager.Instance.MultiplayerStateData.SelectedTeam.GetValue() : -1;
			int myBikeLevel = GameDataManager.Instance.MultiplayerStateData.SelectedTeam != null ? Selrolor.TdF.BikeManager.GetAverageBikeLevelOfTeam(GameDataManager.Instance.MultiplayerStateData.SelectedTeam) : -1;
			this.SetPlayerRatingData(Singleton<global::TdF.Player.PlayerProfile>.Instance.UniqueTeamName, myTeamValue, myBikeLevel);

            // Row 1 is the first cloned opponent, so in head-to-head the player's row and the
            // first opponent row are made 130 high.
            if (this.isForHeadToHead && this.matchMakingElements.Count > 1)
            {
                this.matchMakingElements[0].GetComponent<LayoutElement>().preferredHeight = 130f;
                this.matchMakingElements[1].GetComponent<LayoutElement>().preferredHeight = 130f;
            }
        }


        // Start is disabled again after building; the progress check later in the same Update can
        // re-enable it.
        this.StartButton.enabled = false;
    }

    public void UpdateLoader(float percent)
    {
        // The bar width follows anchorMax, e.g. 0.4 spans 40 percent of its parent; zeroing the
        // position keeps it flush with its anchors.
        this.LoadBar.rectTransform.anchorMax = new Vector2(percent, 1);
        this.LoadBar.rectTransform.anchoredPosition = Vector2.zero;

        // Reaching full progress is the only path that enables Start, replaces the label with the
        // start text and ends the loading-text updates.
        if (percent >= 1)
        {
            this.StartButton.enabled = true;
            this.LabelLoader.text = Singleton<global::TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_START");
            this.loadingFinished = true;
        }
    }

    public void RedirectToGame()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        // Hides the whole loading panel (this object's parent), then shows the gameplay UI and
        // unpauses.
        this.gameObject.transform.parent.gameObject.SetActive(false);
        GameplayUI.Instance.ShowGameplayUI(true);
        GameplayController.Instance.Pause(false);

        // StartGame runs only if the game has not started yet; later calls only unpause.
        if(!GameplayController.Instance.Started)
        {
            GameplayController.Instance.StartGame();
        }
    }
    #region Resource Loaders
    private const string FLAGSMALL_LOADER = "flagssmall-gfx";
    private const string JERSEY_LOADER = "teamjerseys-gfx";
    #endregion

}
