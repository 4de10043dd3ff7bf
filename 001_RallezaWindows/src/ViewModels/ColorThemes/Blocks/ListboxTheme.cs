/*
 * Holds four brushes for a list box: background, border, font and the background of the selected
 * item. There is no separate font brush for the selected item, and the protected setters are
 * assigned only in the constructor.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class ListboxTheme {
    public ListboxTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush borderColor,
      SolidColorBrush fontColor,
      SolidColorBrush selectedItemBackgroundColor
    ) {
      BackgroundColor = backgroundColor;
      BorderColor = borderColor;
      FontColor = fontColor;
      SelectedItemBackgroundColor = selectedItemBackgroundColor;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
    public SolidColorBrush BorderColor { get; protected set; }
    public SolidColorBrush FontColor { get; protected set; }
    public SolidColorBrush SelectedItemBackgroundColor { get; protected set; }
  }
}
