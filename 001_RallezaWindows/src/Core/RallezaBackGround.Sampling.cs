using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Core.Tracking;
using Ralleza.Windows.Models;
using Serilog;

namespace Ralleza.Windows.Core
{
    /// <summary>
    /// The sampling (activity, applications, URLs, idle time, clock jumps, screenshots, meetings,
    /// VPN, USB drives, weekly limit) in the engine's hooks, which run under _lock. The window's part
    /// goes through ISamplingWindow, which only posts to the UI thread.
    /// </summary>
    public partial class RallezaBackGround
    {
        /// <summary>
        /// Tests give it their own probe.
        /// </summary>
        internal TrackingSampler Sampler { get; set; } = new TrackingSampler(new WindowsProbe());

        partial void OnStarted(DateTime utcNow)
        {
            Sampler.Start(utcNow, LastDateDowntimeCheck);
        }

        partial void OnTick(DateTime utcNow)
        {
            try
            {
                var settings = _settings;
                var pcNow = DateTime.UtcNow;
                var pending = DateDowntime != null;
                var result = Sampler.Tick(settings, utcNow, pcNow, pending);
                var window = _window as ISamplingWindow;

                LastDateDowntimeCheck = pcNow;
                if (result.InputSeen && !pending)
                {
                    LastActiveTime = utcNow;
                }

                if (result.DowntimeStart.HasValue)
                {
                    Log.Information("Downtime from {DowntimeStart}, clock jump {IsClockJump}, auto pause {AutoPause}",
                        result.DowntimeStart, result.IsClockJump, settings.AutoPause);
                    DateDowntime = result.DowntimeStart;
                    IsLocalTimeDiffDowntime = result.IsClockJump;
                    if (settings.AutoPause && !result.IsClockJump)
                    {
                        window?.AutoPause(result.DowntimeStart.Value, IdleRules.DefaultNeedRemoval(settings));
                    }
                    else
                    {
                        window?.ShowDowntime();
                    }
                }

                if (result.TakeScreenshot)
                {
                    TakeScreenshot(settings, utcNow, window);
                }

                if (result.MeetingStarted.HasValue)
                {
                    Log.Information("Meeting started {MeetingStarted}", result.MeetingStarted);
                    window?.MeetingChanged(result.MeetingStarted.Value);
                }

                if (result.VpnEnabled.HasValue)
                {
                    VpnEnabled = result.VpnEnabled;
                }

                if (result.UsbDrives != null)
                {
                    Task.Run(() => SendUsbDrives(result.UsbDrives));
                }

                if (settings.WorklimitEnabled)
                {
                    window?.CheckWeeklyLimit(settings);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Sampling failed");
            }
        }

        partial void OnSettingsUpdated(SettingsInfoModel settings)
        {
            if (!settings.VpnTracking)
            {
                VpnEnabled = null;
            }
        }

        /// <summary>
        /// The screenshot goes to IoService's store and onto the next chunk of the period.
        /// </summary>
        private void TakeScreenshot(SettingsInfoModel settings, DateTime utcNow, ISamplingWindow window)
        {
            var jpeg = Sampler.CaptureScreens(settings);
            if (jpeg == null)
            {
                return;
            }

            var path = IoService.SaveScreenshot(jpeg, utcNow);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            AddScreenshot(path, utcNow);
            window?.ScreenshotTaken(path, utcNow, settings);
        }

        private async Task SendUsbDrives(List<string> drives)
        {
            try
            {
                var webService = _webService();
                if (webService != null && await webService.SendUsbDrives(new UsbDrivesModel { Drives = drives }).ConfigureAwait(false))
                {
                    return;
                }

                Log.Warning("USB drives not sent, they go with the next check");
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to send the USB drives");
            }

            lock (_lock)
            {
                Sampler.DrivesNotSent();
            }
        }
    }
}
