using System;

namespace Selrolor.TdF
{
	/// <summary>
	/// A club event: when it runs and what it costs; pack rewards come from the base class.
	/// </summary>
	public class ClanEventStaticData : EventStaticDataWithPackRewards
	{
		public string EventName;
		public long StageEtapeId;
		public int WeatherId;
		public WeatherConfigStaticData WeatherConfigReference;
	}
}
