/*
 * Turns a bound tank run ticket into the attributes to show for it, driven by the BindingProxy
 * passed as the converter parameter. When the proxy's WSVM enables run tickets as button
 * attributes and a reading-type-to-attributes map is present, the ticket's own reading type is
 * used; otherwise the work goes to TicketObjectToAttributes.GetAttributesForTicket. Any exception
 * is logged and gives null.
 */
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using System;
using System.Linq;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TktObjToAttrConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var bnd = (BindingProxy)parameter;
                if (bnd.WSVM != null && bnd.WSVM.EnableRunTicketsAsButtonAttr && bnd.ReadingTypeToAttrs != null)
                {
                    var tkt = value as TankRunTicket;
                    // A ticket with an EntityViewID uses the first reading type sharing that view;
                    // without one, the proxy's reading type is used. If no type matches, rt is
                    // null and the lookup below throws, which the catch turns into a logged null.
                    var rt = tkt.EntityViewID.HasValue
                    ? bnd.WSVM.obtaroData.ReadingTypes.Where(x => x.EntityViewID.Value.Equals(tkt.EntityViewID.Value)).FirstOrDefault()
                    : bnd.ReadingType;
                    // The map is keyed by (EntityID, EntityViewID); a missing pair throws
                    // KeyNotFoundException. Only attributes with IsSelected 1 and IsHidden 0 are
                    // returned, as a query that runs when the binding enumerates it.
                    var rdngAttrs = bnd.ReadingTypeToAttrs[new Tuple<long, long>(rt.EntityID.Value, rt.EntityViewID.Value)]
                    .Where(x => (x.IsSelected.Value.Equals(1) && x.IsHidden.Value.Equals(0)));
                    return rdngAttrs;
                }
                else
                {
                    return TicketObjectToAttributes.GetAttributesForTicket(bnd.ReadingType, bnd.ReadingTypeToAttrs, value, bnd.WSVM);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception at TktObjToAttrConverter", System.Diagnostics.EventLogEntryType.Error, ex);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
