/*
 * Builds the error dialog's wording from how long the app has been running, and its OK button ends
 * the process with exit code 1.
 */
using System;
using System.Windows;

using Serilog;

using Ralleza.Windows.Resourses.locales;

namespace Ralleza.Windows
{
    /// <summary>
    /// Логика взаимодействия для Error.xaml
    /// </summary>
    public partial class Error
    {
        private bool willRestart = false;
        public Error()
        {
            InitializeComponent();

            // For example, 90 seconds after App.AppStart gives true and the restart wording, while
            // 30 seconds gives the close and run-again wording.
            willRestart = (DateTime.UtcNow - App.AppStart).TotalSeconds > 60;

            label3.Text = string.Format(Locale.Error_Sorry_something_went_wrong, willRestart
                    ? Locale.Error_restart
                    : Locale.Error_close, willRestart
                    ? Locale.Error_wait_a_few_seconds
                    : Locale.Error_run_Garroza_again);
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(1);
        }
    }
}
