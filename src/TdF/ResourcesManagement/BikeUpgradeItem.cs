using System;
using System.Collections.Generic;
using Selrolor.Playlive.Entities;

namespace TdF.ResourcesManagement
{
	/// <summary>
	/// The upgrade that fits a bike part of the same type and level. Its first price holds the
	/// soft currency and the parts it takes; "UpgradeTime" is in seconds and "SpeedUpPriceFactor"
	/// scales the speed-up price. "FlatEffect", "MountainEffect", "FinishingEffect" and
	/// "AerodynamicsEffect" are what the upgrade adds to a bike's effects.
	/// </summary>
	public class BikeUpgradeItem : InventoryItem
	{
		public BikePartType Type { get; private set; }
		public int Level { get; private set; }
		public int UpgradeTime { get; private set; }
		public float SpeedUpPriceFactor { get; private set; }
		public int FlatEffectInfluence { get; private set; }
		public int MountainEffectInfluence { get; private set; }
		public int FinishingEffectInfluence { get; private set; }
		public int AerodynamicsEffectInfluence { get; private set; }

		public BikeUpgradeItem(Item _playliveItem) : base(_playliveItem)
		{
			Type = (BikePartType)Enum.Parse(typeof(BikePartType), GetProperty("Type"));
			Level = Convert.ToInt32(GetProperty("Level", "1"));
			UpgradeTime = Convert.ToInt32(GetProperty("UpgradeTime", "0"));
			SpeedUpPriceFactor = Convert.ToSingle(GetProperty("SpeedUpPriceFactor", "1"), System.Globalization.CultureInfo.InvariantCulture);
			FlatEffectInfluence = Convert.ToInt32(GetProperty("FlatEffect", "0"));
			MountainEffectInfluence = Convert.ToInt32(GetProperty("MountainEffect", "0"));
			FinishingEffectInfluence = Convert.ToInt32(GetProperty("FinishingEffect", "0"));
			AerodynamicsEffectInfluence = Convert.ToInt32(GetProperty("AerodynamicsEffect", "0"));
		}

		public int GetItemLevel()
		{
			return Level;
		}

		public int UpgradeStartPriceSoftCurrency => GetSoftCurrencyPrice();

		/// <summary>
		/// How many parts the first price takes: every entry that is not a currency.
		/// </summary>
		public int UpgradeStartPriceBikePartCount
		{
			get
			{
				int count = 0;
				if (Prices.Count > 0)
				{
					foreach (KeyValuePair<string, uint> entry in Prices[0])
					{
						if (entry.Key != "C_SOFT" && entry.Key != "C_HARD")
						{
							count += (int)entry.Value;
						}
					}
				}
				return count;
			}
		}
	}
}
