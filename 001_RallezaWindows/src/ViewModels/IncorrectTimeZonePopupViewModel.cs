/*
 * Backs the popup that compares the server-side time zone with the local one. When the zone is
 * reported as incorrect, the constructor resolves both zones and starts a one-second
 * DispatcherTimer that refreshes the two time rows. ChangeTimeZoneCommand asks the web service to
 * switch to the local zone and then refreshes projects and settings. DisableTimeZoneWarningCommand
 * stores a snooze flag instead. Both paths hide the popup through MainWindow.SelfRef and stop the
 * timer once they succeed.
 */
using Ralleza.Windows.Core.Mvvm.Commands;
using Serilog;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Ralleza.Windows.ViewModels
{
    public class IncorrectTimeZonePopupViewModel : BaseViewModel
    {
        /// <summary>
        /// Both zones are assigned only when the constructor is told the zone is incorrect, and
        /// they are null otherwise.
        /// </summary>
        private readonly TimeZoneInfo _garrozaTimeZone;
        private readonly TimeZoneInfo _localTimeZone;
        private string _localTime;
        private string _garrozaTime;

        public string LocalTime 
        {
            get { return _localTime; }
            set 
            { 
                _localTime = value; 
                OnPropertyChanged("LocalTime"); 
            }
        }

        public string GarrozaTime {
            get { return _garrozaTime; }
            set 
            { 
                _garrozaTime = value; 
                OnPropertyChanged("GarrozaTime"); 
            }
        }
        
        public AsyncRelayCommand ChangeTimeZoneCommand {
            get;
        }

        public RelayCommand DisableTimeZoneWarningCommand {
            get;
        }

        readonly DispatcherTimer _updateTimeTimer = new DispatcherTimer();

        /// <summary>
        /// FindSystemTimeZoneById throws for ids unknown to the system, so construction fails on a
        /// bad id. The first tick comes after one second, so both time texts are null until then.
        /// </summary>
        public IncorrectTimeZonePopupViewModel(bool userTimeZoneIsCorrect, string garrozaTimeZoneId, string localTimeZoneId)
        {
            _updateTimeTimer.Tick += UpdateTime;
            _updateTimeTimer.Interval = TimeSpan.FromSeconds(1);
            if (!userTimeZoneIsCorrect)
            {
                _garrozaTimeZone = TimeZoneInfo.FindSystemTimeZoneById(garrozaTimeZoneId);
                _localTimeZone = TimeZoneInfo.FindSystemTimeZoneById(localTimeZoneId);
                _updateTimeTimer.Start();
            }

            ChangeTimeZoneCommand = new AsyncRelayCommand(ChangeTimeZoneAsync, null);
            DisableTimeZoneWarningCommand = new RelayCommand(DisableWarning);
        }

        /// <summary>
        /// Both rows come from one UtcNow snapshot so they show the same instant. Each row is the
        /// short-pattern time, a space and the zone's display name. Errors are logged and the timer
        /// keeps ticking.
        /// </summary>
        private void UpdateTime(object sender, EventArgs e)
        {
            try
            {
                var utcNow = DateTime.UtcNow;
                var format = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                const string rowFormat = "{0} {1}";

                LocalTime = string.Format(rowFormat, TimeZoneInfo.ConvertTimeFromUtc(utcNow, _localTimeZone).ToString(format), _localTimeZone.DisplayName);
                GarrozaTime = string.Format(rowFormat, TimeZoneInfo.ConvertTimeFromUtc(utcNow, _garrozaTimeZone).ToString(format), _garrozaTimeZone.DisplayName);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Update popup time failed");
            }
        }

        /// <summary>
        /// The popup is hidden and the spinner started before the request. A false result or an
        /// exception shows the error box, and the finally block always stops the spinner.
        /// </summary>
        private async Task ChangeTimeZoneAsync(object sender)
        {
            MainWindow.SelfRef.StartLoadingAnimation();
            MainWindow.SelfRef.HideIncorrectTimeZonePopup();

            try
            {
                Log.Information("User changes timezone from {GarrozaTzId} to {LocalTzId}", _garrozaTimeZone.Id, _localTimeZone.Id);
                // Sends the local zone's id as the new zone, with a default cancellation token.
                var result = await App.WebService.ChangeTimeZone(_localTimeZone.Id, default);
                if (!result)
                {
                    Log.Information("Change timezone failed");
                    new ChangeTimeZoneErrorMessageBox { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow.SelfRef }.Show();
                    return;
                }

                Log.Information("Change timezone succeeded. Refresh projects");
                await MainWindow.SelfRef.RefreshProjectsAndSettings(true, null, default);
                // The refresh puts a new popup model in place of this one.
                _updateTimeTimer.Stop();
            } catch (Exception ex)
            {
                Log.Error(ex, "Change time zone failed");
                new ChangeTimeZoneErrorMessageBox { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow.SelfRef }.Show();
            }
            finally
            {
                MainWindow.SelfRef.StopLoadingAnimation();
            }
        }

        /// <summary>
        /// The snooze flag is saved through the settings service so the warning stays off. Setting
        /// UserTimeZoneIsCorrect on the main view model updates the current session. Any exception
        /// is logged and swallowed, which can leave later steps undone.
        /// </summary>
        private void DisableWarning()
        {
            try
            {
                Log.Warning("User disabled timezone warning {GarrozaTzId} {LocalTzId}", _garrozaTimeZone.Id, _localTimeZone.Id);
                MainWindow.SelfRef.HideIncorrectTimeZonePopup();
                var settings = Core.Services.SettingsService.Get();
                settings.SnoozeIncorrectTimeZoneWarning = true;
                Core.Services.SettingsService.Save(settings);
                // The timer is stopped here and after a successful change; closing the popup
                // another way leaves it ticking for the next open.
                _updateTimeTimer.Stop();
                MainWindow.SelfRef.ViewModel.UserTimeZoneIsCorrect = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "unhandled exception");
            }
        }
    }
}
