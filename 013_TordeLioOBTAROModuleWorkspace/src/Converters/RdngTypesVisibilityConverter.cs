/*
 * Shows a control only when the bound value is a sequence of ReadingType with more than one item;
 * null, another type, or zero or one reading type gives Hidden.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class RdngTypesVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                var lstRdngTypes = value as IEnumerable<TordeLio.OBTARO.DataEntities.ReadingType>;
                // Count() walks the whole sequence when it is not a collection.
                if (lstRdngTypes != null && lstRdngTypes.Count() > 1)
                    return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
