/*
 * Holds only font brushes for a text button, normal and hovered; no background, border or disabled
 * brush is kept.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class TextButtonTheme {
    public TextButtonTheme(
      SolidColorBrush fontColor,
      SolidColorBrush hoverFontColor
    ) {
      FontColor = fontColor;
      HoverFontColor = hoverFontColor;
    }

    public SolidColorBrush FontColor { get; protected set; }
    public SolidColorBrush HoverFontColor { get; protected set; }
  }
}
