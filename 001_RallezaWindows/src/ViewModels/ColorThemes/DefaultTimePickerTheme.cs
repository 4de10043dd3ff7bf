/*
 * Holds only brushes, no Color values, for a time picker. They cover its popup, the picker field,
 * the increment buttons, and the typed time input with its own background, border and text.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class DefaultTimePickerTheme
    {
        public SolidColorBrush PopupBackgroundColor { get; set; }

        public SolidColorBrush PickerBackground { get; set; }
        public SolidColorBrush PickerFontColor { get; set; }

        public SolidColorBrush TimeIncrementButtonColor { get; set; }

        public SolidColorBrush TimeInputBackgroundColor { get; set; }
        public SolidColorBrush TimeInputBorderColor { get; set; }
        public SolidColorBrush TimeInputFontColor { get; set; }
    }
}
