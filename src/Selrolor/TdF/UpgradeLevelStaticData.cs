using System.Collections.Generic;

namespace Selrolor.TdF
{
	/// <summary>
	/// One level of a staff or weather upgrade: what it asks of the player (XP and staff levels),
	/// what it costs and how long it takes.
	/// </summary>
	public abstract class UpgradeLevelStaticData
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
