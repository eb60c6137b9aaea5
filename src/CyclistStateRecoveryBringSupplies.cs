/*
 * Works in two phases. First the cyclist drifts back at half the peloton's velocity with no
 * pushing force until it is a set distance behind the peloton's end, where it takes supplies
 * itself. Then it rides at force 0.66 and every half simulated second hands supplies once to each
 * teammate in a window around it. A global flag set on entry blocks further use while it stays
 * set. It ends when no teammate is outside the window, or when the cyclist is a tile ahead of the
 * camera-followed cyclist.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Selrolor.FenvaLin;
using Selrolor.TdF;

public class CyclistStateRecoveryBringSupplies : CyclistState
{
	const float MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED = 0.5f;

	bool suppliesFetched;

	bool noOneInFrontToGiveSupliesTo;

	float updateTimer;
	float mapTileWidthCache;

	List<Cyclist> suppliesGivenToTeammates = new List<Cyclist>();

	/// <summary>
	/// The fetch point is 10 tiles / (modifier × 5) behind the peloton's end. Modifier 1 gives 2
	/// tiles, a full leveling ratio gives 2 and so 1 tile, and the tutorial's 10 gives 0.2 tiles.
	/// </summary>
	float positionOfSuppliesAfterPelotonModifier = 1f;

	public CyclistStateRecoveryBringSupplies(Cyclist cyclistReference) : base(cyclistReference)
	{
		action = CyclistActionType.RECOVER_BRING_SUPPLIES;
		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		positionOfSuppliesAfterPelotonModifier = 1f;
		if (cyclistReference.IsPlayerCyclist)
		{
			var l = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.RECOVER_BRING_SUPPLIES);
			positionOfSuppliesAfterPelotonModifier = l != null ?
				l.GetCurrentEffect(0) / (float)l.GetTotalEffectValue(0) + 1f : 1f;

			if (GameplayController.Instance.IsTutorial)
			{
				positionOfSuppliesAfterPelotonModifier = 10f;
			}
		}
	}

	public bool SuppliesFetched { get { return suppliesFetched; } }

	public override void OnEnterState()
	{
		GameplayController.Instance.PlayerUsedBringSupplies = true;
	}

	public override void UpdateState()
	{
		if (suppliesFetched)
		{
			forceFactor = 0.66f;

			updateTimer -= UnityEngine.Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

			// updateTimer starts at 0, so the first handover check runs on the first frame after
			// fetching; adding 0.5 keeps any overshoot.
			if (updateTimer <= 0)
			{
				updateTimer += 0.5f;

				noOneInFrontToGiveSupliesTo = true;
				for (int i = 0; i < cyclist.Team.Cyclists.Count; i++)
				{
					var c = cyclist.Team.Cyclists[i];
					if (c != cyclist)
					{
						// The window runs from 4 tiles ahead to just under 10 tiles behind. Each
						// teammate inside it gets supplies once, and any teammate outside keeps
						// the flag false, so the state keeps waiting.
						if (c.Position.x - mapTileWidthCache * 4f <= cyclist.Position.x)
						{
							if (c.Position.x > cyclist.Position.x - mapTileWidthCache * 10f)
							{
								if (!suppliesGivenToTeammates.Contains(c))
								{
									c.GiveSupplies();
									suppliesGivenToTeammates.Add(c);
								}
								continue;
							}
						}
						noOneInFrontToGiveSupliesTo = false;
					}
				}
			}
		}
		else
		{
			if (cyclist.Position.x <= GameplayController.Instance.Peloton.GroupEnding - ((mapTileWidthCache * 10f) / (positionOfSuppliesAfterPelotonModifier * 5f)))
			{
				suppliesFetched = true;
				cyclist.GiveSupplies();
			}

			forceFactor = 0f;

			wantedVelocity = GameplayController.Instance.Peloton.Velocity * MINIMUM_SPEED_RELATIVE_TO_GROUP_SPEED;
		}
		base.UpdateState();
	}

	public override bool IsPossible()
	{
		return (!GameplayController.Instance.PlayerUsedBringSupplies && cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsFailed()
	{
		// Failure is possible only after supplies are fetched; during the drift back, an energy
		// shortage does not end the state.
		return (suppliesFetched && !cyclist.EnoughEnergyForAction(action));
	}

	protected override bool IsCompleted()
	{
		return suppliesFetched && (noOneInFrontToGiveSupliesTo || GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x + mapTileWidthCache * 1f <= cyclist.Position.x);
	}

	protected override CyclistState GetFallbackState()
	{
		return new CyclistStateGroupShareEffort(cyclist, false);
	}
}
