/*
 * Walks forward from one starting reading of an entity and hands its values to later readings that
 * were entered by carry-forward. Each pass uses the reading type's IsCustom flag and entity name
 * to pick, from the in-memory ReadingInfo lists, the earliest later reading for the same stop
 * object, well, tank or meter. A carry-forward reading is passed to CarryForward and becomes the
 * source for the next pass, so one call can fill a run of such readings. A manual reading is
 * passed at most once and ends the walk; any other input method, or no later reading, ends it at
 * once.
 */
using TordeLio.OBTARO.BL.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.Common;
using Tordelio.OBTARO.FormulaEngine;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// Carry forwards the next day's readings and Carry forwards any Auto CF readings to its child entity readings
        /// </summary>
        /// <param name="rdngType">prev day reading type object</param>
        /// <returns>Item1 is true if a next day Auto CF reading exists; Item2 is true if any value was carried forward</returns>
        public Tuple<bool, bool> PushMassCF(dynamic currentReading, ReadingInfo fullReadings, IFDGData obtaRoData, ReadingType rdngType,
            bool overrideValue = false, bool isAuthLevelOn = false, long authLevelID = -1, bool isFromAutoCF = false, List<AttributeInfo> allAttrs = null, StopObject sobj =null)
        {
            dynamic peekReading = null;
            bool isCarryFwd = false;
            bool isNextDayReadingExists = false;
            var readingDate = ObjReflectionHelper.GetValueForProperty(currentReading, "ReadingDate");

            DateTime currDate = DateTime.MinValue;
            DateTime tmrwDate = DateTime.MinValue;
            // These input-method IDs are found by a case-insensitive name match on DataInpMethods.
            // Each later reading's Datainputmethodid is compared with them to decide how that
            // reading is handled.
            var autoCFid = (obtaRoData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("carryforward"))).MetaDataID;
            var scadaCFid = (obtaRoData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("scada"))).MetaDataID;
            var manualCFid = (obtaRoData.DataInpMethods.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("manual"))).MetaDataID;

            // A missing or unparseable date returns (false, false) before any reading is examined.
            if (readingDate == null || !(DateTime.TryParse(readingDate.ToString(), out currDate)))
                return new Tuple<bool, bool>(false, false);

            // The loop has no exit condition of its own; every path that does not continue the
            // chain ends in a break. Each pass handles one later reading.
            do
            {
                // tmrwDate is midnight of the day after currDate. For example, day D at 14:30
                // gives day D+1 at 00:00.
                tmrwDate = currDate.AddDays(1);
                tmrwDate = tmrwDate.Date;

                if (rdngType.IsCustom == 1)
                {
                    // Sorting descending by ReadingDate and then CreatedOn, then taking
                    // LastOrDefault, yields the smallest ReadingDate after currDate, and the
                    // earliest-created reading among ties. Because ReadingDate.Date is compared
                    // with a currDate that may carry a time, a reading on day D is excluded when
                    // the start is D at 14:30.
                    peekReading = fullReadings.CustomReadings.CustomReadings.Where(x => x.ReadingEntityID == rdngType.EntityID
                                            && x.StopObjectID == ObjReflectionHelper.GetValueForProperty(currentReading, "StopObjectID")
                                            && x.ReadingDate.Date.CompareTo(currDate) > 0)
                                            .OrderByDescending(x => x.ReadingDate)
                                            .ThenByDescending(y => y.CreatedOn).LastOrDefault();
                }
                else if (rdngType.IsCustom == 0)
                {
                    // Standard types are matched by EntityRealName, ignoring case. An unlisted
                    // name, or an IsCustom value other than 0 or 1, leaves peekReading null, so
                    // the loop breaks on its first pass.
                    if (rdngType.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Well readings have a nullable ReadingDate, and those without a value are
                        // never chosen.
                        peekReading = fullReadings.WellLists.Wells.Where(x => x.WellID == ObjReflectionHelper.GetValueForProperty(currentReading, "WellID")
                                                                && x.ReadingDate.HasValue && x.ReadingDate.Value.Date.CompareTo(currDate) > 0)
                                                                .OrderByDescending(x => x.ReadingDate)
                                                                .ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("DualPhaseOilWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Tank and meter branches use the same earliest-later selection, keyed by
                        // TankID, MeterID or DigitalMeterID of the current reading.
                        peekReading = fullReadings.TankLists.DualPhaseOilWaterTankReadings.Where(x => x.TankID == ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")
                                                                && x.ReadingDate.Date.CompareTo(currDate) > 0)
                                                                .OrderByDescending(x => x.ReadingDate)
                                                                .ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("SinglePhaseOilTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        peekReading = fullReadings.TankLists.SinglePhaseOilTankReadings.Where(x => x.TankID == ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")
                                                                && x.ReadingDate.Date.CompareTo(currDate) > 0)
                                                                .OrderByDescending(x => x.ReadingDate)
                                                                .ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("SinglePhaseWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        peekReading = fullReadings.TankLists.SinglePhaseWaterTankReadings.Where(x => x.TankID == ObjReflectionHelper.GetValueForProperty(currentReading, "TankID")
                                                                && x.ReadingDate.Date.CompareTo(currDate) > 0)
                                                                .OrderByDescending(x => x.ReadingDate)
                                                                .ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("LACTMeterReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        peekReading = fullReadings.MeterLists.LACTMeters.Where(x => x.MeterID == ObjReflectionHelper.GetValueForProperty(currentReading, "MeterID")
                                                                && x.ReadingDate.Date.CompareTo(currDate) > 0)
                                                                .OrderByDescending(x => x.ReadingDate)
                                                                .ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("DigitalMeterGasReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        peekReading = fullReadings.MeterLists.DigitalMeterGasReadings.Where(x => x.DigitalMeterID == ObjReflectionHelper.GetValueForProperty(currentReading, "DigitalMeterID")
                                                                && x.ReadingDate.Date.CompareTo(currDate) > 0)
                                                                .OrderByDescending(x => x.ReadingDate)
                                                                .ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                }


                // No later reading for this entity means there is nothing left to push into.
                if (peekReading != null)
                {
                    // The ShouldSync value is used only in the manual branch, where it is compared
                    // with deviation codes.
                    var peekReadingDMID = ObjReflectionHelper.GetValueForProperty(peekReading, "ShouldSync");
                    var peekReadingRDNGID = ObjReflectionHelper.GetValueForProperty(peekReading, "Datainputmethodid");

                    // A carry-forward reading marks Item1 true whether or not CarryForward reports
                    // a change.
                    if (peekReadingRDNGID == autoCFid)
                    {
                        isNextDayReadingExists = true;

                        // The call passes false as its thirteenth argument here; the manual branch
                        // passes true, which is the only argument that differs between the two
                        // calls.
                        if (CarryForward(currentReading, peekReading, rdngType, obtaRoData, fullReadings, false, overrideValue, false, isAuthLevelOn, authLevelID,
                            false, null, false, allAttrs, null, null, false, sobj, false))
                            isCarryFwd = true;

                        // The reading just processed becomes the source for the next pass.
                        // currDate advances by exactly one day from its previous value, not to the
                        // date of the reading found.
                        currentReading = peekReading;
                        currDate = tmrwDate;
                    }
                    else if (peekReadingRDNGID == manualCFid)
                    {
                        // A manual reading is passed to CarryForward unless its ShouldSync value
                        // equals the TOO_HIGH or LOW deviation code, compared as long. A null
                        // value counts as allowed.
                        if (peekReadingDMID == null || (peekReadingDMID != (long)Constants.DEVIATION.TOO_HIGH &&
                           peekReadingDMID != (long)Constants.DEVIATION.LOW))
                        {
                            if (CarryForward(currentReading, peekReading, rdngType, obtaRoData, fullReadings, false, overrideValue, false, isAuthLevelOn, authLevelID,
                            false, null, true, allAttrs, null, null, false, sobj, false))
                                isCarryFwd = true;
                        }
                        // A manual reading ends the chain whether or not it was passed to
                        // CarryForward.
                        break;
                    }
                    else
                    {
                        // A reading with any other input method stops the walk without being
                        // changed.
                        break;
                    }
                }
                else
                {
                    break;
                }


            } while (true);

            // Item2 is true if any CarryForward call in the chain returned true, including a final
            // call on a manual reading.
            return new Tuple<bool, bool> (isNextDayReadingExists, isCarryFwd);
        }

        
    }
}
