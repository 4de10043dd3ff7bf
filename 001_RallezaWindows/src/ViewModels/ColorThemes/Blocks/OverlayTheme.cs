/*
 * Holds the background and border brushes of an overlay; WindowTheme carries one as its
 * OverlayTheme property.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class OverlayTheme {
    public OverlayTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush borderColor
    ) {
      BackgroundColor = backgroundColor;
      BorderColor = borderColor;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
    public SolidColorBrush BorderColor { get; protected set; }
  }
}
