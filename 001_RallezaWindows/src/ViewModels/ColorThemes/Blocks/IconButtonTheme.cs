/*
 * Holds three brushes for an icon button's icon: normal, hovered and disabled; no background or
 * border brush is kept, and the protected setters are assigned only in the constructor.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class IconButtonTheme {
    public IconButtonTheme(
      SolidColorBrush iconColor,
      SolidColorBrush hoverIconColor,
      SolidColorBrush disabledIconColor
    ) {
      IconColor = iconColor;
      HoverIconColor = hoverIconColor;
      DisabledIconColor = disabledIconColor;
    }

    public SolidColorBrush IconColor { get; protected set; }
    public SolidColorBrush HoverIconColor { get; protected set; }
    public SolidColorBrush DisabledIconColor { get; protected set; }
  }
}
