/*
 * Holds a fixed table of country entries keyed by lowercase two-letter IDs and answers lookups
 * against it for clan locations. Lookups by ID fall back to the "fr" entry, and the current ID is
 * read from LocationGetter.GetLocale on each call. Listeners are kept in a delegate that this
 * class never raises itself; TDF_ClanLocation overrides the current-location members and fires it
 * from SetLocation.
 */
using System;
using System.Collections.Generic;
using Selrolor.TdF;
using UnityEngine;

namespace Selrolor.Social.Clans
{
	public class ClanLocation : ILocationGetter, ILocationSetter
	{
        /// <summary>
        /// Multicast listener list fed by AddListener and RemoveListener; the base class never
        /// invokes it, so any notification comes from an override of SetLocation.
        /// </summary>
        protected Action<string> onLocationChanged;
        /// <summary>
        /// IDs treated as English-speaking; GetEnglishSpeakerLocations keeps only those that also
        /// appear in locations.
        /// </summary>
        private List<string> englishSpeakerLocationIDs = new List<string>() { "en", "us" };
		/// <summary>
		/// Order matters because GetCurrentLocationArrayIndex in subclasses returns positions in
		/// this list, e.g. "fr" sits at index 23 and "us" at 63; Great Britain uses "en", not "uk".
		/// </summary>
		protected List<Location> locations = new List<Location>()
		{
			new Location("ad", "ANDORRA"),
			new Location("au", "AUSTRALIA"),
			new Location("at", "AUSTRIA"),
			new Location("az", "AZERBAIJAN"),
			new Location("by", "BELARUS"),
			new Location("be", "BELGIUM"),
			new Location("br", "BRAZIL"),
			new Location("bg", "BULGARIA"),
			new Location("ca", "CANADA"),
			new Location("cl", "CHILE"),
			new Location("cn", "CHINA"),
			new Location("co", "COLOMBIA"),
			new Location("hr", "CROATIA"),
			new Location("cu", "CUBA"),
			new Location("cy", "CYPRUS"),
			new Location("cz", "CZECH_REPUBLIC"),
			new Location("kp", "NORTH_KOREA"),
			new Location("dk", "DENMARK"),
			new Location("do", "DOMINICAN_REPUBLIC"),
			new Location("ec", "ECUADOR"),
			new Location("eg", "EGYPT"),
			new Location("ee", "ESTONIA"),
			new Location("fi", "FINLAND"),
			new Location("fr", "FRANCE"),
			new Location("ge", "GEORGIA"),
			new Location("de", "GERMANY"),
			new Location("gr", "GREECE"),
			new Location("hu", "HUNGARY"),
			new Location("in", "INDIA"),
			new Location("it", "ITALY"),
			new Location("jp", "JAPAN"),
			new Location("kz", "KAZAKHSTAN"),
			new Location("lv", "LATVIA"),
			new Location("li", "LIECHTENSTEIN"),
			new Location("lt", "LITHUANIA"),
			new Location("lu", "LUXEMBOURG"),
			new Location("mx", "MEXICO"),
			new Location("md", "MOLDOVA"),
			new Location("mz", "MOZAMBIQUE"),
			new Location("nl", "NETHERLANDS"),
			new Location("nz", "NEW_ZELAND"),
			new Location("no", "NORWAY"),
			new Location("om", "OMAN"),
			new Location("pe", "PERU"),
			new Location("ph", "PHILIPPINES"),
			new Location("pl", "POLAND"),
			new Location("pt", "PORTUGAL"),
			new Location("qa", "QUATAR"),
			new Location("kr", "SOUTH_KOREA"),
			new Location("ro", "ROMANIA"),
			new Location("ru", "RUSSIA"),
			new Location("sg", "SINGAPORE"),
			new Location("sk", "SLOVAKIA"),
			new Location("si", "SLOVENIA"),
			new Location("za", "SOUTH_AFRICA"),
			new Location("es", "SPAIN"),
			new Location("se", "SWEDEN"),
			new Location("ch", "SWITZERLAND"),
			new Location("mk", "MACEDONIA"),
			new Location("tr", "TURKEY"),
			new Location("ua", "UKRAINE"),
			new Location("ae", "UNITED_ARAB_EMIRATES"),
			new Location("en", "GREAT_BRITAIN"),
			new Location("us", "USA"),
			new Location("ve", "VENEZUELA")
		};

        public void AddListener(Action<string> _onLocationChanged)
        {
            // Adding the same handler twice makes it run twice per notification.
            onLocationChanged += _onLocationChanged;
        }

        public Location GetLocation(string _locationID)
        {
            // Linear search for the first entry whose id matches exactly; IDs are lowercase, so
            // "FR" misses and takes the fallback.
            var location = locations.Find(item => item.id == _locationID);
            if (location == null)
            {
                // Unknown or null IDs resolve to the France entry; the result is null only if "fr"
                // is not in the table.
                location = locations.Find(item => item.id == "fr");
            }
            return location;
        }

        public Location[] GetLocations()
        {
            // Returns a new array, so reordering it leaves the order of the table unchanged.
            return locations.ToArray();
        }

        public void RemoveListener(Action<string> _onLocationChanged)
        {
            // Removing a handler that was never added leaves the delegate as it was.
            onLocationChanged -= _onLocationChanged;
        }

        public virtual void SetLocation(string _locationID)
        {
            throw new NotImplementedException();
        }

        public virtual string GetCurrentLocationID()
        {
            // Not cached: each call re-reads the device region, already validated and defaulted to
            // "fr" by LocationGetter.
            return LocationGetter.GetLocale();
        }

        public virtual int GetCurrentLocationArrayIndex()
        {
            throw new NotImplementedException();
        }

        public List<string> GetEnglishSpeakerLocations()
        {
            // This local list shadows the field of the same name; the loops reach the field
            // through this.
            List<string> englishSpeakerLocationIDs = new List<string>();
            // The outer loop runs over the English IDs, so the result keeps their order; with the
            // current table it yields ["en", "us"]. An ID absent from locations is dropped, and
            // one listed twice there would be added twice.
            for (int i = 0; i < this.englishSpeakerLocationIDs.Count; i++)
            {
                for (int j = 0; j < locations.Count; j++)
                {
                    if (this.englishSpeakerLocationIDs[i].Equals(locations[j].id))
                    {
                        englishSpeakerLocationIDs.Add(locations[j].id);
                    }
                }
            }
            return englishSpeakerLocationIDs;
        }
	}
}
