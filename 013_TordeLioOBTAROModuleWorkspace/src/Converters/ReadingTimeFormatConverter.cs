/*
 * Drops the last colon-separated part of a time string for display, and formats a DateTime as
 * HH:mm:ss when converting back.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using System;
    using System.Linq;
    using System.Windows.Data;

    public class ReadingTimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Example: "08:15:30" splits into three parts and the first two are joined again,
            // giving "08:15"; a value with no colon leaves no parts, so Aggregate throws, and a
            // null value throws at ToString.
            string[] _lstVals = value.ToString().Split(':');
            return _lstVals.Take(_lstVals.Count() - 1)
                         .Aggregate((a, b) => a + ':' + b);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            try
            {
                var _dtTime = (DateTime)value;
                return _dtTime.ToString("HH:mm:ss");
            }
            catch (Exception)
            {
                // A value that is not a DateTime falls back to the current time.
                return DateTime.Now.ToString("HH:mm:ss");
            }
        }
    }
}
