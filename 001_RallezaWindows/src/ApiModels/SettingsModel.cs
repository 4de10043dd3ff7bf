using System.Collections.Generic;
using Ralleza.Windows.Enums;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// The company's settings as the server sends them; the sync copies them into Settings.json.
    /// Worklimit is in hours a week, ScreenshotCount a count per hour.
    /// </summary>
    public class SettingsModel
    {
        public string UserName { get; set; }

        public string UserEmail { get; set; }

        public bool ActivityLevelTracking { get; set; }

        public bool AppTracking { get; set; }

        public bool UrlTracking { get; set; }

        public bool AutoPause { get; set; }

        public int? ScreenshotCount { get; set; }

        public bool AllowOfflineTime { get; set; }

        public bool AllowRemoveTime { get; set; }

        public IdleTimePermitionType? IdleTimePermition { get; set; }

        public bool TrackDesktopEvents { get; set; }

        public bool ForceDesktopAppAutostart { get; set; }

        public bool CanAddTasks { get; set; }

        public bool CanRemoveTasks { get; set; }

        public bool WorklimitEnabled { get; set; }

        public int Worklimit { get; set; }

        public bool ForceHideLastScreenshot { get; set; }

        public bool AllowChangeNotificationSettingsInDesktop { get; set; }

        public bool AutoBlurScreenshots { get; set; }

        public IReadOnlyCollection<ApiScreenshotBlurRule> ApplicationBlurList { get; set; }

        public IReadOnlyCollection<ApiScreenshotBlurRule> DomainBlurList { get; set; }

        public bool MobileNotificationsEnabled { get; set; }

        public bool DesktopNotificationsEnabled { get; set; }

        public bool MeetingTracking { get; set; }

        public bool TrackMeetingIdleTime { get; set; }

        public bool VpnTracking { get; set; }

        public bool UsbDriveTracking { get; set; }

        public bool ScreenshotNotify { get; set; }

        public bool ScreenshotNotifyPlaySound { get; set; }
    }
}
