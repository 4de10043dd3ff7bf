using System;
using Ralleza.Windows.Core.Extensions;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// Decisions about idle time and clock jumps. All times are UTC on the axis the caller passes
    /// (App.Clock for the tracked time, the PC clock only where named).
    /// </summary>
    public static class IdleRules
    {
        /// <summary>
        /// The user's DownTime minutes when the company allows the choice (or sets nothing),
        /// otherwise the locked permission's minutes, as the settings screen shows them.
        /// </summary>
        public static TimeSpan Threshold(SettingsInfoModel settings)
        {
            var minutes = settings.IdleTimePermition == null || settings.IdleTimePermition == IdleTimePermitionType.Allowed
                ? settings.DownTime
                : settings.IdleTimePermition.ToMinutes();

            return TimeSpan.FromMinutes(minutes);
        }

        /// <summary>
        /// Start of the idle time (now − idle) once input has been idle for the threshold, else
        /// null. With TrackMeetingIdleTime the idle time counts only from the last moment a meeting
        /// was seen, so no idle time is found during a meeting. A zero threshold finds none.
        /// </summary>
        public static DateTime? DowntimeStart(TimeSpan idle, DateTime now, SettingsInfoModel settings, DateTime? meetingSeenAt)
        {
            if (settings.TrackMeetingIdleTime && meetingSeenAt.HasValue && now - meetingSeenAt.Value < idle)
            {
                idle = now - meetingSeenAt.Value;
            }

            var threshold = Threshold(settings);
            if (threshold <= TimeSpan.Zero || idle < threshold)
            {
                return null;
            }

            return now - idle;
        }

        /// <summary>
        /// What the idle dialog removes when the user does not touch its checkbox: the time is kept
        /// only when the company allows the choice and the user keeps idle time by default. Used when
        /// AutoPause stops tracking without asking.
        /// </summary>
        public static bool DefaultNeedRemoval(SettingsInfoModel settings)
        {
            return settings.IdleTimePermition != IdleTimePermitionType.Allowed || !settings.KeepIdleTimeByDefault;
        }

        /// <summary>
        /// True when the PC clock and App.Clock moved apart by more than threshold since the last
        /// check (sleep, hibernation or a changed system time).
        /// </summary>
        public static bool IsClockJump(DateTime pcNow, DateTime pcLastCheck, DateTime appNow, DateTime appLastCheck, TimeSpan threshold)
        {
            var expectedPcNow = pcLastCheck + (appNow - appLastCheck);
            return pcNow.SubtractAbs(expectedPcNow) > threshold;
        }
    }
}
