/*
 * Describes one break period by its identifiers, start, end and save times and duration, along
 * with the activity and app-time records gathered during it.
 */
using System;
using System.Collections.Generic;

namespace Ralleza.Windows.ApiModels
{
    public class BreakPeriod
    {
        public Guid Id { get; set; }

        public string BreakId { get; set; }

        public DateTime DateStart { get; set; }

        public DateTime DateEnd { get; set; }

        public DateTime DateSave { get; set; }

        public string SessionId { get; set; }

        public double Duration { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, as AppTime does, so items can be added without
        /// a null check.
        /// </summary>
        public List<Activity> Activitys { get; set; } = new List<Activity>();

        public List<AppTime> AppTime { get; set; } = new List<AppTime>();

        public Guid? HeadPeriodId { get; set; }

        public bool? VpnEnabled { get; set; }
    }
}
