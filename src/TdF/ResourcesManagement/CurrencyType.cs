/*
 * Two currency kinds: soft and hard.
 */
namespace TdF.ResourcesManagement
{
	public enum CurrencyType
	{
		Soft, 
		Hard
	}
}
