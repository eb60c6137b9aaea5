using Selrolor.Playlive.Entities;

/// <summary>
/// An upgrade slot; an owned one comes from an inventory item labelled "UpgradeSlot_N".
/// </summary>
public class UpgradeSlotStaticData
{
	public int Number;
	public Item Item;

	public UpgradeSlotStaticData(int number)
	{
		Number = number;
	}

	public UpgradeSlotStaticData(Item item)
	{
		Item = item;
		int number;
		Number = item != null && item.Label != null && int.TryParse(item.Label.Substring(item.Label.LastIndexOf('_') + 1), out number) ? number : 1;
	}
}
