/*
 * Finds the most recent earlier reading of the same entity as currentReading and, if one exists,
 * passes it to CarryForward so its fields are copied onto currentReading. The search first looks
 * in fullReadings for the same entity ID with ShouldSync not -1 and a date before the current one,
 * and falls back to the newest entry in rdngsOutsideWindow. For the three tank types, fullReadings
 * is used only when its first entry belongs to the same tank; otherwise the tank's readings are
 * loaded through that tank's BL GetMany. The result is CarryForward's return value, or false when
 * no source reading is found.
 */
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// currentReading is read only by reflection, so it must expose ReadingDate and the ID
        /// property its entity type is matched on (StopObjectID, WellID, TankID, MeterID or
        /// DigitalMeterID). obtaroData, isAuthLevelOn, authLevelID, attrsList and sobj are passed
        /// on to CarryForward unchanged.
        /// </summary>
        public bool PullAutoFieldsFromPrevRdng(object currentReading, ReadingInfo fullReadings, IFDGData obtaroData, ReadingType rdngType,
                                                            bool isAuthLevelOn = false, long authLevelID = -1,
                                                              bool isFromAutoCF = false,
                                                                List<AttributeInfo> attrsList = null,
                                                                  ReadingInfo rdngsOutsideWindow = null,
                                                                   StopObject sobj = null)
        {
            // Returns null when the property is missing or unset, and in that case the method
            // returns false without searching.
            var targetDate = ObjReflectionHelper.GetValueForProperty(currentReading, "ReadingDate");
            object sourceReading = null;

            DateTime targetDateTime = DateTime.MinValue;
            // The parse only decides whether a search happens; the date filters below compare
            // against the raw targetDate object, not targetDateTime.
            if (targetDate != null && DateTime.TryParse(targetDate.ToString(), out targetDateTime))
            {
                // IsCustom 1 selects custom entity readings and 0 selects built-in types by
                // EntityRealName; any other value leaves sourceReading null, so the method returns
                // false.
                if (rdngType.IsCustom == 1)
                {
                    // Only readings dated strictly before the current one qualify, and the newest
                    // wins. When two share a ReadingDate, the later CreatedOn breaks the tie, so a
                    // reading created second on that date is the one chosen.
                    sourceReading = fullReadings.CustomReadings.CustomReadings.Where(x =>
                       x.ReadingEntityID == rdngType.EntityID
                       && x.StopObjectID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "StopObjectID")
                       && x.ShouldSync != -1
                       && x.ReadingDate.CompareTo(targetDate) < 0
                  ).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn.Value).FirstOrDefault();

                    // The outside-window set is consulted only when nothing earlier was found
                    // inside fullReadings.
                    if (sourceReading == null && rdngsOutsideWindow != null)
                    {
                        // Here the newest reading is chosen by its date combined with ReadingTime,
                        // not by CreatedOn, and no entity or stop object filter is applied.
                        sourceReading = rdngsOutsideWindow.CustomReadings.CustomReadings
                                                    .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();

                        // The typed value rows of the chosen reading are linked to it by
                        // ReadingID.
                        if (sourceReading != null)
                        {
                            // These appends change the caller's fullReadings in place, and
                            // fullReadings is also handed to CarryForward. After the call it holds
                            // the decimal, integer, date, bit, string and text rows of the
                            // outside-window source reading.
                            fullReadings.CustomReadings.DecimalReadings
                                                                     .AddRange(rdngsOutsideWindow.CustomReadings.DecimalReadings.Where(x => x.ReadingID == (long)ObjReflectionHelper.GetValueForProperty(sourceReading, "ReadingID")));

                            // Same ReadingID filter as above, applied to integer values.
                            fullReadings.CustomReadings.IntegerReadings
                                                                    .AddRange(rdngsOutsideWindow.CustomReadings.IntegerReadings.Where(x => x.ReadingID == (long)ObjReflectionHelper.GetValueForProperty(sourceReading, "ReadingID")));

                            // Same ReadingID filter, applied to date values.
                            fullReadings.CustomReadings.DateReadings
                                                                    .AddRange(rdngsOutsideWindow.CustomReadings.DateReadings.Where(x => x.ReadingID == (long)ObjReflectionHelper.GetValueForProperty(sourceReading, "ReadingID")));

                            // Same ReadingID filter, applied to bit values.
                            fullReadings.CustomReadings.BitReadings
                                                                    .AddRange(rdngsOutsideWindow.CustomReadings.BitReadings.Where(x => x.ReadingID == (long)ObjReflectionHelper.GetValueForProperty(sourceReading, "ReadingID")));

                            // Same ReadingID filter, applied to string values.
                            fullReadings.CustomReadings.StringReadings
                                                                    .AddRange(rdngsOutsideWindow.CustomReadings.StringReadings.Where(x => x.ReadingID == (long)ObjReflectionHelper.GetValueForProperty(sourceReading, "ReadingID")));

                            // Same ReadingID filter, applied to text values; this is the last of
                            // the six typed lists copied over.
                            fullReadings.CustomReadings.TextReadings
                                                                    .AddRange(rdngsOutsideWindow.CustomReadings.TextReadings.Where(x => x.ReadingID == (long)ObjReflectionHelper.GetValueForProperty(sourceReading, "ReadingID")));
                        }
                    }
                }
                else if (rdngType.IsCustom == 0)
                {
                    // Entity names are compared without regard to case. A name matching none of
                    // the branches leaves sourceReading null, so the method returns false.
                    if (rdngType.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Well readings have a nullable ReadingDate, and wells without a date are
                        // skipped before the date comparison.
                        sourceReading = fullReadings.WellLists.Wells.Where(x =>
                                x.WellID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "WellID")
                                && x.ShouldSync != -1
                                && x.ReadingDate.HasValue && x.ReadingDate.Value.CompareTo(targetDate) < 0
                             ).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn.Value).FirstOrDefault();

                        if (sourceReading == null && rdngsOutsideWindow != null)
                        {
                            // Outside-window wells are ordered by ReadingDate.Value combined with
                            // ReadingTime.
                            sourceReading = rdngsOutsideWindow.WellLists.Wells.OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate.Value, x.ReadingTime)).FirstOrDefault();
                        }
                    }
                    else if (rdngType.EntityRealName.Equals("DualPhaseOilWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only the first entry is inspected to decide whether fullReadings holds
                        // this tank's readings.
                        var auxDualPhaseOilWaterTankReading = fullReadings.TankLists.DualPhaseOilWaterTankReadings.FirstOrDefault();
                        // TankID is compared with the boxed reflection value through Equals. For
                        // example, if the first entry has TankID 7 and the current reading has
                        // TankID 9, the repository path below is taken instead.
                        if (auxDualPhaseOilWaterTankReading != null && auxDualPhaseOilWaterTankReading.TankID.Equals(ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")))
                        {
                            // Same filter and ordering as the other in-memory searches, keyed on
                            // TankID.
                            sourceReading = fullReadings.TankLists.DualPhaseOilWaterTankReadings.Where(x =>
                                x.TankID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")
                                && x.ShouldSync != -1
                                && x.ReadingDate.CompareTo(targetDate) < 0
                             ).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn.Value).FirstOrDefault();

                            // Falls back to the outside-window set only when the in-memory search
                            // came up empty.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // Picks the newest outside-window dual-phase reading by date plus
                                // ReadingTime.
                                sourceReading = rdngsOutsideWindow.TankLists.DualPhaseOilWaterTankReadings
                                                                .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                            }
                        }
                        else
                        {
                            //It means that the reading info object is just the current reading and there are not any other older reading.
                            DualPhaseOilWaterTankReadingBL objDualPhaseOilWaterTankBl = new DualPhaseOilWaterTankReadingBL();
                            // The tank ID is passed as the request's StopObjectID.
                            var responseMethod = objDualPhaseOilWaterTankBl.GetMany(new RequestContext() { StopObjectID = (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID") });

                            // If the call fails, sourceReading stays null and the method returns
                            // false.
                            if (responseMethod.Success)
                            {
                                // Here only calendar days are compared, so the source must be from
                                // an earlier day. A 06:00 reading on the same day as an 18:00
                                // current reading is excluded. Among readings on the newest
                                // qualifying day, the latest ReadingTime wins. A null ShouldSync
                                // is treated as eligible.
                                sourceReading = responseMethod.Result.Where(x =>
                                     (!x.ShouldSync.HasValue || x.ShouldSync.Value != -1)
                                     && x.ReadingDate.Date < ((DateTime)ObjReflectionHelper.GetValueForProperty(currentReading, "ReadingDate")).Date
                                  ).OrderByDescending(x => x.ReadingDate.Date).ThenByDescending(y => y.ReadingTime).FirstOrDefault();
                            }
                        }
                    }
                    else if (rdngType.EntityRealName.Equals("SinglePhaseOilTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Same first-entry check as the dual-phase branch, for single-phase oil
                        // tanks.
                        var auxSinglePhaseOilTankReading = fullReadings.TankLists.SinglePhaseOilTankReadings.FirstOrDefault();
                        // A mismatch or an empty list sends the search to the repository branch
                        // below.
                        if (auxSinglePhaseOilTankReading != null && auxSinglePhaseOilTankReading.TankID.Equals(ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")))
                        {
                            // Picks the newest earlier reading for this tank, with CreatedOn as
                            // the tie-breaker.
                            sourceReading = fullReadings.TankLists.SinglePhaseOilTankReadings.Where(x =>
                                x.TankID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")
                                && x.ShouldSync != -1
                                && x.ReadingDate.CompareTo(targetDate) < 0
                             ).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn.Value).FirstOrDefault();

                            // Falls back to the outside-window set only when nothing qualified in
                            // fullReadings.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // Chosen by date plus ReadingTime, without a TankID filter.
                                sourceReading = rdngsOutsideWindow.TankLists.SinglePhaseOilTankReadings
                                                                .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                            }
                        }
                        else
                        {
                            // It means that the reading info object is just the current reading and there are not any other older reading.
                            SinglePhaseOilTankObjectBL objSinglePhaseOilTankObjectBL = new SinglePhaseOilTankObjectBL();
                            // Loads all readings for the tank by passing TankID as StopObjectID.
                            var responseMethod = objSinglePhaseOilTankObjectBL.GetMany(new RequestContext() { StopObjectID = (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID") });

                            // On failure nothing is chosen, and the method returns false.
                            if (responseMethod.Success)
                            {
                                // Day-level comparison with ReadingTime as the tie-breaker, as in
                                // the dual-phase repository branch.
                                sourceReading = responseMethod.Result.Where(x =>
                                     (!x.ShouldSync.HasValue || x.ShouldSync.Value != -1)
                                     && x.ReadingDate.Date < ((DateTime)ObjReflectionHelper.GetValueForProperty(currentReading, "ReadingDate")).Date
                                  ).OrderByDescending(x => x.ReadingDate.Date).ThenByDescending(y => y.ReadingTime).FirstOrDefault();
                            }
                        }
                    }
                    else if (rdngType.EntityRealName.Equals("SinglePhaseWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Same first-entry check, for single-phase water tanks.
                        var auxSinglePhaseWaterTankReading = fullReadings.TankLists.SinglePhaseWaterTankReadings.FirstOrDefault();
                        // A mismatch or an empty list sends the search to the repository branch
                        // below.
                        if (auxSinglePhaseWaterTankReading != null && auxSinglePhaseWaterTankReading.TankID.Equals(ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")))
                        {
                            // Picks the newest earlier reading for this tank, with CreatedOn as
                            // the tie-breaker.
                            sourceReading = fullReadings.TankLists.SinglePhaseWaterTankReadings.Where(x =>
                                x.TankID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")
                                && x.ShouldSync != -1
                                && x.ReadingDate.CompareTo(targetDate) < 0
                             ).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn.Value).FirstOrDefault();

                            // Falls back to the outside-window set only when the in-memory search
                            // found nothing.
                            if (sourceReading == null && rdngsOutsideWindow != null)
                            {
                                // Chosen by date plus ReadingTime, without a TankID filter.
                                sourceReading = rdngsOutsideWindow.TankLists.SinglePhaseWaterTankReadings
                                                                .OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                            }
                        }
                        else
                        {
                            //It means that the reading info object is just the current reading and there are not any other older reading.
                            SinglePhaseWaterTankObjectBL objSinglePhaseWaterTankObjectBL = new SinglePhaseWaterTankObjectBL();
                            // Loads all readings for the tank by passing TankID as StopObjectID.
                            var responseMethod = objSinglePhaseWaterTankObjectBL.GetMany(new RequestContext() { StopObjectID = (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID") });

                            // On failure nothing is chosen, and the method returns false.
                            if (responseMethod.Success)
                            {
                                // Only readings from an earlier calendar day qualify; the latest
                                // ReadingTime on the newest such day wins.
                                sourceReading = responseMethod.Result.Where(x =>
                                     (!x.ShouldSync.HasValue || x.ShouldSync.Value != -1)
                                     && x.ReadingDate.Date < ((DateTime)ObjReflectionHelper.GetValueForProperty(currentReading, "ReadingDate")).Date
                                  ).OrderByDescending(x => x.ReadingDate.Date).ThenByDescending(y => y.ReadingTime).FirstOrDefault();
                            }
                        }
                    }
                    else if (rdngType.EntityRealName.Equals("LACTMeterReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // LACT meter readings are matched on MeterID; there is no first-entry
                        // check and no repository fallback.
                        sourceReading = fullReadings.MeterLists.LACTMeters.Where(x =>
                                x.MeterID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "MeterID")
                                && x.ShouldSync != -1
                                && x.ReadingDate.CompareTo(targetDate) < 0
                             ).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn.Value).FirstOrDefault();

                        // Falls back to the outside-window set only when the in-memory search
                        // found nothing.
                        if (sourceReading == null && rdngsOutsideWindow != null)
                        {
                            // Chosen by date plus ReadingTime, without a MeterID filter.
                            sourceReading = rdngsOutsideWindow.MeterLists.LACTMeters.OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                        }
                    }
                    else if (rdngType.EntityRealName.Equals("DigitalMeterGasReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Digital gas meter readings are matched on DigitalMeterID, with the same
                        // filter and ordering as the LACT branch.
                        sourceReading = fullReadings.MeterLists.DigitalMeterGasReadings.Where(x =>
                                x.DigitalMeterID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "DigitalMeterID")
                                && x.ShouldSync != -1
                                && x.ReadingDate.CompareTo(targetDate) < 0
                             ).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn.Value).FirstOrDefault();

                        // Falls back to the outside-window set only when the in-memory search
                        // found nothing.
                        if (sourceReading == null && rdngsOutsideWindow != null)
                        {
                            // Chosen by date plus ReadingTime, without a DigitalMeterID filter.
                            sourceReading = rdngsOutsideWindow.MeterLists.DigitalMeterGasReadings.OrderByDescending(x => DateUtils.GetRdngDateWithTimePortion(x.ReadingDate, x.ReadingTime)).FirstOrDefault();
                        }
                    }
                }

                // Both readings must exist. Whatever CarryForward returns becomes this method's
                // result.
                if (sourceReading != null && currentReading != null)
                {
                    // True here indicates, when carrying forward new readings, going forward
                    return this.CarryForward(sourceReading, currentReading, rdngType, obtaroData, fullReadings, true, true, false,
                                              isAuthLevelOn, authLevelID, false, null, true, attrsList, null, null,
                                               false, sobj, true);
                }
            }

            // Reached when ReadingDate is missing or cannot be parsed, or when no branch produced
            // a source reading.
            return false;
        }
    }
}
