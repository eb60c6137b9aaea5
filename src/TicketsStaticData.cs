/// <summary>
/// Stamina tickets: the cap, the refill time, the two refill packs (A and B) and what ads and
/// offers give. AppearStaminaOffer1/2 are fractions of MaxTickets at or below which an offer
/// shows; Delay is the minutes between offers.
/// </summary>
public class TicketsStaticData
{
	public int MaxTickets;
	public int MinutesToRefill;
	public int RefillAmountForA;
	public int RefillPriceForA;
	public int RefillAmountForB;
	public int RefillPriceForB;
	public int StaminaToGiveForAdsDefault;
	public int StaminaToGiveForAdsOffer;
	public float AppearStaminaOffer1;
	public float AppearStaminaOffer2;
	public int Delay;
}
