/*
 * Shows one pin on a stage topology. setIcon first hides the icons, then turns on the one matching
 * the gate type and tints the optional line. Intermediate sprints switch to the Italy icon and
 * sprint jersey colour under Italy rules, finish and start use fixed palette entries, and any
 * other type gets a mountain icon loaded by folder and category.
 */
using System.Collections.Generic;
using TdF.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

public class TopologyPinController : MonoBehaviour
{
	public Image standard;

	public GameObject sprint1;

	public GameObject sprintItaly;

	public GameObject restock;

	public GameObject finish;

	public GameObject start;

	[SerializeField]
	private GameObject tutorialGlow;

	public RawImage Line;

	public List<Color> Colors;

	/// <summary>
	/// Colors must hold at least nine entries, since indices 5, 7 and 8 are read; Line and
	/// sprintItaly may be unassigned and are checked before use.
	/// </summary>
	internal void setIcon(EtapeGateType type, CompetitionType competitionType)
	{
		standard.gameObject.SetActive(value: false);
		sprint1.SetActive(value: false);
		if (sprintItaly != null)
		{
			sprintItaly.SetActive(value: false);
		}
		restock.SetActive(value: false);
		finish.SetActive(value: false);
		start.SetActive(value: false);
		switch (type)
		{
		case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
			// Falls back to sprint1 under Italy rules when no sprintItaly object is assigned.
			sprint1.SetActive(competitionType != CompetitionType.ITALY_RULES_COMPETITION || sprintItaly == null);
			if (sprintItaly != null)
			{
				sprintItaly.SetActive(competitionType == CompetitionType.ITALY_RULES_COMPETITION);
			}
			if (Line != null)
			{
				Line.color = ((competitionType == CompetitionType.ITALY_RULES_COMPETITION) ? Helpers.GetJerseyColor(JerseyType.SPRINT_RANKING_JERSEY, competitionType) : Colors[5]);
			}
			break;
		case EtapeGateType.GATE_TYPE_RESTOCK:
			restock.SetActive(value: false);
			if (Line != null)
			{
				Line.gameObject.SetActive(value: false);
			}
			break;
		case EtapeGateType.GATE_TYPE_FINISH_LINE:
			finish.SetActive(value: true);
			if (Line != null)
			{
				Line.color = Colors[7];
			}
			break;
		case EtapeGateType.GATE_TYPE_START_LINE:
			start.SetActive(value: true);
			if (Line != null)
			{
				Line.color = Colors[8];
			}
			break;
		default:
		{
			standard.gameObject.SetActive(value: true);
			if (Line != null)
			{
				Line.color = Helpers.GetJerseyColor(JerseyType.MOUNTAIN_RANKING_JERSEY, competitionType);
			}
			// The sprite folder depends on Tour de France rules. The name defaults to "4" and
			// becomes "3", "2", "1" or "5" for MOUNTAIN_3, MOUNTAIN_2, MOUNTAIN_1 and MOUNTAIN_HC,
			// and either in-game tutorial flag forces "2".
			string folder = (competitionType == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION) ? "minimapgates-tdf" : "minimapgates-lv";
			string arg = "4";
			if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_3)
			{
				arg = "3";
			}
			if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_2)
			{
				arg = "2";
			}
			if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_1)
			{
				arg = "1";
			}
			if (type == EtapeGateType.GATE_TYPE_MOUNTAIN_HC)
			{
				arg = "5";
			}
			if (TutorialController.INGAME_TUTORIAL_V || TutorialController.INGAME_TUTORIAL_II)
			{
				arg = "2";
			}
			SpriteLoader.LoadSprite(standard, folder, arg);
			break;
		}
		}
	}

	public void ShowTutorialGlow(bool show)
	{
		if (tutorialGlow != null)
		{
			tutorialGlow.SetActive(show);
		}
	}
}
