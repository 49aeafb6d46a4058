/*
 * Returns true when the bound value equals any element of the list passed as the converter
 * parameter, compared with object.Equals, and false otherwise; conversion back is refused.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using System;
    using System.Collections;
    using System.Windows.Data;

    public class ORConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A parameter that is not an IList, null included, gives false rather than an error.
            IList list = parameter as IList;
            if (list == null)
            {
                return false;
            }
            foreach (object target in list)
            {
                if (object.Equals(target, value))
                {
                    return true;
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
