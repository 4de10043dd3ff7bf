/*
 * Holds five brushes for a task-entry control: its border, button text, placeholder text, active
 * text, and the add button's hover background.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class MainWindowAddTaskControlTheme
    {
        public SolidColorBrush Border { get; set; }
        public SolidColorBrush ButtonFontColor { get; set; }
        public SolidColorBrush PlaceholderFontColor { get; set; }
        public SolidColorBrush ActivatedFontColor { get; set; }
        public SolidColorBrush BtnAddHoverBackground { get; set; }
    }
}
