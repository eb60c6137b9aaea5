using System.Collections.Generic;

namespace Selrolor.TdF
{
	/// <summary>
	/// Upgrade levels of one staff member; level n is LevelsList[n - 1].
	/// </summary>
	public class StaffLevelingStaticData
	{
		public StaffType StaffType;
		public List<StaffLevelStaticData> LevelsList = new List<StaffLevelStaticData>();
	}

	public class StaffLevelStaticData
	{
		public int Level;
		public int RequirementPlayerXP;
		public int RequirementManagerLevel;
		public int RequirementMechanicLevel;
		public int RequirementDoctorLevel;
		public int RequirementCoachLevel;
		public int PriceSoft;
		public float PriceSpeedUpMultiplier;
		public int UpgradeTimeInSeconds;
		public float BenefitValue;
		public int BenefitParamsMetric;

		private List<UpgradeRequirementsData> requirements;

		public List<UpgradeRequirementsData> GetRequirements()
		{
			return requirements ?? (requirements = UpgradeRequirementsData.FromLevels(0, 0, 0, RequirementPlayerXP, RequirementManagerLevel, RequirementMechanicLevel, RequirementDoctorLevel, RequirementCoachLevel));
		}

		public bool AreAllRequirementsMet()
		{
			return UpgradeRequirementsData.AreAllMet(GetRequirements());
		}
	}
}
