/*
 * Binding converter that negates a value in both directions after running it through
 * Convert.ToBoolean. For example, 0 becomes true and "True" becomes false. A null value passes
 * through unchanged rather than becoming false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class NegationConvertor : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return !System.Convert.ToBoolean(value);
            }
            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter,
                                  CultureInfo culture)
        {
            if (value != null)
            {
                return !System.Convert.ToBoolean(value);
            }
            return value;
        }
        #endregion
    }
}
