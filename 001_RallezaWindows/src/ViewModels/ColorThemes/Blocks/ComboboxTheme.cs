/*
 * Holds the twenty brushes for a combobox: the closed box in normal, hover and pressed states, and
 * its list items under combinations of selection, hover and focus. Setters are protected, so
 * outside code reads the brushes but only this class or a subclass can reassign them; in the code
 * here only the constructor does.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class ComboboxTheme {
    /// <summary>
    /// Parameters pair one to one with properties in the same order; every one is a
    /// SolidColorBrush, so a transposed pair still compiles and only appears as a wrong colour at
    /// run time.
    /// </summary>
    public ComboboxTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush borderColor,
      SolidColorBrush fontColor,
      SolidColorBrush hoverBackgroundColor,
      SolidColorBrush hoverBorderColor,
      SolidColorBrush hoverFontColor,
      SolidColorBrush itemFontColor,
      SolidColorBrush itemSelectedBackgroundColor,
      SolidColorBrush itemSelectedBorderColor,
      SolidColorBrush itemSelectedNoFocusBackgroundColor,
      SolidColorBrush itemSelectedNoFocusBorderColor,
      SolidColorBrush itemSelectedHoverBackgroundColor,
      SolidColorBrush itemSelectedHoverBorderColor,
      SolidColorBrush itemHoverNoFocusBackgroundColor,
      SolidColorBrush itemHoverNoFocusBorderColor,
      SolidColorBrush itemFocusBorderColor,
      SolidColorBrush itemHoverFocusBackgroundColor,
      SolidColorBrush itemHoverFocusBorderColor,
      SolidColorBrush pressedBackgroundColor,
      SolidColorBrush pressedBorderColor
    ) {
      BackgroundColor = backgroundColor;
      BorderColor = borderColor;
      FontColor = fontColor;
      // The closed box has its own hover background, border and font brushes, separate from the
      // item hover brushes below.
      HoverBackgroundColor = hoverBackgroundColor;
      HoverBorderColor = hoverBorderColor;
      HoverFontColor = hoverFontColor;
      // Items get a single font brush, while their background and border vary by state.
      ItemFontColor = itemFontColor;
      ItemSelectedBackgroundColor = itemSelectedBackgroundColor;
      ItemSelectedBorderColor = itemSelectedBorderColor;
      // Selected items have three background and border pairs: plain, without focus, and under
      // hover.
      ItemSelectedNoFocusBackgroundColor = itemSelectedNoFocusBackgroundColor;
      ItemSelectedNoFocusBorderColor = itemSelectedNoFocusBorderColor;
      ItemSelectedHoverBackgroundColor = itemSelectedHoverBackgroundColor;
      ItemSelectedHoverBorderColor = itemSelectedHoverBorderColor;
      // Hover and focus combinations each have a background and border pair, except plain focus,
      // which has only a border brush.
      ItemHoverNoFocusBackgroundColor = itemHoverNoFocusBackgroundColor;
      ItemHoverNoFocusBorderColor = itemHoverNoFocusBorderColor;
      ItemFocusBorderColor = itemFocusBorderColor;
      ItemHoverFocusBackgroundColor = itemHoverFocusBackgroundColor;
      ItemHoverFocusBorderColor = itemHoverFocusBorderColor;
      // Pressed brushes cover only background and border; no pressed font brush exists.
      PressedBackgroundColor = pressedBackgroundColor;
      PressedBorderColor = pressedBorderColor;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
    public SolidColorBrush BorderColor { get; protected set; }
    public SolidColorBrush FontColor { get; protected set; }
    public SolidColorBrush HoverBackgroundColor { get; protected set; }
    public SolidColorBrush HoverBorderColor { get; protected set; }
    public SolidColorBrush HoverFontColor { get; protected set; }
    public SolidColorBrush ItemFontColor { get; protected set; }
    public SolidColorBrush ItemSelectedBackgroundColor { get; protected set; }
    public SolidColorBrush ItemSelectedBorderColor { get; protected set; }
    public SolidColorBrush ItemSelectedNoFocusBackgroundColor { get; protected set; }
    public SolidColorBrush ItemSelectedNoFocusBorderColor { get; protected set; }
    public SolidColorBrush ItemSelectedHoverBackgroundColor { get; protected set; }
    public SolidColorBrush ItemSelectedHoverBorderColor { get; protected set; }
    public SolidColorBrush ItemHoverNoFocusBackgroundColor { get; protected set; }
    public SolidColorBrush ItemHoverNoFocusBorderColor { get; protected set; }
    public SolidColorBrush ItemFocusBorderColor { get; protected set; }
    public SolidColorBrush ItemHoverFocusBackgroundColor { get; protected set; }
    public SolidColorBrush ItemHoverFocusBorderColor { get; protected set; }
    public SolidColorBrush PressedBackgroundColor { get; protected set; }
    public SolidColorBrush PressedBorderColor { get; protected set; }
  }
}
