/*
 * Sections of the purchase shop view: featured items, both currencies, and packs.
 */
namespace TdF.ResourcesManagement
{
	public enum IAPShopViewEnum 
	{
		Feature,
		SoftCurrency,
		HardCurrency,
		Packs
	}
}
