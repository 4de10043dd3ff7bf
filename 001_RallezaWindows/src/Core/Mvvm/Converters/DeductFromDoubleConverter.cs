/*
 * Shifts a bound double by the amount given as the converter parameter. Convert subtracts it and
 * ConvertBack adds it, so each undoes the other, and a parameter that does not parse leaves the
 * value unchanged.
 */
using System;
using System.Globalization;
using Ralleza.Windows.Core.Mvvm;

namespace Ralleza.Windows.Core.Mvvm.Converters
{
    public class DeductFromDoubleConverter : BaseValueConverter<DeductFromDoubleConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var srcValue = (double)value;

            double deductValue;
            // NumberStyles.None accepts digits only, so 200 with "10" gives 190, while "-5" or
            // "2.5" fail to parse and 200 is returned unchanged.
            if (double.TryParse(parameter.ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out deductValue))
            {
                return srcValue - deductValue;
            }

            return srcValue;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var srcValue = (double)value;

            double deductValue;
            if (double.TryParse(parameter.ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out deductValue))
            {
                return srcValue + deductValue;
            }

            return srcValue;
        }
    }
}
