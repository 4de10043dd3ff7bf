using System;
using Ralleza.Windows.Models;

namespace Ralleza.Windows.Core.Tracking
{
    /// <summary>
    /// What the sampling needs from the window. The real one is the engine's MainWindowLink
    /// (RallezaBackGround.Window.cs); tests pass their own. Called under the engine's lock, so the
    /// real one only posts to the UI thread and never waits for it.
    /// </summary>
    internal interface ISamplingWindow
    {
        /// <summary>
        /// Opens the idle dialog (MainWindow.DownTimeModalWindow), flashes the main window and
        /// logs the idle-activate event.
        /// </summary>
        void ShowDowntime();

        /// <summary>
        /// AutoPause: tracking stops at downtimeStart without asking, as the dialog's Pause does.
        /// </summary>
        void AutoPause(DateTime downtimeStart, bool needRemoval);

        /// <summary>
        /// The balloon and sound as the settings say, the last screenshot in the window and its date
        /// in the saved settings.
        /// </summary>
        void ScreenshotTaken(string path, DateTime utc, SettingsInfoModel settings);

        /// <summary>
        /// The Meeting_Started or Meeting_Stopped balloon.
        /// </summary>
        void MeetingChanged(bool started);

        /// <summary>
        /// Stops tracking with the WeeklyLimitMainWindow balloon once the week's total (the window's
        /// weekly seconds and the running period) reaches the limit.
        /// </summary>
        void CheckWeeklyLimit(SettingsInfoModel settings);
    }
}
