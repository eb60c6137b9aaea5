using System;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;

namespace TdF.ResourcesManagement
{
	/// <summary>
	/// A catalogue item of the backend as the game sees it: its label, the backend item and the
	/// prices it can be bought for.
	/// </summary>
	public class InventoryItem
	{
		public Item playliveItem;

		public InventoryItem(Item _playliveItem)
		{
			playliveItem = _playliveItem;
		}

		public string label => playliveItem.Label;

		public string ItemName => playliveItem.Label;

		public List<Price> Prices => playliveItem.Content != null && playliveItem.Content.Prices != null ? playliveItem.Content.Prices : new List<Price>();

		public int GetSoftCurrencyPrice()
		{
			return GetCurrencyPrice("C_SOFT");
		}

		public int GetHardCurrencyPrice()
		{
			return GetCurrencyPrice("C_HARD");
		}

		/// <summary>
		/// The amount the first price that names this currency asks for, 0 when none does.
		/// </summary>
		private int GetCurrencyPrice(string currency)
		{
			foreach (var price in Prices)
			{
				if (price.ContainsKey(currency))
				{
					return Convert.ToInt32(price[currency]);
				}
			}
			return 0;
		}

		protected string GetProperty(string key, string defaultValue = null)
		{
			object value;
			if (playliveItem.Properties != null && playliveItem.Properties.TryGetValue(key, out value) && value != null)
			{
				return value.ToString();
			}
			return defaultValue;
		}
	}
}
