using System;
using System.Linq;
using System.Windows;

using Serilog;

using Ralleza.Windows.Core;
using Ralleza.Windows.Core.Extensions;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.ViewModels;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;

namespace Ralleza.Windows
{
    /// <summary>
    /// Interaction logic for DownTime.xaml
    /// </summary>
    public partial class DownTime : Window
    {
        /// <summary>
        /// The remove-idle checkbox is hidden only when a permission is set and is not Allowed. A
        /// null permission leaves it visible.
        /// </summary>
        public DownTime()
        {
            InitializeComponent();
            var settingsInfoModel = Ralleza.Windows.Core.Services.SettingsService.Get();

            if (settingsInfoModel.IdleTimePermition != null && settingsInfoModel.IdleTimePermition != Enums.IdleTimePermitionType.Allowed) {
                CheckBoxRemove.Visibility = Visibility.Hidden;
            }

            // The box starts unchecked only when the permission is Allowed and
            // KeepIdleTimeByDefault is true. Every other combination, including a null permission,
            // starts with idle time marked for removal.
            CheckBoxRemove.IsChecked = !(settingsInfoModel.IdleTimePermition != null && settingsInfoModel.IdleTimePermition == Ralleza.Windows.Enums.IdleTimePermitionType.Allowed) || !settingsInfoModel.KeepIdleTimeByDefault;
            // The message starts at 00:00:00.
            MessageLabel.Text = string.Format(Locale.DownTime_Youve_been_idle_for, TimeSpan.Zero.ToString(@"hh\:mm\:ss"));
        }

        /// <summary>
        /// This can only hide the checkbox and never shows it again. Null settings or a null
        /// permission leave it as it is. The change goes through RallezaAppDispatcher rather than
        /// touching the control directly.
        /// </summary>
        public void UpdateSettings(SettingsInfoModel settings)
        {
            if (settings != null)
            {
                if(settings.IdleTimePermition != null)
                {
                    if(settings.IdleTimePermition != Enums.IdleTimePermitionType.Allowed)
                    {
                        RallezaAppDispatcher.Invoke(() =>
                        {
                            CheckBoxRemove.Visibility = Visibility.Hidden;
                        });
                    }
                }
            }
        }

        private void TbContinueTiming_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var settings = Ralleza.Windows.Core.Services.SettingsService.Get();

                //Поддержка идл в фоне. Если галка не активна или разрешение не разрешено - то удаляем время в любом случае 
                //+в случае, если разрешение не разрешено - то проверяем выбрал ли пользователя идл для быстрого уведомления - тогда шлем на сервер
                //,а если выбрал только для отчета - то не шлем, значит работа будет продолжена из оффлайна
                bool removal = CheckBoxRemove.IsChecked == true;
                // Null is not equal to Allowed, so a null permission forces removal even though
                // the checkbox is shown in that case.
                bool needRemoval = settings.IdleTimePermition != Ralleza.Windows.Enums.IdleTimePermitionType.Allowed || removal;
                Log.Information($"Downtime continue timing: Removal selected {removal} Permission {settings.IdleTimePermition} Downtime {MainWindow.SelfRef.BackGround.DateDowntime} UtcNow {App.Clock.UtcNow}");

                    // The period is restarted only when both the downtime start and the current
                    // period are known. Otherwise only the interval start is moved to now.
                    if (MainWindow.SelfRef.BackGround.DateDowntime != null && MainWindow.SelfRef.BackGround.CurrentPeriodId != null)
                    {
                        //Сбрасываем локальный даунтайм
                        var startDowntime = MainWindow.SelfRef.BackGround.DateDowntime;
                        // The downtime start is kept in startDowntime and passed explicitly to
                        // Save and Stop, so clearing the field here does not lose it.
                        MainWindow.SelfRef.BackGround.DateDowntime = null;

                        //Параметры для последующей отправки в discrete/create
                        MainWindow.SelfRef.BackGround.LastActiveTime = App.Clock.UtcNow; //Для отправки на сервер ЗАКРЫТИЯ периода (как КОНЕЦ интервала) идл, должно быть сразу после блока алерта, а значит время закрытия периода == время дэут

                        //Для отправки в айдл пачку, надо чтобы это время было временем старта новой группы айдлов после даутайма
                        MainWindow.SelfRef.BackGround.LastDateDowntimeCheck = DateTime.UtcNow; ;

                        // This is cleared before Save, Stop and Upload; the check further down
                        // reads the value kept here.
                        var isLocalTimeDiffDowntime = MainWindow.SelfRef.BackGround.IsLocalTimeDiffDowntime;
                        MainWindow.SelfRef.BackGround.IsLocalTimeDiffDowntime = false;

                        //Останавливаем текущий интервал и сохраняем его локально
                        MainWindow.SelfRef.BackGround.Save(startDowntime, needRemoval, upload:true);

                        //Закрываем период на сервер
                        MainWindow.SelfRef.BackGround.Stop(false, startDowntime, needRemoval);

                        //Проверяем, надо ли прислать айдл пачку и временные константы
                        MainWindow.SelfRef.BackGround.Upload();

                        //Получаем параметры для старта инервала по новой
                        var selectedProjectId = MainWindow.SelfRef.ViewModel.SelectedProject.Id;
                        // Falls back to the project's first note. If the project has none, the
                        // throw below is caught, no new period starts, and the reset and close
                        // after the catch still run.
                        var selectedNoteId = MainWindow.SelfRef.ViewModel.SelectedNote?.InternalId ?? MainWindow.SelfRef.ViewModel.SelectedProject.Notes.FirstOrDefault()?.InternalId;
                        if (selectedNoteId == null)
                            throw new NullReferenceException(nameof(selectedNoteId));

                        // The clock is refreshed before Start so the new period is stamped by the
                        // corrected clock.
                        if (isLocalTimeDiffDowntime)
                        {
                            Log.Warning($"Downtime caused by local time diff. Will update app clock");
                            RefreshClock();
                        }

                        //Стартуем новый период для текущего проекта
                        MainWindow.SelfRef.BackGround.Start(selectedProjectId, selectedNoteId.Value, false);
                    }
                    else
                    {
                        Log.Error("DateDowntime or CurrentPeriodId is null");

                        MainWindow.SelfRef.BackGround.DateIntervalStart = App.Clock.UtcNow;
                    }

            }
            catch (Exception ex)
            {
                // Failures are logged. The state reset, icon update and Close below run whether
                // or not the restart succeeded.
                Log.Fatal(ex, "unhandled exception");
            }

