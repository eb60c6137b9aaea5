/*
 * Groups locId strings by etape id, appending to that id's list or creating the list on first use;
 * duplicates are kept in insertion order.
 */
using System.Collections.Generic;

public class TutorialAdvicesData
{
    public Dictionary<int, List<string>> AvailableAdvices;

    public TutorialAdvicesData()
    {
        AvailableAdvices = new Dictionary<int, List<string>>();
    }

    public void AddEtape( int etapeId, string locId )
    {
        if( AvailableAdvices.ContainsKey( etapeId ) )
        {
            AvailableAdvices[ etapeId ].Add( locId );
        }
        else
        {
            AvailableAdvices.Add( etapeId, new List<string>() { locId } );
        }
    }
}
