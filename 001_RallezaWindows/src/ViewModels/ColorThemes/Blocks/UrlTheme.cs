using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  /// <summary>
  /// Single font brush for link text.
  /// </summary>
  internal class UrlTheme {
    public UrlTheme(
      SolidColorBrush fontColor
    ) {
      FontColor = fontColor;
    }

    public SolidColorBrush FontColor { get; protected set; }
  }
}
