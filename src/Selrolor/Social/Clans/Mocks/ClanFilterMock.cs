/*
 * Keeps a list of clan filters on a Unity asset and serves it through IClanFilter, with a
 * one-second coroutine delay on both read and write. GetCurrentFilter wraps the current list in a
 * new ClanBriefFilter, SetCurrentFilter replaces it with the given filter's list, and ClearFilter
 * sets it to null at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MovementEffects;

namespace Selrolor.Social.Clans.Mocks
{
    public class ClanFilterMock : ScriptableObject, IClanFilter 
	{
        public List<ClanFilter> filters;
        #region IClanFilter implementation

        public void GetCurrentFilter(Action<ClanBriefFilter> _onClanFilterReceived)
        {
			Timing.RunCoroutine (OnFilterReceived (_onClanFilterReceived));
        }
		private IEnumerator<float> OnFilterReceived(Action<ClanBriefFilter> _onClanFilterReceived)
		{
			yield return Timing.WaitForSeconds (1);
			if (_onClanFilterReceived != null) 
			{
				_onClanFilterReceived (new ClanBriefFilter (filters));
			}
		}

        public void SetCurrentFilter(ClanBriefFilter _clanFilter, Action _onFilterSet)
        {
			Timing.RunCoroutine (OnFilterSet (_clanFilter, _onFilterSet));
        }
		private IEnumerator<float> OnFilterSet(ClanBriefFilter _clanFilter, Action _onFilterSet)
		{
			yield return Timing.WaitForSeconds (1);
			// The assignment happens after the wait, so a ClearFilter call made during that second
			// is overwritten.
			this.filters = _clanFilter.filters;
			if (_onFilterSet != null) 
			{
				_onFilterSet ();
			}
		}

        #endregion

        public void ClearFilter()
        {
            filters = null;
        }
    }
}
