using System.Collections.Generic;
using TdF.ResourcesManagement;

namespace Selrolor.TdF
{
	/// <summary>
	/// The upgrade slots shared by every kind of upgrade: each rider training, bike, staff, weather
	/// or action upgrade in progress takes one slot.
	/// </summary>
	public class GenericUpgradeManager : Singleton<GenericUpgradeManager>
	{
		private readonly List<UpgradeSlotStaticData> upgradeSlots = new List<UpgradeSlotStaticData>();

		/// <summary>
		/// Reads the slots "UpgradeSlot_1", "UpgradeSlot_2", ... from the item database, up to the
		/// first number it lacks; the item database must be loaded.
		/// </summary>
		public void LoadData()
		{
			upgradeSlots.Clear();
			for (int number = 1; ItemDatabase.Instance.IsItemExists(Globals.UPGRADE_SLOT_STATIC_DATA_PREFIX + number); number++)
			{
				upgradeSlots.Add(new UpgradeSlotStaticData(ItemDatabase.Instance.GetItem(Globals.UPGRADE_SLOT_STATIC_DATA_PREFIX + number).playliveItem));
			}
		}

		/// <summary>
		/// A slot the item database lacks gets static data with its number only.
		/// </summary>
		public UpgradeSlotStaticData GetUpgradeSlotStaticData(int slotNumber)
		{
			UpgradeSlotStaticData slot = upgradeSlots.Find(s => s.Number == slotNumber);
			return slot ?? new UpgradeSlotStaticData(slotNumber);
		}

		public int GetAmountOfOngoingUpgrades()
		{
			return TrainingManager.Instance.HowManyRidersUpgrading()
				+ BikeManager.Instance.HowManyPlayerRidersBikesUpgrading()
				+ ServiceLocator.Instance.Staff.GetOngoingUpgradesCount()
				+ ServiceLocator.Instance.Weather.GetOngoingUpgradesCount()
				+ ActionsLevelingManager.Instance.GetOngoingUpgradesCount();
		}
	}
}
