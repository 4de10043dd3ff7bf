using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Resourses.locales;
using Serilog;

namespace Ralleza.Windows
{
    /// <summary>
    /// Shows the running break against its remaining allowance. Stopping it, or running out of
    /// allowance, ends the break, queues it for upload and reopens the main window, which resumes
    /// tracking if tracking ran before the break.
    /// </summary>
    public partial class BreakWindow : Window
    {
        private readonly UserBreakApiModel _userBreak;
        private readonly bool _wasTracking;
        private readonly DateTime _startUtc;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private bool _stopped;

        public BreakWindow(UserBreakApiModel userBreak, bool wasTracking)
        {
            InitializeComponent();

            _userBreak = userBreak;
            _wasTracking = wasTracking;
            BreakName.Text = userBreak.Name;
            BreakPayable.Text = userBreak.Payable ? Locale.Break_Paid : Locale.Break_Unpaid;

            _startUtc = App.Clock.UtcNow;
            try
            {
                BreaksService.StartBreak(userBreak, _startUtc, App.SessionId, headPeriodId: null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Start break failed");
            }

            _timer.Tick += Timer_Tick;
            ShowElapsed(TimeSpan.Zero);
            _timer.Start();
        }

        /// <summary>
        /// Once the elapsed time reaches the allowance the break ends on its own and the user is
        /// told so after the main window is back.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                var elapsed = App.Clock.UtcNow - _startUtc;
                ShowElapsed(elapsed);

                if (elapsed.TotalSeconds >= _userBreak.RemainingDurationSeconds)
                {
                    Log.Information("Break time limit exceeded for {BreakId}", _userBreak.Id);
                    var mainWindow = EndBreak();
                    MessageBox.Show(mainWindow, Locale.Break_time_limit_exceeded, Locale.You_exceeded_your_break_time_limit);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "unhandled exception");
            }
        }

        private void ShowElapsed(TimeSpan elapsed)
        {
            BreakElapsed.Text = $"{TextService.GetTotalTimeLabel(elapsed)} / {TextService.GetTotalTimeLabel(TimeSpan.FromSeconds(_userBreak.RemainingDurationSeconds))}";
        }

        private void BtnStopBreak_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EndBreak();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "unhandled exception");
            }
        }

        /// <summary>
        /// Stops the break, sends the queued breaks without waiting, opens the main window and
        /// closes this one. Returns the new main window.
        /// </summary>
        private Window EndBreak()
        {
            StopBreak();

            var mainWindow = new MainWindow(forceStartTracking: _wasTracking);
            mainWindow.Show();
            Close();

            return mainWindow;
        }

        private void StopBreak()
        {
            if (_stopped)
            {
                return;
            }

            _stopped = true;
            _timer.Stop();
            try
            {
                BreaksService.StopBreak(App.Clock.UtcNow);
                var webService = App.WebService;
                Task.Run(() => BreaksService.SendBreaks(webService));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Stop break failed");
            }
        }

        /// <summary>
        /// Closing the window another way (Alt+F4) still ends the break; the app then has no window
        /// left and exits.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopBreak();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
