using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Xunit;

namespace Garroza.Tests
{
    /// <summary>
    /// WebService against the stand-in server. Its seed user's zone is UTC, so "today" is the UTC date.
    /// </summary>
    [Collection("StubServer")]
    public class WebServiceTests
    {
        private static readonly Guid WebsiteProject = Guid.Parse("5020ea7e-4239-4a09-9441-f4112348415b");
        private static readonly Guid InternalProject = Guid.Parse("f20b155a-d63b-47df-bcab-69ad37860e21");
        private readonly StubServerFixture _server;

        public WebServiceTests(StubServerFixture server)
        {
            _server = server;
            _server.Reset();
        }

        [Fact]
        public async Task Sign_in_gives_a_token_and_each_refusal_its_code()
        {
            var ok = await WebService.GetToken("user@example.com", "Passw0rd!", _server.IdentityPath);
            Assert.Equal(TokenResultCode.Success, ok.Item1);
            Assert.True(ok.Item2.ExpiresIn > 0);
            var user = await new WebService(ok.Item2.AccessToken, _server.ApiPath).GetUserInfo();
            Assert.Equal("user@example.com", user.UserName);
            Assert.Null(await new WebService("not-a-token", _server.ApiPath).GetUserInfo());

            Assert.Equal(TokenResultCode.IncorrectPassword, (await WebService.GetToken("user@example.com", "wrong", _server.IdentityPath)).Item1);
            var refusals = new Dictionary<string, TokenResultCode>
            {
                ["deleted@example.com"] = TokenResultCode.UserIsDeleted,
                ["nocompany@example.com"] = TokenResultCode.UserIsNotMemberOfAnyCompany,
                ["cantrack@example.com"] = TokenResultCode.UserCantTrackTime,
                ["onhold@example.com"] = TokenResultCode.CompanyHold
            };
            foreach (var refusal in refusals)
            {
                var result = await WebService.GetToken(refusal.Key, "Passw0rd!", _server.IdentityPath);
                Assert.Equal(refusal.Value, result.Item1);
                Assert.Null(result.Item2);
            }
        }

