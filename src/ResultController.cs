/*
 * Fills a post-race results panel from the live gameplay state. Build first hides every objective
 * slot. In single player it shows the current competition objectives, up to the number of slots;
 * in multiplayer it hides the objectives area. It then writes one detail row per player cyclist in
 * ranking order, sets the title from the career stage or the active multiplayer mode, and tints
 * the sprint and mountain pins by competition type. GameplayController.Instance must exist when
 * Build runs; otherwise it only prints a message.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using TdF;
using UnityEngine.UI;
using Zenject;

public class ResultController : MonoBehaviour
{
	/// <summary>
	/// Rows are filled from index 0, one per player cyclist found in the ranking, so this list
	/// needs at least that many entries.
	/// </summary>
	public List<DetailResultController> DetailList;
	public List<SingleObjectiveController> ObjectivesList;
    public TextMeshProUGUI LabelTitle;
    public Image ImageSprintPointsPin;
    public Image ImageMountainPointsPin;
    public GameObject ObjectivesTopParent;

	internal void Build ()
	{
        if (GameplayController.Instance != null)
        {
            // Hiding every slot first keeps slots beyond the current objective count hidden.
            foreach(SingleObjectiveController objective in ObjectivesList)
            {
                objective.gameObject.SetActive(false);
            }
            CompetitionStateData data = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
            if (!GameplayController.Instance.IsMultiplayer)
            {
                List<CompetitionObjectivesSingleData> currentObjectives = data.Objectives.GetCurrentObjectives();
                // The loop stops at the shorter list: with 3 objectives and 2 slots, only the
                // first two objectives are drawn.
                for (int i = 0; i < currentObjectives.Count && i < ObjectivesList.Count; i++)
                {
                    ObjectivesList[i].gameObject.SetActive(true);
                    ObjectivesList[i].drawObjective(currentObjectives[i], data.StaticData.Type);
                }
            }
            else
            {
                ObjectivesTopParent.SetActive(false);
            }
            
            int detailCount = 0;
            // Ranking holds assigned ids in finishing order, so the entry at index i finishes at
            // position i + 1.
            for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; i++)
            {
                int cyclistAssignedId = GameplayController.Instance.Map.LastGateData.Ranking[i];
                Cyclist cyclist = GameplayController.Instance.Cyclists.Find(c => c.AssignedId == cyclistAssignedId);
                // Ids with no matching cyclist, and non-player cyclists, get no row but still use
                // up a ranking position.
                if (cyclist != null && cyclist.IsPlayerCyclist)
                {
                    // Shows only the points gained in this race: a virtual total of 12 with 5
                    // stored gives 7.
                    int mountainPoints = cyclist.VirtualMountainPoints - cyclist.Data.MountainPoints;
                    int sprintPoints = cyclist.VirtualSprintPoints - cyclist.Data.SprintPoints;
                    int position = i + 1;
                    string name = cyclist.Data.Name;

                    // detailCount advances only for player rows, so filled rows stay packed from
                    // the top regardless of ranking gaps.
                    DetailList[detailCount++].Build(name, position.ToString(), sprintPoints.ToString(), mountainPoints.ToString());
                }
            }

            
            if (GameplayController.Instance.IsMultiplayer)
            {
                // The title starts empty, then takes the selected event's name if one exists. The
                // mode checks below can override it; only the first matching mode in the chain
                // applies, with head-to-head checked first.
                string eventName = string.Empty;

                if (Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData != null)
                {
                    eventName = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.EventName);
                }

                if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
                {
                    eventName = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_HEAD_TO_HEAD");
                }
                else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
                {
                    eventName = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData.ChallengeName);
                }
                else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingPackEvent)
                {
                    eventName = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentPackEventData.StaticData.EventNameLocalized;
                }
                else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingClanEvent)
                {
                    eventName = Singleton<GameDataManager>.Instance.MultiplayerStateData.GetCurrentClanEvent(false).StaticDataReference.EventNameLocalized;
                }
                else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingBikePartsEvent)
                {
                    eventName = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentBikePartsEventData.StaticData.EventNameLocalized;
                }
                else if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingCompetitionEvent)
                {
                    eventName = Singleton<TdF.Localization.LocalizationManager>.Instance.GetLocalizedString(Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentCompetitionEventData.StaticData.EventName);
                }

                LabelTitle.text = eventName;
            }
            else
            {
                // Single player titles the panel with the selected stage of the selected career
                // competition.
                LabelTitle.text = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().GetSelectedEtapeData().StaticData.Name;
            }

            // Multiplayer replaces the career competition's type with the current mode's type for
            // the pin styling below.
            CompetitionType competitionType = data.StaticData.Type;
            if (GameplayController.Instance.IsMultiplayer)
            {
                competitionType = Singleton<GameDataManager>.Instance.MultiplayerStateData.GetCurrentMultiplayerModeCompetitionType();
            }

            if (ImageMountainPointsPin != null)
            {
                // Vuelta and Italy rules swap in the white pin sprite tinted blue. Other types
                // keep the existing sprite with a white tint.
                if (competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION || competitionType == CompetitionType.ITALY_RULES_COMPETITION)
                {
                    TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(ImageMountainPointsPin, "small-icons-gfx", "pin_white", false, false);
                    ImageMountainPointsPin.color = new Color(0.1f, 0.3f, 0.65f);
                }
                else
                {
                    ImageMountainPointsPin.color = Color.white;
                }
            }

            // The sprint pin changes only under Italy rules, to the white sprite tinted magenta;
            // otherwise it is left untouched.
            if (ImageSprintPointsPin != null && competitionType == CompetitionType.ITALY_RULES_COMPETITION)
            {
                TdF.ResourcesManagement.Loading.SpriteLoader.LoadSprite(ImageSprintPointsPin, "small-icons-gfx", "pin_white", false, false);
                ImageSprintPointsPin.color = new Color(0.78f, 0f, 0.33f, 1f);
            }
        }
        else
        {
            // Without a gameplay controller nothing is built, and the panel keeps whatever it
            // showed before.
            print("GameplayController not instantiated");
        }
	}
}
