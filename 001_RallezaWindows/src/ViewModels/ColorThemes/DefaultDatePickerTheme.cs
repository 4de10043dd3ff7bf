/*
 * Holds a date picker's background and text brushes, plus one Color for its icon when disabled.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class DefaultDatePickerTheme
    {
        public SolidColorBrush Background { get; set; }
        public SolidColorBrush FontColor { get; set; }
        public Color DisabledIconColor { get; set; }
    }
}
