/*
 * Rounds DateTime values down by subtracting the remainder of their ticks.
 */
using System;

namespace Common.Helpers
{
    public static class ExtensionHelper
    {
        public static DateTime TruncateSecond(this DateTime dateTime) => dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.FromSeconds(1).Ticks));

        /// <summary>
        /// With value 15, 10:37:20 becomes 10:30:00. A value of 0 divides by zero and throws.
        /// </summary>
        public static DateTime TruncateMinutes(this DateTime dateTime, int value = 1) => dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.FromMinutes(value).Ticks));
    }
}
