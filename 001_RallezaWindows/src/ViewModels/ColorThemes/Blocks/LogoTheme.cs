/*
 * Holds the brushes for a logo: four background gradient brushes and one secondary colour, all
 * behind protected setters.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class LogoTheme {
    public LogoTheme(
      SolidColorBrush backgroundGradientP1,
      SolidColorBrush backgroundGradientP2,
      SolidColorBrush backgroundGradientP3,
      SolidColorBrush backgroundGradientP4,
      SolidColorBrush secondaryColor
    ) {
      // The gradient parts are separate SolidColorBrush values numbered P1 to P4, not a gradient
      // brush, so whatever draws the logo must combine them itself.
      BackgroundGradientP1 = backgroundGradientP1;
      BackgroundGradientP2 = backgroundGradientP2;
      BackgroundGradientP3 = backgroundGradientP3;
      BackgroundGradientP4 = backgroundGradientP4;
      SecondaryColor = secondaryColor;
    }

    public SolidColorBrush BackgroundGradientP1 { get; protected set; }
    public SolidColorBrush BackgroundGradientP2 { get; protected set; }
    public SolidColorBrush BackgroundGradientP3 { get; protected set; }
    public SolidColorBrush BackgroundGradientP4 { get; protected set; }
    public SolidColorBrush SecondaryColor { get; protected set; }
  }
}
