using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Automation;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Serilog;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// The readings of ISystemProbe on Windows: WinApiService, UI Automation for the address bar,
    /// DriveInfo, VpnChecker and ScreenCapture.
    /// </summary>
    internal class WindowsProbe : ISystemProbe
    {
        public TimeSpan GetIdleTime()
        {
            try
            {
                return WinApiService.GetIdleTime();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read the idle time");
                return TimeSpan.Zero;
            }
        }

        public Tuple<IntPtr, string, string> GetForegroundWindow()
        {
            try
            {
                var hWnd = WinApiService.GetForegroundWindow();
                if (hWnd == IntPtr.Zero)
                {
                    return null;
                }

                using (var process = Process.GetProcessById(WinApiService.GetWindowProcessId(hWnd)))
                {
                    return Tuple.Create(hWnd, process.ProcessName, WinApiService.GetWindowTitle(hWnd));
                }
            }
            catch (Exception ex)
            {
                // The window or its process may be gone by now.
                Log.Debug(ex, "Failed to read the foreground window");
                return null;
            }
        }

        /// <summary>
        /// The first edit field of the browser window is its address bar (Chrome, Edge, Opera,
        /// Yandex and Firefox all put it before the page).
        /// </summary>
        public string GetBrowserUrl(IntPtr hWnd, BrowserType browser)
        {
            try
            {
                var edit = AutomationElement.FromHandle(hWnd)?.FindFirst(TreeScope.Descendants,
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit));
                if (edit != null && edit.TryGetCurrentPattern(ValuePattern.Pattern, out var pattern))
                {
                    return ((ValuePattern)pattern).Current.Value;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Failed to read the {Browser} address", browser);
                return null;
            }
        }

        public bool IsMeetingRunning()
        {
            try
            {
                return ProcessRules.IsMeeting(WinApiService.GetUdpTable().Select(x => GetProcessName(x.Process)));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read the UDP table");
                return false;
            }
        }

        public bool IsVpnEnabled()
        {
            return VpnChecker.Instance.IsVpnEnabled(out _);
        }

        public List<string> GetRemovableDrives()
        {
            try
            {
                return DriveInfo.GetDrives()
                    .Where(x => x.DriveType == DriveType.Removable && x.IsReady)
                    .Select(x => x.Name)
                    .OrderBy(x => x)
                    .ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read the removable drives");
                return new List<string>();
            }
        }

        public byte[] CaptureScreens(SettingsInfoModel settings)
        {
            return ScreenCapture.CaptureJpeg(settings, GetBlurWindows(settings));
        }

        /// <summary>
        /// The visible windows, with the address of each browser window when domain rules exist.
        /// </summary>
        private List<ProcessInfoForSmartBlur> GetBlurWindows(SettingsInfoModel settings)
        {
            try
            {
                if (settings.AutoBlurScreenshots || (!(settings.ApplicationBlurList?.Any() ?? false) && !(settings.DomainBlurList?.Any() ?? false)))
                {
                    return new List<ProcessInfoForSmartBlur>();
                }

                var readUrls = settings.DomainBlurList?.Any() ?? false;
                return WinApiService.GetVisibleWindows().Select(w =>
                {
                    var browser = ProcessRules.GetBrowserType(w.Name);
                    var url = readUrls && browser != BrowserType.Unknown && !w.IsPopup ? GetBrowserUrl(w.Handle, browser) : null;
                    return new ProcessInfoForSmartBlur(w.Handle, w.Name, w.FileDescription, w.WinRect, w.ZIndex, w.IsPopup, browser, url);
                }).ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to read the windows to blur");
                return new List<ProcessInfoForSmartBlur>();
            }
        }

        private static string GetProcessName(Process process)
        {
            try
            {
                return process?.ProcessName;
            }
            catch (InvalidOperationException)
            {
                // The process has exited.
                return null;
            }
        }
    }
}
