/*
 * Deadline plus trophy amount for a clan's next chest; only the constructor can set either value.
 */
using System;

namespace Selrolor
{
	[Serializable]
	public class ClanNextChestInfo
	{
		public DateTime TimeLimit { get; private set; }
		public int TrophyAmount { get; private set; }

		public ClanNextChestInfo(DateTime _timeLimit, int _trophyAmount)
		{
			TimeLimit = _timeLimit;
			TrophyAmount = _trophyAmount;
		}
	}
}
