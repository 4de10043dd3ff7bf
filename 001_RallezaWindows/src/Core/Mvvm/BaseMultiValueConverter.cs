using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Ralleza.Windows.Core.Mvvm
{
    /// <summary>
    /// Base of the multi-binding converters; like BaseValueConverter, a markup extension that
    /// hands out one shared instance per converter type.
    /// </summary>
    /// <typeparam name="T">The derived converter itself.</typeparam>
    public abstract class BaseMultiValueConverter<T> : MarkupExtension, IMultiValueConverter
        where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }

        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public abstract object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }
}
