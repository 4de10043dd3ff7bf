using System;
using System.Collections.Generic;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// The Windows-only readings the sampling takes. Each returns a neutral value (zero, null,
    /// false, empty) when it fails.
    /// </summary>
    internal interface ISystemProbe
    {
        /// <summary>
        /// Time since the last keyboard or mouse input.
        /// </summary>
        TimeSpan GetIdleTime();

        /// <summary>
        /// The foreground window's handle, process name and title; null when there is none.
        /// </summary>
        Tuple<IntPtr, string, string> GetForegroundWindow();

        /// <summary>
        /// The address in the browser window's address bar; null when it can't be read.
        /// </summary>
        string GetBrowserUrl(IntPtr hWnd, BrowserType browser);

        /// <summary>
        /// A conferencing process holds a UDP endpoint.
        /// </summary>
        bool IsMeetingRunning();

        bool IsVpnEnabled();

        /// <summary>
        /// Names of the ready removable drives, sorted.
        /// </summary>
        List<string> GetRemovableDrives();

        /// <summary>
        /// All screens as one JPEG, blurred as the settings say; null on failure.
        /// </summary>
        byte[] CaptureScreens(SettingsInfoModel settings);
    }
}
