using System;
using System.Linq;
using System.Windows;
using Ralleza.Data.Events;
using Ralleza.Data.Events.Desktop;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Core.Tracking;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;
using Serilog;

namespace Ralleza.Windows.Core
{
    /// <summary>
    /// The engine's ties to App and MainWindow. Kept in this file so that the rest of the engine
    /// names neither and runs without WPF.
    /// </summary>
    public partial class RallezaBackGround
    {
        /// <summary>
        /// Created by MainWindow.Initialize; tracking starts only through Start.
        /// </summary>
        public RallezaBackGround(SettingsInfoModel settings)
            : this(settings, () => App.Clock.UtcNow, () => App.WebService, App.SessionId, new MainWindowLink())
        {
        }

        /// <summary>
        /// ViewModel reads go through the dispatcher (the getter reads DataContext). The period
        /// calls run synchronously, so IsRun is set before Start or Stop returns; the connection
        /// calls come from the upload and are posted, so an upload never waits for the UI thread.
        /// </summary>
        private sealed class MainWindowLink : IRallezaBackGroundWindow, ISamplingWindow
        {
            public ConnectionStatus ConnectionStatus
            {
                get => App.ConnectionStatus;
                set => App.ConnectionStatus = value;
            }

            public void SetIsRun(bool isRun)
            {
                RallezaAppDispatcher.Invoke(() =>
                {
                    var viewModel = MainWindow.SelfRef?.ViewModel;
                    if (viewModel != null)
                    {
                        viewModel.IsRun = isRun;
                    }
                });
            }

            public void PeriodClosed(Guid projectId, Guid noteInternalId, double seconds)
            {
                RallezaAppDispatcher.Invoke(() =>
                {
                    var viewModel = MainWindow.SelfRef?.ViewModel;
                    if (viewModel == null)
                    {
                        return;
                    }

                    viewModel.TimeSecondsWithOutCurrentPeriod += seconds;
                    viewModel.WeeklyTimeSecondsWithOutCurrentPeriod += seconds;
                    var project = viewModel.Projects?.FirstOrDefault(x => x.Id == projectId);
                    if (project == null)
                    {
                        return;
                    }

                    project.DurationWithOutCurrentPeriod += seconds;
                    var note = project.Notes?.FirstOrDefault(x => x.InternalId == noteInternalId);
                    if (note != null)
                    {
                        note.DurationWithOutCurrentPeriod += seconds;
                    }
                });
            }

            public void RestartWindowClock()
            {
                MainWindow.SelfRef?.WindowClock.Restart();
            }

            public void SettingsUpdated(SettingsInfoModel settings)
            {
                MainWindow.SelfRef?.DownTimeModalWindow?.UpdateSettings(settings);
            }

            public void ConnectionNotify(ConnectionStatus status)
            {
                var window = MainWindow.SelfRef;
                window?.ConnectionNotify(status);
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        var viewModel = window?.ViewModel;
                        if (viewModel != null)
                        {
                            viewModel.Online = status == ConnectionStatus.Online ? Locale.Main_Online : Locale.Main_Offline;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Failed to show the connection status");
                    }
                }));
            }

            public void Synced(DateTime utcNow)
            {
                App.LastSync = utcNow;
            }

            public void SetServerDate(DateTime serverUtcNow)
            {
                App.Clock = new CustomClock(serverUtcNow, TimeZoneInfo.Local, false);
            }

            public void ShowDowntime()
            {
                Post(() =>
                {
                    var window = MainWindow.SelfRef;
                    if (window == null || (window.DownTimeModalWindow != null && window.DownTimeModalWindow.IsLoaded))
                    {
                        return;
                    }

                    window.DownTimeModalWindow = new DownTime();
                    window.DownTimeModalWindow.Show();
                    RallezaHelper.FlashWindow(window);
                    EventService.Instance.SaveEvent(RallezaEventTypes.IdleTimeActivated, new IdleTimeActivated());
                });
            }

            /// <summary>
            /// The idle dialog's Pause without the dialog; the window is left as the Stop button
            /// leaves it.
            /// </summary>
            public void AutoPause(DateTime downtimeStart, bool needRemoval)
            {
                Post(() =>
                {
                    var window = MainWindow.SelfRef;
                    var background = window?.BackGround;
                    if (background == null)
                    {
                        return;
                    }

                    background.Save(downtimeStart, needRemoval, upload: true);
                    window.BtnStop_Click(null, EventArgs.Empty);
                    background.LastActiveTime = App.Clock.UtcNow;
                    background.DateDowntime = null;
                    background.IsLocalTimeDiffDowntime = false;
                });
            }

            public void ScreenshotTaken(string path, DateTime utc, SettingsInfoModel settings)
            {
                Post(() =>
                {
                    var window = MainWindow.SelfRef;
                    if (settings.ScreenshotNotify)
                    {
                        window?.PrintScreenNotify();
                    }

                    if (settings.PlaySound)
                    {
                        RallezaHelper.PlaySound();
                    }

                    window?.ViewModel?.SetLastScreenshot(ScreenshotSchedule.PerHour(settings), IoService.GetLastScreenshotFileName(), utc);
                    var saved = SettingsService.Get();
                    saved.LastScreenshotDate = utc;
                    SettingsService.Save(saved);
                });
            }

            public void MeetingChanged(bool started)
            {
                Post(() => MainWindow.SelfRef?.ShowNotification("Garroza", started ? Locale.Meeting_Started : Locale.Meeting_Stopped));
            }

            /// <summary>
            /// The week's total as the window shows it: the weekly seconds without the running
            /// period plus WindowClock.
            /// </summary>
            public void CheckWeeklyLimit(SettingsInfoModel settings)
            {
                Post(() =>
                {
                    var window = MainWindow.SelfRef;
                    var background = window?.BackGround;
                    if (background == null || !background.IsStarted || background.DateDowntime != null
                        || !WeeklyLimit.IsReached(settings, window.ViewModel.WeeklyTimeSecondsWithOutCurrentPeriod, window.WindowClock.Elapsed.TotalSeconds))
                    {
                        return;
                    }

                    Log.Information("Weekly limit of {Hours} h reached, tracking stops", settings.Worklimit);
                    window.BtnStop_Click(null, EventArgs.Empty);
                    window.ShowNotification("Garroza", Locale.WeeklyLimitMainWindow);
                });
            }

            /// <summary>
            /// Runs on the UI thread later; the sampling calls come under the engine's lock and must
            /// not wait for the UI thread.
            /// </summary>
            private static void Post(Action action)
            {
                Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Sampling window update failed");
                    }
                }));
            }
        }
    }
}
