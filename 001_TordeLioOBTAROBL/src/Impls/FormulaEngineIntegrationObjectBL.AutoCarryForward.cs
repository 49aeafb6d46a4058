/*
 * Finds the reading that follows a given reading in time and carries values forward into it, or
 * does the same for a pair of readings the caller supplies. AutoCarryForwardNext reads the source
 * reading's date and owner ID by reflection. It then searches the matching list in the ReadingInfo
 * for later readings of the same owner, picks the nearest one and hands both readings to
 * CarryForward. AutoCarryForwardBwTwoReadings skips the search and passes its caller's pair
 * straight to CarryForward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.Model;
using System.Data;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.BL.AppLevelData;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// Exposes or encapsulates the Formula Enigne's Business Logic
    /// Apart from exposing the FormulaEngine's functionalities to the presentation layer, it also
    /// internally provides functionality for the Dependency Chain Implementation etc.
    /// </summary>
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        #region IFormulaEngineIntegrationObjectBL Members

        /// <summary>
        /// For a give Reading Object, Carry Forwards the next reading based on its reading Date
        /// </summary>
        /// <param name="currAttr"></param>
        /// <param name="currentReading"></param>
        /// <param name="fullReadings"></param>
        /// <param name="rdngType"></param>
        public bool AutoCarryForwardNext(AttributeInfo currAttr, object currentReading, ReadingInfo fullReadings, IFDGData obtaRoData, ReadingType rdngType, bool overrideValue = false, bool isAuthLevelOn = false, long authLevelID = -1, bool isFromAutoCF = false, List<AttributeInfo> allAttrs = null, StopObject sobj = null)
        {
            // The reading is an untyped object, so its date is read by property name. The later
            // CompareTo calls take this boxed value directly, so ReadingDate must hold a DateTime,
            // not a string or other type.
            object sourceDate = ObjReflectionHelper.GetValueForProperty(currentReading, "ReadingDate");
            object nextReading = null;
            DateTime dtFCD = DateTime.MinValue;
            // A null date or one that does not parse as a date skips the whole search and the
            // method returns false.
            if (sourceDate != null && DateTime.TryParse(sourceDate.ToString(), out dtFCD))
            {
                // Only IsCustom values 0 and 1 are handled. Any other value leaves nextReading
                // null, so nothing is carried forward.
                if (rdngType.IsCustom == 1)
                {
                   // The candidates are custom readings of the same entity type and stop object
                   // whose date is strictly later than the source and whose ShouldSync is set and
                   // not -1. Sorting descending and then taking the last item yields the earliest
                   // later reading; on equal dates it is the one with the earliest CreatedOn. For
                   // example, with a source dated the 2nd and candidates dated the 5th and 3rd,
                   // the order is 5th, 3rd and the 3rd is chosen. The (long) cast unboxes the
                   // reflected StopObjectID, so that property must be a non-null long.
                   nextReading = (from x in fullReadings.CustomReadings.CustomReadings
                                  where (x.ReadingEntityID == rdngType.EntityID && x.StopObjectID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "StopObjectID"))
                                     && ((x.ReadingDate.CompareTo(sourceDate) > 0) && (x.ShouldSync.HasValue && x.ShouldSync != -1))
                                   select x).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn).LastOrDefault();
                }
                else if (rdngType.IsCustom == 0)
                {
                    // Standard readings are matched by entity name, ignoring case. Each name
                    // selects its own list and owner-ID property, but all use the same filter and
                    // the same earliest-later-reading rule as the custom branch. An unmatched name
                    // leaves nextReading null.
                    if (rdngType.EntityRealName.Equals("WellReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Well reading dates are nullable. Readings without a date are excluded
                        // before the comparison.
                        nextReading = (from x in fullReadings.WellLists.Wells
                                        where (x.WellID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "WellID"))
                                          && ((x.ReadingDate.HasValue && x.ReadingDate.Value.CompareTo(sourceDate) > 0) && (x.ShouldSync.HasValue && x.ShouldSync != -1))
                                        select x).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("DualPhaseOilWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The three tank branches differ only in the list they search. All of them
                        // match on TankID.
                        nextReading = (from x in fullReadings.TankLists.DualPhaseOilWaterTankReadings
                                        where (x.TankID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID"))
                                          && ((x.ReadingDate.CompareTo(sourceDate) > 0) && (x.ShouldSync.HasValue && x.ShouldSync != -1))
                                        select x).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("SinglePhaseOilTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        nextReading = (from x in fullReadings.TankLists.SinglePhaseOilTankReadings
                                        where (x.TankID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID"))
                                          && ((x.ReadingDate.CompareTo(sourceDate) > 0) && (x.ShouldSync.HasValue && x.ShouldSync != -1))
                                        select x).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("SinglePhaseWaterTankReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        nextReading = (from x in fullReadings.TankLists.SinglePhaseWaterTankReadings
                                        where (x.TankID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "TankID"))
                                        && ((x.ReadingDate.CompareTo(sourceDate) > 0) && (x.ShouldSync.HasValue && x.ShouldSync != -1))
                                        select x).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("LACTMeterReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Meter readings are matched on MeterID here, while the digital gas branch
                        // below uses DigitalMeterID.
                        nextReading = (from x in fullReadings.MeterLists.LACTMeters
                                        where (x.MeterID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "MeterID"))
                                          && ((x.ReadingDate.CompareTo(sourceDate) > 0) && (x.ShouldSync.HasValue && x.ShouldSync != -1))
                                        select x).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                    else if (rdngType.EntityRealName.Equals("DigitalMeterGasReading", StringComparison.CurrentCultureIgnoreCase))
                    {
                        nextReading = (from x in fullReadings.MeterLists.DigitalMeterGasReadings
                                        where (x.DigitalMeterID == (long)ObjReflectionHelper.GetValueForProperty(currentReading, "DigitalMeterID"))
                                          && ((x.ReadingDate.CompareTo(sourceDate) > 0) && (x.ShouldSync.HasValue && x.ShouldSync != -1))
                                        select x).OrderByDescending(x => x.ReadingDate).ThenByDescending(y => y.CreatedOn).LastOrDefault();
                    }
                }

                // Carrying forward needs both a source and a target. When no later reading
                // qualifies, control falls through to return false.
                if (nextReading != null && currentReading != null)
                {
                    //Carry Forward from Current Reading to Next InChronoOrder
                    return CarryForward(currentReading, nextReading, rdngType, obtaRoData, fullReadings, true, overrideValue,false, isAuthLevelOn, authLevelID, false, null,true,allAttrs,null,null, false, sobj, false);
                }
            }
            // Reached when the date is missing or unparsable, the type is unrecognised, or no
            // later reading exists.
            return false;
        }

        /// <summary>
        /// The caller chooses both readings, so no date ordering or ShouldSync filtering is
        /// applied. The carry-forward is unconditional, and its result is not returned.
        /// </summary>
        public void AutoCarryForwardBwTwoReadings(object currentReading, object nextReading, ReadingType rdngType, ReadingInfo fullReadings, IFDGData obtaroData,List<AttributeInfo> attrsList, bool isFilled=false, bool isAuthLevelOn = false, long authLevelID = -1, bool overrideExisting = false, bool isTargetManualRdng = false, List<AttributeInfo> attrsNotCFDed = null, StopObject sobj = null)
        {
            // overrideExisting, isTargetManualRdng, attrsList and attrsNotCFDed are passed in the
            // positions where AutoCarryForwardNext passes overrideValue, its literal true,
            // allAttrs and null, so only these arguments differ between the two paths.
            CarryForward(currentReading, nextReading, rdngType, obtaroData, fullReadings, true, overrideExisting, false, isAuthLevelOn, authLevelID, false, null, isTargetManualRdng, attrsList,null, attrsNotCFDed, false, sobj, false);
        }

        #endregion
    }
}
