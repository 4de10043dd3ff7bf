/*
 * Holds two brushes for a popup, one for its background and one for its title background; the
 * setters are protected.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class PopupTheme {
    public PopupTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush titleBackgroundColor
    ) {
      BackgroundColor = backgroundColor;
      TitleBackgroundColor = titleBackgroundColor;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
    public SolidColorBrush TitleBackgroundColor { get; protected set; }
  }
}
