/*
 * Holds one immutable theme: the primary color plus one styling block for each kind of control.
 * All 26 values come in through the constructor and are stored unchanged in get-only properties.
 * ThemeFactoryJSON builds it by reading one JSON key per property, using the property name as the
 * key.
 */
using Ralleza.Windows.ViewModels.ColorThemes.Blocks;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    class ApplicationTheme
    {
        /// <summary>
        /// Several parameters share a type: ButtonTheme four times, TextTheme three times and
        /// ComboboxTheme twice. Swapping two of them still compiles but mixes up the themes. So
        /// this order must stay in step with the argument order in ThemeFactoryJSON.Create.
        /// </summary>
        public ApplicationTheme(ThemeColor primaryColor,
            ButtonTheme primaryButtonTheme,
            ButtonTheme defaultButtonTheme,
            WindowTheme windowTheme,
            LogoTheme logoTheme,
            TextBoxTheme defaultTextBoxTheme,
            OutlinedTextBoxTheme outlinedTextBoxTheme,
            TextButtonTheme defaultTextButtonTheme,
            TextTheme defaultTextTheme,
            TextTheme secondaryTextTheme,
            TextTheme errorTextTheme,
            CheckboxTheme checkboxTheme,
            ComboboxTheme projectSelectTheme,
            LoaderTheme loaderTheme,
            ButtonTheme refreshButtonTheme,
            ButtonTheme timeTrackingButtonTheme,
            OutlinedButtonTheme outlinedButtonTheme,
            ListboxTheme listboxTheme,
            IconButtonTheme iconButtonTheme,
            ComboboxTheme comboboxTheme,
            PopupTheme popupTheme,
            UrlTheme urlTheme,
            DatePickerTheme datePickerTheme,
            CalendarTheme calendarTheme,
            TimePickerTheme timePickerTheme,
            ScrollbarTheme scrollbarTheme
            )
        {
            PrimaryColor = primaryColor;
            PrimaryButtonTheme = primaryButtonTheme;
            // The "default" parameter lands in ButtonTheme. The JSON key is therefore
            // "ButtonTheme" and not the parameter name.
            ButtonTheme = defaultButtonTheme;
            WindowTheme = windowTheme;
            LogoTheme = logoTheme;
            TextBoxTheme = defaultTextBoxTheme;
            OutlinedTextBoxTheme = outlinedTextBoxTheme;
            TextButtonTheme = defaultTextButtonTheme;
            TextTheme = defaultTextTheme;
            SecondaryTextTheme = secondaryTextTheme;
            ErrorTextTheme = errorTextTheme;
            CheckboxTheme = checkboxTheme;
            ProjectSelectTheme = projectSelectTheme;
            LoaderTheme = loaderTheme;
            RefreshButtonTheme = refreshButtonTheme;
            TimeTrackingButtonTheme = timeTrackingButtonTheme;
            OutlinedButtonTheme = outlinedButtonTheme;
            ListboxTheme = listboxTheme;
            IconButtonTheme = iconButtonTheme;
            ComboboxTheme = comboboxTheme;
            PopupTheme = popupTheme;
            UrlTheme = urlTheme;
            DatePickerTheme = datePickerTheme;
            CalendarTheme = calendarTheme;
            TimePickerTheme = timePickerTheme;
            ScrollbarTheme = scrollbarTheme;
        }

        /// <summary>
        /// Each property is assigned once in the constructor and never again. Nothing is checked,
        /// so a null block is stored as given.
        /// </summary>
        public ThemeColor PrimaryColor { get; }
        public ButtonTheme PrimaryButtonTheme { get; }
        public ButtonTheme ButtonTheme { get; }
        public WindowTheme WindowTheme { get; }
        public LogoTheme LogoTheme { get; }
        public TextBoxTheme TextBoxTheme { get; }
        public OutlinedTextBoxTheme OutlinedTextBoxTheme { get; }
        public TextButtonTheme TextButtonTheme { get; }
        public TextTheme TextTheme { get; }
        public TextTheme SecondaryTextTheme { get; }
        public TextTheme ErrorTextTheme { get; }
        public CheckboxTheme CheckboxTheme { get; }
        /// <summary>
        /// ProjectSelectTheme and ComboboxTheme share a type but are filled from separate JSON
        /// keys, so they can differ.
        /// </summary>
        public ComboboxTheme ProjectSelectTheme { get; }
        public LoaderTheme LoaderTheme { get; }
        public ButtonTheme RefreshButtonTheme { get; }
        public ButtonTheme TimeTrackingButtonTheme { get; }
        public OutlinedButtonTheme OutlinedButtonTheme { get; }
        public ListboxTheme ListboxTheme { get; }
        public IconButtonTheme IconButtonTheme { get; }
        public ComboboxTheme ComboboxTheme { get; }
        public PopupTheme PopupTheme { get; }
        public UrlTheme UrlTheme { get; }
        public DatePickerTheme DatePickerTheme { get; }
        public CalendarTheme CalendarTheme { get; }
        public TimePickerTheme TimePickerTheme { get; }
        public ScrollbarTheme ScrollbarTheme { get; }
    }
}
