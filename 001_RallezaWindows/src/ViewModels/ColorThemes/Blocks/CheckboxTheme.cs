/*
 * Holds the eight brushes for a checkbox: background, border and font in the normal state,
 * background on hover and when pressed, and background, border and font when disabled. Properties
 * have public setters, so a brush can be replaced after construction; the constructor stores each
 * argument as given, nulls included.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class CheckboxTheme {
    /// <summary>
    /// Arguments map to properties in declaration order; all share one type, so the compiler cannot
    /// catch a swapped pair.
    /// </summary>
    public CheckboxTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush borderColor,
      SolidColorBrush fontColor,
      SolidColorBrush hoverBackgroundColor,
      SolidColorBrush pressedBackgroundColor,
      SolidColorBrush disabledBackgroundColor,
      SolidColorBrush disabledBorderColor,
      SolidColorBrush disabledFontColor
    ) {
      BackgroundColor = backgroundColor;
      BorderColor = borderColor;
      FontColor = fontColor;
      HoverBackgroundColor = hoverBackgroundColor;
      PressedBackgroundColor = pressedBackgroundColor;
      DisabledBackgroundColor = disabledBackgroundColor;
      DisabledBorderColor = disabledBorderColor;
      DisabledFontColor = disabledFontColor;
    }

    public SolidColorBrush BackgroundColor { get; set; }
    public SolidColorBrush BorderColor { get; set; }
    public SolidColorBrush FontColor { get; set; }
    public SolidColorBrush HoverBackgroundColor { get; set; }
    public SolidColorBrush PressedBackgroundColor { get; set; }
    public SolidColorBrush DisabledBackgroundColor { get; set; }
    public SolidColorBrush DisabledBorderColor { get; set; }
    public SolidColorBrush DisabledFontColor { get; set; }
  }
}
