using System;

namespace Selrolor.Social
{
    /// <summary>
    /// A clan location: id is its country code, name what is shown for it (a text key in ClanLocation).
    /// </summary>
    [Serializable]
    public class Location
    {
        public string id;
        public string name;

        public Location(string _id, string _name)
        {
            id = _id;
            name = _name;
        }

        /// <summary>
        /// Carousels show the name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
