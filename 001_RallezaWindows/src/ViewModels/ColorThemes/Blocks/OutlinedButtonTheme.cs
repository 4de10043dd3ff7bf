/*
 * Holds nine brushes for an outlined button, grouped by state: border and font normally;
 * background, border and font on hover; border and font when disabled or pressed. Only hover has a
 * background brush, so in the other states no background comes from this theme.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class OutlinedButtonTheme {
    /// <summary>
    /// Parameters are positional and share one type; keep their order in step with the properties,
    /// since a swap compiles and only shows as wrong colours.
    /// </summary>
    public OutlinedButtonTheme(
      SolidColorBrush borderColor,
      SolidColorBrush fontColor,
      SolidColorBrush hoverBackgroundColor,
      SolidColorBrush hoverBorderColor,
      SolidColorBrush hoverFontColor,
      SolidColorBrush disabledBorderColor,
      SolidColorBrush disabledFontColor,
      SolidColorBrush pressedBorderColor,
      SolidColorBrush pressedFontColor
    ) {
      BorderColor = borderColor;
      FontColor = fontColor;
      HoverBackgroundColor = hoverBackgroundColor;
      HoverBorderColor = hoverBorderColor;
      HoverFontColor = hoverFontColor;
      DisabledBorderColor = disabledBorderColor;
      DisabledFontColor = disabledFontColor;
      PressedBorderColor = pressedBorderColor;
      PressedFontColor = pressedFontColor;
    }

    public SolidColorBrush BorderColor { get; protected set; }
    public SolidColorBrush FontColor { get; protected set; }
    public SolidColorBrush HoverBackgroundColor { get; protected set; }
    public SolidColorBrush HoverBorderColor { get; protected set; }
    public SolidColorBrush HoverFontColor { get; protected set; }
    public SolidColorBrush DisabledBorderColor { get; protected set; }
    public SolidColorBrush DisabledFontColor { get; protected set; }
    public SolidColorBrush PressedBorderColor { get; protected set; }
    public SolidColorBrush PressedFontColor { get; protected set; }
  }
}
