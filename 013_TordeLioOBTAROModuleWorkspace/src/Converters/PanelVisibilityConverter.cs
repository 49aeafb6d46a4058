/*
 * Shows a panel only when its bound value is non-null: null gives Visibility.Hidden, which keeps
 * the panel's layout space, and any other value gives Visible.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class PanelVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Hidden;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
