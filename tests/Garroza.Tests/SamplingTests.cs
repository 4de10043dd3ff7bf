/*
 * Tests the engine's sampling rules on their own, against the fixed UTC time Now: idle thresholds,
 * downtime starts, clock jumps, screenshot scheduling, blur regions and the weekly limit. The last
 * tests run RallezaBackGround tick by tick with a TrackingSampler over FakeProbe, which returns a
 * set idle time and set screen bytes. FakeWindow counts idle dialogs, auto pauses and screenshots.
 * The engine reads its clock from _now, which tests advance between ticks, and it gets a null web
 * service. Tests that store a chunk delete it and its backup file themselves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Core.Tracking;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Xunit;

namespace Garroza.Tests
{
    public class SamplingTests
    {
        /// <summary>
        /// A fixed instant, so downtime starts can be compared exactly as Now minus some minutes.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2024, 3, 4, 10, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void Idle_threshold_is_the_users_minutes_unless_the_company_locks_it()
        {
            var allowed = new SettingsInfoModel { DownTime = 5, IdleTimePermition = IdleTimePermitionType.Allowed };
            var unset = new SettingsInfoModel { DownTime = 5 };
            var locked = new SettingsInfoModel { DownTime = 5, IdleTimePermition = IdleTimePermitionType.After20minutes };

            Assert.Equal(TimeSpan.FromMinutes(5), IdleRules.Threshold(allowed));
            Assert.Equal(TimeSpan.FromMinutes(5), IdleRules.Threshold(unset));
            // After20minutes fixes the threshold at 20 minutes whatever DownTime holds; an unset
            // permission acts like Allowed.
            Assert.Equal(TimeSpan.FromMinutes(20), IdleRules.Threshold(locked));
        }

        [Fact]
        public void Idle_time_starts_a_downtime_once_it_reaches_the_threshold_but_not_in_a_meeting()
        {
            var settings = new SettingsInfoModel { DownTime = 10, IdleTimePermition = IdleTimePermitionType.Allowed };

            // 9.9 minutes is under the 10-minute threshold; at 12 the downtime is dated back to
            // when the idle time began, Now minus 12.
            Assert.Null(IdleRules.DowntimeStart(TimeSpan.FromMinutes(9.9), Now, settings, null));
            Assert.Equal(Now.AddMinutes(-12), IdleRules.DowntimeStart(TimeSpan.FromMinutes(12), Now, settings, null));

            // A meeting seen 2 minutes ago: its idle time only counts with TrackMeetingIdleTime off.
            Assert.NotNull(IdleRules.DowntimeStart(TimeSpan.FromMinutes(12), Now, settings, Now.AddMinutes(-2)));
            settings.TrackMeetingIdleTime = true;
            Assert.Null(IdleRules.DowntimeStart(TimeSpan.FromMinutes(12), Now, settings, Now.AddMinutes(-2)));
            // Idle for 30 minutes, but a meeting was seen 11 minutes ago: the downtime starts at
            // the meeting, and 11 minutes still reach the threshold.
            Assert.Equal(Now.AddMinutes(-11), IdleRules.DowntimeStart(TimeSpan.FromMinutes(30), Now, settings, Now.AddMinutes(-11)));
        }

        [Fact]
        public void Idle_time_is_removed_by_default_unless_the_user_may_and_chose_to_keep_it()
        {
            Assert.True(IdleRules.DefaultNeedRemoval(new SettingsInfoModel { IdleTimePermition = IdleTimePermitionType.Allowed }));
            Assert.True(IdleRules.DefaultNeedRemoval(new SettingsInfoModel { KeepIdleTimeByDefault = true }));
            // Idle time is kept only when the permission is Allowed and KeepIdleTimeByDefault is
            // set as well.
            Assert.False(IdleRules.DefaultNeedRemoval(new SettingsInfoModel { IdleTimePermition = IdleTimePermitionType.Allowed, KeepIdleTimeByDefault = true }));
        }

        [Fact]
        public void Clock_jump_is_a_gap_between_the_pc_clock_and_the_app_clock()
        {
            var pc = new DateTime(2024, 3, 4, 12, 0, 0, DateTimeKind.Utc);
            var threshold = TimeSpan.FromMinutes(10);

            // Both clocks moved one second, so there is no gap.
            Assert.False(IdleRules.IsClockJump(pc.AddSeconds(1), pc, Now.AddSeconds(1), Now, threshold));
            // The PC slept for an hour while the app clock stood still, or the clock was set back.
            Assert.True(IdleRules.IsClockJump(pc.AddHours(1), pc, Now.AddSeconds(1), Now, threshold));
            // An hour off in either direction is past the 10-minute threshold.
            Assert.True(IdleRules.IsClockJump(pc.AddHours(-1), pc, Now.AddSeconds(1), Now, threshold));
        }

        [Fact]
        public void Screenshot_schedule_gives_the_count_in_every_hour()
        {
            // Three per hour by default; zero turns screenshots off.
            Assert.Equal(3, ScreenshotSchedule.PerHour(new SettingsInfoModel()));
            Assert.Equal(0, ScreenshotSchedule.PerHour(new SettingsInfoModel { ScreenshotCount = 0 }));

            // Seeded, so the schedule repeats; each second of two hours is tested with four shots
            // per hour.
            var schedule = new ScreenshotSchedule(new Random(7));
            var due = Enumerable.Range(0, 2 * 3600).Select(s => Now.AddSeconds(s)).Where(t => schedule.IsDue(t, 4)).ToList();

            // Four due times fall in each of the two hours.
            Assert.Equal(4, due.Count(t => t < Now.AddHours(1)));
            Assert.Equal(4, due.Count(t => t >= Now.AddHours(1)));
            Assert.DoesNotContain(Enumerable.Range(0, 3600), s => new ScreenshotSchedule().IsDue(Now.AddSeconds(s), 0));
        }

        [Fact]
        public void Blur_covers_matching_windows_except_where_other_windows_lie_on_top()
        {
            var settings = new SettingsInfoModel
            {
                ApplicationBlurList = new[] { new ApiScreenshotBlurRule { Rule = "Slack.exe" } },
                DomainBlurList = new[] { new ApiScreenshotBlurRule { Rule = "bank.example.com" } },
            };
            // Lower z lies on top. Slack spans x 0 to 100 and notepad, above it, spans 40 to 140,
            // so only 0 to 40 stays to blur. The bank page matches the domain rule through its www
            // address, while the plain example.com page does not.
            var windows = new List<ProcessInfoForSmartBlur>
            {
                Window("notepad", 0, 40, 0, 100, 100),                          // on top, cuts slack
                Window("slack", 1, 0, 0, 100, 100),
                Window("chrome", 2, 200, 0, 100, 100, "https://www.bank.example.com/login"),
                Window("chrome", 3, 200, 200, 50, 50, "https://example.com/"),
                Window("explorer", 4, 0, 0, 300, 300),                          // below: no blur, no cut
            };

            var rects = BlurRules.GetBlurRectangles(windows, settings);

            Assert.Equal(new[] { new Rectangle(0, 0, 40, 100), new Rectangle(200, 0, 100, 100) }, rects);
            // Mapped onto a screen at x 250: the bank rectangle from 200 to 300 keeps its part
            // from 250 to 300, shifted to 0 to 50, and the Slack part from 0 to 40 falls off the
            // screen.
            Assert.Equal(new[] { new Rectangle(0, 0, 50, 100) },
                BlurRules.ToScreenImage(rects, new Rectangle(250, 0, 100, 100), 1, 1));

            // Fully covered by a window on top: nothing left to blur.
            windows[0] = Window("notepad", 0, 0, 0, 100, 100);
            // Notepad now spans x 0 to 100, all of Slack, so only the bank rectangle remains.
            Assert.Equal(new[] { new Rectangle(200, 0, 100, 100) }, BlurRules.GetBlurRectangles(windows, settings));
        }

        [Fact]
        public void Weekly_limit_is_reached_by_the_weeks_total_with_the_running_period()
        {
            var settings = new SettingsInfoModel { WorklimitEnabled = true, Worklimit = 40 };

            Assert.False(WeeklyLimit.IsReached(settings, 39 * 3600, 3599));
            // 39 hours plus 3599 seconds is one second short of 40 hours; plus 3600 is exactly 40,
            // which counts as reached.
            Assert.True(WeeklyLimit.IsReached(settings, 39 * 3600, 3600));
            settings.WorklimitEnabled = false;
            // With the limit disabled, even 50 hours does not reach it.
            Assert.False(WeeklyLimit.IsReached(settings, 50 * 3600, 0));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Idle_input_opens_the_idle_dialog_once_or_pauses_without_asking(bool autoPause)
        {
            // ScreenshotCount 0 keeps captures out of the ticks.
            var settings = new SettingsInfoModel { DownTime = 10, IdleTimePermition = IdleTimePermitionType.Allowed, ScreenshotCount = 0, AutoPause = autoPause };
            var window = new FakeWindow();
            var probe = new FakeProbe { Idle = TimeSpan.FromMinutes(3) };
            var engine = NewEngine(settings, window, probe);

            engine.Start(Guid.NewGuid(), Guid.NewGuid());
            // Three minutes idle is under the 10-minute threshold, so there is no downtime yet.
            engine.Tick();
            Assert.Null(engine.DateDowntime);

            probe.Idle = TimeSpan.FromMinutes(11);
            engine.Tick();
            // A second tick at 11 minutes idle must not open the dialog again, so Downtimes stays
            // at one.
            engine.Tick();

            Assert.Equal(Now.AddMinutes(-11), engine.DateDowntime);
            // _now has not moved between ticks, and the flag stays false.
            Assert.False(engine.IsLocalTimeDiffDowntime);
            Assert.Equal(autoPause ? 0 : 1, window.Downtimes);
            // With AutoPause the engine pauses without the dialog, dated Now minus 11, with
            // needRemoval true, as DefaultNeedRemoval gives for Allowed without keep.
            Assert.Equal(autoPause ? new[] { (Now.AddMinutes(-11), true) } : new (DateTime, bool)[0], window.AutoPauses);
            engine.Stop();

            // Stopped with the dialog still pending (e.g. by the Stop button): the next period
            // starts without it.
            Assert.Null(engine.DateDowntime);
        }

        [Fact]
        public async Task The_ten_minute_chunk_waits_while_no_input_is_seen()
        {
            // DownTime is 30, so the 2 minutes of idle input never start a downtime here.
            var settings = new SettingsInfoModel { DownTime = 30, IdleTimePermition = IdleTimePermitionType.Allowed, ScreenshotCount = 0 };
            var probe = new FakeProbe { Idle = TimeSpan.FromMinutes(2) };
            var engine = NewEngine(settings, new FakeWindow(), probe);

            engine.Start(Guid.NewGuid(), Guid.NewGuid());
            var periodId = engine.CurrentPeriodId.Value;
            // Past ten minutes, but with 2 minutes of idle input the tick stores no chunk yet.
            _now = Now.AddMinutes(11);
            engine.Tick();
            await engine.TaskFactoryWait();
            Assert.DoesNotContain(IoService.LoadPeriods(), x => x.Id == periodId);

            // Input is seen again: this tick and the stop store one chunk covering all 11 minutes,
            // 660 seconds.
            probe.Idle = TimeSpan.Zero;
            engine.Tick();
            engine.Stop();
            await engine.TaskFactoryWait();

            var chunk = Assert.Single(IoService.LoadPeriods(), x => x.Id == periodId);
            IoService.DeletePeriod(chunk);
            File.Delete(Path.Combine(IoService.GetApplicationPath(), "Backups", chunk.ChunkId + ".json"));
            Assert.Equal(660, chunk.Duration);
        }

        [Fact]
        public async Task A_screenshot_the_tick_takes_is_stored_and_listed_on_the_next_chunk()
        {
            // 60 per hour with the seeded sampler, and the test expects the ticks at Now and Now
            // plus 5 minutes to take one screenshot.
            var settings = new SettingsInfoModel { DownTime = 10, ScreenshotCount = 60 };
            var window = new FakeWindow();
            var engine = NewEngine(settings, window, new FakeProbe { Jpeg = new byte[] { 1, 2, 3 } });

            engine.Start(Guid.NewGuid(), Guid.NewGuid());
            var periodId = engine.CurrentPeriodId.Value;
            engine.Tick();
            _now = Now.AddMinutes(5);
            engine.Tick();
            engine.Save(onStopSave: true);
            engine.Stop();
            await engine.TaskFactoryWait();

            var chunk = IoService.LoadPeriods().Single(x => x.Id == periodId);
            IoService.DeletePeriod(chunk);
            File.Delete(Path.Combine(IoService.GetApplicationPath(), "Backups", chunk.ChunkId + ".json"));
            var path = Assert.Single(chunk.Screenshots);
            Assert.Equal(new[] { path }, window.Screenshots);
            // The probe's bytes are written to disk unchanged.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            File.Delete(path);
            // The capture also leaves a last-screenshot file, which is removed here.
            File.Delete(IoService.GetLastScreenshotFileName());
        }

        private DateTime _now = Now;

        private RallezaBackGround NewEngine(SettingsInfoModel settings, FakeWindow window, FakeProbe probe)
        {
            // No web service is given; the seeded Random fixes the screenshot schedule.
            return new RallezaBackGround(settings, () => _now, () => null, "win_test", window, false)
            {
                Sampler = new TrackingSampler(probe, new Random(3)),
            };
        }

        private static ProcessInfoForSmartBlur Window(string name, int z, int x, int y, int w, int h, string url = null)
        {
            // Turns x, y, width and height into the edge form that WindowRect holds.
            var rect = new WindowRect { Left = x, Top = y, Right = x + w, Bottom = y + h };
            // The browser type comes from the process name through ProcessRules.
            return new ProcessInfoForSmartBlur(IntPtr.Zero, name, null, rect, z, false, ProcessRules.GetBrowserType(name), url);
        }
        private class FakeProbe : ISystemProbe
        {
            public TimeSpan Idle;
            public byte[] Jpeg;

            public TimeSpan GetIdleTime() => Idle;
            /// <summary>
            /// No foreground window or URL, and no meeting, VPN or removable drive, so only idle
            /// time and capture vary.
            /// </summary>
            public Tuple<IntPtr, string, string> GetForegroundWindow() => null;
            public string GetBrowserUrl(IntPtr hWnd, BrowserType browser) => null;
            public bool IsMeetingRunning() => false;
            public bool IsVpnEnabled() => false;
            public List<string> GetRemovableDrives() => new List<string>();
            public byte[] CaptureScreens(SettingsInfoModel settings) => Jpeg;
        }

        private class FakeWindow : IRallezaBackGroundWindow, ISamplingWindow
        {
            /// <summary>
            /// Counts the idle dialogs shown; AutoPauses and Screenshots keep each call's
            /// arguments.
            /// </summary>
            public int Downtimes;
            public readonly List<(DateTime, bool)> AutoPauses = new List<(DateTime, bool)>();
            public readonly List<string> Screenshots = new List<string>();

            public ConnectionStatus ConnectionStatus { get; set; }
            public void SetIsRun(bool isRun) { }
            public void PeriodClosed(Guid projectId, Guid noteInternalId, double seconds) { }
            public void RestartWindowClock() { }
            public void SettingsUpdated(SettingsInfoModel settings) { }
            public void ConnectionNotify(ConnectionStatus status) { }
            public void Synced(DateTime utcNow) { }
            public void SetServerDate(DateTime serverUtcNow) { }
            public void ShowDowntime() => Downtimes++;
            public void AutoPause(DateTime downtimeStart, bool needRemoval) => AutoPauses.Add((downtimeStart, needRemoval));
            public void ScreenshotTaken(string path, DateTime utc, SettingsInfoModel settings) => Screenshots.Add(path);
            public void MeetingChanged(bool started) { }
            public void CheckWeeklyLimit(SettingsInfoModel settings) { }
        }
    }
}
