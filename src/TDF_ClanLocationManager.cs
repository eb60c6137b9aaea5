/*
 * Lazily creates one shared TDF_ClanLocation through a static property, separate from the instance
 * ClanLocationManager holds.
 */
using UnityEngine;

public class TDF_ClanLocationManager : MonoBehaviour {
    private static TDF_ClanLocation _location;
    public static TDF_ClanLocation Location {
        get {
            if (_location == null) {
                _location = new TDF_ClanLocation();
            }
            return _location;
        }
    }
}
