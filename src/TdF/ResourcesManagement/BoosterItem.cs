using System;
using Selrolor.Playlive.Entities;
using Selrolor.TdF;

namespace TdF.ResourcesManagement
{
	/// <summary>
	/// A booster; its type is the "BoosterType" property (name or number), or the number after
	/// "Booster_" in its label.
	/// </summary>
	public class BoosterItem : InventoryItem
	{
		public BoosterType BoosterType { get; private set; }

		public Item Item => playliveItem;

		public BoosterItem(Item _playliveItem) : base(_playliveItem)
		{
			string type = GetProperty("BoosterType", label.Substring(label.IndexOf("Booster_") + "Booster_".Length));
			BoosterType = (BoosterType)Enum.Parse(typeof(BoosterType), type);
		}
	}
}
