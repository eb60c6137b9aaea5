using System.Collections.Generic;
using UnityEngine;
using Selrolor.TdF;
using Selrolor.FenvaLin;

/// <summary>
/// This class represents a virtual model of a cyclist in the Tour de France 2014 game.
/// It handles various aspects of a cyclist's behavior, including animations, physics, energy management, state changes, and interactions with the game environment.
/// </summary>
public abstract class Cyclist : MonoBehaviour
{
    /// <summary>
    /// Each cyclist is built from six handler objects, created in Awake and set up in Start, with
    /// the physics, state, ranking, condition and strategy handlers ticking in that order in
    /// UpdateCyclist.
    /// </summary>
    protected CyclistStrategyHandler cyclistStrategyHandler;
    protected CyclistStateHandler cyclistStateHandler;
    protected CyclistRankingDataHandler cyclistRankingDataHandler;
    protected CyclistPhysicsHandler cyclistPhysicsHandler;
    protected CyclistConditionHandler cyclistConditionHandler;
    protected CyclistAnimationHandler cyclistAnimationHandler;

    protected bool Initialized;

    public bool IsFake;
    public Team Team;

    private CyclistData _data;

    /// <summary>
    /// These fake fields back the energy and ranking properties only while the matching handler is
    /// null, so the properties still read and write a value before Awake has run.
    /// </summary>
    private float fakeVirtualEnergy;
    private float fakeCyclistVirtualTotalTime;
    private int fakeCyclistVirtualSprintPoints;
    private int fakeCyclistVirtualMountainPoints;

    public float BikeWeight;
    public Transform TransformCache;

    /// <summary>
    /// This is static, so every cyclist shares one threshold, and every Awake writes it again with
    /// the same value.
    /// </summary>
    private static float moreDifficultTimeRiding;

    public float BikeFlatEffectInfluenceCache = 1f;
    public float BikeMountainEffectInfluenceCache = 1f;
    public float BikeFinishingEffectInfluenceCache = 1f;

    /// <summary>
    /// Gets or sets a value indicating whether the cyclist has finished the stage.
    /// </summary>
    /// <value>
    /// <c>true</c> if the cyclist has finished the stage; otherwise, <c>false</c>.
    /// </value>
    public bool Finished { get; set; }

    /// <summary>
    /// Gets a value indicating whether the cyclist is a player cyclist.
    /// </summary>
    /// <value>
    /// <c>true</c> if the cyclist is a player cyclist; otherwise, <c>false</c>.
    /// </value>
    public bool IsPlayerCyclist { get; protected set; }

    /// <summary>
    /// Gets or sets the assigned identifier for the cyclist.
    /// </summary>
    /// <value>
    /// The assigned identifier for the cyclist.
    /// </value>
    public int AssignedId { get; protected set; }

    /// <summary>
    /// Sets the assigned identifier for the cyclist.
    /// </summary>
    /// <param name="id">The assigned identifier for the cyclist.</param>
    public void SetAssignedId(int id) 
    {
        AssignedId = id;
    }

    /// <summary>
    /// Gets or sets the data associated with the cyclist.
    /// </summary>
    /// <value>
    /// The data of the cyclist.
    /// </value>
    public CyclistData Data
    {
        get
        {
            return _data;
        }

        set
        {
            // The handlers are reset from the new data straight away, so assigning Data after
            // Awake refreshes condition and ranking without a full Reset.
            _data = value;
            if (cyclistConditionHandler != null)
            {
                cyclistConditionHandler.Reset(_data);
            }
            if (cyclistRankingDataHandler != null)
            {
                cyclistRankingDataHandler.Reset(_data);
            }
        }
    }
    /// <summary>
    /// Gets the force currently being applied.
    /// </summary>
    /// <value>
    /// The force currently being applied.
    /// </value>
    public float ForceCurrentlyBeingApplied
    {
        get
        {
            return cyclistPhysicsHandler.ForceVectorMagnitudeCache;
        }
    }

	/// <summary>
	/// Gets the percentage force currently being applied.
	/// </summary>
	/// <value>
	/// The percentage force currently being applied.
	/// </value>
	public float ForceCurrentlyBeingAppliedPercent
    {
        get
        {
            // The magnitude is divided by 800, so a force of 400 reads as 0.5; the result is not
            // clamped and goes above 1 when the force passes 800.
            return cyclistPhysicsHandler.ForceVectorMagnitudeCache / Globals.CYCLIST_MAX_FORCE;
        }
    }

    /// <summary>
    /// Gets the forward velocity.
    /// </summary>
    /// <value>
    /// The forward velocity.
    /// </value>
    public float ForwardVelocity
    {
        get
        {
            return cyclistPhysicsHandler.ForwardVelocity;
        }
    }

    /// <summary>
    /// Gets the road lane position.
    /// </summary>
    /// <value>
    /// The road lane position.
    /// </value>
    public float RoadLanePosition
    {
        get
        {
            return cyclistPhysicsHandler.RoadLanePosition;
        }
    }

    /// <summary>
    /// Gets the road lane of the cyclist.
    /// </summary>
    /// <value>
    /// The road lane of the cyclist.
    /// </value>
    public int RoadLane
    {
        get
        {
            return cyclistPhysicsHandler.CurrentRoadLane;
        }
    }

    /// <summary>
    /// Gets or sets the target lane of the cyclist.
    /// </summary>
    /// <value>
    /// The target lane of the cyclist.
    /// </value>
    public int TargetLane
    {
        get
        {
            return cyclistPhysicsHandler.TargetLane;
        }
        set
        {
            cyclistPhysicsHandler.TargetLane = value;
        }
    }

    /// <summary>
    /// Gets or sets the position value of the cyclist.
    /// </summary>
    /// <value>
    /// The position value of the cyclist.
    /// </value>
    public Vector2 Position
    {
        get
        {
            return cyclistPhysicsHandler.Position;
        }
        set
        {
            cyclistPhysicsHandler.Position = value;
        }
    }

