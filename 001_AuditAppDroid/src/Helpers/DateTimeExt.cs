using System;

namespace AuditApp.Droid.Helpers
{
    public class DateTimeExt
    {
        public static DateTime GetGMTDateTime()
        {
            // Looks up a Windows-style zone id; platforms that only know IANA ids throw
            // TimeZoneNotFoundException.
            TimeZoneInfo TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
            DateTime GMTTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo);
            return GMTTime;
        }
    }
}
