using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Resourses.locales;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Turns the summary report into CSV: one row a member with the hours of each day, the day's
    /// activity and inactive time when the report shows them, the total and, with pay rates, the
    /// amount earned. Hours are decimal, every field is quoted.
    /// </summary>
    public class SummaryReportService
    {
        public string ToCsv(SummaryReportResponse response)
        {
            var days = response.DatesStr.Any()
                ? response.DatesStr
                : (response.Dates ?? new List<DateTime>()).Select(x => x.ToString(string.IsNullOrEmpty(response.DateFormat) ? "d" : response.DateFormat)).ToList();

            var header = new List<string> { Locale.Member, Locale.Timezone };
            foreach (var day in days)
            {
                header.Add(day);
                if (response.ShowSummaryActivity)
                    header.Add($"{day} {Locale.Activity}");
                if (response.ShowSummaryDowntime)
                    header.Add($"{day} {Locale.Inactive_time}");
            }

            header.Add(Locale.TotalHours);
            if (response.ShowPayRate)
                header.Add(Locale.TotalEarned);

            var csv = new StringBuilder();
            csv.Append(ToCsvLine(header));
            foreach (var member in response.ReportData)
            {
                var row = new List<string> { member.UserName, member.Timezone };
                for (var i = 0; i < days.Count; i++)
                {
                    var day = member.Data != null && i < member.Data.Count ? member.Data[i] : null;
                    row.Add(day == null ? "" : ToHours(day.TimeThisDay));
                    if (response.ShowSummaryActivity)
                        row.Add(day == null ? "" : day.ActivityFlags.ToString("0.##", CultureInfo.InvariantCulture));
                    if (response.ShowSummaryDowntime)
                        row.Add(day == null ? "" : ToHours(day.DowntimeThisDay));
                }

                row.Add(member.Total.ToString("0.00", CultureInfo.InvariantCulture));
                if (response.ShowPayRate)
                    row.Add(member.TotalEarned);

                csv.Append(ToCsvLine(row));
            }

            return csv.ToString();
        }

        /// <summary>
        /// A time as decimal hours, e.g. 1:30 gives 1.50.
        /// </summary>
        internal static string ToHours(TimeSpan time)
        {
            return time.TotalHours.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One CSV line: every field quoted, quotes doubled, CRLF at the end.
        /// </summary>
        internal static string ToCsvLine(IEnumerable<string> fields)
        {
            return string.Join(",", fields.Select(x => "\"" + (x ?? "").Replace("\"", "\"\"") + "\"")) + "\r\n";
        }
    }
}
