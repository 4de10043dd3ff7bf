/*
 * Checks the CSV text that the summary and monthly report services build from response models. It
 * also checks that both report window view models load the saved projects into their name lists.
 * The constructor sets the English UI culture for each test, so localized headers and the Locale
 * All option compare as written. The view model test saves the current project list first and
 * restores or deletes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;
using Ralleza.Windows.ViewModels;
using Xunit;

namespace Garroza.Tests
{
    public class ReportTests
    {
        public ReportTests()
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en");
        }

        [Fact]
        public void Summary_report_csv_has_a_row_a_member_with_the_shown_columns()
        {
            var response = new SummaryReportResponse { ShowSummaryActivity = true, ShowPayRate = true };
            response.DatesStr.Add("03/02");
            response.DatesStr.Add("03/03");
            // The quotes inside the name come out doubled, since every field is quoted.
            var member = new SummaryReportSub { UserName = "Ann \"A\" Lee", Timezone = "UTC+01:00", Total = 2.5, TotalEarned = "$25" };
            // 90 minutes is written as 1.50 hours; the activity values as 40 and 55.5.
            member.Data.Add(new SummaryReportSubData { TimeThisDay = TimeSpan.FromMinutes(90), ActivityFlags = 40 });
            member.Data.Add(new SummaryReportSubData { TimeThisDay = TimeSpan.FromHours(1), ActivityFlags = 55.5 });
            response.ReportData.Add(member);

            var csv = new SummaryReportService().ToCsv(response);

            // Each date gets an hours column and, with ShowSummaryActivity, an Activity column;
            // ShowPayRate adds Total Earned, and every row ends in CRLF.
            Assert.Equal(
                "\"Member\",\"Timezone\",\"03/02\",\"03/02 Activity\",\"03/03\",\"03/03 Activity\",\"Total hours\",\"Total Earned\"\r\n" +
                "\"Ann \"\"A\"\" Lee\",\"UTC+01:00\",\"1.50\",\"40\",\"1.00\",\"55.5\",\"2.50\",\"$25\"\r\n", csv);
        }

        [Fact]
        public void Monthly_report_csv_has_a_row_a_member_with_the_period_and_hours()
        {
            // The Date column joins the start and end dates in DateFormat with a spaced dash.
            var response = new MonthlyProReportResponse { SDateUtc = new DateTime(2026, 2, 1), EDateUtc = new DateTime(2026, 2, 28), DateFormat = "yyyy-MM-dd" };
            // 4545 minutes is 75.75 hours.
            response.Data.Add(new MonthlyProReportForExportSub { UserName = "Bob", Timezone = "UTC", Time = TimeSpan.FromMinutes(4545) });

            var csv = new MonthlyReportService().ToCsv(response);

            Assert.Equal(
                "\"Member\",\"Timezone\",\"Date\",\"Total hours\"\r\n" +
                "\"Bob\",\"UTC\",\"2026-02-01 - 2026-02-28\",\"75.75\"\r\n", csv);
        }

        [Fact]
        public void Report_windows_open_with_two_projects_of_the_same_name_listed_once_and_offer_twelve_months()
        {
            // ProjectService keeps one stored project list, so the current one is kept here and
            // put back in the finally block.
            var saved = ProjectService.Get();
            var first = Guid.NewGuid();
            ProjectService.Save(new ProjectsInfoModel { Projects = new List<ProjectDailyItem>
            {
                new ProjectDailyItem { Id = first, Name = "Site" },
                new ProjectDailyItem { Id = Guid.NewGuid(), Name = "Site" },
            } });
            try
            {
                var monthly = new MonthlyProWindowViewModel();
                var summary = new SummaryReportWindowViewModel();

                // Both projects are named Site, yet the name appears once, after the All option.
                Assert.Equal(new[] { Locale.Options_All, "Site" }, monthly.ProjectNames);
                // For the shared name, the lookup gives the first project's id.
                Assert.Equal(first, monthly.GetProjectIdByName("Site"));
                Assert.Equal(12, monthly.Months.Count);
                Assert.Equal(new[] { Locale.Options_All, "Site" }, summary.ProjectNames);
                Assert.Equal(first, summary.GetProjectIdByName("Site"));
            }
            finally
            {
                if (saved != null)
                    ProjectService.Save(saved);
                else
                    ProjectService.Delete();
            }
        }
    }
}
