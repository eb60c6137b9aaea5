namespace Selrolor.TdF
{
	/// <summary>
	/// Club market timings, in minutes.
	/// </summary>
	public class MarketTimeLimitations
	{
		public int minutesAfterRequestsVanishes;
		public int minutesAfterRequestIsNotActive;
		public int minutesAfterNextRequestCanBeMadeAfterPrev;
		public int minutesAfterDonationsVanishes;
	}
}
