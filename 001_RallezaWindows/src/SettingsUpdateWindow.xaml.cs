/*
 * Shows the changes last recorded by the shared SettingsComparer instance through a
 * SettingsUpdateWindowViewModel, with closing as the only action.
 */
using Ralleza.Windows.Core.Services;
using System.Windows;
using System.Windows.Controls.Primitives;
using Ralleza.Windows.ViewModels;

namespace Ralleza.Windows
{
    /// <summary>
    /// Interaction logic for SettingsUpdateWindow.xaml
    /// </summary>
    public partial class SettingsUpdateWindow : Window
    {
        public SettingsUpdateWindow()
        {
            InitializeComponent();

            DataContext = new SettingsUpdateWindowViewModel(SettingsComparer.Instance.LastChanges);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ListBox_Scroll(object sender, ScrollEventArgs e)
        {

        }
    }
}
