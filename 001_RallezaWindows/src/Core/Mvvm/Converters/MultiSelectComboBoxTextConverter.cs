/*
 * Builds the display text of a multi-select combo box by joining the items of the first bound
 * value with ", ", so items A and B show as "A, B". Any later bound values are ignored, and every
 * item must be a string because Cast<string> throws otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ralleza.Windows.Core.Mvvm;

namespace Ralleza.Windows.Core.Mvvm.Converters
{
    public class MultiSelectComboBoxTextConverter : BaseMultiValueConverter<MultiSelectComboBoxTextConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {            
            return string.Join(", ", (values[0] as IEnumerable<object>).Cast<string>());            
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
