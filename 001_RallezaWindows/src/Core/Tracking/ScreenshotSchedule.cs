using System;
using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.Models;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// Random screenshot moments: ScreenshotCount in each hour of tracking, the hours counted from
    /// the first check after a reset. Not thread-safe; the engine's tick is its only caller.
    /// </summary>
    public class ScreenshotSchedule
    {
        private readonly Random _random;
        private readonly List<DateTime> _moments = new List<DateTime>();
        private DateTime? _hourEnd;

        public ScreenshotSchedule(Random random = null)
        {
            _random = random ?? new Random();
        }

        /// <summary>
        /// Screenshots an hour: a missing count means 3, as the main window shows it; 0 or less
        /// means none.
        /// </summary>
        public static int PerHour(SettingsInfoModel settings)
        {
            return Math.Max(0, settings.ScreenshotCount ?? 3);
        }

        /// <summary>
        /// count sorted random moments in [from, from + 1 h).
        /// </summary>
        public static List<DateTime> PlanHour(DateTime from, int count, Random random)
        {
            return Enumerable.Range(0, Math.Max(0, count))
                .Select(_ => from.AddTicks((long)(random.NextDouble() * TimeSpan.TicksPerHour)))
                .OrderBy(x => x)
                .ToList();
        }

        /// <summary>
        /// Forgets the plan, so the next check starts a new hour (on start and on a count change).
        /// </summary>
        public void Reset()
        {
            _moments.Clear();
            _hourEnd = null;
        }

        /// <summary>
        /// True once per planned moment that has passed. Moments missed together (a sleep) give one
        /// screenshot.
        /// </summary>
        public bool IsDue(DateTime now, int count)
        {
            if (_hourEnd == null || now >= _hourEnd.Value)
            {
                var from = _hourEnd.HasValue && now - _hourEnd.Value < TimeSpan.FromHours(1) ? _hourEnd.Value : now;
                _moments.Clear();
                _moments.AddRange(PlanHour(from, count, _random));
                _hourEnd = from.AddHours(1);
            }

            if (_moments.Count == 0 || now < _moments[0])
            {
                return false;
            }

            _moments.RemoveAll(x => x <= now);
            return true;
        }
    }
}
