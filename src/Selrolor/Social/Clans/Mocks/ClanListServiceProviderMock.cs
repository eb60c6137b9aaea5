/*
 * Stands in for the clan list service with random data and one-second delays. Each request runs as
 * a coroutine and calls back after the wait. GetSomeElements builds numbered random clan summaries
 * from a virtual list of LIST_ELEMENT_COUNT entries, GetElementCount reports that count, and
 * SetFilter stores the filter before calling back.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Selrolor.UI;
using Zenject;

namespace Selrolor.Social.Clans.Mocks
{
    public class ClanListServiceProviderMock : MonoBehaviour, IClanListService
    {
        /// <summary>
        /// Size of the virtual list; numbering stops here.
        /// </summary>
        const int LIST_ELEMENT_COUNT = 1000;

        [SerializeField]
        private LogoMock ClanLogoMock;

        [Inject]
        private IClanLogoGetter ClanLogoGetterMock;

        private ClanBriefFilter ClanBriefFilter { get; set; }

        [Inject]
        private ILocationGetter LocationGetter { get; set; }

        public void GetSomeElements(int clanBriefCount, int clanBriefFirst, OnReceivedListCallback listResultCallback)
        {
            // The filter is read at call time and passed to the coroutine.
            StartCoroutine(RetrieveSomeClanBriefs(clanBriefCount, clanBriefFirst, ClanBriefFilter, listResultCallback));
        }

        private IEnumerator RetrieveSomeClanBriefs(int clanBriefCount, int clanBriefFirst, ClanBriefFilter clanFilter, OnReceivedListCallback resultCallback)
        {
            yield return new WaitForSeconds(1);

            List<IGetNumber> briefs = new List<IGetNumber>();
            int clanOrderNumber = clanBriefFirst;

            // Stops after clanBriefCount items or when numbering reaches the list size. Example:
            // count 50 starting at 980 yields 20 briefs numbered 980 to 999.
            for (int i = 0; i < clanBriefCount && clanOrderNumber < LIST_ELEMENT_COUNT; ++i)
            {
                // Integer Random.Range excludes its maximum, so the logo index stays within the
                // logo list, members run 1 to 49 and trophies 0 to 4999.
                briefs.Add(new ClanBriefData(RandomStrings.RandomText(10, true),
                    UnityEngine.Random.Range(0, ClanLogoMock.logos.Count), RandomStrings.RandomName(),
                    RandomStrings.RandomText(80, true), UnityEngine.Random.Range(1, 50), UnityEngine.Random.Range(0, 5000), clanOrderNumber++));
            }

            resultCallback(briefs);

            yield return null;
        }
        public void GetElementCount(Action<int> _onElementCountReceived)
        {
            StartCoroutine(GetCurrentElementCount(_onElementCountReceived));
        }

        private IEnumerator GetCurrentElementCount(Action<int> _onElementCountReceived)
        {
            yield return new WaitForSeconds(1);

            if (_onElementCountReceived != null)
            {
                _onElementCountReceived(LIST_ELEMENT_COUNT);
            }
        }

        public void SetFilter(ClanBriefFilter _filter, Action _onFilterSet)
        {
            StartCoroutine(SetCurrentFilter(_filter, _onFilterSet));
        }

        public void GetFilter(Action<ClanBriefFilter> _received)
        {
        }

        public void GetData(Action<List<ClanBriefData>> _listResultCallback)
        {
        }

        private IEnumerator SetCurrentFilter(ClanBriefFilter _filter, Action _onFilterSet)
        {
            yield return new WaitForSeconds(1);

            // Stored only after the delay, so a GetSomeElements call made during the wait uses the
            // previous filter.
            ClanBriefFilter = _filter;

            if (_onFilterSet != null)
            {
                _onFilterSet();
            }
        }

        public void GetSomeElements(int _count, int offset, int _first, OnReceivedListCallback _listResultCallback)
        {
        }
    }
}
