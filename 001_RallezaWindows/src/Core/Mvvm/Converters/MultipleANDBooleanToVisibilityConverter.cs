/*
 * Multi-value converter that shows an element only when every bound boolean is true. The first
 * false collapses it, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Ralleza.Windows.Core.Mvvm.Converters
{
    public class MultipleANDBooleanToVisibilityConverter : BaseMultiValueConverter<MultipleANDBooleanToVisibilityConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The foreach casts each value to bool, so a non-bool value throws. With no values the
            // loop is skipped and the result is Visible.
            foreach (bool value in values)
            {
                if (!value)
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
