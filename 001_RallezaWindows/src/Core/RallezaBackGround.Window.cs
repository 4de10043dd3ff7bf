using System;
using System.Linq;
using System.Windows;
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
        private sealed class MainWindowLink : IRallezaBackGroundWindow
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
        }
    }
}
