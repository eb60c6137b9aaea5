/*
 * Holds a clan's name, logo ID, description, required trophy count and location ID. All of them
 * are set once in the constructor and are read-only outside the class through private setters.
 */
using System;

namespace Selrolor.Social.Clans
{
    [Serializable]
    public class ClanBasicInfo
    {
        public string ClanName { get; private set; }
        public int LogoID { get; private set; }
        public string Description { get; private set; }
        public int RequiredTrophies { get; private set; }
        public string LocationID { get; private set; }

        public ClanBasicInfo(string _clanName, int _logoID, string _description, int _requiredTrophies,
            string _locationID)
        {
            ClanName = _clanName;
            LogoID = _logoID;
            Description = _description;
            RequiredTrophies = _requiredTrophies;
            LocationID = _locationID;
        }
    }
}
