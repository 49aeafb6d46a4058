/*
 * Convert always returns Visibility.Collapsed whatever it is given, so any bound checkmark stays
 * hidden. ConvertBack throws NotSupportedException, making this one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters {
    class CheckmarkVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
