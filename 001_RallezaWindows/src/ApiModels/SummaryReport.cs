/*
 * Defines a summary report query over a date range and the response it maps to. The response holds
 * one row per user, with a data entry for each day that gives time, activity and downtime, plus a
 * total and pay-rate text. A subclass of the daily entry adds a currency and a decimal pay rate.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralleza.Windows.ApiModels
{
    public class SummaryReportQuery
    {
        [JsonProperty("sdate")]
        public DateTime SDate { get; set; }

        [JsonProperty("edate")]
        public DateTime EDate { get; set; }

        /// <summary>
        /// Projects and Options start as empty strings rather than null, so they are sent as empty
        /// strings unless a caller sets them.
        /// </summary>
        [JsonProperty("projects")]
        public string Projects { get; set; } = "";
        [JsonProperty("options")]
        public string Options { get; set; } = "";
    }

    public class SummaryReportResponse
    {
        public List<DateTime> Dates { get; set; }

        public bool ShowSummaryDowntime { get; set; }

        public string DateFormat { get; set; }

        public bool ShowSummaryActivity { get; set; }

        public bool ShowPayRate { get; set; }

        /// <summary>
        /// ReportData and DatesStr have only getters and start empty, so they are filled by adding
        /// items, never by assigning a new list.
        /// </summary>
        public List<SummaryReportSub> ReportData { get; } = new List<SummaryReportSub>();

        public List<string> DatesStr { get; } = new List<string>();
    }

    public class SummaryReportSub
    {
        public string UserName { get; set; }

        public string Timezone { get; set; }

        public List<SummaryReportSubData> Data { get; set; } = new List<SummaryReportSubData>();

        public double Total { get; set; }

        public string PayRate { get; set; }

        public string TotalEarned { get; set; }
    }

    public class SummaryReportSubData
    {
        public TimeSpan TimeThisDay { get; set; }

        public double ActivityFlags { get; set; }

        public TimeSpan DowntimeThisDay { get; set; }
    }

    /// <summary>
    /// Extends a day's entry with a currency and a decimal pay rate.
    /// </summary>
    public class SummaryReportSubDataWithPayRate : SummaryReportSubData
    {
        public string Currency { get; set; }

        public decimal PayRate { get; set; }
    }
}
