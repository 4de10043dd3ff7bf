/*
 * Chooses a title bar button's background from the current application theme. False gives the
 * normal background colour and true gives the hover colour, so the button looks hovered while the
 * flag is set.
 */
using System;
using System.Globalization;
using Ralleza.Windows.Core.Mvvm;
using Ralleza.Windows.ViewModels;

namespace Ralleza.Windows.Core.Mvvm.Converters
{
    public class ShowNotificationsButtonBackgroundConverter : BaseValueConverter<ShowNotificationsButtonBackgroundConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(bool) value)
            {
                // The colour is read from the theme at conversion time, so a theme change only
                // appears once the binding re-evaluates.
                return ViewModelLocator.Instance.ApplicationViewModel.Theme.WindowTheme.TitleBarButtonTheme.BackgroundColor;
            }
            else
            {
                return ViewModelLocator.Instance.ApplicationViewModel.Theme.WindowTheme.TitleBarButtonTheme.HoverBackgroundColor;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
