/*
 * Builds the readings list that the AuxReadings control shows for its attached stop object and
 * reading date. It also holds two helpers: one decides which attributes to show, and one resolves
 * the attribute that sets the editable-from date. FillGlobalReadingsData reads the stop object,
 * the reading date and a ReadingInfo from AttachedProperties. It copies matching readings from the
 * ReadingInfo passed in into that attached ReadingInfo, then returns a lazily evaluated, filtered
 * view of the attached lists, so the attached object is shared state that each call can change.
 * Custom reading types also pull in the previous reading and its typed values through the
 * business-layer classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TordeLio.OBTARO.BL.Impls;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using ObjectType = TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    ///     Interaction logic for AuxReadings.xaml
    /// </summary>
    public partial class AuxReadings : UserControl
    {
        #region FillGlobalData

        /// <summary>
        ///     Populates the global readings of the stop for the given reading type (currRdngType).
        /// </summary>
        private IEnumerable FillGlobalReadingsData(ReadingType currRdngType, ReadingInfo readingsInfo)
        {
            #region Attributes

            // The stop object supplies the StopID and StopObjectID that every filter and copy
            // below compares against.
            var stpObj = AttachedProperties.GetStopObject(this);
            // Taking .Date drops the time of day, so the custom-reading filters match any reading
            // on the same calendar day.
            var rdngDate = AttachedProperties.GetReadingDate(this).Date;
            // This attached ReadingInfo receives every Add below, and every returned sequence is
            // filtered from it. The readingsInfo argument is only read, apart from the StopID
            // overwrite in the custom merge.
            var objReadingInfo = AttachedProperties.GetReadingObj(this);

            #endregion Attributes

            #region Custom Reading

            // IsCustom.Value throws if IsCustom has no value. Only the value 1 takes this path,
            // and this path returns whatever the stop object's type is.
            if (currRdngType.IsCustom.Value == 1)
            {
                // The merge and previous-reading lookup run when the stored readings of the
                // object's day hold one of this entity (whatever its stop); otherwise the current
                // list is returned unchanged.
                if (readingsInfo.CustomReadings.CustomReadings.Any(
                    x => x.ObjectTypeID == currRdngType.ObjectTypeID.Value &&
                         x.ReadingEntityID == currRdngType.EntityID.Value))
                {
                    // Counts readings of this entity that the attached list already holds for this
                    // stop object and day. For example, with 2 here and 3 loaded the merge runs;
                    // with 3 and 3 it is skipped.
                    var cntExist =
                        objReadingInfo.CustomReadings.CustomReadings.Where(x => x.ObjectTypeID == currRdngType.ObjectTypeID.Value && x.StopObjectID == stpObj.StopObjectID && x.ReadingDate.Date == rdngDate)
                            .Count(x => x.ReadingEntityID == currRdngType.EntityID.Value);

                    // The loaded count is not filtered by stop object or date, only by object type
                    // and entity.
                    var cntDB =
                        readingsInfo.CustomReadings.CustomReadings.Where(x => x.ObjectTypeID == currRdngType.ObjectTypeID.Value)
                            .Count(x => x.ReadingEntityID == currRdngType.EntityID.Value);

                    // The merge runs only when the object's day's count of readings for this
                    // entity differs from the loaded count; equal counts are taken to mean the
                    // merge already happened, so repeated calls add nothing.
                    if (cntExist != cntDB)
                    {
                        // Walks every loaded reading of this entity, including those already in
                        // the attached list.
                        foreach (
                            var existingReading in
                                readingsInfo.CustomReadings.CustomReadings.Where(
                                    x =>
                                        x.ObjectTypeID == currRdngType.ObjectTypeID.Value &&
                                        x.ReadingEntityID == currRdngType.EntityID.Value))
                        {
                            // The StopID is overwritten on the loaded reading object itself, even
                            // when it is not added. Because the added objects are these same
                            // instances, merged readings in the attached list carry the current
                            // StopID, which the previous-reading check below depends on.
                            existingReading.StopID = stpObj.StopID;

                            // A reading counts as already present when its ReadingID is listed
                            // (ReadingNumber is numbered per object and day, so it is not compared).
                            if (
                                !objReadingInfo.CustomReadings.CustomReadings.Any(
                                    x => x.ReadingID == existingReading.ReadingID))
                            {
                                // The reading header is added first. Its values are then copied
                                // from each of the six typed value lists by matching ReadingID, so
                                // a reading with no values in a list simply gets none from it.
                                objReadingInfo.CustomReadings.CustomReadings.Add(existingReading);

                                foreach (var x in readingsInfo.CustomReadings.DecimalReadings
                                    .Where(x => x.ReadingID == existingReading.ReadingID))
                                {
                                    objReadingInfo.CustomReadings.DecimalReadings.Add(x);
                                }
                                foreach (var x in readingsInfo.CustomReadings.StringReadings
                                    .Where(x => x.ReadingID == existingReading.ReadingID))
                                {
                                    objReadingInfo.CustomReadings.StringReadings.Add(x);
                                }
                                foreach (var x in readingsInfo.CustomReadings.IntegerReadings
                                    .Where(x => x.ReadingID == existingReading.ReadingID))
                                {
                                    objReadingInfo.CustomReadings.IntegerReadings.Add(x);
                                }
                                foreach (var x in readingsInfo.CustomReadings.BitReadings
                                    .Where(x => x.ReadingID == existingReading.ReadingID))
                                {
                                    objReadingInfo.CustomReadings.BitReadings.Add(x);
                                }
                                foreach (var x in readingsInfo.CustomReadings.TextReadings
                                    .Where(x => x.ReadingID == existingReading.ReadingID))
                                {
                                    objReadingInfo.CustomReadings.TextReadings.Add(x);
                                }
                                foreach (var x in readingsInfo.CustomReadings.DateReadings
                                    .Where(x => x.ReadingID == existingReading.ReadingID))
                                {
                                    objReadingInfo.CustomReadings.DateReadings.Add(x);
                                }
                            }
                        }
                    }

                    // Reads the same attached stop object again. Its StopObjectID and
                    // StopObjectTypeID, with the day and the entity, key the previous-reading
                    // lookup.
                    var currentStopObject = AttachedProperties.GetStopObject(this);

                    var cob = new CustomObjectBL();
                    // Each .Value in the arguments throws if that nullable ID is empty. The lookup
                    // runs on every call that reaches here, whether or not the merge ran.
                    var prevEvent = cob.GetPreviousReading(
                        currentStopObject.StopObjectID.Value,
                        currentStopObject.StopObjectTypeID.Value,
                        rdngDate,
                        currRdngType.EntityID.Value);

                    // A failed lookup or a null result skips the previous reading, and the method
                    // still returns this entity's readings below.
                    if (prevEvent.Success && prevEvent.Result != null)
                    {
                        // The previous reading is added only when no reading in the attached list
                        // has its StopID. Because merged readings were given the current StopID, a
                        // previous reading from the current stop is not added once such readings
                        // are present.
                        if (
                            objReadingInfo.CustomReadings.CustomReadings.FirstOrDefault(
                                item => item.StopID == prevEvent.Result.StopID) == null)
                        {
                            objReadingInfo.CustomReadings.CustomReadings.Add(prevEvent.Result);

                            // Values of the previous reading are fetched from the database per
                            // value type: decimal, integer, date, bit and string.
                            var decimalReadingsPrevious = new CustomDecimalObjectBL().GetEntitiesFromDB(prevEvent.Result);
                            var integerReadingsPrevious = new CustomIntegerObjectBL().GetEntitiesFromDB(prevEvent.Result);
                            var dateReadingsPrevious = new CustomDateObjectBL().GetEntitiesFromDB(prevEvent.Result);
                            var bitReadingsPrevious = new CustomBitObjectBL().GetEntitiesFromDB(prevEvent.Result);
                            var stringReadingsPrevious = new CustomStringObjectBL().GetEntitiesFromDB(prevEvent.Result);

                            // Each fetched set is added only when the call returned an object,
                            // reported success and produced at least one item. Count() enumerates
                            // the result to test this.
                            if (decimalReadingsPrevious != null && decimalReadingsPrevious.Success &&
                                decimalReadingsPrevious.Result != null && decimalReadingsPrevious.Result.Count() > 0) 
                            {
                                objReadingInfo.CustomReadings.DecimalReadings.AddRange(decimalReadingsPrevious.Result);   
                            }
                            if (integerReadingsPrevious != null && integerReadingsPrevious.Success &&
                                integerReadingsPrevious.Result != null && integerReadingsPrevious.Result.Count() > 0)
                            {
                                objReadingInfo.CustomReadings.IntegerReadings.AddRange(integerReadingsPrevious.Result);
                            }
                            if (dateReadingsPrevious != null && dateReadingsPrevious.Success &&
                                dateReadingsPrevious.Result != null && dateReadingsPrevious.Result.Count() > 0)
                            {
                                objReadingInfo.CustomReadings.DateReadings.AddRange(dateReadingsPrevious.Result);
                            }
                            if (bitReadingsPrevious != null && bitReadingsPrevious.Success &&
                                bitReadingsPrevious.Result != null && bitReadingsPrevious.Result.Count() > 0)
                            {
                                objReadingInfo.CustomReadings.BitReadings.AddRange(bitReadingsPrevious.Result);
                            }
                            if (stringReadingsPrevious != null && stringReadingsPrevious.Success &&
                                stringReadingsPrevious.Result != null && stringReadingsPrevious.Result.Count() > 0)
                            {
                                objReadingInfo.CustomReadings.StringReadings.AddRange(stringReadingsPrevious.Result);
                            }
                        }
                    }
                }

                // Only this entity's readings of the object's day are listed (not the previous
                // reading, nor another object's or day's).
                return objReadingInfo.CustomReadings.CustomReadings.Where(
                    x => x.ObjectTypeID == currRdngType.ObjectTypeID.Value && x.ReadingEntityID == currRdngType.EntityID.Value &&
                         x.StopObjectID == stpObj.StopObjectID && x.ReadingDate.Date == rdngDate);
            }

            #endregion Custom Reading

            #region Well Reading

            // Object types are matched against the enum member names, ignoring case under the
            // current culture. Each non-custom branch follows the same pattern: a conditional
            // copy, then a filter on the current StopID.
            if (stpObj.StopObjectType.Equals(ObjectType.Well.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // The copy runs when the loaded list has a reading from another stop and the
                // attached list has none for this stop. Example: loaded wells with StopID 5 and 7,
                // current stop 5, attached list empty; the reading with StopID 7 is copied, and
                // the returned view lists the attached wells with StopID 5, here none.
                if (readingsInfo.WellLists.Wells.Any(x => x.StopID != stpObj.StopID) &&
                    !objReadingInfo.WellLists.Wells.Any(x => x.StopID == stpObj.StopID))
                {
                    foreach (var existingReading in readingsInfo.WellLists.Wells.Where(x => x.StopID != stpObj.StopID))
                        objReadingInfo.WellLists.Wells.Add(existingReading);
                }

                // Where is deferred, so the sequence reflects the attached list at the moment the
                // caller enumerates it, not at return.
                return objReadingInfo.WellLists.Wells.Where(x => x.StopID == stpObj.StopID);
            }

            #endregion Well Reading

            #region Tank Reading

            // Tank readings are split by the reading type's EntityRealName, each kept in its own
            // attached list.
            if (stpObj.StopObjectType.Equals(ObjectType.Tank.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                #region Single Phase Oil Type

                if (currRdngType.EntityRealName.Equals(ReadingObjectType.SinglePhaseOilTank.ToString(),
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    if (readingsInfo.TankLists.SinglePhaseOilTankReadings.Any(x => x.StopID != stpObj.StopID) &&
                        !objReadingInfo.TankLists.SinglePhaseOilTankReadings.Any(x => x.StopID == stpObj.StopID))
                    {
                        foreach (
                            var existingReading in
                                readingsInfo.TankLists.SinglePhaseOilTankReadings.Where(
                                    x => x.StopID != stpObj.StopID))
                            objReadingInfo.TankLists.SinglePhaseOilTankReadings.Add(existingReading);
                    }

                    return
                        objReadingInfo.TankLists.SinglePhaseOilTankReadings.Where(
                            x => x.StopID == stpObj.StopID);
                }

                #endregion Single Phase Oil Type

                #region Single Phase Water Type

                if (currRdngType.EntityRealName.Equals(ReadingObjectType.SinglePhaseWaterTank.ToString(),
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    if (readingsInfo.TankLists.SinglePhaseWaterTankReadings.Any(x => x.StopID != stpObj.StopID) &&
                        !objReadingInfo.TankLists.SinglePhaseWaterTankReadings.Any(x => x.StopID == stpObj.StopID))
                    {
                        foreach (
                            var existingReading in
                                readingsInfo.TankLists.SinglePhaseWaterTankReadings.Where(
                                    x => x.StopID != stpObj.StopID))
                            objReadingInfo.TankLists.SinglePhaseWaterTankReadings.Add(existingReading);
                    }

                    return
                        objReadingInfo.TankLists.SinglePhaseWaterTankReadings.Where(
                            x => x.StopID == stpObj.StopID);
                }

                #endregion Single Phase Water Type

                #region Dual Phase Type

                // Any entity name other than the two single-phase tank names lands in the
                // dual-phase oil/water list.
                if (readingsInfo.TankLists.DualPhaseOilWaterTankReadings.Any(x => x.StopID != stpObj.StopID) &&
                    !objReadingInfo.TankLists.DualPhaseOilWaterTankReadings.Any(x => x.StopID == stpObj.StopID))
                {
                    foreach (
                        var existingReading in
                            readingsInfo.TankLists.DualPhaseOilWaterTankReadings.Where(
                                x => x.StopID != stpObj.StopID))
                        objReadingInfo.TankLists.DualPhaseOilWaterTankReadings.Add(existingReading);
                }

                return
                    objReadingInfo.TankLists.DualPhaseOilWaterTankReadings.Where(
                        x => x.StopID == stpObj.StopID);

                #endregion Dual Phase Type
            }

            #endregion Tank Reading

            #region Meter Reading

            // A meter whose entity name matches none of the three meter names leaves this block
            // without returning. Because the equipment test is an else-if of this one, it then
            // reaches the final null.
            if (stpObj.StopObjectType.Equals(ObjectType.Meter.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                #region LACT Meter

                if (currRdngType.EntityRealName.Equals(ReadingObjectType.LACT.ToString(),
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    if (readingsInfo.MeterLists.LACTMeters.Any(x => x.StopID != stpObj.StopID) &&
                        !objReadingInfo.MeterLists.LACTMeters.Any(x => x.StopID == stpObj.StopID))
                    {
                        foreach (var existingReading in readingsInfo.MeterLists.LACTMeters.Where(
                            x => x.StopID != stpObj.StopID))
                            objReadingInfo.MeterLists.LACTMeters.Add(existingReading);
                    }

                    return objReadingInfo.MeterLists.LACTMeters.Where(x => x.StopID == stpObj.StopID);
                }

                #endregion LACT Meter

                #region Digital Meter Gas Type

                if (currRdngType.EntityRealName.Equals(ReadingObjectType.GasDigitalMeter.ToString(),
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    if (readingsInfo.MeterLists.DigitalMeterGasReadings.Any(x => x.StopID != stpObj.StopID) &&
                        !objReadingInfo.MeterLists.DigitalMeterGasReadings.Any(x => x.StopID == stpObj.StopID))
                    {
                        foreach (
                            var existingReading in
                                readingsInfo.MeterLists.DigitalMeterGasReadings.Where(x => x.StopID != stpObj.StopID))
                            objReadingInfo.MeterLists.DigitalMeterGasReadings.Add(existingReading);
                    }

                    return
                        objReadingInfo.MeterLists.DigitalMeterGasReadings.Where(x => x.StopID == stpObj.StopID);
                }

                #endregion Digital Meter Gas Type

                #region Digital Meter Oil/Water Type

                if (currRdngType.EntityRealName.Equals(ReadingObjectType.OilWaterDigitalMeter.ToString(),
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    if (
                        readingsInfo.MeterLists.DigitalMeterOilWaterReadings.Any(x => x.StopID != stpObj.StopID) &&
                        !objReadingInfo.MeterLists.DigitalMeterOilWaterReadings.Any(x => x.StopID == stpObj.StopID))
                    {
                        foreach (
                            var existingReading in
                                readingsInfo.MeterLists.DigitalMeterOilWaterReadings.Where(
                                    x => x.StopID != stpObj.StopID))
                            objReadingInfo.MeterLists.DigitalMeterOilWaterReadings.Add(existingReading);
                    }

                    return
                        objReadingInfo.MeterLists.DigitalMeterOilWaterReadings.Where(x => x.StopID == stpObj.StopID);
                }

                #endregion Digital Meter Oil/Water Type
            }

            #endregion Meter Reading

            #region Equipment Reading

            else if (stpObj.StopObjectType.Equals(ObjectType.Equipment.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                #region Equipment Type

                // Equipment readings are returned only when the entity name is also Equipment; any
                // other name ends in the final null.
                if (currRdngType.EntityRealName.Equals(ReadingObjectType.Equipment.ToString(),
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    if (readingsInfo.EquipmentLists.EquipmentReadings.Any(x => x.StopID != stpObj.StopID) &&
                        !objReadingInfo.EquipmentLists.EquipmentReadings.Any(x => x.StopID == stpObj.StopID))
                    {
                        foreach (
                            var existingReading in
                                readingsInfo.EquipmentLists.EquipmentReadings.Where(x => x.StopID != stpObj.StopID))
                            objReadingInfo.EquipmentLists.EquipmentReadings.Add(existingReading);
                    }

                    return
                        objReadingInfo.EquipmentLists.EquipmentReadings.Where(x => x.StopID == stpObj.StopID);
                }

                #endregion Equipment Type
            }

            #endregion Equipment Reading

            // Callers get null, not an empty sequence, for an unmatched object type or an
            // unmatched meter or equipment entity name.
            return null;
        }

        #endregion FillGlobalData

        #region CanShowAttr

        /// <summary>
        /// With downtime present, attr is not looked at, and only the three downtime detail
        /// properties are hidden. Without downtime, a property is shown only when its name equals
        /// attr, ignoring case.
        /// </summary>
        private bool CanShowAttr(string attr, string prop, bool isdowntimePresent)
        {
            // The names are lowercase because prop is lowercased before the exact-match lookup.
            var lst = new List<string>() { "downtime", "downtimereason", "downtimesubreason", "downtimecomments" };
            if (isdowntimePresent)
            {
                // Example: "DownTimeReason" is not "DownTime", is in the list and starts with
                // "DownTime", so all three tests fail and the method returns false. "Pressure" is
                // not in the list, so it returns true, as does "DownTime" itself.
                if (prop.Equals("DownTime", StringComparison.CurrentCultureIgnoreCase) ||
                    !(lst.Exists(x => x.Equals(prop.ToLower()))) ||
                    !prop.StartsWith("DownTime", StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            else if (attr.Equals(prop, StringComparison.CurrentCultureIgnoreCase))
                return true;

            return false;
        }

        #endregion CanShowAttr

        #region FetchEditableFromDateAttributeID

        /// <summary>
        /// Fills EditableFromDateAttributeID only when it is missing or not positive. An ID that is
        /// already positive is never replaced.
        /// </summary>
        private void FetchEditableFromDateAttributeID(List<AttributeInfo> allAttrs, ref ReadingType currRdngType)
        {
            if (!currRdngType.EditableFromDateAttributeID.HasValue ||
                currRdngType.EditableFromDateAttributeID.Value <= 0)
            {
                var entityViewId = currRdngType.EntityViewID;
                var editableFromDateAttributeKey = currRdngType.EditableFromDateAttributeKey;
                // The match needs the attribute's EntityViewID to equal the reading type's, and
                // its AttributeName to equal EditableFromDateAttributeKey, ignoring case under the
                // invariant culture.
                foreach (var attr in
                    allAttrs.Where(x =>
                    {
                        if (x.EntityViewID.HasValue)
                        {
                            // entityViewId.Value throws if the reading type has no EntityViewID.
                            // It is only evaluated for attributes whose own EntityViewID has a
                            // value, so a list with no such attributes never throws here.
                            if (x.EntityViewID.Value == entityViewId.Value)
                            {
                                return x.AttributeName.Equals(editableFromDateAttributeKey, StringComparison.InvariantCultureIgnoreCase);
                            }
                        }

                        return false;
                    }))
                {
                    // Every match is assigned in turn, so the last matching attribute wins. With
                    // no match the ID stays as it was, and a match whose AttributeID is empty
                    // throws on .Value.
                    currRdngType.EditableFromDateAttributeID = attr.AttributeID.Value;
                }
            }
        }

        #endregion FetchEditableFromDateAttributeID
    }
}
