namespace Selrolor.TdF
{
	/// <summary>
	/// How many bike parts of one level a club market request asks for.
	/// </summary>
	public class BikePartMarketData
	{
		public int BikePartLevel;
		public int AmountPerRequest;
	}
}
