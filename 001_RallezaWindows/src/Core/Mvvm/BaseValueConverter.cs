using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Ralleza.Windows.Core.Mvvm
{
    /// <summary>
    /// Base of the single-value converters. As a markup extension, XAML can use a converter
    /// directly ({conv:SomeConverter}) without declaring it as a resource; every use shares one
    /// instance per converter type.
    /// </summary>
    /// <typeparam name="T">The derived converter itself.</typeparam>
    public abstract class BaseValueConverter<T> : MarkupExtension, IValueConverter
        where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
