/*
 * Adds a helper that gives the absolute time between two DateTime values.
 */
using System;

namespace Ralleza.Windows.Core.Extensions
{
    static class DateTimeExtensions
    {
        /// <summary>
        /// Argument order does not matter: 10:00 minus 12:00 gives two hours, not minus two hours.
        /// </summary>
        public static TimeSpan SubtractAbs(this DateTime d1, DateTime d2)
        {
            return TimeSpan.FromTicks(Math.Abs(d1.Subtract(d2).Ticks));
        }
    }
}
