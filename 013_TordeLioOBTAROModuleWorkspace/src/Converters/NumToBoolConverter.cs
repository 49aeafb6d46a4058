/*
 * Binding converter that maps a nullable 64-bit number to a Boolean: 1 gives true, and 0, null or
 * any other number gives false. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class NumToBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return false;
            // The cast needs a boxed long or null. An int or string value throws
            // InvalidCastException, because unboxing requires the exact type.
            Int64? val = (Int64?)value;
            if (val != null && val.HasValue)
            {
                if (val.Value == 1)
                {
                    return true;
                }
                if (val.Value == 0)
                {
                    return false;
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
