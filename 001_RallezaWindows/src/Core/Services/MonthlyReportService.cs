using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Resourses.locales;
using System.Collections.Generic;
using System.Text;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Turns the monthly report into CSV: one row a member with the report's period and the time
    /// of the chosen type (worked, inactive or out of limit) in decimal hours; every field quoted.
    /// </summary>
    public class MonthlyReportService
    {
        public string ToCsv(MonthlyProReportResponse response)
        {
            var format = string.IsNullOrEmpty(response.DateFormat) ? "d" : response.DateFormat;
            var period = $"{response.SDateUtc.ToString(format)} - {response.EDateUtc.ToString(format)}";

            var csv = new StringBuilder();
            csv.Append(SummaryReportService.ToCsvLine(new[] { Locale.Member, Locale.Timezone, Locale.Date, Locale.TotalHours }));
            foreach (var member in response.Data ?? new List<MonthlyProReportForExportSub>())
                csv.Append(SummaryReportService.ToCsvLine(new[] { member.UserName, member.Timezone, period, SummaryReportService.ToHours(member.Time) }));

            return csv.ToString();
        }
    }
}
