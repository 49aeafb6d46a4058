/*
 * Formats a bound DateTime as a short date in the current thread culture and ignores the culture
 * argument; a non-DateTime value throws, and ConvertBack always throws.
 */
using System;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((DateTime)value).ToShortDateString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("Cannot convert back");
        }
    }
}
