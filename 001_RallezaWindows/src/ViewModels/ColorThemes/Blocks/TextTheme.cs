/*
 * Wraps the single font brush for plain text; its setter is protected.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class TextTheme {
    public TextTheme(
      SolidColorBrush fontColor
    ) {
      FontColor = fontColor;
    }

    public SolidColorBrush FontColor { get; protected set; }
  }
}
