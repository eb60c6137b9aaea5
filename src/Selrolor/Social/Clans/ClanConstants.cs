/*
 * Compile-time settings for the clan feature: numeric limits and the string keys used to read and
 * filter clan and image properties returned by Playlive. The list service caps each request with
 * the list count, reads logo and required-trophy values through their keys, and filters by the
 * location key. The logo loader keeps image resources whose label contains the atlas name and
 * reads the grid size and element count from the resource's properties.
 */
using UnityEngine;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;

namespace Selrolor.Social.Clans
{
	public class ClanConstants
    {
        public const int MAX_MEMBER_COUNT = 20;
        public const int CLAN_CREATION_PRICE = 10000;

        public const string CLAN_ROLER_OWNER_PLAYLIVE_KEY = "owner";
        public const string CLAN_MESSAGE_IAP_PURCHASE_PROPERTY = "iap";

        public const int CLAN_LIST_COUNT_PER_SERVICE_REQUEST = 100;
        public const int CLAN_MESSAGE_COUNT_PER_SERVICE_REQUEST = 100;

        public const int CLAN_REQUIRED_TROPHIES_INCREMENT = 100;
        public const int CLAN_REQUIRED_TROPHIES_MAX = 1000000;

        public const string CLAN_COST_CURRENCY_KEY = "C_SOFT";
        public const string TROPHY_COUNT_KEY = "LeagueLevel";

        public const string CLAN_REQUIRED_TROPHIES_KEY = "RequiredTrophies";

        public const string CLANS_SQUARE_ATLAS_NAMING_CONVENTION = "ClanLogosAtlas";
        /// <summary>
        /// Read as the number of sprites along one side of the square atlas grid; a value of 4
        /// means a 4x4 grid.
        /// </summary>
        public const string ATLAS_DIMENSION_KEY = "capacity_square_root";
        public const string ATLAS_ELEMENTS_KEY = "element_count";

        public const string CHAT_MESSAGE_NAME = "message_name";

        public const string LOGO_ID_KEY = "logo_id";
        public const string LOCATION_ID = "CountryLocale";

        public const string LOG_CHANNEL = "tdf2017_playlive";

        public const int CHAT_SHORT_MESSAGE_LENGTH = 64;
        public const int CHAT_MAX_MESSAGE_LENGTH = 128;
        
        public const string PHOTON_CHAT_APP_ID = "YOUR_PHOTON_CHAT_APP_ID";
        public const string PHOTON_CHAT_VERSION = "1.0";
    }
}
