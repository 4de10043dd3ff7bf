/*
 * Backs a settings screen: the constructor loads a SettingsInfoModel into bindable properties and
 * option lists. Most property setters then run OnPropertyChanged, which rereads the stored
 * settings, copies the current values over them under several conditions, saves them and passes
 * them to MainWindow.SelfRef.BackGround.SettingsUpdate before raising PropertyChanged. Languages
 * and themes are held as display strings and mapped to stored codes or theme names on the way out.
 * SelectedTheme and AutoRunAndTrack take their own paths: one applies the theme and the other
 * stores the autorun-and-track flag, and neither runs the full save. Because setters save,
 * property assignments in the constructor write the settings store.
 */
using Ralleza.Windows.Core.Extensions;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralleza.Windows.ViewModels
{
    public class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Idle times offered when idle time is allowed. OnPropertyChanged also uses this list as
        /// the set of DownTime values it will store, so a DownTime outside it, such as 20, is never
        /// saved.
        /// </summary>
        private readonly List<int> _downTimesDefaults = new List<int>() { 1, 3, 5, 10, 15, 30 };

        private bool _screenshotNotify;

        private bool _playSound;

        private bool _autoRun;

        private bool _autoRunAndTrack;

        private bool _isAdministrator;

        private bool _minimizeToTray;

        private bool _keepIdleTimeByDefault;

        private string _language;

        private int _downTime;

        private bool _showLastScreenshot;

        private bool _forceHideLastScreenshot;

        private bool _addOpacityToMinimizedWindow;

        private int _widgetOpacity;

        private bool _canChangeAutorun;

        private string _selectedTheme;

        private bool _allowChangeNotificationSettingsInDesktop;

        /// <summary>
        /// Filled in the constructor with 20 to 100 in steps of 5, giving 17 choices, then copied
        /// into WidgetOpacityValues.
        /// </summary>
        private List<int> _widgetOpacityValues = new List<int>();

        public SettingsViewModel(SettingsInfoModel settings)
        {
            List<string> languages = new List<string>() { "Русский", "English", "Italiano", "Deutsch", "Français", "Espanol", "中文（简体）", "日本人", "한국어", "हिन्दी", "Português" };
            // SelectedTheme holds the localized display string, not the theme name. Assigning it
            // goes through OnThemeChanged, which reapplies the current theme and raises
            // PropertyChanged without saving settings.
            string currentTheme = ViewModelLocator.Instance.ApplicationViewModel.IsDarkTheme ? ApplicationViewModel.DarkThemeName : ApplicationViewModel.LightThemeName;
            string lightThemeString = Locale.Theme_Light;
            string darkThemeString = Locale.Theme_Dark;
            SelectedTheme = currentTheme.Equals(ApplicationViewModel.DarkThemeName) ? darkThemeString : lightThemeString;
            Themes = new ObservableCollection<string>(new string[] { lightThemeString, darkThemeString });
            string currentLang = string.Empty;

            // An unknown code leaves currentLang empty, and every save then writes an empty
            // language code.
            switch (settings.Language)
            {
                case "ru":
                    currentLang = "Русский";
                    break;
                case "en":
                    currentLang = "English";
                    break;
                case "it":
                    currentLang = "Italiano";
                    break;
                case "de":
                    currentLang = "Deutsch";
                    break;
                case "fr":
                    currentLang = "Français";
                    break;
                case "es":
                    currentLang = "Espanol";
                    break;
                case "zh-CN":
                    currentLang = "中文（简体）";
                    break;
                case "ja":
                    currentLang = "日本人";
                    break;
                case "ko":
                    currentLang = "한국어";
                    break;
                case "hi":
                    currentLang = "हिन्दी";
                    break;
                case "pt":
                    currentLang = "Português";
                    break;
            }

            Languages = new ObservableCollection<string>(languages);
            // The stored language and opacity are in place before the first save below.
            _language = currentLang;
            _widgetOpacity = settings.WidgetOpacityValue;

            IsDowntimeAllowed = settings.IdleTimePermition == IdleTimePermitionType.Allowed;

            // When idle time is allowed, the user picks from the default list and the stored
            // DownTime is shown. Otherwise a separate list is offered and DownTime comes from the
            // permission's ToMinutes value. Either DownTime assignment triggers the first full
            // save, which skips DownTime in the second case because IsDowntimeAllowed is false.
            if (IsDowntimeAllowed)
            {
                DownTimes = new ObservableCollection<int>(_downTimesDefaults);

                DownTime = settings.DownTime;
            }
            else
            {
                List<int> noAutoOffTimes = new List<int> { 3, 5, 10, 15, 20, 30, 40, 50, 60 };
                DownTimes = new ObservableCollection<int>(noAutoOffTimes);
                DownTime = settings.IdleTimePermition.ToMinutes();
            }

            // Each assignment from here on runs OnPropertyChanged and so saves once per line.
            // AllowChangeNotificationSettingsInDesktop is assigned after ScreenshotNotify and
            // PlaySound, so only saves from that point on copy those two values.
            ScreenshotNotify = settings.ScreenshotNotify;
            PlaySound = settings.PlaySound;
            AllowChangeNotificationSettingsInDesktop = settings.AllowChangeNotificationSettingsInDesktop;

            AutoRun = settings.AutoRun;
            // AutoRunAndTrack comes from SettingsService rather than the model. If it is true
            // while AutoRun is false, its setter turns AutoRun on, which saves.
            AutoRunAndTrack = SettingsService.GetAutoRunAndTrack();

            IsAdministrator = settings.IsAdministrator;
            Language = currentLang;
            MinimizeToTray = settings.MinimizeToTray;
            // Keeping idle time by default is forced off whenever idle time is not allowed,
            // whatever the stored value.
            KeepIdleTimeByDefault = IsDowntimeAllowed && settings.KeepIdleTimeByDefault;
            DisplayLastScreenshot = settings.ShouldDisplayLastScreenshot;
            ForceHideLastScreenshot = settings.ForceHideLastScreenshot;
            AddOpacityToMinimizedWindow = settings.AddOpacityToMinimizedWindow;

            // When the desktop app is forced to autostart, CanChangeAutorun is false and
            // OnPropertyChanged stops copying AutoRun into the saved settings.
            CanChangeAutorun = !settings.ForceDesktopAppAutostart;

            for (int i = 20; i <= 100; i += 5)
            {
                _widgetOpacityValues.Add(i);
            }

            WidgetOpacityValues = new ObservableCollection<int>(_widgetOpacityValues);
            // Assigned last, after the option list exists, so this is the constructor's final
            // save.
            WidgetOpacityValue = settings.WidgetOpacityValue;
        }

        public ObservableCollection<string> Languages { get; set; }

        public ObservableCollection<int> DownTimes { get; set; }

        public ObservableCollection<int> WidgetOpacityValues { get; set; }

        public ObservableCollection<string> Themes { get; set; }

        /// <summary>
        /// Fixed in the constructor from the idle-time permission. It chooses the DownTimes list
        /// and gates whether DownTime is saved.
        /// </summary>
        public bool IsDowntimeAllowed { get; set; }

        public bool ScreenshotNotify
        {
            get
            {
                return _screenshotNotify;
            }

            set
            {
                _screenshotNotify = value;
                OnPropertyChanged();
            }
        }

        public bool PlaySound
        {
            get
            {
                return _playSound;
            }

            set
            {
                _playSound = value;
                OnPropertyChanged();
            }
        }

        public bool AutoRun
        {
            get
            {
                return _autoRun;
            }

            set
            {
                _autoRun = value;
                OnPropertyChanged();
            }
        }

        public bool AutoRunAndTrack
        {
            get
            {
                return _autoRunAndTrack;
            }

            set
            {
                // Turning this on also turns AutoRun on through AutoRun's saving setter. Turning
                // it off leaves AutoRun as it is.
                if (value && !AutoRun)
                {
                    AutoRun = true;
                }

                _autoRunAndTrack = value;
                OnAutoRunAndTrackChanged();
            }
        }

        public bool IsAdministrator
        {
            get
            {
                return _isAdministrator;
            }

            set
            {
                _isAdministrator = value;
                OnPropertyChanged();
            }
        }

        public bool MinimizeToTray
        {
            get
            {
                return _minimizeToTray;
            }

            set
            {
                _minimizeToTray = value;
                OnPropertyChanged();
            }
        }

        public bool KeepIdleTimeByDefault
        {
            get
            {
                return _keepIdleTimeByDefault;
            }

            set
            {
                _keepIdleTimeByDefault = value;
                OnPropertyChanged();
            }
        }

        public string Language
        {
            get
            {
                return _language;
            }

            set
            {
                _language = value;
                OnPropertyChanged();
            }
        }

        public int DownTime
        {
            get
            {
                return _downTime;
            }

            set
            {
                _downTime = value;
                OnPropertyChanged();
            }
        }

        public bool DisplayLastScreenshot
        {
            get
            {
                return _showLastScreenshot;
            }

            set
            {
                _showLastScreenshot = value;
                OnPropertyChanged();
            }
        }

        public bool ForceHideLastScreenshot
        {
            get
            {
                return _forceHideLastScreenshot;
            }

            set
            {
                _forceHideLastScreenshot = value;
                OnPropertyChanged();
            }
        }

        public bool AddOpacityToMinimizedWindow
        {
            get
            {
                return _addOpacityToMinimizedWindow;
            }

            set
            {
                _addOpacityToMinimizedWindow = value;
                OnPropertyChanged();
            }
        }

        public int WidgetOpacityValue
        {
            get
            {
                return _widgetOpacity;
            }

            set
            {
                _widgetOpacity = value;
                OnPropertyChanged();
            }
        }

        public bool CanChangeAutorun
        {
            get
            {
                return _canChangeAutorun;
            }

            set
            {
                _canChangeAutorun = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Notifies through OnThemeChanged instead of OnPropertyChanged, so a theme change applies
        /// the theme but does not run the settings save.
        /// </summary>
        public string SelectedTheme
        {
            get
            {
                return _selectedTheme;
            }

            set
            {
                _selectedTheme = value;
                OnThemeChanged();
            }
        }

        public bool AllowChangeNotificationSettingsInDesktop
        {
            get
            {
                return _allowChangeNotificationSettingsInDesktop;
            }

            set
            {
                _allowChangeNotificationSettingsInDesktop = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts from a fresh SettingsService.Get() each time, so any field this method skips
        /// keeps its stored value. It overwrites only the fields below, some only under conditions,
        /// then saves, passes the model on and finally notifies bindings. For example, with
        /// AddOpacityToMinimizedWindow false, a new WidgetOpacityValue is not written, while the
        /// flag itself is.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            SettingsInfoModel settings = SettingsService.Get();

            string language = string.Empty;

            // Maps the display name back to its code, the reverse of the constructor's switch. The
            // two switches must stay in step with each other and with the Languages list.
            switch (Language)
            {
                case "Русский":
                    language = "ru";
                    break;
                case "English":
                    language = "en";
                    break;
                case "Italiano":
                    language = "it";
                    break;
                case "Deutsch":
                    language = "de";
                    break;
                case "Français":
                    language = "fr";
                    break;
                case "Espanol":
                    language = "es";
                    break;
                case "中文（简体）":
                    language = "zh-CN";
                    break;
                case "日本人":
                    language = "ja";
                    break;
                case "한국어":
                    language = "ko";
                    break;
                case "हिन्दी":
                    language = "hi";
                    break;
                case "Português":
                    language = "pt";
                    break;
            }

            settings.Language = language;

            // DownTime is stored only when idle time is allowed and the value is one of the
            // defaults. For example, 10 is saved, but a value from the other list such as 40 is
            // not.
            if (IsDowntimeAllowed && _downTimesDefaults.Contains(DownTime))
            {
                settings.DownTime = DownTime;
            }

            // With autorun locked, the stored AutoRun is left as read.
            if (CanChangeAutorun)
            {
                settings.AutoRun = AutoRun;
            }

            // AutoRunAndTrack forces the stored AutoRun on even when CanChangeAutorun is false.
            if (AutoRunAndTrack && !settings.AutoRun)
            {
                settings.AutoRun = true;
            }

            // Notification choices are copied only while the desktop app may change them;
            // otherwise the stored values stay.
            if (AllowChangeNotificationSettingsInDesktop)
            {
                settings.ScreenshotNotify = ScreenshotNotify;
                settings.PlaySound = PlaySound;
            }

            settings.IsAdministrator = IsAdministrator;
            settings.MinimizeToTray = MinimizeToTray;
            settings.KeepIdleTimeByDefault = KeepIdleTimeByDefault;
            settings.DisplayLastScreenshot = DisplayLastScreenshot;
            settings.AddOpacityToMinimizedWindow = AddOpacityToMinimizedWindow;

            // Widget opacity is only stored while opacity is enabled for the minimized window.
            if (AddOpacityToMinimizedWindow)
            {
                settings.WidgetOpacity = WidgetOpacityValue;
            }

            SettingsService.Save(settings);
            // Runs after Save, so SettingsUpdate receives the same model just written.
            MainWindow.SelfRef.BackGround.SettingsUpdate(settings);

            // Bindings are notified only after the save. If Save or SettingsUpdate throws, no
            // PropertyChanged is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares the display string with Locale.Theme_Dark, so any other string, including null,
        /// selects the light theme.
        /// </summary>
        private void OnThemeChanged()
        {
            var darkTheme = Locale.Theme_Dark;
            string theme = string.Equals(this.SelectedTheme, darkTheme) ? ApplicationViewModel.DarkThemeName : ApplicationViewModel.LightThemeName;
            ViewModelLocator.Instance.ApplicationViewModel.SetTheme(theme);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedTheme"));
        }

        /// <summary>
        /// Stores the flag through SettingsService's own setter and notifies bindings, without the
        /// full save. Any AutoRun change made by the AutoRunAndTrack setter has already gone
        /// through OnPropertyChanged.
        /// </summary>
        private void OnAutoRunAndTrackChanged()
        {
            SettingsService.SetAutoRunAndTrack(AutoRunAndTrack);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AutoRunAndTrack"));
        }
    }
}
