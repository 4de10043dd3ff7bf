/*
 * WPF converter that turns a boolean permission flag into tooltip text. False gives the message
 * that task removal is disabled, and true gives the plain delete label. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using Ralleza.Windows.Core.Mvvm;
using Ralleza.Windows.Resourses.locales;

namespace Ralleza.Windows.Core.Mvvm.Converters
{
    public class CanRemoveTasksToTooltipTextConverter : BaseValueConverter<CanRemoveTasksToTooltipTextConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!((bool)value)) return Locale.Company_administrator_disabled_task_removing;
            return Locale.Delete;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