        [Fact]
        public async Task The_server_date_comes_in_UTC_and_a_cancelled_date_or_report_gives_null()
        {
            var token = await WebService.GetToken("user@example.com", "Passw0rd!", _server.IdentityPath);
            Assert.Equal(TokenResultCode.Success, token.Item1);
            var webService = new WebService(token.Item2.AccessToken, _server.ApiPath);

            // LoginComplete: App.Clock starts from this UTC date.
            var serverDate = await webService.GetServerDate();
            Assert.True(serverDate.HasValue);
            Assert.Equal(DateTimeKind.Utc, serverDate.Value.Kind);
            Assert.InRange(serverDate.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

            // PrepareLoginWindow cancels after 5 s and then uses the local clock; the report windows'
            // Cancel closes the progress box and says the report failed: no exception.
            using (var cts = new CancellationTokenSource())
            {
                cts.Cancel();
                Assert.Null(await webService.GetServerDate(cts.Token));
                Assert.Null(await webService.SummaryReport(DateTime.UtcNow, DateTime.UtcNow, new List<Guid>(), new List<string>(), cts.Token));
                Assert.Null(await webService.MonthlyProReport(1, 2026, new List<Guid>(), "worked-time", cts.Token));
            }
        }

        [Fact]
        public async Task Projects_and_weekly_periods_come_from_the_seed()
        {
            var ws = await _server.SignIn();

            var projects = await ws.GetProjects();
            var website = projects.Single(p => p.Id == WebsiteProject);
            Assert.Equal(2700, website.Duration);
            Assert.Contains(website.Notes, n => n.Id == 1 && n.Message == "Landing page layout" && n.Type == NoteType.Existing);

            var week = await ws.GetWeeklyPeriods();
            Assert.Equal("UTC", week.Timezone);
            Assert.Equal(7, week.DailyItems.Count);
            var today = week.DailyItems.Single(d => d.IsCurrentDay);
            Assert.Equal(DateTime.UtcNow.Date, today.DateUtc);
            var period = today.Periods.Single(p => p.ProjectId == WebsiteProject);
            Assert.Equal(2700, period.Duration);
            Assert.Equal(website.Notes.Single(n => n.Id == 1).InternalId.ToString(), period.NoteId);
        }

        [Fact]
        public async Task Manual_time_is_accepted_and_an_invalid_one_refused_with_its_error()
        {
            var ws = await _server.SignIn();
            var request = new AddManualTimeApiRequest
            {
                Date = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"),
                StartTime = "9:30",
                EndTime = "10:0",
                ProjectId = InternalProject,
                NoteId = 3
            };

            Assert.True((await ws.AddManualTime(request)).Succeded);

            request.StartTime = "10:0";
            request.EndTime = "9:30";
            var refused = await ws.AddManualTime(request);
            Assert.False(refused.Succeded);
            // ManualTimeWindow shows each error's text.
            Assert.False(string.IsNullOrEmpty(refused.Errors.Single().ErrorMessage));
        }

        [Fact]
        public async Task An_uploaded_period_makes_its_task_the_last_active_one()
        {
            var ws = await _server.SignIn();
            var website = (await ws.GetProjects()).Single(p => p.Id == WebsiteProject);
            var tracked = website.Notes.OrderBy(n => n.DateTime).First();
            var end = DateTime.UtcNow.AddMinutes(-1);
            var period = new PeriodV2 { Id = Guid.NewGuid(), ProjectId = WebsiteProject, Note = new PeriodV2Note { InternalId = tracked.InternalId }, DateStart = end.AddMinutes(-10), DateEnd = end, Duration = 600 };

            Assert.True(await ws.SendPeriods(new List<PeriodV2> { period }));

            // The automatic start and the project switch pick the task with the latest DateTime.
            var notes = (await ws.GetProjects()).Single(p => p.Id == WebsiteProject).Notes;
            Assert.Equal(tracked.InternalId, notes.OrderByDescending(n => n.DateTime).First().InternalId);
        }

        [Fact]
        public async Task The_week_lists_the_paid_breaks_only()
        {
            var ws = await _server.SignIn();
            var start = DateTime.UtcNow.Date;
            var breaks = (await ws.GetUserBreaks(default)).Breaks;
            var paid = new BreakPeriod { Id = Guid.NewGuid(), BreakId = breaks.First(b => b.Payable).Id, DateStart = start, DateEnd = start.AddMinutes(10), Duration = 600 };
            var unpaid = new BreakPeriod { Id = Guid.NewGuid(), BreakId = breaks.First(b => !b.Payable).Id, DateStart = start, DateEnd = start.AddMinutes(30), Duration = 1800 };
            Assert.True(await ws.SendBreakPeriod(paid));
            Assert.True(await ws.SendBreakPeriod(unpaid));

            // RefreshTimerFromServer adds every listed break to the day and week totals.
            var listed = (await ws.GetWeeklyPeriods()).DailyItems.SelectMany(d => d.Breaks).ToList();
            Assert.Equal(paid.Id, Assert.Single(listed).Id);
        }

        [Fact]
        public async Task Uploaded_chunks_come_back_in_the_week_and_the_reports()
        {
            var ws = await _server.SignIn();
            var today = DateTime.UtcNow.Date;
            var periodId = Guid.NewGuid();
            var worked = new PeriodV2
            {
                Id = periodId, ProjectId = InternalProject, DateStart = today.AddHours(1), DateEnd = today.AddHours(1).AddMinutes(10), Duration = 600,
                Activitys = { new Activity { Date = today.AddHours(1), Data = "1100" } }
            };
            var idle = new PeriodV2
            {
                Id = periodId, ProjectId = InternalProject, DateStart = today.AddHours(1).AddMinutes(10), DateEnd = today.AddHours(1).AddMinutes(15), Duration = 300,
                IsIdle = true, Activitys = { new Activity { Date = today.AddHours(1).AddMinutes(10), Data = "00" } }
            };
            Assert.True(await ws.SendPeriods(new List<PeriodV2> { worked, idle }));
            Assert.True(await ws.SendPeriods(new List<PeriodV2> { worked })); // resent: stored once

            var todays = (await ws.GetWeeklyPeriods()).DailyItems.Single(d => d.IsCurrentDay);
            Assert.Equal(900, todays.Periods.Single(p => p.Id == periodId).Duration);

            var summary = await ws.SummaryReport(today, today, new List<Guid> { InternalProject }, new List<string> { "activity", "idleTime" }, CancellationToken.None);
            Assert.True(summary.ShowSummaryActivity && summary.ShowSummaryDowntime);
            // The CSV export reads each day's times as TimeSpans.
            var day = summary.ReportData.Single().Data.Single();
            Assert.NotEqual(TimeSpan.Zero, day.TimeThisDay);
            Assert.NotEqual(TimeSpan.Zero, day.DowntimeThisDay);

            var idleMonth = await ws.MonthlyProReport(today.Month, today.Year, new List<Guid> { InternalProject }, "idle-time", CancellationToken.None);
            Assert.NotEqual(TimeSpan.Zero, idleMonth.Data.Single().Time);
        }
    }
}
