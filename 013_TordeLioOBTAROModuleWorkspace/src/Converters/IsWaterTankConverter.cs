/*
 * Binding converter that returns true when the value's text contains "water" in any case, such as
 * "WaterTank", and false otherwise. It converts in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class IsWaterTankConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.ToString().ToLower().Contains("water")) return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
