/*
 * Keeps an application clock that starts from a given UTC instant and moves forward by a
 * Stopwatch's elapsed time, so it does not follow later changes to the system clock. SetDate
 * re-anchors the start instant and restarts the stopwatch together, so both views continue from
 * the new value. Now converts the same UTC instant into the stored time zone.
 */
using System;
using System.Diagnostics;

namespace Ralleza.Windows.Core
{
    public class CustomClock
    {
        public DateTime InitionDate { get; private set; }

        public DateTime UtcNow => GetUtcDate();

        public DateTime Now => GetLocalDate();

        public bool IsLocalTime { get; }

        public CustomClock(DateTime initDateTime, TimeZoneInfo timeZoneInfo, bool isLocalTime)
        {
            // The incoming value is relabelled as UTC without shifting it, so the caller must
            // already pass a UTC instant.
            InitionDate = DateTime.SpecifyKind(initDateTime, DateTimeKind.Utc);
            _timeZone = timeZoneInfo;
            IsLocalTime = isLocalTime;
            _timer = new Stopwatch();
            _timer.Start();
        }

        public void SetDate(DateTime utcNow)
        {
            InitionDate = DateTime.SpecifyKind(utcNow, DateTimeKind.Utc);
            _timer.Restart();
        }

        private DateTime GetUtcDate()
        {
            var ts = _timer.Elapsed;
            return DateTime.SpecifyKind(InitionDate.Add(ts), DateTimeKind.Utc);
        }

        private DateTime GetLocalDate()
        {
            var ts = _timer.Elapsed;
            // InitionDate.Add keeps the Utc kind, so ConvertTime treats the sum as UTC and
            // converts it into _timeZone.
            return TimeZoneInfo.ConvertTime(InitionDate.Add(ts), _timeZone);
        }

        /// <summary>
        /// Shifts timeForCorrect back by how far the anchor is ahead of trueTime. For example, an
        /// anchor of 10:00:05 and a trueTime of 10:00:00 give 5000 ms, so the result is
        /// timeForCorrect minus 5 s.
        /// </summary>
        public DateTime CorrectDate(DateTime trueTime, DateTime timeForCorrect)
        {
            return timeForCorrect.AddMilliseconds(-(InitionDate - trueTime).TotalMilliseconds);
        }

        private readonly Stopwatch _timer;

        private TimeZoneInfo _timeZone;
    }
}
