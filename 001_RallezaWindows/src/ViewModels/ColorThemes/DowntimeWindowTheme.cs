/*
 * Holds a single text brush, which stays null until a caller assigns it.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class DowntimeWindowTheme
    {
        public SolidColorBrush TextColor { get; set; }
    }
}
