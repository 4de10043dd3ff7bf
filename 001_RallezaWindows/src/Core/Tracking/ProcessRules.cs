using System;
using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.Enums;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// What a process name tells: which browser it is and whether it is a conferencing app.
    /// </summary>
    public static class ProcessRules
    {
        private static readonly Dictionary<string, BrowserType> Browsers = new Dictionary<string, BrowserType>(StringComparer.OrdinalIgnoreCase)
        {
            { "chrome", BrowserType.Chrome },
            { "msedge", BrowserType.Edge },
            { "firefox", BrowserType.Firefox },
            { "opera", BrowserType.Opera },
            // Yandex's process is called "browser".
            { "browser", BrowserType.Yandex },
        };

        private static readonly HashSet<string> ConferencingProcesses = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "teams", "ms-teams", "zoom", "skype", "webexmta", "ciscowebexstart", "atmgr", "slack",
        };

        public static BrowserType GetBrowserType(string processName)
        {
            return processName != null && Browsers.TryGetValue(processName, out var browser) ? browser : BrowserType.Unknown;
        }

        /// <summary>
        /// True when one of the processes (e.g. the owners of the UDP endpoints) is a conferencing app.
        /// </summary>
        public static bool IsMeeting(IEnumerable<string> processNames)
        {
            return processNames.Any(x => x != null && ConferencingProcesses.Contains(x));
        }
    }
}
