using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Serilog;

using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Resourses.locales;
using System.Configuration;

namespace Ralleza.Windows
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            
            // A missing NamePrefix setting formats as empty text, giving "Garroza ver. " followed
            // by the version.
            label3.Content = string.Format("Garroza{0} ver. {1}", ConfigurationManager.AppSettings["NamePrefix"], DeploymentService.GetPublishedVersion());
            // The year comes from the local clock at the moment the window opens.
            label4.Content = string.Format(Locale.About_Copyright, DateTime.Now.Year.ToString(), DeploymentService.GetPublishedVersion());
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
