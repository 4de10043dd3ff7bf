/*
 * Holds six brushes for an outlined text box: background, font, border, placeholder font, and
 * border on hover and on focus. Its members match TextBoxTheme one for one, but the two are
 * separate classes, so one cannot be passed where the other is expected.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class OutlinedTextBoxTheme {
    public OutlinedTextBoxTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush fontColor,
      SolidColorBrush borderColor,
      SolidColorBrush placeholderFontColor,
      SolidColorBrush hoverBorderColor,
      SolidColorBrush focusBorderColor
    ) {
      BackgroundColor = backgroundColor;
      FontColor = fontColor;
      BorderColor = borderColor;
      PlaceholderFontColor = placeholderFontColor;
      HoverBorderColor = hoverBorderColor;
      FocusBorderColor = focusBorderColor;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
    public SolidColorBrush FontColor { get; protected set; }
    public SolidColorBrush BorderColor { get; protected set; }
    public SolidColorBrush PlaceholderFontColor { get; protected set; }
    public SolidColorBrush HoverBorderColor { get; protected set; }
    public SolidColorBrush FocusBorderColor { get; protected set; }
  }
}
