/*
 * Converts semicolon-separated config strings into Unity values. It provides a float parser that
 * ignores the device culture, a four-float anchor rectangle and a 0–255 RGB colour, and each falls
 * back to a fixed default when the string is null or has too few parts.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Selrolor.CrossPromo.CrossPromoInternal
{
    // utility
    public static class InputParsing
    {
        public static float StringToFloat(string value)
        {
            // With the invariant culture the dot is the decimal separator on every device locale,
            // so "0.25" yields 0.25 everywhere.
            return (float)Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static Vector4 StringToAnchors(string value)
        {
            if (value != null)
            {
                string[] split = value.Split(';');
                // Parts past the fourth are ignored, so "0.1;0.2;0.9;0.8" gives (0.1, 0.2, 0.9,
                // 0.8). A non-numeric part throws instead of falling back to the default.
                if (split.Length >= 4)
                {
                    float v0 = StringToFloat(split[0]);
                    float v1 = StringToFloat(split[1]);
                    float v2 = StringToFloat(split[2]);
                    float v3 = StringToFloat(split[3]);
                    return new Vector4(v0, v1, v2, v3);
                }
            }
            return new Vector4(0.1f, 0.1f, 0.9f, 0.9f);
        }

        /// <summary>
        /// Format is "r;g;b" integers from 0 to 255. Fewer than three parts give white; a
        /// non-integer part throws.
        /// </summary>
        public static Color StringToColor(string value)
        {
            if (value != null)
            {
                string[] split = value.Split(';');
                if (split.Length >= 3)
                {
                    int v0 = int.Parse(split[0]);
                    int v1 = int.Parse(split[1]);
                    int v2 = int.Parse(split[2]);
                    return new Color(v0 / 255f, v1 / 255f, v2 / 255f);
                }
            }
            return Color.white;
        }
    }
}
