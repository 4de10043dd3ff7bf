/*
 * Holds six brushes for a text box: background, font, border, placeholder font, and border under
 * hover and focus. Its members mirror OutlinedTextBoxTheme one for one, yet they share no base
 * type, so a change to one class's shape is not carried to the other.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class TextBoxTheme {
    public TextBoxTheme(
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
