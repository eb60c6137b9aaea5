namespace Selrolor.TdF
{
	/// <summary>
	/// A weather setup a stage or event can use; influences are multipliers on riders' speed and
	/// stamina use.
	/// </summary>
	public class WeatherConfigStaticData
	{
		public int WeatherId;
		public WeatherType WeatherType;
		public float SpeedInfluence = 1f;
		public float StaminaInfluence = 1f;
	}
}
