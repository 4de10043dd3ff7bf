/*
 * Holds a refresh-button palette: brushes for the icon and the default border and background, and
 * Color values for the hover, pressed and disabled looks, with the disabled icon as a brush. Its
 * members match MainWindowButtonsTheme, but each type needs its own values.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class MainWindowRefreshButtonTheme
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
        public SolidColorBrush IconColorDisabled { get; set; }
    }
}
