// Stand-in for the PreciseLocale plug-in (the device's region and language): answers from the process's CultureInfo.
using System;
using System.Globalization;

public static class PreciseLocale
{
    // Two-letter region code of the current culture, e.g. "GB" for en-GB; empty when the culture names no region.
    public static string GetRegion()
    {
        string name = CultureInfo.CurrentCulture.Name;
        if (string.IsNullOrEmpty(name)) return string.Empty;
        try { return new RegionInfo(name).TwoLetterISORegionName; }
        catch (ArgumentException) { return string.Empty; }
    }
}
