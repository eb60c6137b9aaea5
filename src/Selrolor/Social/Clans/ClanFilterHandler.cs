/*
 * Holds one clan filter in a field and hands it back through callbacks, each invoked synchronously
 * before the method returns. Clearing sets the filter to null, so readers then receive null, which
 * ClanListFromPlaylive.GetData treats as no filter.
 */
using System;

namespace Selrolor.Social.Clans
{
	/// <summary>
	/// Keeps the current clan brief filter in memory.
	/// </summary>
    public class ClanFilterHandler : IClanFilter
    {
        ClanBriefFilter clanFilter;

        public void ClearFilter()
        {
            clanFilter = null;
        }

        public void GetCurrentFilter(Action<ClanBriefFilter> _onClanFilterReceived)
        {
            if (_onClanFilterReceived != null)
            {
                _onClanFilterReceived(clanFilter);
            }
        }

        public void SetCurrentFilter(ClanBriefFilter _clanFilter, Action _onFilterSet)
        {
            clanFilter = _clanFilter;

            if (_onFilterSet != null)
            {
                _onFilterSet();
            }
        }
    }
}
