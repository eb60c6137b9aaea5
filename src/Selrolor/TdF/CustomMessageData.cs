/*
 * Holds one custom message entry: texts, an optional link, reward amounts, a pack id, an allowed
 * display count, a start and end date, and optional country codes.
 */
using System;
using System.Collections.Generic;

namespace Selrolor.TdF
{
    public class CustomMessageData
    {
        public int ID;
        public string title;
        public string bodyText;
        public string link;
        public int countOfDisplays;
        public string packNameLockID;
        public int softCurrency;
        public int hardCurrency;
        public bool staminaRefill;
        public int bikeCount;

        public DateTime dateStart;
        public DateTime dateEnd;

        /// <summary>
        /// A null list means the message is shown in every country.
        /// </summary>
        public List<string> countryCodes;
    }
}
