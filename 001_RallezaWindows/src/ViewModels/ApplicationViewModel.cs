using System;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.ViewModels.ColorThemes;
using Serilog;

namespace Ralleza.Windows.ViewModels
{
    /// <summary>
    /// Holds the colour theme the whole app reads (through ViewModelLocator). The two themes,
    /// "light" and "dark", are JSON files embedded in the app; any other name, the empty one
    /// included (no theme saved yet), gives the light theme.
    /// </summary>
    internal class ApplicationViewModel : BaseViewModel
    {
        public const string LightThemeName = "light";
        public const string DarkThemeName = "dark";

        private ApplicationTheme _theme;

        /// <summary>
        /// For the designer: the light theme, without reading the saved choice.
        /// </summary>
        public ApplicationViewModel() : this(LightThemeName)
        {
        }

        public ApplicationViewModel(string themeName)
        {
            IsDarkTheme = IsDark(themeName);
            _theme = LoadTheme(IsDarkTheme ? DarkThemeName : LightThemeName);
        }

        public ApplicationTheme Theme
        {
            get { return _theme; }
            private set
            {
                _theme = value;
                OnPropertyChanged(nameof(Theme));
            }
        }

        public bool IsDarkTheme { get; private set; }

        /// <summary>
        /// Switches to the theme ("light" or "dark") and keeps the choice for the next start. The
        /// theme is loaded again only when it changes; a theme that fails to load leaves the
        /// current one in place.
        /// </summary>
        public void SetTheme(string theme)
        {
            try
            {
                var isDark = IsDark(theme);
                if (isDark != IsDarkTheme)
                {
                    Theme = LoadTheme(isDark ? DarkThemeName : LightThemeName);
                    IsDarkTheme = isDark;
                    OnPropertyChanged(nameof(IsDarkTheme));
                }

                SettingsService.SaveTheme(isDark ? DarkThemeName : LightThemeName);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Set theme {theme} failed", theme);
            }
        }

        private static bool IsDark(string themeName)
        {
            return string.Equals(themeName, DarkThemeName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The embedded file's manifest name, e.g. "Ralleza.Windows.ViewModels.ColorThemes.Themes.dark.json"
        /// (Garroza.csproj gives the theme files these names).
        /// </summary>
        internal static string GetThemeResourcePath(string themeName)
        {
            return $"{typeof(ApplicationViewModel).Namespace}.ColorThemes.Themes.{themeName}.json";
        }

        private static ApplicationTheme LoadTheme(string themeName)
        {
            var factory = new ResourceBasedThemeFactory(typeof(ApplicationViewModel).Assembly, GetThemeResourcePath(themeName));
            return factory.Create();
        }
    }
}
