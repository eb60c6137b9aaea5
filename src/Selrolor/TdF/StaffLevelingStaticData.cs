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
		public int PriceSoft;
		public float PriceSpeedUpMultiplier;
		public int UpgradeTimeInSeconds;
		public float BenefitValue;
	}
}
