namespace Selrolor.TdF
{
	/// <summary>
	/// A bike part clubmates can be asked for on the club market: how many one request asks for
	/// and what the request costs in soft currency.
	/// </summary>
	public class BikePartMarketData
	{
		public string bikePart_playliveLabel;
		public int ammountOfElementsInRequest;
		public int costOfRequest;
	}
}
