using System;

namespace AuditApp.Droid.Helpers
{
    public class DateTimeExt
    {
        public static DateTime GetGMTDateTime()
        {
            // UK time, by the IANA zone id that Android knows.
            TimeZoneInfo TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo);
        }
    }
}
