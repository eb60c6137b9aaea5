/*
 * One row of a clan score list: name, id, logo id, trophy count and Number. GetNumber returns
 * Number for the IGetNumber interface, and ClanScoreListElementView shows Number as the rank.
 */
using Selrolor.UI;

namespace Selrolor.Social.Clans
{
	public class ClanScoreListElementData : IGetNumber
	{
		public string ClanName { get; private set; }
		public string ClanID { get; private set; }
		public int LogoID { get; private set; }
		public int TrophyCount { get; private set; }
		public int Number { get; private set; }

		public ClanScoreListElementData(string _clanName, string _clanID, int _logoID, int _trophyCount, int _number)
		{
			ClanName = _clanName;
			ClanID = _clanID;
			LogoID = _logoID;
			TrophyCount = _trophyCount;
			Number = _number;
		}

		public int GetNumber()
		{
			return Number;
		}
	}
}
