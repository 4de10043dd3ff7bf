/*
 * Holds brushes for a time-entry form: plain, link and error label text, and the background,
 * border and text of a comment input.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class ManualTimeWindowTheme
    {
        public SolidColorBrush LabelFontColor { get; set; }
        public SolidColorBrush LinkLabelFontColor { get; set; }
        public SolidColorBrush ErrorLabelFontColor { get; set; }
        public SolidColorBrush CommentInputBackgroundColor { get; set; }
        public SolidColorBrush CommentInputBorderColor { get; set; }
        public SolidColorBrush CommentInputFontColor { get; set; }
    }
}
