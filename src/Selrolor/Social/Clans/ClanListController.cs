/*
 * Fills the clan list screen through a chain of async callbacks. On enable it waits for logos,
 * asks the filter source for the current filter, sets it on the list service, fetches the data and
 * shows it in pooled ClanBriefView rows. Results accumulate in clansFetchedAlready across the
 * fetches of one pass. When fewer than twenty clans arrive, it widens the query to all
 * English-speaking locations or drops the filter, fetching again each time. The search button
 * restarts the pass with a name filter, and a waiting popup is shown around each async step.
 */
using System;
using System.Collections.Generic;
using Selrolor.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
namespace Selrolor.Social.Clans
{
    public class ClanListController : MonoBehaviour
    {
        [SerializeField]
        private InputField SearchBox;

        [SerializeField]
        private Button Search;

        private List<ClanBriefView> clanViewPool = new List<ClanBriefView>();

        /// <summary>
        /// Accumulates results across the fetches of one pass. It is cleared only when logos become
        /// ready and on a new search, so widened queries add to earlier results.
        /// </summary>
        private List<ClanBriefData> clansFetchedAlready = new List<ClanBriefData>();

        [Inject]
        private ILocationGetter LocationGetter { get; set; }
        
        [Inject]
        private ICurrentPlayerInfoGetterAndSetter PlayerInfoGetter { get; set; }

        [Inject]
        IClanListService ClanServiceProvider { get; set; }
        
        [Inject]
        private IClanFilter ClanFilter { get; set; }

        [Inject]
        IClanLogoGetter logoGetter;

        [Inject]
        private IClanInfoGetter clanInfoProvider { get; set; }

        [SerializeField]
        private Transform clansListParent;

        [SerializeField]
        private GameObject clansViewPrefab;
        
        
        /// <summary>
        /// Result count below which the controller widens the search before showing the list.
        /// </summary>
        const int LOOK_IN_DIFFERENT_REGIONS_IF_BELOW = 20;

        private void OnEnable()
        {
            Helpers.ShowWaitingPopup(true);
            // Either way OnLogosReady runs next, and it proceeds whatever success flag it
            // receives.
            if (logoGetter.AreLogosReady())
            {
                OnLogosReady(true);
            }
            else
            {
                logoGetter.LoadLogos(OnLogosReady);
            }
        }

        private void OnDisable()
        {
            // Clears the injected filter source's filter and detaches the search handler. The
            // handler is wired again through OnFilterReceived after the next enable.
            ClanFilter.ClearFilter();
            Search.onClick.RemoveListener(OnSearchClick);
        }
        
        private void OnLogosReady(bool succesfull)
        {
            Helpers.ShowWaitingPopup(false);
            clansFetchedAlready.Clear();
            ClanFilter.GetCurrentFilter(OnFilterReceived);
        }

        /// <summary>
        /// The search button is wired only here, after the first filter arrives, so searching does
        /// nothing until then.
        /// </summary>
        private void OnFilterReceived(ClanBriefFilter filterToApply)
        {
            Search.onClick.RemoveAllListeners();
            Search.onClick.AddListener(OnSearchClick);
            ClanServiceProvider.SetFilter(filterToApply, OnFilterSetCallback);
        }

        /// <summary>
        /// Every SetFilter in this class routes here, so each filter change triggers a fresh
        /// GetData whose results go to OnClanListReceived.
        /// </summary>
        private void OnFilterSetCallback()
        {
            Helpers.ShowWaitingPopup(true);
            ClanServiceProvider.GetData(OnClanListReceived);
        }

