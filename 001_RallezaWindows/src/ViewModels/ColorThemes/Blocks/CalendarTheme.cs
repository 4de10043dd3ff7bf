/*
 * Groups the nineteen brushes used to colour a calendar: general background and text, the header,
 * each day state and the month picker. Unlike the theme blocks with protected setters, these
 * properties have public setters, so any holder can swap a brush after construction.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes.Blocks {
  internal class CalendarTheme {
    /// <summary>
    /// Takes every brush positionally in the same order as the properties; since all share one
    /// type, swapping two arguments compiles silently and only shows up as wrong colours.
    /// </summary>
    public CalendarTheme(
      SolidColorBrush backgroundColor,
      SolidColorBrush fontColor,
      SolidColorBrush dayOfWeekColor,
      SolidColorBrush headerBackgroundColor,
      SolidColorBrush headerTextColor,
      SolidColorBrush headerTextMouseOverColor,
      SolidColorBrush headerSwitchButtonColor,
      SolidColorBrush currentDayBackgroundColor,
      SolidColorBrush currentDayFontColor,
      SolidColorBrush selectedDayBackgroundColor,
      SolidColorBrush selectedDayFontColor,
      SolidColorBrush otherMonthDayColor,
      SolidColorBrush mouseOverDayBackgroundColor,
      SolidColorBrush mouseOverDayFontColor,
      SolidColorBrush normalDayFontColor,
      SolidColorBrush monthPickerSelectedBackgroundColor,
      SolidColorBrush monthPickerSelectedFontColor,
      SolidColorBrush monthPickerDefaultFontColor,
      SolidColorBrush monthPickerInactiveFontColor
    ) {
      BackgroundColor = backgroundColor;
      FontColor = fontColor;
      DayOfWeekColor = dayOfWeekColor;
      // Header brushes: background, text, text under the mouse, and the switch button.
      HeaderBackgroundColor = headerBackgroundColor;
      HeaderTextColor = headerTextColor;
      HeaderTextMouseOverColor = headerTextMouseOverColor;
      HeaderSwitchButtonColor = headerSwitchButtonColor;
      // Day brushes cover several states: today, selected, outside the shown month, under the
      // mouse, and normal; nulls are stored as given.
      CurrentDayBackgroundColor = currentDayBackgroundColor;
      CurrentDayFontColor = currentDayFontColor;
      SelectedDayBackgroundColor = selectedDayBackgroundColor;
      SelectedDayFontColor = selectedDayFontColor;
      OtherMonthDayColor = otherMonthDayColor;
      MouseOverDayBackgroundColor = mouseOverDayBackgroundColor;
      MouseOverDayFontColor = mouseOverDayFontColor;
      NormalDayFontColor = normalDayFontColor;
      // The last four brushes style the month picker, with separate font brushes for selected,
      // default and inactive entries.
      MonthPickerSelectedBackgroundColor = monthPickerSelectedBackgroundColor;
      MonthPickerSelectedFontColor = monthPickerSelectedFontColor;
      MonthPickerDefaultFontColor = monthPickerDefaultFontColor;
      MonthPickerInactiveFontColor = monthPickerInactiveFontColor;
    }

    /// <summary>
    /// A brush replaced through these setters raises no change notification, since the class
    /// implements none.
    /// </summary>
    public SolidColorBrush BackgroundColor { get; set; }
    public SolidColorBrush FontColor { get; set; }
    public SolidColorBrush DayOfWeekColor { get; set; }
    public SolidColorBrush HeaderBackgroundColor { get; set; }
    public SolidColorBrush HeaderTextColor { get; set; }
    public SolidColorBrush HeaderTextMouseOverColor { get; set; }
    public SolidColorBrush HeaderSwitchButtonColor { get; set; }
    public SolidColorBrush CurrentDayBackgroundColor { get; set; }
    public SolidColorBrush CurrentDayFontColor { get; set; }
    public SolidColorBrush SelectedDayBackgroundColor { get; set; }
    public SolidColorBrush SelectedDayFontColor { get; set; }
    public SolidColorBrush OtherMonthDayColor { get; set; }
    public SolidColorBrush MouseOverDayBackgroundColor { get; set; }
    public SolidColorBrush MouseOverDayFontColor { get; set; }
    public SolidColorBrush NormalDayFontColor { get; set; }
    public SolidColorBrush MonthPickerSelectedBackgroundColor { get; set; }
    public SolidColorBrush MonthPickerSelectedFontColor { get; set; }
    public SolidColorBrush MonthPickerDefaultFontColor { get; set; }
    public SolidColorBrush MonthPickerInactiveFontColor { get; set; }
  }
}
