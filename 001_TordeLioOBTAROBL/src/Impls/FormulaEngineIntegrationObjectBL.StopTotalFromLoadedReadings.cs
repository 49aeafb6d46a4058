/*
 * Sums one attribute over the readings already loaded in memory for a single stop and day, without
 * querying storage again. The sum covers the stop's objects, taken from StopNStopObjects, or the
 * stop's custom reading headers. System reading types are routed by object type and entity name to
 * one typed list in ReadingInfo. The attribute is read from each row by property name through
 * ObjReflectionHelper. Any other reading type sums the custom decimal or integer values linked to
 * the stop's custom readings for that day.
 */
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Enums;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        #region Utilities
        /// <summary>
        /// Returns zero when no branch matches the reading type, entity name or attribute data
        /// type, or when no row passes the filters.
        /// </summary>
        private decimal _GetStopTotalValueFromGlobalReadings(ReadingType readingType, AttributeInfo attrInfo,
                            long stopID, DateTime dateTime, TordeLio.OBTARO.Model.ModelExt.ReadingInfo allReadings)
        {
            decimal dReadingValue = default(decimal);
            // Drops the time of day, so a call at 14:30 compares against midnight. Readings
            // filtered by ReadingDate with == therefore match only when stored with a zero time
            // part.
            dateTime = dateTime.Date;
            // A null IsCustom fails HasValue and falls through to the custom-reading branch, as
            // does any value other than System.
            if (readingType.IsCustom.HasValue && readingType.IsCustom == (long)ReadingTypeSource.System)
            {
                // An object is included when StopNStopObjects[stopID] contains its ID. Rows with a
                // null attribute value are skipped by Sum, and an empty match sums to zero.
                if (readingType.ObjectTypeName.Equals("Well"))
                {
                    // Well tests are filtered on RecordDate and exclude rows flagged deleted.
                    // Plain well readings have no deleted check.
                    if (readingType.EntityRealName.Equals("WellReading"))
                        dReadingValue = allReadings.WellLists.Wells.Where(x => x.ReadingDate == dateTime && StopNStopObjects[stopID].Contains(x.WellID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                    else if (readingType.EntityRealName.Equals("WellTestReading"))
                        dReadingValue = allReadings.WellLists.WellTests.Where(x => x.RecordDate == dateTime && x.IsDeleted != (long)TruthValue.True && StopNStopObjects[stopID].Contains(x.WellID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                }
                else if (readingType.ObjectTypeName.Equals("Tank"))
                {
                    // Run tickets below compare TicketDate by its date part, because a ticket can
                    // carry a time of day. A ticket with a null TicketDate is skipped in that
                    // comparison.
                    if (readingType.EntityRealName.Equals("SinglePhaseOilTankReading"))
                        dReadingValue = allReadings.TankLists.SinglePhaseOilTankReadings.Where(x => x.ReadingDate == dateTime && StopNStopObjects[stopID].Contains(x.TankID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                    else if (readingType.EntityRealName.Equals("SinglePhaseWaterTankReading"))
                        dReadingValue = allReadings.TankLists.SinglePhaseWaterTankReadings.Where(x => x.ReadingDate == dateTime && StopNStopObjects[stopID].Contains(x.TankID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                    else if (readingType.EntityRealName.Equals("DualPhaseOilWaterTankReading"))
                        dReadingValue = allReadings.TankLists.DualPhaseOilWaterTankReadings.Where(x => x.ReadingDate == dateTime && StopNStopObjects[stopID].Contains(x.TankID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                    else if (readingType.EntityRealName.Equals("TankRunTicket"))
                        dReadingValue = allReadings.TankLists.TankRunTickets.Where(x => x.TicketDate.HasValue && x.TicketDate.Value.Date == dateTime.Date && x.IsDeleted != (long)TruthValue.True && StopNStopObjects[stopID].Contains(x.TankID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                }
                else if (readingType.ObjectTypeName.Equals("Meter"))
                {
                    // LACT tickets are matched by TicketDate and skip deleted rows, in the same
                    // way as tank run tickets. Meter readings match on ReadingDate only.
                    // EquipmentReading is tested for any object type other than Well, Tank and
                    // Meter.
                    if (readingType.EntityRealName.Equals("DigitalMeterGASReading"))
                        dReadingValue = allReadings.MeterLists.DigitalMeterGasReadings.Where(x => x.ReadingDate == dateTime && StopNStopObjects[stopID].Contains(x.DigitalMeterID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                    else if (readingType.EntityRealName.Equals("DigitalMeterOilWaterReading"))
                        dReadingValue = allReadings.MeterLists.DigitalMeterOilWaterReadings.Where(x => x.ReadingDate == dateTime && StopNStopObjects[stopID].Contains(x.DigitalMeterID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                    else if (readingType.EntityRealName.Equals("LACTMeterReading"))
                        dReadingValue = allReadings.MeterLists.LACTMeters.Where(x => x.ReadingDate == dateTime && StopNStopObjects[stopID].Contains(x.MeterID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                    else if (readingType.EntityRealName.Equals("MeterLACTTicket"))
                        dReadingValue = allReadings.MeterLists.LACTTickets.Where(x => x.TicketDate.HasValue && x.TicketDate.Value.Date == dateTime.Date && x.IsDeleted != (long)TruthValue.True && StopNStopObjects[stopID].Contains(x.MeterID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
                }
                else if (readingType.EntityRealName.Equals("EquipmentReading"))
                    dReadingValue = allReadings.EquipmentLists.EquipmentReadings.Where(x => x.ReadingDate == dateTime && StopNStopObjects[stopID].Contains(x.EquipmentID)).Sum(x => (decimal?)ObjReflectionHelper.GetValueForProperty(x, attrInfo.AttributeName)) ?? decimal.Zero;
            }
            else
            {
                // Collects the IDs of the custom reading headers for this stop and day into a set.
                // The value lists below are then matched by membership in that set rather than by
                // date.
                var hSetReadingIDs = new HashSet<long>(allReadings.CustomReadings.CustomReadings.Where(x => x.ReadingDate == dateTime && x.StopID == stopID).ToList().Select(x => x.ReadingID.Value).Distinct());
                // Only values whose AttributeID equals this attribute's and that carry a value are
                // summed. For example, headers R1 and R2 with decimal values 2.5 and 4 give 6.5.
                // Data types other than "decimal" and "int" leave the result at zero.
                if (attrInfo.AttributeDataType.Equals("decimal"))
                    dReadingValue = (decimal)allReadings.CustomReadings.DecimalReadings.Where(x => hSetReadingIDs.Contains(x.ReadingID.Value) && x.AttributeID.Equals(attrInfo.AttributeID) && x.Value.HasValue).Sum(x => x.Value.Value);
                else if (attrInfo.AttributeDataType.Equals("int"))
                    dReadingValue = (decimal)allReadings.CustomReadings.IntegerReadings.Where(x => hSetReadingIDs.Contains(x.ReadingID.Value) && x.AttributeID.Equals(attrInfo.AttributeID) && x.Value.HasValue).Sum(x => x.Value.Value);
            }
            // Holds the default zero unless one branch above assigned a sum.
            return dReadingValue;
        }       
        #endregion
    }
}
