/*
 * Returns a bool. With no parameter or "uom", it is true when the bound unit text is "seconds",
 * "sec" or "secs" in any case. With any other parameter, it is true only when the value equals
 * "Time".
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using System;
    using System.Windows.Data;

    public class SecondsUIConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            bool _isVisible = false;
            if (parameter == null || parameter.ToString().Equals("uom"))
            {
                // Convert.ToString turns a null value into an empty string, which fails the
                // whitespace check and leaves false.
                var uom = System.Convert.ToString(value);
                if (!string.IsNullOrWhiteSpace(uom) &&
                    (uom.Equals("seconds", StringComparison.InvariantCultureIgnoreCase) ||
                     uom.Equals("sec", StringComparison.InvariantCultureIgnoreCase) ||
                     uom.Equals("secs", StringComparison.InvariantCultureIgnoreCase)))
                {
                    _isVisible = true;
                }
            }
            else if (Equals("Time", value))
            {
                // object.Equals needs the value to be the exact string "Time", case-sensitive;
                // "time" gives false.
                _isVisible = true;
            }

            return _isVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
