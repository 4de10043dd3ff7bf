using System.Windows;
using Ralleza.Windows.ViewModels;

namespace Ralleza.Windows
{
    /// <summary>
    /// A two-button question. ShowDialog returns true for the yes button and false for the no
    /// button or closing the window.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox(CustomDialogViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
