using System;

namespace ZALRELIN.Device.Base.Utility
{
    /// <summary>
    /// Time conversions that respect DateTimeKind: a value already in the wanted kind is returned as it is,
    /// so converting twice does not shift it (Unspecified counts as the source kind).
    /// </summary>
    public static class DateTimeUtility
    {
        public static DateTime LocalToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
        }

        public static DateTime UtcToLocal(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time : time.ToLocalTime();
        }
    }
}
