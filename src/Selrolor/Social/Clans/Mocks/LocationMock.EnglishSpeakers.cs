using System.Collections.Generic;

namespace Selrolor.Social.Clans.Mocks
{
    public partial class LocationMock
    {
        /// <summary>
        /// The ids of the listed locations where English is spoken, in list order.
        /// </summary>
        public List<string> GetEnglishSpeakerLocations()
        {
            return locations.FindAll(l => l.id == "GB" || l.id == "US").ConvertAll(l => l.id);
        }
    }
}
