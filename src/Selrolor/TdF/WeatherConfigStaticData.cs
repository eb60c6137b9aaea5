namespace Selrolor.TdF
{
	/// <summary>
	/// A weather setup a stage or event can use. SpeedInfluence, -1 to 1, is a share of the 20%
	/// that weather adds to or takes from every rider's speed; StaminaInfluence is energy added to
	/// the player's riders at the start (0 for both: no influence).
	/// </summary>
	public class WeatherConfigStaticData
	{
		public int WeatherId;
		public WeatherType WeatherType;
		public float SpeedInfluence = 0f;
		public float StaminaInfluence = 0f;
	}
}
