/*
 * Autoplay decision logic for a cyclist whose stage objective is to gather mountain or sprint
 * points. The constructor reads the stage objective and picks mountain points when any are
 * required, sprint points otherwise. It then precomputes how many matching gates must be scored to
 * reach the target. Each decision derives an energy threshold from the gates still needed, a grade
 * from the current point of interest's gate type, and a scenario flag that keeps the cyclist in
 * place. An ordered chain picks the cyclist's own action and optionally one action for a single
 * teammate.
 */
using UnityEngine;using Selrolor.TdF;using System.Collections.Generic;using System.Linq;namespace Selrolor.TdF{public class CyclistAutoplayFocusOnPointsStrategyHandler:CyclistAutoplayStrategyHandler{float stageLength;EtapeObjectivesData objectiveReference;int targetPoints;int pointsAtStartOfStage;bool focusedOnMountainPoints;int amountOfGatesNeeded;
public CyclistAutoplayFocusOnPointsStrategyHandler(Cyclist cyclist,CyclistAIObjectiveStaticData objective,Gate poi,Cyclist rival):base(cyclist,objective,poi,rival){stageLength=GameplayController.Instance.Map.LengthInSceneValue;var competitionReference=Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();objectiveReference=competitionReference.GetCurrentStageObjective();
// When both counts are set, the mountain target wins and the sprint target is ignored.
focusedOnMountainPoints=objectiveReference.EtapeDataReference.StaticData.ObjectivesStaticData.MountainPointsToGather>0;if(focusedOnMountainPoints){targetPoints=objectiveReference.EtapeDataReference.StaticData.ObjectivesStaticData.MountainPointsToGather;}
else{targetPoints=objectiveReference.EtapeDataReference.StaticData.ObjectivesStaticData.SprintPointsToGather;}
// The gate count walks the stage gates in order, counting only those of the focused kind and
// adding each one's maximum gainable points. It returns 0 without gate data, and every matching
// gate if the sum never reaches the target. GetCurrentAmountOfPoints sums the focused kind of
// virtual points over the whole team.
pointsAtStartOfStage=GetCurrentAmountOfPoints();amountOfGatesNeeded=CalculateHowManyGatesNeededToGetPoints(focusedOnMountainPoints,targetPoints,GameplayController.Instance.Map.EtapeData.StaticData,competitionReference.StaticData.TypeRawValue);}private int GetCurrentAmountOfPoints(){int totalPoints=0;for (int i=0;i<cyclist.Team.Cyclists.Count;i++){totalPoints+=focusedOnMountainPoints ? cyclist.Team.Cyclists[i].VirtualMountainPoints : cyclist.Team.Cyclists[i].VirtualSprintPoints;}return totalPoints;}int CalculateHowManyGatesNeededToGetPoints(bool isFocusedOnMountain,int neededPoints,EtapeStaticData etapeStaticData,int competitionRawType){int result=0;int totalPointsSum=0;if(etapeStaticData!=null && etapeStaticData.EtapeGatesStaticData!=null) {for(int i=0;i<etapeStaticData.EtapeGatesStaticData.Length;i++){EtapeGateStaticData gateData=etapeStaticData.EtapeGatesStaticData[i];if(isFocusedOnMountain && gateData.IsMountainGate() || !isFocusedOnMountain && gateData.IsSprintGate()) {result++;totalPointsSum += MultiplayerStateData.MaxGainedPointsOnAGate(isFocusedOnMountain ? JerseyType.MOUNTAIN_RANKING_JERSEY : JerseyType.SPRINT_RANKING_JERSEY, etapeStaticData, gateData, competitionRawType);
// Stops at the first gate where the running sum reaches the target. Example: a target of 25 with
// matching gates worth at most 20 and 10 gives 2. A target of 0 or less gives 1 once any matching
// gate exists.
if(totalPointsSum>=neededPoints){break;}}}}return result;}protected override void DecideWhatActionToTake(bool actionFinished){
      if (!GameplayController.Instance.AutoplayOn){return;}
   // poiDistance falls back to the finish line without a valid point of interest.
   // tilesBeforeGiveAll grades the gate: 5 for MOUNTAIN_HC, MOUNTAIN_1, finish and intermediate
   // sprint, 3 for MOUNTAIN_2, 2 for MOUNTAIN_3, and 1 for MOUNTAIN_4, other types, no point of
   // interest, or a gate flagged as having no more points.
   if (GameplayController.Instance.IsTutorial){return;}int tilesBeforeGiveAll=1;float poiDistance=(Poi!=null && Poi.Data!=null && Poi.Data.IsValid()) ? Poi.Position.x-cyclist.Position.x : GameplayController.Instance.Map.FinishingLine.Position.x-cyclist.Position.x;if (Poi!=null && !Poi.Data.FlagNoMorePoints){switch (Poi.Data.StaticData.Type){case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:case EtapeGateType.GATE_TYPE_MOUNTAIN_1:case EtapeGateType.GATE_TYPE_FINISH_LINE:case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:tilesBeforeGiveAll=5;break;case EtapeGateType.GATE_TYPE_MOUNTAIN_2:tilesBeforeGiveAll=3;break;case EtapeGateType.GATE_TYPE_MOUNTAIN_3:tilesBeforeGiveAll=2;break;case EtapeGateType.GATE_TYPE_MOUNTAIN_4:tilesBeforeGiveAll=1;break;}}
   // Both the mountain-focus and the sprint-focus cases only match gates behind the cyclist's
   // position.
   List<Gate> gatesThatAreFartherThanCyclistPosition = GameplayController.Instance.Map.Gates.FindAll(g => g.Position.x < cyclist.Position.x && ((focusedOnMountainPoints && g.Data.StaticData.IsMountainGate()) || (!focusedOnMountainPoints && g.Data.StaticData.IsSprintGate())));
   // These gates are already passed, so this counts scoring chances used up, not ones ahead.
   int gatesInFrontCount = gatesThatAreFartherThanCyclistPosition != null ? gatesThatAreFartherThanCyclistPosition.Count : 0;
   float energyLevelPercentageNeedForAllyThisStage = 0;
if (amountOfGatesNeeded > 1 && amountOfGatesNeeded > gatesInFrontCount)
{
      // The energy fraction to keep: with 3 gates needed, 0 passed gives 1 - 1/3 = 0.67, 1 gives
      // 0.5 and 2 gives 0. It stays 0 when at most one gate is needed or all are passed, which
      // effectively disables the energy rule below.
      energyLevelPercentageNeedForAllyThisStage = 1f - 1f / (amountOfGatesNeeded - gatesInFrontCount);
}
   // GROUP_MATCH_PACE means no teammate order. Any other value here at the end is sent to one
   // teammate.
   CyclistActionType actionForAllyStatic=CyclistActionType.GROUP_MATCH_PACE;
CyclistActionType playerAction=cyclist.State.GetActionType();CyclistActionType bestAction=playerAction;float distanceFromStageBeginToStageEnd=GameplayController.Instance.Map.FinishingLine.Position.x;
float playerPositionX = GameplayController.Instance.Groups[0].GroupBegining;float distToFinishLine=distanceFromStageBeginToStageEnd-cyclist.Position.x;float distToFinishLineMain=distanceFromStageBeginToStageEnd-playerPositionX;float distToMainGroup=playerPositionX-cyclist.Position.x;
// When true, the gap-chasing rules are skipped for group-type rules. This holds always in the big
// mountain escape, and in flat or mountain escapes only when at least two gates are needed.
bool shouldCyclistStayThisStageAndNotChangeThePlayerTeamPosition = false;
if (GameplayController.Instance.ScenarioType == ScenarioType.MOUNTAIN_BIG_ESCAPE)
{
	shouldCyclistStayThisStageAndNotChangeThePlayerTeamPosition = true;
}
else if (GameplayController.Instance.ScenarioType == ScenarioType.FLAT_ESCAPE || GameplayController.Instance.ScenarioType == ScenarioType.MOUNTAIN_ESCAPE)
{
	if (amountOfGatesNeeded >= 2)
	{
		shouldCyclistStayThisStageAndNotChangeThePlayerTeamPosition = true;
	}
}

// The first matching test wins, using fractions of the stage length. Within 0.07 of the finish the
// cyclist goes all out. Otherwise, energy divided by 10000 below the fraction above sends the
// cyclist to the group front. Otherwise, with the target within 0.1: a grade of 1 only orders a
// teammate all out; within 0.05 both go all out; a grade of 2 sprints behind someone while a
// teammate goes all out; higher grades attack with a train. Example on a 1000 stage: a grade 5
// gate 80 ahead gives a train attack, and 40 ahead gives all out.
if (distToFinishLine/stageLength<0.07f){if (playerAction!=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE){bestAction=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;}}else if (cyclist.VirtualEnergy / 10000 < energyLevelPercentageNeedForAllyThisStage)
{if (playerAction!=CyclistActionType.GROUP_REACH_FRONT){bestAction=CyclistActionType.GROUP_REACH_FRONT;}}
else if(poiDistance/stageLength<0.1f){if (tilesBeforeGiveAll<=1) { actionForAllyStatic = CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE; }
else if(poiDistance/stageLength<0.05f){if(playerAction!=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE){bestAction=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;}actionForAllyStatic=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;}
else if (tilesBeforeGiveAll<=2)
{if (playerAction != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE){bestAction = CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE;}actionForAllyStatic = CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;}
else if (playerAction!=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN){bestAction=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;}}
else if (!shouldCyclistStayThisStageAndNotChangeThePlayerTeamPosition && cyclist.Group != GameplayController.Instance.Groups[0] && distToMainGroup/stageLength > 0.1f){if (playerAction!=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN){bestAction=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;}}
else if (!shouldCyclistStayThisStageAndNotChangeThePlayerTeamPosition && cyclist.Group != GameplayController.Instance.Groups[0] && distToMainGroup/stageLength > 0.01f){bool isCyclistActionGroupAhead=cyclist.Team.Cyclists.Find(c=>c.State.GetActionType()==CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD)!=null;if (!isCyclistActionGroupAhead){bestAction=CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD;}}
else if (!shouldCyclistStayThisStageAndNotChangeThePlayerTeamPosition)
{
// A group typed after ATTACK whose front is ahead of the peloton's front slipstreams within 0.2 of
// the finish and otherwise waits for the next group. Once that action is active, the cyclist moves
// on to go to the leader.
if(cyclist.Group.Type > GroupType.ATTACK && cyclist.Group.GroupBegining > GameplayController.Instance.Peloton.GroupBegining){if(distToFinishLine/stageLength<0.2f){if(playerAction!=CyclistActionType.GROUP_SLIPSTREAM){bestAction=CyclistActionType.GROUP_SLIPSTREAM;}
else{bestAction=CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;}}
else if(playerAction!=CyclistActionType.RECOVER_AWAIT_NEXT_GROUP){bestAction=CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;}
else{bestAction=CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;}}else if(playerAction!=CyclistActionType.GROUP_REACH_FRONT){bestAction=CyclistActionType.GROUP_REACH_FRONT;}
else{bestAction=CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;}}
else if (shouldCyclistStayThisStageAndNotChangeThePlayerTeamPosition)
{ if (GameplayController.Instance.Groups != null && GameplayController.Instance.Groups.Count > 0 && GameplayController.Instance.Peloton == GameplayController.Instance.Groups[0])
 {if (playerAction != CyclistActionType.GROUP_REACH_FRONT)
 {
	 bestAction = CyclistActionType.GROUP_REACH_FRONT;
 }
 else
 {
	 bestAction = CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;
 } }
 else if (GameplayController.Instance.Groups != null && GameplayController.Instance.Groups.Count > 0 && GameplayController.Instance.Groups[0].Type != GroupType.PELOTON && cyclist.Group.Type  != GroupType.ECHAPE)
 {
	  if (playerAction!=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN)
	  {
	      bestAction=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;
	  } }
	   else if (cyclist.Group.Type == GroupType.ECHAPE && cyclist.Group.CyclistsCount <= 5)
	   {
			if (playerAction!=CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
	        {
	            bestAction=CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
	        }
	        else
	        {
	            bestAction = CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;
	        }}
	        else if (cyclist.Group.Type == GroupType.ECHAPE && cyclist.Group.CyclistsCount > 5)
	        { if (playerAction!=CyclistActionType.GROUP_SLIPSTREAM)
	            {
					bestAction=CyclistActionType.GROUP_SLIPSTREAM;
					}
					else
					{
						bestAction = CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;
					}
				// Within the stay case, this is the one branch that also orders a teammate.
				actionForAllyStatic = CyclistActionType.GROUP_SLIPSTREAM;
				}
			else if (playerAction!=CyclistActionType.GROUP_REACH_FRONT)
			{
				bestAction=CyclistActionType.GROUP_REACH_FRONT;
			}
			else
			{ bestAction = CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER; }
			
			}
			
// Teammates are tried from the frontmost back. The first one other than this cyclist with energy
// for the action gets the order, and the loop breaks, so at most one teammate is ordered per
// decision.
if(bestAction!=playerAction){cyclist.Team.ActionChosenByPlayer(bestAction,cyclist);}if (actionForAllyStatic != CyclistActionType.GROUP_MATCH_PACE)
{List<Cyclist> cyclistsSorted = cyclist.Team.Cyclists.OrderByDescending(c => c.Position.x).ToList();
   for (int i = 0; i < cyclistsSorted.Count; i++)
   { if (cyclistsSorted[i] != cyclist && cyclistsSorted[i].EnoughEnergyForAction(actionForAllyStatic))
     {
		 if (cyclistsSorted[i].IsNotInMainPlayerGroup())
		 {
			 // A teammate outside the main player group is passed over when it rides behind this
			 // cyclist.
			 if (!(cyclistsSorted[i].Position.x >= cyclist.Position.x))
			 {
				 continue;
			 }
		 }
		if (cyclistsSorted[i].State.GetActionType() != actionForAllyStatic)
		{
			cyclistsSorted[i].Team.ActionChosenByPlayer(actionForAllyStatic, cyclistsSorted[i]);
		}
		// This break also runs when the chosen teammate already performs the action, so no other
		// teammate is tried.
		break;
	 }}}}}}
