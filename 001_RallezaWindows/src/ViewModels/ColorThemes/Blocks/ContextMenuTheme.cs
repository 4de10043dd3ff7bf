/*
 * Holds six brushes for a context menu: background, font and separator colour, plus background,
 * border and font used on hover. Setters are protected, so after construction only this class or a
 * subclass can change them.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class ContextMenuTheme {
    /// <summary>
    /// Parameters follow the property order exactly.
    /// </summary>
    public ContextMenuTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush fontColor,
      SolidColorBrush separatorColor,
      SolidColorBrush hoverBackgroundColor,
      SolidColorBrush hoverBorderColor,
      SolidColorBrush hoverFontColor
    ) {
      BackgroundColor = backgroundColor;
      FontColor = fontColor;
      SeparatorColor = separatorColor;
      HoverBackgroundColor = hoverBackgroundColor;
      HoverBorderColor = hoverBorderColor;
      HoverFontColor = hoverFontColor;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
    public SolidColorBrush FontColor { get; protected set; }
    public SolidColorBrush SeparatorColor { get; protected set; }
    public SolidColorBrush HoverBackgroundColor { get; protected set; }
    public SolidColorBrush HoverBorderColor { get; protected set; }
    public SolidColorBrush HoverFontColor { get; protected set; }
  }
}
