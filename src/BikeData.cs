/*
 * Computes a bike's four stat bonuses (flat, mountain, finishing, aerodynamics) from the upgrade
 * levels of its five parts. Levels come from an explicitly assigned array when one is set.
 * Otherwise they come from the BikeManager record for the owning cyclist label. RecalculateParams
 * sums per-level influences from the item database for each part, then scales the totals by the
 * current mechanic staff effect into the float properties. The effect properties change only
 * inside RecalculateParams, which the constructor and both AssignDifferentLevels overloads call,
 * so later changes to the manager's levels show up only after it runs again.
 */
using System;
using UnityEngine;

public class BikeData
{
    /// <summary>
    /// Sum of unscaled influences over all parts; reset to 0 at the start of every
    /// RecalculateParams run, along with the other three integer totals.
    /// </summary>
    public int FlatEffect { get; private set; }
    public int MountainEffect { get; private set; }
    public int FinishingEffect { get; private set; }
    public int AerodynamicsEffect { get; private set; }

    /// <summary>
    /// The matching integer total multiplied by the mechanic staff effect. These are not reset when
    /// the item database or its frame list is unavailable, so in that case they keep their last
    /// computed values.
    /// </summary>
    public float FlatEffectMechanic { get; private set; }
    public float MountainEffectMechanic { get; private set; }
    public float FinishingEffectMechanic { get; private set; }
    public float AerodynamicsEffectMechanic { get; private set; }

    private string cyclistLabel; //bez tego wtlasciel nie bedzie wiedziany
    /// <summary>
    /// When non-null, this array is indexed by the integer value of BikePartType. It takes
    /// precedence over the BikeManager lookup in both GetCurrentLevel and RecalculateParams.
    /// </summary>
    private int[] overridenBikeUpgradeLevels = null; //tylko jezeli nie gracza i ktos wyliczy sobie recznie

    /// <summary>
    /// With setEmptyBike, every part is pinned at level 1 through the override array. Otherwise
    /// levels are read from the BikeManager by label, and a null label leaves all levels at 0, so
    /// no influences are added.
    /// </summary>
    public BikeData(string _cyclistLabel = null, bool setEmptyBike = false)
    {
        cyclistLabel = _cyclistLabel;
        if (setEmptyBike)
        {
            AssignDifferentLevels(new int[] { 1, 1, 1, 1, 1 });
        }
        else
        {
            this.RecalculateParams();
        }
    }

    public int GetCurrentLevel(BikePartType part)
    {
        // An override index outside the array yields 1, and a missing manager record also yields
        // 1.
        if (overridenBikeUpgradeLevels != null)
        {
            int partVal = (int)part;
            if (partVal >= 0 && partVal < overridenBikeUpgradeLevels.Length)
            {
                return overridenBikeUpgradeLevels[partVal];
            }

            return 1;
        }

        Selrolor.TdF.BikeUpgradeData cyclistBikeData = Singleton<Selrolor.TdF.BikeManager>.Instance.GetCyclistBikeUpgradeData(cyclistLabel);
        if (cyclistBikeData != null)
        {
            return cyclistBikeData.GetLevelOfBikePart(part);
        }

        return 1;
    }



