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

	public class WeatherLevelStaticData : UpgradeLevelStaticData
	{
		public float SpeedBonus;
		public float StaminaBonus;
		public float SpeedBonusDisplayVal;
		public float StaminaBonusDisplayVal;
	}
}
