/*
 * Maps a priority text to a brush. High, Medium and Low, compared ignoring case under the current
 * culture, each get a fixed hex colour. Null, blank or any other text gets the #000000 brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace TordeLio.OBTARO.Windows
{
    public class PriorityColorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
            {
                // A BrushConverter is created on each call to parse the hex string into the brush.
                if (value.ToString().Equals("High", StringComparison.CurrentCultureIgnoreCase))
                    return (SolidColorBrush)new BrushConverter().ConvertFrom("#ff775a");
                else if (value.ToString().Equals("Medium", StringComparison.CurrentCultureIgnoreCase))
                    return (SolidColorBrush)new BrushConverter().ConvertFrom("#ffaf46");
                else if (value.ToString().Equals("Low", StringComparison.CurrentCultureIgnoreCase))
                    return (SolidColorBrush)new BrushConverter().ConvertFrom("#78e25e");
                else
                    return (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
            }
            return (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only.
            throw new NotImplementedException();
        }

        #endregion IValueConverter Members
    }

}
