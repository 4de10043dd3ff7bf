using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Ralleza.Windows
{
    /// <summary>
    /// Interaction logic for NoteDetailsView.xaml
    /// </summary>
    public partial class NoteDetailsView
    {

        /// <summary>
        ///     task description blog uri
        /// </summary>
        private static readonly Uri _taskDetailsBlogUri = new Uri("https://help.timetracker.example/en/article/how-to-use-task-descriptions");


        public NoteDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     navigation handler
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Handled is set only after the browser starts; on failure the event stays
                // unhandled.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception exc)
            {
                Serilog.Log.Error(exc, "Unhandled exception");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the hyperlink, this opens the fixed guide on task descriptions rather
                // than the URI from the markup.
                Process.Start(new ProcessStartInfo(_taskDetailsBlogUri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception exc)
            {
                Serilog.Log.Error(exc, "Unhandled exception");
            }
        }
    }
}
