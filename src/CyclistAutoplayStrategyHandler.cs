/*
 * Base for autoplay strategies. Every 2 seconds of game time, revalidation refreshes the point of
 * interest and rival from AIManager and then calls the overridable DecideWhatActionToTake.
 */
using UnityEngine;namespace Selrolor.TdF{public class CyclistAutoplayStrategyHandler:CyclistStrategyHandler{protected float actionRevalidationTime;protected float actionRevalidationTimer;public CyclistAutoplayStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival):base(cyclist,objective,poi,rival){actionRevalidationTime=2f;actionRevalidationTimer=0;}
public override void Setup(){base.Setup();IsStrategyExecutor=true;}
public override void Reset(){base.Reset();actionRevalidationTimer=actionRevalidationTime;}
/// <summary>
/// Scaling by the fast-forward speed keeps the interval in game time. While autoplay is off,
/// RevalidateAction returns before resetting the timer, so it is retried every frame.
/// </summary>
public override void Update(){base.Update();actionRevalidationTimer-=Time.deltaTime*GameplayController.Instance.GetFastForwardingSpeed();
if(actionRevalidationTimer<=0){RevalidateAction();}else if (Poi!=null){float poiDistance=Poi.GetPosition().x-cyclist.Position.x;
// An offensive cyclist that has passed its point of interest drops it and revalidates at once
// instead of waiting for the timer.
if (cyclist.IsOffensive()&&poiDistance<=0){Poi=null;actionRevalidationTimer=actionRevalidationTime;RevalidateAction(false);}}}
public override bool ActionFinished(CyclistActionType action){return false;}public override void RevalidateAction(bool actionFinished=false){
if(!GameplayController.Instance.AutoplayOn){return;}
actionRevalidationTimer=actionRevalidationTime;base.RevalidateAction(actionFinished);Poi=AIManager.GetPointOfInterest(Objective,cyclist);Rival=AIManager.GetRival(Objective,cyclist);DecideWhatActionToTake(actionFinished);
}
protected virtual void DecideWhatActionToTake(bool actionFinished){
   if (!GameplayController.Instance.AutoplayOn){return;}}}}
