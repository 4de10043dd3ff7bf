/*
 * Holds seven brushes for a time picker: the popup background, the picker's background and font,
 * the increment button, and the time input's background, border and font. Its setters are public,
 * so any holder can replace a brush after construction; no change notification is raised.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class TimePickerTheme {
    public TimePickerTheme(
      SolidColorBrush popupBackgroundColor,
      SolidColorBrush pickerBackgroundColor,
      SolidColorBrush pickerFontColor,
      SolidColorBrush timeIncrementButtonColor,
      SolidColorBrush timeInputBackgroundColor,
      SolidColorBrush timeInputBorderColor,
      SolidColorBrush timeInputFontColor
    ) {
      // Assignments follow parameter order; the shared type gives no guard against swapped
      // arguments.
      PopupBackgroundColor = popupBackgroundColor;
      PickerBackgroundColor = pickerBackgroundColor;
      PickerFontColor = pickerFontColor;
      TimeIncrementButtonColor = timeIncrementButtonColor;
      TimeInputBackgroundColor = timeInputBackgroundColor;
      TimeInputBorderColor = timeInputBorderColor;
      TimeInputFontColor = timeInputFontColor;
    }

    public SolidColorBrush PopupBackgroundColor { get; set; }
    public SolidColorBrush PickerBackgroundColor { get; set; }
    public SolidColorBrush PickerFontColor { get; set; }
    public SolidColorBrush TimeIncrementButtonColor { get; set; }
    public SolidColorBrush TimeInputBackgroundColor { get; set; }
    public SolidColorBrush TimeInputBorderColor { get; set; }
    public SolidColorBrush TimeInputFontColor { get; set; }
  }
}
