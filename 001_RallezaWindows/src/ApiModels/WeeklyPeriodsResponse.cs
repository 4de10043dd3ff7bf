using System;
using System.Collections.Generic;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// The week's periods and breaks by day. Timezone is the user's Windows time-zone id on the
    /// server.
    /// </summary>
    public class WeeklyPeriodsResponse
    {
        public string Timezone { get; set; }

        public List<WeeklyPeriodsDailyItem> DailyItems { get; set; } = new List<WeeklyPeriodsDailyItem>();
    }

    public class WeeklyPeriodsDailyItem
    {
        public DateTime DateUtc { get; set; }

        public bool IsCurrentDay { get; set; }

        public List<PeriodLightModel> Periods { get; set; } = new List<PeriodLightModel>();

        public List<BreakPeriodLightModel> Breaks { get; set; } = new List<BreakPeriodLightModel>();
    }
}
