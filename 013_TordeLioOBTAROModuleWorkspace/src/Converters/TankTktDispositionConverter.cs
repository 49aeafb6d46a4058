/*
 * Maps a transporter ID to a disposition code by finding the ID in PickListData.Transporters. The
 * result is "SATR" when the transporter's name matches one fixed name, ignoring case, and "SA" for
 * any other transporter or an unknown ID. The value must be a boxed long, because it is unboxed
 * directly, and the cast throws on any other type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TankTktDispositionConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            IEnumerable<TicketTransporter> listItems = PickListData.Transporters;
            long trpID = (long)value;
            var item = listItems.FirstOrDefault(x => x.TransporterID.Value == trpID);
            if (item != null)
            {
                if (item.TransporterName.Equals("Bluestone Carriers", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return "SATR";
                }
                return "SA";
            }
            return "SA";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
