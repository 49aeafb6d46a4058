/*
 * Decides whether an event's edit control is shown. It uses two bound values, a ReadingType and a
 * TankRunTicket, plus a string parameter naming the event kind. Only "Ticket" applies a rule:
 * IsEditableReadingDay compares today's date with a start date from the ticket plus the reading
 * type's EditableDays. Every other parameter value shows the control once both bound values are
 * present.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Utils;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class EventEditabilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Both bindings must have resolved to non-null values; otherwise the control stays
            // hidden whatever the parameter is.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue || values[0] == null || values[1] == null)
            {
                return Visibility.Hidden;
            }
            switch (parameter.ToString())
            {
                case "AuxReading":
                    return Visibility.Visible;

                case "Ticket":
                    // values[0] must be a ReadingType and values[1] a TankRunTicket, or the casts
                    // throw.
                    if (IsEditableReadingDay((TordeLio.OBTARO.DataEntities.ReadingType)values[0], (TordeLio.OBTARO.DataEntities.TankRunTicket)values[1]) == false)
                    {
                        return  Visibility.Hidden;
                    }
                    break;

                default:
                    break;
            }
            return Visibility.Visible;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private bool IsEditableReadingDay(TordeLio.OBTARO.DataEntities.ReadingType readingType, TordeLio.OBTARO.DataEntities.TankRunTicket tankRunTicket)
        {
            try
            {
                // A null or non-positive EditableDays means no editing window applies, so the
                // ticket stays editable. A blank EditableFromDateAttributeKey or a null ticket
                // also leaves it editable.
                if (readingType.EditableDays != null && readingType.EditableDays > 0)
                {
                    if (String.IsNullOrWhiteSpace(readingType.EditableFromDateAttributeKey) == false && tankRunTicket != null)
                    {

                        if (readingType.EditableFromDateAttributeKey.Equals("ReadingDate", StringComparison.InvariantCultureIgnoreCase) == false
                            && readingType.EditableFromDateAttributeKey.Equals("TicketDate", StringComparison.InvariantCultureIgnoreCase) == false)
                        {
                            // any other date attribute of the ticket
                            object value = typeof(TankRunTicket).GetProperty(readingType.EditableFromDateAttributeKey).GetValue(tankRunTicket);
                            // The key names a ticket property that is read by reflection, and its
                            // value must be a DateTime. A null value leaves the ticket editable. A
                            // missing property or a non-DateTime value throws, and the catch then
                            // returns true.
                            if (value != null)
                            {
                                DateTime fromDate = (DateTime)value;
                                DateTime currentDate = DateTime.Now;
                                currentDate = currentDate.Date;
                                fromDate = fromDate.Date;
                                // Both dates are cut to midnight, and editing is refused only when
                                // today is strictly after the start date plus EditableDays. With
                                // EditableDays 3 and a start on day 10, day 13 is still editable
                                // and day 14 is not.
                                if (currentDate.CompareTo(fromDate.AddDays((double)readingType.EditableDays)) == 1)
                                {
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                return true;
                            }

                        }
                        else
                        {
                            //when provided key is reading date or tkt date
                            if (tankRunTicket.TicketDate != null)
                            {
                                // Both of these keys read the ticket's TicketDate, and a null
                                // TicketDate leaves the ticket editable.
                                DateTime tktDtLocal = tankRunTicket.TicketDate.Value;
                                tktDtLocal = tktDtLocal.Date;
                                if (tktDtLocal.CompareTo(DateTime.MinValue.Date) == 1)
                                {
                                    //editibility constraints are applied only when the ticket date is after the minimum date
                                    tktDtLocal = DateTime.Now.Date;
                                    DateTime tktDatastart = tankRunTicket.TicketDate.Value.Date;
                                    // This uses the same strictly-after rule as the other-property
                                    // branch, counted from TicketDate.
                                    if (tktDtLocal.CompareTo(tktDatastart.AddDays((double)readingType.EditableDays)) == 1)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                                else
                                {
                                    return true;
                                }

                            }
                            else
                            {
                                return true;
                            }

                        }
                    }
                    else
                    {
                        return true;
                    }

                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {

                // Any exception is logged and treated as editable, so the control stays visible.
                Logger.Log(e.ToString(), System.Diagnostics.EventLogEntryType.Information);
                return true;


            }
        }
    }
}
