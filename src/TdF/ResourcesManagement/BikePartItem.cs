using System;
using Selrolor.Playlive.Entities;

namespace TdF.ResourcesManagement
{
	/// <summary>
	/// A bike part of one type and level: properties "Type" (a BikePartType name), "Level", and
	/// optionally "Image" and "Bundle" for its sprite.
	/// </summary>
	public class BikePartItem : InventoryItem
	{
		public BikePartType Type { get; private set; }
		public int Level { get; private set; }
		public string ImageName { get; private set; }
		public string BundleName { get; private set; }
		public string Name => playliveItem.Content != null ? playliveItem.Content.Name : label;

		public BikePartItem(Item _playliveItem) : base(_playliveItem)
		{
			Type = (BikePartType)Enum.Parse(typeof(BikePartType), GetProperty("Type"));
			Level = Convert.ToInt32(GetProperty("Level", "1"));
			ImageName = GetProperty("Image", label);
			BundleName = GetProperty("Bundle", "bike-parts-gfx");
		}

		public int GetItemLevel()
		{
			return Level;
		}
	}
}
