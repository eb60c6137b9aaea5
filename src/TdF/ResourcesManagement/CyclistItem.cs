using System;
using Selrolor.Playlive.Entities;

namespace TdF.ResourcesManagement
{
	/// <summary>
	/// A rider the player can own. Its id is the "CyclistId" property, or the number after
	/// "I_Cyclist_" in its label.
	/// </summary>
	public class CyclistItem : InventoryItem
	{
		public int CyclistId { get; private set; }

		public CyclistItem(Item _playliveItem) : base(_playliveItem)
		{
			string id = GetProperty("CyclistId", label.Substring(label.IndexOf("I_Cyclist_") + "I_Cyclist_".Length));
			CyclistId = Convert.ToInt32(id);
		}
	}
}