    /// <summary>
    /// Gets or sets the group to which the cyclist belongs.
    /// </summary>
    /// <value>
    /// The group object.
    /// </value>
    public Group Group
    {
        get
        {
            return cyclistPhysicsHandler.Group;
        }
        set
        {
            cyclistPhysicsHandler.Group = value;
        }
    }

    /// <summary>
    /// Retrieves the group positioning for the current cyclist.
    /// </summary>
    /// <value>
    /// The group positioning for the current cyclist.
    /// </value>
    public GroupPositioning GroupPositioning
    {
        get
        {
            // This asks the group on every read, and it needs a non-null Group or it throws.
            return cyclistPhysicsHandler.Group.PositioningForCyclist(this);
        }
    }

    /// <summary>
    /// Gets the executor handler of the cyclist.
    /// </summary>
    /// <value>
    /// The executor handler of the cyclist.
    /// </value>
    public CyclistStrategyHandler ExecutorStrategy
    {
        get
        {
            return cyclistStrategyHandler;
        }
    }

    /// <summary>
    /// Gets or sets the state of the cyclist.
    /// </summary>
    /// <value>
    /// The state of the cyclist.
    /// </value>
    public CyclistState State
    {
        get
        {
            return cyclistStateHandler.State;
        }
        set
        {
            cyclistStateHandler.State = value;
        }
    }

