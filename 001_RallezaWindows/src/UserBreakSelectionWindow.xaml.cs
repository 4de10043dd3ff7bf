/*
 * Lets the user pick a break from a list and then hands over to a break window. On selection, the
 * break's settings are looked up by Id, the view is disabled and a loading image spins. A
 * background task then stops and uploads any running time tracking through the main window's
 * background worker. The continuation opens a BreakWindow at the main window's position, tells it
 * whether tracking was running, and closes both this window and the main window.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Resourses.locales;
using Ralleza.Windows.ViewModels;
using Serilog;

namespace Ralleza.Windows
{
    public partial class UserBreakSelectionWindow : Window
    {
        /// <summary>
        /// Also serves as the DataContext; its IsEnabled flag is cleared while the break is
        /// prepared and set again only on failure.
        /// </summary>
        private readonly UserBreakSelectionWindowViewModel _vm;

        public UserBreakSelectionWindow()
        {
            this.InitializeComponent();
            this._vm = new UserBreakSelectionWindowViewModel();
            this.DataContext = this._vm;
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = e.Source as ListBox;
            if (lb == null)
            {
                return;
            }

            Models.UserBreakSelectionItemViewModel selectedBreak = lb.SelectedItem as Models.UserBreakSelectionItemViewModel;
            if (selectedBreak == null)
            {
                return;
            }

            // A selection whose Id matches no configured break is ignored and leaves the window
            // unchanged.
            var breakSettings = BreaksService.GetSettings();
            var selectedUserBreak = breakSettings.FirstOrDefault(x => x.Id == selectedBreak.Id);
            if (selectedUserBreak == null)
            {
                return;
            }

            this._vm.IsEnabled = false;
            this.ImgLoading.Spin = true;

            // Runs off the UI thread; the continuation is scheduled on the current synchronization
            // context because it touches controls and windows.
            Task.Run(async () =>
            {
                var isTrackingTime = MainWindow.SelfRef.BackGround.IsStarted;
                if (isTrackingTime)
                {
                    // saves the times
                    MainWindow.SelfRef.BackGround.Save(fromBreak: true);

                    MainWindow.SelfRef.BackGround.Stop(false);

                    // The order is save, stop, wait, then upload, so the upload starts only after
                    // the stopped work has finished.
                    await MainWindow.SelfRef.BackGround.TaskFactoryWait();

                    MainWindow.SelfRef.BackGround.Upload();
                }

                return isTrackingTime;
            }).ContinueWith(t =>
            {
                // If the background work threw, the error is shown, no break window opens and a
                // break can be picked again.
                if (t.IsFaulted)
                {
                    Log.Error(t.Exception, "Failed to save the tracked time before the break");
                    this._vm.IsEnabled = true;
                    this.ImgLoading.Spin = false;
                    MessageBox.Show(Locale.SomethingWentWrong);
                    return;
                }

                var isTrackingTime = t.Result;
                var breakWindow = new BreakWindow(selectedUserBreak, isTrackingTime)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Top = MainWindow.SelfRef.Top,
                    Left = MainWindow.SelfRef.Left
                };
                breakWindow.Show();

                this.Close();

                MainWindow.SelfRef.Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
