/*
 * Picks a text color name for a stop total: a value whose text contains a minus sign, such as
 * "-12.5", gives "Red". Anything else, including null, blank text or an error while reading the
 * value, gives "Black".
 */
using System;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class StopTotalColorConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value != null && !string.IsNullOrWhiteSpace(value.ToString()) && value.ToString().Contains("-"))
                {
                    return "Red";
                }
            }
            catch (Exception ex)
            {
            }
            return "Black";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
