using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Core.Tracking;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Xunit;

namespace Garroza.Tests
{
    public class SamplingTests
    {
        private static readonly DateTime Now = new DateTime(2024, 3, 4, 10, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void Idle_threshold_is_the_users_minutes_unless_the_company_locks_it()
        {
            var allowed = new SettingsInfoModel { DownTime = 5, IdleTimePermition = IdleTimePermitionType.Allowed };
            var unset = new SettingsInfoModel { DownTime = 5 };
            var locked = new SettingsInfoModel { DownTime = 5, IdleTimePermition = IdleTimePermitionType.After20minutes };

            Assert.Equal(TimeSpan.FromMinutes(5), IdleRules.Threshold(allowed));
            Assert.Equal(TimeSpan.FromMinutes(5), IdleRules.Threshold(unset));
            Assert.Equal(TimeSpan.FromMinutes(20), IdleRules.Threshold(locked));
        }

        [Fact]
        public void Idle_time_starts_a_downtime_once_it_reaches_the_threshold_but_not_in_a_meeting()
        {
            var settings = new SettingsInfoModel { DownTime = 10, IdleTimePermition = IdleTimePermitionType.Allowed };

            Assert.Null(IdleRules.DowntimeStart(TimeSpan.FromMinutes(9.9), Now, settings, null));
            Assert.Equal(Now.AddMinutes(-12), IdleRules.DowntimeStart(TimeSpan.FromMinutes(12), Now, settings, null));

            // A meeting seen 2 minutes ago: its idle time only counts with TrackMeetingIdleTime off.
            Assert.NotNull(IdleRules.DowntimeStart(TimeSpan.FromMinutes(12), Now, settings, Now.AddMinutes(-2)));
            settings.TrackMeetingIdleTime = true;
            Assert.Null(IdleRules.DowntimeStart(TimeSpan.FromMinutes(12), Now, settings, Now.AddMinutes(-2)));
            Assert.Equal(Now.AddMinutes(-11), IdleRules.DowntimeStart(TimeSpan.FromMinutes(30), Now, settings, Now.AddMinutes(-11)));
        }

        [Fact]
        public void Idle_time_is_removed_by_default_unless_the_user_may_and_chose_to_keep_it()
        {
            Assert.True(IdleRules.DefaultNeedRemoval(new SettingsInfoModel { IdleTimePermition = IdleTimePermitionType.Allowed }));
            Assert.True(IdleRules.DefaultNeedRemoval(new SettingsInfoModel { KeepIdleTimeByDefault = true }));
            Assert.False(IdleRules.DefaultNeedRemoval(new SettingsInfoModel { IdleTimePermition = IdleTimePermitionType.Allowed, KeepIdleTimeByDefault = true }));
        }

        [Fact]
        public void Clock_jump_is_a_gap_between_the_pc_clock_and_the_app_clock()
        {
            var pc = new DateTime(2024, 3, 4, 12, 0, 0, DateTimeKind.Utc);
            var threshold = TimeSpan.FromMinutes(10);

            Assert.False(IdleRules.IsClockJump(pc.AddSeconds(1), pc, Now.AddSeconds(1), Now, threshold));
            // The PC slept for an hour while the app clock stood still, or the clock was set back.
            Assert.True(IdleRules.IsClockJump(pc.AddHours(1), pc, Now.AddSeconds(1), Now, threshold));
            Assert.True(IdleRules.IsClockJump(pc.AddHours(-1), pc, Now.AddSeconds(1), Now, threshold));
        }

        [Fact]
        public void Screenshot_schedule_gives_the_count_in_every_hour()
        {
            Assert.Equal(3, ScreenshotSchedule.PerHour(new SettingsInfoModel()));
            Assert.Equal(0, ScreenshotSchedule.PerHour(new SettingsInfoModel { ScreenshotCount = 0 }));

            var schedule = new ScreenshotSchedule(new Random(7));
            var due = Enumerable.Range(0, 2 * 3600).Select(s => Now.AddSeconds(s)).Where(t => schedule.IsDue(t, 4)).ToList();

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
            Assert.Equal(new[] { new Rectangle(0, 0, 50, 100) },
                BlurRules.ToScreenImage(rects, new Rectangle(250, 0, 100, 100), 1, 1));

            // Fully covered by a window on top: nothing left to blur.
            windows[0] = Window("notepad", 0, 0, 0, 100, 100);
            Assert.Equal(new[] { new Rectangle(200, 0, 100, 100) }, BlurRules.GetBlurRectangles(windows, settings));
        }

        [Fact]
        public void Weekly_limit_is_reached_by_the_weeks_total_with_the_running_period()
        {
            var settings = new SettingsInfoModel { WorklimitEnabled = true, Worklimit = 40 };

            Assert.False(WeeklyLimit.IsReached(settings, 39 * 3600, 3599));
            Assert.True(WeeklyLimit.IsReached(settings, 39 * 3600, 3600));
            settings.WorklimitEnabled = false;
            Assert.False(WeeklyLimit.IsReached(settings, 50 * 3600, 0));
        }

        private static ProcessInfoForSmartBlur Window(string name, int z, int x, int y, int w, int h, string url = null)
        {
            var rect = new WindowRect { Left = x, Top = y, Right = x + w, Bottom = y + h };
            return new ProcessInfoForSmartBlur(IntPtr.Zero, name, null, rect, z, false, ProcessRules.GetBrowserType(name), url);
        }
    }
}
