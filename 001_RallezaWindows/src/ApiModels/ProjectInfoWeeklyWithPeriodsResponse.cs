/*
 * Combines a list of daily project items with the weekly periods response in one payload.
 */
using System.Collections.Generic;
using Ralleza.Windows.Models;

namespace Ralleza.Windows.ApiModels
{
    public class ProjectInfoWeeklyWithPeriodsResponse
    {
        public List<ProjectDailyItem> Projects { get; set; }

        public WeeklyPeriodsResponse WeeklyPeriods { get; set; }
    }
}
