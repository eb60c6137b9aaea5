/*
 * Simulates one cyclist's forward motion and sideways lane movement along the map's road, and
 * writes its state into three grids that every instance shares through static fields. The
 * constructor caches the map, the grids and the weather and booster multipliers. Update adds to
 * ForwardVelocity using the signed net force left by its previous call, moves the rider and steers
 * it between lanes using the blockage, velocity and slipstream grids. It ends by computing a new
 * net force from gravity, drag and pedalling. LateUpdate then recomputes tile and lane and adds
 * this rider's slipstream, blockage count and velocity to the grids, so the grids Update reads
 * hold what the LateUpdate calls wrote.
 */
using System;
using UnityEngine;
using Selrolor.TdF;

public class CyclistPhysicsHandler
{
    private Cyclist cyclist;
    public Group Group;
    /// <summary>
    /// Pedalling force chosen at the end of Update, pointing along the road; for a held-back rider
    /// outside the peloton it is set to zero whenever it would point backward.
    /// </summary>
    private Vector2 forceVector;
    /// <summary>
    /// Magnitude of forceVector when its x points forward, 0 otherwise; refreshed at the end of
    /// Update.
    /// </summary>
    public float ForceVectorMagnitudeCache;
    /// <summary>
    /// Signed magnitude of the net force, positive when its x points forward, which the next Update
    /// call adds to ForwardVelocity.
    /// </summary>
    private float forceAbsoluteValue;
    public float ForwardVelocity;
    /// <summary>
    /// Lane the rider steers toward when 0 or more; a negative value leaves steering to the traffic
    /// and velocity rules in Update.
    /// </summary>
    public int TargetLane = -1;
    public float _forwardPosition;
    /// <summary>
    /// Tile seen at the last road-type lookup; Reset sets -1, which differs from any tile 0 or
    /// above, so the first LateUpdate looks up road types.
    /// </summary>
    public int PreviousTile;
    public int CurrentTile;
    private MapRoadType currentRoadType;
    private MapRoadType currentAverageRoadType;
    public float RoadLaneChangeVelocity;
    public float RoadLaneChangeAcceleration;
    public float _roadLanePosition;
    public int CurrentRoadLane;
    private Vector2 _position;
    private Transform transformCache;
    private bool shouldIgnoreOtherCyclistsWhenEscaping;
    private bool shouldIgnoreOtherCyclistsWhenCachingEscape;
    /// <summary>
    /// Shared by all instances and overwritten by every constructor; the tile count is twice the
    /// map's LengthInTiles, which is why road types are looked up at CurrentTile / 2.
    /// </summary>
    private static Map mapCache;
    private static int mapLengthInTilesCache;
    /// <summary>
    /// Grids shared by all instances, stored lane by lane: the cell for a tile and a lane from 0 to
    /// 8 is tile + lane * mapLengthInTilesCache. The first accumulates slipstream, the second
    /// counts riders per cell and the third holds the last velocity written into a cell.
    /// </summary>
    private static int[] cyclistsAirResistanceBubbleArrayPointer;
    private static int[] cyclistsRoadBlockageArrayPointer;
    private static float[] cyclistsOnRoadVelocityArrayPointer;
    private static int harderToRideInHowSmallGroups;
    private static float ingameClimbersGravityImpact;
    /// <summary>
    /// These multipliers and the slow-down factor are only assigned while a player cyclist is being
    /// constructed, from the player's upgrade and booster data.
    /// </summary>
    private static float slowDownWhenPerformingSlowDownAction;
    private static float speedMultiplierWhenUsingCannonBall;
    private static float speedMultiplierWhenUsingTeamMorale;
    private static float speedMultiplierWhenUsingTeamTrial;
    private static float speedMultiplierWhenUsingShark;
    private static float speedMultiplierWhenUsingFlatTire;
    private static float speedMultiplierWhenUsingPoliceman;
    private static float speedMultiplierWhenUsingAllies;
    private static float weatherImpactOnVelocity;
    private static float weatherUpgradeImpactOnVelocity;