            //Установка текущего времени с учетом даунтайма
            // The downtime state is reset again here because the try block may have failed before
            // it got to this point.
            MainWindow.SelfRef.BackGround.LastActiveTime = App.Clock.UtcNow;

            MainWindow.SelfRef.BackGround.DateDowntime = null;
            MainWindow.SelfRef.BackGround.IsLocalTimeDiffDowntime = false;

            try
            {
                WinApiService.StopFlashingWindow(new System.Windows.Interop.WindowInteropHelper(MainWindow.SelfRef).Handle);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to stop flashing main window");
            }

            // Continuing leaves the tray in the tracking state; when no new period started, the
            // tray and the sync button are left as pausing leaves them.
            var isStarted = MainWindow.SelfRef.BackGround.IsStarted;
            MainWindow.SelfRef.SetNotifyIconImage(isStarted ? Enums.NotifyIconType.Online : Enums.NotifyIconType.Default);
            MainWindow.SelfRef.BtnRefreshProjects.IsEnabled = !isStarted;

            MainWindow.SelfRef.SetNotifyIconTrackingButtons(!isStarted);

            Close();
        }

        /// <summary>
        /// Unlike continuing, pausing saves and stops without checking DateDowntime or
        /// CurrentPeriodId, and starts no new period.
        /// </summary>
        private void TbPauseTiming_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var settings = Ralleza.Windows.Core.Services.SettingsService.Get();

                //Поддержка идл в фоне. Если галка не активна или разрешение не разрешено - то удаляем время в любом случае 
                //+в случае, если разрешение не разрешено - то проверяем выбрал ли пользователя идл для быстрого уведомления - тогда шлем на сервер
                //,а если выбрал только для отчета - то не шлем, значит работа будет продолжена из оффлайна
                bool removal = CheckBoxRemove.IsChecked == true;
                bool needRemoval = settings.IdleTimePermition != Ralleza.Windows.Enums.IdleTimePermitionType.Allowed || removal;
                Log.Information($"Downtime pause timing: Removal selected {removal} Permission {settings.IdleTimePermition} Downtime {MainWindow.SelfRef.BackGround.DateDowntime} UtcNow {App.Clock.UtcNow}");

                    // DateDowntime is passed as it is and may be null here.
                    MainWindow.SelfRef.BackGround.Save(MainWindow.SelfRef.BackGround.DateDowntime, needRemoval, upload: true);

                    MainWindow.SelfRef.BackGround.Stop(false, MainWindow.SelfRef.BackGround.DateDowntime, needRemoval);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "unhandled exception");
            }

            // This runs after Stop and before LastActiveTime is read, so LastActiveTime comes from
            // the refreshed clock.
            if (MainWindow.SelfRef.BackGround.IsLocalTimeDiffDowntime)
            {
                Log.Warning($"Downtime caused by local time diff. Will update app clock");
                RefreshClock();
            }

            //Установка текущего времени с учетом даунтайма
            MainWindow.SelfRef.BackGround.LastActiveTime = App.Clock.UtcNow;

            MainWindow.SelfRef.BackGround.DateDowntime = null;
            MainWindow.SelfRef.BackGround.IsLocalTimeDiffDowntime = false;

            //После остановки всех интерваллов и оффлайн хранения данных, отправляем все
            MainWindow.SelfRef.BackGround.Upload();

            try
            {
                WinApiService.StopFlashingWindow(new System.Windows.Interop.WindowInteropHelper(MainWindow.SelfRef).Handle);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to stop flashing main window");
            }

            MainWindow.SelfRef.SetNotifyIconImage(Enums.NotifyIconType.Default);
            MainWindow.SelfRef.BtnRefreshProjects.IsEnabled = true;
            MainWindow.SelfRef.SetNotifyIconTrackingButtons(true);

            Close();
        }

        /// <summary>
        /// This blocks the calling thread until the server answers. If the server date is null, the
        /// clock is rebuilt from local UTC with the last argument true instead of false. If the
        /// call throws, the previous clock stays in place.
        /// </summary>
        private void RefreshClock()
        {
            try
            {
                var serverDate = AsyncHelpers.RunSync(() => App.WebService.GetServerDate());

                if(serverDate == null)
                {
                    Log.Warning("ServerDate is null {now}.", DateTime.UtcNow);
                    App.Clock = new Ralleza.Windows.Core.CustomClock(DateTime.UtcNow, TimeZoneInfo.Local, true);
                }
                else
                {
                    App.Clock = new Ralleza.Windows.Core.CustomClock(serverDate.Value, TimeZoneInfo.Local, false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to refresh clock");
            }
        }
    }
}
