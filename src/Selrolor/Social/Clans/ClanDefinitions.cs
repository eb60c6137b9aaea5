/*
 * Holds the plain data passed between the clan list and the list service: a read-only clan
 * summary, and filters made of a parameter, a comparer and one or two string values.
 * ClanBriefFilter groups filters into a list. The list controller and its search build these
 * filters and hand them to the service's SetFilter.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using Selrolor.UI;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Summary of one clan, with every value fixed by the constructor. Number is the element's
    /// order number, returned through IGetNumber.
    /// </summary>
    public class ClanBriefData : IGetNumber
    {
        public ClanBriefData(string _clanId,
            int _logoId,
            string _clanName,
            string _clanDescription,
            int _memberCount,
            int _trophyCount,
            int _number)
        {
            ClanID = _clanId;
            LogoId = _logoId;
            ClanName = _clanName;
            ClanDescription = _clanDescription;
            MemberCount = _memberCount;
            TrophyCount = _trophyCount;
            Number = _number;
        }

        public string ClanName { get; private set; }

        public int LogoId { get; private set; }

        public string ClanDescription { get; private set; }

        public string ClanID { get; private set; }

        public int MemberCount { get; private set; }

        public int TrophyCount { get; private set; }

        public int Number { get; private set; }

        public int GetNumber()
        {
            return Number;
        }
    }

    [Serializable]
    public class ClanBriefFilter
    {
        public List<ClanFilter> filters = new List<ClanFilter>();
        
        /// <summary>
        /// Builds a one-filter list from the given parameter, comparer and value. With
        /// filterOutWithNoMembers it adds a MemberCount Between filter from "1" to "20", so a name
        /// search from the list controller yields two filters.
        /// </summary>
        public ClanBriefFilter(FilterParameter _parameter, string _value, bool filterOutWithNoMembers = false, FilterComparer _match = FilterComparer.Equal)
        {
            filters = new List<ClanFilter>() {new ClanFilter(_parameter, _match,_value)};
            if (filterOutWithNoMembers)
            {
                filters.Add(new ClanFilter(FilterParameter.MemberCount, FilterComparer.Between, "1", 20.ToString()));
            }
        }
        
        /// <summary>
        /// Keeps the given list itself rather than a copy, so later changes to that list show in
        /// this filter.
        /// </summary>
        public ClanBriefFilter(List<ClanFilter> _clanFilters)
        {
            filters = _clanFilters;
        }
    }

    [Serializable]
    public class ClanFilter
    {
        public FilterParameter parameter;

        public FilterComparer comparer;

        public string value = string.Empty;
        
        /// <summary>
        /// Second bound for comparers that need two values, such as Between. The three-argument
        /// constructor leaves it empty.
        /// </summary>
        public string auxiliarValue = string.Empty;

        public ClanFilter(FilterParameter _parameter, FilterComparer _comparer, string _value, string _auxiliarValue)
        {
            parameter = _parameter;
            comparer = _comparer;
            value = _value;
            auxiliarValue = _auxiliarValue;
        }
        
        public ClanFilter(FilterParameter _parameter, FilterComparer _comparer, string _value)
        {
            parameter = _parameter;
            comparer = _comparer;
            value = _value;
        }
    }
}
