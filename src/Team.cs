/*
 * Holds one team in a race: its active and inactive cyclists, its leader, and the AI strategy
 * chosen for it. Cyclists are registered through AddCyclist, which links each one back to the
 * team. On its first Update, the team asks AIManager for an objective and executor, then gives
 * every cyclist a strategy handler; a handler registers itself back through
 * AssignStrategyExecutorHandler. ActionChosenByPlayer routes a player's action either to the
 * chosen cyclist or to the teammate best placed for it. The check methods total time and points
 * across active and inactive cyclists, estimating times for the latter first.
 */
using Selrolor.Playlive.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Team
{
    public TeamData Data;
    public int PositioningFactor;
    public Cyclist Leader;
    public List<Cyclist> Cyclists = new List<Cyclist>();
    public List<Cyclist> InactiveCyclists = new List<Cyclist>();
    /// <summary>
    /// Holds -1 until assigned elsewhere.
    /// </summary>
    public int DifferentJerseyIngameThanPlayerSelected = -1;
    private CyclistStrategyHandler executorStrategy = null;
    /// <summary>
    /// Stays -1 until Init is called.
    /// </summary>
    public int StrengthIndex = -1;

    /// <summary>
    /// Returns null until a strategy handler has been registered through
    /// AssignStrategyExecutorHandler.
    /// </summary>
    public Cyclist StrategyExecutor { get { return executorStrategy != null ? executorStrategy.GetCyclist() : null; } }

    /// <summary>
    /// Ensures RevalidateStrategy runs only on the first Update call.
    /// </summary>
    private bool strategyRevalidated;

    private List<Cyclist> temporaryteammatesToAdjustList;

    public Team( TeamData teamData )
    {
        Data = teamData;
        strategyRevalidated = false;
    }

    public void Init(int _strengthIndex)
    {
        StrengthIndex = _strengthIndex;
    }
    #region Cyclists related

    /// <summary>
    /// Adding a cyclist twice is ignored. If several cyclists report IsLeader, the last one added
    /// becomes Leader.
    /// </summary>
    public void AddCyclist(Cyclist c)
    {
        if (!Cyclists.Contains(c))
        {
            Cyclists.Add(c);

            c.Team = this;

            if (c.Data.IsLeader())
                Leader = c;
        }
    }

    public void Update()
    {
        if (!strategyRevalidated)
        {
            strategyRevalidated = true;
            RevalidateStrategy();
        }
    }

    /// <summary>
    /// Nothing happens for cyclists that the player does not control. Escape, supply, slow-down and
    /// rejoin actions go to teammates rather than to the cyclist who was picked; other actions go
    /// to the picked cyclist itself.
    /// </summary>
    public void ActionChosenByPlayer( CyclistActionType action, Cyclist cyclist, bool forScenario = false, bool showNotification = true, bool actionInProgress = false, bool forSingleCyclistOnly = false )
    {
        if (cyclist.IsPlayerCyclist)
        {
            // In single-cyclist mode, only the sprint-behind action is applied, and only when the
            // cyclist is not already sprinting behind someone or giving everything.
            if (forSingleCyclistOnly)
            {
                if (action == CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE && cyclist.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE && cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE)
                {
                    CyclistState.MakeAction(cyclist, action, false, forScenario, showNotification, true);
                }
            }
            else
            {
                if (action == CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER || action == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD || action == CyclistActionType.OFFENSIVE_TRY_ESCAPE || action == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE || action == CyclistActionType.RECOVER_BRING_SUPPLIES)
                {
                    if (action == CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER)
                    {
                        // Every other teammate outside the main player group is sent toward the
                        // leader.
                        for (int i = 0; i < cyclist.Team.Cyclists.Count; i++)
                        {
                            Cyclist c = cyclist.Team.Cyclists[i];
                            if (c != cyclist && c.IsNotInMainPlayerGroup())
                            {
                                CyclistState.MakeAction(c, action, false, forScenario, showNotification, false);
                            }
                        }
                    }
                    else if (action == CyclistActionType.OFFENSIVE_TRY_ESCAPE || action == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE)
                    {
                        Cyclist c = null;
                        for (int i = 0; i < cyclist.Team.Cyclists.Count; i++)
                        {
                            Cyclist cTest = cyclist.Team.Cyclists[i];
                            // Picks the teammate furthest ahead, meaning the largest Position.x,
                            // excluding the player's cyclist.
                            if (cTest != cyclist && (c == null || c.Position.x < cTest.Position.x))
                                c = cTest;
                        }

                        if (c != null)
                        {
                            CyclistState.MakeAction(c, action, false, forScenario, showNotification, false);
                        }
                    }
                    else if (action == CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD)
                    {
                        List<Cyclist> cyclistsList = null;
                        var subType = GameplayController.Instance.Map.EtapeData.StaticData.SubType;
                        if (subType == EtapeSubType.NORMAL_MOUNTAIN)
                        {
                            // Only teammates with VirtualEnergy above 800 qualify. The type weight
                            // dominates Position.x: on a mountain stage, a climber at x=500 scores
                            // 1000500 and beats a rouleur at x=2000, who scores 12000. Position
                            // only separates cyclists of the same type.
                            cyclistsList = cyclist.Team.Cyclists.FindAll(c => c != cyclist && c.VirtualEnergy > 800).OrderByDescending(c => c.Data.StaticData.Type == CyclistType.CLIMBER ? 1e6f : (c.Data.StaticData.Type == CyclistType.BAROUDEUR ? 100000 : (c.Data.StaticData.Type == CyclistType.ROULEUR ? 10000 : (c.Data.StaticData.Type == CyclistType.SPRINTER ? 1000 : 0))) + c.Position.x).ToList();
                        }
                        else if (subType == EtapeSubType.NORMAL_BUMPY)
                        {
                            cyclistsList = cyclist.Team.Cyclists.FindAll(c => c != cyclist && c.VirtualEnergy > 800).OrderByDescending(c => c.Data.StaticData.Type == CyclistType.ROULEUR ? 1e6f : (c.Data.StaticData.Type == CyclistType.BAROUDEUR ? 100000 : (c.Data.StaticData.Type == CyclistType.SPRINTER ? 10000 : (c.Data.StaticData.Type == CyclistType.CLIMBER ? 1000 : 0))) + c.Position.x).ToList();
                        }
                        else
                        {
                            cyclistsList = cyclist.Team.Cyclists.FindAll(c => c != cyclist && c.VirtualEnergy > 800).OrderByDescending(c => c.Data.StaticData.Type == CyclistType.BAROUDEUR ? 1e6f : (c.Data.StaticData.Type == CyclistType.ROULEUR ? 100000 : (c.Data.StaticData.Type == CyclistType.SPRINTER ? 10000 : (c.Data.StaticData.Type == CyclistType.CLIMBER ? 1000 : 0))) + c.Position.x).ToList();
                        }

                        // The action is dropped when no teammate has enough energy.
                        if (cyclistsList != null && cyclistsList.Count > 0)
                            CyclistState.MakeAction(cyclistsList[0], action, false, forScenario, showNotification, false);
                    }
                    else if (action == CyclistActionType.RECOVER_BRING_SUPPLIES)
                    {
                        Cyclist c = null;
                        for (int i = 0; i < cyclist.Team.Cyclists.Count; i++)
                        {
                            Cyclist cTest = cyclist.Team.Cyclists[i];
                            // Picks the rearmost teammate, meaning the smallest Position.x,
                            // excluding the player's cyclist.
                            if (cTest != cyclist && (c == null || c.Position.x > cTest.Position.x))
                                c = cTest;
                        }

                        if (c != null)
                        {
                            CyclistState.MakeAction(c, action, false, forScenario, showNotification, false);
                        }
                    }
                }
                else
                {
                    // The third argument is true only when the acting cyclist is the team leader.
                    CyclistState.MakeAction(cyclist, action, cyclist == Leader, forScenario, showNotification, false);
                }
            }
        }
    }

    private void RevalidateStrategy()
    {
        // AIManager picks the objective from the team data and the current stage. With no
        // objective, the existing strategy stays as it is.
        CyclistAIObjectiveStaticData selectedObjective = AIManager.SelectObjectiveForTeam(Data, GameplayController.Instance.Map.EtapeData);

        if (selectedObjective != null)
        {
            CyclistData executorData = AIManager.SelectStrategyExecutor(selectedObjective, Data.Cyclists);

            // Get the CyclistData's corresponding Cyclist unit.
            Cyclist executor = Cyclists.Find(c => c.Data == executorData);

            // Strategies are reassigned only when there is no handler yet, the objective type
            // changed, or the executor changed. Otherwise the current handlers are kept.
            if (executorStrategy == null || executorStrategy.Objective == null || selectedObjective.Type != executorStrategy.Objective.Type || executor != executorStrategy.GetCyclist())
            {
                AssignStrategiesToTheTeamMembers(executor, selectedObjective);
            }
        }
    }

    private void AssignStrategiesToTheTeamMembers(Cyclist _executor, CyclistAIObjectiveStaticData _selectedObjective)
    {
        if (_selectedObjective != null)
        {
            // The point of interest and the rival are computed once for the executor and shared by
            // every team member.
            Gate poi = AIManager.GetPointOfInterest(_selectedObjective, _executor);
            Cyclist rival = AIManager.GetRival(_selectedObjective, _executor);

            for (int i = 0; i < Cyclists.Count; ++i)
            {
                // Each cyclist is told whether it is the executor.
                Cyclists[i].AssignStrategyHandler(Cyclists[i] == _executor, _selectedObjective, poi, rival, _executor);
            }
        }
    }

    public void AssignStrategyExecutorHandler(CyclistStrategyHandler handler)
    {
        executorStrategy = handler;
    }

    #region Inactives Cyclists related
    /// <summary>
    /// Estimates the first two inactive cyclists by mirroring the gap from the third-fastest active
    /// cyclist. With active times 100, 110, 120, inactive 0 gets 120+(120-100)=140 and inactive 1
    /// gets 120+(120-110)=130. This expects at least three active cyclists and does nothing unless
    /// there are two or more inactive ones.
    /// </summary>
    public void CalculateValuesForInactives()
    {
        if (InactiveCyclists.Count > 1)
        {
            List<Cyclist> sortedActives = Cyclists.OrderBy(c => c.VirtualTotalTime).ToList();

            InactiveCyclists[0].VirtualTotalTime = sortedActives[2].VirtualTotalTime + (sortedActives[2].VirtualTotalTime - sortedActives[0].VirtualTotalTime);

            InactiveCyclists[1].VirtualTotalTime = sortedActives[2].VirtualTotalTime + (sortedActives[2].VirtualTotalTime - sortedActives[1].VirtualTotalTime);
        }
    }
    #endregion Inactives Cyclists related
    #endregion Cyclists related

    #region Check methods related

    /// <summary>
    /// Sums the sprint and mountain points of both active and inactive cyclists.
    /// </summary>
    public int MultiplayerPoints()
    {
        int res = 0;

        foreach(Cyclist c in Cyclists)
        {
            res += c.VirtualSprintPoints;
            res += c.VirtualMountainPoints;
        }
        foreach (Cyclist c in InactiveCyclists)
        {
            res += c.VirtualSprintPoints;
            res += c.VirtualMountainPoints;
        }
        
        return res;
    }

    public float TotalVirtualTime()
    {
        float totalVirtualTimeInSeconds = 0.0f;
        for (int i = 0; i < Cyclists.Count; ++i)
        {
            totalVirtualTimeInSeconds += Cyclists[i].VirtualTotalTime;
        }

        // Inactive times are recalculated before summing, so the result includes their estimates.
        // With a single inactive cyclist, its stored time is used unchanged.
        if (InactiveCyclists.Count > 0)
        {
            CalculateValuesForInactives();
            for (int i = 0; i < InactiveCyclists.Count; ++i)
            {
                totalVirtualTimeInSeconds += InactiveCyclists[i].VirtualTotalTime;
            }
        }

        return totalVirtualTimeInSeconds;
    }

    /// <summary>
    /// An empty team counts as finished.
    /// </summary>
    public bool EveryoneFinished()
    {
        for (int i = 0; i < Cyclists.Count; ++i)
        {
            if (!Cyclists[i].Finished)
                return false;
        }
        return true;
    }

    public bool ShouldUseLessEnergyBecauseScenario()
    {
        // Without a strategy handler, the team never saves energy for an escape scenario.
        if(executorStrategy != null)
            return executorStrategy.IsEscapeScenario();
        return false;
    }

    public bool IsActionPerformedByTeam(CyclistActionType action)
    {
        for(int i = 0; i < Cyclists.Count; ++i)
        {
            if (Cyclists[i].IsDoingCorrelatedAction(action))
                return true;
        }
        return false;
    }

    #endregion Check methods related
}
