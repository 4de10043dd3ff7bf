using System.Windows;
using Ralleza.Windows.ViewModels;

namespace Ralleza.Windows
{
    /// <summary>
    /// Read-only list of the company's settings as they were saved at the last sync.
    /// </summary>
    public partial class CompanySettings : Window
    {
        public CompanySettings()
        {
            InitializeComponent();

            DataContext = new CompanySettingsViewModel();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
