/*
 * Derives a lowercase two-letter region code from PreciseLocale and falls back to "fr" when the
 * lookup throws or yields anything other than two ASCII letters.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Selrolor.TdF
{
    public static class LocationGetter
    {
        public const string DEFAULT_LOCALE = "fr";

        public static string GetLocale()
        {
            string locale = DEFAULT_LOCALE;

            try
            {
                // Any exception here, including a null region reaching ToLower, is logged and
                // leaves the default in place.
                locale = PreciseLocale.GetRegion().ToLower();
            }
            catch (Exception E)
            {
                UnityEngine.Debug.LogError("Failed to get locale from CultureInfo.CurrentCulture.TwoLetterISOLanguageName: " + E);
            }

            locale = locale.ToLower();

            if (!IsLocaleCorrect(locale))
            {
                locale = DEFAULT_LOCALE;
            }

            return locale;
        }

        /// <summary>
        /// Accepts exactly two letters a–z: "US" lowercased to "us" passes, while "419" or "" fail
        /// and become "fr". Table membership isn't checked, so "zz" passes and later falls back to
        /// France in ClanLocation.GetLocation.
        /// </summary>
        private static bool IsLocaleCorrect(string locale)
        {
            if (locale.Length != 2)
            {
                return false;
            }

            foreach (char c in locale)
            {
                if ((c < 'a' || c > 'z'))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
