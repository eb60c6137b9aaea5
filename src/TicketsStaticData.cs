/// <summary>
/// Stamina tickets: the cap and what a refill costs.
/// </summary>
public class TicketsStaticData
{
	public int MaxTickets;
	public int RefillPriceForB;
}
