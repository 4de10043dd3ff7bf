/*
 * Holds a checkbox palette: brushes for the normal background, border and text, and Color values
 * for the hover, pressed and disabled looks.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class DefaultCheckboxTheme
    {
        public SolidColorBrush Background { get; set; }
        public SolidColorBrush Border { get; set; }
        public SolidColorBrush FontColor { get; set; }

        /// <summary>
        /// Only the disabled look sets background, border and text; hover and pressed set only the
        /// background.
        /// </summary>
        public Color BackgroundHover { get; set; }
        public Color BackgroundPressed { get; set; }
        public Color BackgroundDisabled { get; set; }
        public Color BorderDisabled { get; set; }
        public Color FontColorDisabled { get; set; }
    }
}
