/*
 * Binding converter that inverts a Visibility value: a hidden or collapsed source becomes Visible,
 * and a Visible source becomes Collapsed. Only Visibility targets are handled, and the reverse
 * direction is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class InvertVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                Visibility vis = (Visibility)value;
                if (parameter != null)
                {
                    if (parameter.ToString().Equals("OnlyCollapsed", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // With the parameter "OnlyCollapsed" (in any case), only Collapsed turns
                        // into Visible; a Hidden source maps to Collapsed, so it stays out of
                        // view.
                        return vis == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                return vis == Visibility.Collapsed || vis == Visibility.Hidden ? Visibility.Visible : Visibility.Collapsed;
            }
            throw new InvalidOperationException(Properties.Resources.WSVM_VisConvErrTxt);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
