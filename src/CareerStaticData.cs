/*
 * Holds the list of competitions and finds a competition, or an etape inside any competition, by
 * id.
 */
using System.Collections.Generic;


/// <summary>
/// Contains information about all careers in game
/// </summary>
public class CareerStaticData
{
    public List<CompetitionStaticData> Competitions;  //list of all competitions

    #region Ctor
    public CareerStaticData()
    {
        Competitions = new List<CompetitionStaticData>();
    }
    #endregion

    /// <summary>
    /// Returns the first competition with that id, or null when none matches.
    /// </summary>
    public CompetitionStaticData GetCompetitionWithId(int competitionId)
    {
        return Competitions.Find(c => c.CompetitionId == competitionId);
    }
	
	/// <summary>
	/// Searches competitions in list order and returns the first matching etape found, or null if
	/// no competition holds one.
	/// </summary>
	public EtapeStaticData FindEtapeStaticData(long etapeId)
	{
		for (int i = 0; i < Competitions.Count; i++)
		{
			EtapeStaticData etape = Competitions[i].EtapeStaticDataList.Find(e => e.EtapeId == etapeId);
			if (etape != null)
			{
				return etape;
			}
		}
		return null;
	}

}
