/*
 * Holds a list of locations and a current location id in an editable asset, answers lookups and
 * broadcasts changes to subscribers. Setting a location stores its id and then invokes every
 * registered callback with that id, so listeners added through AddListener see each change after
 * the stored id is already updated. Lookups match on each entry's id with exact string equality.
 * The current-index query reports -1 when nothing matches, while the by-id query falls back to one
 * fixed id. An editor context-menu action replaces the whole list with a built-in table of codes
 * and names; a new asset starts with an empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selrolor.Social.Clans.Mocks
{
    public partial class LocationMock : ScriptableObject, ILocationGetter, ILocationSetter
    {
        /// <summary>
        /// Empty by default, so no entry matches and GetCurrentLocationArrayIndex returns -1 until
        /// SetLocation or the inspector sets an id. Nothing here checks that the id exists in
        /// locations.
        /// </summary>
        public string currentLocationID = string.Empty;
        /// <summary>
        /// Serialized, editable list that every lookup searches. Order matters:
        /// GetCurrentLocationArrayIndex returns positions in it, and GetLocation returns the first
        /// match when ids repeat.
        /// </summary>
        public List<Location> locations = new List<Location>();
        /// <summary>
        /// Multicast delegate combining all subscribers, and null while nobody is subscribed. As a
        /// non-public field without a serialization attribute it is not saved with the asset, so
        /// subscriptions live only in memory.
        /// </summary>
        Action<string> onLocationChanged;

        /// <summary>
        /// Combines the callback into the delegate. Adding the same callback twice makes it run
        /// twice per change, and a null argument leaves the delegate as it was.
        /// </summary>
        public void AddListener(Action<string> _onLocationChanged)
        {
            onLocationChanged += _onLocationChanged;
        }

        /// <summary>
        /// Linear scan that returns the position of the first entry whose id equals the current id,
        /// or -1 when none does. Example: with locations [AF, AL, DZ] and current id "AL", the loop
        /// stops at i = 1 and returns 1; with current id "al" it returns -1, because string
        /// equality is case-sensitive.
        /// </summary>
        public int GetCurrentLocationArrayIndex()
        {
            for (int i = 0; i < locations.Count; i++)
            {
                if (locations[i].id == currentLocationID)
                {
                    return i;
                }
            }
            // Also reached when the list is empty, so callers must check for -1 before using the
            // result to index into GetLocations().
            return -1;
        }

        /// <summary>
        /// Returns the stored id as it is, even if no entry in locations carries it.
        /// </summary>
        public string GetCurrentLocationID()
        {
            return currentLocationID;
        }

        /// <summary>
        /// Resolves an id to a location in three steps: the first entry with the requested id,
        /// otherwise the first entry with id "fr", otherwise null.
        /// </summary>
        public Location GetLocation(string _locationID)
        {
            // List.Find scans in list order and yields the first match, or null when no entry has
            // the id; a null _locationID only matches entries whose id is null.
            Location location = locations.Find(l => l.id == _locationID);

            // Only a found entry returns here; a miss falls through to the fallback lookup.
            if (location != null)
            {
                return location;
            }

            // The fallback id uses the same case-sensitive equality, so it only matches an entry
            // whose id is exactly "fr". When no such entry exists the method returns null, and
            // callers have to handle that.
            return locations.Find(l => l.id == "fr");
        }

        /// <summary>
        /// List.ToArray builds a fresh array on each call, so callers can resize or reorder the
        /// result without changing locations.
        /// </summary>
        public Location[] GetLocations()
        {
            return locations.ToArray();
        }

        /// <summary>
        /// Removes the last added occurrence of the callback. Removing one that was never added
        /// does nothing, and removing the only remaining one sets the delegate back to null.
        /// </summary>
        public void RemoveListener(Action<string> _onLocationChanged)
        {
            onLocationChanged -= _onLocationChanged;
        }

        /// <summary>
        /// Stores the new id without checking it against locations, then notifies subscribers.
        /// </summary>
        public void SetLocation(string _locationID)
        {
            // Assigned before the callbacks run, so a listener that calls GetCurrentLocationID or
            // GetCurrentLocationArrayIndex already sees the new value.
            currentLocationID = _locationID;

            // Prevents a NullReferenceException when no listener is registered.
            if (onLocationChanged != null)
            {
                // Every subscriber runs synchronously in subscription order and receives the new
                // id. An exception thrown by one stops the rest and propagates to the caller of
                // SetLocation, and by then the id has already been changed.
                onLocationChanged(_locationID);
            }
        }

        /// <summary>
        /// Menu entry in the asset's inspector context menu. Running it discards whatever the list
        /// held, including entries added by hand in the inspector.
        /// </summary>
        [ContextMenu("Add Locations")]
        void AddLocations()
        {
            // Each entry is built from an uppercase two-letter code and a display name, ordered by
            // name rather than by code; besides countries it includes groupings such as the
            // European Union, Eurozone and United Nations. Because the current id and GetLocation
            // use case-sensitive equality, ids set elsewhere must use these same uppercase codes
            // to be found.
            List<Location> locs = new List<Location>()
            {
                new Location("AF", "Afghanistan"),
                new Location("AX", "Åland Islands"),
                new Location("AL", "Albania"),
                new Location("DZ", "Algeria"),
                new Location("AS", "American Samoa"),
                new Location("AD", "Andorra"),
                new Location("AO", "Angola"),
                new Location("AI", "Anguilla"),
                new Location("AQ", "Antarctica"),
                new Location("AG", "Antigua and Barbuda"),
                new Location("AR", "Argentina"),
                new Location("AM", "Armenia"),
                new Location("AW", "Aruba"),
                new Location("AC", "Ascension Island"),
                new Location("AU", "Australia"),
                new Location("AT", "Austria"),
                new Location("AZ", "Azerbaijan"),
                new Location("BS", "Bahamas"),
                new Location("BH", "Bahrain"),
                new Location("BD", "Bangladesh"),
                new Location("BB", "Barbados"),
                new Location("BY", "Belarus"),
                new Location("BE", "Belgium"),
                new Location("BZ", "Belize"),
                new Location("BJ", "Benin"),
                new Location("BM", "Bermuda"),
                new Location("BT", "Bhutan"),
                new Location("BO", "Bolivia"),
                new Location("BQ", "Bonaire, Sint Eustatius and Saba"),
                new Location("BA", "Bosnia and Herzegovina"),
                new Location("BW", "Botswana"),
                new Location("BV", "Bouvet Island"),
                new Location("BR", "Brazil"),
                new Location("IO", "British Indian Ocean Territory"),
                new Location("VG", "British Virgin Islands"),
                new Location("BN", "Brunei Darussalam"),
                new Location("BG", "Bulgaria"),
                new Location("BF", "Burkina Faso"),
                new Location("BI", "Burundi"),
                new Location("CV", "Cabo Verde"),
                new Location("KH", "Cambodia"),
                new Location("CM", "Cameroon"),
                new Location("CA", "Canada"),
                new Location("IC", "Canary Islands"),
                new Location("KY", "Cayman Islands"),
                new Location("CF", "Central African Republic"),
                new Location("EA", "Ceuta, Melilla"),
                new Location("TD", "Chad"),
                new Location("CL", "Chile"),
                new Location("CN", "China"),
                new Location("CX", "Christmas Island"),
                new Location("CP", "Clipperton Island"),
                new Location("CC", "Cocos (Keeling) Islands"),
                new Location("CO", "Colombia"),
                new Location("KM", "Comoros"),
                new Location("CG", "Congo"),
                new Location("CK", "Cook Islands"),
                new Location("CR", "Costa Rica"),
                new Location("CI", "Côte d'Ivoire"),
                new Location("HR", "Croatia"),
                new Location("CU", "Cuba"),
                new Location("CW", "Curaçao"),
                new Location("CY", "Cyprus"),
                new Location("CZ", "Czechia"),
                new Location("KP", "Democratic People's Republic of Korea"),
                new Location("DK", "Denmark"),
                new Location("DG", "Diego Garcia"),
                new Location("DJ", "Djibouti"),
                new Location("DM", "Dominica"),
                new Location("DO", "Dominican Republic"),
                new Location("EC", "Ecuador"),
                new Location("EG", "Egypt"),
                new Location("SV", "El Salvador"),
                new Location("GQ", "Equatorial Guinea"),
                new Location("ER", "Eritrea"),
                new Location("EE", "Estonia"),
                new Location("ET", "Ethiopia"),
                new Location("EU", "European Union"),
                new Location("EZ", "Eurozone"),
                new Location("FK", "Falkland Islands (Malvinas)"),
                new Location("FO", "Faroe Islands"),
                new Location("FM", "Federated States of Micronesia"),
                new Location("FJ", "Fiji"),
                new Location("FI", "Finland"),
                new Location("FR", "France"),
                new Location("GF", "French Guiana"),
                new Location("PF", "French Polynesia"),
                new Location("TF", "French Southern Territories"),
                new Location("GA", "Gabon"),
                new Location("GM", "Gambia"),
                new Location("GE", "Georgia"),
                new Location("DE", "Germany"),
                new Location("GH", "Ghana"),
                new Location("GI", "Gibraltar"),
                new Location("GR", "Greece"),
                new Location("GL", "Greenland"),
                new Location("GD", "Grenada"),
                new Location("GP", "Guadeloupe"),
                new Location("GU", "Guam"),
                new Location("GT", "Guatemala"),
                new Location("GG", "Guernsey"),
                new Location("GN", "Guinea"),
                new Location("GW", "Guinea-Bissau"),
                new Location("GY", "Guyana"),
                new Location("HT", "Haiti"),
                new Location("HM", "Heard Island and McDonald Islands"),
                new Location("VA", "Holy See (Vatican City State)"),
                new Location("HN", "Honduras"),
                new Location("HK", "Hong Kong"),
                new Location("HU", "Hungary"),
                new Location("IS", "Iceland"),
                new Location("IN", "India"),
                new Location("ID", "Indonesia"),
                new Location("IQ", "Iraq"),
                new Location("IE", "Ireland"),
                new Location("IR", "Islamic Republic of Iran"),
                new Location("IM", "Isle of Man"),
                new Location("IL", "Israel"),
                new Location("IT", "Italy"),
                new Location("JM", "Jamaica"),
                new Location("JP", "Japan"),
                new Location("JE", "Jersey"),
                new Location("JO", "Jordan"),
                new Location("KZ", "Kazakhstan"),
                new Location("KE", "Kenya"),
                new Location("KI", "Kiribati"),
                new Location("KW", "Kuwait"),
                new Location("KG", "Kyrgyzstan"),
                new Location("LA", "Lao People's Democratic Republic"),
                new Location("LV", "Latvia"),
                new Location("LB", "Lebanon"),
                new Location("LS", "Lesotho"),
                new Location("LR", "Liberia"),
                new Location("LY", "Libya"),
                new Location("LI", "Liechtenstein"),
                new Location("LT", "Lithuania"),
                new Location("LU", "Luxembourg"),
                new Location("MO", "Macao"),
                new Location("MG", "Madagascar"),
                new Location("MW", "Malawi"),
                new Location("MY", "Malaysia"),
                new Location("MV", "Maldives"),
                new Location("ML", "Mali"),
                new Location("MT", "Malta"),
                new Location("MH", "Marshall Islands"),
                new Location("MQ", "Martinique"),
                new Location("MR", "Mauritania"),
                new Location("MU", "Mauritius"),
                new Location("YT", "Mayotte"),
                new Location("MX", "Mexico"),
                new Location("MD", "Moldova"),
                new Location("MC", "Monaco"),
                new Location("MN", "Mongolia"),
                new Location("ME", "Montenegro"),
                new Location("MS", "Montserrat"),
                new Location("MA", "Morocco"),
                new Location("MZ", "Mozambique"),
                new Location("MM", "Myanmar"),
                new Location("NA", "Namibia"),
                new Location("NR", "Nauru"),
                new Location("NP", "Nepal"),
                new Location("NL", "Netherlands"),
                new Location("NC", "New Caledonia"),
                new Location("NZ", "New Zealand"),
                new Location("NI", "Nicaragua"),
                new Location("NE", "Niger"),
                new Location("NG", "Nigeria"),
                new Location("NU", "Niue"),
                new Location("NF", "Norfolk Island"),
                new Location("MP", "Northern Mariana Islands"),
                new Location("NO", "Norway"),
                new Location("OM", "Oman"),
                new Location("PK", "Pakistan"),
                new Location("PW", "Palau"),
                new Location("PA", "Panama"),
                new Location("PG", "Papua New Guinea"),
                new Location("PY", "Paraguay"),
                new Location("PE", "Peru"),
                new Location("PH", "Philippines"),
                new Location("PN", "Pitcairn"),
                new Location("PL", "Poland"),
                new Location("PT", "Portugal"),
                new Location("PR", "Puerto Rico"),
                new Location("QA", "Qatar"),
                new Location("KR", "Republic of Korea"),
                new Location("RE", "Réunion"),
                new Location("RO", "Romania"),
                new Location("RU", "Russian Federation"),
                new Location("RW", "Rwanda"),
                new Location("BL", "Saint Barthélemy"),
                new Location("SH", "Saint Helena, Ascension and Tristan da Cunha"),
                new Location("KN", "Saint Kitts and Nevis"),
                new Location("LC", "Saint Lucia"),
                new Location("MF", "Saint Martin (French part)"),
                new Location("PM", "Saint Pierre and Miquelon"),
                new Location("VC", "Saint Vincent and the Grenadines"),
                new Location("WS", "Samoa"),
                new Location("SM", "San Marino"),
                new Location("ST", "Sao Tome and Principe"),
                new Location("SA", "Saudi Arabia"),
                new Location("SN", "Senegal"),
                new Location("RS", "Serbia"),
                new Location("SC", "Seychelles"),
                new Location("SL", "Sierra Leone"),
                new Location("SG", "Singapore"),
                new Location("SX", "Sint Maarten (Dutch part)"),
                new Location("SK", "Slovakia"),
                new Location("SI", "Slovenia"),
                new Location("SB", "Solomon Islands"),
                new Location("SO", "Somalia"),
                new Location("ZA", "South Africa"),
                new Location("GS", "South Georgia and the South Sandwich Islands"),
                new Location("SS", "South Sudan"),
                new Location("ES", "Spain"),
                new Location("LK", "Sri Lanka"),
                new Location("PS", "State of Palestine"),
                new Location("SD", "Sudan"),
                new Location("SR", "Suriname"),
                new Location("SJ", "Svalbard and Jan Mayen"),
                new Location("SZ", "Swaziland"),
                new Location("SE", "Sweden"),
                new Location("CH", "Switzerland"),
                new Location("SY", "Syrian Arab Republic"),
                new Location("TW", "Taiwan, Province of China"),
                new Location("TJ", "Tajikistan"),
                new Location("TH", "Thailand"),
                new Location("CD", "The Democratic Republic of the Congo"),
                new Location("MK", "The Former Yugoslav Republic of Macedonia"),
                new Location("TL", "Timor-Leste"),
                new Location("TG", "Togo"),
                new Location("TK", "Tokelau"),
                new Location("TO", "Tonga"),
                new Location("TT", "Trinidad and Tobago"),
                new Location("TA", "Tristan da Cunha"),
                new Location("TN", "Tunisia"),
                new Location("TR", "Turkey"),
                new Location("TM", "Turkmenistan"),
                new Location("TC", "Turks and Caicos Islands"),
                new Location("TV", "Tuvalu"),
                new Location("VI", "U.S. Virgin Islands"),
                new Location("UG", "Uganda"),
                new Location("UA", "Ukraine"),
                new Location("AE", "United Arab Emirates"),
                new Location("GB", "United Kingdom"),
                new Location("UN", "United Nations"),
                new Location("TZ", "United Republic of Tanzania"),
                new Location("US", "United States"),
                new Location("UM", "United States Minor Outlying Islands"),
                new Location("UY", "Uruguay"),
                new Location("UZ", "Uzbekistan"),
                new Location("VU", "Vanuatu"),
                new Location("VE", "Venezuela"),
                new Location("VN", "Viet Nam"),
                new Location("WF", "Wallis and Futuna"),
                new Location("EH", "Western Sahara"),
                new Location("YE", "Yemen"),
                new Location("ZM", "Zambia"),
                new Location("ZW", "Zimbabwe")
            };

            // Replaces the list reference outright instead of appending, so running the action
            // twice still yields one copy of each entry. The current id is left untouched and may
            // now match nothing, or match at a different position.
            locations = locs;
        }
    }
}
