using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.DAL.Interfaces;
using TordeLio.OBTARO.Model.ModelExt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTARO.BL.Impls
{    
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// Determines whether the current attribute has any other attributes depending on it through CF.
        /// </summary>
        /// <param name="AttrInfo">current attribute.</param>
        /// <param name="attrInfos">list of reading type attributes.</param>
        /// <param name="onlyAuto">if set to <c>true</c> [only automatic].</param>
        /// <returns>true if there are any carry forwards</returns>
        public bool CheckIfAnyCarryForward(AttributeInfo AttrInfo, IEnumerable<AttributeInfo> attrInfos, bool onlyAuto = false)
        {
            // Counts attributes whose carry-forward type is set and is not the "none" value. With
            // onlyAuto false, the AttrInfo argument is not used at all.
            var selectedReadingTypeAttrs = attrInfos.Where(x => x.IsSelected == 1 &&
                                                        !String.IsNullOrWhiteSpace(x.CarryForwardTypeName) &&
                                                        !String.Equals(x.CarryForwardTypeName, _NoneStr, StringComparison.CurrentCultureIgnoreCase));
            if (!onlyAuto)
                return selectedReadingTypeAttrs.Count() > 0;
            else
            {
                // The attribute counts as carrying forward when its own type is "auto" (any case),
                // or when a selected attribute's carry-forward formula refers to it as "[name]".
                var autoSelected = !String.IsNullOrWhiteSpace(AttrInfo.CarryForwardTypeName) && AttrInfo.CarryForwardTypeName.ToLower().Equals("auto");
                // This is a case-insensitive substring test, so a bracketed name inside a longer
                // token still matches.
                var CFFormula = selectedReadingTypeAttrs.Any(x => !String.IsNullOrWhiteSpace(x.CarryForwardFormula) && x.CarryForwardFormula.ToLower().Contains("[" + AttrInfo.AttributeName.ToLower() + "]"));
                return autoSelected || CFFormula;
            }
        }

        /// <summary>
        /// Gets the list of attributes affected by the formatting formula.
        /// </summary>
        /// <param name="AttrInfo">The attribute information.</param>
        /// <param name="allRdngTypeAttrs">All reading type attributes.</param>
        /// <returns></returns>
        public List<AttributeInfo> GetAffectedAttrsByFormattingFormula(AttributeInfo AttrInfo, IEnumerable<AttributeInfo> allRdngTypeAttrs)
        {
            var affectedContents = new List<AttributeInfo>();
            
            try 
            {
                // If current attribute's formatting formula has value formatters and other attr
                // formatting formula has current attribute name
                // OR
                // Current attribute's formatting formula has current mode formatters 
                List<string> modeFormatters = new List<string>() { "[well].", "[tank].", "[meter].", "[equipment].", "[reading]." };
                foreach (AttributeInfo attr in allRdngTypeAttrs)
                {
                    // Any attribute whose formatting formula refers to "[name]" is affected. This
                    // includes AttrInfo itself if it refers to itself, so the same attribute can
                    // be added twice.
                    if(!String.IsNullOrWhiteSpace(attr.FormattingFormula) && attr.FormattingFormula.ToLower().Contains("[" + AttrInfo.AttributeName.ToLower() + "]"))
                    {
                        affectedContents.Add(attr);
                    }
                }

                if(!String.IsNullOrWhiteSpace(AttrInfo.FormattingFormula) && modeFormatters.Any(x => AttrInfo.FormattingFormula.ToLower().Contains(x)))
                {
                    affectedContents.Add(AttrInfo);
                }
            }
            catch(Exception exc)
            {
                Logger.Log("Exception while getting attributes impacted by current attribute's formatting" +
                        " formula", System.Diagnostics.EventLogEntryType.Error, exc);
            }

            return affectedContents;
        }

        /// <summary>
        /// Gets the affected attrs by custom formula.
        /// </summary>
        /// <param name="AttrInfo">The attr info.</param>
        /// <param name="allRdngTypeAttrs">All RDNG type attrs.</param>
        /// <returns></returns>
        public List<AttributeInfo> AffectedAttrsByCustomFormula(AttributeInfo AttrInfo, IEnumerable<AttributeInfo> allRdngTypeAttrs) 
        {
            var affectedAttrs = new List<AttributeInfo>();
            try
            {
                foreach (AttributeInfo attr in allRdngTypeAttrs)
                {
                    // Has custom validation formula
                    if (!String.IsNullOrWhiteSpace(attr.CustomValidationFormula)) 
                    {
                        // Get all sub-expressions
                        var subExpressions = GetCustValSubExpressions(attr.CustomValidationFormula);
                        // Each '|'-separated part is "expression;message". Only the text before
                        // the first ';' is checked for references.
                        foreach (string subExpr in subExpressions)
                        {
                            var formatted = _FormatCustValidationFormula(subExpr.Split(';')[0]);
                            // Property names can come back with a "_name"/"_Name" suffix. The
                            // suffix is stripped so they match the plain attribute name. An
                            // attribute is added once for every sub-expression that matches, so
                            // duplicates are possible.
                            if(GetPropsForCustomValidationFormula(formatted).Any(x => x.Replace("_name", "").Replace("_Name", "").Equals(AttrInfo.AttributeName, StringComparison.CurrentCultureIgnoreCase)))
                                affectedAttrs.Add(attr);                            
                        }
                            
                    }
                }
            }
            catch (Exception)
            {
            }
            return affectedAttrs;
        }      

        /// <summary>
        /// Determines whether [is dependent attribute] [the specified current attr information].
        /// </summary>
        /// <param name="AttrInfo">The attribute information.</param>
        /// <param name="allRdngTypeAttrs">All reading type attrs.</param>
        /// <returns>
        ///   <c>true</c> if [is dependent attribute] [the specified current attr information]; otherwise, <c>false</c>.
        /// </returns>
        public bool CheckIfDependentAttribute(AttributeInfo AttrInfo, FormulaLocations formulaLocation = FormulaLocations.CalculationFormula, IEnumerable<AttributeInfo> allRdngTypeAttrs = null)
        {
            // When a list is supplied, it is narrowed to the same reading type and view. Otherwise
            // the attributes are loaded through the DAL with the same two keys.
            var rdngTypeAttrs = allRdngTypeAttrs != null 
                                ? allRdngTypeAttrs.Where(x => x.ReadingTypeID == AttrInfo.ReadingTypeID && x.EntityViewID == AttrInfo.EntityViewID) 
                                : _AttrInfoDAL.GetManyByReadingTypeID(new RequestContext() { ReadingTypeID = AttrInfo.ReadingTypeID, ReadingViewID = AttrInfo.EntityViewID});
            
            switch (formulaLocation)
            {
                case FormulaLocations.CalculationFormula :
                    // If no attribute in the set has a formula at this location, the switch falls
                    // through and the method returns false.
                    if(rdngTypeAttrs.Any(a => !String.IsNullOrWhiteSpace(a.CalculationFormula))) {
                        // Any formula that uses the "[reading].[" prefix makes every attribute
                        // count as dependent, whether or not it names AttrInfo.
                        return rdngTypeAttrs.Any(x => !String.IsNullOrWhiteSpace(x.CalculationFormula)
                                                && (x.CalculationFormula.ToLower().Contains("[reading].[") || x.CalculationFormula.ToLower().Contains("[" + AttrInfo.AttributeName.ToLower() + "]")));
                    }
                    break;

                case FormulaLocations.CarryForwardFormula :
                    if(rdngTypeAttrs.Any(a => !String.IsNullOrWhiteSpace(a.CarryForwardFormula))) {
                        return rdngTypeAttrs.Any(x => !String.IsNullOrWhiteSpace(x.CarryForwardFormula)
                                                && (x.CarryForwardFormula.ToLower().Contains("[reading].[") || x.CarryForwardFormula.ToLower().Contains("[" + AttrInfo.AttributeName.ToLower() + "]")));
                    }
                    break;

                case FormulaLocations.CustomValidationFormula :
                    if(rdngTypeAttrs.Any(a => !String.IsNullOrWhiteSpace(a.CustomValidationFormula))) {
                        return rdngTypeAttrs.Any(x => !String.IsNullOrWhiteSpace(x.CustomValidationFormula)
                                                && (x.CustomValidationFormula.ToLower().Contains("[reading].[") || x.CustomValidationFormula.ToLower().Contains("[" + AttrInfo.AttributeName.ToLower() + "]")));
                    }
                    break;                  
            }
            // Locations not listed in the switch always give false.
            return false;
        }

        /// <summary>
        /// Evaluates the formatting formula.
        /// </summary>
        /// <param name="ReadingObj">The reading object.</param>
        /// <param name="AttrInfo">The attr information.</param>
        /// <param name="obtaRoData">The f DG data.</param>
        /// <param name="objID">The object identifier. (pass the entity attribute value id for tank readings, well id for well readings)</param>
        /// <param name="fullReadings">The full readings object.</param>
        /// <param name="attrVal">The attribute value.</param>
        /// <param name="isFromOtherAttr">if set to <c>true</c> [is from another attribute].</param>
        /// <param name="allAttrs">All attributes.</param>
        /// <param name="metaList">The meta list.</param>
        /// <param name="sobj">The sobj.</param>
        /// <returns>List of actions</returns>
        public FormattingFormulaActionType EvaluateFormattingFormula(Object ReadingObj, AttributeInfo AttrInfo, IFDGData obtaRoData, long objID = -1, ReadingInfo fullReadings = null, Object attrVal = null, bool isFromOtherAttr = false, List<AttributeInfo> allAttrs = null, List<TordeLio.OBTARO.DataEntities.MetaData> metaList = null, StopObject sobj = null)
        {
            // Default action Enable
            FormattingFormulaActionType actionType = FormattingFormulaActionType.Enable_if;
            try 
            {
                    // Strip whitespace (linebreaks will stop DLR from resolving action)    
                    string formattingFormula = System.String.Copy(AttrInfo.FormattingFormula.Replace("\n", "").Replace("\r", "")).Split('|').Last();
                    
                    // Regex to match action in the string
                    string pattern = @"\b[^()]+\((.*)\)$";
                    Match matches = Regex.Match(formattingFormula, pattern);

                    string expression = String.Empty;
                    string action = String.Empty;
                    // If matches are found
                    if (matches.Success)
                    {
                        // First child group is the expression
                        expression = matches.Groups[1].Value;
                        if(!String.IsNullOrWhiteSpace(expression))
                        {
                            // Removing the "(expression)" text leaves only the action name, which
                            // is then parsed case-insensitively into the enum.
                            action = formattingFormula.Replace("(" + expression + ")", "");

                            // Format and evaluate expression
                            var formattedExpr = _FormatCustValidationFormula(expression);
                            // A true result applies the action exactly as written in the formula.
                            // A false result applies its opposite.
                            if (_ValidateAttributeValue(ReadingObj, AttrInfo, ReadingObjectType.ClassObject, fullReadings, obtaRoData, formattedExpr, objID, attrVal, isFromOtherAttr, 
                                                         allAttrs, metaList, sobj)) 
                            {
                                actionType = EnumUtils.ParseEnum<FormattingFormulaActionType>(action, true);
                            }
                            else 
                            {
                                // When the condition is false, the opposite action is used. Any
                                // action containing "show" becomes hide_and_clear_if, so the field
                                // is cleared as well as hidden.
                                if (action.ToLower().Contains("show")) 
                                {
                                    action = "hide_and_clear_if";
                                }
                                else if (action.ToLower().Contains("hide")) 
                                {
                                    action = "show_if";
                                }
                                else if (action.ToLower().Equals("enable_if")) 
                                {
                                    // Only an exact "enable_if" is flipped, and it becomes
                                    // disable_and_clear_if, not plain disable_if.
                                    action = action.ToLower().Replace("enable_if", "disable_and_clear_if");
                                }
                                else if (action.ToLower().Equals("disable_if") || action.ToLower().Equals("disable_and_clear_if")) 
                                {
                                    // Both replacements run in sequence, so either disable form
                                    // ends up as "enable_if". Any other action name goes to the
                                    // parse below unchanged.
                                    action = action.ToLower().Replace("disable_if", "enable_if");
                                    action = action.ToLower().Replace("disable_and_clear_if", "enable_if");
                                }
                                actionType = EnumUtils.ParseEnum<FormattingFormulaActionType>(action, true);
                            }
                        }
                    }
            }
            catch (Exception exc)
            {
                Logger.Log("Exception while evaluating formatting formula expression",
                    System.Diagnostics.EventLogEntryType.Error, exc);
            }
            return actionType;
        }

        /// <summary>
        /// Validates against custom formula.
        /// </summary>
        /// <param name="ReadingObj">The reading object.</param>
        /// <param name="AttrInfo">The attribute information.</param>
        /// <param name="obtaRoData">The app level data.</param>
        /// <param name="ValidationMessage">The validation message.</param>
        /// <param name="objID">The object identifier. (pass the entity attribute value id for tank readings, well id for well readings)</param>
        /// <param name="fullReadings">The full readings object.</param>
        /// <param name="CellValue">The cell value.</param>
        /// <param name="isFromOtherAttr">if set to <c>true</c> [is from another attribute].</param>
        /// <param name="allAttrs">All attributes.</param>
        /// <param name="metaList">The meta list.</param>
        /// <param name="sObj">The s object.</param>
        /// <returns></returns>
        public bool ValidateAgainstCustomFormula(Object ReadingObj, AttributeInfo AttrInfo, IFDGData obtaRoData, ref string ValidationMessage, long objID = -1, ReadingInfo fullReadings = null, Object CellValue = null, bool isFromOtherAttr = false, 
                List < AttributeInfo > allAttrs = null, List < TordeLio.OBTARO.Model.ModelExt.PickList > metaList = null, StopObject sObj = null)
        {
            ValidationMessage = String.Empty;
            bool isReadingValid = false;
            try 
            {
                // A null CustomValidationFormula throws here, and the catch below turns that into
                // false with an empty message.
                string formula = String.Copy(AttrInfo.CustomValidationFormula);
                List<string> subExpressions = GetCustValSubExpressions(formula);
                foreach(var subExpr in subExpressions)
                {
                    // only if formatting format contains a ';', consider as valid.
                    if(subExpr.Contains(';'))
                    {
                        string expr = _FormatCustValidationFormula(subExpr.Split(';')[0]);
                        // ValidationMessage keeps the last non-empty message seen up to the point
                        // of return. It is set even when the method returns true.
                        string validationMsg = subExpr.Split(';')[1];
                        if(!String.IsNullOrWhiteSpace(validationMsg))
                        {
                            ValidationMessage = validationMsg;
                        }
                        List < TordeLio.OBTARO.DataEntities.MetaData > metaDataList = null;
                        if(metaList != null)
                        {
                            // The pick lists are projected to their MetaData, because the
                            // evaluator takes that type rather than PickList.
                            metaDataList =  metaList.Select(x=>x.PickLists).ToList();
                        }
                        
                        // Aggregate functions are replaced with computed values before evaluation,
                        // because the evaluator works on the expanded expression.
                        expr = _ReplaceAggregateFunctionsWithValues(ReadingObj, expr, obtaRoData, fullReadings, AttrInfo, allAttrs, CellValue);
                        if(_ValidateAttributeValue(ReadingObj, AttrInfo, ReadingObjectType.ClassObject, fullReadings, obtaRoData, expr, objID, CellValue, isFromOtherAttr, 
                                                    allAttrs, metaDataList, sObj))
                        {
                            // The sub-expressions are OR'ed together. The first one that evaluates
                            // true makes the reading valid and stops the loop.
                            isReadingValid = true;
                            break;
                        }
                    }
                }               
            }
            catch (Exception)
            {
            }
            return isReadingValid;
        }

        /// <summary>
        /// A formula without '|' produces a single part. An empty string produces one empty part.
        /// </summary>
        private List<string> GetCustValSubExpressions(string formulaCopy)
        {
            return formulaCopy.Split('|').ToList();
        }
    }    
}
