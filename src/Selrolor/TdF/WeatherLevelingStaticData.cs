using System.Collections.Generic;

namespace Selrolor.TdF
{
	/// <summary>
	/// Upgrade levels of one weather kind; level n is LevelsList[n - 1].
	/// </summary>
	public class WeatherLevelingStaticData
	{
		public WeatherType WeatherType;
		public List<WeatherLevelStaticData> LevelsList = new List<WeatherLevelStaticData>();
	}

	public class WeatherLevelStaticData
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
		public float SpeedBonus;
		public float StaminaBonus;
		public float SpeedBonusDisplayVal;
		public float StaminaBonusDisplayVal;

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
