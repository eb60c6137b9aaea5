using System.Collections.Generic;
using TdF.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The career team of the selected competition, with its compatibility with the current stage:
/// each rider whose speciality the stage recommends adds 2 points, up to
/// Globals.MAX_CAREER_RECOMMENDED_COMPATIBILITY (five riders).
/// </summary>
public class CareerTeamController : TeamController
{
    [SerializeField] private List<Image> compatibilityProgressBarElements;
    [SerializeField] private GameObject tutorialGlow;

    public bool LeaderIsBeingSelected { get; private set; }

    void Awake()
    {
        isForCareer = true;
    }

    public override void RefreshCompatibilityBar()
    {
        SetupCompatibilityBar(compatibilityProgressBarElements, GetCurrentCyclists());
    }

    public void SetLeaderIsBeingSelected()
    {
        LeaderIsBeingSelected = true;
    }

    public void ShowTutorialGlow(bool show)
    {
        if (tutorialGlow != null)
        {
            tutorialGlow.SetActive(show);
        }
    }

    /// <summary>
    /// Scores the riders against the current stage of the selected competition and lights that
    /// many bar elements (elements may be null); returns the score.
    /// </summary>
    public static int SetupCompatibilityBar(List<Image> elements, List<CyclistData> cyclists)
    {
        EtapeData etape = GetCurrentEtape();
        int score = 0;
        if (etape != null && etape.StaticData.RecommendedRiderSpecialities != null && cyclists != null)
        {
            foreach (CyclistData cyclist in cyclists)
            {
                if (cyclist != null && etape.StaticData.RecommendedRiderSpecialities.Contains(cyclist.StaticData.Type))
                {
                    score += 2;
                }
            }
        }
        score = Mathf.Min(score, Globals.MAX_CAREER_RECOMMENDED_COMPATIBILITY);
        if (elements != null)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].enabled = i < score;
            }
        }
        return score;
    }

    /// <summary>
    /// The start button of the current stage: its stamina cost, and a tap starts the stage.
    /// </summary>
    public static void SetupPlayButton(CompetitionStateData competition, TextMeshProUGUI costLabel, TextMeshProUGUI label, Button button, StagesScreen stagesScreen)
    {
        EtapeData etape = competition != null ? competition.EtapesDataList.Find(e => e.StaticData.EtapeId == competition.CurrentEtapeId) : null;
        if (costLabel != null)
        {
            costLabel.text = etape != null ? etape.StaticData.StaminaCost.ToString() : "0";
        }
        if (label != null)
        {
            label.text = LocalizationManager.Instance.GetLocalizedString("ID_START");
        }
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
            if (competition != null && stagesScreen != null)
            {
                button.onClick.AddListener(() => stagesScreen.toGame(competition.CurrentEtapeNumber));
            }
        }
    }

    private static EtapeData GetCurrentEtape()
    {
        GameDataManager data = Singleton<GameDataManager>.Instance;
        if (data == null || data.CareerStateData == null)
        {
            return null;
        }
        CompetitionStateData competition = data.CareerStateData.GetSelectedCompetition();
        if (competition == null || competition.EtapesDataList == null)
        {
            return null;
        }
        long etapeId = competition.SelectedEtapeId > 0 ? competition.SelectedEtapeId : competition.CurrentEtapeId;
        return competition.EtapesDataList.Find(e => e.StaticData.EtapeId == etapeId);
    }
}
