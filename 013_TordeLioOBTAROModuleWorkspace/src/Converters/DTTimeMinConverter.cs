using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class DTTimeMinConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the incremental value to be multiplied before adding value to the binding source property.
        /// </summary>
        public string Hours { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Leftover minutes after whole hours: 5400 seconds shows 30.
            return (System.Convert.ToInt64(value) % 3600) / 60;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Rebuilds total seconds from the edited minutes plus the Hours property: 30 minutes
            // with Hours "2" gives 9000.
            var totalDownTime = System.Convert.ToInt64(value);
            var hrs = System.Convert.ToInt64(this.Hours);
            return (totalDownTime * 60) + (hrs * 60 * 60);
        }
    }
}
