using System;
using System.Windows;

namespace Ralleza.Windows
{
    /// <summary>
    /// A small progress dialog for long server calls. The caller sets the title, hooks Cancel to
    /// its own cancellation and closes the dialog when the work ends.
    /// </summary>
    public partial class AlertWithProgress : Window
    {
        /// <summary>
        /// Moves the bar (0..100). Made on the UI thread, so reports from pool threads are
        /// marshalled back to it.
        /// </summary>
        public IProgress<int> Progress { get; }

        public AlertWithProgress()
        {
            InitializeComponent();

            Progress = new Progress<int>(value => control_ProgressBar.Value = value);
        }

        private void control_Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
