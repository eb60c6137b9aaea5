using System.Collections.Generic;

/// <summary>
/// A static AI team: its five riders and its jersey, resolved by SaveHelper from the ids in the
/// team row.
/// </summary>
public class TeamStaticData
{
	public int TeamId;
	public string Name;
	public string Nationality;
	public int JerseyId;
	public List<int> CyclistsIds = new List<int>();
	public JerseyStaticData JerseyStaticDataReference;
	public List<CyclistStaticData> CyclistsStaticDataReferencesList = new List<CyclistStaticData>();
}
