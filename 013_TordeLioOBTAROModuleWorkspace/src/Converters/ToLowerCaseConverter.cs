/*
 * Lower-cases a bound string with the current culture's rules; null, non-string or empty values
 * become an empty string. ConvertBack returns null, so edits never flow back to the source.
 */
using System;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class ToLowerCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var lowercase = value as string;
            if (!string.IsNullOrEmpty(lowercase))
            {
                return lowercase.ToLower();
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
