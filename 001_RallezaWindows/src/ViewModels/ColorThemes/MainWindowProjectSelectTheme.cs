/*
 * Holds a project selector palette. Brushes cover the closed box, and Color values cover its hover
 * and pressed looks. Background and border Color pairs cover list items in each mix of selection,
 * hover and keyboard focus.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class MainWindowProjectSelectTheme
    {
        public SolidColorBrush Background { get; set; }
        public SolidColorBrush Border { get; set; }
        public SolidColorBrush FontColor { get; set; }
        public Color BackgroundHover { get; set; }
        public Color BorderHover { get; set; }

        /// <summary>
        /// The item text color is a Color, unlike the closed box's FontColor brush.
        /// </summary>
        public Color ItemFontColor { get; set; }

        public Color ItemSelectedBackground { get; set; }
        public Color ItemSelectedBorder { get; set; }

        public Color ItemSelectedNoFocusBackground { get; set; }
        public Color ItemSelectedNoFocusBorder { get; set; }

        public Color ItemSelectedHoverBackground { get; set; }
        public Color ItemSelectedHoverBorder { get; set; }

        public Color ItemHoverNoFocusBackground { get; set; }
        public Color ItemHoverNoFocusBorder { get; set; }
        public Color ItemFocusBorder { get; set; }

        public Color ItemHoverFocusBackground { get; set; }
        public Color ItemHoverFocusBorder { get; set; }

        /// <summary>
        /// PressedBackground and PressedBorder have no Item prefix, unlike the item pairs above
        /// them.
        /// </summary>
        public Color PressedBackground { get; set; }
        public Color PressedBorder { get; set; }
    }
}
