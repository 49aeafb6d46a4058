/*
 * Decides whether a reading row can be edited, from a multi-binding whose nine values arrive in a
 * fixed order. The order is: the reading start date at 0, the reading date at 1, the data input
 * method ID at 2, the user and reading authority level IDs at 3 and 4, an admin flag at 5, an
 * editable-days count at 6, an editable-from key at 7 and the reading data at 8. Convert ANDs four
 * private checks, and each check treats DependencyProperty.UnsetValue inputs as passing. Picklist
 * lookups use the shared PickListData, and the editable-from date may be read off a reading entity
 * by reflection. Exceptions are logged and leave the row editable.
 */
using AutoMapper.Internal;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    public class ReadingEditabilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // This cast runs before any check, so a missing or non-bool admin value throws
                // into the catch below and the row counts as editable.
                var isAdmin = (bool)values[5];

                //Note: Order of values sent with converter is very important
                // If we have custom ReadingType, then accordingly bind it or else replace it with other Converter

                if (values[1] == DependencyProperty.UnsetValue
                    && values[2] == DependencyProperty.UnsetValue
                    && values[3] == DependencyProperty.UnsetValue
                    && values[4] == DependencyProperty.UnsetValue)
                {
                    // When none of the values from index 1 to 4 is bound, the row is editable
                    // whatever the other values hold.
                    return true;
                }


                // All four rules must pass; the authority rule is skipped when the admin flag
                // is true.
                return CompareDates(values[0], values[1])
                    && ValidateDataInputMethodId(values[2])
                    && (isAdmin || ValidateAuthorityLevelID(values[3], values[4]))
                    && CompareEditableFromDateAndReadingStartDate(values[0], values[1], values[6], values[7], values[8]);
            }
            catch(Exception ex)
            {
                // Any failure in the checks, such as a bad cast, a First or Single with no match
                // or a missing property, is logged and reports the row as editable.
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                return true;
            }
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("");
        }

        /// <summary>
        /// Compares the dates.
        /// </summary>
        /// <param name="date1">The date1.</param>
        /// <param name="date2">The date2.</param>
        /// <returns></returns>
        private bool CompareDates(object date1, object date2)
        {
            if (date1 == DependencyProperty.UnsetValue
                || date2 == DependencyProperty.UnsetValue)
            {
                return true;
            }
            // The window comes from the NoOfEditableReadingDays app setting. An empty or missing
            // setting means 5 days, and a non-numeric one makes Convert.ToInt32 throw.
            var noOfDaysString = ConfigurationManager.AppSettings["NoOfEditableReadingDays"];

            var noOfDays = string.IsNullOrWhiteSpace(noOfDaysString) ? 5 : System.Convert.ToInt32(noOfDaysString);

            var possibleDate = ((DateTime)date1).AddDays(-noOfDays).Date;

            var dateToCompare = ((DateTime)date2).Date;

            // The comparison is strict and uses dates only. With date1 on day D and 5 days,
            // possibleDate is D-5, so date2 must fall on D-4 or later, and D-5 itself fails.
            return dateToCompare.CompareTo(possibleDate) > 0;
        }

        /// <summary>
        /// Validates the data input method id.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns></returns>
        private bool ValidateDataInputMethodId(object val)
        {
            if (val == DependencyProperty.UnsetValue || val == null)
            {
                return true;
            }
            // First throws when no entry is named manual, ignoring case, and on the next line it
            // throws when no entry has the given ID. That exception ends in Convert's catch, which
            // returns true.
            var manualDataInput = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase));

            var meta = PickListData.DataInputMeta.First(a => a.MetaDataID.Equals((long)val));

            if (manualDataInput == null || meta == null)
            {
                return true;
            }

            // Methods ranked at or above manual pass, and a missing VALUE counts as 0. With manual
            // at 2, a method whose VALUE is 3 passes and one whose VALUE is 1 fails.
            return (meta.VALUE.HasValue ? meta.VALUE.Value : 0) >= (manualDataInput.VALUE.HasValue ? manualDataInput.VALUE.Value : 0);
        }

        /// <summary>
        /// Validates the authority level ID.
        /// </summary>
        /// <param name="userAuthLevel">The user authentication level.</param>
        /// <param name="readingAuthLevel">The reading authentication level.</param>
        /// <returns></returns>
        private bool ValidateAuthorityLevelID(object userAuthLevel, object readingAuthLevel)
        {

            if (userAuthLevel == DependencyProperty.UnsetValue
                || userAuthLevel == null
                || readingAuthLevel == DependencyProperty.UnsetValue
                || readingAuthLevel == null)
            {
                return true;
            }

            // An id absent from the list leaves uMeta or rMeta null, and the row is not editable.
            var meta = PickListData.AuthLevelMeta;
            MetaData uMeta = meta.FirstOrDefault(x => x.MetaDataID.Value == (long)userAuthLevel);
            MetaData rMeta = meta.FirstOrDefault(x => x.MetaDataID.Value == (long)readingAuthLevel);

            // A lower VALUE ranks higher here. A user level with VALUE 1 may edit a reading at
            // level 2, while a user at 3 may not.
            return uMeta != null && rMeta != null && uMeta.VALUE.Value <= rMeta.VALUE.Value;
        }

        /// <summary>
        /// Checks that the date the reading becomes editable from lies within editableDays of
        /// readingStartDate. Convert passes values[0], [1], [6], [7] and [8] in that order.
        /// </summary>
        private bool CompareEditableFromDateAndReadingStartDate(object readingStartDate, object readingDate, object editableDays, object editableFromDateKey, object readingDataToCalculateEditableReading)
        {
            if (readingStartDate == DependencyProperty.UnsetValue
                || readingDate == DependencyProperty.UnsetValue
                || editableFromDateKey == DependencyProperty.UnsetValue)
            {
                return true;
            }

            // editableDays must be a boxed int whenever the three checked values are bound;
            // anything else throws here, and Convert turns that into editable.
            var noOfDays = (int)editableDays;

            // An empty key, or a day count of zero or less, switches this rule off.
            if (!string.IsNullOrWhiteSpace(editableFromDateKey.ToNullSafeString()) && noOfDays > 0)
            {
                var possibleDate = ((DateTime)readingStartDate).AddDays(-noOfDays).Date;

                DateTime editableFromDate;
                // The ReadingDate and TicketDate keys use the row's own reading date; any other
                // key names a date property looked up in the reading data.
                if (editableFromDateKey.ToString().Equals("ReadingDate") || editableFromDateKey.ToString().Equals("TicketDate"))
                {
                    editableFromDate = (DateTime)readingDate;
                }
                else
                {
                    if (readingDataToCalculateEditableReading == DependencyProperty.UnsetValue)
                    {
                        return true;
                    }

                    ReadingDataToCalculateEditableReading readingsToCalculateEditability = (ReadingDataToCalculateEditableReading)readingDataToCalculateEditableReading;

                    editableFromDate = ExtractEditableFromDateValue(readingsToCalculateEditability, (DateTime)readingDate, editableFromDateKey.ToString());
                }

                // Unlike CompareDates, this bound is inclusive. With 3 days and a start on day D,
                // an editable-from date on D-3 passes and D-4 fails, so a DateTime.MinValue left
                // by the extraction fails.
                return editableFromDate.Date.CompareTo(possibleDate) >= 0;

            }
            return true;
        }

        /// <summary>
        /// Finds the reading that matches readingDate in the collection for this reading type.
        /// Returns the date named by editableFromDateKey, or DateTime.MinValue when no date is
        /// found.
        /// </summary>
        private DateTime ExtractEditableFromDateValue(ReadingDataToCalculateEditableReading readingsToCalculateEditability, DateTime readingDate, string editableFromDateKey)
        {
            DateTime editableFromDate = DateTime.MinValue;
            object value;
            if (readingsToCalculateEditability.IsCustom)
            {
                long editableFromDateAttributeId = readingsToCalculateEditability.EditableFromDateAttributeKeyId;
                // Custom readings match on the exact ReadingDate, time included. Single throws
                // when none or several match, and the exception reaches Convert's catch.
                long readingId = readingsToCalculateEditability.CustomReading.CustomReadings.Single(r => r.ReadingDate.CompareTo(readingDate) == 0).ReadingID.Value;
                if (readingsToCalculateEditability.CustomReading.DateReadings.Count > 0)
                {
                    // The date comes from the DateReading tied to both that reading ID and the
                    // configured attribute; when there is none, MinValue is returned.
                    DateReading dateReading = readingsToCalculateEditability.CustomReading.DateReadings.SingleOrDefault(dr => dr.ReadingID.Value == readingId && dr.AttributeID.Value == editableFromDateAttributeId);
                    if (dateReading != null)
                    {
                        editableFromDate = dateReading.Value.Value;
                    }
                }



                return editableFromDate;
            }

            // Built-in types are chosen by lower-cased entity name, and a name not listed here
            // returns MinValue.
            switch (readingsToCalculateEditability.ReadingTypeEntityName.ToLower())
            {
                case "equipmentreading":
                    // Each case matches on calendar date only, through the DateTime overload of
                    // CompareDates, and Single needs exactly one reading on that day.
                    var equipmentReading = readingsToCalculateEditability.EquipmentReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    // Reflection reads the property named by the key, so the key must match a
                    // property of the entity exactly. A null property value leaves MinValue, and a
                    // non-DateTime value makes the cast throw.
                    value = typeof(EquipmentReading).GetProperty(editableFromDateKey).GetValue(equipmentReading);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "singlephasewatertankreading":
                    var singlePhaseWaterTankReading = readingsToCalculateEditability.SinglePhaseWaterTankReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(SinglePhaseWaterTankReading).GetProperty(editableFromDateKey).GetValue(singlePhaseWaterTankReading);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "singlephaseoiltankreading":
                    var singlePhaseOilTankReading = readingsToCalculateEditability.SinglePhaseOilTankReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(SinglePhaseOilTankReading).GetProperty(editableFromDateKey).GetValue(singlePhaseOilTankReading);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "dualphaseoilwatertankreading":
                    var dualPhaseOilWaterTankReadings = readingsToCalculateEditability.DualPhaseOilWaterTankReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(DualPhaseOilWaterTankReading).GetProperty(editableFromDateKey).GetValue(dualPhaseOilWaterTankReadings);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "tankrunticket":
                    var tankRunTickets = readingsToCalculateEditability.TankRunTickets.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(TankRunTicket).GetProperty(editableFromDateKey).GetValue(tankRunTickets);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "digitalmetergasreading":
                    var digitalMeterGasReading = readingsToCalculateEditability.DigitalMeterGasReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(DigitalMeterGasReading).GetProperty(editableFromDateKey).GetValue(digitalMeterGasReading);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "digitalmeteroilwaterreading":
                    var digitalMeterOilWaterReading = readingsToCalculateEditability.DigitalMeterOilWaterReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(DigitalMeterOilWaterReading).GetProperty(editableFromDateKey).GetValue(digitalMeterOilWaterReading);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "lactmeterreading":
                    var lactMeterReading = readingsToCalculateEditability.LACTMeters.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(LactMeterReading).GetProperty(editableFromDateKey).GetValue(lactMeterReading);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "meterlactticket":
                    var meterLactTicket = readingsToCalculateEditability.LACTTickets.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(MeterLactTicket).GetProperty(editableFromDateKey).GetValue(meterLactTicket);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "odometermeterreading":
                    var odoMeterReading = readingsToCalculateEditability.OdoMeterReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(OdoMeterReading).GetProperty(editableFromDateKey).GetValue(odoMeterReading);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
                case "wellreading":
                    // WellReading's ReadingDate is nullable and is unwrapped with .Value inside
                    // the predicate, so a well reading with no date throws while Single scans.
                    var wellReading = readingsToCalculateEditability.WellReadings.Single(r => CompareDates(r.ReadingDate.Value, readingDate));

                    value = typeof(WellReading).GetProperty(editableFromDateKey).GetValue(wellReading);

                    if (value != null)
                    {
                        editableFromDate = (DateTime)value;
                    }
                    break;
            }

            return editableFromDate;
        }

        /// <summary>
        /// This overload, used by the switch, is true when both values fall on the same calendar
        /// day, ignoring times. The object overload above is a different check based on a window of
        /// days.
        /// </summary>
        private bool CompareDates(DateTime date1, DateTime date2)
        {
            return date1.Date.CompareTo(date2.Date) == 0;
        }
    }
}
