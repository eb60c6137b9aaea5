using System;

namespace Selrolor.Social.Clans
{
    public partial class LocalizationServiceMock
    {
        /// <summary>
        /// An id built as ClansLocalizer builds it ("ID_" and a LocKey name) reads that key's entry;
        /// any other id, such as a location name, comes back as it is.
        /// </summary>
        public string GetTranslationByID(string id)
        {
            LocKey key;
            if (id != null && id.StartsWith("ID_") && Enum.TryParse(id.Substring(3), out key) && (int)key >= 0 && (int)key < dictionary.Length)
            {
                return dictionary[(int)key];
            }
            return id;
        }
    }
}
