/*
 * Holds a palette of ten brushes for one colour, indexed by shade from 50 to 900. The properties
 * are get-only, so a ThemeColor cannot change after construction, unlike the theme blocks with
 * setters.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class ThemeColor {
    /// <summary>
    /// Shades are taken in ascending order, 50 first and 900 last; the constructor does not check
    /// how the brushes relate to one another.
    /// </summary>
    public ThemeColor(
      SolidColorBrush shade50,
      SolidColorBrush shade100,
      SolidColorBrush shade200,
      SolidColorBrush shade300,
      SolidColorBrush shade400,
      SolidColorBrush shade500,
      SolidColorBrush shade600,
      SolidColorBrush shade700,
      SolidColorBrush shade800,
      SolidColorBrush shade900
    ) {
      Shade50 = shade50;
      Shade100 = shade100;
      Shade200 = shade200;
      Shade300 = shade300;
      Shade400 = shade400;
      Shade500 = shade500;
      Shade600 = shade600;
      Shade700 = shade700;
      Shade800 = shade800;
      Shade900 = shade900;
    }

    public SolidColorBrush Shade50 { get; }
    public SolidColorBrush Shade100 { get; }
    public SolidColorBrush Shade200 { get; }
    public SolidColorBrush Shade300 { get; }
    public SolidColorBrush Shade400 { get; }
    public SolidColorBrush Shade500 { get; }
    public SolidColorBrush Shade600 { get; }
    public SolidColorBrush Shade700 { get; }
    public SolidColorBrush Shade800 { get; }
    public SolidColorBrush Shade900 { get; }
  }
}
