using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Constants;
using TordeLio.OBTARO.Common.Utils;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using Tordelio.OBTARO.FormulaEngine.Interfaces;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using ObjectType = TordeLio.OBTARO.Common.Utils.Enumerations.ObjectType;

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    /// This class was created in order to avoid a circular dependency between a InterpolationBL and a CalculationBL
    /// The moment a circular dependency was detected, both worker classes were combined in a single BL class
    /// </summary>
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// Returns (true, value) when the formula was evaluated, even if the value is null. Returns
        /// (false, null) when it could not be calculated, and callers must then leave the attribute
        /// untouched.
        /// </summary>
        public Tuple<bool, object> GetValueForDependentAttribute(object ReadingObj, AttributeInfo AttrInfo, ReadingInfo fullReadings, ReadingType ReadingTypeMeta, IFDGData obtaRoData, ReadingType otherReadingType = null, List<AttributeInfo> attrInfos = null, StopObject sobj = null, bool fromInterpolation = false)
        {
            var returnValue = new Tuple<bool, object>(false, null);
            var propertyBagOfObjects = new Dictionary<string, object>(); //will be used to save the name and value of each property present in the formula

            //populate a dictionary with the type (as key) and value (as value) of each property
            //in a shared instance of the FormulaInterpreter
            if (AttrInfo.CalculationFormula.ToLower().Contains("days_from_lastreading()"))
            {
                var daysDiffernce = GetDaysFromLastReading(ReadingObj, fullReadings, ReadingTypeMeta);
                // -1 means there is no earlier non-black-ink reading, or the reading type is not
                // handled. The whole formula is then treated as not calculable rather than
                // evaluated with a bogus day count.
                if (daysDiffernce == -1)
                {
                    return returnValue;
                }
                propertyBagOfObjects["days_from_lastreading()"] = daysDiffernce;
            }
            var formulaReplacedWithValues = _ReplaceAggregateFunctionsWithValues(ReadingObj, AttrInfo.CalculationFormula, obtaRoData, fullReadings, AttrInfo, attrInfos, null);
            if (!string.IsNullOrWhiteSpace(formulaReplacedWithValues))
            {
                decimal asDecimal;
                //check if the formula only contains numbers (that happens mainly with carry forward)
                if (decimal.TryParse(formulaReplacedWithValues, out asDecimal))
                {
                    // A formula that reduces to a plain number, as carry forward produces, is
                    // returned as is. It skips rounding, NaN handling and picklist mapping.
                    return new Tuple<bool, object>(true, asDecimal);
                }
            }
            var AttrNameList = GetPropertiesFromFormula(formulaReplacedWithValues);
            //Convert NaN or Inf to null depending web.config settings
            var ignoreNanAndInfinity = false;
            // A missing or unparsable setting leaves this false, so NaN and Infinity are kept.
            bool.TryParse(ConfigurationManager.AppSettings["IgnoreNaNInf"], out ignoreNanAndInfinity);
            foreach (var dependedAttrName in AttrNameList)
            {
                object objValue = null;
                objValue = _GetAttributeValue(ReadingObj, dependedAttrName, AttrInfo, fullReadings, obtaRoData, formulaReplacedWithValues, otherReadingType, false, null, attrInfos, null, sobj);
                var returnZeroWhenAttributeValueIsNull = false;
                bool.TryParse(ConfigurationManager.AppSettings["NullAsZero"], out returnZeroWhenAttributeValueIsNull);
                if (objValue == null)
                {
                    // A null operand becomes 0 only when the engine uses default values and
                    // NullAsZero is true. Any other null aborts the calculation below.
                    if (itfCompEngine.Options == NullHandlingOptions.UseDefaultValue & returnZeroWhenAttributeValueIsNull)
                    {
                        // The name is matched in bracket form, with each underscore turned into
                        // "].[". For example "tank_level" is looked for as "isnull([tank].[level".
                        // An operand wrapped in isnull stays null so isnull can supply its own
                        // default.
                        if (formulaReplacedWithValues.ToLower().Contains("isnull([" + dependedAttrName.ToLower().Replace("_", "].[")))
                        {
                            objValue = null;
                        }
                        else
                        {
                            objValue = 0;
                        }
                    }
                    else
                    {
                        return returnValue;
                    }

                }
                
                var key = dependedAttrName;
                // A property that appears more than once keeps the last value read.
                if (!propertyBagOfObjects.ContainsKey(key))
                {
                    propertyBagOfObjects.Add(key, objValue);
                }
                else
                {
                    propertyBagOfObjects[key] = objValue;
                }
            }
            if (AttrInfo.CalculationFormula.Contains("Rollover"))//If the formula Contains Rollover then we will have to set RolloverValue to be used in the formula interpreter calculation
            {
                // Captures a trailing ",<digits>)" limit. For example "Rollover([x],9999)" gives
                // RolloverValue 10000, one past the highest value before the counter wraps.
                var pattern = @"(,[0-9]*\))";
                var formulaSplit = _FormatFormula(formulaReplacedWithValues, false).Split(new[] { StringUtils.FormulaAndMsgSeparatorStr }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault().Replace(StringUtils.DoubleQuoteStr, string.Empty);
                Match m = Regex.Match(formulaSplit, pattern);
                if (m.Success)
                {
                    propertyBagOfObjects["RolloverValue"] = 1d + double.Parse(m.Captures[0].Value.Replace(",", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty));

                }
                else
                {
                    // Without an explicit limit, the MaxValue of the first property in the formula
                    // is used, so that attribute must have MaxValue set.
                    var dependAttrInfo = _AttrInfoDAL.GetAttrByName(AttrNameList[0], AttrInfo);
                    propertyBagOfObjects["RolloverValue"] = 1d + dependAttrInfo.MaxValue.Value;
                }
            }
            object calcResult = null;
            //return the calculated value  to the object
            //if the formula is wrong i.e. the formula still contains [] after the Db values replacement

            try
            {
                // Exceptions from evaluation fall through to the empty catch below, and the method
                // then returns (false, null).
                calcResult = itfCompEngine.EvaluateToObject(ConvertFormulaToExpression(formulaReplacedWithValues), propertyBagOfObjects, true);
                if (AttrInfo.AttributeDataType.Equals("decimal", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A missing or negative precision defaults to 4 when IsCustom is 0 and to 8
                    // otherwise, including when IsCustom is null. A precision of 0 skips all
                    // rounding and the NaN/Infinity handling below.
                    long decimalPrecision = (!AttrInfo.Precision.HasValue || AttrInfo.Precision.Value < 0) ? (ReadingTypeMeta.IsCustom.HasValue && ReadingTypeMeta.IsCustom.Value == 0 ? 4 : 8) : AttrInfo.Precision.Value;
                    if (decimalPrecision > 0)
                    {
                        try
                        {
                            //special case when the formula interpreter is not able to interpret the formula - used for Dividing by 0 case. 
                            //This is NOT supported by the formula interpreter
                            if (calcResult!=null && calcResult.ToString().Equals("nil"))
                            {
                                calcResult = null;
                            }
                            else 
                            {
                                if (fromInterpolation)
                                {
                                    // Interpolation keeps the default to-even midpoint rounding,
                                    // so 0.125 at precision 2 gives 0.12 here but 0.13 in the
                                    // other branch. Changing either branch changes stored results.
                                    calcResult = Math.Round((double)calcResult, (int)decimalPrecision);
                                }
                                else
                                {
                                    //Midpoint rounding default changed to AwayFromZero for cosistency with normal rounding
                                    calcResult = Math.Round((double)calcResult, (int)decimalPrecision, MidpointRounding.AwayFromZero);
                                }
                            }
                            // Convert NaN or Inf to null to defaul behavior with .Net Framewok 4.0 and below
                            if (ignoreNanAndInfinity && calcResult!=null)
                            {
                                // Infinity and NaN are nulled only when IgnoreNaNInf is true, and
                                // only for decimal attributes with precision above 0.
                                if (Double.IsInfinity((double)calcResult))
                                {
                                    calcResult = null;
                                }
                                else if (Double.IsNaN((double)calcResult))
                                {
                                    calcResult = null;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed cast or rounding is logged at Information level, and the
                            // unrounded result is still returned as a success.
                            Logger.Log(ex.ToString(), EventLogEntryType.Information);
                        }
                    }
                }
                else if (AttrInfo.AttributeTypeName.ToLower().Equals("picklist") && calcResult != null)
                {
                    // For picklists, a numeric result is taken as an option ID. Any other result
                    // is matched against option names, ignoring case and spaces, so "Shut In"
                    // matches "shutin".
                    var pickListOptions = _metaDataDAL.GetMetadaByListID(AttrInfo.PicklistOptionSetID.Value);
                    long metadataId = -1;
                    if (calcResult != null && long.TryParse(calcResult.ToString(), out metadataId))
                    {
                        // -1 is kept unmapped so it passes through as is.
                        if (metadataId != -1)
                        {
                            calcResult = pickListOptions.FirstOrDefault(x => x.MetaDataID.Value.Equals(metadataId)).MetaDataID.Value;
                        }
                    }
                    else 
                    {
                        calcResult = pickListOptions.FirstOrDefault(x => x.MetaDataName.ToLower().Replace(" ", "").Equals(calcResult.ToString().ToLower().Replace(" ", ""))).MetaDataID.Value;
                    }
                    
                }
                // This is reached for any type that did not throw, including a null result.
                returnValue = new Tuple<bool, object>(true, calcResult);
            }
            catch (Exception)
            {
                //We will silence this exception . We will not throw an exception here if we are not able to evaluate the formula.
                //If we return null, it means that we could not calculate anything, the caller should check for this
            }

            return returnValue;
        }

        /// <summary>
        /// Gives the whole days between this reading's date and the latest non-black-ink reading in
        /// the loaded set. Time of day is ignored, so 23:00 on one day to 01:00 the next counts as
        /// 1. Returns -1 when there is no such reading or the type is not one of those listed.
        /// </summary>
        private int GetDaysFromLastReading(object rdng, ReadingInfo fullReadings, ReadingType rdngType)
        {
            int returnValue = -1;
            if (rdngType.IsCustom == 1)
            {
                var crdng = (CustomReading)rdng;
                var rdngTime = DateUtils.GetRdngDateWithTimePortion(crdng.ReadingDate, crdng.ReadingTime);
                // Custom readings compare ReadingTime with the literal "B", while the other types
                // use BLACK_INK.
                var prevRdng = fullReadings.CustomReadings.CustomReadings.Where(p => p.ReadingTime != "B").OrderByDescending(i => i.ReadingDate).FirstOrDefault();
                if (prevRdng != null)
                {
                    returnValue = (int)(crdng.ReadingDate.Date - prevRdng.ReadingDate.Date).TotalDays;
                }
            }
            else if (rdngType.EntityRealName.ToLower().Equals("wellreading"))
            {
                var crdng = (WellReading)rdng;
                var rdngTime = DateUtils.GetRdngDateWithTimePortion(crdng.ReadingDate.Value, crdng.ReadingTime);
                var prevRdng = fullReadings.WellLists.Wells.Where(p => p.ReadingTime != ReadingTimeConstants.BLACK_INK).OrderByDescending(i => i.ReadingDate).FirstOrDefault();
                if (prevRdng != null)
                {
                    returnValue = (int)(crdng.ReadingDate.Value.Date - prevRdng.ReadingDate.Value.Date).TotalDays;
                }
            }
            else if (rdngType.EntityRealName.ToLower().Equals("singlephaseoiltankreading"))
            {
                var crdng = (SinglePhaseOilTankReading)rdng;
                var rdngTime = DateUtils.GetRdngDateWithTimePortion(crdng.ReadingDate, crdng.ReadingTime);
                var prevRdng = fullReadings.TankLists.SinglePhaseOilTankReadings.Where(p => p.ReadingTime != ReadingTimeConstants.BLACK_INK).OrderByDescending(i => i.ReadingDate).FirstOrDefault();
                if (prevRdng != null)
                {
                    returnValue = (int)(crdng.ReadingDate.Date - prevRdng.ReadingDate.Date).TotalDays;
                }
            }
            else if (rdngType.EntityRealName.ToLower().Equals("singlephasewatertankreading"))
            {
                var crdng = (SinglePhaseWaterTankReading)rdng;
                var rdngTime = DateUtils.GetRdngDateWithTimePortion(crdng.ReadingDate, crdng.ReadingTime);
                var prevRdng = fullReadings.TankLists.SinglePhaseWaterTankReadings.Where(p => p.ReadingTime != ReadingTimeConstants.BLACK_INK).OrderByDescending(i => i.ReadingDate).FirstOrDefault();
                if (prevRdng != null)
                {
                    returnValue = (int)(crdng.ReadingDate.Date - prevRdng.ReadingDate.Date).TotalDays;
                }
            }
            else if (rdngType.EntityRealName.ToLower().Equals("dualphaseoilwatertankreading"))
            {
                var crdng = (DualPhaseOilWaterTankReading)rdng;
                var rdngTime = DateUtils.GetRdngDateWithTimePortion(crdng.ReadingDate, crdng.ReadingTime);
                var prevRdng = fullReadings.TankLists.DualPhaseOilWaterTankReadings.Where(p => p.ReadingTime != ReadingTimeConstants.BLACK_INK).OrderByDescending(i => i.ReadingDate).FirstOrDefault();
                if (prevRdng != null)
                {
                    returnValue = (int)(crdng.ReadingDate.Date - prevRdng.ReadingDate.Date).TotalDays;
                }
            }
            else if (rdngType.EntityRealName.ToLower().Equals("lactmeterreading"))
            {
                var crdng = (LactMeterReading)rdng;
                var rdngTime = DateUtils.GetRdngDateWithTimePortion(crdng.ReadingDate, crdng.ReadingTime);
                var prevRdng = fullReadings.MeterLists.LACTMeters.Where(p => p.ReadingTime != ReadingTimeConstants.BLACK_INK).OrderByDescending(i => i.ReadingDate).FirstOrDefault();
                if (prevRdng != null)
                {
                    returnValue = (int)(crdng.ReadingDate.Date - prevRdng.ReadingDate.Date).TotalDays;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Evaluates the formula, stores the result on the reading and marks how the value arose.
        /// Returns false when nothing was calculated, leaving the stored value and colour
        /// unchanged.
        /// </summary>
        private bool _CalculateDependentAttributes<T>(T ReadingObj, AttributeInfo AttrInfo, ReadingObjectType DestinationTableNameEnum, ObjectType ObjectTypeEnum, ReadingInfo fullReadings, ReadingType ReadingTypeMeta, IFDGData obtaRoData, bool isFromFill = false, bool isFromCarryforward = false, List<AttributeInfo> attrInfos = null, bool isFromOverwriteCF = false, bool isFromAutoCF = false, StopObject sobj = null, bool fromInterpolation = false)
        {
            var attrName = AttrInfo.AttributeName;

            var valueTuple = GetValueForDependentAttribute(ReadingObj, AttrInfo, fullReadings, ReadingTypeMeta, obtaRoData: obtaRoData, attrInfos: attrInfos, sobj: sobj, fromInterpolation: fromInterpolation);
            if (!valueTuple.Item1)
            {
                return false;
            }


            // Only IsCustom == 0 sets the property directly by reflection. Custom readings and a
            // null IsCustom both go to the field container path below.
            if (ReadingTypeMeta.IsCustom.HasValue)
            {
                if (ReadingTypeMeta.IsCustom.Value == 0)
                {
                    // Call the same function for Well reading and Custom readings as both will use EntityFramework objects to set value. 
                    // Since the values cames from DB as decimal, not need to validate maxlenth off number

                    ObjReflectionHelper.SetValueFromObject(ReadingObj, attrName, valueTuple.Item2);
                    object dictionaryAsObject = ObjReflectionHelper.GetValueForProperty(ReadingObj, "ColorCodeDict");

                    // Auto carry forward never changes colour codes.
                    if (dictionaryAsObject != null && !isFromAutoCF)
                    {
                        var dictionaryToPopulate = (Dictionary<string, byte>)dictionaryAsObject;
                        // A rule-based colour is kept unless this is an overwrite of a carry
                        // forward, which always recolours. The precedence is fill, then carry
                        // forward, then interpolation.
                        if (isFromOverwriteCF || dictionaryToPopulate != null && (!dictionaryToPopulate.ContainsKey(attrName) || dictionaryToPopulate[attrName] != (byte)ColorCode.COLOR_RULE_BASED))
                        {
                            if (isFromFill) //If is from fill then color is changed to blue
                            {
                                dictionaryToPopulate[attrName] = (byte)ColorCode.BLUE;
                            }
                            else if (isFromCarryforward) // If carry Forward then color is changed to dark Green
                            {
                                dictionaryToPopulate[attrName] = (byte)ColorCode.COLOR_CF;
                            }
                            else //Otherwise is changed to brown
                            {
                                dictionaryToPopulate[attrName] = (byte)ColorCode.COLOR_INTERPOLATION;
                            }
                        }

                    }
                    return true;
                }
            }
            {
                // We should check here the data type for value returned from Formula Engine 
                // Call for a Custom Reading object, this should set the value in the correct FieldContainer
                _UpdateCustomAttributeValue(ReadingObj, AttrInfo, valueTuple.Item2, fullReadings, ReadingTypeMeta, isFromCarryforward, true, isFromFill, false, isFromOverwriteCF, isFromAutoCF);

            }

            return true;
        }
    }
}
