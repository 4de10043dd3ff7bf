/*
 * Holds a note-details popup palette. Brushes cover its background, title, labels, text,
 * description area and URL. A URL button also has a brush, and its hover and pressed looks are
 * Color values.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class NoteDetailsTheme
    {
        public SolidColorBrush PopupBackground { get; set; }
        public SolidColorBrush TitleBackground { get; set; }
        public SolidColorBrush LabelColor { get; set; }
        public SolidColorBrush TextColor { get; set; }
        public SolidColorBrush DescriptionBackground { get; set; }
        public SolidColorBrush DescriptionFontColor { get; set; }
        public SolidColorBrush UrlButtonBackground { get; set; }
        public SolidColorBrush UrlButtonFontColor { get; set; }
        /// <summary>
        /// Only the button background has hover and pressed variants; the button text has none.
        /// </summary>
        public Color UrlButtonBackgroundHover { get; set; }
        public Color UrlButtonBackgroundPressed { get; set; }
        public SolidColorBrush UrlFontColor { get; set; }
    }
}
