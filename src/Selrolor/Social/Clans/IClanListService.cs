/*
 * Sets and reads a clan list filter and fetches clan summaries, all answered through callbacks.
 */
using System;
using System.Collections.Generic;

namespace Selrolor.Social.Clans
{

    public interface IClanListService
    {
        void SetFilter(ClanBriefFilter _filter, Action _onFilterSet);

        void GetFilter(Action<ClanBriefFilter> _received);

        void GetData(Action<List<ClanBriefData>> _listResultCallback);
    }
}
