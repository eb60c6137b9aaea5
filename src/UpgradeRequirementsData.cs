using System.Collections.Generic;
using Selrolor.FenvaLin;
using Selrolor.TdF;

/// <summary>
/// One requirement an upgrade needs met: Value is the level needed; for the *_AND_QUANTITY kinds
/// AdditionalValue is how many riders or bikes need it, and for SINGLE_ACTION_LEVEL it is the
/// action (CyclistActionType). The PERSONAL_* kinds, and TRAINING_LEVEL and BIKE_LEVEL when a
/// rider is given, look at that rider; otherwise at the player's best.
/// </summary>
public class UpgradeRequirementsData
{
	public RequirementType Type;
	public int Value;
	public int AdditionalValue;

	public UpgradeRequirementsData(RequirementType type, int value, int additionalValue)
	{
		Type = type;
		Value = value;
		AdditionalValue = additionalValue;
	}

	public bool IsRequirementMet(CyclistData cyclistData = null)
	{
		switch (Type)
		{
			case RequirementType.BIKE_LEVEL_AND_QUANTITY:
				return Singleton<BikeManager>.Instance.FindAmountOfBikesWithLevelOrHigher(Value) >= AdditionalValue;
			case RequirementType.SILVER_RIDER_LEVEL_AND_QUANTITY:
				return Singleton<TrainingManager>.Instance.FindAmountOfCyclistsWithTrainingLevel(LeagueCategory.SILVER, Value) >= AdditionalValue;
			case RequirementType.GOLD_RIDER_LEVEL_AND_QUANTITY:
				return Singleton<TrainingManager>.Instance.FindAmountOfCyclistsWithTrainingLevel(LeagueCategory.GOLD, Value) >= AdditionalValue;
		}
		return GetCurrentValue(cyclistData) >= Value;
	}

	/// <summary>
	/// The level the requirement is measured against now.
	/// </summary>
	public int GetCurrentValue(CyclistData cyclistData = null)
	{
		switch (Type)
		{
			case RequirementType.TRAINING_LEVEL:
			case RequirementType.PERSONAL_TRAINING_LEVEL:
				return cyclistData != null ? cyclistData.TrainingData.CardLevel : Singleton<TrainingManager>.Instance.FindHighestTrainingLevel();
			case RequirementType.BIKE_LEVEL:
			case RequirementType.PERSONAL_BIKE_LEVEL:
				return cyclistData != null ? cyclistData.BikeData.GetOverallUpgradesLevel() : Singleton<BikeManager>.Instance.FindHighestBikeLevel();
			case RequirementType.ACTIONS_LEVEL:
				return Singleton<ActionsLevelingManager>.Instance.FindLowestUpgradeLevel();
			case RequirementType.SINGLE_ACTION_LEVEL:
				ActionLevelingData action = Singleton<ActionsLevelingManager>.Instance.GetActionData_AllowNull((CyclistActionType)AdditionalValue);
				return action != null ? action.Level : 0;
			case RequirementType.PLAYER_XP_LEVEL:
				return Singleton<GameDataManager>.Instance.PlayerStateData.Level;
			case RequirementType.STAFF_MANAGER_LEVEL:
				return ServiceLocator.Instance.Staff.GetCurrentStaffUpgradeLevel(StaffType.MANAGER);
			case RequirementType.STAFF_MECHANIC_LEVEL:
				return ServiceLocator.Instance.Staff.GetCurrentStaffUpgradeLevel(StaffType.MECHANIC);
			case RequirementType.STAFF_DOCTOR_LEVEL:
				return ServiceLocator.Instance.Staff.GetCurrentStaffUpgradeLevel(StaffType.DOCTOR);
			case RequirementType.STAFF_COACH_LEVEL:
				return ServiceLocator.Instance.Staff.GetCurrentStaffUpgradeLevel(StaffType.COACH);
			case RequirementType.WEATHERS_LEVEL:
				return ServiceLocator.Instance.Weather.FindLowestUpgradeLevel();
		}
		return 0;
	}

	/// <summary>
	/// The requirements of a leveling row's Requirement* columns; 0 means none.
	/// </summary>
	public static List<UpgradeRequirementsData> FromLevels(int training, int bike, int weathers, int playerXP, int manager, int mechanic, int doctor, int coach)
	{
		var requirements = new List<UpgradeRequirementsData>();
		int[] values = { training, bike, weathers, playerXP, manager, mechanic, doctor, coach };
		RequirementType[] types = { RequirementType.TRAINING_LEVEL, RequirementType.BIKE_LEVEL, RequirementType.WEATHERS_LEVEL, RequirementType.PLAYER_XP_LEVEL,
			RequirementType.STAFF_MANAGER_LEVEL, RequirementType.STAFF_MECHANIC_LEVEL, RequirementType.STAFF_DOCTOR_LEVEL, RequirementType.STAFF_COACH_LEVEL };
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i] > 0)
			{
				requirements.Add(new UpgradeRequirementsData(types[i], values[i], -1));
			}
		}
		return requirements;
	}

	public static bool AreAllMet(List<UpgradeRequirementsData> requirements, CyclistData cyclistData = null)
	{
		return requirements.TrueForAll(r => r.IsRequirementMet(cyclistData));
	}
}

/// <summary>
/// The requirements of one upgrade level (rider training or bike), indexed by the current level.
/// </summary>
public class UpgradeRequirementsListData
{
	public int Level;
	public List<UpgradeRequirementsData> RequirementsList = new List<UpgradeRequirementsData>();

	public bool AreAllRequirementsMet(CyclistData cyclistData = null)
	{
		return UpgradeRequirementsData.AreAllMet(RequirementsList, cyclistData);
	}
}
