/*
 * Adds a count in parentheses to a ticket label, for example "Tickets(3)". The bound value is the
 * label key, and the parameter must be a BindingProxy carrying the reading date, the selected stop
 * object, the reading data and the view model. The key and the stop object type together pick the
 * sub-count list to search, the ticket name to match and the localized text that replaces the key.
 * On an exception the label is returned as it stood at that point.
 */
using System;
using System.Linq;
using System.Windows.Data;
using TordeLio.OBTAROModule.Workspace.Properties;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class TktLabelConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // This is read outside the try block, so the value must not be null.
            var lblText = value.ToString();
            try
            {
                var bProxy = (BindingProxy)parameter;
                var rdngDate = bProxy.ReadingDate.Date;
                var readingDate = bProxy.Reading;
                var stopObjID = bProxy.SelectedStopObject.StopObjectID.Value;
                var stopID = bProxy.SelectedStopObject.StopID.Value;
                var objType = bProxy.SelectedStopObject.StopObjectType;
                var rdngs = (ReadingInfo)bProxy.ObjReading;

                // The count starts at zero, so an unknown key and type pair, or no matching
                // sub-count record, leaves the label without a suffix.
                long count = 0;
                if (lblText.Equals("Downtimes", System.StringComparison.CurrentCultureIgnoreCase) &&
                    objType.Equals("Well", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    // Well downtimes match object ID, object type ID 1, day and ticket name
                    // "Downtimes". Unlike the other branches there is no stop ID filter, and the
                    // label keeps the key's text.
                    var evaluationDT = rdngs.WellLists.WellSubCounts.FirstOrDefault(x => x.ObjectID.Value.Equals(stopObjID) &&
                                                                                 x.ObjectTypeID.Value.Equals(1L) &&
                                                                                 x.ReadingDate.Value.Date.Equals(rdngDate) &&
                                                                                 x.TicketName != null && x.TicketName.Equals("Downtimes", System.StringComparison.CurrentCultureIgnoreCase));
                    if (evaluationDT != null)
                    {
                        count = evaluationDT.TicketsCount.Value;
                    }
                }
                else if (lblText.Equals("WellTests", System.StringComparison.CurrentCultureIgnoreCase) &&
                    objType.Equals("Well", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    // Well tests switch the label to the localized text. They match stop ID as
                    // well, with type ID 1 and ticket name "WellTest".
                    lblText = Resources.WSDP_WellTestsTxt;
                    var evalWell = rdngs.WellLists.WellSubCounts.FirstOrDefault(x => x.ObjectID.Value.Equals(stopObjID) &&
                                                                                    x.StopID.Value.Equals(stopID) &&
                                                                                 x.ObjectTypeID.Value.Equals(1L) &&
                                                                                 x.ReadingDate.Value.Date.Equals(rdngDate) &&
                                                                                 x.TicketName != null && x.TicketName.Equals("WellTest", System.StringComparison.CurrentCultureIgnoreCase));
                    if (evalWell != null)
                    {
                        count = evalWell.TicketsCount.Value;
                    }
                }
                else if (lblText.Equals("Tickets", System.StringComparison.CurrentCultureIgnoreCase) &&
                    objType.Equals("Tank", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    // For tanks the label is the attribute's display name when run tickets show as
                    // attribute buttons and the proxy has an attribute, otherwise the tickets
                    // text. Records match type ID 3 and ticket name "TankrunTicket".
                    lblText = bProxy.WSVM.EnableRunTicketsAsButtonAttr && bProxy.Attribute!=null ? bProxy.Attribute.AttributeDisplayName.ToString() : Resources.WSDP_TicketsTxt;
                    var tankTkt = rdngs.TankLists.TankSubCounts.FirstOrDefault(x => x.ObjectID.Value.Equals(stopObjID) &&
                                                                                    x.StopID.Value.Equals(stopID) &&
                                                                                 x.ObjectTypeID.Value.Equals(3L) &&
                                                                                 x.ReadingDate.Value.Date.Equals(rdngDate) &&
                                                                                 x.TicketName != null && x.TicketName.Equals("TankrunTicket", System.StringComparison.CurrentCultureIgnoreCase));
                    if (tankTkt != null)
                    {
                        count = tankTkt.TicketsCount.Value;
                    }
                }
                else if (lblText.Equals("LactTickets", System.StringComparison.CurrentCultureIgnoreCase) &&
                    objType.Equals("Meter", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    lblText = Resources.WSDP_LactTicketsTxt;
                    // Meter LACT records match type ID 2 and ticket name "LactTicket".
                    var meterTkt = rdngs.MeterLists.MeterSubCounts.FirstOrDefault(x => x.ObjectID.Value.Equals(stopObjID) &&
                                                                                        x.StopID.Value.Equals(stopID) &&
                                                                                 x.ObjectTypeID.Value.Equals(2L) &&
                                                                                 x.ReadingDate.Value.Date.Equals(rdngDate) &&
                                                                                 x.TicketName != null && x.TicketName.Equals("LactTicket", System.StringComparison.CurrentCultureIgnoreCase));
                    if (meterTkt != null)
                    {
                        count = meterTkt.TicketsCount.Value;
                    }
                }
                else
                {
                    count = 0;
                }

                // With TicketsCount 3 the label becomes "Tickets(3)", while a count of zero leaves
                // plain "Tickets".
                if (count > 0)
                {
                    lblText = lblText + "(" + count.ToString() + ")";
                }
            }
            catch (Exception ex)
            {
                return lblText;
            }

            return lblText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
