/*
 * Binds a SettingsViewModel built from the stored settings, and on close pushes the stored values
 * to the autorun setting, the server and the main window. Picking a language only shows a restart
 * notice, and clicking that notice restarts the app.
 */
using System;
using System.CodeDom;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Resourses.locales;
using Ralleza.Windows.ViewModels;
using Ralleza.Windows.ViewModels.DisplayModes;
using Squirrel;

// ReSharper disable PossibleNullReferenceException

namespace Ralleza.Windows
{
    /// <summary>
    /// Логика взаимодействия для Settings.xaml
    /// </summary>
    public partial class Settings
    {
        public Settings()
        {
            InitializeComponent();

            this.DataContext = new SettingsViewModel(SettingsService.Get());
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Reads the settings back from SettingsService rather than from the DataContext, so
            // the values applied are those stored at this point.
            var model = SettingsService.Get();
            var desktopAppSettings = new DesktopAppSettings
            {
                ScreenshotNotify = model.ScreenshotNotify,
                PlaySound = model.PlaySound,
                Language = model.Language
            };
            SettingsService.SetAutorun(model.AutoRun);
            // The server update runs on a pool thread and is not awaited, so the window closes
            // without waiting and its result is discarded.
            Task.Run(async () => { return await App.WebService.UpdateAppSettings(desktopAppSettings); });
            MainWindow.SelfRef.ViewModel.ShowLastScreenshot = model.ShouldDisplayLastScreenshot;
            // The minimized view is rebuilt only when it is the current display mode, so it picks
            // up the new last-screenshot flag.
            if (MainWindow.SelfRef.ViewModel.DisplayMode is MinimizedDisplayMode)
                MainWindow.SelfRef.SetOrUpdateMinimizedDisplayMode();

            Close();
        }

        private void label_test_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RallezaHelper.PlaySound();
        }

        private void ComboBox_language_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;

            if (comboBox == null) return;
            if (!(comboBox.SelectedItem is string)) return;
            // Display names map to two-letter codes; an unlisted name leaves the code empty, which
            // does not match the running culture's two-letter name, so the notice shows.
            var cultureName = string.Empty;
            switch (comboBox.SelectedItem as string)
            {
                case "Русский":
                    cultureName = "ru";
                    break;

                case "English":
                    cultureName = "en";
                    break;

                case "Italiano":
                    cultureName = "it";
                    break;

                case "Deutsch":
                    cultureName = "de";
                    break;

                case "Français":
                    cultureName = "fr";
                    break;

                case "Espanol":
                    cultureName = "es";
                    break;

                case "中文（简体）":
                    cultureName = "zh";
                    break;

                case "日本人":
                    cultureName = "ja";
                    break;

                case "한국어":
                    cultureName = "ko";
                    break;

                case "हिन्दी":
                    cultureName = "hi";
                    break;

                case "Português":
                    cultureName = "pt";
                    break;
            }
            // The notice appears when the selection differs from the running UI language: with a
            // ru-RU UI, choosing English gives "en", which differs from "ru" and shows it, while
            // choosing Русский hides it again.
            StackPanelNotificationreload.Visibility =
                System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName != cultureName
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }

        private void Notificationreload_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Squirrel's RestartApp starts the app again and Environment.Exit ends this
                // process; any error is shown in a message box.
                UpdateManager.RestartApp();
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
