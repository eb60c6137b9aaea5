/*
 * Reads, replaces or clears the current clan filter, with reads and replacements answered through
 * callbacks.
 */
using System;

namespace Selrolor.Social.Clans
{
    public interface IClanFilter
    {
        void GetCurrentFilter(Action<ClanBriefFilter> _onClanFilterReceived);

        void SetCurrentFilter(ClanBriefFilter _clanFilter, Action _onFilterSet);

        void ClearFilter();
    }
}
