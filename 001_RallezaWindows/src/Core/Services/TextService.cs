/*
 * Formats time spans, dates and strings for display, joining numbers with unit and phrase texts
 * from the Locale resources. The time labels differ in which parts of a TimeSpan they read: most
 * use only the Hours component, so whole days drop out, while the weekly label uses total hours.
 * GetLastScreenLabelText picks the largest unit that the elapsed time exceeds.
 */
using Ralleza.Windows.Resourses.locales;
using System;
using System.Threading;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Service for overationing with text
    /// </summary>
    public static class TextService
    {
        /// <summary>
        /// Returns project label text like 00h 00m
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static string GetProjectTimeLabel(TimeSpan timeSpan)
        {
            // Hours is the 0–23 component, so 26h 30m gives hours 02 and minutes 30; whole days
            // are dropped.
            return GetProjectTimeLabel(timeSpan.Hours, timeSpan.Minutes);
        }

        /// <summary>
        /// Returns weekly project label text like 00h 00m
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static string GetWeeklyProjectTimeLabel(TimeSpan timeSpan)
        {
            // Uses floored total hours, so 26h 30m gives 26 rather than 02.
            return GetProjectTimeLabel((int)Math.Floor(timeSpan.TotalHours), timeSpan.Minutes);
        }


        /// <summary>
        /// Returns project label text like 00h 00m
        /// </summary>
        /// <param name="hours"></param>
        /// <param name="minutes"></param>
        /// <returns></returns>
        public static string GetProjectTimeLabel(int hours, int minutes)
        {
            // The "00" format pads to two digits; 5 becomes "05", and values over 99 are printed
            // in full.
            return $"{hours:00}{Locale.Main_h} {minutes:00}{Locale.Main_m}";
        }

        /// <summary>
        /// Get TimeSpan text like 00:00:00
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        public static string GetTotalTimeLabel(TimeSpan span)
        {
            // Days are dropped here as well: 1 day 2:03:04 gives "02:03:04".
            return $"{span.Hours:00}:{span.Minutes:00}:{span.Seconds:00}";
        }

        /// <summary>
        /// Get TimeSpan text like 00h 00m 00s
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        public static string GetTotalTimeLabelWithLabels(TimeSpan span)
        {
            return
                $"{span.Hours:00}{Locale.Main_h} {span.Minutes:00}{Locale.Main_m} {span.Seconds:00}{Locale.Main_s}";
        }

        /// <summary>
        /// Get NoteTimeItem label text
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static string GetNoteTimeLabel(TimeSpan timeSpan)
        {
            // "#0" drops the leading zero: 5 hours gives "5" followed by the hour unit, while
            // minutes stay two digits.
            return $"{timeSpan.Hours:#0}{Locale.Main_h} {timeSpan.Minutes:00}{Locale.Main_m}";
        }

        public static string GetLastSyncText(DateTime date)
        {
            // The date is formatted with the UI culture and the Main_DateFormat pattern, then
            // placed into the Main_Last_sync text.
            return string.Format(Locale.Main_Last_sync, date.ToString(Locale.Main_DateFormat, Thread.CurrentThread.CurrentUICulture));
        }

        public static string CutString(string str, int lenght)
        {
            if (str == null)
                return string.Empty;
            if (lenght < 1)
                return string.Empty;
            if (str.Length <= lenght)
                return str;

            // The ellipsis is added after the cut: "abcdef" with length 3 gives "abc...", which is
            // six characters.
            return str.Substring(0, lenght) + "...";
        }

        public static string GetLastScreenLabelText(DateTime? date, DateTime now)
        {
            var pref = Locale.Main_LastScreenshot;

            // A missing date or a date after now gives only the prefix.
            if (date == null || date > now)
                return pref;

            var difference = now - date.Value;

            if (difference.TotalSeconds < 1)
                return pref;

            // The test is strictly greater, so exactly one day falls through to the hours branch
            // and reads 24 hours.
            if (difference.TotalDays > 1)
            {
                if (difference.TotalDays < 2)
                    return pref +" 1 "+Locale.Main_Day +" "+ Locale.Main_Ago;
                // "####" rounds to a whole number: 3.6 days gives 4.
                return $"{pref} {difference.TotalDays:####} {Locale.Main_Days} {Locale.Main_Ago}";
            }

            if (difference.TotalHours > 1)
            {
                if (difference.TotalHours < 2)
                    return pref + " 1 " + Locale.Main_Hour + " " + Locale.Main_Ago;
                // For example, 156 minutes is 2.6 hours, which prints as 3.
                return $"{pref} {difference.TotalHours:##} {Locale.Main_Hours} {Locale.Main_Ago}";
            }

            if (difference.TotalMinutes > 1)
            {
                if (difference.TotalMinutes < 2)
                    return pref + " 1 " + Locale.Main_Minute + " " + Locale.Main_Ago;
                return $"{pref} {difference.TotalMinutes:##} {Locale.Main_Minutes} {Locale.Main_Ago}";
            }

            // Exactly 60 seconds is not more than one minute, so it lands here as 60 seconds; from
            // 1 up to 1.5 seconds the singular form below is used and prints as 1.
            if (difference.TotalSeconds >= 1.5)
                return $"{pref} {difference.TotalSeconds:##} {Locale.Main_Seconds} {Locale.Main_Ago}";

            return $"{pref} {difference.TotalSeconds:##} {Locale.Main_Second} {Locale.Main_Ago}";
        }
    }
}
