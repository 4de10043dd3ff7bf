/*
 * Wraps the single brush for a loader, assigned in the constructor; its setter is protected.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class LoaderTheme {
    public LoaderTheme(
      SolidColorBrush color
    ) {
      Color = color;
    }

    public SolidColorBrush Color { get; protected set; }
  }
}