    public CyclistPhysicsHandler(Cyclist _cyclist)
    {
        this.cyclist = _cyclist;
        this.transformCache = cyclist.transform;
        CyclistPhysicsHandler.mapCache = GameplayController.Instance.Map;
        // Grid rows and every tile bounds check in this class use this doubled length.
        CyclistPhysicsHandler.mapLengthInTilesCache = CyclistPhysicsHandler.mapCache.LengthInTiles * 2;
        CyclistPhysicsHandler.cyclistsAirResistanceBubbleArrayPointer = GameplayController.Instance.Adaptee.CyclistsAirResistanceBubbleArray;
        CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer = GameplayController.Instance.Adaptee.CyclistsRoadBlockageArray;
        CyclistPhysicsHandler.cyclistsOnRoadVelocityArrayPointer = GameplayController.Instance.Adaptee.CyclistsOnRoadVelocityArray;
        // Weather speed influence is scaled by 0.2 and clamped to ±0.2; an influence of 0.5 gives
        // 0.1, so movement speed is multiplied by 1.1 in Update.
        CyclistPhysicsHandler.weatherImpactOnVelocity = Mathf.Min(0.2f, Mathf.Max(-0.2f, GameplayController.Instance.SelectedWeather.SpeedInfluence * 0.2f));
        CyclistPhysicsHandler.harderToRideInHowSmallGroups = SimpleBalanceData.HARDER_TO_RIDE_GROUP_QUANTITY;
        CyclistPhysicsHandler.ingameClimbersGravityImpact = 0.2f;
        if (this.cyclist.IsPlayerCyclist)
        {
            ActionLevelingData playerSlowDownActionData = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);
            // With no upgrade data the ratio is 1, giving 0.75 - 0.3 = 0.45; a half-upgraded
            // action (ratio 0.5) gives 0.6. The result scales distance covered while the rider's
            // group is being slowed down.
            float slowDownUpgradeRatio = (playerSlowDownActionData != null) ? (playerSlowDownActionData.GetCurrentEffect(4) / (float)playerSlowDownActionData.GetTotalEffectValue(4)) : 1f;
            CyclistPhysicsHandler.slowDownWhenPerformingSlowDownAction = 0.75f - slowDownUpgradeRatio * 0.3f;
            CyclistPhysicsHandler.speedMultiplierWhenUsingCannonBall = BoosterStaticData.GetBoosterModifier(BoosterType.BOOSTER_TYPE_1_CANNONBALL);
            CyclistPhysicsHandler.speedMultiplierWhenUsingTeamMorale = BoosterStaticData.GetBoosterModifier(BoosterType.BOOSTER_TYPE_2_TEAM_MORALE);
            CyclistPhysicsHandler.speedMultiplierWhenUsingTeamTrial = BoosterStaticData.GetBoosterModifier(BoosterType.BOOSTER_TYPE_3_TEAM_TRIAL);
            CyclistPhysicsHandler.speedMultiplierWhenUsingShark = BoosterStaticData.GetBoosterModifier(BoosterType.BOOSTER_TYPE_5_SHARK);
            CyclistPhysicsHandler.speedMultiplierWhenUsingFlatTire = BoosterStaticData.GetBoosterModifier(BoosterType.BOOSTER_TYPE_7_FLAT_TIRE);
            CyclistPhysicsHandler.speedMultiplierWhenUsingPoliceman = BoosterStaticData.GetBoosterModifier(BoosterType.BOOSTER_TYPE_8_POLICEMAN);
            CyclistPhysicsHandler.speedMultiplierWhenUsingAllies = BoosterStaticData.GetBoosterModifier(BoosterType.BOOSTER_TYPE_9_ALLIES);
            WeatherLevelingData weatherUpgradeData = Singleton<ServiceLocator>.Instance.Weather.GetData_AllowNull(GameplayController.Instance.SelectedWeather.WeatherType);
            // Upgrade progress (current over total effect) times 0.2, clamped to ±0.2, is applied
            // in Update on top of the plain weather factor; with no data it adds nothing.
            CyclistPhysicsHandler.weatherUpgradeImpactOnVelocity = ((weatherUpgradeData != null) ? Mathf.Min(0.2f, Mathf.Max(-0.2f, weatherUpgradeData.GetCurrentEffect(false) / (float)weatherUpgradeData.GetTotalEffectValue(false) * 0.2f)) : 0f);
        }
        ActionLevelingData escapeActionData = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON);
        ActionLevelingData slowDownActionData = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull(CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD);
        // Only an action whose current effect reaches its total lets the player ignore blocking
        // riders during the matching escape or slow-down actions in Update.
        this.shouldIgnoreOtherCyclistsWhenEscaping = (escapeActionData != null && escapeActionData.GetCurrentEffect(0) >= escapeActionData.GetTotalEffectValue(0));
        this.shouldIgnoreOtherCyclistsWhenCachingEscape = (slowDownActionData != null && slowDownActionData.GetCurrentEffect(0) >= slowDownActionData.GetTotalEffectValue(0));
    }

    public float ForwardPosition
    {
        get
        {
            return this._forwardPosition;
        }
        set
        {
            this._forwardPosition = value;
        }
    }

    public float RoadLanePosition
    {
        get
        {
            return this._roadLanePosition;
        }
        set
        {
            this._roadLanePosition = value;
        }
    }

    public Vector2 Position
    {
        get
        {
            return this._position;
        }
        set
        {
            // A NaN forward position is logged and replaced with 999999 so the transform never
            // receives NaN.
            float forwardPosition = 999999f;
            if (float.IsNaN(value.x))
            {
                Debug.LogError("ERROR ON CYCLIST: " + cyclist.gameObject.name + " - action: " + cyclist.State.GetActionType());
            }
            else
            {
                forwardPosition = value.x;
            }
            this.ForwardPosition = forwardPosition;
            this.RoadLanePosition = value.y;
            this._position = new Vector2(this.ForwardPosition, value.y);
            // Height follows the road profile at the forward position, raised by the lane offset
            // and lowered by a fixed offset.
            float height = CyclistPhysicsHandler.mapCache.GetRoadHeight(this.ForwardPosition) + value.y - 1.62f;
            // Depth sorts riders by lane first and by AssignedId within a lane: lane position 1.0
            // with id 3 gives 10030. Negative lane positions count as 0.
            float sortingDepth = ((value.y < 0f) ? 0f : value.y) * 10000f + cyclist.AssignedId * 10f;
            this.transformCache.localPosition = new Vector3(this.ForwardPosition - 0.61f, height, sortingDepth);
            // Update reads this rotation back to derive slope forces, so the Position assignment
            // there must come before the force calculation.
            this.transformCache.localEulerAngles = new Vector3(0f, 0f, CyclistPhysicsHandler.mapCache.GetRoadTilt(this.ForwardPosition));
        }
    }

    public void Setup()
    {
    }

    /// <summary>
    /// Returns the handler to its starting state: flat road types, zero forces and lane motion, a
    /// starting velocity of 60 and membership of the peloton.
    /// </summary>
    public void Reset()
    {
        this.forceVector = default(Vector2);
        this.forceAbsoluteValue = 0f;
        this.ForwardVelocity = 60f;
        this.PreviousTile = -1;
        this.CurrentTile = 0;
        this.RoadLaneChangeAcceleration = 0f;
        this.RoadLaneChangeVelocity = 0f;
        this.CurrentRoadLane = 0;
        this.currentRoadType = MapRoadType.FLAT;
        this.currentAverageRoadType = MapRoadType.FLAT;
        this.Group = GameplayController.Instance.Peloton;
    }

    /// <summary>
    /// Once finished, the rider moves on at its last ForwardVelocity with no force, lane or booster
    /// changes, and the group slow-down factor is not applied.
    /// </summary>
    public void UpdateWhenFinished()
    {
        if (cyclist.Finished)
        {
            float scaledDeltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
            this.Position += new Vector2(this.CalculatePositionDeltaFromVelocity(this.ForwardVelocity, scaledDeltaTime, false), 0f);
        }
    }

    public void Update()
    {
        if (cyclist.Finished)
        {
            return;
        }
        // Game time is scaled by the fast-forward speed, so every integration step below speeds up
        // together.
        float scaledDeltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        // Without acceleration the lane velocity loses 2 × dt of itself per call: 1.0 with dt 0.1
        // becomes 0.8. A negative velocity gives a negative result and is set straight to 0.
        if (this.RoadLaneChangeAcceleration == 0f)
        {
            float laneVelocityDecay = this.RoadLaneChangeVelocity * scaledDeltaTime * 2f;
            this.RoadLaneChangeVelocity = ((this.RoadLaneChangeVelocity - laneVelocityDecay >= 0f) ? (this.RoadLaneChangeVelocity - laneVelocityDecay) : 0f);
        }
        else
        {
            this.RoadLaneChangeVelocity += this.RoadLaneChangeAcceleration * scaledDeltaTime;
        }
        // speedModifier is the skill-set modifier times, for players only, the action upgrade and
        // the team compatibility boost; it scales acceleration here and the drag factor further
        // down.
        float actionUpgradeInfluence = cyclist.IsPlayerCyclist ? this.GetActionUpgradeInflucence(cyclist) : 1f;
        float speedModifier = Helpers.GetCorrectSkillSetSpeedModificator(cyclist) * actionUpgradeInfluence;
        if (cyclist.IsPlayerCyclist)
        {
            speedModifier *= GameplayController.Instance.PlayerTeamCompatibilitySpeedBoost;
        }
        // forceAbsoluteValue comes from the previous Update call, so velocity responds one call
        // after a force change. Example: force 200, dt 0.02 and modifier 1 add 0.4.
        this.ForwardVelocity += this.forceAbsoluteValue * scaledDeltaTime * 0.1f * speedModifier;
        // Velocity stays within 24..1000; going above 1000 is logged.
        if (this.ForwardVelocity < 24f)
        {
            this.ForwardVelocity = 24f;
        }
        if (this.ForwardVelocity > 1000f)
        {
            Debug.LogError("CyclistPhysicsHandler::Update - valocity too big: " + this.ForwardVelocity);
            this.ForwardVelocity = 1000f;
        }
        // effectiveVelocity only moves the rider this call; ForwardVelocity keeps the unmodified
        // value used for drag and braking below.
        float effectiveVelocity = this.ForwardVelocity;
        effectiveVelocity *= 1f + CyclistPhysicsHandler.weatherImpactOnVelocity;
        if (cyclist.IsPlayerCyclist)
        {
            CyclistActionType actionType = cyclist.State.GetActionType();
            if (actionType != CyclistActionType.START && actionType != CyclistActionType.GROUP_REACH_FRONT)
            {
                effectiveVelocity *= 1f + CyclistPhysicsHandler.weatherUpgradeImpactOnVelocity;
            }
        }
        // The 180 cap comes before the booster multipliers, so an active booster can push movement
        // speed past 180.
        if (effectiveVelocity > 180f)
        {
            effectiveVelocity = 180f;
        }
        if (cyclist.IsPlayerCyclist && GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_1_CANNONBALL) && cyclist == GameplayController.Instance.Adaptee.GetBoosterTargetCyclist(BoosterType.BOOSTER_TYPE_1_CANNONBALL))
        {
            effectiveVelocity *= CyclistPhysicsHandler.speedMultiplierWhenUsingCannonBall;
        }
        if (cyclist.IsPlayerCyclist && GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_2_TEAM_MORALE))
        {
            effectiveVelocity *= CyclistPhysicsHandler.speedMultiplierWhenUsingTeamMorale;
        }
        if (cyclist.IsPlayerCyclist && GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_3_TEAM_TRIAL))
        {
            effectiveVelocity *= CyclistPhysicsHandler.speedMultiplierWhenUsingTeamTrial;
        }
        if (cyclist.IsPlayerCyclist && GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_5_SHARK) && cyclist == GameplayController.Instance.Adaptee.GetBoosterTargetCyclist(BoosterType.BOOSTER_TYPE_5_SHARK) && cyclist.IsGoingDownHill())
        {
            effectiveVelocity *= CyclistPhysicsHandler.speedMultiplierWhenUsingShark;
        }
        if (!cyclist.IsPlayerCyclist && GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_7_FLAT_TIRE))
        {
            effectiveVelocity *= CyclistPhysicsHandler.speedMultiplierWhenUsingFlatTire;
        }
        // The allies boost reaches peloton riders that are not on an offensive action, plus the
        // allies target itself when it rides in the peloton.
        if (cyclist.Group.Type == GroupType.PELOTON)
        {
            if (!cyclist.IsOffensive() || cyclist == GameplayController.Instance.Adaptee.GetBoosterTargetCyclist(BoosterType.BOOSTER_TYPE_9_ALLIES))
            {
                if (GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_9_ALLIES))
                {
                    effectiveVelocity *= CyclistPhysicsHandler.speedMultiplierWhenUsingAllies;
                }
            }
        }
        // Lane position is clamped to 0..2.3, which the lane conversion maps to lanes 0 to 8.
        this.Position = new Vector2(this.ForwardPosition + this.CalculatePositionDeltaFromVelocity(effectiveVelocity, scaledDeltaTime, cyclist.Group.IsGroupBeingSlowedDown), Mathf.Min(2.3f, Mathf.Max(0f, this.RoadLanePosition + this.RoadLaneChangeVelocity * scaledDeltaTime)));
        bool isHeldBack = false;
        // Blockage checks read the next tile too, so they run only for tiles 1 to length − 4;
        // elsewhere lane acceleration is reset to 0.
        if (this.CurrentTile > 0 && this.CurrentTile < CyclistPhysicsHandler.mapLengthInTilesCache - 3)
        {
            // Each rider adds one to its own cell in LateUpdate, so a count above 1 on the current
            // cell means another rider shares it; a rider in the next tile also blocks, unless
            // this peloton rider may reposition easily.
            bool isLaneBlocked = CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + this.CurrentRoadLane * CyclistPhysicsHandler.mapLengthInTilesCache] > 1;
            if (cyclist.Group.Type != GroupType.PELOTON || !cyclist.ShouldEasilyRepositionInPeloton())
            {
                isLaneBlocked = (isLaneBlocked || CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + 1 + this.CurrentRoadLane * CyclistPhysicsHandler.mapLengthInTilesCache] > 0);
            }
            if (cyclist.IsPlayerCyclist)
            {
                CyclistActionType actionType = cyclist.State.GetActionType();
                // Player riders ignore blocking in the tutorial, while the camera follows them in
                // a team action or a behind-sprint, and during escape or slow-down actions whose
                // data is fully upgraded.
                if (GameplayController.Instance.IsTutorial || (GameplayController.Instance.GameCamera.CameraFollowedCyclist == cyclist && (cyclist.IsInTeamAction() || actionType == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE)) || (actionType == CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON && this.shouldIgnoreOtherCyclistsWhenEscaping) || (actionType == CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER && this.shouldIgnoreOtherCyclistsWhenEscaping) || (actionType == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD && this.shouldIgnoreOtherCyclistsWhenCachingEscape))
                {
                    isLaneBlocked = false;
                }
            }
            if (isLaneBlocked)
            {
                // Sidestep only into a different lane that is empty on the current tile and, for
                // offensive riders, only once they are ahead of the peloton's front.
                int lessCrowdedLane = PhysicsHelpers.WhichRoadLaneIsLessCrowded(this.CurrentRoadLane, this.CurrentTile, CyclistPhysicsHandler.mapLengthInTilesCache, CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer, 1);
                int ridersOnLessCrowdedLane = CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + lessCrowdedLane * CyclistPhysicsHandler.mapLengthInTilesCache];
                if (lessCrowdedLane != this.CurrentRoadLane && ridersOnLessCrowdedLane == 0 && (!cyclist.IsOffensive() || cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining))
                {
                    if (lessCrowdedLane > this.CurrentRoadLane)
                    {
                        this.RoadLaneChangeAcceleration = 0.25f;
                    }
                    else
                    {
                        this.RoadLaneChangeAcceleration = -0.25f;
                    }
                }
                else if ((!cyclist.IsOffensive() && cyclist.State.GetActionType() != CyclistActionType.START) || cyclist.Position.x > GameplayController.Instance.Peloton.GroupBegining)
                {
                    // Riders that are not offensive and not starting, or offensive riders ahead of
                    // the peloton, repeat the lane search; failing that, they are held back only
                    // when the cell ahead holds a moving rider and they ride at 95% of its
                    // velocity or more.
                    int alternativeLane = PhysicsHelpers.WhichRoadLaneIsLessCrowded(this.CurrentRoadLane, this.CurrentTile, CyclistPhysicsHandler.mapLengthInTilesCache, CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer, 1);
                    int ridersOnAlternativeLane = CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + alternativeLane * CyclistPhysicsHandler.mapLengthInTilesCache];
                    if (alternativeLane != this.CurrentRoadLane && ridersOnAlternativeLane == 0)
                    {
                        if (alternativeLane > this.CurrentRoadLane)
                        {
                            this.RoadLaneChangeAcceleration = 0.25f;
                        }
                        else
                        {
                            this.RoadLaneChangeAcceleration = -0.25f;
                        }
                    }
                    else
                    {
                        float velocityAhead = CyclistPhysicsHandler.cyclistsOnRoadVelocityArrayPointer[this.CurrentTile + 1 + this.CurrentRoadLane * CyclistPhysicsHandler.mapLengthInTilesCache];
                        if (velocityAhead > 0f && this.ForwardVelocity >= velocityAhead * 0.95f)
                        {
                            isHeldBack = true;
                        }
                    }
                }
                else
                {
                    // Remaining cases, offensive riders behind the peloton's front or any rider in
                    // the START action, are held back and drift toward lane 0.
                    isHeldBack = true;
                    this.RoadLaneChangeAcceleration = -0.25f;
                }
            }
            else
            {
                // On a free road the rider steers toward TargetLane when one is set, and stops
                // steering once it is reached.
                this.RoadLaneChangeAcceleration = 0f;
                if (this.TargetLane >= 0)
                {
                    if (this.TargetLane < this.CurrentRoadLane)
                    {
                        this.RoadLaneChangeAcceleration = -0.25f;
                    }
                    else if (this.TargetLane > this.CurrentRoadLane)
                    {
                        this.RoadLaneChangeAcceleration = 0.25f;
                    }
                    else
                    {
                        this.RoadLaneChangeAcceleration = 0f;
                    }
                }
                else
                {
                    // Without a target, a rider under 98% of peloton velocity moves one lane
                    // lower, one over 105% moves one lane higher, and otherwise it drifts toward
                    // lane 4; each move needs the neighbouring lane free on this tile and the
                    // next. Example: with peloton velocity 50, a rider at 48 is under 49 and moves
                    // down.
                    if (this.ForwardVelocity < GameplayController.Instance.Peloton.Velocity * 0.98f)
                    {
                        if (this.CurrentRoadLane > 0)
                        {
                            if (CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + (this.CurrentRoadLane - 1) * CyclistPhysicsHandler.mapLengthInTilesCache] == 0 && CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + 1 + (this.CurrentRoadLane - 1) * CyclistPhysicsHandler.mapLengthInTilesCache] == 0)
                            {
                                this.RoadLaneChangeAcceleration = -0.25f;
                            }
                        }
                    }
                    else if (this.ForwardVelocity > GameplayController.Instance.Peloton.Velocity * 1.05f)
                    {
                        if (this.CurrentRoadLane < 8 && CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + (this.CurrentRoadLane + 1) * CyclistPhysicsHandler.mapLengthInTilesCache] == 0 && CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + 1 + (this.CurrentRoadLane + 1) * CyclistPhysicsHandler.mapLengthInTilesCache] == 0)
                        {
                            this.RoadLaneChangeAcceleration = 0.25f;
                        }
                    }
                    else if (this.CurrentRoadLane != 4)
                    {
                        if (this.CurrentRoadLane < 4)
                        {
                            if (CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + (this.CurrentRoadLane + 1) * CyclistPhysicsHandler.mapLengthInTilesCache] == 0 && CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + 1 + (this.CurrentRoadLane + 1) * CyclistPhysicsHandler.mapLengthInTilesCache] == 0)
                            {
                                this.RoadLaneChangeAcceleration = 0.25f;
                            }
                        }
                        else if (this.CurrentRoadLane > 4 && CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + (this.CurrentRoadLane - 1) * CyclistPhysicsHandler.mapLengthInTilesCache] == 0 && CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + 1 + (this.CurrentRoadLane - 1) * CyclistPhysicsHandler.mapLengthInTilesCache] == 0)
                        {
                            this.RoadLaneChangeAcceleration = -0.25f;
                        }
                    }
                    // Later assignments overwrite earlier ones, so a left-side preference and then
                    // a free lane with less air resistance take precedence over the velocity rule.
                    if (cyclist.State.TryToRideOnLeftSideOfTheRoad)
                    {
                        this.RoadLaneChangeAcceleration = 0.25f;
                    }
                    // Steers toward the lane the helper picks from the slipstream grid when it
                    // differs from the current lane and is empty on the current tile.
                    int lowestAirResistanceLane = PhysicsHelpers.WhichRoadLaneHasLowestAirResistance(this.CurrentRoadLane, this.CurrentTile, CyclistPhysicsHandler.mapLengthInTilesCache, CyclistPhysicsHandler.cyclistsAirResistanceBubbleArrayPointer, 6);
                    if (lowestAirResistanceLane != this.CurrentRoadLane && CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[this.CurrentTile + lowestAirResistanceLane * CyclistPhysicsHandler.mapLengthInTilesCache] == 0)
                    {
                        if (lowestAirResistanceLane > this.CurrentRoadLane)
                        {
                            this.RoadLaneChangeAcceleration = 0.25f;
                        }
                        else
                        {
                            this.RoadLaneChangeAcceleration = -0.25f;
                        }
                    }
                }
            }
        }
        else
        {
            this.RoadLaneChangeAcceleration = 0f;
        }
        // The tilt written by the Position setter is read back and truncated to a whole degree in
        // 0..359 to index the sine and cosine tables.
        int tiltAngle = ((int)this.transformCache.localEulerAngles.z + 360) % 360;
        float tiltSine = PhysicsHelpers.TrigonometrySineCache[tiltAngle];
        float tiltCosine = PhysicsHelpers.TrigonometryCosineCache[tiltAngle];
        Vector2 roadDirection = new Vector2(tiltCosine, tiltSine).normalized;
        // Gravity along the road is sine × 9.81 × (rider weight + bike weight) × 1.6: positive for
        // tilt angles 1 to 179 and negative for 181 to 359.
        float gravityAlongRoad = tiltSine * 9.81f * (cyclist.Data.StaticData.Weight + cyclist.BikeWeight) * 1.6f;
        if (cyclist.Data.StaticData.Type == CyclistType.CLIMBER)
        {
            // Climbers feel 0.2 of this force outside the peloton and min(1, 0.2 × 4.3) = 0.86 of
            // it inside.
            float climberGravityFactor;
            if (cyclist.Group.Type != GroupType.PELOTON)
            {
                climberGravityFactor = CyclistPhysicsHandler.ingameClimbersGravityImpact;
            }
            else
            {
                climberGravityFactor = Mathf.Min(1f, CyclistPhysicsHandler.ingameClimbersGravityImpact * 4.3f);
            }
            gravityAlongRoad *= climberGravityFactor;
        }
        // On tilt angles 1 to 179, groups of more than 3 riders add 0.7% per rider: 20 riders give
        // ×1.14.
        if (tiltAngle > 0 && tiltAngle < 180 && cyclist.Group.CyclistsCount > 3)
        {
            gravityAlongRoad *= 1f + cyclist.Group.CyclistsCount * 0.007f;
        }
        // The dancer booster's target feels no slope force at all.
        if (cyclist.IsPlayerCyclist && GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_4_DANCER) && cyclist == GameplayController.Instance.Adaptee.GetBoosterTargetCyclist(BoosterType.BOOSTER_TYPE_4_DANCER))
        {
            gravityAlongRoad = 0f;
        }
        Vector2 gravityForce = -roadDirection * gravityAlongRoad;
        // Slipstream lowers the drag coefficient; see GetAirResistanceModifier.
        float airResistanceModifier = this.GetAirResistanceModifier(this.CurrentTile, this.CurrentRoadLane);
        float dragVelocity = this.ForwardVelocity;
        // Riders flagged harder to ride, in groups smaller than the configured size, use 1.8 × (1
        // − count / size) of their velocity for drag: with size 5, 2 riders give 1.08 × and 4
        // riders give 0.36 ×.
        if (cyclist.ShouldBeHarderToRide && CyclistPhysicsHandler.harderToRideInHowSmallGroups > 0 && cyclist.Group.CyclistsCount < CyclistPhysicsHandler.harderToRideInHowSmallGroups)
        {
            float smallGroupFactor = 1f - cyclist.Group.CyclistsCount / (float)CyclistPhysicsHandler.harderToRideInHowSmallGroups;
            dragVelocity = dragVelocity * 1.8f * smallGroupFactor;
        }
        // Drag grows as the speed modifier falls: speedModifier = 1 gives 1.0, and the result is
        // clamped to 0.25..10.
        float unclampedDragFactor = (2f - speedModifier - 0.5f) * 0.5f + 0.75f;
        float dragFactor = Mathf.Min(10f, Mathf.Max(0.25f, unclampedDragFactor));
        // Drag grows with the square of velocity: 60 with no slipstream and factor 1 gives 60² ×
        // 0.05 = 180.
        float dragMagnitude = dragVelocity * dragVelocity * 0.05f * airResistanceModifier * dragFactor;
        Vector2 dragForce = -roadDirection * dragMagnitude;
        // This force exactly cancels gravity and drag, so adding it to the force from State leaves
        // only that force to change the speed.
        Vector2 resistanceCompensationForce = -(gravityForce + dragForce);
        // Held-back riders outside the peloton brake with 16 × velocity against the road
        // direction; a result whose x points backward is replaced by zero, so the rider never
        // pushes in reverse.
        if (isHeldBack && cyclist.Group.Type != GroupType.PELOTON)
        {
            float brakingMagnitude = this.ForwardVelocity * 16f;
            this.forceVector = resistanceCompensationForce - brakingMagnitude * roadDirection;
            if (this.forceVector.x <= 0f)
            {
                this.forceVector = Vector2.zero;
            }
        }
        else
        {
            // Pedalling is capped at MaxPossibleForce × 800 along the road, compared on the x
            // component.
            float maxForceMagnitude = cyclist.MaxPossibleForce * 800f;
            Vector2 maxForce = maxForceMagnitude * roadDirection;
            float predefinedForceFactor = cyclist.State.PredefinedForceFactor();
            // Held-back peloton riders aim for the group's velocity; a positive predefined factor
            // uses that fraction of the cap; otherwise State decides with -1 as target, capped
            // unless a player is in the tutorial.
            if (isHeldBack && cyclist.Group.Type == GroupType.PELOTON)
            {
                Vector2 forceToMatchGroup = cyclist.State.NeededForce(cyclist.Group.Velocity) * roadDirection + resistanceCompensationForce;
                this.forceVector = ((forceToMatchGroup.x <= maxForce.x) ? forceToMatchGroup : maxForce);
            }
            else if (predefinedForceFactor > 0f)
            {
                this.forceVector = maxForce * predefinedForceFactor;
            }
            else
            {
                Vector2 neededForce = cyclist.State.NeededForce(-1f) * roadDirection + resistanceCompensationForce;
                this.forceVector = ((neededForce.x <= maxForce.x) ? neededForce : maxForce);
                if (cyclist.IsPlayerCyclist && GameplayController.Instance.IsTutorial)
                {
                    this.forceVector = neededForce;
                }
            }
        }
        // The net force sums gravity, drag and pedalling; its signed magnitude is stored for the
        // next Update call.
        Vector2 netForce = gravityForce + dragForce + this.forceVector;
        this.ForceVectorMagnitudeCache = ((this.forceVector.x <= 0f) ? 0f : this.forceVector.magnitude);
        this.forceAbsoluteValue = ((netForce.x != 0f) ? ((netForce.x > 0f) ? netForce.magnitude : (-netForce.magnitude)) : 0f);
    }

    /// <summary>
    /// Runs after Update, so the tile, lane and grid contributions match the position the rider has
    /// just moved to.
    /// </summary>
    public void LateUpdate()
    {
        if (cyclist.Finished)
        {
            return;
        }
        this.UpdateCyclistPositionData();
    }

    /// <summary>
    /// Lanes are 0.2555 apart: lane 4 gives about 1.02. Only RoadLanePosition changes; the
    /// transform picks it up on the next Position assignment.
    /// </summary>
    public void SetRoadLane(int roadLane)
    {
        this.CurrentRoadLane = roadLane;
        this.RoadLanePosition = roadLane * 0.25555554f;
    }

    /// <summary>
    /// Scales by 3.913, which is almost 1 / 0.2555, truncates and clamps to 0..8: position 1.0
    /// gives 3.91, lane 3; 2.3 gives 9.0, clamped to lane 8.
    /// </summary>
    private int GetRoadLaneFromRoadLanePosition(float roadLanePosition)
    {
        return Mathf.Min(8, Mathf.Max(0, (int)(roadLanePosition * 3.9130435f)));
    }

    /// <summary>
    /// Team time trials scatter riders between 5 and 9 on lanes 0 to 8 (the integer Range excludes
    /// 9); time trials start at 7 on lane 4. With forceBeingFirst, the time-ranking jersey starts
    /// at 23 on lane 4, and others start at 22 on lane 1 for the sprint jersey or lane 8. Everyone
    /// else starts between 15 and 15 plus three road element widths on a random lane.
    /// </summary>
    public void SetStartPosition(bool forceBeingFirst = false)
    {
        if (GameplayController.Instance.IsTeamTimeTrial)
        {
            this.Position = new Vector2(UnityEngine.Random.Range(5f, 9f), 0f);
            this.SetRoadLane(UnityEngine.Random.Range(0, 9));
            return;
        }
        if (GameplayController.Instance.IsTimeTrial)
        {
            this.Position = new Vector2(7f, 0f);
            this.SetRoadLane(4);
            return;
        }
        if (forceBeingFirst)
        {
            this.Position = new Vector2(cyclist.Data.IsTimeRankingJerseyWearer ? 23 : 22, 0f);
            this.SetRoadLane(cyclist.Data.IsTimeRankingJerseyWearer ? 4 : (cyclist.Data.IsSprintRankingJerseyWearer ? 1 : 8));
            return;
        }
        this.Position = new Vector2(UnityEngine.Random.Range(15f, 15f + GameplayController.Instance.Map.RoadElementWidthInSceneValues * 3f), 0f);
        this.SetRoadLane(UnityEngine.Random.Range(0, 9));
    }

    /// <summary>
    /// BEHIND when the peloton's front lies ahead of this group's front; UNKNOWN without a group or
    /// peloton; otherwise the group decides.
    /// </summary>
    public GroupPositioning GetGroupPositioning()
    {
        Group peloton = GameplayController.Instance.Peloton;
        if (this.Group == null || peloton == null)
        {
            return GroupPositioning.UNKNOWN;
        }
        if (peloton.GroupBegining > this.Group.GroupBegining)
        {
            return GroupPositioning.BEHIND;
        }
        return this.Group.PositioningForCyclist(cyclist);
    }

    public MapRoadType GetCurrentAverageRoadType()
    {
        return this.currentAverageRoadType;
    }

    public MapRoadType GetCurrentRoadType()
    {
        return this.currentRoadType;
    }

    /// <summary>
    /// Road types are looked up at half the tile index, only when the tile changes, since grid
    /// tiles have double map resolution; then this rider's contributions are added to all three
    /// grids.
    /// </summary>
    private void UpdateCyclistPositionData()
    {
        this.CurrentTile = GameplayController.Instance.Map.GetRoadTileForGameplay(this.ForwardPosition);
        int newRoadLane = this.GetRoadLaneFromRoadLanePosition(this.RoadLanePosition);
        this.CurrentRoadLane = newRoadLane;
        if (this.PreviousTile != this.CurrentTile)
        {
            int positionHalfTileIndex = this.CurrentTile / 2;
            this.currentRoadType = GameplayController.Instance.Map.GetRoadType(positionHalfTileIndex);
            this.currentAverageRoadType = GameplayController.Instance.Map.GetAverageRoadType(positionHalfTileIndex);
            this.PreviousTile = this.CurrentTile;
        }
        this.UpdateAirResistanceMatrix();
        this.UpdateRoadBlockageMatrix();
        this.UpdateCyclistsOnRoadMatrix();
    }

    /// <summary>
    /// Spreads slipstream over the 6 tiles behind and 3 lanes on each side: 50 / tile distance /
    /// lane offset (offset 0 counts as 1), ×1.5 in the peloton, truncated to int. One tile behind
    /// in the same lane gets 50 (75 in the peloton); two behind and two lanes over gets 12. Riders
    /// trying to escape or giving everything leave none.
    /// </summary>
    private void UpdateAirResistanceMatrix()
    {
        CyclistActionType actionType = cyclist.State.GetActionType();
        if (actionType != CyclistActionType.OFFENSIVE_TRY_ESCAPE && actionType != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
        {
            for (int i = 1; i < 7; i++)
            {
                for (int j = -3; j <= 3; j++)
                {
                    int tileBehind = this.CurrentTile - i;
                    int lane = this.CurrentRoadLane - j;
                    if (tileBehind >= 0 && tileBehind < CyclistPhysicsHandler.mapLengthInTilesCache && lane >= 0 && lane < 9)
                    {
                        int cellIndex = tileBehind + lane * CyclistPhysicsHandler.mapLengthInTilesCache;
                        if (cellIndex >= 0)
                        {
                            if (cellIndex < CyclistPhysicsHandler.cyclistsAirResistanceBubbleArrayPointer.Length)
                            {
                                float slipstream = 50f / i;
                                slipstream /= Mathf.Abs((j == 0) ? 1 : j);
                                if (cyclist.Group.Type == GroupType.PELOTON)
                                {
                                    slipstream *= 1.5f;
                                }
                                CyclistPhysicsHandler.cyclistsAirResistanceBubbleArrayPointer[cellIndex] += (int)slipstream;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one to this rider's cell; tile 0 and tiles beyond the map are not counted, matching the
    /// self-count test in Update.
    /// </summary>
    private void UpdateRoadBlockageMatrix()
    {
        int cellIndex = -1;
        if (this.CurrentTile > 0 && this.CurrentTile < CyclistPhysicsHandler.mapLengthInTilesCache && this.CurrentRoadLane >= 0 && this.CurrentRoadLane < 9)
        {
            cellIndex = this.CurrentTile + this.CurrentRoadLane * CyclistPhysicsHandler.mapLengthInTilesCache;
        }
        if (cellIndex >= 0)
        {
            if (cellIndex < CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer.Length)
            {
                CyclistPhysicsHandler.cyclistsRoadBlockageArrayPointer[cellIndex]++;
            }
        }
    }

    /// <summary>
    /// Stores cyclist.ForwardVelocity in the rider's cell, so when several riders share a cell the
    /// last one written wins; Update reads the cell ahead to decide whether a blocked rider is held
    /// back.
    /// </summary>
    private void UpdateCyclistsOnRoadMatrix()
    {
        int cellIndex = -1;
        if (this.CurrentTile > 0 && this.CurrentTile < CyclistPhysicsHandler.mapLengthInTilesCache && this.CurrentRoadLane >= 0 && this.CurrentRoadLane < 9)
        {
            cellIndex = this.CurrentTile + this.CurrentRoadLane * CyclistPhysicsHandler.mapLengthInTilesCache;
        }
        if (cellIndex >= 0)
        {
            if (cellIndex < CyclistPhysicsHandler.cyclistsOnRoadVelocityArrayPointer.Length)
            {
                CyclistPhysicsHandler.cyclistsOnRoadVelocityArrayPointer[cellIndex] = cyclist.ForwardVelocity;
            }
        }
    }

    /// <summary>
    /// Falls linearly from 1 at zero slipstream to 0.2 at 100 or more: a value of 50 gives 1 −
    /// 0.008 × 50 = 0.6. Tiles outside 1..length − 2 and invalid lanes count as no slipstream.
    /// </summary>
    private float GetAirResistanceModifier(int currentTile, int currentRoadLane)
    {
        float minimumModifier = 0.2f;
        float maximumModifier = 1f;
        int fullBubble = 100;
        float bubble = 0f;
        if (currentTile > 0 && currentTile < CyclistPhysicsHandler.mapLengthInTilesCache - 1 && currentRoadLane >= 0 && currentRoadLane < 9)
        {
            bubble = CyclistPhysicsHandler.cyclistsAirResistanceBubbleArrayPointer[currentTile + currentRoadLane * CyclistPhysicsHandler.mapLengthInTilesCache];
        }
        if (bubble >= fullBubble)
        {
            return minimumModifier;
        }
        return 1f - (maximumModifier - minimumModifier) / fullBubble * bubble;
    }

    /// <summary>
    /// Converts velocity to distance as velocity × 0.08 × dt, so 60 over 0.02 gives 0.096. In a
    /// slowed-down group the result is also multiplied by the slow-down factor divided by the
    /// policeman multiplier, which is 1 unless that booster runs.
    /// </summary>
    private float CalculatePositionDeltaFromVelocity(float velocity, float deltaTime, bool groupSlowedDown)
    {
        float policemanMultiplier = 1f;
        if (GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_8_POLICEMAN))
        {
            policemanMultiplier = CyclistPhysicsHandler.speedMultiplierWhenUsingPoliceman;
        }
        return velocity * (groupSlowedDown ? (CyclistPhysicsHandler.slowDownWhenPerformingSlowDownAction / policemanMultiplier) : 1f) * 0.08f * deltaTime;
    }

    /// <summary>
    /// Maps the player's current action to a speed multiplier from GameplayController; paired
    /// escape, train and sprint actions share one value, and any other action gives 1.
    /// </summary>
    private float GetActionUpgradeInflucence(Cyclist cyclist)
    {
        switch (cyclist.State.GetActionType())
        {
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                return GameplayController.Instance.ActionUpgrade_Escape_Speed;
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                return GameplayController.Instance.ActionUpgrade_CreateTrain_Speed;
            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                return GameplayController.Instance.ActionUpgrade_Paceline_Speed;
            case CyclistActionType.RECOVER_BRING_SUPPLIES:
                return GameplayController.Instance.ActionUpgrade_Supplies_Speed;
            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                return GameplayController.Instance.ActionUpgrade_GiveAll_Speed;
            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                return GameplayController.Instance.ActionUpgrade_Wait_Speed;
            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                return GameplayController.Instance.ActionUpgrade_SprintWithTeammate_Speed;
        }
        return 1f;
    }
}
