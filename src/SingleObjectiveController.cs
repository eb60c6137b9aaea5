/*
 * Fills one objective row: a localized description, an icon from a sprite atlas chosen by
 * competition, a progress readout and a completion check mark. drawObjective reads a career
 * objective record, and drawStageObjective builds the same display from a stage's static targets
 * plus its live progress. Both end with the same layout rule, which puts "current / target" on one
 * line when it is short and splits it over the two text fields when it is long.
 */
using TdF.Localization;
using TdF.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SingleObjectiveController : MonoBehaviour {
	public TextMeshProUGUI currentValue;        // Valeur courante
	public TextMeshProUGUI nextValue;           // prochaine valeur
	public TextMeshProUGUI currentSpecialValue; // Valeur courante de l'objectif spécial
	public TextMeshProUGUI nextSpecialValue;    // prochaine valeur de l'objectif spécial
	/// <summary>
	/// Shown when the objective is reached in drawObjective, and always hidden by
	/// drawStageObjective.
	/// </summary>
	public GameObject      check;
	public TextMeshProUGUI description;
	public Image ObjectiveImage;
	/// <summary>
	/// Picks the description key from the objective type, loads the icon named by ImageName, lays
	/// out the progress text and toggles the check mark.
	/// </summary>
	internal void drawObjective(CompetitionObjectivesSingleData competitionObjectivesSingleData, CompetitionType competitionType) {
		string text = string.Empty;
		// An objective type with no case below leaves the description empty but still draws the
		// icon and progress.
		switch (competitionObjectivesSingleData.Type)
		{
			case CareerObjectiveType.BE_TOP_1_STAGE_RANKING:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_WIN_STAGE_X_TIMES");
				break;
			case CareerObjectiveType.BE_TOP_X_STAGE_RANKING:
                // Only the three top-X cases substitute "{1}" with TargetValueSpecial. The other
                // strings are shown exactly as localized.
                text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_PARTICULAR_AMOUNT_OF_TIMES").Replace("{1}",competitionObjectivesSingleData.TargetValueSpecial.ToString());
				break;
			case CareerObjectiveType.SPRINT_POINTS:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_SPRINT_POINTS");
				break;
			case CareerObjectiveType.MOUNTAIN_POINTS:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_MOUNTAIN_POINTS");
				break;
			case CareerObjectiveType.BE_TOP_X_TIME_RANKING:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_TIME_RANKING");
				break;
			case CareerObjectiveType.DEFEND_TIME_RANKING_JERSEY:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_DEFEND_TIME_RANKING_JERSEY_X_TIMES");
				break;
			case CareerObjectiveType.BE_TOP_X_SPRINT_RANKING:
                text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_SPRINT_RANKING").Replace("{1}",competitionObjectivesSingleData.TargetValueSpecial.ToString());
				break;
			case CareerObjectiveType.DEFEND_SPRINT_RANKING_JERSEY:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_DEFEND_SPRINT_RANKING_JERSEY_X_TIMES");
				break;
			case CareerObjectiveType.BE_TOP_X_MOUNTAIN_RANKING:
                text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_FINAL_MOUNTAIN_RANKING").Replace("{1}",competitionObjectivesSingleData.TargetValueSpecial.ToString());
				break;
			case CareerObjectiveType.DEFEND_MOUNTAIN_RANKING_JERSEY:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_DEFEND_MOUNTAIN_RANKING_JERSEY_X_TIMES");
				break;
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_1:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_1");
				break;
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_2:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_2");
				break;
			case CareerObjectiveType.OBJECTIVE_TUTORIAL_3:
				text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_TUTORIAL_3");
				break;
		}
		// Any competition other than the Vuelta rules uses the "tdf" atlas.
		string atlasName = competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "objectives-icons-lv" : "objectives-icons-tdf";
	    SpriteLoader.LoadSprite(ObjectiveImage,atlasName,competitionObjectivesSingleData.ImageName);
		// True for targets of 0 or 1, where the single-line readout shows the fixed text "1"
		// instead of a fraction.
		bool isZeroTarget = competitionObjectivesSingleData.TargetValue < 2;
		string print = competitionObjectivesSingleData.CurrentValue + " / " + competitionObjectivesSingleData.TargetValue;
		// The joined text decides the layout. For example, 3 and 10 give "3 / 10", which is 6
		// characters long, so it fits on one line. 120 and 500 give "120 / 500", which is 9
		// characters long, so the layout splits.
		bool single = print.Length < 8;
		if (single) {
            // Setting the anchor bottom to 0 lets the current value use the full height when the
            // second line is empty.
            currentValue.rectTransform.anchorMin = new Vector2(currentValue.rectTransform.anchorMin.x,0);
			currentValue.text = isZeroTarget ? "1" : print;
            nextValue.text    = string.Empty;
		} else {
            // Raising the anchor bottom to 0.5 keeps the current value in the upper half. The "/
            // target" part then goes in nextValue, for example "120" above "/ 500".
            currentValue.rectTransform.anchorMin = new Vector2(currentValue.rectTransform.anchorMin.x,0.5f);
			currentValue.text = competitionObjectivesSingleData.CurrentValue.ToString();
			nextValue.text    = "/ " + competitionObjectivesSingleData.TargetValue;
		}
        description.text = text;
		// The check is shown once the current value reaches the target or goes past it, including
		// for a target of 0.
		if (competitionObjectivesSingleData.CurrentValue >= competitionObjectivesSingleData.TargetValue) {
			check.gameObject.SetActive(true);
		} else {
			check.gameObject.SetActive(false);
		}        
	}
	/// <summary>
	/// Draws a stage objective. Only the first positive target found is shown: top-X, then sprint
	/// points, then mountain points. The check mark stays hidden.
	/// </summary>
	internal void drawStageObjective(EtapeObjectivesStaticData staticData, EtapeObjectivesData data, CompetitionType competitionType, bool isPassed) {
		string text = string.Empty;
		string objectiveImage = string.Empty;
		int expectedValue = 0;
		int currentValue = 0;
		if(staticData.BeTopX > 0){
			text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_BE_TOP_X_PARTICULAR_AMOUNT_OF_TIMES").Replace("{1}",staticData.BeTopX.ToString());
			objectiveImage =  "2";
			expectedValue = 1;
			// A top-X objective counts as a 0-or-1 goal, and it counts as met only when the stage
			// is passed and the data reports it achieved.
			currentValue = isPassed && data.IsAchieved() ? 1 : 0;
		}
		else if (staticData.SprintPointsToGather > 0){
			text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_SPRINT_POINTS");
			objectiveImage = "4";
			expectedValue = staticData.SprintPointsToGather;
			currentValue = data.SprintPointsGathered;
		}
		else if (staticData.MountainPointsToGather > 0){
			text = LocalizationManager.Instance.GetLocalizedString("OBJECTIVE_GATHER_X_MOUNTAIN_POINTS");
			objectiveImage = "5";
			expectedValue = staticData.MountainPointsToGather;
			currentValue = data.MountainPointsGathered;
		}

		string atlasName = competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "objectives-icons-lv" : "objectives-icons-tdf";
		SpriteLoader.LoadSprite(ObjectiveImage,atlasName,objectiveImage);
		// When no target is positive, the values stay 0. The readout becomes "0 / 0", which shows
		// "1", and the icon name stays empty.
		bool isZeroTarget = expectedValue < 2;
		string print = currentValue + " / " + expectedValue;
		bool single = print.Length < 8;
		if( single) {
			// The local currentValue hides the field of the same name, so the field is reached
			// through this.
			this.currentValue.rectTransform.anchorMin = new Vector2(this.currentValue.rectTransform.anchorMin.x,0);
			this.currentValue.text = isZeroTarget ? "1" : print;
			nextValue.text    = string.Empty;
		} else {
			this.currentValue.rectTransform.anchorMin = new Vector2(this.currentValue.rectTransform.anchorMin.x,0.5f);
			this.currentValue.text = currentValue.ToString();
			nextValue.text    = "/ " + expectedValue;
		}
		description.text = text;
		// The check is null-guarded here, unlike in drawObjective.
		if(check != null) check.gameObject.SetActive(false);
	}
}
