/*
 * Builds a cache of recent reading dates and numbers for one stop object and reading type, going
 * back from the newest reading to a window start set in the app settings. The reading list comes
 * from ReadingInfo. Custom reading types use the custom list. Other types pick a list by the stop
 * object's type and, for tanks and meters, by the reading type's EntityRealName. Every branch runs
 * the same backward walk over calendar days and keeps a day only after a gap. The result goes into
 * the shared obtaroData.LastKnownReading dictionary, and failures inside the build are logged, not
 * rethrown.
 */
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.Model.ModelExt.StopObject;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;

namespace TordeLio.OBTARO.RestAPI.CommonUtils
{
    public partial class RouteUtils
    {
        /// <summary>
        /// Builds the cached last-known readings for one stop object and one reading type, and
        /// stores them in obtaroData.LastKnownReading. Each stored entry is a (ReadingDate,
        /// ReadingNumber) pair, newest first. Nothing is stored when no entries are collected. Any
        /// existing entry for the key is replaced, never merged.
        /// </summary>
        public static void FillLastKnownReadingsData(ReadingInfo ObjReadings, ReadingType rdngType, StopObject currStopObject, IFDGData obtaroData, DateTime latestEditableDate)
        {
            // This runs outside the try block. If the NoOfEditableReadingDays setting is missing
            // or not an integer, int.Parse throws to the caller and nothing is logged here.
            int noOfEditableReadingDays = int.Parse(ConfigurationManager.AppSettings["NoOfEditableReadingDays"]);

            // Start of the editable window, at midnight. Example: latestEditableDate of the 17th
            // at 15:00 with a setting of 7 gives the 10th at 00:00. Because of the .Date calls,
            // the time of day of latestEditableDate has no effect.
            DateTime finalDate = latestEditableDate.Date.AddDays(-noOfEditableReadingDays).Date;

            try
            {
                // With no obtaroData there is nowhere to store the result, so the method does
                // nothing.
                if (obtaroData != null)
                {
                    // The dictionary is created on first use and then shared by every later call
                    // on the same obtaroData, each call writing only its own key.
                    if (obtaroData.LastKnownReading == null)
                        obtaroData.LastKnownReading = new Dictionary<Tuple<long, long, long>, IEnumerable<Tuple<DateTime, long>>>();

                    // Cache key is (StopObjectID, StopObjectTypeID, EntityID). Readers of
                    // LastKnownReading must build the key the same way.
                    var key = Tuple.Create(currStopObject.StopObjectID.Value, currStopObject.StopObjectTypeID.Value, rdngType.EntityID.Value);

                    // Filled newest first as the walk goes back in time. This list becomes the
                    // cached value.
                    List<Tuple<DateTime, long>> latestReadings = new List<Tuple<DateTime, long>>();

                    // Custom reading types (IsCustom equal to 1) read from the custom list
                    // filtered by object, object type and entity. All other types pick a list by
                    // the stop object's type and filter by object ID only.
                    if (rdngType.IsCustom.HasValue && rdngType.IsCustom.Value.Equals(1))
                    {
                        // The walk below depends on this order: newest date first, and within the
                        // same date and time, the highest ReadingNumber first.
                        var rdngs = ObjReadings.CustomReadings.CustomReadings.Where(x => x.StopObjectID.Equals(currStopObject.StopObjectID.Value)
                                                                                        && x.ObjectTypeID.Equals(currStopObject.StopObjectTypeID)
                                                                                            && x.ReadingEntityID.Equals(rdngType.EntityID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber.Value);
                        // The newest matching reading. It is always added when it exists; if there
                        // is none, the list stays empty and nothing is cached.
                        CustomReading lastFilledRdng = rdngs.FirstOrDefault();

                        // Tells the next pass of the loop whether to add the current reading. It
                        // starts true so the newest reading is always kept.
                        bool colOneDataFound = true;
                        if (lastFilledRdng != null)
                        {
                            DateTime finalIterDate;
                            // Worked example with a window start on the 10th and readings on the
                            // 16th, 15th, 12th, 5th and 1st. The 16th is kept. The 15th is skipped
                            // because it is the day right before. The 12th is kept after a gap.
                            // The 5th is kept because the 12th is still inside the window. Then
                            // the 5th is before the window start, so the flag is false and the
                            // walk stops, giving 16th, 12th, 5th.
                            do
                            {
                                if (colOneDataFound)
                                    latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber.Value));
                                DateTime prevDate = lastFilledRdng.ReadingDate;
                                // Moves to the first reading on an earlier calendar day, so any
                                // other readings on the same day are ignored. The lambda still
                                // sees the old reading because FirstOrDefault finishes before the
                                // assignment.
                                lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                // When there are no older days left, the walk ends and the reading
                                // just kept is the oldest one in the list.
                                if (lastFilledRdng == null)
                                    break;

                                // The day after the candidate. If this equals prevDate's day, the
                                // two readings are on back-to-back days.
                                finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                // The candidate is not kept if it falls on the day right before
                                // prevDate or if prevDate is already before the window start;
                                // otherwise it is kept. The loop goes on while the candidate is
                                // after finalDate or is to be kept, so the first kept reading
                                // older than the window start ends the walk.
                                colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                            } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                        }
                    }
                    else
                    {
                        // The type name is compared in lower case, so casing does not matter. A
                        // type other than these four collects nothing and leaves any earlier cache
                        // entry untouched.
                        switch (currStopObject.StopObjectType.ToLower())
                        {
                            case "well":
                                {
                                    // Well readings are matched on WellID only. ReadingDate and
                                    // ReadingNumber are read through .Value throughout this
                                    // branch.
                                    var rdngs = ObjReadings.WellLists.Wells.Where(x => x.WellID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate.Value).ThenByDescending(x => x.ReadingNumber.Value);
                                    WellReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        // Same backward walk and keep rule as the custom branch,
                                        // applied to well readings.
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate.Value, lastFilledRdng.ReadingNumber.Value));
                                            DateTime prevDate = lastFilledRdng.ReadingDate.Value;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Value.Date, lastFilledRdng.ReadingDate.Value.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Value.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate.Value || colOneDataFound);
                                    }
                                    break;
                                }
                            case "tank":
                                // A tank picks its list by matching EntityRealName to an enum
                                // member name, ignoring case. A name that matches none of the
                                // three tank types leaves the list empty.
                                if (rdngType.EntityRealName.Equals(Enumerations.ReadingObjectType.SinglePhaseOil.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Single-phase oil tank readings are matched on TankID, sorted
                                    // the same way, and walked as in the custom branch.
                                    var rdngs = ObjReadings.TankLists.SinglePhaseOilTankReadings.Where(x => x.TankID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber);
                                    SinglePhaseOilTankReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber));
                                            DateTime prevDate = lastFilledRdng.ReadingDate;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                                    }
                                }
                                else if (rdngType.EntityRealName.Equals(Enumerations.ReadingObjectType.SinglePhaseWater.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Single-phase water tank readings go through the same TankID
                                    // filter, sort and walk.
                                    var rdngs = ObjReadings.TankLists.SinglePhaseWaterTankReadings.Where(x => x.TankID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber);
                                    SinglePhaseWaterTankReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber));
                                            DateTime prevDate = lastFilledRdng.ReadingDate;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                                    }
                                }
                                else if (rdngType.EntityRealName.Equals(Enumerations.ReadingObjectType.DualPhaseOilWater.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Dual-phase oil/water tank readings go through the same
                                    // TankID filter, sort and walk.
                                    var rdngs = ObjReadings.TankLists.DualPhaseOilWaterTankReadings.Where(x => x.TankID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber);
                                    DualPhaseOilWaterTankReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber));
                                            DateTime prevDate = lastFilledRdng.ReadingDate;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                                    }
                                }
                                // Ends the tank case whichever tank list was used, including when
                                // none matched.
                                break;
                            case "meter":
                                // A meter picks one of four lists by EntityRealName, ignoring
                                // case. Digital meters are matched on DigitalMeterID, while LACT
                                // and Odo meters use MeterID.
                                if (rdngType.EntityRealName.Equals(Enumerations.ReadingObjectType.DigitalGasVolume.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Digital gas readings are sorted newest first and walked with
                                    // the same keep rule.
                                    var rdngs = ObjReadings.MeterLists.DigitalMeterGasReadings.Where(x => x.DigitalMeterID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber);
                                    DigitalMeterGasReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber));
                                            DateTime prevDate = lastFilledRdng.ReadingDate;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                                    }
                                }
                                else if (rdngType.EntityRealName.Equals(Enumerations.ReadingObjectType.DigitalOilWaterVolume.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Digital oil/water readings are sorted newest first and
                                    // walked with the same keep rule.
                                    var rdngs = ObjReadings.MeterLists.DigitalMeterOilWaterReadings.Where(x => x.DigitalMeterID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber);
                                    DigitalMeterOilWaterReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber));
                                            DateTime prevDate = lastFilledRdng.ReadingDate;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                                    }
                                }
                                else if (rdngType.EntityRealName.Equals(Enumerations.ReadingObjectType.LACT.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // LACT readings are matched on MeterID rather than
                                    // DigitalMeterID, then walked the same way.
                                    var rdngs = ObjReadings.MeterLists.LACTMeters.Where(x => x.MeterID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber);
                                    LactMeterReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber));
                                            DateTime prevDate = lastFilledRdng.ReadingDate;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                                    }
                                }
                                else if (rdngType.EntityRealName.Equals(Enumerations.ReadingObjectType.Odo.ToString(), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Odo readings are matched on MeterID and walked the same way.
                                    var rdngs = ObjReadings.MeterLists.OdoMeterReadings.Where(x => x.MeterID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber);
                                    OdoMeterReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber));
                                            DateTime prevDate = lastFilledRdng.ReadingDate;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                                    }
                                }
                                // Ends the meter case. A meter whose EntityRealName matches none
                                // of the four names collects nothing.
                                break;
                            case "equipment":
                                {
                                    // Equipment readings are matched on EquipmentID only, without
                                    // regard to the reading type, and then walked as in the other
                                    // branches.
                                    var rdngs = ObjReadings.EquipmentLists.EquipmentReadings.Where(x => x.EquipmentID.Equals(currStopObject.StopObjectID.Value)).OrderByDescending(x => x.ReadingDate).ThenByDescending(x => x.ReadingNumber);
                                    EquipmentReading lastFilledRdng = rdngs.FirstOrDefault();

                                    bool colOneDataFound = true;
                                    if (lastFilledRdng != null)
                                    {
                                        DateTime finalIterDate;
                                        do
                                        {
                                            if (colOneDataFound)
                                                latestReadings.Add(Tuple.Create(lastFilledRdng.ReadingDate, lastFilledRdng.ReadingNumber));
                                            DateTime prevDate = lastFilledRdng.ReadingDate;
                                            lastFilledRdng = rdngs.SkipWhile(x => DateTime.Compare(x.ReadingDate.Date, lastFilledRdng.ReadingDate.Date) >= 0).FirstOrDefault();
                                            if (lastFilledRdng == null)
                                                break;

                                            finalIterDate = lastFilledRdng.ReadingDate.Date.AddDays(1);
                                            colOneDataFound = finalIterDate.Equals(prevDate.Date) || prevDate.Date < finalDate.Date ? false : true;
                                        } while (finalDate < lastFilledRdng.ReadingDate || colOneDataFound);
                                    }
                                    // Ends the equipment case, the last type this switch handles.
                                    break;
                                }
                        }
                    }

                    // The write happens only here, after the walk is done. This replaces the whole
                    // value for the key, so no older entries for the key survive and readers never
                    // see a half-filled list.
                    if (latestReadings != null && latestReadings.Count > 0)
                        obtaroData.LastKnownReading[key] = latestReadings;
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the build, such as a missing reading list or a null ID,
                // is logged and swallowed. Because the write comes last, the cache keeps whatever
                // value it held before for this key.
                Logger.Log("Exception while populating last known readings data", EventLogEntryType.Error, ex);
            }
        }
    }
}
