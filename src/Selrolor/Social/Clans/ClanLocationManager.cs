/*
 * Lazily creates a single shared ClanLocation on first access to Location and returns that
 * instance on every later read.
 */
namespace Selrolor.Social.Clans {
    public static class ClanLocationManager {
        private static ClanLocation _location;
        public static ClanLocation Location {
            get {
                if(_location == null) {
                    _location = new ClanLocation();
                }
                return _location;
            }
        }
    }
}
