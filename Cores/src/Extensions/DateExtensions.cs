/*
 * Formats dates as yyyy-MM-dd HH:mm:ss text, and a null date gives an empty string.
 */
using System;

namespace Cores.Extensions
{
    public static class DateExtensions
    {
        public static string ToDateTimeString(this DateTime d)
        {
            // Boxes to the nullable overload so both overloads share one format.
            return ((DateTime?)d).ToDateTimeString();
        }

        public static string ToDateTimeString(this DateTime? d)
        {
            return d?.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
        }
    }
}
