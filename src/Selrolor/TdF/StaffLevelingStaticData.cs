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

	public class StaffLevelStaticData : UpgradeLevelStaticData
	{
		public float BenefitValue;
		public int BenefitParamsMetric;
	}
}