        private void OnClanListReceived(List<ClanBriefData> clans)
        {
            Helpers.ShowWaitingPopup(false);
            if (clans != null)
            {
                // A null result adds nothing but still goes through the decision below.
                clansFetchedAlready.AddRange(clans);
            }

            // Decides on the accumulated count. 20 or more clans are shown, and 1 to 19 may
            // trigger a widened location query. 0 with no filter shows an empty list, while 0 with
            // a filter clears the filter and fetches again.
            ClanServiceProvider.GetFilter((currentFilter) =>
            {
                if (clansFetchedAlready != null && clansFetchedAlready.Count >= LOOK_IN_DIFFERENT_REGIONS_IF_BELOW)
                {
                    FinalClanListReceived(clansFetchedAlready);
                }
                else if (clansFetchedAlready != null && clansFetchedAlready.Count > 0 && clansFetchedAlready.Count < LOOK_IN_DIFFERENT_REGIONS_IF_BELOW)
                {
                    List<ClanFilter> locationsFilters = currentFilter != null && currentFilter.filters != null
                        ? currentFilter.filters.FindAll((f) => { return f.parameter == FilterParameter.Location; })
                        : null;

                    List<string> englishSpeakingCountries = LocationGetter.GetEnglishSpeakerLocations();

                    // Widens only when the current filter has at least one location filter but
                    // fewer than there are English-speaking locations. Example: one location
                    // filter, 5 clans and 6 English-speaking locations give a filter with 6
                    // location filters, which is set and fetched. On the next pass 6 is not below
                    // 6, so the accumulated clans are shown.
                    if (locationsFilters != null && englishSpeakingCountries != null && locationsFilters.Count > 0 &&
                        locationsFilters.Count < englishSpeakingCountries.Count)
                    {
                        List<ClanFilter> requestedFilters = new List<ClanFilter>();

                        for (int i = 0; i < englishSpeakingCountries.Count; i++)
                        {
                            ClanFilter filter = new ClanFilter(FilterParameter.Location, FilterComparer.Equal,
                                englishSpeakingCountries[i]);
                            requestedFilters.Add(filter);
                        }

                        // Only the first MemberCount, Name and TrophyCount filters are carried
                        // into the widened filter. Filters on other parameters are dropped.
                        ClanFilter membersFilters = currentFilter.filters.Find((f) =>
                        {
                            return f.parameter == FilterParameter.MemberCount;
                        });

                        if (membersFilters != null)
                        {
                            requestedFilters.Add(membersFilters);
                        }

                        ClanFilter nameFilters = currentFilter.filters.Find((f) => { return f.parameter == FilterParameter.Name; });

                        if (nameFilters != null)
                        {
                            requestedFilters.Add(nameFilters);
                        }
                        
                        ClanFilter trophiesFilters = currentFilter.filters.Find((f) => { return f.parameter == FilterParameter.TrophyCount; });

                        if (trophiesFilters != null)
                        {
                            requestedFilters.Add(trophiesFilters);
                        }

                        ClanBriefFilter newFilter = new ClanBriefFilter(requestedFilters);
                        
                        ClanServiceProvider.SetFilter(newFilter, OnFilterSetCallback);
                    }
                    else
                    {
                        FinalClanListReceived(clansFetchedAlready);
                    }
                }
                else if (currentFilter == null)
                {
                    FinalClanListReceived(clansFetchedAlready);
                }
                else
                {
                    // Retries with no filter. Once the service reports a null filter, the next
                    // pass always shows the list, even an empty one.
                    ClanServiceProvider.SetFilter(null, OnFilterSetCallback);
                }
            });
        }

        /// <summary>
        /// Drops repeated clan IDs, keeping the first occurrence, then fills pooled rows by index.
        /// Existing rows are reused, new ones are instantiated when the pool is short, and surplus
        /// rows are hidden. Example: with a pool of 10 and 4 unique clans, rows 0 to 3 get data and
        /// rows 4 to 9 are deactivated.
        /// </summary>
        public void FinalClanListReceived(List<ClanBriefData> clansList)
        {
            List<ClanBriefData> finalClanList = new List<ClanBriefData>();

            for (int i = 0; i < clansList.Count; ++i)
            {
                if (finalClanList.Find((c) => { return c.ClanID == clansList[i].ClanID; }) == null)
                {
                    finalClanList.Add(clansList[i]);
                }
            }
            
            var clansViewCreatedCounter = 0;
            for (var i = 0; i < finalClanList.Count; ++i)
            {
                ClanBriefView clanView=null;
                if (i < clanViewPool.Count)
                {
                    clanView = clanViewPool[i];
                }
                else
                {
                    clanView = Instantiate(clansViewPrefab, clansListParent).GetComponent<ClanBriefView>();
                    clanViewPool.Add(clanView);
                }

                clanView.gameObject.SetActive(true);
                clanView.SetData(finalClanList[i], logoGetter, clanInfoProvider);
                // Ends equal to the number of clans shown, which is where hiding surplus rows
                // starts.
                clansViewCreatedCounter = i + 1;
            }
            for (var remainingCells = clansViewCreatedCounter; remainingCells < clanViewPool.Count; ++remainingCells)
            {
                clanViewPool[remainingCells].gameObject.SetActive(false);
            }
            
            ScrollToTop();
        }

        private void ScrollToTop()
        {
            // Only the y position is reset, to -100; x and z are kept.
            clansListParent.transform.localPosition = new Vector3(clansListParent.transform.localPosition.x, -100, clansListParent.transform.localPosition.z);
        }

        private void OnSearchClick()
        {
            ClanBriefFilter newFilter = null;
            // A blank or whitespace-only box gives a null filter, so the search runs unfiltered.
            // Any other text is uppercased and searched by name, with the member count filter
            // added.
            if (!string.IsNullOrEmpty(SearchBox.text) && SearchBox.text.Trim() != string.Empty)
            {
                var uppercaseText = SearchBox.text.ToUpper();
                newFilter = new ClanBriefFilter(FilterParameter.Name, uppercaseText, true, FilterComparer.Equal);
            }

            // Clearing here starts a new accumulation, so results from before the search don't mix
            // in.
            clansFetchedAlready.Clear();
            ClanServiceProvider.SetFilter(newFilter, OnFilterSetCallback);
        }
    }
}
