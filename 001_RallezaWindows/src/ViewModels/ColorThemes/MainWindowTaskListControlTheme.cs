/*
 * Holds only brushes for a task list: its background, border, text and selected row, plus the
 * delete button's normal color, hover color and hover background.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class MainWindowTaskListControlTheme
    {
        public SolidColorBrush Background { get; set; }
        public SolidColorBrush Border { get; set; }
        public SolidColorBrush FontColor { get; set; }
        public SolidColorBrush SelectedItemBackground { get; set; }
        public SolidColorBrush BtnDeleteColor { get; set; }
        public SolidColorBrush BtnDeleteColorHover { get; set; }
        public SolidColorBrush BtnDeleteBackgroundHover { get; set; }
    }
}
