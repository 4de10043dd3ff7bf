using System;
using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// What one sampling tick found that the engine acts on.
    /// </summary>
    internal class SampleResult
    {
        /// <summary>
        /// Input was seen in the last second.
        /// </summary>
        public bool InputSeen { get; set; }

        /// <summary>
        /// Start of a downtime that begins now (idle input or a clock jump); null: none.
        /// </summary>
        public DateTime? DowntimeStart { get; set; }

        /// <summary>
        /// The downtime comes from a jump between the PC clock and App.Clock.
        /// </summary>
        public bool IsClockJump { get; set; }

        /// <summary>
        /// true: a meeting started, false: it stopped, null: no change.
        /// </summary>
        public bool? MeetingStarted { get; set; }

        public bool TakeScreenshot { get; set; }

        /// <summary>
        /// Set when the VPN state was checked.
        /// </summary>
        public bool? VpnEnabled { get; set; }

        /// <summary>
        /// The removable drives, set when they differ from the last ones sent.
        /// </summary>
        public List<string> UsbDrives { get; set; }
    }

    /// <summary>
    /// The engine's per-second sampling while tracking: activity, application and URL seconds into
    /// InMemoryDataStore, and the idle, clock, meeting, screenshot, VPN and USB decisions. Called
    /// by one thread at a time (under the engine's lock).
    /// </summary>
    internal class TrackingSampler
    {
        /// <summary>
        /// The UDP table and the drives are read every this many ticks, the VPN state every 60.
        /// </summary>
        private const int SlowCheckTicks = 10;

        private readonly ISystemProbe _probe;
        private readonly ScreenshotSchedule _schedule;
        private DateTime _appLastCheck;
        private DateTime _pcLastCheck;
        private DateTime? _meetingSeenAt;
        private bool _inMeeting;
        private int _ticks;
        private int _screenshotsPerHour = -1;
        private List<string> _sentDrives;

        public TrackingSampler(ISystemProbe probe, Random random = null)
        {
            _probe = probe;
            _schedule = new ScreenshotSchedule(random);
        }

        /// <summary>
        /// A period starts: the clock check and the screenshot hour begin here.
        /// </summary>
        public void Start(DateTime appNow, DateTime pcNow)
        {
            _appLastCheck = appNow;
            _pcLastCheck = pcNow;
            _ticks = 0;
            _schedule.Reset();
        }

        /// <summary>
        /// One second of tracking. No downtime is looked for and no screenshot taken while one is
        /// pending (the idle dialog is open).
        /// </summary>
        public SampleResult Tick(SettingsInfoModel settings, DateTime appNow, DateTime pcNow, bool downtimePending)
        {
            var result = new SampleResult();
            var idle = _probe.GetIdleTime();
            result.InputSeen = idle < TimeSpan.FromSeconds(1);
            Sample(settings, appNow, result.InputSeen);

            if (settings.MeetingTracking && _ticks % SlowCheckTicks == 0)
            {
                var inMeeting = _probe.IsMeetingRunning();
                if (inMeeting)
                {
                    _meetingSeenAt = appNow;
                }

                if (inMeeting != _inMeeting)
                {
                    _inMeeting = inMeeting;
                    result.MeetingStarted = inMeeting;
                }
            }

            if (!downtimePending)
            {
                var threshold = IdleRules.Threshold(settings);
                if (threshold > TimeSpan.Zero && IdleRules.IsClockJump(pcNow, _pcLastCheck, appNow, _appLastCheck, threshold))
                {
                    result.IsClockJump = true;
                    result.DowntimeStart = _appLastCheck;
                }
                else
                {
                    result.DowntimeStart = IdleRules.DowntimeStart(idle, appNow, settings, settings.MeetingTracking ? _meetingSeenAt : null);
                }
            }

            _appLastCheck = appNow;
            _pcLastCheck = pcNow;

            var perHour = ScreenshotSchedule.PerHour(settings);
            if (perHour != _screenshotsPerHour)
            {
                _screenshotsPerHour = perHour;
                _schedule.Reset();
            }

            result.TakeScreenshot = !downtimePending && _schedule.IsDue(appNow, perHour);

            if (settings.VpnTracking && _ticks % (SlowCheckTicks * 6) == 0)
            {
                result.VpnEnabled = _probe.IsVpnEnabled();
            }

            if (settings.UsbDriveTracking && _ticks % SlowCheckTicks == 0)
            {
                var drives = _probe.GetRemovableDrives();
                if (_sentDrives == null || !_sentDrives.SequenceEqual(drives))
                {
                    _sentDrives = drives;
                    result.UsbDrives = drives;
                }
            }

            _ticks++;
            return result;
        }

        public byte[] CaptureScreens(SettingsInfoModel settings)
        {
            return _probe.CaptureScreens(settings);
        }

        /// <summary>
        /// The drives could not be sent; the next check sends them again.
        /// </summary>
        public void DrivesNotSent()
        {
            _sentDrives = null;
        }

        /// <summary>
        /// One second of activity (a '1' or '0' under the minute), of the foreground application and
        /// of the browser's address, as far as the settings track them.
        /// </summary>
        private void Sample(SettingsInfoModel settings, DateTime appNow, bool inputSeen)
        {
            var store = InMemoryDataStore.Instance;
            if (settings.ActivityLevelTracking)
            {
                store.SaveActivity(new DateTime(appNow.Year, appNow.Month, appNow.Day, appNow.Hour, appNow.Minute, 0, appNow.Kind), inputSeen);
            }

            if (!settings.AppTracking && !settings.UrlTracking)
            {
                return;
            }

            var window = _probe.GetForegroundWindow();
            if (window == null)
            {
                return;
            }

            if (settings.AppTracking)
            {
                store.SaveApp(window.Item2, 1, appNow);
            }

            var browser = ProcessRules.GetBrowserType(window.Item2);
            if (settings.UrlTracking && browser != Enums.BrowserType.Unknown)
            {
                var url = _probe.GetBrowserUrl(window.Item1, browser);
                store.SaveUrl(new UrlInfo { FullUrl = url, Title = window.Item3, Browser = browser }, 1, appNow);
            }
        }
    }
}
