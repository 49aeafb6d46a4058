/*
 * Inverts a Visibility for a binding whose target type is Visibility. Any other target type throws
 * InvalidOperationException, and converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.MyRoutes
{
    public class InvertVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                // The unboxing cast throws on a null or non-Visibility source value.
                Visibility currentvisibility = (Visibility)value;
                // With "OnlyCollapsed", only Collapsed counts as hidden, so Hidden maps to
                // Collapsed. Otherwise both Collapsed and Hidden give Visible, and Visible gives
                // Collapsed.
                if ((parameter != null) && (parameter.ToString().Equals("OnlyCollapsed", StringComparison.InvariantCultureIgnoreCase))){
                    return ((currentvisibility == Visibility.Collapsed)) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    return ((currentvisibility == Visibility.Collapsed) || (currentvisibility == Visibility.Hidden)) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            throw new InvalidOperationException("Converter can only convert to value of type Visibility.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
