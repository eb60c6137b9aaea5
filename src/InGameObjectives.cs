/*
 * Shows one stage objective as an icon plus progress. Build stores the objective data and picks
 * the objective kind from the first positive field among BeTopX, SprintPointsToGather and
 * MountainPointsToGather. It loads that kind's icon and writes the progress text. UpdateValues
 * reads the stored static data, so it must follow Build; it recomputes progress with live points
 * added. The green background marks a reached target.
 */
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InGameObjectives : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI CurrentValue;
    
    public GameObject GreenBackground;

    [SerializeField] private GameObject tutorialGlow;

    private EtapeObjectivesData data;
    private EtapeObjectivesStaticData staticData;

    public void Build(EtapeObjectivesData _data, EtapeObjectivesStaticData _staticData, CompetitionType competitionType)
    {
        data = _data;
        staticData = _staticData;

        string typeSpriteCode = string.Empty;
        int maxValue = 0;
        int personalValue = 0;
        // This kind is yes or no. It is 1 when the first entry in the last gate's ranking matches
        // the AssignedId of a player cyclist.
        if (staticData.BeTopX > 0)
        {
            typeSpriteCode = "2";
            maxValue = 1;
            personalValue = GameplayController.Instance.Map.LastGateData.Ranking.Count > 0 && GameplayController.Instance.PlayerCyclists.Find(c => c.AssignedId == GameplayController.Instance.Map.LastGateData.Ranking[0]) != null ? 1 : 0;
        }
        else if (staticData.SprintPointsToGather > 0)
        {
            typeSpriteCode = "4";
            
            maxValue = staticData.SprintPointsToGather;
            personalValue = data.SprintPointsGathered;
        }
        else if (staticData.MountainPointsToGather > 0)
        {
            typeSpriteCode = "5";
            
            maxValue = staticData.MountainPointsToGather;
            personalValue = data.MountainPointsGathered;
        }

        // Vuelta rules use the "lv" sheet, and every other competition type uses the "tdf" sheet.
        string type = competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "objectives-icons-lv" : "objectives-icons-tdf";
        SpriteLoader.LoadSprite(Icon, type, typeSpriteCode);
        
        // A target below 2 shows just "1", and any larger target shows a fraction such as "4 /
        // 10". If no kind matched, both values are 0, so the background turns green.
        var hideMaxValue = maxValue < 2;

        var personalMaxProportion = $"{personalValue} / {maxValue}";
        CurrentValue.text = hideMaxValue ? "1" : personalMaxProportion;
        GreenBackground.SetActive(personalValue >= maxValue);
    }
    
    /// <summary>
    /// Only the two points arguments are read here, and the objective kind comes from the static
    /// data stored by Build.
    /// </summary>
    public void UpdateValues(int bestStageRanking, int sprintPointsGathered, int mountainPointsGathered, int currentBestOverallTimeRankingPosition, int currentBestOverallSprintRankingPosition, int currentBestOverallMountainRankingPosition)
    {
        int maxValue = 0;
        int personalValue = 0;
        if (staticData.BeTopX > 0)
        {
            maxValue = 1;
            personalValue = GameplayController.Instance.Map.LastGateData.Ranking.Count > 0 && GameplayController.Instance.PlayerCyclists.Find(c => c.AssignedId == GameplayController.Instance.Map.LastGateData.Ranking[0]) != null ? 1 : 0;
        }
        else if (staticData.SprintPointsToGather > 0)
        {
            maxValue = staticData.SprintPointsToGather;
            // Live points are added to the stored total: 6 stored plus 3 gathered against a target
            // of 10 shows "9 / 10".
            personalValue = data.SprintPointsGathered + sprintPointsGathered;
        }
        else if (staticData.MountainPointsToGather > 0)
        {
            maxValue = staticData.MountainPointsToGather;
            personalValue = data.MountainPointsGathered + mountainPointsGathered;
        }

        var hideMaxValue = maxValue < 2;

        var personalMaxProportion = $"{personalValue} / {maxValue}";
        CurrentValue.text = hideMaxValue ? "1" : personalMaxProportion;
        GreenBackground.SetActive(personalValue >= maxValue);
    }

    public void ShowTutorialGlow(bool show)
    {
        if (tutorialGlow != null)
        {
            tutorialGlow.SetActive(show);
        }
    }
}
