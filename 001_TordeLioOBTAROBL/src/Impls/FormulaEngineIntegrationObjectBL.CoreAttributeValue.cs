/*
 * Looks up one numeric attribute for a reading by finding the matching row in preloaded reading
 * lists and reading the attribute by name through reflection. The method branches on the reading
 * type's object type name and entity name, each case tied to one list inside allReadings. It reads
 * the key (ReadingNumber, or TicketID for tank run tickets) from ReadingObj by reflection and
 * keeps the first list row with an equal key. It returns that row's attribute, null when no row
 * matches, and 0 when the type is custom or no branch applies.
 */
using System;
using System.Linq;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : Interfaces.IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// Three results are possible: 0 (type not marked non-custom, or no entity branch matched),
        /// null (branch matched but no row found), or the reflected attribute. ReadingObj only
        /// supplies the key property. attrInfo.AttributeName must name a property on the list row
        /// type, and its value must cast to decimal?.
        /// </summary>
        private decimal? _GetCoreAttributeValue(
            object ReadingObj,
            DataEntities.AttributeInfo attrInfo,
            DataEntities.ReadingType readingType,
            Model.ModelExt.ReadingInfo allReadings
        )
        {
            // Starts at 0, not null, so a caller can tell "no branch applied" (0) from "branch
            // applied but no matching row" (null).
            decimal? value = 0;
            // Only types whose IsCustom is exactly 0 are resolved here. A null IsCustom or any
            // non-zero value skips every lookup and returns the initial 0.
            if (readingType.IsCustom.HasValue && readingType.IsCustom == 0)
            {
                // string.Equals is ordinal and case-sensitive, so "well" does not match.
                // ObjectTypeName and EntityRealName must be non-null once reached, or the Equals
                // call throws NullReferenceException.
                if (readingType.ObjectTypeName.Equals("Well"))
                {
                    // An unknown entity name under "Well" matches no inner branch, so value stays
                    // 0.
                    if (readingType.EntityRealName.Equals("WellReading"))
                    {
                        // The same filter runs twice. The first FirstOrDefault only checks that a
                        // row exists, and the second fetches that same first row to read the
                        // attribute. Lifted equality on long? means a null ReadingNumber on
                        // ReadingObj matches rows whose ReadingNumber is also null. Example:
                        // ReadingObj.ReadingNumber = 42 and Wells holds rows 41 and 42; row 42 is
                        // chosen and its AttributeName property is returned.
                        value = allReadings.WellLists.Wells.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.WellLists.Wells.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }
                    else if (readingType.EntityRealName.Equals("WellTestReading"))
                    {
                        // Like the well lookup, but rows with IsDeleted equal to 1 are excluded. A
                        // null IsDeleted counts as not deleted. Example: two tests with
                        // ReadingNumber 5, the first with IsDeleted 1 and the second with null,
                        // give the second test's value.
                        value = allReadings.WellLists.WellTests.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber") && (x.IsDeleted != 1 || x.IsDeleted == null))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.WellLists.WellTests.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber") && (x.IsDeleted != 1 || x.IsDeleted == null))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }


                }
                else if (readingType.ObjectTypeName.Equals("Tank"))
                {
                    // Each tank entity name maps to its own list in allReadings.TankLists. An
                    // unlisted name leaves value at 0.
                    if (readingType.EntityRealName.Equals("SinglePhaseOilTankReading"))
                    {
                        // Single-phase oil tank readings are matched on ReadingNumber only, with
                        // no IsDeleted filter.
                        value = allReadings.TankLists.SinglePhaseOilTankReadings.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.TankLists.SinglePhaseOilTankReadings.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }
                    else if (readingType.EntityRealName.Equals("SinglePhaseWaterTankReading"))
                    {
                        // Same pattern as the oil tank case, against the water tank list.
                        value = allReadings.TankLists.SinglePhaseWaterTankReadings.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.TankLists.SinglePhaseWaterTankReadings.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }
                    else if (readingType.EntityRealName.Equals("DualPhaseOilWaterTankReading"))
                    {
                        // Dual-phase tank readings use the same ReadingNumber match as the
                        // single-phase cases.
                        value = allReadings.TankLists.DualPhaseOilWaterTankReadings.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.TankLists.DualPhaseOilWaterTankReadings.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }
                    else if (readingType.EntityRealName.Equals("TankRunTicket"))
                    {
                        // Run tickets are keyed on TicketID instead of ReadingNumber, so
                        // ReadingObj must expose a TicketID property. Deleted tickets (IsDeleted
                        // == 1) are skipped. Example: ReadingObj.TicketID = 7 with tickets 7
                        // (IsDeleted 1) and 7 (IsDeleted null) returns the second ticket's
                        // attribute.
                        value = allReadings.TankLists.TankRunTickets.Where(
                            x =>
                                x.TicketID == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "TicketID") && (x.IsDeleted != 1 || x.IsDeleted == null))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.TankLists.TankRunTickets.Where(
                                        x =>
                                            x.TicketID ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "TicketID") && (x.IsDeleted != 1 || x.IsDeleted == null))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }

                }
                else if (readingType.ObjectTypeName.Equals("Meter"))
                {
                    // Meter entity names select among four meter lists. An unmatched name leaves
                    // 0.
                    if (readingType.EntityRealName.Equals("DigitalMeterGASReading"))
                    {
                        // Gas meter readings are matched on ReadingNumber. The entity name string
                        // uses "GAS" in upper case, and the ordinal comparison requires that exact
                        // casing.
                        value = allReadings.MeterLists.DigitalMeterGasReadings.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.MeterLists.DigitalMeterGasReadings.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }
                    else if (readingType.EntityRealName.Equals("DigitalMeterOilWaterReading"))
                    {
                        // Oil/water meter readings use the same ReadingNumber lookup with no
                        // deletion filter.
                        value = allReadings.MeterLists.DigitalMeterOilWaterReadings.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.MeterLists.DigitalMeterOilWaterReadings.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }
                    else if (readingType.EntityRealName.Equals("LACTMeterReading"))
                    {
                        // The entity name "LACTMeterReading" selects the LACTMeters list, matched
                        // on ReadingNumber.
                        value = allReadings.MeterLists.LACTMeters.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.MeterLists.LACTMeters.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }
                    else if (readingType.EntityRealName.Equals("MeterLACTTicket"))
                    {
                        // LACT tickets are matched on ReadingNumber, unlike tank run tickets, and
                        // rows with IsDeleted == 1 are excluded.
                        value = allReadings.MeterLists.LACTTickets.Where(
                            x =>
                                x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber") && (x.IsDeleted != 1 || x.IsDeleted == null))
                            .FirstOrDefault() != null
                            ? (decimal?)
                                Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                    allReadings.MeterLists.LACTTickets.Where(
                                        x =>
                                            x.ReadingNumber ==
                                            (long?)
                                                Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber") && (x.IsDeleted != 1 || x.IsDeleted == null))
                                        .FirstOrDefault(),
                                    attrInfo.AttributeName)
                            : null;
                    }

                }
                else if (readingType.EntityRealName.Equals("EquipmentReading"))
                {
                    // This branch is reached only when the object type is none of Well, Tank or
                    // Meter. It tests the entity name alone, so any other object type with entity
                    // "EquipmentReading" uses the equipment list. Any other combination returns 0.
                    value = allReadings.EquipmentLists.EquipmentReadings.Where(
                        x =>
                            x.ReadingNumber == (long?)Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                        .FirstOrDefault() != null
                        ? (decimal?)
                            Common.Utils.ObjReflectionHelper.GetValueForProperty(
                                allReadings.EquipmentLists.EquipmentReadings.Where(
                                    x =>
                                        x.ReadingNumber ==
                                        (long?)
                                            Common.Utils.ObjReflectionHelper.GetValueForProperty(ReadingObj, "ReadingNumber"))
                                    .FirstOrDefault(),
                                attrInfo.AttributeName)
                        : null;
                }
            }

            // value holds 0, null or the reflected attribute, depending on which branch ran and
            // whether a row matched.
            return value;
        }


    }
}
