using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A leader gathers his teammates of the same group in a line in front of him to prepare a
/// sprint. The teammates reuse this class with the team leader set (the helper action) and hold
/// their place in the train, one after the other ahead of the leader.
/// </summary>
public class CyclistStateSprintingCreateTrain : CyclistState
{
    protected Cyclist teamLeader;
    protected List<Cyclist> helpingCyclists = new List<Cyclist>();
    protected float mapTileWidthCache;

    public CyclistStateSprintingCreateTrain(Cyclist cyclistReference, Cyclist _teamLeader = null) : base(cyclistReference)
    {
        teamLeader = _teamLeader;
        if (teamLeader == null && cyclistReference.Team != null)
        {
            // A rider asked to lead while a teammate of his group already leads such a train
            // joins that train instead.
            Cyclist leading = cyclistReference.Team.Cyclists.Find(c => c != cyclistReference && c.Group == cyclistReference.Group && c.State != null && c.State.GetType() == GetType() && ((CyclistStateSprintingCreateTrain)c.State).IsLeader);
            if (leading != null)
            {
                teamLeader = leading;
                CyclistStateSprintingCreateTrain leadingState = (CyclistStateSprintingCreateTrain)leading.State;
                if (!leadingState.helpingCyclists.Contains(cyclistReference))
                    leadingState.helpingCyclists.Add(cyclistReference);
            }
        }
        action = teamLeader == null ? CyclistActionType.SPRINTING_CREATE_TRAIN : CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER;
        wantedVelocityNotDependantOnSlopes = false;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
    }

    protected bool IsLeader { get { return teamLeader == null; } }

    public List<Cyclist> HelpingCyclists { get { return helpingCyclists; } }

    public override void OnEnterState()
    {
        if (IsLeader)
        {
            helpingCyclists = FindHelpingCyclists(cyclist);
            for (int i = 0; i < helpingCyclists.Count; i++)
                helpingCyclists[i].State = CreateHelperState(helpingCyclists[i], cyclist);
        }
    }

    protected virtual CyclistState CreateHelperState(Cyclist helper, Cyclist leader)
    {
        return new CyclistStateSprintingCreateTrain(helper, leader);
    }

    /// <summary>
    /// Teammates riding in the leader's group with energy left for the action.
    /// </summary>
    public static List<Cyclist> FindHelpingCyclists(Cyclist leader)
    {
        List<Cyclist> helpers = new List<Cyclist>();
        if (leader.Team == null)
            return helpers;
        for (int i = 0; i < leader.Team.Cyclists.Count; i++)
        {
            Cyclist c = leader.Team.Cyclists[i];
            if (c != leader && !c.Finished && c.Group == leader.Group && c.EnoughEnergyForAction(CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER)
                && c.State.GetActionType() != CyclistActionType.RECOVER_BRING_SUPPLIES && c.State.GetActionType() != CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD)
                helpers.Add(c);
        }
        return helpers;
    }

    /// <summary>
    /// The place in the train: helpers in front of the leader in order, the leader last.
    /// </summary>
    protected float GetTargetPosition()
    {
        if (IsLeader)
            return cyclist.Group.GroupBegining - (helpingCyclists.Count > 0 ? helpingCyclists.Count * mapTileWidthCache * 0.2f : 0f);
        CyclistStateSprintingCreateTrain leaderState = teamLeader.State as CyclistStateSprintingCreateTrain;
        int index = leaderState != null ? leaderState.HelpingCyclists.IndexOf(cyclist) : 0;
        int count = leaderState != null ? leaderState.HelpingCyclists.Count : 1;
        return teamLeader.Position.x + (count - Mathf.Max(0, index)) * mapTileWidthCache * 0.2f;
    }

    public override void UpdateState()
    {
        float distance = GetTargetPosition() - cyclist.Position.x;
        float multiplier = Mathf.Clamp(distance / mapTileWidthCache + 1f, 0.85f, 1.2f);
        wantedVelocity = cyclist.Group.Velocity * multiplier;
        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        if (!cyclist.EnoughEnergyForAction(action))
            return true;
        return !IsLeader && (teamLeader.Finished || !(teamLeader.State is CyclistStateSprintingCreateTrain) || teamLeader.Group != cyclist.Group);
    }

    protected override bool IsCompleted()
    {
        return false;
    }

    protected override CyclistState GetFallbackState()
    {
        if (cyclist.Group.Type == GroupType.PELOTON)
            return new CyclistStateGroupMatchPace(cyclist);
        return new CyclistStateGroupShareEffort(cyclist, false);
    }
}
