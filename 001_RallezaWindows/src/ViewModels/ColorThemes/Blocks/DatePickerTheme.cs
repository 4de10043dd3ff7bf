/*
 * Holds the background, font and disabled-icon brushes for a date picker; the protected setters
 * leave the constructor as the only place here that assigns them.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class DatePickerTheme {
    public DatePickerTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush fontColor,
      SolidColorBrush disabledIconColor
    ) {
      BackgroundColor = backgroundColor;
      FontColor = fontColor;
      DisabledIconColor = disabledIconColor;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
    public SolidColorBrush FontColor { get; protected set; }
    public SolidColorBrush DisabledIconColor { get; protected set; }
  }
}
