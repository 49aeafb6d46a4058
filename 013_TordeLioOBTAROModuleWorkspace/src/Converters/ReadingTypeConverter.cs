/*
 * Builds a new ObservableCollection from the bound one, dropping reading types whose
 * EntityRealName is "welltestreading" or contains "ticket", compared case-insensitively, and
 * orders the rest by SequenceNumber, then EntityViewID. A value of another type, a null name or a
 * null sequence number throws. Later changes to the source are not seen until the binding converts
 * again.
 */
namespace TordeLio.OBTAROModule.Workspace.Converters
{
    using TordeLio.OBTARO.DataEntities;
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    public class ReadingTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            return new ObservableCollection<ReadingType>((value as ObservableCollection<ReadingType>)
                                                                     .Where(a => !a.EntityRealName.ToLower().Equals("welltestreading") &&
                                                                                !a.EntityRealName.ToLower().Contains("ticket"))
                                                                     .OrderBy(x => x.SequenceNumber.Value)
                                                                     .ThenBy(y => y.EntityViewID.Value));
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
