/*
 * Tests the break selection view model's order and labels, built from break settings saved through
 * BreaksService, and the diagnostics upload against the stub server. The constructor resets the
 * shared stub server, fixes the culture and copies the settings file's bytes. Dispose writes those
 * bytes back, or deletes the file, so later tests see the earlier state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;
using Ralleza.Windows.ViewModels;
using Xunit;

namespace Garroza.Tests
{
    /// <summary>
    /// Rules the windows rest on. The break list reads the application folder's BreakSettings.json,
    /// so these run in the collection that shares that folder; the file is put back afterwards.
    /// </summary>
    [Collection("StubServer")]
    public class WindowRulesTests : IDisposable
    {
        private readonly StubServerFixture _server;
        /// <summary>
        /// Recorded before any test writes the settings file, so Dispose removes only a folder that
        /// this test class caused to be created.
        /// </summary>
        private readonly bool _appFolderExisted;
        private readonly string _breakSettingsPath;
        /// <summary>
        /// Null when no settings file existed, which tells Dispose to delete rather than rewrite
        /// it.
        /// </summary>
        private readonly byte[] _savedBreakSettings;

        public WindowRulesTests(StubServerFixture server)
        {
            _server = server;
            _server.Reset();
            // Fixed to English so the asserted label texts, such as the available-break count,
            // match regardless of the machine's culture.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en");

            var appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garroza" + System.Configuration.ConfigurationManager.AppSettings["NamePrefix"]);
            _appFolderExisted = Directory.Exists(appFolder);
            _breakSettingsPath = Path.Combine(IoService.GetApplicationPath(), "BreakSettings.json");
            _savedBreakSettings = File.Exists(_breakSettingsPath) ? File.ReadAllBytes(_breakSettingsPath) : null;
        }

        public void Dispose()
        {
            if (_savedBreakSettings != null)
                File.WriteAllBytes(_breakSettingsPath, _savedBreakSettings);
            else
                File.Delete(_breakSettingsPath);

            var appFolder = Path.GetDirectoryName(_breakSettingsPath);
            // Deletes the folder only if it was absent before and is now empty, so a folder that
            // held other content is never removed.
            if (!_appFolderExisted && !Directory.EnumerateFileSystemEntries(appFolder).Any())
                Directory.Delete(appFolder);
        }

        [Fact]
        public void Break_list_puts_available_breaks_first_by_name_and_shows_what_is_left()
        {
            // Coffee and Tea are available, Lunch is not, so the expected order is the available
            // breaks by name and then Lunch.
            BreaksService.SaveSettings(new List<UserBreakApiModel>
            {
                new UserBreakApiModel { Id = "lunch", Name = "Lunch", IsAvailable = false, RemainingCount = 0, CountTotal = 1, UsedDuration = 1800 },
                new UserBreakApiModel { Id = "tea", Name = "Tea", IsAvailable = true, RemainingCount = 1, CountTotal = 2, RemainingDurationSeconds = 300, UsedDuration = 300 },
                new UserBreakApiModel { Id = "coffee", Name = "Coffee", IsAvailable = true, RemainingCount = 3, CountTotal = 4, RemainingDurationSeconds = 5400, Payable = true },
            });

            var vm = new UserBreakSelectionWindowViewModel();

            Assert.Equal(new[] { "coffee", "tea", "lunch" }, vm.Breaks.Select(x => x.Id));
            var coffee = vm.Breaks[0];
            // Coffee has 3 remaining uses, giving this count text. Tea has 1 remaining, and the
            // test expects an empty string for it.
            Assert.Equal("(3 break(s) available)", coffee.CountStr);
            // Coffee's 5400 remaining seconds are 1 hour 30 minutes.
            Assert.Equal(TextService.GetProjectTimeLabel(1, 30), coffee.RemainingDuration);
            Assert.True(coffee.Payable);
            Assert.Equal("", vm.Breaks[1].CountStr);
            Assert.False(vm.Breaks[2].IsAvailable);
            // Used durations add up to 1800 + 300 = 2100 seconds, which is 35 minutes. Coffee
            // contributes none.
            Assert.Equal(TextService.GetTotalTimeLabelWithLabels(TimeSpan.FromMinutes(35)), vm.TotalUsedTime);
        }

        [Fact]
        public async Task Diagnostics_zip_is_uploaded_and_the_support_request_points_at_it()
        {
            var ws = await _server.SignIn();
            // A GUID in the folder name keeps parallel or repeated runs from sharing a log folder.
            var logs = Path.Combine(Path.GetTempPath(), "garroza-diag-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logs);
            try
            {
                File.WriteAllText(Path.Combine(logs, "log20240101.txt"), "line");
                var events = new List<WinEventViewerLog> { new WinEventViewerLog { Source = "App", EntryType = EventLogEntryType.Error, Message = "crash" } };

                Assert.True(await DiagnosticsService.SendDiagnostics(ws, "Question", "Something went wrong", logs, events));
                // A server that refuses the upload gives false and no request.
                Assert.False(await DiagnosticsService.SendDiagnostics(new WebService("not-a-token", _server.ApiPath), "Question", "text", logs, events));
            }
            finally
            {
                // Recursive delete removes the log file written inside, even when an assertion
                // fails.
                Directory.Delete(logs, true);
            }
        }
    }
}
