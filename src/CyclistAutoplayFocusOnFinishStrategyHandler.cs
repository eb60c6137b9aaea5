/*
 * Autoplay decision logic for a cyclist whose objective is the stage finish. The base handler
 * calls DecideWhatActionToTake on each revalidation. That method measures the cyclist's distance
 * and the leading group's distance to the finish line, plus the cyclist's gap to that group, all
 * as fractions of the stage length read once in the constructor. An ordered chain of threshold
 * tests picks one action, and the team is asked to switch only when it differs from the current
 * action. In the big mountain escape scenario, the gap-chasing rules give way to rules based on
 * group type.
 */
using Selrolor.TdF;namespace Selrolor.TdF{public class CyclistAutoplayFocusOnFinishStrategyHandler:CyclistAutoplayStrategyHandler{const float distanceToEscapeToCatchBySendingTeammate=0.01f;const float distanceToEscapeToCatchByWholeTeam=0.1f;const float distanceEscapeEscapeHasToFinishToCatchByTeam=0.1f;const float probabilityToSendSingleTeammate=0.5f;float stageLength;public CyclistAutoplayFocusOnFinishStrategyHandler(Cyclist cyclist,CyclistAIObjectiveStaticData objective,Gate poi,Cyclist rival):base(cyclist,objective,poi,rival){stageLength=GameplayController.Instance.Map.LengthInSceneValue;}
/// <summary>
/// Nothing is chosen while autoplay is off or a tutorial is running.
/// </summary>
protected override void DecideWhatActionToTake(bool actionFinished){if (!GameplayController.Instance.AutoplayOn){return;}
   if (GameplayController.Instance.IsTutorial){return;}
CyclistActionType playerAction=cyclist.State.GetActionType();CyclistActionType bestAction=playerAction;float distanceFromStageBeginToStageEnd=GameplayController.Instance.Map.FinishingLine.Position.x;
// Groups[0] is treated as the leading group. Its front edge gives the main distance to the finish,
// and a positive distToMainGroup means the cyclist rides behind that front.
float playerPositionX = GameplayController.Instance.Groups[0].GroupBegining;float distToFinishLine=distanceFromStageBeginToStageEnd-cyclist.Position.x;float distToFinishLineMain=distanceFromStageBeginToStageEnd-playerPositionX;float distToMainGroup=playerPositionX-cyclist.Position.x;
// The first matching test wins. Example on a stage length of 1000: a cyclist 100 from the finish
// (0.10 < 0.11) goes all out. Outside the big escape and away from the leading group, a gap of 150
// (0.15 > 0.1) starts a train attack, while a gap of 50 (0.05 > 0.01) asks to slow the group ahead
// unless a teammate already does. Branches pairing reach front with go to leader switch to the
// latter once the former is active.
var optimalEscapeScenario=GameplayController.Instance.ScenarioType==ScenarioType.MOUNTAIN_BIG_ESCAPE;if (distToFinishLine/stageLength<0.11f){if (playerAction!=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE){bestAction=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;}}
else if (distToFinishLineMain/stageLength<distanceEscapeEscapeHasToFinishToCatchByTeam){if (playerAction!=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN){bestAction=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;}}
else if (!optimalEscapeScenario && cyclist.Group != GameplayController.Instance.Groups[0] && distToMainGroup/stageLength > distanceToEscapeToCatchByWholeTeam){if (playerAction!=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN){bestAction=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;}}
else if (!optimalEscapeScenario && cyclist.Group != GameplayController.Instance.Groups[0] && distToMainGroup/stageLength > distanceToEscapeToCatchBySendingTeammate){bool isCyclistActionGroupAhead=cyclist.Team.Cyclists.Find(c=>c.State.GetActionType()==CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD)!=null;if (!isCyclistActionGroupAhead){bestAction=CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD;}}
else if (optimalEscapeScenario)
{ if (GameplayController.Instance.Groups != null && GameplayController.Instance.Groups.Count > 0 && GameplayController.Instance.Peloton == GameplayController.Instance.Groups[0])
 {if (playerAction!=CyclistActionType.GROUP_REACH_FRONT){bestAction=CyclistActionType.GROUP_REACH_FRONT;}
else{bestAction=CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;}}
else if (GameplayController.Instance.Groups != null && GameplayController.Instance.Groups.Count > 0 && GameplayController.Instance.Groups[0].Type != GroupType.PELOTON && cyclist.Group.Type != GroupType.ECHAPE)
{ if (playerAction!=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN){bestAction=CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN;}}
else if (cyclist.Group.Type == GroupType.ECHAPE && cyclist.Group.CyclistsCount <= 5)
{if (playerAction!=CyclistActionType.RECOVER_AWAIT_NEXT_GROUP){bestAction=CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;}
else{bestAction=CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;}}
else if (cyclist.Group.Type == GroupType.ECHAPE && cyclist.Group.CyclistsCount > 5)
{ if (playerAction!=CyclistActionType.GROUP_SHARE_EFFORT){bestAction=CyclistActionType.GROUP_SHARE_EFFORT;}
else{bestAction=CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER;}}
else if (playerAction!=CyclistActionType.GROUP_REACH_FRONT)
{bestAction=CyclistActionType.GROUP_REACH_FRONT;}
else
{ bestAction=CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER; }}
else if (playerAction!=CyclistActionType.GROUP_REACH_FRONT)
{bestAction=CyclistActionType.GROUP_REACH_FRONT;}
else
{ bestAction=CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER; }
if (bestAction!=playerAction){cyclist.Team.ActionChosenByPlayer(bestAction,cyclist);}}}}
