/*
 * Extends ClanLocation with a remembered current location, read lazily from LocationGetter,
 * changed through SetLocation, which notifies listeners, and mapped to an index in the location
 * table.
 */
using Selrolor.Social.Clans;
using Selrolor.TdF;


public class TDF_ClanLocation : ClanLocation {
    private string currentLocationID = string.Empty;
    private string CurrentLocationID {
        get {
            // Null or empty means unset, so setting an empty ID makes the next read fetch the
            // device locale again.
            if (string.IsNullOrEmpty(currentLocationID)) {
                currentLocationID = LocationGetter.GetLocale();
            }
            return currentLocationID;
        }
        set {
            // "uk" is stored as "en", the ID the table uses for Great Britain; a null value throws
            // at Equals.
            if (value.Equals("uk")) {
                value = "en";
            }
            currentLocationID = value;
        }
    }


    public override int GetCurrentLocationArrayIndex() {
		int frenchLocationIndex = 0;
        for (int i = 0; i < locations.Count; i++) {
            // Returns the first matching position, otherwise the recorded "fr" position: "us"
            // gives 63, an unlisted "zz" gives 23.
            if (locations [i].id == CurrentLocationID) {
                return i;
            }
			if (locations [i].id.Equals ("fr")) {
				frenchLocationIndex = i;
			}
        }
		return frenchLocationIndex;
    }


    public override string GetCurrentLocationID() {
        return CurrentLocationID;
    }

    public override void SetLocation(string _locationID) {
        CurrentLocationID = _locationID;
        if (onLocationChanged != null) {
            // Listeners get the raw argument, so "uk" is reported as "uk" though "en" is stored.
            onLocationChanged(_locationID);
        }
    }
}
