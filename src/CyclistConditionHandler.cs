/*
 * Tracks one cyclist's in-race energy in VirtualEnergy and, through static helpers, shares out a
 * team's limited energy points before a stage. Reset seeds energy from saved data, then applies
 * weather bonuses and tutorial or multiplayer overrides. Update runs each frame: it may first give
 * an AI leader a one-time refill, then subtracts an effort-based drain or adds regeneration. The
 * balance and weather fields are static, so each constructor rewrites values that all handlers
 * share. The upgrade weather bonus is written only when a player cyclist's handler is built.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Zenject;
using Tutorial;
using Zenject.Internal;
using Selrolor.Playlive.Entities;

using Selrolor.TdF;

public class CyclistConditionHandler
{
    private Cyclist cyclist;

    /// <summary>
    /// Floored at 0 by the per-frame drain; supplies and refills add to it with no upper cap in
    /// this class.
    /// </summary>
    public float VirtualEnergy;
    private float suppliesModifier = 1;
    private static float weatherImpactOnEnergy;
    private static float weatherUpgradeImpactOnEnergy;

    /// <summary>
    /// Set only by the AI refill to block a second 3500 bonus; Reset does not clear it.
    /// </summary>
    public bool RefilledEnergyAlready = false;

    private static float genericEnergyModifier;
    private static float energyRegenerationModifierFlat;
    private static float energyRegenerationModifierHardAsc;
    private static float energyRegenerationModifierHardDesc;
    private static float energyRegenerationModifierLightAsc;
    private static float energyRegenerationModifierLightDesc;
    private static float ingameClimbersEnergyImpactOnFlat;

    public float MaxPossibleForce
    {
        get
        {
            return 1f;
        }
    }

    public CyclistConditionHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;

        genericEnergyModifier = SimpleBalanceData.ENERGY_CONSUMATION_MODIFIER;
        // Floored at 0.05 because the recovery branch divides by it.
        genericEnergyModifier = genericEnergyModifier < 0.05f ? 0.05f : genericEnergyModifier;

        energyRegenerationModifierFlat = SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_FLAT;
        energyRegenerationModifierHardAsc = SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_HARD_ASC;
        energyRegenerationModifierHardDesc = SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_HARD_DESC;
        energyRegenerationModifierLightAsc = SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_LIGHT_ASC;
        energyRegenerationModifierLightDesc = SimpleBalanceData.ENERGY_REGENERATION_MODIFIER_LIGHT_DESC;

        ingameClimbersEnergyImpactOnFlat = 1f;

        weatherImpactOnEnergy = GameplayController.Instance.SelectedWeather.StaminaInfluence;

        suppliesModifier = 1f;
        if (cyclist.IsPlayerCyclist)
        {
            ActionLevelingData action = ActionsLevelingManager.Instance.GetActionData_AllowNull(CyclistActionType.RECOVER_BRING_SUPPLIES);
            // The bonus is 1 plus the action's current effect over its total effect for argument
            // 3. For example, 2 of 4 gives 1.5, so GiveSupplies refills 1.5 times the base amount;
            // if there is no action data it stays 1.
            this.suppliesModifier = action == null? 1 : action.GetCurrentEffect(3) / (float)action.GetTotalEffectValue(3) + 1f;

            WeatherLevelingData weather = ServiceLocator.Instance.Weather.GetData_AllowNull(GameplayController.Instance.SelectedWeather.WeatherType);
            // If there is no leveling data for the selected weather, the shared bonus becomes 0.
            weatherUpgradeImpactOnEnergy = weather == null? 0: weather.GetCurrentEffect(true);
        }
    }

    public void Setup()
    {
    }

    public void Reset(CyclistData data)
    {
        // With null data, VirtualEnergy keeps its previous value.
        if (data == null)
        {
            return;
        }

        VirtualEnergy = data.Energy;

        if (cyclist.IsPlayerCyclist)
        {
            VirtualEnergy += weatherImpactOnEnergy;
            VirtualEnergy += weatherUpgradeImpactOnEnergy;
        }

        // The tutorial replaces any weather bonus with full energy.
        if (GameplayController.Instance.IsTutorial)
        {
            VirtualEnergy = Globals.CYCLIST_MAX_ENERGY;
        }

        if (GameplayController.Instance.IsMultiplayer)
        {
            if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
            {
                bool isOneVsOne = false;
                bool isMountain = false;
                if (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
                {
                    var rival = PlayliveManager.Instance.GetCurrentHeadToHeadRival();
                    if (rival != null && rival.MatchData != null)
                    {
                        isMountain = rival.MatchData.GameplaySetupIsMountain;
                    }
                    TutorialData td = Tutorial.TutorialController.Instance.CurrentTutorialData;
                    isOneVsOne = td != null && td.StaticData.TutorialType == TutorialType.ONE_ON_ONE && td.CurrentStep <= 15;
                }

                // The start is a random fraction of max energy, from a lower bound up to 0.35. The
                // lower bound is 0.25 in the one-on-one tutorial up to step 15, which takes
                // precedence, then 0.3 on a mountain head-to-head, otherwise 0.22. Daily
                // challenges always use 0.22, since both flags are set only in head-to-head. With
                // a max of 10000, a mountain head-to-head starts between 3000 and 3500.
                VirtualEnergy = Globals.CYCLIST_MAX_ENERGY * UnityEngine.Random.Range(isOneVsOne ? 0.25f : isMountain ? 0.3f : 0.22f, 0.35f);
            }
        }
    }

    public void Update()
    {
        // The refill runs before the drain, so a refill granted this frame is already counted in
        // this frame's subtraction.
        UpdateDrinkingAndEating();
        UpdateHeartbeatAndEnergyConsumption();
    }

    /// <summary>
    /// Only AI cyclists outside head-to-head and daily challenge qualify. The refill happens once,
    /// adds 3500 when energy is below 6500, and needs the team objective to be a sprint or escape
    /// win.
    /// </summary>
    private void UpdateDrinkingAndEating()
    {
        if (cyclist.IsPlayerCyclist)
        {
            return;
        }

        if ((GameplayController.Instance.IsMultiplayer) && (GameDataManager.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || GameDataManager.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode))
        {
            return;
        }

        if (RefilledEnergyAlready)
        {
            return;
        }

        if (VirtualEnergy >= 6500f)
        {
            return;
        }

        if (cyclist != null && cyclist.Team != null && cyclist.Team.StrategyExecutor != null)
        {
            if (cyclist.Team.StrategyExecutor.ExecutorStrategy == null || cyclist.Team.StrategyExecutor.ExecutorStrategy.Objective == null)
            {
                return;
            }

            if (cyclist.Team.StrategyExecutor.ExecutorStrategy.Objective.Type == CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT || cyclist.Team.StrategyExecutor.ExecutorStrategy.Objective.Type == CyclistAIObjectiveType.WIN_BY_ESCAPE)
            {
                RefilledEnergyAlready = true;
                VirtualEnergy += 3500f;
            }
        }
    }
    
    private void UpdateHeartbeatAndEnergyConsumption()
    {
        const float flatLevel = 200f;

        // A player cyclist climbing inside the main group while this booster runs has its energy
        // frozen: no drain and no regeneration.
        if (cyclist.IsPlayerCyclist && GameplayController.Instance.Adaptee.IsBoosterTypeOngoing(BoosterType.BOOSTER_TYPE_6_ALBERTO_SPIN) && cyclist.IsGoingUpHill() && !cyclist.IsNotInMainPlayerGroup())
        {
            return;
        }

        // Scaling by the fast-forward speed keeps the energy change tied to game time rather than
        // real time.
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        float actionUpgradeInflucence = cyclist.IsPlayerCyclist ? GetActionUpgradeInflucence(cyclist) : 1;
        // A larger action upgrade shrinks the modifier, which lowers drain and raises recovery,
        // because recovery divides by it. The team-compatibility boost divides it further, and the
        // 0.05 floor keeps the divisor positive.
        float energyModifier = Helpers.GetCorrectSkillSetEnergyModificator(cyclist) / (actionUpgradeInflucence);

        if (cyclist.IsPlayerCyclist)
        {
            if (GameplayController.Instance.PlayerTeamCompatibilityEnergyBoost > 0)
            {
                energyModifier = energyModifier / GameplayController.Instance.PlayerTeamCompatibilityEnergyBoost;
            }
        }

        if (energyModifier < 0.05f)
        {
            energyModifier = 0.05f;
        }

        float heartBeatChange = 0f;
        // A peloton rider whose x does not pass the group's beginning regenerates at a rate set by
        // the road type, except in the short game mode.
        if ((cyclist.Group.Type == GroupType.PELOTON) && (cyclist.Position.x <= cyclist.Group.GroupBegining) && (!GameplayController.Instance.IsPlayingShortGameplayMode))
        {
            float energyRegen = 0;
            MapRoadType roadType = cyclist.GetCurrentRoadType();
            switch (roadType)
            {
                case MapRoadType.FLAT:
                default:
                    energyRegen = energyRegenerationModifierFlat;
                    break;

                case MapRoadType.HARD_ASC:
                    energyRegen = energyRegenerationModifierHardAsc;
                    break;

                case MapRoadType.HARD_DESC:
                    energyRegen = energyRegenerationModifierHardDesc;
                    break;

                case MapRoadType.LIGHT_ASC:
                    energyRegen = energyRegenerationModifierLightAsc;
                    break;

                case MapRoadType.LIGHT_DESC:
                    energyRegen = energyRegenerationModifierLightDesc;
                    break;
            }

            // A negative change means regeneration; the clamp stops a negative modifier from
            // turning into a drain.
            heartBeatChange = -energyRegen * 2;
            if (heartBeatChange > 0)
            {
                heartBeatChange = 0;
            }
        }
        else
        {
            // Otherwise the change follows force above 200: force 300 gives +150 (drain), and
            // force 100 gives -150 (recovery). Recovery is zeroed while the rider awaits the next
            // group.
            heartBeatChange = (cyclist.ForceCurrentlyBeingApplied - flatLevel) * 1.5f;
            if (heartBeatChange < 0 && cyclist.State.GetActionType() == CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
            {
                heartBeatChange = 0;
            }
        }

        // Halved and scaled by time, a change of 150 at deltaTime 0.02 becomes 1.5.
        heartBeatChange = (heartBeatChange * deltaTime * 0.5f) / 1;

        // Drain is multiplied and recovery is divided, so a modifier below 1 helps both ways. With
        // an energyModifier of 0.5 and a generic modifier of 1, a drain of 1.5 becomes 0.75 and a
        // recovery of -1.5 becomes -3.
        if (heartBeatChange > 0)
        {
            heartBeatChange = (heartBeatChange * energyModifier) * genericEnergyModifier;
        }
        else
        {
            heartBeatChange = (heartBeatChange / energyModifier) / genericEnergyModifier;
        }

        // A climber outside the peloton pushing above 70% on flat road pays extra. At 0.8 force,
        // the drain is multiplied by 1.8.
        if (cyclist.Data.StaticData.Type == CyclistType.CLIMBER && cyclist.Group.Type != GroupType.PELOTON && cyclist.ForceCurrentlyBeingAppliedPercent > 0.7f && cyclist.GetCurrentRoadType() == MapRoadType.FLAT && heartBeatChange > 0)
        {
            heartBeatChange += heartBeatChange * cyclist.ForceCurrentlyBeingAppliedPercent * ingameClimbersEnergyImpactOnFlat;
        }

        // Recovery is halved. Drain is cut 35% while creating an escape (not in short mode) and
        // 25% for the team scenario; together these give 0.4875 of the drain.
        if (heartBeatChange < 0)
        {
            heartBeatChange /= 2;
        }
        else
        {
            if (cyclist.IsInEscapeCreatingAction() && !GameplayController.Instance.IsPlayingShortGameplayMode)
            {
                heartBeatChange *= 0.65f;
            }
            if (cyclist.Team.ShouldUseLessEnergyBecauseScenario())
            {
                heartBeatChange *= 0.75f;
            }
        }

        // Player cyclists use the doctor staff effect. A multiplayer team's data overrides it with
        // that team's doctor level.
        float modifyChange = 0;

        if (cyclist.IsPlayerCyclist)
        {
            modifyChange = ServiceLocator.Instance.Staff.GetCurrentStaffEffect(StaffType.DOCTOR);
        }

        if (cyclist.Data != null)
        {
            if (cyclist.Data.TeamData != null)
            {
                if (cyclist.Data.TeamData.IsMultiplayer)
                {
                    modifyChange = ServiceLocator.Instance.Staff.GetCurrentStaffEffect(StaffType.DOCTOR, false, cyclist.Data.TeamData.MultiplayerStaffDoctorLevel);
                }
            }
        }

        
        // After clamping to 0..1, an effect of 0.2 multiplies drain by 0.8 and recovery by 1.2.
        modifyChange = Mathf.Max(0, Mathf.Min(1, modifyChange));

        if (modifyChange > 0)
        {
            if (heartBeatChange > 0)
            {
                heartBeatChange *= (1 - modifyChange);
            }
            else
            {
                heartBeatChange *= (1 + modifyChange);
            }
        }

        // Subtracting a negative change raises energy; the result never goes below 0.
        VirtualEnergy = Mathf.Max(0, VirtualEnergy - heartBeatChange);
    }

    public void GiveSupplies()
    {
        VirtualEnergy += Globals.CYCLIST_SUPPLIES_ENERGY_REFILL * suppliesModifier;
    }

    public void OnPassedRestockZone()
    {
    }

    /// <summary>
    /// Each cyclist's missing energy is converted to points: the ceiling of the shortfall over the
    /// energy per point, with negative energy counted as 0. If the total exceeds the points
    /// available, one point is removed per cyclist in turn, skipping zeros. For example, needs
    /// [3,1,0] with 2 available become [2,0,0].
    /// </summary>
    public static List<int> GetListOfEnergyPointsForEachCyclist(TeamData teamData, CompetitionStateData competition)
    {
        List<int> energy = new List<int>();
        for (int i = 0; i < teamData.Cyclists.Count; i++)
        {
            energy.Add(Mathf.CeilToInt((Globals.CYCLIST_MAX_ENERGY - Mathf.Max(teamData.Cyclists[i].Energy, 0)) / Globals.CYCLIST_ENERGY_FOR_ONE_ENERGY_POINT));
        }

        int sumOfEnergyPoints = energy.Sum();

        int currentAvailableEnergyPoints = competition.EnergyPointsAvailable;

        int idx = 0;
        while (currentAvailableEnergyPoints < sumOfEnergyPoints && sumOfEnergyPoints > 0)
        {
            if (energy[idx] > 0)
            {
                energy[idx]--;
                sumOfEnergyPoints--;
            }

            idx++;
            idx = idx >= teamData.Cyclists.Count ? 0 : idx;
        }

        return energy;
    }

    /// <summary>
    /// Each pass picks a target and spends at most one point (1000 energy) on it. The loop stops
    /// when there is no target or no points left, and returns the leftover points.
    /// </summary>
    public static int AutoAssignCyclistEnergy(TeamData teamData, EtapeData etapeData, int energyPoints)
    {
        CyclistData cyclistData = null;

        do
        {
            cyclistData = GetTeammateWithLowestAndNotFullEnergy(teamData, etapeData);
            energyPoints = AddEnergyForCyclist(cyclistData, energyPoints);
        }
        while(cyclistData != null && energyPoints > 0);

        return energyPoints;
    }

    /// <summary>
    /// The AI's strategy executor for the team objective is preferred if it is below 10000.
    /// Otherwise it picks, among teammates below 10000, the one with the lowest TotalTime minus
    /// points/1000, using mountain points on normal mountain stages and sprint points elsewhere.
    /// For example, a TotalTime of 100 with 2000 points ranks as 98. It returns null if no one is
    /// below 10000.
    /// </summary>
    private static CyclistData GetTeammateWithLowestAndNotFullEnergy(TeamData teamData, EtapeData etapeData)
    {
        var objec = AIManager.SelectObjectiveForTeam(teamData, etapeData);
        var bestCyclist = AIManager.SelectStrategyExecutor(objec, teamData.Cyclists);

        if (bestCyclist.Energy < 10000)
        {
            return bestCyclist;
        }

        var teammates = teamData.Cyclists.FindAll(c => c.Energy < 10000).ToList();

        if (teammates != null && teammates.Count > 0)
        {
            List<CyclistData> bestList = null;

            if (etapeData.StaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN)
            {
                bestList = teammates.OrderBy(c => c.TotalTime - ((float)c.MountainPoints / 1000)).ToList();
            }
            else
            {
                bestList = teammates.OrderBy(c => c.TotalTime - ((float)c.SprintPoints / 1000)).ToList();
            }

            if (bestList != null && bestList.Count > 0)
            {
                return bestList[0];
            }
        }

        return null;
    }

    /// <summary>
    /// Draws from the competition pool: adds 1000 within 0..10000 and reports whether a point was
    /// spent.
    /// </summary>
    public static bool AddEnergyForCyclist(CyclistData cyclistData, CompetitionStateData competition)
    {
        if (competition.EnergyPointsAvailable > 0 && cyclistData != null)
        {
            if (cyclistData.Energy != Globals.CYCLIST_MAX_ENERGY)
            {
                cyclistData.Energy = Mathf.Max(Mathf.Min(cyclistData.Energy + 1000, 10000), 0);
                competition.EnergyPointsAvailable--;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same step for a counted budget; returns the points unchanged when nothing was spent.
    /// </summary>
    public static int AddEnergyForCyclist(CyclistData cyclistData, int energyPoints)
    {
        if (energyPoints > 0 && cyclistData != null)
        {
            if (cyclistData.Energy != Globals.CYCLIST_MAX_ENERGY)
            {
                cyclistData.Energy = Mathf.Max(Mathf.Min(cyclistData.Energy + 1000, 10000), 0);
                energyPoints--;
            }
        }

        return energyPoints;
    }

    /// <summary>
    /// Returns the energy upgrade factor for the current action, which becomes a divisor of the
    /// energy modifier. Any action not listed uses the slipstream value.
    /// </summary>
    private float GetActionUpgradeInflucence(Cyclist cyclist)
    {
        var state = cyclist.State;

        switch (state.GetActionType())
        {
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON:
            case CyclistActionType.OFFENSIVE_ESCAPE_FROM_PELOTON_HELPER:
                return GameplayController.Instance.ActionUpgrade_Escape_Energy;

            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
            case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                return GameplayController.Instance.ActionUpgrade_CreateTrain_Energy;

            case CyclistActionType.GROUP_MAKE_A_PACELINE:
                return GameplayController.Instance.ActionUpgrade_Paceline_Energy;

            case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                return GameplayController.Instance.ActionUpgrade_Catch_Energy;

            case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                return GameplayController.Instance.ActionUpgrade_GiveAll_Energy;

            case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                return GameplayController.Instance.ActionUpgrade_Wait_Energy;

            case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
            case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                return GameplayController.Instance.ActionUpgrade_SprintWithTeammate_Energy;


            default:
                return GameplayController.Instance.ActionUpgrade_Slipstream_Energy;
        }
    }
}
