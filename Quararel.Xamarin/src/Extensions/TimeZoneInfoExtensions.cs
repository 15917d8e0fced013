/*
 * Builds a short time zone label from the capitals of the standard or daylight name in effect at
 * asOfDate, so "Pacific Daylight Time" becomes "PDT"; a null name gives null.
 */
using System;

namespace Quararel.Xamarin.Extensions
{
    public static class TimeZoneInfoExtensions
    {
        public static string GetAbbreviation(this TimeZoneInfo timeZone, DateTime asOfDate)
        {
            var name = timeZone.StandardName;
            if (timeZone.IsDaylightSavingTime(asOfDate))
            {
                name = timeZone.DaylightName;
            }

            if (name == null)
            {
                return null;
            }

            return name.CreateAcronym();
        }
    }
}
