/*
 * Bundles a calendar palette. Brushes cover the body, the weekday labels and the header, and Color
 * values cover each day-cell state and the month picker. The class holds no logic. Its setters
 * raise no change notification, so a value replaced after binding will not reach the UI.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class DefaultCalendarTheme
    {
        public SolidColorBrush Background { get; set; }
        public SolidColorBrush FontColor { get; set; }
        public SolidColorBrush DayOfWeekColor { get; set; }

        public SolidColorBrush HeaderBackground { get; set; }
        public SolidColorBrush HeaderTextColor { get; set; }
        public Color HeaderTextMouseOverColor { get; set; }
        public SolidColorBrush HeaderSwitchButtonColor { get; set; }

        /// <summary>
        /// Day-cell states are Color structs, so unset ones hold default(Color) rather than null.
        /// </summary>
        public Color CurrentDayBackgroundColor { get; set; }
        public Color CurrentDayFontColor { get; set; }
        public Color SelectedDayBackgroundColor { get; set; }
        public Color SelectedDayFontColor { get; set; }
        public Color OtherMonthDayColor { get; set; }
        public Color MouseOverDayBackgroundColor { get; set; }
        public Color MouseOverDayFontColor { get; set; }
        public Color NormalDayFontColor { get; set; }

        /// <summary>
        /// Month-picker cell colors, kept apart from the day-cell colors above.
        /// </summary>
        public Color MonthPickerSelectedBackgroundColor { get; set; }
        public Color MonthPickerSelectedFontColor { get; set; }
        public Color MonthPickerDefaultFontColor { get; set; }
        public Color MonthPickerInactiveFontColor { get; set; }
    }
}
