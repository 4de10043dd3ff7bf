/*
 * Holds one Color for a scrollbar background, a value type that is never null.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class ScrollbarTheme
    {
        public Color Background { get; set; }
    }
}
