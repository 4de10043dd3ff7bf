/*
 * Shows the weekly time view: the constructor binds a new WeeklyTimeViewModel and starts its Load
 * on the thread pool. A failed load is logged, then a message is shown and the window closed
 * through Dispatcher.Invoke, because the catch runs off the UI thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Ralleza.Windows.ViewModels;
using Ralleza.Windows.Resourses.locales;
using Serilog;

namespace Ralleza.Windows
{
    /// <summary>
    /// Interaction logic for WeeklyTimeWindow.xaml
    /// </summary>
    public partial class WeeklyTimeWindow : Window
    {
        public WeeklyTimeWindow()
        {
            InitializeComponent();
            var vm = new WeeklyTimeViewModel();
            DataContext = vm;
            Task.Run(async () =>
            {
                try
                {
                    await vm.Load();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "unhandled exception");
                    Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(Locale.SomethingWentWrong);
                        Close();
                    });
                }
            });
            // The spinner is turned on after Load has been started, so the two overlap.
            ImgLoading.Spin = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
