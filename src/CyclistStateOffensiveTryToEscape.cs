/*
 * Attacks off the group at force factor 0.5 for at most 25 seconds of simulated time. Once per
 * simulated second it measures the gap back to the nearest group whose front is behind the cyclist
 * and which holds more than half the starting group's count. It succeeds when that gap reaches 35
 * road-tile widths and its own group has shrunk to at most that half. It fails when the timer runs
 * out or energy is short.
 */
using System.Linq;

public class CyclistStateOffensiveTryToEscape : CyclistState
{
	public const float MAXIMUM_ESCAPE_TIME = 25f;
	const float ESCAPE_UPDATE_TIME = 1f;
	int previousGroupCyclistCount;
	float distanceToTheGroup;
	float escapeTimer;
	float escapeUpdateTimer;
	float mapTileWidthCache;

	float defaultForceFactor;

	public CyclistStateOffensiveTryToEscape(Cyclist cyclistReference) : base(cyclistReference)
	{
		action = CyclistActionType.OFFENSIVE_TRY_ESCAPE;
		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
		// The starting group size feeds both checks; with integer division, 9 gives a half of 4,
		// so chasing groups need 5 or more cyclists.
		previousGroupCyclistCount = cyclist.Group.Cyclists.Count;

		defaultForceFactor = 0.5f;
		forceFactor = defaultForceFactor;

		escapeTimer = MAXIMUM_ESCAPE_TIME;
		escapeUpdateTimer = ESCAPE_UPDATE_TIME;
		distanceToTheGroup = 0f;
	}

	public override void UpdateState()
	{
		float fastForwardModifier = UnityEngine.Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
		escapeTimer -= fastForwardModifier;
		escapeUpdateTimer -= fastForwardModifier;

		if (escapeUpdateTimer <= 0)
		{
			escapeUpdateTimer = ESCAPE_UPDATE_TIME;
			if (cyclist != null)
			{
				var groupsBehind = GameplayController.Instance.Groups.FindAll(g => g.GroupBegining < cyclist.Position.x && g.Cyclists.Count > (previousGroupCyclistCount / 2));

				if (groupsBehind != null && groupsBehind.Count > 0)
				{
					groupsBehind = groupsBehind.OrderByDescending(g => g.GroupBegining).ToList();
				}

				if (groupsBehind != null && groupsBehind.Count > 0)
				{
					distanceToTheGroup = cyclist.Position.x - groupsBehind[0].GroupBegining;
				}
				else
				{
					// With no qualifying chasing group the gap stays 0, which keeps IsCompleted
					// false.
					distanceToTheGroup = 0f;
				}
			}
			else
			{
				distanceToTheGroup = 0f;
			}
		}

		base.UpdateState();
	}

	public override bool IsPossible()
	{
		// Allowed only from a group of at least two cyclists.
		return (cyclist.Group.Cyclists.Count > 1 && cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsFailed()
	{
		return escapeTimer < 0 || !cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsCompleted()
	{
		return distanceToTheGroup >= MINIMUM_DISTANCE_TO_THE_GROUP_FOR_SUCCESSFUL_ESCAPE_IN_TILES * mapTileWidthCache && !(cyclist.Group.Cyclists.Count > previousGroupCyclistCount / 2);
	}

	protected override CyclistState GetFallbackState()
	{
		return new CyclistStateGroupShareEffort(cyclist, false);
	}

	const float MINIMUM_DISTANCE_TO_THE_GROUP_FOR_SUCCESSFUL_ESCAPE_IN_TILES = 35f;
}
