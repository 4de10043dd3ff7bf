/*
 * Holds a drop-down palette: brushes for the box and its text, and background and border Color
 * pairs for each mix of item selection, hover and keyboard focus.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class DefaultComboBoxTheme
    {
        public SolidColorBrush Background { get; set; }
        public SolidColorBrush FontColor { get; set; }
        public Color ItemSelectedBackground { get; set; }
        public Color ItemSelectedBorder { get; set; }

        public Color ItemSelectedNoFocusBackground { get; set; }
        public Color ItemSelectedNoFocusBorder { get; set; }

        public Color ItemSelectedHoverBackground { get; set; }
        public Color ItemSelectedHoverBorder { get; set; }

        public Color ItemHoverNoFocusBackground { get; set; }
        public Color ItemHoverNoFocusBorder { get; set; }
        /// <summary>
        /// ItemFocusBorder has no matching background value, unlike the paired members around it.
        /// </summary>
        public Color ItemFocusBorder { get; set; }

        public Color ItemHoverFocusBackground { get; set; }
        public Color ItemHoverFocusBorder { get; set; }
    }
}
