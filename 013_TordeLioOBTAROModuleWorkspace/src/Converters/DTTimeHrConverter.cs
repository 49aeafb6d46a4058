using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class DTTimeHrConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets the incremental value to be multiplied before adding value to the binding source property.
        /// </summary>
        
        public string Minutes { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Whole hours of a total in seconds, truncated: 5400 seconds shows 1.
            return (System.Convert.ToInt64(value)) / 3600;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Rebuilds total seconds from the edited hours plus the Minutes property: 2 hours with
            // Minutes "30" gives 9000.
            var totalDownTime = System.Convert.ToInt64(value);
            // A null Minutes converts to 0; non-numeric text throws.
            var min = System.Convert.ToInt64(this.Minutes);
            return (totalDownTime * 60 * 60) + (min * 60);
        }
    }
}
