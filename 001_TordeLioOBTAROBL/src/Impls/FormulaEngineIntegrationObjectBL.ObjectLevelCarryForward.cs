/*
 * Carries attribute values onto one reading of an object from the latest earlier qualifying
 * reading of that same object, then pushes the result on to later readings. ObjectLevelCF first
 * picks a source reading by reading type, searching fullReadings and then rdngsOutsideWindow if
 * nothing is found there. It then gathers every reading of the object from the source through the
 * current reading and sorts them by date and time. It calls CarryForward on each neighbouring
 * pair, so a value filled into one reading serves as the source for the next, and finally hands
 * the last reading to PushMassCF. fullReadings is shared state: the custom path may add detail
 * rows to it, and the carry-forward calls work on the reading objects it holds.
 */
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// For a reading in the list, finds the latest reading before the reading, and saves the value of the attributes, if they are null, into the current reading.
        /// If no reading is there, nothing to do.
        /// Only will do the CF operation to subsequent readings if the value of attribute has changed from the past.
        /// This is to ensure the CF chain does not break because of intermediate entity level CF objects
        /// </summary>
        /// <returns>True if the CF happened for subsequent readings, false if CF did not happen for subsequent readings because either there is no subsequent reading or the values did not change</returns>
        public bool ObjectLevelCF(object currentReading, ReadingInfo fullReadings, IFDGData obtaRoData, ReadingType rdngType, bool overrideValue = false, bool isAuthLevelOn = false, long authLevelID = -1, bool isFromAutoCF = false, List<AttributeInfo> allAttrs = null,
            ReadingInfo rdngsOutsideWindow = null, StopObject sobj = null)
        {
            // Set when the outside-window search is used. For custom readings this happens only
            // when that search finds something; for the other types it happens whenever the search
            // runs. It decides only whether the source is appended to the chain after the switch,
            // and is not the value returned.
            bool retVal = false;
            // Stays null when no earlier qualifying reading exists. subReadings then stays empty,
            // and the method returns false without calling CarryForward or logging.
            var sourceReading = null as object;
            // Will hold the source, every reading between it and the current reading, and the
            // current reading itself. An empty list skips the whole carry-forward step.
            var subReadings = new List<object>();
            // Becomes true as soon as any CarryForward call on a pair reports true; this flag, not
            // retVal, is what the method returns.
            bool shouldRecalAgain = false;

            // Input-method IDs are looked up by lower-cased name. Each of the three names must
            // exist in DataInpMethods, because FirstOrDefault yields null otherwise and MetaDataID
            // is then read from null. The source searches below accept only the manual and SCADA
            // IDs, so a reading with any other input method is never picked as the source.
            var DIntakeMetadataID = obtaRoData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("carryforward")).MetaDataID;
            var ScadaDinpMetadataID = obtaRoData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("scada")).MetaDataID;
            var ManualDinpMetadataID = obtaRoData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("manual")).MetaDataID;
            // An IsCustom value of 1 selects the custom-reading path. Any other value falls
            // through to the named entity types in the default branch.
            var CustomReadingEntityID = rdngType.IsCustom;

            // Each branch fills sourceReading and subReadings from the list that matches the
            // reading type. The steps after the switch work only on these two variables, so they
            // are the same for every type.
            switch (CustomReadingEntityID)
            {
                // The custom list holds readings of every custom entity type, so matching needs
                // both ReadingEntityID and StopObjectID rather than one object key.
                case 1:
                    {
                        // currentReading must be a CustomReading here, or the cast throws.
                        var reading = (TordeLio.OBTARO.DataEntities.CustomReading)currentReading;

                        // Picks the latest reading that meets all of these: strictly earlier in
                        // date and time than the current one, same entity and stop object,
                        // ShouldSync neither -1 nor 2, and entered manually or by SCADA. Ties on
                        // date and time go to the most recently created. For example, two 09:00
                        // readings created at 09:05 and 09:20 give the 09:20 one, so CreatedOn
                        // must have a value.
                        sourceReading = fullReadings.CustomReadings.CustomReadings
                            .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                        && x.ReadingEntityID == rdngType.EntityID
                                        && x.StopObjectID == reading.StopObjectID
                                        && (x.ShouldSync != -1 && x.ShouldSync != 2)
                                        && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                        )
                            .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).ThenByDescending(x => x.CreatedOn.Value.Ticks).FirstOrDefault();
                        // The outside-window readings are searched only when the window itself has
                        // no qualifying earlier reading.
                        if (sourceReading == null && rdngsOutsideWindow != null)
                        {
                            // This search filters only by date and time and by input method. It
                            // breaks no ties on CreatedOn, so among readings at the same moment
                            // the first in list order wins.
                            sourceReading = rdngsOutsideWindow.CustomReadings.CustomReadings
                            .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                        && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                        )
                            .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).FirstOrDefault();
                            if (sourceReading != null)
                            {
                                // A true value here marks that the source reading came from
                                // outside the window. The check before the carry-forward loop then
                                // adds the source reading to the readings to carry forward, using
                                // the detail rows added below to fullReadings.
                                retVal = true;
                                //It can so happen a source reading be there, but the sRF contain no CR at all for this reading type.Then, we should add the reading level details of source reading,
                                //so that the CF works right. Else, the CF will not at all work, since source reading will be outside window, and so not there in the list, then nothing can be done
                                fullReadings.CustomReadings.DecimalReadings.AddRange(rdngsOutsideWindow.CustomReadings.DecimalReadings.Where(x => x.ReadingID == (long)sourceReading.GetValueForProperty("ReadingID")));
                                // Each detail list is matched on the source's ReadingID, which is
                                // read again through GetValueForProperty for every row tested.
                                fullReadings.CustomReadings.IntegerReadings.AddRange(rdngsOutsideWindow.CustomReadings.IntegerReadings.Where(x => x.ReadingID == (long)sourceReading.GetValueForProperty("ReadingID")));
                                fullReadings.CustomReadings.DateReadings.AddRange(rdngsOutsideWindow.CustomReadings.DateReadings.Where(x => x.ReadingID == (long)sourceReading.GetValueForProperty("ReadingID")));
                                fullReadings.CustomReadings.BitReadings.AddRange(rdngsOutsideWindow.CustomReadings.BitReadings.Where(x => x.ReadingID == (long)sourceReading.GetValueForProperty("ReadingID")));
                                fullReadings.CustomReadings.StringReadings.AddRange(rdngsOutsideWindow.CustomReadings.StringReadings.Where(x => x.ReadingID == (long)sourceReading.GetValueForProperty("ReadingID")));
                                fullReadings.CustomReadings.TextReadings.AddRange(rdngsOutsideWindow.CustomReadings.TextReadings.Where(x => x.ReadingID == (long)sourceReading.GetValueForProperty("ReadingID")));
                            }
                        }
                        // Without a source nothing is collected, and the method ends with an empty
                        // chain.
                        if (sourceReading != null)
                        {
                            // The range is inclusive at both ends and filters only on entity and
                            // stop object, not on input method or ShouldSync. Readings that were
                            // themselves carried forward therefore stay in the chain. Example: a
                            // source at 08:00, a carried-forward reading at 10:00 and the current
                            // reading at 12:00 give [08:00, 10:00, 12:00]. Another reading at
                            // exactly the source's time also falls inside.
                            subReadings = fullReadings.CustomReadings.CustomReadings
                            .Where(x => (x.ReadingEntityID == rdngType.EntityID
                                        && x.StopObjectID == reading.StopObjectID)
                                        && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) >= ((TordeLio.OBTARO.DataEntities.CustomReading)sourceReading).ReadingDate.GetRdngDateWithTimePortion(((TordeLio.OBTARO.DataEntities.CustomReading)sourceReading).ReadingTime)
                                        && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) <= reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime)
                                        )
                                        .ToList<object>();
                        }
                        break;
                    }
                // Non-custom types are chosen by EntityRealName, ignoring case. A name that
                // matches none of the six below leaves sourceReading null and subReadings empty,
                // so nothing is carried forward.
                default:
                    {
                        // Wells are matched on WellID. Each branch below follows the same three
                        // steps: search inside the window, fall back to outside it, then collect
                        // the range.
                        if (rdngType.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The current well reading's ReadingDate is read through .Value, so it
                            // must carry a date. Readings in the list without a date are skipped
                            // by the HasValue checks.
                            var reading = (TordeLio.OBTARO.DataEntities.WellReading)currentReading;

                            // Well readings have a nullable ReadingDate; a well reading in the list
                            // whose date is null is skipped.
                            sourceReading = fullReadings.WellLists.Wells
                                .Where(x => x.ReadingDate.HasValue && (x.ReadingDate.Value.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.Value.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && (x.WellID == reading.WellID)
                                            && (x.ShouldSync != -1 && x.ShouldSync != 2)
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.Value.GetRdngDateWithTimePortion(x.ReadingTime)).ThenByDescending(x => x.CreatedOn.Value.Ticks).FirstOrDefault();
                            // Reached only when the well list had no earlier manual or SCADA
                            // reading for this well that passes the ShouldSync check.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // Only date and time and input method are filtered here, and the
                                // latest match wins with no CreatedOn tie-break.
                                sourceReading = rdngsOutsideWindow.WellLists.Wells
                                .Where(x => (x.ReadingDate.Value.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.Value.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.Value.GetRdngDateWithTimePortion(x.ReadingTime)).FirstOrDefault();
                                // This is set to true whenever the outside-window search runs,
                                // whether or not it finds a reading. If it finds none, the method
                                // still returns false because no readings are collected.
                                retVal = true;
                            }
                            //we could be doing CF for an empty well reading.IE one that just has default values, but no real well reading
                            //then there shoud be no error because, there is no reading details here--- though it makes no sense to do CF for an empty reading
                            if (sourceReading != null)
                            {
                                // The range is taken from fullReadings only. A source found
                                // outside the window therefore is not in this list; that path
                                // has set retVal and the source is added after the switch.
                                subReadings = fullReadings.WellLists.Wells
                                .Where(x => (x.WellID == reading.WellID) && x.ReadingDate.HasValue
                                            && x.ReadingDate.Value.GetRdngDateWithTimePortion(x.ReadingTime) >= ((TordeLio.OBTARO.DataEntities.WellReading)sourceReading).ReadingDate.Value.GetRdngDateWithTimePortion(((TordeLio.OBTARO.DataEntities.WellReading)sourceReading).ReadingTime)
                                            && x.ReadingDate.Value.GetRdngDateWithTimePortion(x.ReadingTime) <= reading.ReadingDate.Value.GetRdngDateWithTimePortion(reading.ReadingTime)
                                            )
                                            .ToList<object>();
                            }
                        }
                        else if (rdngType.EntityRealName.Equals("DualPhaseOilWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Dual-phase tank readings are keyed by TankID. currentReading must be
                            // of this type, or the cast throws.
                            var reading = (TordeLio.OBTARO.DataEntities.DualPhaseOilWaterTankReading)currentReading;

                            // Same rule as the other types: strictly earlier, same tank,
                            // ShouldSync not -1 or 2, manual or SCADA, newest date and time first,
                            // then newest CreatedOn.
                            sourceReading = fullReadings.TankLists.DualPhaseOilWaterTankReadings
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && x.TankID == reading.TankID
                                            && (x.ShouldSync != -1 && x.ShouldSync != 2)
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).ThenByDescending(x => x.CreatedOn.Value.Ticks).FirstOrDefault();
                            // The fallback runs only when the tank list inside the window gave
                            // nothing.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // This search is filtered only by date and time and by input
                                // method.
                                sourceReading = rdngsOutsideWindow.TankLists.DualPhaseOilWaterTankReadings
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).FirstOrDefault();
                                // Set even when the fallback finds nothing. In that case the range
                                // below is skipped, the chain stays empty, and false is returned.
                                retVal = true;
                            }
                            // Collects the tank's readings from the source's date and time up to
                            // the current one, inclusive, with no input-method filter.
                            if (sourceReading != null)
                            {
                                subReadings = fullReadings.TankLists.DualPhaseOilWaterTankReadings
                                .Where(x => (x.TankID == reading.TankID)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) >= ((TordeLio.OBTARO.DataEntities.DualPhaseOilWaterTankReading)sourceReading).ReadingDate.GetRdngDateWithTimePortion(((TordeLio.OBTARO.DataEntities.DualPhaseOilWaterTankReading)sourceReading).ReadingTime)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) <= reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime)
                                            )
                                            .ToList<object>();
                            }
                        }
                        else if (rdngType.EntityRealName.Equals("SinglePhaseOilTankReading", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Single-phase oil tank readings are keyed by TankID as well.
                            var reading = (TordeLio.OBTARO.DataEntities.SinglePhaseOilTankReading)currentReading;
                            // Latest earlier manual or SCADA reading of the same tank with
                            // ShouldSync not -1 or 2; ties go to the newest CreatedOn.
                            sourceReading = fullReadings.TankLists.SinglePhaseOilTankReadings
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && x.TankID == reading.TankID
                                            && (x.ShouldSync != -1 && x.ShouldSync != 2)
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).ThenByDescending(x => x.CreatedOn.Value.Ticks).FirstOrDefault();
                            // Outside-window lookup used only when the inside search returned
                            // null.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // Matched on date and time and input method only.
                                sourceReading = rdngsOutsideWindow.TankLists.SinglePhaseOilTankReadings
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).FirstOrDefault();
                                // Marks the fallback as used, so a found source is appended to the
                                // chain after the switch.
                                retVal = true;
                            }
                            if (sourceReading != null)
                            {
                                // Inclusive range from source to current for this tank, taken from
                                // fullReadings only.
                                subReadings = fullReadings.TankLists.SinglePhaseOilTankReadings
                                .Where(x => (x.TankID == reading.TankID)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) >= ((TordeLio.OBTARO.DataEntities.SinglePhaseOilTankReading)sourceReading).ReadingDate.GetRdngDateWithTimePortion(((TordeLio.OBTARO.DataEntities.SinglePhaseOilTankReading)sourceReading).ReadingTime)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) <= reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime)
                                            )
                                            .ToList<object>();
                            }
                        }
                        else if (rdngType.EntityRealName.Equals("SinglePhaseWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Single-phase water tank readings, keyed by TankID.
                            var reading = (TordeLio.OBTARO.DataEntities.SinglePhaseWaterTankReading)currentReading;

                            // Same selection rule as the other tank types, including the CreatedOn
                            // tie-break.
                            sourceReading = fullReadings.TankLists.SinglePhaseWaterTankReadings
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && x.TankID == reading.TankID
                                            && (x.ShouldSync != -1 && x.ShouldSync != 2)
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).ThenByDescending(x => x.CreatedOn.Value.Ticks).FirstOrDefault();
                            // The fallback applies only when nothing qualified inside the window.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // Filtered by date and time and input method only.
                                sourceReading = rdngsOutsideWindow.TankLists.SinglePhaseWaterTankReadings
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).FirstOrDefault();
                                // Set whether or not the fallback found a reading.
                                retVal = true;
                            }
                            if (sourceReading != null)
                            {
                                // The chain covers every reading of this tank from the source's
                                // moment through the current one.
                                subReadings = fullReadings.TankLists.SinglePhaseWaterTankReadings
                                .Where(x => (x.TankID == reading.TankID)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) >= ((TordeLio.OBTARO.DataEntities.SinglePhaseWaterTankReading)sourceReading).ReadingDate.GetRdngDateWithTimePortion(((TordeLio.OBTARO.DataEntities.SinglePhaseWaterTankReading)sourceReading).ReadingTime)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) <= reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime)
                                            )
                                            .ToList<object>();
                            }
                        }
                        else if (rdngType.EntityRealName.Equals("LACTMeterReading", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // LACT meter readings are keyed by MeterID; the configured name is
                            // matched case-insensitively against the LactMeterReading type.
                            var reading = (TordeLio.OBTARO.DataEntities.LactMeterReading)currentReading;
                            // Latest earlier manual or SCADA reading of the same meter with
                            // ShouldSync not -1 or 2; ties go to the newest CreatedOn.
                            sourceReading = fullReadings.MeterLists.LACTMeters
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && x.MeterID == reading.MeterID
                                            && (x.ShouldSync != -1 && x.ShouldSync != 2)
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).ThenByDescending(x => x.CreatedOn.Value.Ticks).FirstOrDefault();
                            // Searched only when the meter list inside the window had no source.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // Matched on date and time and input method only.
                                sourceReading = rdngsOutsideWindow.MeterLists.LACTMeters
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).FirstOrDefault();
                                // Set whenever this fallback runs.
                                retVal = true;
                            }
                            if (sourceReading != null)
                            {
                                // Inclusive range of this meter's readings between source and
                                // current.
                                subReadings = fullReadings.MeterLists.LACTMeters
                                .Where(x => x.MeterID == reading.MeterID
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) >= ((TordeLio.OBTARO.DataEntities.LactMeterReading)sourceReading).ReadingDate.GetRdngDateWithTimePortion(((TordeLio.OBTARO.DataEntities.LactMeterReading)sourceReading).ReadingTime)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) <= reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime)
                                            )
                                            .ToList<object>();
                            }
                        }
                        else if (rdngType.EntityRealName.Equals("DigitalMeterGasReading", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Digital gas meter readings are keyed by DigitalMeterID.
                            var reading = (TordeLio.OBTARO.DataEntities.DigitalMeterGasReading)currentReading;
                            // Same selection rule as the other types, on DigitalMeterID.
                            sourceReading = fullReadings.MeterLists.DigitalMeterGasReadings
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && x.DigitalMeterID == reading.DigitalMeterID
                                            && (x.ShouldSync != -1 && x.ShouldSync != 2)
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).ThenByDescending(x => x.CreatedOn.Value.Ticks).FirstOrDefault();
                            // Fallback to the outside-window list when nothing qualified inside.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // Filtered by date and time and input method only.
                                sourceReading = rdngsOutsideWindow.MeterLists.DigitalMeterGasReadings
                                .Where(x => (x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) < reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime))
                                            && (x.DataInputMethodID == ManualDinpMetadataID || x.DataInputMethodID == ScadaDinpMetadataID)
                                            )
                                .OrderByDescending(x => x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime)).FirstOrDefault();
                                // Set whether the fallback finds a source or not.
                                retVal = true;
                            }
                            if (sourceReading != null)
                            {
                                // Inclusive range of this digital meter's readings from the source
                                // to the current reading.
                                subReadings = fullReadings.MeterLists.DigitalMeterGasReadings
                                .Where(x => (x.DigitalMeterID == reading.DigitalMeterID)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) >= ((TordeLio.OBTARO.DataEntities.DigitalMeterGasReading)sourceReading).ReadingDate.GetRdngDateWithTimePortion(((TordeLio.OBTARO.DataEntities.DigitalMeterGasReading)sourceReading).ReadingTime)
                                            && x.ReadingDate.GetRdngDateWithTimePortion(x.ReadingTime) <= reading.ReadingDate.GetRdngDateWithTimePortion(reading.ReadingTime)
                                            )
                                            .ToList<object>();
                            }
                        }
                        break;
                    }
            }
            // Any branch that found its source outside the window adds that source here, since
            // it is not in the list taken from fullReadings.
            if (retVal && sourceReading != null && !subReadings.Contains(sourceReading))
            {
                // Adding the outside-window source puts it into the chain, so the loop below
                // carries its values into the first reading inside the window. Every reading in
                // the range is at or after the source, so the sort that follows places the source
                // at or near the front.
                subReadings.Add(sourceReading);
            }
            // An empty chain means no source was found; then no CarryForward or PushMassCF call is
            // made and no log line is written.
            if (subReadings.Count > 0)
            {
                // The chain is sorted from oldest to newest, with dates and times read through
                // reflection. ReadingDate must unbox to a DateTime, so a null date fails the cast.
                // OrderBy is stable, so readings at the same moment keep their list order.
                subReadings = subReadings.OrderBy(x => ((DateTime)x.GetValueForProperty("ReadingDate")).GetRdngDateWithTimePortion(((x.GetValueForProperty("ReadingTime")).ToString()))).ToList<object>();
                // Starting at index 1 pairs each reading with the one before it. With [A, B, C],
                // CarryForward runs A to B and then B to C. Because B is filled before it acts as
                // the source for C, a value in A can reach C. A chain of one reading makes no
                // calls.
                for (int i = 1; i < subReadings.Count; i++)
                {
                    // The values are saved into the reading objects but not written through the
                    // DAL here. Past readings are not overridden.
                    if (CarryForward(subReadings[i - 1], subReadings.ElementAt(i), rdngType, obtaRoData, fullReadings, overrideExisting: false, authLevelID: authLevelID,
                        isAuthLevelOn: false, allAttrs: allAttrs, allRdngTypes: obtaRoData.ReadingTypes.ToList<ReadingType>(), sobj: sobj))
                    {
                        // Once any pair reports true, the flag stays true; later pairs cannot
                        // reset it.
                        shouldRecalAgain = true;
                    }
                }
                //now do push CF
                if (subReadings.Count > 1)
                {
                    // Only the last reading, which is the current one, is pushed on to the
                    // readings after it, in the reading objects as well.
                    PushMassCF(subReadings.Last<object>(), fullReadings, obtaRoData, rdngType, authLevelID: authLevelID,
                        isAuthLevelOn: false, allAttrs: allAttrs, sobj: sobj);
                }

                // Logs the current reading's date and the first date in the sorted chain, which is
                // the earliest reading that took part.
                Logger.Log($"Object level CF done between {currentReading.GetValueForProperty("ReadingDate")?.ToString()} and {subReadings.First().GetValueForProperty("ReadingDate")?.ToString()}",
                    EventLogEntryType.Information);
            }
            // Returns whether any CarryForward call reported true. A call with no source, or with
            // only one reading in range, returns false.
            return shouldRecalAgain;
        }
    }
}
