/*
 * Holds an icon-button palette: brushes for the icon and the default border and background, and
 * Color values for the hover, pressed and disabled looks. It has the same members as
 * MainWindowRefreshButtonTheme but is a separate type, so each needs its own values.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class MainWindowButtonsTheme
    {
        public SolidColorBrush IconColor { get; set; }
        public SolidColorBrush BorderDefault { get; set; }
        public SolidColorBrush BackgroundDefault { get; set; }
        public Color BackgroundHover { get; set; }
        public Color BorderHover { get; set; }
        public Color BackgroundPressed { get; set; }
        public Color BorderPressed { get; set; }
        public Color BackgroundDisabled { get; set; }
        public Color BorderDisabled { get; set; }
        /// <summary>
        /// The disabled icon is a brush, while the disabled background and border are Colors.
        /// </summary>
        public SolidColorBrush IconColorDisabled { get; set; }
    }
}
