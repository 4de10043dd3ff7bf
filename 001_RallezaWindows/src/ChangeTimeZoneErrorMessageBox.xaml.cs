using System.Windows;

namespace Ralleza.Windows
{
    /// <summary>
    /// Tells the user that the account's time zone could not be changed.
    /// </summary>
    public partial class ChangeTimeZoneErrorMessageBox : Window
    {
        public ChangeTimeZoneErrorMessageBox()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
