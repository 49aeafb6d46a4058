/*
 * Copies carry-forward attribute values from a source reading onto a target reading, and both
 * readings are handled as untyped objects through reflection helpers. CarryForward first picks the
 * attributes to copy: either every eligible attribute of the reading type, or one given attribute
 * plus those whose carry-forward formula names it. It then filters them by Auto/Standard type and
 * by an exclusion list. For each attribute it gets a value from a calculation formula or from the
 * carry-forward logic, writes it to a custom or standard reading unless an existing value must be
 * kept, and cascades dependent calculation formulas. Afterwards it stamps completion, calculation
 * type, data input method, sync flag, authority level and audit fields on the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.Common.Requests;
using Microsoft.SqlServer.Server;
using System.Data;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.BL.Impls
{
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// Method only to handle Carry Forward functionality for a reading
        /// </summary>
        public bool CarryForward(object SourceReading, object TargetReading, ReadingType readingType, IFDGData obtaroData, ReadingInfo fullReadings = null, bool onlyAuto = false,
            bool overrideExisting = false, bool isMassCF = false, bool isAuthLevelOn = false, long authLevelID = -1, bool onlyStandard = false, AttributeInfo attrToCF = null,
            bool isTargetManualRdng = false, List<AttributeInfo> allAttrs = null, List<ReadingType> allRdngTypes = null, List<AttributeInfo> attrsNotToBeCF = null,
            bool isFromOverwriteCF = false, StopObject sobj = null, bool isTargetReadingNew = false)
        {
            #region INITIAL CHECKS

            // A null reading type ends the call before the target is touched, and it reports the
            // same false as when nothing was carried forward.
            if (readingType == null)
            {
                return false;
            }

            // Holds the name of the attribute being written on a standard reading, so that the
            // same key is used to read and set its color code entry.
            string attributeName = string.Empty;
            // Starts true and is only ever cleared, and only during mass carry forward, by an
            // out-of-range value or a missing required attribute. Clearing it forces ShouldSync to
            // 0 and makes the method return false even though values were written.
            bool shouldDisplayStatusBeCompleted = true;
            List<AttributeInfo> allAttributesToCF = new List<AttributeInfo>();
            // Stays empty when a single attribute is passed in attrToCF, so the required-attribute
            // check after the loop only has work on the all-attributes path.
            List<AttributeInfo> allRequiredAttributes = new List<AttributeInfo>();    // Exclusively used while doing Mass Carry Forward
            // Stays null for custom readings and until a standard attribute gets past the
            // overwrite check; the data-input-method logic after the loop relies on the last
            // dictionary read here.
            Dictionary<string, byte> colorCodeDict = null;

            // First throws if no data input method is named carryforward (compared
            // case-insensitively). Its MetaDataID is what gets stamped on the target, and its
            // VALUE is the precedence level compared against other input methods.
            MetaData CarryForwardText = obtaroData.DataInpMethods.First(x => x.MetaDataName.Equals("carryforward", StringComparison.OrdinalIgnoreCase));

            // Get the Calculation type for source reading
            long srcCalcType = (long)ObjReflectionHelper.GetValueForProperty(SourceReading, "CalculationTypeID");

            // Get the Calculation type for system
            long systemCalcType = obtaroData.CalculationTypes.FirstOrDefault(x => x.MetaDataName.ToLower() == "system").MetaDataID.Value;

            // Get the Calculation type for manual
            long manualCalcType = obtaroData.CalculationTypes.FirstOrDefault(x => x.MetaDataName.ToLower() == "manual").MetaDataID.Value;

            // True when the target is already marked as carried forward; this lets
            // self-referencing Auto attributes be recomputed in the skip check inside the loop.
            bool isDispForManualRdng = false;
            long? dispInputMethodID = (long?)ObjReflectionHelper.GetValueForProperty(TargetReading, "DatainputmethodID");
            isDispForManualRdng = dispInputMethodID == CarryForwardText.MetaDataID.Value;
            // With no specific attribute, the whole reading type is processed.
            if (attrToCF == null)
            {
                // Supplying allAttrs skips this lookup by reading type and view.
                if (allAttrs == null)
                {
                    allAttrs = _AttrInfoDAL.GetManyByReadingTypeID(new RequestContext() { ReadingTypeID = readingType.EntityID, ReadingViewID = readingType.EntityViewID }).ToList();
                }

                // IsRequired must be exactly 1. In the list built next, attributes without a
                // calculation formula sort first (key 0) and those with one sort last (key 99), so
                // plain values are written before formulas that may read them.
                allRequiredAttributes = allAttrs.Where(x => x.IsRequired.HasValue && x.IsRequired.Value.Equals(1)).ToList();

                // Get all the Carry Forward Attributes for this Reading Type (excluding all attributes without Carry Forward Type, all attributes whose datatype is not supported, all inactive attributes)
                allAttributesToCF = allAttrs.Where(x => !string.IsNullOrWhiteSpace(x.CarryForwardTypeName) &&
                                               !string.Equals(x.CarryForwardTypeName, _NoneStr, StringComparison.InvariantCultureIgnoreCase) &&
                                               x.IsSelected == 1 &&
                                               (string.Equals(x.AttributeDataType, "decimal") || string.Equals(x.AttributeDataType, "int") ||
                                               string.Equals(x.AttributeDataType, "bit") || string.Equals(x.AttributeDataType, "string") ||
                                               string.Equals(x.AttributeDataType, "nvarchar") || string.Equals(x.AttributeDataType, "datetime")))
                                       .OrderBy(x => string.IsNullOrWhiteSpace(x.CalculationFormula) ? 0 : 99)
                                       .ToList();
            }
            else
            {
                // Dependents can only be found from a caller-supplied list. For example, with
                // attrToCF named Flow, any selected attribute whose carry-forward formula contains
                // "[flow]" in any letter case is included.
                if (allAttrs != null)
                {
                    // Get all the Carry Forward Attributes for this Reading Type (these attributes must have CF formula based on the passed attribute)
                    allAttributesToCF.AddRange(allAttrs.Where(x => !string.IsNullOrWhiteSpace(x.CarryForwardTypeName) &&
                                                              !string.Equals(x.CarryForwardTypeName, _NoneStr, StringComparison.InvariantCultureIgnoreCase) &&
                                                              x.IsSelected == 1 &&
                                                              !string.IsNullOrWhiteSpace(x.CarryForwardFormula) && x.CarryForwardFormula.ToLower().Contains('[' + attrToCF.AttributeName.ToLower() + ']')));
                }

                // attrToCF itself goes in after its dependents, without the type, selection or
                // data-type filters, unless an attribute with the same ID already matched.
                if (!allAttributesToCF.Any(x => x.AttributeID == attrToCF.AttributeID))
                {
                    allAttributesToCF.Add(attrToCF);
                }

                // Loaded here so that the value helpers and the cascade still get the full
                // attribute list.
                if (allAttrs == null)
                {
                    allAttrs = _AttrInfoDAL.GetManyByReadingTypeID(new RequestContext() { ReadingTypeID = readingType.EntityID, ReadingViewID = readingType.EntityViewID }).ToList();
                }
            }

            bool isCustomRdng = false;
            // A null or any nonzero IsCustom counts as custom; only an explicit 0 selects the
            // standard, property-based path.
            if (!readingType.IsCustom.HasValue || readingType.IsCustom.Value != 0)
            {
                isCustomRdng = true;
            }

            // Becomes true once any attribute is written, and it gates every stamp made after the
            // loop.
            bool rdngUpdated = false;

            // Filters apply in sequence, so onlyAuto together with onlyStandard leaves no
            // attribute at all.
            if (onlyAuto)
            {
                allAttributesToCF = allAttributesToCF.Where(x => x.CarryForwardTypeName.Equals("Auto", StringComparison.CurrentCultureIgnoreCase)).ToList();
            }

            if (onlyStandard)
            {
                allAttributesToCF = allAttributesToCF.Where(x => x.CarryForwardTypeName.Equals("Standard", StringComparison.CurrentCultureIgnoreCase)).ToList();
            }

            if (attrsNotToBeCF != null)
            {
                // Exclusion matches by AttributeID, not by name.
                allAttributesToCF = allAttributesToCF.Where(x => !attrsNotToBeCF.Any(b => b.AttributeID == x.AttributeID)).ToList();
            }

            foreach (AttributeInfo attrInfo in allAttributesToCF)
            {
                // Set only when this attribute was actually written, and it triggers the cascade
                // at the end of the iteration.
                bool shouldBeAdded = false;
                object rdngValueToEnter = null;

                // A calculated attribute with a formula is recomputed from the target reading
                // instead of copied from the source, but only when the source was
                // system-calculated or the attribute is disabled.
                if (attrInfo.IsCalculated == 1 && !string.IsNullOrWhiteSpace(attrInfo.CalculationFormula) &&
                    (srcCalcType == systemCalcType || attrInfo.IsDisabled == 1))
                {
                    rdngValueToEnter = this._GetValueForCalculation(TargetReading, readingType, attrInfo, fullReadings, obtaroData, allAttrs);
                }
                else
                {
                    // In an Auto-only pass on an existing target not already marked carry forward,
                    // an Auto attribute whose own formula references itself is skipped. For
                    // example, Level with formula "[Level] + 1" is skipped, so the target keeps
                    // its current value.
                    if (onlyAuto && !isTargetReadingNew && attrInfo.CarryForwardTypeName.ToLower().Equals("auto") && !isDispForManualRdng &&
                        attrInfo.CarryForwardFormula != null && attrInfo.CarryForwardFormula.ToLower().Contains('[' + attrInfo.AttributeName.ToLower() + ']'))
                    {
                        continue;
                    }

                    rdngValueToEnter = this._GetValueForCarryForward(SourceReading, readingType, attrInfo, fullReadings, obtaroData, allAttrs, sobj);
                }

                // During mass carry forward only decimal and int values are range-checked, and a
                // null value is not checked. A null bound is ignored; with MinValue 0 and MaxValue
                // 100, a value of 120 clears the flag.
                if (isMassCF)
                {
                    if (attrInfo.AttributeDataType.Equals("decimal") || attrInfo.AttributeDataType.Equals("int"))
                    {
                        if (rdngValueToEnter != null)
                        {
                            shouldDisplayStatusBeCompleted = shouldDisplayStatusBeCompleted & (attrInfo.MinValue == null || double.Parse(rdngValueToEnter.ToString()) >= attrInfo.MinValue.Value) &
                                                             (attrInfo.MaxValue == null || double.Parse(rdngValueToEnter.ToString()) <= attrInfo.MaxValue.Value);
                        }
                    }
                }

                // If it is a Custom Reading Type then call the appropriate method, else go ahead with the flow of regular readings
                if (isCustomRdng)
                {
                    #region PROCESSING FOR A CUSTOM READING TYPE

                    // Custom readings hand both the write and the decision about overwriting to
                    // _UpdateCustomAttributeValue, and only its true result counts as an update.
                    if (this._UpdateCustomAttributeValue(TargetReading, attrInfo, rdngValueToEnter, fullReadings, readingType, true, overrideExisting, false, isTargetManualRdng, isFromOverwriteCF))
                    {
                        rdngUpdated = true;
                        shouldBeAdded = true;
                    }

                    #endregion
                }
                else
                {
                    #region PROCESSING FOR A STANDARD READING TYPE

                    // On a standard reading each attribute is a property of the same name on the
                    // target object.
                    object targetValue = ObjReflectionHelper.GetValueForProperty(TargetReading, attrInfo.AttributeName);

                    // An existing value is kept unless overrideExisting is set; a null value or
                    // one whose text is blank counts as empty.
                    if (overrideExisting || targetValue == null || string.IsNullOrWhiteSpace(targetValue.ToString()))
                    {
                        attributeName = attrInfo.AttributeName;

                        // If the target has no ColorCodeDict, nothing is written for this
                        // attribute. An entry of 4 also blocks the write unless the call comes
                        // from an overwrite carry forward.
                        colorCodeDict = (Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(TargetReading, "ColorCodeDict");
                        if (colorCodeDict != null && (isFromOverwriteCF || !colorCodeDict.ContainsKey(attributeName) || colorCodeDict[attributeName] != 4))
                        {

                            // If the data type of the attribute is decimal, then round off the value as per the precision mentioned for this attribute
                            if (attrInfo.AttributeDataType.Equals("decimal"))
                            {
                                // If the value cannot be converted to double, the catch writes the
                                // raw value unrounded.
                                try
                                {
                                    // A null value clears the property.
                                    if (rdngValueToEnter == null)
                                    {
                                        ObjReflectionHelper.SetValueFromObject(TargetReading, attrInfo.AttributeName, null);
                                    }
                                    else
                                    {
                                        var tempValue = Convert.ToDouble(rdngValueToEnter);
                                        // A missing Precision, or one that is zero, negative or
                                        // above 15, falls back to 3 digits; 15 is also the largest
                                        // digit count Math.Round accepts.
                                        var intPrecision = !attrInfo.Precision.HasValue || attrInfo.Precision.Value <= 0 || attrInfo.Precision.Value > 15 ? 3 : (int)attrInfo.Precision.Value;
                                        // Midpoints round away from zero, so 0.125 at precision 2
                                        // becomes 0.13, while 2.34567 with no precision becomes
                                        // 2.346.
                                        double rdngValue = Math.Round(tempValue, intPrecision, MidpointRounding.AwayFromZero);
                                        ObjReflectionHelper.SetValueFromObject(TargetReading, attrInfo.AttributeName, rdngValue);
                                    }
                                }
                                catch (Exception)
                                {
                                    ObjReflectionHelper.SetValueFromObject(TargetReading, attrInfo.AttributeName, rdngValueToEnter);
                                }
                            }
                            else
                            {
                                ObjReflectionHelper.SetValueFromObject(TargetReading, attrInfo.AttributeName, rdngValueToEnter);
                            }

                            rdngUpdated = true;
                            shouldBeAdded = true;

                            // Any previous code for this attribute, including 4, is replaced with
                            // 5 after the write.
                            colorCodeDict[attributeName] = 5;
                        }
                    }

                    #endregion
                }

                if (shouldBeAdded)
                {
                    // If any attribute depends on the current attribute in a calculation formula, fire the calculation flow for them also
                    if (onlyAuto || srcCalcType == systemCalcType)
                    {
                        if (CheckIfDependentAttribute(attrInfo, Enumerations.FormulaLocations.CALCULATION, allAttrs))
                        {
                            // Only attributes of the same entity view are passed to the cascade.
                            this.CalculateCascadingFormulae(attrInfo, TargetReading, allAttrs.Where(x => x.EntityViewID.Value == attrInfo.EntityViewID.Value).ToList(), obtaroData, fullReadings, allRdngTypes, isFromOverwriteCF, true, sobj: sobj);
                        }
                    }
                    else if (srcCalcType == manualCalcType)
                    {
                        if (CheckIfDependentAttribute(attrInfo, Enumerations.FormulaLocations.CALCULATION, allAttrs.Where(x => x.IsDisabled == 1)))
                        {
                            this.CalculateCascadingFormulae(attrInfo, TargetReading, allAttrs.Where(x => x.EntityViewID.Value == attrInfo.EntityViewID.Value).ToList(), obtaroData, fullReadings, allRdngTypes, isFromOverwriteCF, true, sobj: sobj);
                        }
                    }
                }
            }

            // The required-attribute check runs only after a mass carry forward that wrote
            // something. Only null counts as missing, so an empty string passes on a standard
            // reading.
            if (rdngUpdated & isMassCF)
            {
                if (isCustomRdng)
                {
                    foreach (AttributeInfo requiredAttribute in allRequiredAttributes)
                    {
                        if (_GetCustomAttributeValue(TargetReading, requiredAttribute, readingType, string.Empty, string.Empty, fullReadings, allAttrs) == null)
                        {
                            shouldDisplayStatusBeCompleted = false;
                        }
                    }
                }
                else
                {
                    foreach (AttributeInfo requiredAttribute in allRequiredAttributes)
                    {
                        if (ObjReflectionHelper.GetValueForProperty(TargetReading, requiredAttribute.AttributeName) == null)
                        {
                            shouldDisplayStatusBeCompleted = false;
                        }
                    }
                }
            }

            if (rdngUpdated)
            {
                // IsCompleted is set whenever something was written, even when the method goes on
                // to return false for failed checks.
                ObjReflectionHelper.SetValueFromObject(TargetReading, "IsCompleted", 1);
                // Auto-only passes leave the target's calculation type unchanged.
                if (!onlyAuto)
                {
                    ObjReflectionHelper.SetValueFromObject(TargetReading, "CalculationTypeID", srcCalcType);
                }

                if (obtaroData.DataInpMethods != null)
                {
                    object currDispID = ObjReflectionHelper.GetValueForProperty(TargetReading, "DatainputmethodID");
                    // A target with no input method yet is simply marked as carried forward.
                    if (currDispID == null)
                    {
                        ObjReflectionHelper.SetValueFromObject(TargetReading, "DatainputmethodID", CarryForwardText.MetaDataID.Value);
                    }
                    else
                    {
                        // A manual target reading keeps whatever input method it already has.
                        if (!isTargetManualRdng)
                        {
                            // First throws if the current ID is not among the known input methods.
                            MetaData overrideText = obtaroData.DataInpMethods.First(x => x.MetaDataID.Value.Equals((long)currDispID));

                            // Set the reading's Display Text back to CF only if it is not Manual OverWritten, because the 'Manual OverWritten' takes highest precedence when it comes to reading's Display Text
                            // Additionally, if onlyAuto is false, then revert directly when the override type is greater than CF
                            if (!onlyAuto && overrideText.VALUE.Value > CarryForwardText.VALUE.Value)
                            {
                                ObjReflectionHelper.SetValueFromObject(TargetReading, "DatainputmethodID", CarryForwardText.MetaDataID.Value);
                            }
                            else
                            {
                                // Otherwise the input method reverts to carry forward only when no
                                // attribute is still coded 4.
                                if (!isCustomRdng)
                                {
                                    if (colorCodeDict != null)
                                    {
                                        if (isFromOverwriteCF)
                                        {
                                            // An overwrite carry forward resets every entry to 5,
                                            // which clears all 4s so that the check below passes.
                                            colorCodeDict.Keys.ToList().ForEach(x => { colorCodeDict[x] = 5; });
                                        }

                                        if (!onlyAuto)
                                        {
                                            if (!colorCodeDict.Values.Any(x => x == 4))
                                            {
                                                ObjReflectionHelper.SetValueFromObject(TargetReading, "DatainputmethodID", CarryForwardText.MetaDataID.Value);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Custom readings apply the same rule across their six typed
                                    // value lists, matched to this reading by ReadingID.
                                    const long orangeCode = 4;

                                    // The target must be a CustomReading with a ReadingID here, or
                                    // the cast and Value access throw.
                                    long currRdngID = ((CustomReading)TargetReading).ReadingID.Value;

                                    if (isFromOverwriteCF)
                                    {
                                        fullReadings.CustomReadings.DecimalReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).ToList().ForEach(y => y.ColorCode = 5);

                                        fullReadings.CustomReadings.IntegerReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).ToList().ForEach(y => y.ColorCode = 5);

                                        fullReadings.CustomReadings.StringReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).ToList().ForEach(y => y.ColorCode = 5);

                                        fullReadings.CustomReadings.BitReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).ToList().ForEach(y => y.ColorCode = 5);

                                        fullReadings.CustomReadings.DateReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).ToList().ForEach(y => y.ColorCode = 5);

                                        fullReadings.CustomReadings.TextReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).ToList().ForEach(y => y.ColorCode = 5);
                                    }

                                    bool anyDecOrange = fullReadings.CustomReadings.DecimalReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).Any(y => y.ColorCode.HasValue && y.ColorCode.Value == orangeCode);

                                    bool anyIntOrange = fullReadings.CustomReadings.IntegerReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).Any(y => y.ColorCode.HasValue && y.ColorCode.Value == orangeCode);

                                    bool anyStrOrange = fullReadings.CustomReadings.StringReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).Any(y => y.ColorCode.HasValue && y.ColorCode.Value == orangeCode);

                                    bool anyBitOrange = fullReadings.CustomReadings.BitReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).Any(y => y.ColorCode.HasValue && y.ColorCode.Value == orangeCode);

                                    bool anyDtOrange = fullReadings.CustomReadings.DateReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).Any(y => y.ColorCode.HasValue && y.ColorCode.Value == orangeCode);

                                    bool anyTxtOrange = fullReadings.CustomReadings.TextReadings.Where(x => x.ReadingID.Value.Equals(currRdngID)).Any(y => y.ColorCode.HasValue && y.ColorCode.Value == orangeCode);

                                    // Carry forward is restored only outside Auto-only passes and
                                    // only when none of the six lists holds a value coded 4 for
                                    // this reading.
                                    if (!onlyAuto && !anyDecOrange && !anyIntOrange && !anyStrOrange && !anyBitOrange && !anyDtOrange && !anyTxtOrange)
                                    {
                                        ObjReflectionHelper.SetValueFromObject(TargetReading, "DatainputmethodID", CarryForwardText.MetaDataID.Value);
                                    }
                                }
                            }
                        }
                    }
                }

                // When the checks passed, a null or -1 ShouldSync is promoted to 1, while any
                // other value, including 0, is left as is. When they failed it is always forced to
                // 0.
                object shouldSync = ObjReflectionHelper.GetValueForProperty(TargetReading, "ShouldSync");

                if (shouldDisplayStatusBeCompleted)
                {
                    if (shouldSync == null || shouldSync.ToString().Equals("-1"))
                    {
                        ObjReflectionHelper.SetValueFromObject(TargetReading, "ShouldSync", 1);
                    }
                }
                else
                {
                    ObjReflectionHelper.SetValueFromObject(TargetReading, "ShouldSync", 0);
                }

                // The authority level is written only when the caller turns it on, and it takes
                // the passed authLevelID as given, -1 by default.
                if (isAuthLevelOn)
                {
                    ObjReflectionHelper.SetValueFromObject(TargetReading, "AuthorityLevelID", authLevelID);
                }

                // Audit fields take the logged-in user and the local clock time.
                ObjReflectionHelper.SetValueFromObject(TargetReading, "ModifiedBy", obtaroData.LoggedInUser);
                ObjReflectionHelper.SetValueFromObject(TargetReading, "ModifiedOn", DateTime.Now);
            }

            // True only when something was written and no mass-carry-forward check failed; a
            // normal call writing values returns true because the flag is never cleared outside
            // mass mode.
            return rdngUpdated && shouldDisplayStatusBeCompleted;

            #endregion
        }
    }
}
