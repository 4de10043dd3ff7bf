/*
 * Holds brushes for a weekly grid: header cells, with a separate text brush for the current day,
 * and value cells with their own background and text.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class WeeklyTimeTheme
    {
        public SolidColorBrush HeaderCellBackground { get; set; }
        public SolidColorBrush HeaderCellFontColor { get; set; }
        public SolidColorBrush HeaderCellFontColorCurrentDay { get; set; }

        public SolidColorBrush ValueCellBackground { get; set; }
        public SolidColorBrush ValueCellFontCollor { get; set; }
    }
}
