/*
 * Groups the colors for a button: brushes for its resting background, border and text, plus Color
 * values for the hover and pressed looks.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class DefaultButtonTheme
    {
        public SolidColorBrush Background { get; set; }
        public SolidColorBrush Border { get; set; }
        public SolidColorBrush FontColor { get; set; }
        /// <summary>
        /// These are Color structs, not brushes, so an unset one holds default(Color) and is never
        /// null.
        /// </summary>
        public Color BackgroundHover { get; set; }
        public Color BorderHover { get; set; }
        public Color BackgroundPressed { get; set; }
        public Color BorderPressed { get; set; }
    }
}
