/*
 * Turns a nullable date into a Visibility for a binding. Null, or a date without a value, gives
 * Hidden, and a date with a value gives Visible. With the parameter "CustomDate", today's date
 * gives Collapsed instead when the AllowCustomStartDate app setting reads true. Converting back is
 * not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Configuration;

namespace TordeLio.OBTAROModule.MyRoutes
{   
    public class DateToBoolConverter : IValueConverter
    {
       public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Hidden;
            }
            DateTime? date = (DateTime?)value;
            if (parameter != null) {
                // The parameter is matched ignoring case, and dates are compared by day only, so
                // any time today matches. A missing AllowCustomStartDate setting converts to
                // false, and text other than true or false makes Convert.ToBoolean throw.
                if ((parameter.ToString().Equals("CustomDate", StringComparison.InvariantCultureIgnoreCase)) && (date.HasValue)) {
                    //Todays date
                    if (DateTime.Compare(DateTime.Now.Date, ((DateTime)date).Date) == 0 && System.Convert.ToBoolean(ConfigurationManager.AppSettings["AllowCustomStartDate"]))
                    {
                        return Visibility.Collapsed;
                    }
                }
            }
            if (date.HasValue)
            {
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #region Constructor
        public DateToBoolConverter()
        {
        }
        #endregion
    }
}
