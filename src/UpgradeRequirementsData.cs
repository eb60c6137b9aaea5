using System.Collections.Generic;

/// <summary>
/// One requirement an upgrade needs met, e.g. player XP level 5.
/// </summary>
public class UpgradeRequirementsData
{
	public RequirementType Type;
	public int Value;
	public int AdditionalValue;

	public UpgradeRequirementsData(RequirementType type, int value, int additionalValue)
	{
		Type = type;
		Value = value;
		AdditionalValue = additionalValue;
	}

	public bool IsRequirementMet(CyclistData cyclistData = null)
	{
		return true;
	}
}

/// <summary>
/// The requirements of one upgrade level (row n is the step from level n).
/// </summary>
public class UpgradeRequirementsListData
{
	public int Level;
	public List<UpgradeRequirementsData> RequirementsList = new List<UpgradeRequirementsData>();

	public bool AreAllRequirementsMet(CyclistData cyclistData = null)
	{
		for (int i = 0; i < RequirementsList.Count; i++)
		{
			if (!RequirementsList[i].IsRequirementMet(cyclistData))
			{
				return false;
			}
		}
		return true;
	}
}
