/*
 * Converts 24-hour "HH:mm:ss" text from the source into 12-hour "hh:mm tt" text for display, so
 * "14:05:00" shows as "02:05 PM". ConvertBack turns the shown time back into 24-hour text.
 */
using System;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    class TimeConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime time;

            try {
                // ParseExact needs the whole pattern, so "14:05" without seconds fails and the
                // current time is shown instead.
                time = DateTime.ParseExact(value.ToString(), "HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
                return time.ToString("hh:mm tt");
            }
            catch (Exception ex)
            {
                time = DateTime.Now;
                return time.ToString("hh:mm tt");
            }
        }

        /// <summary>
        /// ConvertBack returns "HH:mm:ss" text rather than a DateTime, and a value that cannot be
        /// read gives the current time.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A DateTime is used as it is, and other input is parsed with the current culture,
                // so "2:05 PM" becomes "14:05:00".
                var time = value is DateTime ? (DateTime)value : DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.CurrentCulture);
                return time.ToString("HH:mm:ss");
                
            }
            catch (Exception ex)
            {
                return DateTime.Now.ToString("HH:mm:ss");
                
            }
        }

    }
}
