/*
 * Combines a window's own brushes (background, border, title bar background, title text and
 * separator) with three nested themes: a ButtonTheme for title bar buttons, a ContextMenuTheme and
 * an OverlayTheme. Nested themes are held by reference, so one instance may be shared by several
 * windows and carries the same brushes to each.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class WindowTheme {
    public WindowTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush borderColor,
      SolidColorBrush titleBarBackgroundColor,
      SolidColorBrush titleTextColor,
      SolidColorBrush separatorColor,
      ButtonTheme titleBarButtonTheme,
      ContextMenuTheme contextMenuTheme,
      OverlayTheme overlayTheme
    ) {
      BackgroundColor = backgroundColor;
      BorderColor = borderColor;
      TitleBarBackgroundColor = titleBarBackgroundColor;
      TitleTextColor = titleTextColor;
      SeparatorColor = separatorColor;
      // Nested themes are stored exactly as given, including null.
      TitleBarButtonTheme = titleBarButtonTheme;
      ContextMenuTheme = contextMenuTheme;
      OverlayTheme = overlayTheme;
    }

    public SolidColorBrush BackgroundColor { get; protected set; }
    public SolidColorBrush BorderColor { get; protected set; }
    public SolidColorBrush TitleBarBackgroundColor { get; protected set; }
    public SolidColorBrush TitleTextColor { get; protected set; }
    public SolidColorBrush SeparatorColor { get; protected set; }
    public ButtonTheme TitleBarButtonTheme { get; protected set; }
    public ContextMenuTheme ContextMenuTheme { get; protected set; }
    public OverlayTheme OverlayTheme { get; protected set; }
  }
}
