/*
 * Wraps the one background brush for a scrollbar; its setter is protected.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class ScrollbarTheme {
    public ScrollbarTheme(
      SolidColorBrush backgroundColor
    ) {
      BackgroundColor = backgroundColor;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
  }
}
