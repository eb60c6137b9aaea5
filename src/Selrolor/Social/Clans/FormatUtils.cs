/*
 * Formats the time left until a given moment as a whole number with a localized unit. Under one
 * hour it uses minutes, under one day hours, otherwise days; the int cast drops fractions. For
 * example, 90 minutes away gives "1" and the hours word.
 */
using System;

namespace Selrolor.Social.Clans
{
	public static class FormatUtils
	{
		public static string GetRemainingTime(DateTime time, ILocalizationService LocalizationService)
		{
			TimeSpan ts = time.Subtract(DateTime.Now);
			// A moment in the past gives a negative span, which falls into this branch as a
			// negative number of minutes.
			if (ts.TotalHours < 1)
			{
				return string.Format("{0} {1}", (int)ts.TotalMinutes, LocalizationService.GetTranslationByKey((int)LocKey.CLANS_MINUTES));
			}
			else if (ts.TotalDays < 1)
			{

				return string.Format("{0} {1}", (int)ts.TotalHours, LocalizationService.GetTranslationByKey((int)LocKey.CLANS_HOURS));

			}
			else
			{
				return string.Format("{0} {1}", (int)ts.TotalDays, LocalizationService.GetTranslationByKey((int)LocKey.CLANS_DAYS));
			}
		}
	}
}
