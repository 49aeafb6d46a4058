/*
 * Builds the label for a sub-reading pick-list item. It looks up the metadata entry whose
 * MetaDataID equals the bound value, shortens its DisplayName to suit the view density, and
 * appends a ticket count in parentheses. The parameter must be a BindingProxy carrying the
 * workspace view model, the attribute and the reading date. The count comes from the sub-count
 * list chosen by the selected stop object's type ID, filtered by attribute, object and day. Errors
 * during counting or shortening are logged, and the label built so far is returned.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class SubReadingPicklistNameConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter that is not a BindingProxy throws here, before the try block, so the
            // exception leaves the converter.
            BindingProxy param = (BindingProxy)parameter;
            
            
            // The bound value is parsed as a long ID. An ID with no metadata entry gives the fixed
            // label "Not Configured" with no count.
            MetaDataList metaList = param.WSVM.MetadataList.FirstOrDefault(x => x.MetaDataID == long.Parse(value.ToString()));
            if (metaList == null)
                return "Not Configured";
            
            string readingName = metaList.DisplayName;
           
            try
            {
                // Type IDs 1 to 4 select the well, meter, tank and equipment sub-count lists. Any
                // other type leaves the count at zero, so the name is shown without parentheses.
                long objType = param.WSVM.SelectedStopObject.StopObjectTypeID.Value;
                long totalCount = 0;
                if (objType == 1)
                {
                    // Well records must match the attribute exactly. Only the first matching
                    // record's TicketsCount is used; counts are not summed.
                    var call = param.WSVM.ObjReadings.WellLists.WellSubCounts.FirstOrDefault(x => (x.AttributeID.Value == param.Attribute.AttributeID.Value) && (x.ObjectID.Value == param.WSVM.SelectedStopObject.StopObjectID.Value) &&
                           (x.ObjectTypeID.Value == param.WSVM.SelectedStopObject.StopObjectTypeID.Value) && (x.ReadingDate.Value.Date.Equals(param.ReadingDate.Date)));
                    if (call != null)
                    {
                        if (call.TicketsCount.HasValue)
                        {
                            if (call.TicketsCount.HasValue)
                            {
                                totalCount = call.TicketsCount.Value;
                            }
                        }
                    }
                }

                if (objType == 2)
                {
                    // A meter record without an attribute also matches, unless its ticket name is
                    // lactticket in any case. A record with an attribute must match the proxy's
                    // attribute.
                    var ticket = param.WSVM.ObjReadings.MeterLists.MeterSubCounts.FirstOrDefault(x => (((!x.AttributeID.HasValue) && (!x.TicketName.ToLower().Equals("lactticket"))) || (x.AttributeID.HasValue && x.AttributeID.Value == param.Attribute.AttributeID.Value)) &&
                        (x.ObjectID.Value == param.WSVM.SelectedStopObject.StopObjectID.Value) &&
                        (x.ObjectTypeID.Value == param.WSVM.SelectedStopObject.StopObjectTypeID.Value) &&
                        (x.ReadingDate.Value.Date.Equals(param.ReadingDate.Date)));
                    if (ticket != null)
                    {
                        if (ticket.TicketsCount.HasValue)
                        {
                            if (ticket.TicketsCount.HasValue)
                            {
                                totalCount = ticket.TicketsCount.Value;
                            }
                        }
                    }
                }

                if (objType == 3)
                {
                    // Tanks follow the same rule as meters, except that the unattributed record
                    // excluded is tankrunticket.
                    var call = param.WSVM.ObjReadings.TankLists.TankSubCounts.FirstOrDefault(x => (((!x.AttributeID.HasValue) && (!x.TicketName.ToLower().Equals("tankrunticket"))) || (x.AttributeID.HasValue && x.AttributeID.Value == param.Attribute.AttributeID.Value)) &&
                        (x.ObjectID.Value == param.WSVM.SelectedStopObject.StopObjectID.Value) &&
                        (x.ObjectTypeID.Value == param.WSVM.SelectedStopObject.StopObjectTypeID.Value) &&
                        (x.ReadingDate.Value.Date.Equals(param.ReadingDate.Date)));
                    if (call != null)
                    {
                        if (call.TicketsCount.HasValue)
                        {
                            if (call.TicketsCount.HasValue)
                            {
                                totalCount = call.TicketsCount.Value;
                            }
                        }
                    }
                }

                if (objType == 4)
                {
                    // Equipment, like wells, requires an exact attribute match.
                    var call =
                        param.WSVM.ObjReadings.EquipmentLists.EquipmentSubCounts.FirstOrDefault(x =>
                                                                                                (x.AttributeID.Value ==
                                                                                                 param.Attribute.
                                                                                                     AttributeID.Value)
                                                                                                &&
                                                                                                (x.ObjectID.Value ==
                                                                                                 param.WSVM.
                                                                                                     SelectedStopObject.
                                                                                                     StopObjectID.Value)
                                                                                                &&
                                                                                                (x.ObjectTypeID.Value ==
                                                                                                 param.WSVM.
                                                                                                     SelectedStopObject.
                                                                                                     StopObjectTypeID.
                                                                                                     Value) &&
                                                                                                (x.ReadingDate.Value.
                                                                                                     Date.Equals(
                                                                                                         param.
                                                                                                             ReadingDate.
                                                                                                             Date)));
                    if (call != null)
                    {
                        if (call.TicketsCount.HasValue)
                        {
                            if (call.TicketsCount.HasValue)
                            {
                                totalCount = call.TicketsCount.Value;
                            }
                        }
                    }
                }
                // Compact view cuts names longer than 8 characters to 8 characters plus two dots.
                // The normal view cuts names longer than 12 to 12 characters plus three dots. For
                // example, "Water Production" becomes "Water Pr.." in compact view and "Water
                // Produc..." otherwise.
                if (param.WSVM.IsCompactViewEnabled)
                {
                    if (readingName.Length > 8)
                    {
                        readingName = readingName.Substring(0, 8) + "..";
                    }
                }
                else
                {
                    if (readingName.Length > 12)
                    {
                        readingName = readingName.Substring(0, 12) + "...";
                    }
                }
                // A zero or missing count adds nothing. A count of 3 turns "Water Pr.." into
                // "Water Pr..(3)".
                if (totalCount != 0)
                {
                    readingName = readingName + "(" + totalCount.ToString() + ")";
                }
            }
            catch (Exception ex)
            {
                // If the error happens before shortening, the full DisplayName is returned without
                // a count.
                Logger.Log("Exception creating label for events count",
                        EventLogEntryType.Error, ex);
            }
            return readingName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
