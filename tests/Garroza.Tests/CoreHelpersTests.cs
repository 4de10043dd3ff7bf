/*
 * Unit tests for the client's shared helpers: the settings comparer, the main window's time texts,
 * the in-memory store of per-minute app, URL and activity data, the dictionary and list
 * extensions, and the custom clock. Each test builds its own input and checks the results
 * directly. The in-memory store is a process-wide singleton, so its test clears it before saving
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core;
using Ralleza.Windows.Core.Extensions;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Xunit;

namespace Garroza.Tests
{
    public class CoreHelpersTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the culture is set before every one of
        /// them.
        /// </summary>
        public CoreHelpersTests()
        {
            // Texts such as the "Last sync: " prefix are localized, so pinning English keeps the
            // expected strings the same whatever the machine's language.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en");
        }

        [Fact]
        public void SettingsComparer_reports_each_changed_company_setting_with_the_server_value()
        {
            // The server and client settings differ only in AppTracking and IdleTimePermition.
            // ScreenshotCount and CanAddTasks are equal, so those two keys must be absent from the
            // result.
            var server = new SettingsModel { AppTracking = true, ScreenshotCount = 6, IdleTimePermition = IdleTimePermitionType.After10minutes, CanAddTasks = true };
            var client = new SettingsInfoModel { AppTracking = false, ScreenshotCount = 6, IdleTimePermition = IdleTimePermitionType.Allowed, CanAddTasks = true };

            var changes = SettingsComparer.Instance.Compare(server, client);

            // Each changed property name maps to the server's value: true here, while the client
            // holds false.
            Assert.Equal(true, changes["AppTracking"]);
            Assert.Equal(IdleTimePermitionType.After10minutes, changes["IdleTimePermition"]);
            Assert.False(changes.ContainsKey("ScreenshotCount"));
            Assert.False(changes.ContainsKey("CanAddTasks"));
            // The singleton keeps its last result as the very same dictionary instance.
            Assert.Same(changes, SettingsComparer.Instance.LastChanges);
            // Null server settings give an empty map rather than an exception.
            Assert.Empty(SettingsComparer.Instance.Compare(null, client));
        }

        [Fact]
        public void TextService_builds_the_main_window_time_texts()
        {
            // The project label drops the seconds, so 1h 5m 9s gives "01h 05m".
            Assert.Equal("01h 05m", TextService.GetProjectTimeLabel(new TimeSpan(1, 5, 9)));
            // The weekly label folds whole days into hours: 1 day, 2h and 5m gives 24 + 2 = 26
            // hours.
            Assert.Equal("26h 05m", TextService.GetWeeklyProjectTimeLabel(new TimeSpan(1, 2, 5, 0)));
            Assert.Equal("01:05:09", TextService.GetTotalTimeLabel(new TimeSpan(1, 5, 9)));
            // CutString keeps the given number of characters and appends "...".
            Assert.Equal("ab...", TextService.CutString("abcdef", 2));
            Assert.StartsWith("Last sync: ", TextService.GetLastSyncText(new DateTime(2026, 1, 2, 3, 4, 5)));

            var now = new DateTime(2026, 1, 2, 12, 0, 0, DateTimeKind.Utc);
            // The text for a missing screenshot time serves as the bare prefix. A time one minute
            // after now adds nothing to it.
            var prefix = TextService.GetLastScreenLabelText(null, now);
            Assert.Equal(prefix, TextService.GetLastScreenLabelText(now.AddMinutes(1), now));
            // Only the part after the prefix is searched, so the 3 must come from the three-day
            // gap and not from the prefix wording.
            Assert.Contains("3", TextService.GetLastScreenLabelText(now.AddDays(-3), now).Substring(prefix.Length));
        }

        [Fact]
        public void InMemoryDataStore_keeps_completed_minutes_until_cleared()
        {
            var store = InMemoryDataStore.Instance;
            var minute = new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Utc);
            // The singleton may hold data from other tests, so all three lists are emptied first.
            store.ClearAppsList();
            store.ClearUrlsList();
            store.ClearActivities();

            store.SaveApp("Editor", 10, minute.AddSeconds(5));
            // This entry falls in the same minute as the first one, under a different case and
            // with a trailing space. The test expects the two to merge into one app of 10 + 5 = 15
            // seconds.
            store.SaveApp("editor ", 5, minute.AddSeconds(20));
            // This entry lies in the following minute, which is still running at the query time of
            // one minute 30 seconds in. It is therefore left out, and the list holds a single
            // item.
            store.SaveApp("Editor", 7, minute.AddMinutes(1).AddSeconds(1));
            store.SaveUrl(new UrlInfo { FullUrl = "https://a.example/", Title = "A", Browser = BrowserType.Chrome }, 4, minute.AddSeconds(3));

            var apps = store.GetAppTimeList(minute.AddMinutes(1).AddSeconds(30));
            Assert.Single(apps);
            Assert.Equal(15, apps[0].Duration);
            // A query made exactly at the next minute's start already counts the first minute as
            // completed.
            Assert.Equal(4, store.GetUrlList(minute.AddMinutes(1)).Single().Duration);

            // Clearing up to one minute 30 seconds in removes the completed first minute and keeps
            // the second. The second minute's entry then appears once the query moves to minute
            // two.
            store.ClearAppsList(minute.AddMinutes(1).AddSeconds(30));
            Assert.Empty(store.GetAppTimeList(minute.AddMinutes(1).AddSeconds(30)));
            Assert.Single(store.GetAppTimeList(minute.AddMinutes(2)));

            store.SaveActivity(minute, true);
            store.SaveActivity(minute, false);
            // Both flags saved for one minute are kept as a string in the order saved, so true
            // then false gives "10".
            Assert.Equal("10", store.GetActivities()[minute]);
        }

        [Fact]
        public void ListExtensions_order_screenshot_files_by_the_file_time_in_their_names()
        {
            var early = new DateTime(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();
            var late = new DateTime(2026, 1, 1, 9, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();
            // The names carry a UTC file time after "scr_". A name without one, broken.jpg, is
            // expected first, followed by early and then late, whatever the insertion order.
            var files = new Dictionary<string, int> { [$"scr_{late}.jpg"] = 2, [$"scr_{early}.jpg"] = 1, ["broken.jpg"] = 0 };

            Assert.Equal(new[] { 0, 1, 2 }, files.OrderDataByDateCreation().Values.ToArray());
            // ChunkBy(2) cuts five items into pieces of at most two: 2, 2 and a remainder of 1.
            Assert.Equal(new[] { 2, 2, 1 }, new List<int> { 1, 2, 3, 4, 5 }.ChunkBy(2).Select(c => c.Count).ToArray());
        }

        [Fact]
        public void CustomClock_runs_from_its_anchor_and_corrects_other_times()
        {
            var anchor = new DateTime(2026, 1, 2, 12, 0, 5, DateTimeKind.Utc);
            var clock = new CustomClock(anchor, TimeZoneInfo.Utc, false);

            // The clock starts at the anchor and runs on with real time; the five-second range
            // allows for the time the test takes.
            Assert.InRange(clock.UtcNow, anchor, anchor.AddSeconds(5));
            // The first argument is five seconds behind the clock's time. The second comes back
            // moved by those five seconds, from 9:00:10 to 9:00:05.
            Assert.Equal(new DateTime(2026, 1, 2, 9, 0, 5), clock.CorrectDate(anchor.AddSeconds(-5), new DateTime(2026, 1, 2, 9, 0, 10)));

            // SetDate replaces the anchor, and the clock then runs on from the new time.
            clock.SetDate(anchor.AddHours(1));
            Assert.InRange(clock.UtcNow, anchor.AddHours(1), anchor.AddHours(1).AddSeconds(5));
        }
    }
}
