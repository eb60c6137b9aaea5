/*
 * ILocationGetter reads synchronously the location array, the current location as ID or array
 * index, a location by ID, and a list of ID strings. ILocationSetter changes the location and
 * registers listeners that take an ID string.
 */
using System.Collections.Generic;
using System;

namespace Selrolor.Social
{
    public interface ILocationGetter
    {
        Location[] GetLocations();

        string GetCurrentLocationID();

        int GetCurrentLocationArrayIndex();

        Location GetLocation(string _locationID);

        List<string> GetEnglishSpeakerLocations();
    }

    public interface ILocationSetter
    {
        void SetLocation(string _locationID);

        void AddListener(Action<string> _onLocationChanged);

        void RemoveListener(Action<string> _onLocationChanged);
    }
}
