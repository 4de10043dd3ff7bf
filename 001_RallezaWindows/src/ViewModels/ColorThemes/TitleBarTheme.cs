/*
 * Holds a title bar palette: brushes for the background, icons and text, Color values for the
 * button hover, pressed and disabled looks, and a nested logo theme.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class TitleBarTheme
    {
        public SolidColorBrush Background { get; set; }
        public SolidColorBrush IconBackground { get; set; }
        public SolidColorBrush IconFontColor { get; set; }

        public Color ButtonBackgroundHover { get; set; }
        public Color ButtonBackgroundPressed { get; set; }
        public Color ButtonBackgroundDisabled { get; set; }
        public Color ButtonIconColorDisabled { get; set; }

        public SolidColorBrush TextColor { get; set; }

        /// <summary>
        /// This nested theme stays null until a TitleBarLogoTheme instance is assigned.
        /// </summary>
        public TitleBarLogoTheme LogoTheme { get; set; }
    }
}