    public void RecalculateParams()
    {
        FlatEffect = 0;
        MountainEffect = 0;
        FinishingEffect = 0;
        AerodynamicsEffect = 0;

        if (TdF.ResourcesManagement.ItemDatabase.Instance != null
            && TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames != null)
        {
            int[] bikeUpgradeLevels = overridenBikeUpgradeLevels;
            if (bikeUpgradeLevels == null)
            {
                // A fresh array holds zeros, so with a null label every loop below runs zero
                // times.
                bikeUpgradeLevels = new int[5];
                if (cyclistLabel != null)
                {
                    Selrolor.TdF.BikeUpgradeData cyclistBikeData = Singleton<Selrolor.TdF.BikeManager>.Instance.GetCyclistBikeUpgradeData(cyclistLabel);
                    bikeUpgradeLevels[(int)BikePartType.FRAME] = cyclistBikeData.FrameLevel;
                    bikeUpgradeLevels[(int)BikePartType.HANDLEBAR] = cyclistBikeData.HandlebarLevel;
                    bikeUpgradeLevels[(int)BikePartType.PEDAL] = cyclistBikeData.PedalLevel;
                    bikeUpgradeLevels[(int)BikePartType.SHIFTER] = cyclistBikeData.ShifterLevel;
                    bikeUpgradeLevels[(int)BikePartType.WHEEL] = cyclistBikeData.WheelLevel;
                }
            }

            // A part at level N adds entries 0 to N-1 of its UpgradesDone list, capped by the
            // count of that part's item list. For example, frame level 3 with five frames adds
            // entries 0, 1 and 2.
            for (int i = 0; i < bikeUpgradeLevels[(int)BikePartType.FRAME] && i < TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames.Count; i++)
            {
                FlatEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames_UpgradesDone[i].FlatEffectInfluence;
                MountainEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames_UpgradesDone[i].MountainEffectInfluence;
                FinishingEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames_UpgradesDone[i].FinishingEffectInfluence;
                AerodynamicsEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames_UpgradesDone[i].AerodynamicsEffectInfluence;

            }
            for (int i = 0; i < bikeUpgradeLevels[(int)BikePartType.HANDLEBAR] && i < TdF.ResourcesManagement.ItemDatabase.Instance.I_Handlebars.Count; i++)
            {
                FlatEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].FlatEffectInfluence;
                MountainEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].MountainEffectInfluence;
                FinishingEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].FinishingEffectInfluence;
                AerodynamicsEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Handlebars_UpgradesDone[i].AerodynamicsEffectInfluence;
            }
            for (int i = 0; i < bikeUpgradeLevels[(int)BikePartType.PEDAL] && i < TdF.ResourcesManagement.ItemDatabase.Instance.I_Pedals.Count; i++)
            {
                FlatEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Pedals_UpgradesDone[i].FlatEffectInfluence;
                MountainEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Pedals_UpgradesDone[i].MountainEffectInfluence;
                FinishingEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Pedals_UpgradesDone[i].FinishingEffectInfluence;
                AerodynamicsEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Pedals_UpgradesDone[i].AerodynamicsEffectInfluence;
            }
            for (int i = 0; i < bikeUpgradeLevels[(int)BikePartType.SHIFTER] && i < TdF.ResourcesManagement.ItemDatabase.Instance.I_Shifters.Count; i++)
            {
                FlatEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Shifters_UpgradesDone[i].FlatEffectInfluence;
                MountainEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Shifters_UpgradesDone[i].MountainEffectInfluence;
                FinishingEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Shifters_UpgradesDone[i].FinishingEffectInfluence;
                AerodynamicsEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Shifters_UpgradesDone[i].AerodynamicsEffectInfluence;
            }
            for (int i = 0; i < bikeUpgradeLevels[(int)BikePartType.WHEEL] && i < TdF.ResourcesManagement.ItemDatabase.Instance.I_Wheels.Count; i++)
            {
                FlatEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Wheels_UpgradesDone[i].FlatEffectInfluence;
                MountainEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Wheels_UpgradesDone[i].MountainEffectInfluence;
                FinishingEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Wheels_UpgradesDone[i].FinishingEffectInfluence;
                AerodynamicsEffect += TdF.ResourcesManagement.ItemDatabase.Instance.I_Wheels_UpgradesDone[i].AerodynamicsEffectInfluence;
            }

            // Example: a FlatEffect of 12 with a staff effect of 1.5 gives a FlatEffectMechanic of
            // 18.
            float staffEffect = Singleton<Selrolor.TdF.ServiceLocator>.Instance.Staff.GetCurrentStaffEffect(Selrolor.TdF.StaffType.MECHANIC, false);
            this.FlatEffectMechanic = FlatEffect * staffEffect;
            this.MountainEffectMechanic = MountainEffect * staffEffect;
            this.FinishingEffectMechanic = FinishingEffect * staffEffect;
            this.AerodynamicsEffectMechanic = AerodynamicsEffect * staffEffect;
        }
    }

    public int GetOverallUpgradesLevel()
    {
        int result = 0;

        // Sums the level of every BikePartType value, then subtracts 4. Five parts all at level 1
        // sum to 5 and report 1, and each level above 1 on any part adds one more.
        foreach (BikePartType part in Enum.GetValues(typeof(BikePartType)))
        {
            result += GetCurrentLevel(part);
        }

        return (result - 4);
    }

    public void AssignDifferentLevels(int[] levels)
    {
        // The array is kept by reference, not copied. Later edits by the caller change
        // GetCurrentLevel results but not the effect totals until RecalculateParams runs again. It
        // must be stored before the recalculation so that the recalculation reads the new levels.
        this.overridenBikeUpgradeLevels = levels;
        this.RecalculateParams();
    }

    public void AssignDifferentLevels(int allLevelsUpgradeValue)
    {
        // Builds a five-entry array so every part index used by RecalculateParams is in range.
        AssignDifferentLevels(new int[] { allLevelsUpgradeValue, allLevelsUpgradeValue, allLevelsUpgradeValue, allLevelsUpgradeValue, allLevelsUpgradeValue});
    }

    public string GetCyclistLabelThatHasThisBike()
    {
        return this.cyclistLabel;
    }

	public bool AreAllUpgradesDone()
	{
        // A part counts as fully upgraded only when its level exactly equals the number of items
        // in its database list, so a level above that count also gives false.
        if (GetCurrentLevel(BikePartType.FRAME) == TdF.ResourcesManagement.ItemDatabase.Instance.I_Frames.Count
            && GetCurrentLevel(BikePartType.WHEEL) == TdF.ResourcesManagement.ItemDatabase.Instance.I_Wheels.Count
            && GetCurrentLevel(BikePartType.PEDAL) == TdF.ResourcesManagement.ItemDatabase.Instance.I_Pedals.Count
            && GetCurrentLevel(BikePartType.HANDLEBAR) == TdF.ResourcesManagement.ItemDatabase.Instance.I_Handlebars.Count
            && GetCurrentLevel(BikePartType.SHIFTER) == TdF.ResourcesManagement.ItemDatabase.Instance.I_Shifters.Count)
        {
            return true;
        }
        return false;
    }
}
