/*
 * Ignores the bound value and parameter and always returns PickListData.Purchasers, so every
 * binding gets the same purchaser list whatever it is bound to.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class PurchaserConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            return PickListData.Purchasers;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
