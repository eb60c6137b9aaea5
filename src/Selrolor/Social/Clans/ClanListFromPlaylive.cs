/*
 * Builds a Playlive search from the stored clan filter, requests one page of clans and converts
 * them into ClanBriefData for a single stored callback. GetData reads the filter through the
 * injected IClanFilter, maps each filter entry onto a Criteria, caps the result count and starts
 * the fetch at offset 0. OnPlayliveClansReceived then converts the reply. SetFilter and GetFilter
 * pass through to the same filter store, and SetFilter relays completion through its own stored
 * callback.
 */
using System;
using System.Collections.Generic;
using Selrolor.UI;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive;
using Zenject;

namespace Selrolor.Social.Clans
{
    public class ClanListFromPlaylive : IClanListService
    {
        [Inject]
        private IPopup Popup { get; set; }
        [Inject]
        private ILocalizationService LocalizationService { get; set; }
        [Inject]
        IClanFilter clanBriefFilter;

        Action onClanFilterSetCallback;

        Action<List<ClanBriefData>> listResultCallback;

        public void GetData(Action<List<ClanBriefData>> _listResultCallback)
        {
            this.listResultCallback = _listResultCallback;
            var clanCriteria = new Criteria();
            // The criteria are built and the request is sent inside this callback, so the code
            // works whether the filter store answers at once or later.
            clanBriefFilter.GetCurrentFilter(delegate (ClanBriefFilter _clanBriefFilter)
            {
                if (_clanBriefFilter != null && _clanBriefFilter.filters != null)
                {

                    foreach (var filter in _clanBriefFilter.filters)
                    {
                        // Each entry adds one condition, and parameters not listed here are
                        // ignored. Name becomes a field search, and Location becomes a property
                        // filter on the country key.
                        switch (filter.parameter)
                        {
                            case FilterParameter.Name:
                                clanCriteria.SetFieldSearch(ClanFields.Name, filter.value);
                                break;
                            case FilterParameter.Location:
                                clanCriteria.SetPropertyFilter(ClanConstants.LOCATION_ID, filter.value);
                                break;
                            case FilterParameter.MemberCount:
                                // Between uses value and auxiliarValue as the two bounds on the
                                // members-count field. Other comparers filter the integer property
                                // named after the enum value, for example "MemberCount" with
                                // GreaterEquals.
                                if (filter.comparer == FilterComparer.Between)
                                {
                                    clanCriteria.SetFieldFilterBetween(ClanFields.MembersCount, filter.value, filter.auxiliarValue);
                                }
                                else
                                {
                                    clanCriteria.SetPropertyFilter(FilterParameter.MemberCount.ToString(), filter.value, GetOperator(filter.comparer), Selrolor.Playlive.PropertyCastTypes.Integer);
                                }
                                break;
                            case FilterParameter.TrophyCount:
                                clanCriteria.SetPropertyFilter(FilterParameter.TrophyCount.ToString(), filter.value, GetOperator(filter.comparer), Selrolor.Playlive.PropertyCastTypes.Integer);
                                break;
                        }
                    }
                }

                // Only the first page is requested: offset 0 and at most
                // CLAN_LIST_COUNT_PER_SERVICE_REQUEST (100) clans.
                clanCriteria.Limit = ClanConstants.CLAN_LIST_COUNT_PER_SERVICE_REQUEST;

                PlayliveCoroutineHandler.Instance.StartCoroutine(
                    PlayliveCoroutineHandler.Instance.GetSomeClansFromPlaylive(0, clanCriteria, OnPlayliveClansReceived));
            });
        }

        /// <summary>
        /// Raises the playlive clans received event.
        /// </summary>
        /// <param name="_clans">The clan entities to be converted into clan briefs.</param>
        void OnPlayliveClansReceived(List<Clan> _clans, int _first, bool _isSuccessful)
        {
            // On failure the callback gets null rather than an empty list, so callers can tell an
            // error apart from a search with no matches.
            if (!_isSuccessful)
            {
                Popup.ShowAndLogError(LocalizationService.GetTranslationByKey((int)ClanTranslationKeys.CLAN_CANNOT_GET_CLAN_LIST));
                if(listResultCallback != null)
                    listResultCallback(null);
                return;
            }

            var clanBriefList = new List<ClanBriefData>();

            // The last argument is the clan's absolute position, _first + i; with _first at 0, the
            // third clan gets 2. Logo id and required trophies are read from the clan's properties
            // by key and converted with Convert.ToInt32.
            for (var i = 0; i < _clans.Count; i++)
            {
                clanBriefList.Add(
                    new ClanBriefData(
                        _clans[i].Id,
                        Convert.ToInt32(_clans[i].Properties[ClanConstants.LOGO_ID_KEY]),
                        _clans[i].Name,
                        _clans[i].Description,
                        Convert.ToInt32(_clans[i].MembersCount),
                        Convert.ToInt32(_clans[i].Properties[ClanConstants.CLAN_REQUIRED_TROPHIES_KEY]),
                        _first + i
                        )
                );
            }

            if(listResultCallback != null)
                listResultCallback(clanBriefList);
        }

        public void SetFilter(ClanBriefFilter _filter, Action _onFilterSet)
        {
            onClanFilterSetCallback = _onFilterSet;

            clanBriefFilter.SetCurrentFilter(_filter, OnClanFilterSet);
        }

        public void GetFilter(Action<ClanBriefFilter> filterReceived)
        {
            clanBriefFilter.GetCurrentFilter(filterReceived);
        }

        void OnClanFilterSet()
        {
            if (onClanFilterSetCallback != null)
                onClanFilterSetCallback();
        }

        /// <summary>
        /// Maps UI comparers onto Playlive operators. Between and any unlisted comparer fall back
        /// to Equals, which matters only where Between reaches a property filter, as it does for
        /// TrophyCount.
        /// </summary>
        FilterOperator GetOperator(FilterComparer comparer)
        {
            switch (comparer)
            {
                case FilterComparer.Equal:
                    return FilterOperators.Equals;
                case FilterComparer.NotEqual:
                    return FilterOperators.NotEquals;
                case FilterComparer.MoreThan:
                    return FilterOperators.Greater;
                case FilterComparer.LessThan:
                    return FilterOperators.Lesser;
                case FilterComparer.MoreOrEqualThan:
                    return FilterOperators.GreaterEquals;
                case FilterComparer.LessOrEqualThan:
                    return FilterOperators.LesserEquals;
                default:
                    return FilterOperators.Equals;
            }
        }
    }
}
