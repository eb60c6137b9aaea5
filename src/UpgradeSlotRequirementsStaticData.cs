using System.Collections.Generic;

/// <summary>
/// What unlocks upgrade slot SlotNumber: the requirements with a soft-currency price, or the IAP
/// that buys it outright.
/// </summary>
public class UpgradeSlotRequirementsStaticData
{
	public int SlotNumber;
	public string IAPLabel;
	public int SoftPriceToUnlockWithRequirements;
	public List<UpgradeRequirementsData> RequirementsList = new List<UpgradeRequirementsData>();

	public List<UpgradeRequirementsData> GetRequirements()
	{
		return RequirementsList;
	}

	public bool AreAllRequirementsMet()
	{
		return UpgradeRequirementsData.AreAllMet(RequirementsList);
	}
}
