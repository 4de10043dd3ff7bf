/*
 * Holds a context menu palette: background, separator and text brushes, plus Color values for the
 * hover look.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class MainWindowContextMenuTheme
    {
        public SolidColorBrush BackgroundColor { get; set; }
        /// <summary>
        /// The background is stored twice, once as a brush and once as a Color here. Setting one
        /// does not update the other.
        /// </summary>
        public Color BackgroundColorC { get; set; }
        public SolidColorBrush SeparatorColor { get; set; }
        public SolidColorBrush FontColor { get; set; }
        public Color FontColorHover { get; set; }
        public Color BackgroundHover { get; set; }
        public Color BorderHover { get; set; }
    }
}
