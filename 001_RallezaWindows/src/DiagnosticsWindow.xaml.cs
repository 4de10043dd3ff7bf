using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Resourses.locales;
using Ralleza.Windows.ViewModels;
using Serilog;

namespace Ralleza.Windows
{
    /// <summary>
    /// The support request form: the user's subject and description are checked, then sent with
    /// the logs and the Windows error events.
    /// </summary>
    public partial class DiagnosticsWindow : Window
    {
        private readonly DiagnosticsWindowViewModel _vm;

        public DiagnosticsWindow()
        {
            InitializeComponent();

            _vm = new DiagnosticsWindowViewModel();
            DataContext = _vm;
        }

        /// <summary>
        /// The send runs on the thread pool with the button disabled; the window closes only after
        /// a successful send, so a failure leaves the text for another try.
        /// </summary>
        private async void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            _vm.ResetErrors();
            if (!_vm.ValidateInputs())
            {
                return;
            }

            _vm.ButtonEnabled = false;
            var subject = _vm.Subject;
            var description = _vm.Description;
            var sent = await Task.Run(() => DiagnosticsService.SendDiagnostics(subject, description));
            _vm.ButtonEnabled = true;

            if (sent)
            {
                MessageBox.Show(this, Locale.Diagnostics_Diagnostics_data_sent);
                Close();
            }
            else
            {
                MessageBox.Show(this, Locale.Diagnostics_Failed_to_send_diagnostics_data);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unhandled exception");
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
