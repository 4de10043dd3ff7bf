/*
 * Builds an ApplicationTheme from a JSON document. The whole text is parsed once in the
 * constructor, so malformed JSON fails there and not in Create. Create then turns each top-level
 * key, named after an ApplicationTheme property, into that property's block type.
 */
using Ralleza.Windows.ViewModels.ColorThemes.Blocks;
using Newtonsoft.Json.Linq;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    class ThemeFactoryJSON : IThemeFactory
    {
        private readonly JObject _rootObj;

        public ThemeFactoryJSON(string json)
        {
            _rootObj = JObject.Parse(json);
        }

        public ApplicationTheme Create()
        {

            // nameof ties each JSON key to a property name: renaming a property changes the key
            // the JSON must supply. Arguments are positional and must match the constructor order
            // in ApplicationTheme.
            return new ApplicationTheme(
                Read<ThemeColor>(nameof(ApplicationTheme.PrimaryColor)),
                Read<ButtonTheme>(nameof(ApplicationTheme.PrimaryButtonTheme)),
                Read<ButtonTheme>(nameof(ApplicationTheme.ButtonTheme)),
                Read<WindowTheme>(nameof(ApplicationTheme.WindowTheme)),
                Read<LogoTheme>(nameof(ApplicationTheme.LogoTheme)),
                Read<TextBoxTheme>(nameof(ApplicationTheme.TextBoxTheme)),
                Read<OutlinedTextBoxTheme>(nameof(ApplicationTheme.OutlinedTextBoxTheme)),
                Read<TextButtonTheme>(nameof(ApplicationTheme.TextButtonTheme)),
                Read<TextTheme>(nameof(ApplicationTheme.TextTheme)),
                Read<TextTheme>(nameof(ApplicationTheme.SecondaryTextTheme)),
                Read<TextTheme>(nameof(ApplicationTheme.ErrorTextTheme)),
                Read<CheckboxTheme>(nameof(ApplicationTheme.CheckboxTheme)),
                Read<ComboboxTheme>(nameof(ApplicationTheme.ProjectSelectTheme)),
                Read<LoaderTheme>(nameof(ApplicationTheme.LoaderTheme)),
                Read<ButtonTheme>(nameof(ApplicationTheme.RefreshButtonTheme)),
                Read<ButtonTheme>(nameof(ApplicationTheme.TimeTrackingButtonTheme)),
                Read<OutlinedButtonTheme>(nameof(ApplicationTheme.OutlinedButtonTheme)),
                Read<ListboxTheme>(nameof(ApplicationTheme.ListboxTheme)),
                Read<IconButtonTheme>(nameof(ApplicationTheme.IconButtonTheme)),
                Read<ComboboxTheme>(nameof(ApplicationTheme.ComboboxTheme)),
                Read<PopupTheme>(nameof(ApplicationTheme.PopupTheme)),
                Read<UrlTheme>(nameof(ApplicationTheme.UrlTheme)),
                Read<DatePickerTheme>(nameof(ApplicationTheme.DatePickerTheme)),
                Read<CalendarTheme>(nameof(ApplicationTheme.CalendarTheme)),
                Read<TimePickerTheme>(nameof(ApplicationTheme.TimePickerTheme)),
                Read<ScrollbarTheme>(nameof(ApplicationTheme.ScrollbarTheme))
                );
        }

        /// <summary>
        /// The JObject indexer looks up the key exactly, matching case. A missing key yields null,
        /// and calling ToObject on it throws NullReferenceException. For example, "PrimaryColor"
        /// must be a top-level key whose value deserializes to ThemeColor.
        /// </summary>
        private T Read<T>(string name)
        {
            return _rootObj[name].ToObject<T>();
        }
    }
}
