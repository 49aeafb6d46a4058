/*
 * WPF helpers for the login views: a string Watermark attached property, and two value converters
 * that turn bool and string values into values XAML can bind to.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Login
{
    public class Utils
    {
    }

    public class AttachedProperties : DependencyObject
    {
        /// <summary>
        /// The default of "" means GetWatermark returns an empty string, not null, on elements that
        /// never set it.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(AttachedProperties),
            new UIPropertyMetadata(""));

        public static string GetWatermark(DependencyObject obj)
        {
            return (string)obj.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject obj, string value)
        {
            obj.SetValue(WatermarkProperty, value);
        }
    }


    public class NotConverter : IValueConverter
    {

        #region IValueConverter Members

        /// <summary>
        /// Maps true to Hidden, which keeps the element's layout space, and false to Visible. A
        /// null or non-bool value fails the unboxing cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
                return Visibility.Hidden;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both Collapsed and Hidden map back to true, so a value of true still reads as true
            // after a round trip.
            if ((Visibility)value == Visibility.Collapsed || (Visibility)value == Visibility.Hidden)
                return true;
            else
                return false;
        }
        #endregion

    }

    public class StringEmptyNegationConv : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Inverts "has text": a null or blank string gives a non-empty marker string, and real
            // text gives an empty string. A non-string value fails the cast.
            return string.IsNullOrWhiteSpace((string) value) ? "dummy" : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; two-way bindings through this converter throw.
            throw new NotSupportedException();
        }
        #endregion
    }
}
