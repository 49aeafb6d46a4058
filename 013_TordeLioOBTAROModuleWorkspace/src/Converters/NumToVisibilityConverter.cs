/*
 * Binding converter that turns a value, compared by its text, into a Visibility, with the
 * converter parameter choosing the rule. Each mode tests for one number. Parameter text is matched
 * exactly and case-sensitively, and an unknown parameter gives Hidden. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class NumToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no parameter, "1" shows, and any other value, including null, is Hidden, which
            // keeps its layout space.
            if (parameter == null)
            {
                if (value != null && value.ToString().Equals("1"))
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
            // Inverse shows null or "0" and hides everything else while keeping its layout space.
            if (parameter.ToString() == "Inverse")
            {
                if (value == null || value.ToString().Equals("0"))
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
            // Collapsed and Hidden are opposites. Collapsed shows non-zero values, while Hidden
            // shows null or zero and collapses the rest.
            if (parameter.ToString() == "Collapsed")
            {
                if (value == null || value.ToString().Equals("0"))
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
            if (parameter.ToString() == "Hidden")
            {
                if (value == null || value.ToString().Equals("0"))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            // StpObjLevel shows for "2" and StopLevel shows for "1"; both also show when the value
            // is null.
            if (parameter.ToString() == "StpObjLevel")
            {
                if (value == null || value.ToString().Equals("2"))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            if (parameter.ToString() == "StopLevel")
            {
                if (value == null || value.ToString().Equals("1"))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            // Ticket shows only for "0", and a null value collapses. The other modes instead treat
            // null as their zero or matching case.
            if (parameter.ToString() == "Ticket")
            {
                if (value == null || !value.ToString().Equals("0"))
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
            return Visibility.Hidden;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
