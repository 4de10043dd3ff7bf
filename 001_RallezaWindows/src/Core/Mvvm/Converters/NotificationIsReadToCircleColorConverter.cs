/*
 * Picks the brush for a notification's read-state circle. An unread notification (false) gets one
 * fixed colour and a read one (true) gets another, and converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using Ralleza.Windows.Core.Mvvm;

namespace Ralleza.Windows.Core.Mvvm.Converters
{
    public class NotificationIsReadToCircleColorConverter : BaseValueConverter<NotificationIsReadToCircleColorConverter>
    {
        /// <summary>
        /// Both brushes are created once per converter instance. The same objects are returned on
        /// every call, so changing one affects every element that uses it.
        /// </summary>
        private readonly SolidColorBrush _colorUnread = new SolidColorBrush(Color.FromRgb(255, 152, 0));
        private readonly SolidColorBrush _colorRead = new SolidColorBrush(Color.FromRgb(143, 155, 179));

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!((bool)value))
            {
                return _colorUnread;
            }

            return _colorRead;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
