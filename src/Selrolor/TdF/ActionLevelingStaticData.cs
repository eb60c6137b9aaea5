/*
 * Describes the static data for leveling a cyclist action, with one ActionLevelStaticData entry
 * per level. Each level holds its prices, upgrade time and effect parameters, plus up to eight
 * requirement thresholds. GetRequirements turns those thresholds into a list of
 * UpgradeRequirementsData the first time it is called, and AreAllRequirementsMet checks that list.
 */
using System.Collections.Generic;

namespace Selrolor.TdF
{
	public class ActionLevelingStaticData
	{ 
		public CyclistActionType ActionType;
		
		public List<ActionLevelStaticData> LevelsList = new List<ActionLevelStaticData>();
	}
	
	public class ActionLevelStaticData
	{
		public int Level;
		
		public int RequiredCyclistTrainingLevel;

		public int RequiredBikeUpgradedLevel;

		public int RequirementAllWeathersLevel;

		public int RequirementPlayerXP;

		public int RequirementManagerLevel;

		public int RequirementMechanicLevel;

		public int RequirementDoctorLevel;

		public int RequirementCoachLevel;
		
		public int PriceSoft;

		public float PriceSpeedUpMultiplier;

		public int UpgradeTimeInSeconds;
		
		public List<int> EffectParamsValuesList;

		public List<string> EffectParamsLocIdList;

		public List<int> EffectParamsMetric;

		/// <summary>
		/// Cache filled on the first GetRequirements call. Threshold fields changed after that call
		/// are not picked up.
		/// </summary>
		private List<UpgradeRequirementsData> requirements;
		public List<UpgradeRequirementsData> GetRequirements()
		{
			if (requirements != null)
			{
				return requirements;
			}

			// Only thresholds above zero become requirements, so zero or a negative value means no
			// requirement of that kind. The list order is training, bike, weathers, XP, manager,
			// mechanic, doctor, coach.
			requirements = new List<UpgradeRequirementsData>();
			if (RequiredCyclistTrainingLevel > 0)
			{
				requirements.Add(new UpgradeRequirementsData(
					RequirementType.TRAINING_LEVEL, RequiredCyclistTrainingLevel, -1));
			}
			if (RequiredBikeUpgradedLevel > 0)
			{
				requirements.Add(new UpgradeRequirementsData(
					RequirementType.BIKE_LEVEL, RequiredBikeUpgradedLevel, -1));
			}
			if (RequirementAllWeathersLevel > 0)
			{
				requirements.Add(new UpgradeRequirementsData(
					RequirementType.WEATHERS_LEVEL, RequirementAllWeathersLevel, -1));
			}
			if (RequirementPlayerXP > 0)
			{
				requirements.Add(new UpgradeRequirementsData(
					RequirementType.PLAYER_XP_LEVEL, RequirementPlayerXP, -1));
			}
			if (RequirementManagerLevel > 0)
			{
				requirements.Add(new UpgradeRequirementsData(
					RequirementType.STAFF_MANAGER_LEVEL, RequirementManagerLevel, -1));
			}
			if (RequirementMechanicLevel > 0)
			{
				requirements.Add(new UpgradeRequirementsData(
					RequirementType.STAFF_MECHANIC_LEVEL, RequirementMechanicLevel, -1));
			}
			if (RequirementDoctorLevel > 0)
			{
				requirements.Add(new UpgradeRequirementsData(
					RequirementType.STAFF_DOCTOR_LEVEL, RequirementDoctorLevel, -1));
			}
			if (RequirementCoachLevel > 0)
			{
				requirements.Add(new UpgradeRequirementsData(
					RequirementType.STAFF_COACH_LEVEL, RequirementCoachLevel, -1));
			}
			
			return requirements;
		}
		
		/// <summary>
		/// Stops at the first unmet requirement. A level with no positive thresholds has an empty
		/// list and counts as met.
		/// </summary>
		public bool AreAllRequirementsMet() {
			var requirements = GetRequirements();
			for (var i = 0; i < requirements.Count; i++) {
				if (!requirements[i].IsRequirementMet()) {
					return false;
				}
			}
			
			return true;
		}
		
	}
}
