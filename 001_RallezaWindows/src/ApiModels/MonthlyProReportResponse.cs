/*
 * Defines a monthly report request by month, year, projects and type, and the response that lists
 * each user's time and time zone between UTC start and end dates.
 */
using System;
using System.Collections.Generic;

namespace Ralleza.Windows.ApiModels
{
    public class MonthlyProReportResponse
    {
        public DateTime SDateUtc { get; set; }

        public DateTime EDateUtc { get; set; }

        public string DateFormat { get; set; }

        /// <summary>
        /// Starts as an empty list, so rows can be added without a null check.
        /// </summary>
        public List<MonthlyProReportForExportSub> Data { get; set; } = new List<MonthlyProReportForExportSub>();
    }

    public class MonthlyProReportForExportSub
    {
        public string UserName { get; set; }

        public string Timezone { get; set; }

        public TimeSpan Time { get; set; }
    }


    public class MonthlyReportRequest
    {
        public int Month { get; set; }

        public int Year { get; set; }

        public string Projects { get; set; }

        public string Type { get; set; }
    }
}
