/*
 * Holds four Color values, numbered P1 to P4, for a logo's background gradient, plus one brush for
 * its secondary color.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class TitleBarLogoTheme
    {
        public Color LogoBackgroundGradientP1 { get; set; }
        public Color LogoBackgroundGradientP2 { get; set; }
        public Color LogoBackgroundGradientP3 { get; set; }
        public Color LogoBackgroundGradientP4 { get; set; }
        public SolidColorBrush LogoSecondaryColor { get; set; }
    }
}
