/*
 * Parameters for one matchmaking system: its type, default offset and range, fixed bottom and top,
 * and range increment limits.
 */
using System;

namespace Selrolor.TdF
{
	public class MatchmakingSystemStaticData
	{
		public int Id;
		public int Type;
		public int DefaultOffset;
		public int DefaultRange;
		public int FixedBottom;
		public int FixedTop;
		public int RangeTopIncrement;
		public int RangeBottomIncrement;
		public int RangeIncrementMax;
	}
}
