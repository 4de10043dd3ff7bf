using Ralleza.Windows.Models;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// The company's weekly work limit (WorklimitEnabled, Worklimit in hours).
    /// </summary>
    public static class WeeklyLimit
    {
        /// <summary>
        /// True once the week's total without the running period plus the running period's
        /// seconds reaches the limit.
        /// </summary>
        public static bool IsReached(SettingsInfoModel settings, double weeklySecondsWithOutCurrentPeriod, double runningSeconds)
        {
            return settings.WorklimitEnabled
                && weeklySecondsWithOutCurrentPeriod + runningSeconds >= settings.Worklimit * 3600.0;
        }
    }
}
