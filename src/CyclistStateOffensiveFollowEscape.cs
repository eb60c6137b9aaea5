/*
 * Makes a cyclist chase the rider furthest up the road among those at least 2 tile widths ahead
 * that are attacking or belong to a group starting further forward. The target is fixed when the
 * state is built, and the cyclist pushes with force 0.7 until reaching the target's x. It fails
 * when energy runs out, after 30 seconds, or, if it began in the peloton, when it drops more than
 * the splitting gap behind the peloton's front. Both success and failure lead to sharing effort.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CyclistStateOffensiveFollowEscape : CyclistState
{
    public const float FOLLOW_ESCAPE_MAX_TIME = 30.000002f;

    private Cyclist targetCyclist;
    private float mapTileWidthCache;
    private float defaultForceFactor;
    private float timer;
    private bool actionStartedInPeloton;

    public CyclistStateOffensiveFollowEscape(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE;
        defaultForceFactor = 0.7f;
        forceFactor = defaultForceFactor;

        // Captured once, so the peloton-gap rule still applies after the cyclist has left the
        // peloton.
        actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        targetCyclist = FindFollowEscapeTargetCyclist(cyclistReference, mapTileWidthCache);
        timer = FOLLOW_ESCAPE_MAX_TIME;
    }

    public override void OnEnterState()
    {
    }

    public override void UpdateState()
    {
        timer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        forceFactor = defaultForceFactor;

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return targetCyclist != null && cyclist.EnoughEnergyForAction(action) && (!actionStartedInPeloton || (actionStartedInPeloton && cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP));
    }

    protected override bool IsFailed()
    {
        return targetCyclist == null || !cyclist.EnoughEnergyForAction(action) || timer <= 0 || (actionStartedInPeloton && cyclist.Position.x < GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP);
    }

    protected override bool IsCompleted()
    {
        // Success once the cyclist's x is level with or past the target's.
        return targetCyclist.Position.x <= cyclist.Position.x;
    }

    protected override CyclistState GetFallbackStateInCaseOfSuccess()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    public static Cyclist FindFollowEscapeTargetCyclist(Cyclist cyclist, float mapTileWidthCache)
    {
        // Same-group riders qualify only through IsOffensive; other groups' riders also qualify
        // when their group starts further forward.
        List<Cyclist> possibleFollowTargets = GameplayController.Instance.Cyclists.FindAll(c => c.Position.x > cyclist.Position.x + mapTileWidthCache * 2f && (c.IsOffensive() || (c.Group != cyclist.Group && c.Group.GroupBegining > cyclist.Group.GroupBegining))).OrderByDescending(c => c.Position.x).ToList();

        if(possibleFollowTargets.Count > 0)
        {
            var targetCyclist = possibleFollowTargets[0];
            float distanceToFollowTargetCyclist = targetCyclist.Position.x - cyclist.Position.x;
            // A non-positive distance is reported through Helpers.AssertError and yields null.
            if(distanceToFollowTargetCyclist > 0)
            {
                return targetCyclist;
            }
            else
            {
                Helpers.AssertError(false, "CyclistStateOffensiveFollowEscape::FindFollowEscapeTargetCyclist distance to target cyclist is wrong: " + distanceToFollowTargetCyclist);
            }
        }

        return null;
    }
}
