/*
 * Base strategy handler with no-op virtual hooks, plus static rules for which actions a cyclist
 * may choose. GetPossibleActions builds candidates from group type, camera-follow status, road
 * slope, game mode and upgrades. It then drops actions CyclistState rejects and the one already
 * running. CanCyclistSprint gates sprinting on tutorial state and gate proximity, and
 * CanActionBeImpossibleSoon flags actions whose conditions are about to fail. Constructing a
 * handler for a player cyclist rewrites static tile windows shared by every handler.
 */
using UnityEngine;using System.Linq;using System.Collections.Generic;using Selrolor.TdF;public class CyclistStrategyHandler{protected Cyclist cyclist;public CyclistStrategyHandler(Cyclist _cyclist):this(_cyclist,null,null,null){}public CyclistStrategyHandler(Cyclist _cyclist,CyclistAIObjectiveStaticData _objective,Gate _poi,Cyclist _rival){cyclist=_cyclist;Objective=_objective;Poi=_poi;Rival=_rival;if(cyclist.IsPlayerCyclist){ActionLevelingData l1=Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);ActionLevelingData l2=Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);
// The multiplier is current effect over total effect plus 1, or 1 without leveling data. For
// example, an effect of 3 out of 6 gives 1.5 and a window of (int)(80 * 1.5) = 120 tiles. The
// fields are static, so the last player cyclist's handler constructed sets them for all handlers.
float effectMultiplierForGiveAll=(l1!=null)? l1.GetCurrentEffect(0) / (float)l1.GetTotalEffectValue(0)+1:1;tilesBeforeWhereGiveAllYouHavePossible=(int)(80f*effectMultiplierForGiveAll);float effectMultiplierForSprintWithSomeone=(l2!=null)? l2.GetCurrentEffect(0) / (float)l2.GetTotalEffectValue(0)+1:1;tilesBeforeWhereSprintWithTeammatePossible=(int)(80f*effectMultiplierForSprintWithSomeone);}}public CyclistAIObjectiveStaticData Objective{get;protected set;}public bool IsStrategyExecutor{get;protected set;}public Gate Poi{get;protected set;}public Cyclist Rival{get;protected set;}static int tilesBeforeWhereGiveAllYouHavePossible=65;
static int tilesBeforeWhereSprintWithTeammatePossible=65;
public virtual void Setup(){}public virtual void Reset(){}public virtual void Reset(Gate _poi,Cyclist _rival){Poi=_poi;Rival=_rival;}public virtual void Update(){}public virtual bool ActionFinished(CyclistActionType action){return false;}
public virtual void RevalidateAction(bool actionFinished=false){}public virtual Cyclist GetCyclist(){return cyclist;}public virtual bool IsEscapeScenario(){return false;}
/// <summary>
/// Uses the objective for a player cyclist that has one, and the climber type otherwise. In
/// multiplayer head-to-head and daily challenge modes, CanActionBeImpossibleSoon answers false at
/// once.
/// </summary>
public virtual bool ShouldBeInterestedByMountainGates(){if(cyclist.IsPlayerCyclist&&Objective!=null){return (Objective.Type==CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS);}
else{return (cyclist.Data.StaticData.Type==CyclistType.CLIMBER);}}public static bool CanActionBeImpossibleSoon(Cyclist leader,CyclistActionType action){if(GameplayController.Instance.IsMultiplayer){if(Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode||Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode){return false;}}
// These support actions depend only on teammates: they stay possible while any teammate other than
// the leader has more than 700 energy. This test comes before the leader's own 500 energy check,
// so that check does not apply to them.
if(action==CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER||action==CyclistActionType.RECOVER_BRING_SUPPLIES||action==CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD){for(int i=0;i<leader.Team.Cyclists.Count;i++){if(leader.Team.Cyclists[i]!=leader&&leader.Team.Cyclists[i].VirtualEnergy>700f){return false;}}
return true;}
else if(leader.VirtualEnergy<500f){return true;}
else if(action==CyclistActionType.GROUP_REACH_FRONT||action==CyclistActionType.GROUP_MATCH_PACE){if(leader.Position.x>GameplayController.Instance.Peloton.GroupBegining){return true;}}
else if(action==CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN||action==CyclistActionType.GROUP_MAKE_A_PACELINE||action==CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON){if(action != CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON && leader.Group.GroupEnding<GameplayController.Instance.Peloton.GroupBegining+Globals.GROUPS_MERGING_GAP*1.5f){return true;}
else{ for(int i=0;i<leader.Team.Cyclists.Count;i++){if(leader.Team.Cyclists[i]!=leader&&leader.Team.Cyclists[i].VirtualEnergy>500f){if(Mathf.Abs(leader.Position.x-leader.Team.Cyclists[i].Position.x)<Globals.GROUPS_MERGING_GAP/2){return false;}}}
// Reached when no teammate above 500 energy rides within half a merging gap of the leader. Train
// attack and paceline get here only when the leader's group rear is at least 1.5 merging gaps past
// the peloton front.
return true;}}
else if(action==CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE||action==CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE){if(leader.IsApproachingAGateAndReallyClose()){return true;}}
else if(action==CyclistActionType.GROUP_SLIPSTREAM){if(leader.Group.GroupEnding<GameplayController.Instance.Peloton.GroupBegining+Globals.GROUPS_MERGING_GAP*1.5f){return true;}
else{ for(int i=0;i<leader.Group.Cyclists.Count;i++){if(leader.Group.Cyclists[i]!=leader&&leader.Group.Cyclists[i].VirtualEnergy>500f){if(Mathf.Abs(leader.Position.x-leader.Group.Cyclists[i].Position.x)<Globals.GROUPS_MERGING_GAP/2){return false;}}}
return true;}
}
// Actions not listed, and listed ones whose condition did not fire, fall through to false.
// GetPossibleActions offers nothing while the cyclist is bringing supplies.
return false;}public static List<CyclistActionType> GetPossibleActions(Cyclist cyclist){if(cyclist.State.GetActionType()==CyclistActionType.RECOVER_BRING_SUPPLIES){return new List<CyclistActionType> {};}
List<CyclistActionType> actionsList=new List<CyclistActionType>();CyclistActionType currentCyclistAction=cyclist.State.GetActionType();
// The cyclist followed by the camera counts as the leader here.
var isShortTrainingOrShortMulti=GameplayController.Instance.IsPlayingShortGameplayMode;var isLeader= GameplayController.Instance.GameCamera.CameraFollowedCyclist==cyclist;
var isMainGroup=!cyclist.IsNotInMainPlayerGroup();if(isLeader&&cyclist.Group.Type==GroupType.PELOTON && !isShortTrainingOrShortMulti){actionsList.Add(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON);}
if(!isLeader&&cyclist.Group.Type==GroupType.PELOTON && !isShortTrainingOrShortMulti){if(GameplayController.Instance.ActionUpgrade_CatchEscapePossibleUphill == true
|| (cyclist.GetCurrentAverageRoadType()!=MapRoadType.HARD_ASC && cyclist.GetCurrentAverageRoadType()!=MapRoadType.LIGHT_ASC)){actionsList.Add(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);}
}
// Bring supplies needs PlayerUsedBringSupplies false and the cyclist past the
// ActionUpgrade_BringSuppliesAvailableAfter fraction of the stage (0.5 on a 1000 stage means past
// 500). It is offered only to a non-leader not in front of the main player group and not going all
// out, riding in the peloton, waiting for the next group or slipstreaming.
if(!GameplayController.Instance.PlayerUsedBringSupplies&& GameplayController.Instance.Map!=null){if(cyclist.Position.x>GameplayController.Instance.Map.LengthInSceneValue*GameplayController.Instance.ActionUpgrade_BringSuppliesAvailableAfter &&
!cyclist.IsInFrontOfMainPlayerGroup()&&!isLeader && currentCyclistAction!=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE){if(cyclist.Group.Type==GroupType.PELOTON|| currentCyclistAction==CyclistActionType.RECOVER_AWAIT_NEXT_GROUP|| currentCyclistAction==CyclistActionType.GROUP_SLIPSTREAM){
if(!isShortTrainingOrShortMulti){actionsList.Add(CyclistActionType.RECOVER_BRING_SUPPLIES);}}}}
// Paceline needs the leader in a main group outside the peloton, and not short mode, since the
// inner test repeats the short-mode check.
if(CanCyclistSprint(cyclist,currentCyclistAction)){actionsList.Add(CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE);}if(isMainGroup){if(cyclist.Group.Type!=GroupType.PELOTON||isShortTrainingOrShortMulti){if(isLeader&&!isShortTrainingOrShortMulti){actionsList.Add(CyclistActionType.GROUP_MAKE_A_PACELINE);}}}
// On ascents and descents, slipstream is offered only with the matching upgrade.
if((cyclist.Group.Type!=GroupType.PELOTON||isShortTrainingOrShortMulti)){ if(isMainGroup&&currentCyclistAction!=CyclistActionType.RECOVER_AWAIT_NEXT_GROUP){if(GameplayController.Instance.ActionUpgrade_SlipstreamPossibleUphill == true|| (cyclist.GetCurrentAverageRoadType()!=MapRoadType.HARD_ASC && cyclist.GetCurrentAverageRoadType()!=MapRoadType.LIGHT_ASC)){
if(GameplayController.Instance.ActionUpgrade_SlipstreamPossibleDownhill == true|| (cyclist.GetCurrentAverageRoadType()!=MapRoadType.HARD_DESC && cyclist.GetCurrentAverageRoadType()!=MapRoadType.LIGHT_DESC)){actionsList.Add(CyclistActionType.GROUP_SLIPSTREAM);}}}}
if(isMainGroup){ if(cyclist.Group.Type>GroupType.ATTACK|| (cyclist.Group.Type==GroupType.PELOTON&&cyclist.IsOffensive())){if(!isShortTrainingOrShortMulti){actionsList.Add(CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);}}}
// The train attack follows a running paceline, except in short mode, where the leader gets it as a
// candidate regardless.
if((cyclist.Group.Type!=GroupType.PELOTON||isShortTrainingOrShortMulti)){if(currentCyclistAction==CyclistActionType.GROUP_MAKE_A_PACELINE|| isShortTrainingOrShortMulti){if(isLeader){actionsList.Add(CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN);}}}
actionsList=ExcludeNotPossibleActions(cyclist,actionsList);return actionsList;}
public static bool CanCyclistSprint(Cyclist cyclist,CyclistActionType currentCyclistAction){var isShortTrainingOrShortMulti=GameplayController.Instance.IsPlayingShortGameplayMode;
// During a mandatory tutorial, unless tutorial V or II or short mode applies, only a cyclist whose
// data marks it as leader may sprint. Otherwise, a cyclist not already sprinting or going all out
// qualifies in short mode, or within the tile window of its approaching gate: gate tile 300 at
// tile 250 gives 50, inside the default 65.
if(!TutorialController.IsMandatoryTutorialInProgress()||TutorialController.INGAME_TUTORIAL_V||TutorialController.INGAME_TUTORIAL_II||isShortTrainingOrShortMulti){if(currentCyclistAction!=CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE&&currentCyclistAction!=CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE&&currentCyclistAction!=CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE){if(isShortTrainingOrShortMulti||cyclist.GetApproachingGate()!=null && cyclist.GetApproachingGate().StaticData.TilePosition-cyclist.GetCurrentTile()<=tilesBeforeWhereSprintWithTeammatePossible){return true;}}}else{return cyclist.Data.IsLeader();}
return false;}
/// <summary>
/// Builds a new list in the same order, leaving the input unchanged.
/// </summary>
static List<CyclistActionType> ExcludeNotPossibleActions(Cyclist cyclist,List<CyclistActionType> actionsList){List<CyclistActionType> listResult=new List<CyclistActionType>();CyclistActionType currentCyclistAction=cyclist.State.GetActionType();for (int i=0;i<actionsList.Count;i++){if(CyclistState.IsPossible(cyclist,actionsList[i]) && currentCyclistAction!=actionsList[i]){listResult.Add(actionsList[i]);}}
return listResult;}}
