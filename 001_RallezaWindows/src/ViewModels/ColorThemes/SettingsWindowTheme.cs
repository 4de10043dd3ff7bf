/*
 * Holds two brushes, normal text and an alert color, both null until assigned.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class SettingsWindowTheme
    {
        public SolidColorBrush TextColor { get; set; }
        public SolidColorBrush AlertColor { get; set; }
    }
}