    /// <summary>
    /// Gets or sets the list of cyclists who are regrouping with the current cyclist.
    /// </summary>
    /// <value>
    /// The list of cyclists who are regrouping with the current cyclist.
    /// </value>
    public List<Cyclist> RegroupingTeammates
    {
        get
        {
            return cyclistStateHandler.RegroupingTeammates;
        }
        set
        {
            cyclistStateHandler.RegroupingTeammates = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the cyclist has just returned to the peloton.
    /// </summary>
    /// <value>
    /// <c>true</c> if the cyclist has just returned to the peloton; otherwise, <c>false</c>.
    /// </value>
    public bool RecentlyReturnedToPeloton 
    {
        get
        {
            // This is true while the timer is still positive after a return to the peloton, and
            // false once it has run down to zero or below.
            return cyclistStateHandler.JustReturnedToPelotonTimer > 0;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this cyclist should be harder to ride.
    /// </summary>
    /// <value>
    /// <c>true</c> if this cyclist should be harder to ride; otherwise, <c>false</c>.
    /// </value>
    public bool ShouldBeHarderToRide
    {
        get
        {
            // With the threshold at 5, riding is harder only after more than 5 units of time in a
            // small group since the last action change.
            return cyclistStateHandler.BeingInSmallGroupTimerAfterActionChange > Cyclist.moreDifficultTimeRiding;
        }
    }

    /// <summary>
    /// Gets or sets the virtual energy of the cyclist.
    /// </summary>
    /// <value>
    /// The virtual energy of the cyclist.
    /// </value>
    public float VirtualEnergy 
    {
        get 
        {
            if (cyclistConditionHandler != null)
            {
                return cyclistConditionHandler.VirtualEnergy;
            }
            return fakeVirtualEnergy;
        }
        set 
        {
            if (cyclistConditionHandler != null)
            {
                cyclistConditionHandler.VirtualEnergy = value;
            }
            else
            {
                fakeVirtualEnergy = value;
            }
        }
    }

    /// <summary>
    /// Gets the maximum possible force.
    /// </summary>
    /// <value>
    /// The maximum possible force.
    /// </value>
	public float MaxPossibleForce
    {
        get
        {
            return cyclistConditionHandler.MaxPossibleForce;
        }
    }

    /// <summary>
    /// Gets or sets the virtual total time.
    /// </summary>
    /// <value>The virtual total time.</value>
    public float VirtualTotalTime 
    {
        get 
        {
            if (cyclistRankingDataHandler != null)
            {
                return cyclistRankingDataHandler.VirtualTotalTime;
            }
            return fakeCyclistVirtualTotalTime;
        }
        set 
        {
            if (cyclistRankingDataHandler != null)
            {
                cyclistRankingDataHandler.VirtualTotalTime = value;
            }
            else
            {
                fakeCyclistVirtualTotalTime = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the virtual sprint points.
    /// </summary>
    /// <value>The virtual sprint points.</value>
    public int VirtualSprintPoints 
    {
        get 
        {
            if (cyclistRankingDataHandler != null)
            {
                return cyclistRankingDataHandler.VirtualSprintPoints;
            }
            return fakeCyclistVirtualSprintPoints;
        }
        set 
        {
            if (cyclistRankingDataHandler != null)
            {
                cyclistRankingDataHandler.VirtualSprintPoints = value;
            }
            else
            {
                fakeCyclistVirtualSprintPoints = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the virtual mountain points.
    /// </summary>
    /// <value>The virtual mountain points.</value>
    public int VirtualMountainPoints 
    {
        get 
        {
            if (cyclistRankingDataHandler != null)
            {
                return cyclistRankingDataHandler.VirtualMountainPoints;
            }
            return fakeCyclistVirtualMountainPoints;
        }
        set 
        {
            if (cyclistRankingDataHandler != null)
            {
                cyclistRankingDataHandler.VirtualMountainPoints = value;
            }
            else
            {
                fakeCyclistVirtualMountainPoints = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the Virtual La Vuelta combined ranking points.
    /// </summary>
    /// <value>The Virtual La Vuelta combined ranking points.</value>
    public int VirtualLaVueltaCombinedRankingPoints
    {
        get
        {
            // Unlike the properties above, this has no fake fallback and needs the ranking handler
            // to exist.
            return cyclistRankingDataHandler.VirtualLaVueltaCombinedRankingPoints;
        }
        set
        {
            cyclistRankingDataHandler.VirtualLaVueltaCombinedRankingPoints = value;
        }
    }

	/// <summary>
	/// Gets or sets the virtual time ranking position.
	/// </summary>
	/// <value>
	/// The virtual time ranking position.
	/// </value>
	public int VirtualTimeRankingPosition
    {
        get
        {
            return cyclistRankingDataHandler.VirtualTimeRankingPosition;
        }
        set
        {
            cyclistRankingDataHandler.VirtualTimeRankingPosition = value;
        }
    }

	/// <summary>
	/// Gets or sets the virtual mountain ranking position.
	/// </summary>
	/// <value>
	/// The virtual mountain ranking position.
	/// </value>
	public int VirtualMountainRankingPosition
	{
		get
		{
			return cyclistRankingDataHandler.VirtualMountainRankingPosition;
		}
		set
		{
			cyclistRankingDataHandler.VirtualMountainRankingPosition = value;
		}
	}

	/// <summary>
	/// Gets or sets the virtual sprint ranking position.
	/// </summary>
	/// <value>
	/// The virtual sprint ranking position.
	/// </value>
	public int VirtualSprintRankingPosition
    {
        get
        {
            return cyclistRankingDataHandler.VirtualSprintRankingPosition;
        }
        set
        {
            cyclistRankingDataHandler.VirtualSprintRankingPosition = value;
        }
    }

    /// <summary>
    /// Gets or sets the value of the Virtual Additional Ranking Position.
    /// </summary>
    /// <value>
    /// The value of the Virtual Additional Ranking Position.
    /// </value>
    public int VirtualAdditionalRankingPosition
    {
        get
        {
            return cyclistRankingDataHandler.VirtualAdditionalRankingPosition;
        }
        set
        {
            cyclistRankingDataHandler.VirtualAdditionalRankingPosition = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the cyclist is visible on the screen.
    /// </summary>
    /// <value>
    /// <c>true</c> if the cyclist is visible on the screen; otherwise, <c>false</c>.
    /// </value>
    public bool IsVisibleOnScreen
    {
        get 
        {
            return cyclistAnimationHandler.IsVisible();
        }
    }

    /// <summary>
    /// Gets or sets the main animation of the cyclist.
    /// </summary>
    /// <value>
    /// The main animation of the cyclist.
    /// </value>
    public CyclistAnimationMain AnimationMain
    {
        get 
        {
            return cyclistAnimationHandler.AnimationMain;
        }
        set 
        {
            cyclistAnimationHandler.AnimationMain = value;
        }
    }

    /// <summary>
    /// Gets the renderer for the animation main of a CyclistAnimationHandler object.
    /// </summary>
    /// <value>
    /// The renderer for the animation main of a CyclistAnimationHandler object.
    /// </value>
    public Renderer AnimationMainRenderer
    {
        get 
        {
            return cyclistAnimationHandler.AnimationMainRendererComponent;
        }
    }

    /// <summary>
    /// Gets the renderer component for the animation jersey.
    /// </summary>
    /// <value>
    /// The renderer component for the animation jersey.
    /// </value>
    public Renderer AnimationJerseyRenderer
    {
        get
        {
            return cyclistAnimationHandler.AnimationJerseyRendererComponent;
        }
    }

    /// <summary>
    /// Gets or sets the animation jersey.
    /// </summary>
    /// <value>
    /// The animation jersey.
    /// </value>
    public CyclistAnimationJersey AnimationJersey
    {
        get 
        {
            return cyclistAnimationHandler.AnimationJersey;
        }
        set 
        {
            cyclistAnimationHandler.AnimationJersey = value;
        }
    }

    /// <summary>
    /// Gets or sets the shader of the cyclist animation.
    /// </summary>
    /// <value>
    /// The shader of the cyclist animation.
    /// </value>
    public Shader Shader
    {
        get 
        {
            return cyclistAnimationHandler.Shader;
        }
        set 
        {
            cyclistAnimationHandler.Shader = value;
        }
    }

    /// <summary>
    /// Gets the difficulty multiplier used by the player's career.
    /// </summary>
    /// <value>
    /// The career difficulty multiplier.
    /// </value>
    public float CareerDifficultyMultiplier { get; private set; }

    /// <summary>
    /// Awakes the cyclist.
    /// </summary>
    protected virtual void Awake()
    {
        // All handlers are constructed before AssignStrategyHandler runs, because Start and Reset
        // call Setup and Reset on every one of them.
        cyclistPhysicsHandler = new CyclistPhysicsHandler(this);
        cyclistAnimationHandler = new CyclistAnimationHandler(this);
        cyclistStateHandler = new CyclistStateHandler(this);
        cyclistRankingDataHandler = new CyclistRankingDataHandler(this);
        cyclistConditionHandler = new CyclistConditionHandler(this);

        // This passes no objective, so the cyclist gets a default or plain teammate handler and
        // RevalidateAction is not called.
        AssignStrategyHandler(false, null, null, null, null);

        TransformCache = transform;
        Cyclist.moreDifficultTimeRiding = 5f;
    }

    /// <summary>
    /// Method called when the script instance is being loaded.
    /// </summary>
    protected virtual void Start()
    {
        //Is required to be done here, not in Awake
        SetupBikeData();

        // SetupBikeData runs first, so the handlers can already read the bike modifiers and the
        // difficulty multiplier during their Setup.
        cyclistPhysicsHandler.Setup();
        cyclistAnimationHandler.Setup();
        cyclistStateHandler.Setup();
        cyclistRankingDataHandler.Setup();
        cyclistConditionHandler.Setup();
        cyclistStrategyHandler.Setup();

        // Reset runs after every handler is set up, and Initialized is raised last, so
        // UpdateCyclist skips this cyclist until setup has fully finished.
        Reset();
        Initialized = true;
    }

    /// <summary>
    /// Method called automatically once per frame.
    /// </summary>
    protected virtual void Update() 
    {
        if (Finished) 
        {
            cyclistPhysicsHandler.UpdateWhenFinished();
        }
    }

    /// <summary>
    /// Resets the cyclist's state and properties.
    /// </summary>
    public virtual void Reset() 
    {
        cyclistPhysicsHandler.Reset();
        cyclistAnimationHandler.Reset();
        cyclistStateHandler.Reset();
        // The ranking and condition handlers are reset from the current data, which may still be
        // null at this point.
        cyclistRankingDataHandler.Reset(_data);
        cyclistConditionHandler.Reset(_data);
        cyclistStrategyHandler.Reset();

        Finished = false;
    }

    /// <summary>
    /// Assigns the strategy handler to the cyclist.
    /// </summary>
    /// <param name="shouldBeExecutor">Flag indicating whether the cyclist should be the strategy executor.</param>
    /// <param name="objective">The AI objective for the cyclist.</param>
    /// <param name="poi">The gate of interest for the cyclist.</param>
    /// <param name="rival">The rival cyclist.</param>
    /// <param name="executor">The executor cyclist.</param>
    public void AssignStrategyHandler(bool shouldBeExecutor, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist executor)
    {
        // In the tutorial an existing handler is kept as it is and a missing one becomes the base
        // handler, and neither the objective nor the scenario is checked.
        if (GameplayController.Instance.IsTutorial) // fake cyclists don't have data for special roles or deal with team strategy
        {
            if (cyclistStrategyHandler == null)
            {
                cyclistStrategyHandler = new CyclistStrategyHandler(this);
            }
            return;
        }

        ScenarioType scenarioForThisGameplay = GameplayController.Instance.ScenarioType;
        ScenarioType scenarioForThisTeam = ShouldTeamDoScenario(scenarioForThisGameplay);

        if (shouldBeExecutor)
        {
            // A new executor handler is built only when there is none yet, the current one is not
            // an executor, or the objective type has changed; otherwise the current handler is
            // reset with the new gate and rival. The objective must not be null on this path.
            if (cyclistStrategyHandler == null || cyclistStrategyHandler.IsStrategyExecutor == false || cyclistStrategyHandler.Objective == null || cyclistStrategyHandler.Objective.Type != objective.Type)
            {
                // Player cyclists use autoplay handlers, chosen only by objective type, so the
                // team scenario never affects them.
                if (IsPlayerCyclist) //AUTOPLAY
                {
                    if (objective.Type == CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS || objective.Type == CyclistAIObjectiveType.FOCUS_ON_POINTS)
                    {
                        cyclistStrategyHandler = new CyclistAutoplayFocusOnPointsStrategyHandler(this, objective, poi, rival);
                    }
                    else
                    {
                        cyclistStrategyHandler = new CyclistAutoplayFocusOnFinishStrategyHandler(this, objective, poi, rival);
                    }
                }
                else if (scenarioForThisTeam == ScenarioType.FLAT_ESCAPE || scenarioForThisTeam == ScenarioType.MOUNTAIN_ESCAPE)
                {
                    cyclistStrategyHandler = new CyclistScenarioStrategyHandler(this, objective, poi, rival);
                }
                else if (scenarioForThisTeam == ScenarioType.FLAT_PELOTON_SPEED_UP)
                {
                    cyclistStrategyHandler = new CyclistScenarioPelotonSpeedUpStrategyHandler(this, objective, poi, rival);
                }
                else if (scenarioForThisTeam == ScenarioType.MOUNTAIN_BIG_ESCAPE)
                {
                    cyclistStrategyHandler = new CyclistScenarioBigEscapeStrategyHandler(this, objective, poi, rival);
                }
                else if (scenarioForThisTeam == ScenarioType.NONE)
                {
                    cyclistStrategyHandler = new CyclistStrategyHandler(this);
                }
                else //Normal leader behaviour
                {
                    cyclistStrategyHandler = new CyclistExecutorStrategyHandler(this, objective, poi, rival);
                }
                // Only a newly created executor handler is registered with the team; a handler
                // that is reset keeps the registration it already has.
                this.Team.AssignStrategyExecutorHandler(cyclistStrategyHandler);
            }
            else
            {
                cyclistStrategyHandler.Reset(poi, rival);
            }
        }
        else
        {
            // Objective-based teammate handlers apply only to AI teams in the DEFAULT_AI scenario.
            // Every other case replaces the handler on each call, with no objective.
            if (objective != null && scenarioForThisTeam == ScenarioType.DEFAULT_AI && !IsPlayerCyclist)
            {
                if (cyclistStrategyHandler == null || cyclistStrategyHandler.IsStrategyExecutor == true || cyclistStrategyHandler.Objective == null || cyclistStrategyHandler.Objective.Type != objective.Type)
                {
                    // If the objective type is none of these cases, the current handler stays in
                    // place even when it is an executor handler.
                    switch (objective.Type)
                    {
                        case CyclistAIObjectiveType.WIN_BY_ESCAPE:
                            // This one also gets the cyclist's index in the team list, which is -1
                            // if the cyclist is not in that list.
                            cyclistStrategyHandler = new CyclistTeammateWinByEscapeStrategyHandler(this, objective, poi, rival, executor, this.Team.Cyclists.IndexOf(this));
                            break;
                        case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT:
                            cyclistStrategyHandler = new CyclistTeammateWinByFinalSprintStrategyHandler(this, objective, poi, rival, executor);
                            break;
                        case CyclistAIObjectiveType.FOCUS_ON_POINTS:
                        case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
                            cyclistStrategyHandler = new CyclistTeammateFocusOnPointsStrategyHandler(this, objective, poi, rival, executor);
                            break;
                    }
                }
                else
                {
                    cyclistStrategyHandler.Reset(poi, rival);
                }
            }
            else
            {
                cyclistStrategyHandler = new CyclistTeammateStrategyHandler(this, null, poi, rival, executor);
            }
        }
        // Revalidation runs only when an objective was given, so the Awake call with a null
        // objective never revalidates.
        if (objective != null)
        {
            cyclistStrategyHandler.RevalidateAction();
        }
    }

    /// <summary>
    /// Determines the scenario the team should play for the specified gameplay scenario.
    /// </summary>
    /// <param name="scenarioForThisGameplay">The scenario for the gameplay.</param>
    /// <returns>The ScenarioType assigned to the team.</returns>
    private ScenarioType ShouldTeamDoScenario(ScenarioType scenarioForThisGameplay)
    {
        ScenarioType scenarioForThisTeam = ScenarioType.DEFAULT_AI;
        if(Team != null)
        {
            //Flat/mountain escape: 1 team
            if (scenarioForThisGameplay == ScenarioType.FLAT_ESCAPE || scenarioForThisGameplay == ScenarioType.MOUNTAIN_ESCAPE)
            {
                // A strength index of 0 means only the strongest team plays an escape scenario;
                // every other team falls back to DEFAULT_AI.
                if (this.Team.StrengthIndex == 0)
                {
                    scenarioForThisTeam = scenarioForThisGameplay;
                }
            }
            //Peloton speed up: top 4 teams
            else if (scenarioForThisGameplay == ScenarioType.FLAT_PELOTON_SPEED_UP)
            {
                if (this.Team.StrengthIndex <= 3)
                {
                    scenarioForThisTeam = scenarioForThisGameplay;
                }
            }
			else if (scenarioForThisGameplay == ScenarioType.MOUNTAIN_BIG_ESCAPE)
			{
				// Indices 0 to 3 play the big escape, and every other team gets NONE, which gives
				// its executor the base handler instead of the default AI.
				if (this.Team.StrengthIndex <= 3)
				{
                    scenarioForThisTeam = scenarioForThisGameplay;
                }
			    else
				{
                    scenarioForThisTeam = ScenarioType.NONE;
                }
			}
		}
		return scenarioForThisTeam;
    }

	/// <summary>
	/// Determines whether the specified action is finished for this cyclist.
	/// </summary>
	/// <param name="action">The action to check.</param>
	/// <returns><c>true</c> if the specified action is finished; otherwise, <c>false</c>.</returns>
	public bool ActionFinished(CyclistActionType action)
    {
        return cyclistStrategyHandler.ActionFinished(action);
    }


    /// <summary>
    /// Sets up the data of a bike.
    /// </summary>
    /// <remarks>
    /// SetupBikeData is declared in Cyclist because we need a Data. We cannot depend on a call to Data!=null because it can be null and can be update.
    /// We need a function that depends on the cyclist
    /// </remarks>
    private void SetupBikeData()
    {
        BikeData MainBikeData = null;

        // A player cyclist, or any cyclist in multiplayer, uses its own bike data, so Data must
        // not be null on these paths.
        if (IsPlayerCyclist)
        {
            MainBikeData = Data.BikeData;
        }
        else if (!IsPlayerCyclist && GameplayController.Instance.IsMultiplayer)
        {
            MainBikeData = Data.BikeData;
        }
        else if (!IsPlayerCyclist && GameplayController.Instance.IsTutorial)
        {
            // Tutorial and AI cyclists get a fresh basic bike. Any other case leaves the bike null
            // and uses the static basic values below.
            MainBikeData = new BikeData(null, true);
        }
        else if (!IsPlayerCyclist && Data.TeamData != null && Data.TeamData.StaticData != null)
        {
            MainBikeData = new BikeData(null, true);
        }

        // The mechanic bonus is a fraction of the base effect and applies only to multiplayer
        // teams. For example, a flat effect of 10 with a staff effect of 0.2 gives 12. Player
        // cyclists instead add the bike's own mechanic values.
        float currentStaffMechanicEffect = 0;
        if (Data != null && Data.TeamData != null && Data.TeamData.IsMultiplayer)
        {
            currentStaffMechanicEffect = ServiceLocator.Instance.Staff.GetCurrentStaffEffect(StaffType.MECHANIC, false, Data.TeamData.MultiplayerStaffMechanicLevel);
        }
        BikeFlatEffectInfluenceCache = MainBikeData != null ? (MainBikeData.FlatEffect + (IsPlayerCyclist ? MainBikeData.FlatEffectMechanic : MainBikeData.FlatEffect * currentStaffMechanicEffect)) : GameDataManager.Instance.BikeStaticData.BasicBikeFlatEffect;
        BikeMountainEffectInfluenceCache = MainBikeData != null ? (MainBikeData.MountainEffect + (IsPlayerCyclist ? MainBikeData.MountainEffectMechanic : MainBikeData.MountainEffect * currentStaffMechanicEffect)) : GameDataManager.Instance.BikeStaticData.BasicBikeMountainEffect;
        BikeFinishingEffectInfluenceCache = MainBikeData != null ? (MainBikeData.FinishingEffect + (IsPlayerCyclist ? MainBikeData.FinishingEffectMechanic : MainBikeData.FinishingEffect * currentStaffMechanicEffect)) : GameDataManager.Instance.BikeStaticData.BasicBikeFinishingEffect;

        float currentBikeAerodynamicsEffect = MainBikeData != null ? (MainBikeData.AerodynamicsEffect + (IsPlayerCyclist ? MainBikeData.AerodynamicsEffectMechanic : MainBikeData.AerodynamicsEffect * currentStaffMechanicEffect)) : GameDataManager.Instance.BikeStaticData.BasicBikeAerodynamicsEffect;
        // Weight grows in a straight line with aerodynamics, from 6.75 at zero to 10.5 at the
        // maximum effect; half the maximum gives 8.625.
        BikeWeight = Globals.MIN_BIKE_WEIGHT + 3.75f * (currentBikeAerodynamicsEffect / GameDataManager.Instance.BikeStaticData.MaximumAerodynamicsEffect);

        CareerDifficultyMultiplier = 1f;
        if (!IsPlayerCyclist)//IMPORTANT: only applies for AI teams. Players are considered at their "normal" level.
        {
            // The multiplayer override replaces the stage's own multiplier, so a single player run
            // always uses the stage static data.
            float stageDifficultyMultiplier = GameplayController.Instance.IsMultiplayer ? 1f : GameplayController.Instance.Map.EtapeData.StaticData.DifficultyMultiplier;
            if(GameplayController.Instance.IsMultiplayer == true)
            {
                stageDifficultyMultiplier = GameDataManager.Instance.MultiplayerStateData.GetCorrectStageDifficultyOverrider();
            }
            // This needs Data.TeamData to be non-null for every non-player cyclist.
            float teamDifficultyMultiplier = Data.TeamData.GetTeamDifficultyMultiplicatorForCyclist(this);
            CareerDifficultyMultiplier = GetCareerDifficultyMultiplier(stageDifficultyMultiplier, teamDifficultyMultiplier);
        }
    }

    /// <summary>
    /// Gets the career difficulty multiplier based on the stage difficulty multiplier and team difficulty multiplier.
    /// </summary>
    /// <param name="stageDifficultyMultiplier">The stage difficulty multiplier.</param>
    /// <param name="teamDifficultyMultiplier">The team difficulty multiplier.</param>
    /// <returns>The career difficulty multiplier.</returns>
    public static float GetCareerDifficultyMultiplier(float stageDifficultyMultiplier, float teamDifficultyMultiplier)
    {
        const float MINIMUM_DIFFICULTY = 0.05f;
        const float MAXIMUM_DIFFICULTY = 100f;

        //ensure everything stays within bounds
        stageDifficultyMultiplier = stageDifficultyMultiplier < MINIMUM_DIFFICULTY ? MINIMUM_DIFFICULTY : stageDifficultyMultiplier > MAXIMUM_DIFFICULTY ? MAXIMUM_DIFFICULTY : stageDifficultyMultiplier;

        //calculate the difficulty considering player single player career progression:
        float seasonDifficultyMultiplier = GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer ? 1f : CareerStateData.GetSeasonDifficultyMultiplier();

        // For example, a stage factor of 1.2, a team factor of 0.9 and a season factor of 1.1 give
        // 1.188.
        return stageDifficultyMultiplier * teamDifficultyMultiplier * seasonDifficultyMultiplier;
    }

    /// <summary>
    /// Performs finishing tasks when a stage is completed.
    /// </summary>
    /// <param name="isMultiplayer">A boolean value indicating whether the game is in multiplayer mode.</param>
    public void StageFinished(bool isMultiplayer)
    {
        Helpers.AssertError(Data != null, "Cyclist::StageFinished - Data in null!");
        // Results go back into the persistent data only in single player; multiplayer keeps the
        // virtual values to itself.
        if (isMultiplayer == false)
        {
            Data.Energy = Mathf.Max(VirtualEnergy,0);
            Data.TotalTime = VirtualTotalTime;
            Data.SprintPoints = VirtualSprintPoints;
            Data.MountainPoints = VirtualMountainPoints;
            if (Data.Energy < 0)
            {
                Data.Energy = 0;
            }
        }
    }

    /// <summary>
    /// Updates the cyclist.
    /// </summary>
    public virtual void UpdateCyclist()
    {
        if (Initialized && !GameplayController.Instance.IsPaused() && (Finished == false))
        {
            cyclistPhysicsHandler.Update();
            cyclistStateHandler.Update();
            cyclistRankingDataHandler.Update();
            cyclistConditionHandler.Update();
            cyclistStrategyHandler.Update();
        }

        if (Initialized && !GameplayController.Instance.IsPaused())
        {
            cyclistAnimationHandler.Update();
        }
    }

    /// <summary>
    /// Late-updates the cyclist's physics.
    /// </summary>
    public virtual void LateUpdateCyclist()
    {
        if (Initialized && !GameplayController.Instance.IsPaused() && (Finished == false))
        {
            cyclistPhysicsHandler.LateUpdate();
        }
    }

    /// <summary>
    /// Updated the cyclist's screen value when client state changes
    /// </summary>
    public virtual void OnStateChanged()
    {
        cyclistAnimationHandler.ChangeTrailColor();
    }

    /// <summary>
    /// Called when the cyclist passes through a gate.
    /// </summary>
    /// <param name="gateData">The data of the gate.</param>
    /// <param name="rank">The rank of the cyclist.</param>
    /// <param name="aquiredMountainPoints">The number of acquired mountain points.</param>
    /// <param name="aquiredSprintPoints">The number of acquired sprint points.</param>
    public virtual void OnGatePassed(EtapeGateData gateData, int rank, int aquiredMountainPoints, int aquiredSprintPoints)
    {
        // The restock effect applies whether or not the gate still gives points.
        if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK)
        {
            cyclistConditionHandler.OnPassedRestockZone();
        }

        // Once a passing rider gets zero points at a sprint or mountain gate, the gate is flagged
        // and this check never runs for that gate again. Other gate types never set the flag.
        if (gateData.FlagNoMorePoints == false)
        {
            switch (gateData.StaticData.Type)
            {
                case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
                    gateData.FlagNoMorePoints = aquiredSprintPoints <= 0;
                    break;
                case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
                    gateData.FlagNoMorePoints = aquiredMountainPoints <= 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Shows the speciality icon for the cyclist.
    /// </summary>
    /// <param name="show">A boolean indicating whether to show the speciality icon. Default value is true.</param>
    public void ShowSpecialityIcon(bool show = true)
    {
        cyclistAnimationHandler.ShowSpecialityIcon(show);
    }

    /// <summary>
    /// Determines whether this cyclist is the leader for the specified cyclist.
    /// </summary>
    /// <param name="c">The cyclist to check.</param>
    /// <returns>True if this cyclist is the leader for the specified cyclist; otherwise, false.</returns>
    public bool IsLeaderForCyclist(Cyclist c)
    {
        return ReferenceEquals(Data.TeamData, c.Data.TeamData) && Data.IsLeader();
    }

    /// <summary>
    /// Determines whether this cyclist is currently on offensive.
    /// </summary>
    /// <returns>True if this cyclist is currently on offensive; otherwise, false.</returns>
    public bool IsOffensive()
    {
        return cyclistStateHandler.IsOffensive();
    }

    /// <summary>
    /// Determines whether the cyclist should easily reposition themselves in the peloton.
    /// </summary>
    /// <returns>True if the cyclist should easily reposition in the peloton; otherwise, false.</returns>
    public bool ShouldEasilyRepositionInPeloton()
    {
        return cyclistStateHandler.ShouldEasilyRepositionInPeloton();
    }

    /// <summary>
    /// Determines whether the cyclist should be counted as the beginning of the peloton.
    /// </summary>
    /// <returns>True if the cyclist should be counted as the beginning of the peloton; otherwise, false.</returns>
    public bool ShouldBeCountedAsPelotonBegining()
    {
        return cyclistStateHandler.ShouldBeCountedAsPelotonBegining();
    }

    /// <summary>
    /// Determines whether the cyclist is currently doing an infinite action.
    /// </summary>
    /// <returns>True if the cyclist is doing an infinite action, otherwise false.</returns>
    public bool IsDoingInfiniteAction()
    {
        return cyclistStateHandler.IsDoingInfiniteAction();
    }

    /// <summary>
    /// Determines if the cyclist is in a team action.
    /// </summary>
    /// <returns>True if the cyclist is in a team action, false otherwise.</returns>
    public bool IsInTeamAction()
    {
        return cyclistStateHandler.IsInTeamAction();
    }

    /// <summary>
    /// Determines whether the cyclist is in an action that is outside the main group.
    /// </summary>
    /// <returns>True if the cyclist is in an action that is outside the main group, false otherwise.</returns>
    public bool IsInOutsideMainGroupAction()
    {
        return cyclistStateHandler.IsInOutsideMainGroupAction();
    }

    /// <summary>
    /// Determines whether the cyclist is performing an action that will create an escape.
    /// </summary>
    /// <returns>True if the cyclist is performing an action that will create an escape, otherwise false.</returns>
    public bool IsInEscapeCreatingAction()
    {
        return cyclistStateHandler.IsInEscapeCreatingAction();
    }

    /// <summary>
    /// Determines whether the cyclist is currently going uphill.
    /// </summary>
    /// <returns>True if the cyclist is going uphill, false otherwise.</returns>
    public bool IsGoingUpHill()
    {
        MapRoadType roadType = GetCurrentRoadType();
        return roadType == MapRoadType.LIGHT_ASC || roadType == MapRoadType.HARD_ASC ||
                roadType == MapRoadType.LIGHT_ASC_BEGIN || roadType == MapRoadType.LIGHT_ASC_END ||
                roadType == MapRoadType.HARD_ASC_BEGIN || roadType == MapRoadType.HARD_ASC_END;
    }

    /// <summary>
    /// Determines whether the cyclist is currently going downhill.
    /// </summary>
    /// <returns>True if the cyclist is going downhill, false otherwise.</returns>
    public bool IsGoingDownHill()
    {
        MapRoadType roadType = GetCurrentRoadType();
        return roadType == MapRoadType.LIGHT_DESC || roadType == MapRoadType.HARD_DESC ||
                roadType == MapRoadType.LIGHT_DESC_BEGIN || roadType == MapRoadType.LIGHT_DESC_END ||
                roadType == MapRoadType.HARD_DESC_BEGIN || roadType == MapRoadType.HARD_DESC_END;
    }

    /// <summary>
    /// Determines whether the leader is performing an action for change.
    /// </summary>
    /// <returns>True if the leader is performing an action for change, false otherwise.</returns>
    public bool IsLeaderChangingAction()
    {
        return cyclistStateHandler.IsLeaderChangingAction();
    }

    /// <summary>
    /// Determines whether the current action is an action that the whole team should do.
    /// </summary>
    /// <returns>True if the action is an action that the whole team should do, false otherwise.</returns>
    public bool IsActionThatWholeTeamShouldDo()
    {
        return cyclistStateHandler.IsActionThatWholeTeamShouldDo();
    }

    /// <summary>
    /// Determines whether the cyclist is in a group action.
    /// </summary>
    /// <param name="forPeloton">Indicates if the check is for the peloton group. Default value is false.</param>
    /// <returns>True if the cyclist is in a group action; otherwise, false.</returns>
    public bool IsInGroupAction(bool forPeloton = false)
    {
        return cyclistStateHandler.IsInGroupAction(forPeloton);
    }

    /// <summary>
    /// Triggers the action of giving supplies
    /// </summary>
    public void GiveSupplies()
    {
        cyclistConditionHandler.GiveSupplies();
    }

    /// <summary>
    /// Gets the current tile.
    /// </summary>
    /// <returns>The current tile divided by 2.</returns>
    public int GetCurrentTile()
    {
        // The physics handler counts tiles at double resolution, so this halves the value; tile 7
        // there is tile 3 here.
        return cyclistPhysicsHandler.CurrentTile / 2;
    }

    /// <summary>
    /// Sets the road lane of the cyclist.
    /// </summary>
    /// <param name="roadLane">The new road lane value.</param>
    public void SetRoadLane(int roadLane)
    {
        cyclistPhysicsHandler.SetRoadLane(roadLane);
    }

    /// <summary>
    /// Retrieves the current road type.
    /// </summary>
    /// <returns>The current road type.</returns>
	public MapRoadType GetCurrentRoadType()
    {
        return cyclistPhysicsHandler.GetCurrentRoadType();
    }

    /// <summary>
    /// Retrieves the current average road type.
    /// </summary>
    /// <returns>The current average road type.</returns>
	public MapRoadType GetCurrentAverageRoadType()
    {
        return cyclistPhysicsHandler.GetCurrentAverageRoadType();
    }

    /// <summary>
    /// Gets the group positioning for the cyclist.
    /// </summary>
    /// <returns>The group positioning for the cyclist.</returns>
    public GroupPositioning GetGroupPositioning()
    {
        return cyclistPhysicsHandler.GetGroupPositioning();
    }

    /// <summary>
    /// Sets the start position for the cyclist.
    /// </summary>
    /// <param name="forceBeingFirst">Determines if the cyclist must be in the first group or not</param>
    public void SetStartPosition(bool forceBeingFirst = false)
    {
        cyclistPhysicsHandler.SetStartPosition(forceBeingFirst);
    }

    /// <summary>
    /// The new implementation of the leader's indicator which now is just
    /// a background animation of the ABOVE bike specially when the player is a teammate
    /// </summary>
    /// <param name="active"></param>
    public void SetIndicatorActive(bool active)
    {
        cyclistAnimationHandler.SetIndicatorActive(active);
    }

    /// <summary>
    /// Pauses the cyclist animation.
    /// </summary>
    /// <param name="isTutorialPause">Indicates if we are pausing the animation because of a tutorial.</param>
    public void PauseAnimation(bool isTutorialPause)
    {
        cyclistAnimationHandler.PauseAnimation(isTutorialPause);
    }

    /// <summary>
    /// Shows the animations of the cyclist.
    /// </summary>
    /// <param name="show">A boolean value indicating whether to show the animations.</param>
    public void ShowAnimations(bool show)
    {
        cyclistAnimationHandler.ShowAnimations(show);
    }
    
    /// <summary>
    /// Checks if the cyclist has enough energy to perform a specific action.
    /// Prevents the cyclist from using an action if its energy is not sufficient.
    /// </summary>
    /// <param name="action">The action to check energy requirements for.</param>
    /// <returns>True if the cyclist has enough energy for the specified action, otherwise false.</returns>
    public bool EnoughEnergyForAction(CyclistActionType action)
    {
        // Every action except recover-and-finish needs more than 100 energy, and exactly 100 is
        // not enough.
        return action != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE ? VirtualEnergy > 100f : true;
    }

    /// <summary>
    /// Checks if the cyclist is using a MoraleBooster.
    /// </summary>
    /// <returns>Always <c>false</c>.</returns>
    public bool IsUsingMoraleBooster()
    {
        return false;
    }

    /// <summary>
    /// Checks if the cyclist is approaching a gate.
    /// </summary>
    /// <returns>True if the cyclist is approaching a gate, false otherwise.</returns>
    public bool IsApproachingAGate()
    {
        return cyclistRankingDataHandler.IsApproachingAGate();
    }

    /// <summary>
    /// Retrieves the gate that the cyclist is approaching.
    /// </summary>
    /// <returns>The gate that the cyclist is approaching.</returns>
    public EtapeGateData GetApproachingGate()
    {
        return cyclistRankingDataHandler.GetApproachingGate();
    }

    /// <summary>
    /// Checks if the cyclist is approaching a gate and is really close to it.
    /// </summary>
    /// <returns>True if the cyclist is approaching a gate and is really close, false otherwise.</returns>
    public bool IsApproachingAGateAndReallyClose()
    {
        return cyclistRankingDataHandler.IsApproachingAGateAndReallyClose();
    }

    /// <summary>
    /// Checks if the cyclist is approaching a finish line.
    /// </summary>
    /// <returns>True if the cyclist is approaching a finish line, false otherwise.</returns>
    public bool ApproachingAGateIsAFinishLine()
    {
        return cyclistRankingDataHandler.ApproachingAGateIsAFinishLine();
    }

    /// <summary>
    /// Determines whether the cyclist is is not in the main player group.
    /// </summary>
    /// <returns>True if the cyclist is not in the main player group; otherwise, false.</returns>
    public bool IsNotInMainPlayerGroup()
    {
        List<Cyclist> visibleCyclists = GameplayController.Instance.FindPlayerVisibleCyclists();
        // A null list counts as being in the main group, so both position checks below return
        // false.
        return visibleCyclists != null && !visibleCyclists.Contains(this);
    }
    /// <summary>
    /// Determines whether the cyclist is behind the main player group.
    /// </summary>
    /// <returns>True if the cyclist is behind the main player group; otherwise, false.</returns>
    public bool IsBehindMainPlayerGroup()
    {
        // This compares against the position of the cyclist the camera follows, which must exist.
        return IsNotInMainPlayerGroup() && Position.x < GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x;
    }

    /// <summary>
    /// Determines whether the cyclist is in front of the main player group.
    /// </summary>
    /// <returns>True if the cyclist is in front of the main player group; otherwise, false.</returns>
    public bool IsInFrontOfMainPlayerGroup()
    {
        return IsNotInMainPlayerGroup() && Position.x > GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x;
    }

    /// <summary>
    /// Determines whether the cyclist is on screen.
    /// </summary>
    /// <returns>True if the cyclist is on screen, otherwise false.</returns>
    public bool IsOnScreen()
    {
        // Half the camera view is taken on each side of the camera centre, so the check is on the
        // x axis only and excludes both edges.
        float camViewInSceneLenght = MapHelpers.GetCameraViewInSceneValue()*0.5f;
        return Position.x > GameplayController.Instance.GameCamera.Position.x - camViewInSceneLenght && Position.x < GameplayController.Instance.GameCamera.Position.x + camViewInSceneLenght;
    }

    /// <summary>
    /// Determines whether this cyclist is doing the specified action that has a semenatic correlation: i.e. RIDE_COOPERATIVE is correlated with PELOTON_GROUP_RIDE and PELOTON_RIDE
    /// </summary>
    /// <param name="action">The action.</param>
    /// <returns><c>true</c> if this cyclist is doing the specified action that has a semenatic correlation: i.e. RIDE_COOPERATIVE is correlated with PELOTON_GROUP_RIDE and PELOTON_RIDE</returns>
    public bool IsDoingCorrelatedAction(CyclistActionType action)
    {
        return cyclistStateHandler.IsDoingCorrelatedAction(action);
    }

    /// <summary>
    /// Gets the main type of action for the cyclist.
    /// </summary>
    /// <returns>The main type of action for the cyclist.</returns>
    public CyclistActionType GetMainActionType()
    {
        return cyclistStateHandler.GetMainActionType();
    }

}
