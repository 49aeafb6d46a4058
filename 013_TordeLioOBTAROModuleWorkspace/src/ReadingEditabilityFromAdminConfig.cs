/*
 * Works out the date from which a reading counts as editable, using the date attribute an admin
 * configured on its reading type. ReadingDataToCalculateEditableFromConfig first takes from the
 * workspace view model only the reading list that the type's entity needs, or the custom readings
 * and their date values for a custom type. ExtractEditableFromDateValue then finds the one reading
 * on the given date and reads the configured date from it: by reflection on the entity property
 * for standard types, or by attribute ID for custom ones. DateTime.MinValue is returned when no
 * date is found.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace TordeLio.OBTAROModule.Workspace
{
    #region ReadingEditabilityFromAdminConfig
    public class ReadingEditabilityFromAdminConfig
    {
        #region ExtractEditableFromDateValue
        /// <summary>
        /// Lookups use Single, so a date with no matching reading or with more than one throws
        /// InvalidOperationException out to the caller, since nothing here catches it.
        /// </summary>
        public static DateTime ExtractEditableFromDateValue(WorkspaceViewViewModel wsvvm,DateTime readingDate, ReadingType readingType)
        {
            ReadingDataToCalculateEditableReading readingDataToCalculateEditable = ReadingDataToCalculateEditableFromConfig(wsvvm,readingType);
            DateTime editableFromDateValue = DateTime.MinValue;
            if (readingDataToCalculateEditable.IsCustom)
            {
                // This is the ID resolved from the selected attributes by the config method, and
                // it is used only for the DateReadings lookup below.
                long editableFromDateAttributeId = readingDataToCalculateEditable.EditableFromDateAttributeKeyId;
                // Custom readings must match the full timestamp, not just the day. The ID is
                // looked up before the ReadingDate/TicketDate shortcut, so even those keys need
                // exactly one reading at that exact time.
                long readingId = readingDataToCalculateEditable.CustomReading.CustomReadings.Single(r => r.ReadingDate.CompareTo(readingDate) == 0).ReadingID.Value;
                // ReadingDate and TicketDate give the reading's own date, as in
                // ReadingEditabilityConverter.
                if (readingType.EditableFromDateAttributeKey.ToString().Equals("ReadingDate", StringComparison.InvariantCultureIgnoreCase) ||
                    readingType.EditableFromDateAttributeKey.ToString().Equals("TicketDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    return readingDate;
                }
                if (readingDataToCalculateEditable.CustomReading.DateReadings.Count > 0)
                {
                    // Takes the value stored for this reading under the configured attribute's ID.
                    // When none exists the result stays DateTime.MinValue.
                    DateReading dr = readingDataToCalculateEditable.CustomReading.DateReadings.SingleOrDefault(dr1 => dr1.ReadingID.Value == readingId && dr1.AttributeID.Value == editableFromDateAttributeId);
                    if (dr != null)
                    {
                        editableFromDateValue = dr.Value.Value;
                    } 
                }
                return editableFromDateValue;
            }
            // The configured key is used as a property name on the entity types below, so it must
            // name a DateTime or nullable DateTime property. If GetProperty finds none it returns
            // null and the GetValue call throws.
            string editableFromDateAttributeKey = readingType.EditableFromDateAttributeKey.ToString();
            object value;
            // The name was lowercased by the config method, which is why the labels are lowercase.
            // Entity names it fills but that have no case here, such as welltestreading and
            // downtimeevent, leave the result at DateTime.MinValue.
            switch (readingDataToCalculateEditable.ReadingTypeEntityName.ToLower())
            {
                case "equipmentreading":
                    // Standard readings match on the calendar day only through CompareDates, so
                    // two readings on the same day make Single throw.
                    EquipmentReading equipReading = readingDataToCalculateEditable.EquipmentReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(EquipmentReading).GetProperty(editableFromDateAttributeKey).GetValue(equipReading);
                    if (value != null)
                    {
                        // A null property value leaves the MinValue default instead of reaching
                        // the cast.
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "singlephasewatertankreading":
                    SinglePhaseWaterTankReading swtr = readingDataToCalculateEditable.SinglePhaseWaterTankReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(SinglePhaseWaterTankReading).GetProperty(editableFromDateAttributeKey).GetValue(swtr);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "singlephaseoiltankreading":
                    SinglePhaseOilTankReading soil = readingDataToCalculateEditable.SinglePhaseOilTankReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(SinglePhaseOilTankReading).GetProperty(editableFromDateAttributeKey).GetValue(soil);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "dualphaseoilwatertankreading":
                    DualPhaseOilWaterTankReading dowr = readingDataToCalculateEditable.DualPhaseOilWaterTankReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(DualPhaseOilWaterTankReading).GetProperty(editableFromDateAttributeKey).GetValue(dowr);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "tankrunticket":
                    TankRunTicket _trt = readingDataToCalculateEditable.TankRunTickets.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(TankRunTicket).GetProperty(editableFromDateAttributeKey).GetValue(_trt);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "digitalmetergasreading":
                    DigitalMeterGasReading dmg = readingDataToCalculateEditable.DigitalMeterGasReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(DigitalMeterGasReading).GetProperty(editableFromDateAttributeKey).GetValue(dmg);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "digitalmeteroilwaterreading":
                    DigitalMeterOilWaterReading dmowr = readingDataToCalculateEditable.DigitalMeterOilWaterReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(DigitalMeterOilWaterReading).GetProperty(editableFromDateAttributeKey).GetValue(dmowr);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "lactmeterreading":
                    LactMeterReading lmr = readingDataToCalculateEditable.LACTMeters.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(LactMeterReading).GetProperty(editableFromDateAttributeKey).GetValue(lmr);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "meterlactticket":
                    MeterLactTicket mgr = readingDataToCalculateEditable.LACTTickets.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(MeterLactTicket).GetProperty(editableFromDateAttributeKey).GetValue(mgr);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "odometermeterreading":
                    OdoMeterReading odmr = readingDataToCalculateEditable.OdoMeterReadings.Single(r => CompareDates(r.ReadingDate, readingDate));

                    value = typeof(OdoMeterReading).GetProperty(editableFromDateAttributeKey).GetValue(odmr);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
                case "wellreading":
                    // WellReading.ReadingDate is nullable, and .Value throws for any scanned well
                    // reading that has no date.
                    WellReading wellReading = readingDataToCalculateEditable.WellReadings.Single(r => CompareDates(r.ReadingDate.Value, readingDate));

                    value = typeof(WellReading).GetProperty(editableFromDateAttributeKey).GetValue(wellReading);
                    if (value != null)
                    {
                        editableFromDateValue = (DateTime)value;
                    }
                    break;
            }
            return editableFromDateValue;
        }
        #endregion
        #region ReadingDataToCalculateEditableFromConfig
        /// <summary>
        /// Builds the container that ExtractEditableFromDateValue reads from, copying a reference
        /// to just the list this reading type needs; the other lists are not set here.
        /// </summary>
        static ReadingDataToCalculateEditableReading ReadingDataToCalculateEditableFromConfig(WorkspaceViewViewModel wsvvm,ReadingType readingType)
        {
            // Only selected attributes of this reading type and entity view are kept, and they are
            // used only for the custom attribute lookup. This query runs outside the try, so a
            // failure here reaches the caller.
            List<AttributeInfo> extrmAttributeList = (from x in wsvvm.obtaroData.AllAttrs
                                                      where x.EntityViewID == readingType.EntityViewID && x.ReadingTypeID == readingType.EntityID && x.IsSelected == 1
                                                      select x).ToList();

            ReadingDataToCalculateEditableReading readingDataToCalculateEditable = new ReadingDataToCalculateEditableReading();
            try
            {
                // A null IsCustom, or any value other than 1, takes the standard path below.
                if (readingType.IsCustom.HasValue)
                {
                    if (readingType.IsCustom.Value == 1)
                    {
                        readingDataToCalculateEditable.IsCustom = true;
                        readingDataToCalculateEditable.CustomReading.CustomReadings = wsvvm.ObjReadings.CustomReadings.CustomReadings;
                        // ReadingDate and TicketDate are resolved from the reading itself, so for
                        // them neither the date readings nor the attribute ID are needed.
                        if (!readingType.EditableFromDateAttributeKey.ToString().Equals("ReadingDate", StringComparison.InvariantCultureIgnoreCase) &&
                            !readingType.EditableFromDateAttributeKey.ToString().Equals("TicketDate", StringComparison.InvariantCultureIgnoreCase))
                        {
                            readingDataToCalculateEditable.CustomReading.DateReadings = wsvvm.ObjReadings.CustomReadings.DateReadings;
                            // Attribute names match case-insensitively. If none matches, the ID is
                            // left unset; if several match, SingleOrDefault throws and the catch
                            // logs it.
                            AttributeInfo ai = extrmAttributeList.SingleOrDefault(x => x.AttributeName.Equals(readingType.EditableFromDateAttributeKey.ToString(), StringComparison.InvariantCultureIgnoreCase));
                            if (ai != null)
                            {
                                readingDataToCalculateEditable.EditableFromDateAttributeKeyId = ai.AttributeID.Value;
                            }
                        }
                        // Returns early, so ReadingTypeEntityName stays unset for custom types;
                        // the caller checks IsCustom first and never reads it for them.
                        return readingDataToCalculateEditable;
                    }
                }
                // Stored lowercased so the caller's switch can compare against lowercase labels.
                readingDataToCalculateEditable.ReadingTypeEntityName = readingType.EntityRealName.ToLower();
                switch (readingType.EntityRealName.ToLower())
                {
                    case "equipmentreading":
                        readingDataToCalculateEditable.EquipmentReadings = wsvvm.ObjReadings.EquipmentLists.EquipmentReadings;
                        break;
                    case "welltestreading":
                        readingDataToCalculateEditable.WellTests = wsvvm.ObjReadings.WellLists.WellTests;
                        break;
                    case "downtimeevent":
                        readingDataToCalculateEditable.DownTimeEvents = wsvvm.ObjReadings.WellLists.DownTimeEvents;
                        break;
                    case "singlephasewatertankreading":
                        readingDataToCalculateEditable.SinglePhaseWaterTankReadings = wsvvm.ObjReadings.TankLists.SinglePhaseWaterTankReadings;
                        break;
                    case "singlephaseoiltankreading":
                        readingDataToCalculateEditable.SinglePhaseOilTankReadings = wsvvm.ObjReadings.TankLists.SinglePhaseOilTankReadings;
                        break;
                    case "dualphaseoilwatertankreading":
                        readingDataToCalculateEditable.DualPhaseOilWaterTankReadings = wsvvm.ObjReadings.TankLists.DualPhaseOilWaterTankReadings;
                        break;
                    case "tankrunticket":
                        readingDataToCalculateEditable.TankRunTickets = wsvvm.ObjReadings.TankLists.TankRunTickets;
                        break;
                    case "digitalmetergasreading":
                        readingDataToCalculateEditable.DigitalMeterGasReadings = wsvvm.ObjReadings.MeterLists.DigitalMeterGasReadings;
                        break;
                    case "digitalmeteroilwaterreading":
                        readingDataToCalculateEditable.DigitalMeterOilWaterReadings = wsvvm.ObjReadings.MeterLists.DigitalMeterOilWaterReadings;
                        break;
                    case "lactmeterreading":
                        readingDataToCalculateEditable.LACTMeters = wsvvm.ObjReadings.MeterLists.LACTMeters;
                        break;
                    case "meterlactticket":
                        readingDataToCalculateEditable.LACTTickets = wsvvm.ObjReadings.MeterLists.LACTTickets;
                        break;
                    case "odometermeterreading":
                        readingDataToCalculateEditable.OdoMeterReadings = wsvvm.ObjReadings.MeterLists.OdoMeterReadings;
                        break;
                    case "wellreading":
                        readingDataToCalculateEditable.WellReadings = wsvvm.ObjReadings.WellLists.Wells;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the partly filled container is still
                // returned to the caller.
                Logger.Log("Workspace View Model | Exception creating Readings object to calculate editability", EventLogEntryType.Error, ex);
            }
            return readingDataToCalculateEditable;
        }
        #endregion

        /// <summary>
        /// Compares calendar days only and ignores time of day, so a reading at 08:00 and one at
        /// 17:30 on the same day match.
        /// </summary>
        static bool CompareDates(DateTime date1, DateTime date2)
        {
            if (date1.Date.CompareTo(date2.Date) == 0)
            {
                return true;
            }
            return false;
        }
    }
    #endregion
}
