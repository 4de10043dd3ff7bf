/*
 * Holds a single text brush for dialogs, which stays null until a caller assigns it.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class DialogTheme
    {
        public SolidColorBrush FontColor { get; set; }
    }
}
