/*
 * Holds the limits for creating and joining a clan: the trophy ceiling and step for the
 * required-trophies picker, the creation price and the member cap. Values are set only through the
 * constructor; Default, for instance, allows up to 20 members.
 */
using UnityEngine;
using Zenject;

namespace Selrolor.Social.Clans
{
    [System.Serializable]
    public class ClanCreationInfo
    {
        public int MaxTrophies { get; private set; }
        public int TrophiesIncrement { get; private set; }
        public int ClanPrice { get; private set; }
        public int MaxMemberCount { get; private set; }        
        
        public static ClanCreationInfo Default = new ClanCreationInfo(1000000, 100, 10000, 20);
        public static ClanCreationInfo Develop = new ClanCreationInfo(0, 0, 0, 20);

        public ClanCreationInfo(int _maxTrophies, int _trophiesIncrement, int _clanPrice, int _maxMemberCount)
        {
            MaxTrophies = _maxTrophies;
            TrophiesIncrement = _trophiesIncrement;
            ClanPrice = _clanPrice;
            MaxMemberCount = _maxMemberCount;
        }
    }
}
