/*
 * Carries a user's settings as plain settable properties: identity, tracking switches, screenshot,
 * idle and notification options, storage access data, blur rules, and remembered selections and
 * dates. Almost all properties hold values without logic. The two computed ones turn optional
 * values into definite ones, treating a missing display flag as true and a missing widget opacity
 * as 80. A few defaults are set at construction: three permission flags start as true and both
 * blur lists start as empty lists.
 */
using System;
using System.Collections.Generic;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Enums;

namespace Ralleza.Windows.Models
{
    public class SettingsInfoModel
    {
        public string UserName { get; set; }

        public string UserEmail { get; set; }

        public int? ScreenshotCount { get; set; }

        public bool ActivityLevelTracking { get; set; }

        public bool AppTracking { get; set; }
        public bool UrlTracking { get; set; }

        public bool AutoPause { get; set; }

        public bool AllowOfflineTime { get; set; }

        public bool AllowRemoveTime { get; set; }
        public IdleTimePermitionType? IdleTimePermition { get; set; }

        public bool ScreenshotNotify { get; set; }

        public bool PlaySound { get; set; }

        public bool AutoRun { get; set; }

        /// <summary>
        /// The Obsolete attribute sends callers to SettingsService.GetAutoRunAndTrack() instead of
        /// reading this flag.
        /// </summary>
        [Obsolete("Use SettingsService.GetAutoRunAndTrack()")]
        public bool AutoRunAndTrack { get; set; }
        public string Language { get; set; }
        public string AutoRunKey { get; set; }

        [Obsolete]
        public string SasUri { get; set; }

        [Obsolete]
        public DateTime? SasUriExparedDate { get; set; }

        [Obsolete]
        public string StorageInfo { get; set; }

        /// <summary>
        /// These V2 storage fields parallel the obsolete SasUri, SasUriExparedDate and StorageInfo
        /// above, and they are not marked obsolete.
        /// </summary>
        public string SasUriV2 { get; set; }

        public DateTime? SasUriV2ExparedDate { get; set; }

        public string StorageInfoV2 { get; set; }

        public string UserId { get; set; }

        public long CompanyId { get; set; }

        public int DownTime { get; set; }

        public bool IsAdministrator { get; set; }

        public Guid? LastSelectedProjectId { get; set; }

        public Guid? LastSelectedNoteId { get; set; }

        public DateTime? LastScreenshotDate { get; set; }

        public DateTime? ActualProjectDate { get; set; }
        public DateTime? ActualSettingsDate { get; set; }

        public DateTime? LastFreeSpaceCheckDate { get; set; }

        public bool? AppSettingsUploaded { get; set; }

        public bool MinimizeDialogShown { get; set; }

        public bool MinimizeToTray { get; set; }

        public bool KeepIdleTimeByDefault { get; set; }

        /// <summary>
        /// Both task permissions default to true, so a model that never receives them allows adding
        /// and removing tasks.
        /// </summary>
        public bool CanAddTasks { get; set; } = true;

        public bool CanRemoveTasks { get; set; } = true;

        public bool? DisplayLastScreenshot { get; set; }

        public bool ShouldDisplayLastScreenshot
        {
            get
            {
                // Only an explicit false hides the screenshot: null gives true, true gives true,
                // and false gives false. ForceHideLastScreenshot is not consulted here.
                if (DisplayLastScreenshot.HasValue)
                {
                    return DisplayLastScreenshot == true;
                }
                else return true;
            }
        }

        /// <summary>
        /// Defaults to true, so notification settings remain editable in the desktop app unless
        /// this is set to false.
        /// </summary>
        public bool AllowChangeNotificationSettingsInDesktop { get; set; } = true;

        public int? WidgetOpacity { get; set; }

        public bool AddOpacityToMinimizedWindow { get; set; }

        /// <summary>
        /// Falls back to 80 when WidgetOpacity is null; a stored value is returned unchanged
        /// without any range check.
        /// </summary>
        public int WidgetOpacityValue => WidgetOpacity ?? 80;

        public bool TrackDesktopEvents { get; set; }

        public bool ForceDesktopAppAutostart { get; set; }

        public bool WorklimitEnabled { get; set; }
        public int Worklimit { get; set; }
        /// <summary>
        /// Both blur lists start empty, so a fresh model has no blur rules instead of null
        /// collections.
        /// </summary>
        public IReadOnlyCollection<ApiScreenshotBlurRule> ApplicationBlurList { get; set; } = new List<ApiScreenshotBlurRule>();
        public IReadOnlyCollection<ApiScreenshotBlurRule> DomainBlurList { get; set; } = new List<ApiScreenshotBlurRule>();
        public bool SnoozeIncorrectTimeZoneWarning { get; set; }
        public bool ForceHideLastScreenshot { get; set; }
        public bool AutoBlurScreenshots { get; set; }

        public bool DesktopNotificationsEnabled { get; set; }
        public bool MobileNotificationsEnabled { get; set; }

        public bool MeetingTracking { get; set; }
        public bool TrackMeetingIdleTime { get; set; }

        public bool VpnTracking { get; set; }

        public bool UsbDriveTracking { get; set; }
    }
}
