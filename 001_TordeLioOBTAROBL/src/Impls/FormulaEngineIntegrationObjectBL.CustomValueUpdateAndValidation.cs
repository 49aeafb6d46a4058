/*
 * Writes computed attribute values into the typed custom readings held by a ReadingInfo, and
 * prepares and checks formula text for the formula engine. _UpdateCustomAttributeValue picks the
 * decimal, integer, string, date or bit list by the attribute's data type. It then updates the
 * matching record or appends a new one, and reports whether it wrote anything. Aggregate calls
 * such as sum, average and variance are found by regex in a formula, evaluated over historic
 * values by _GetAggregateFormulaValue, and spliced back in as literals before evaluation.
 * _ValidateAttributeValue collects each bracketed name in a validation formula, resolves it from
 * attributes or object-level metadata, and passes the lowercased expression with those values to
 * the validation engine.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.DataEntities;
using Tordelio.OBTARO.FormulaEngine.Interfaces;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

#endregion

namespace TordeLio.OBTARO.BL.Impls
{
    /// <summary>
    ///     Formula engine integration Business Layer class
    /// </summary>
    public partial class FormulaEngineIntegrationObjectBL : IFormulaEngineIntegrationObjectBL
    {
        /// <summary>
        /// </summary>
        /// <param name="ReadingObj"></param>
        /// <param name="AttrInfo"></param>
        /// <param name="calculatedValue"></param>
        /// <returns></returns>
        private bool _UpdateCustomAttributeValue(
            Object ReadingObj, AttributeInfo AttrInfo, Object calculatedValue, ReadingInfo fullReadings,
            ReadingType ReadingTypeMeta,
            bool fromCarryForward = false, bool overrideExistingValue = true, bool isFilled = false,
            bool isLastReading = false, bool isFromOverwriteCF = false, bool isAutoCF = false)
        {
            // Set only when the caller passes isFilled and the attribute is calculated and of the
            // system calculation type; it lets a carry-forward overwrite a record that the
            // last-reading rule below would otherwise protect.
            bool calcAttr = false;
            // The method's result is true when a record was added or a value written; in the int,
            // date and bit branches a colour code change on its own does not set it.
            bool changeFlag = false;
            var cReading = ReadingObj as CustomReading;
            // Colour code stored with the value is 4 by default, 5 when fromCarryForward is set
            // and 7 when isFilled is set. Because isFilled is checked last, it wins when both
            // flags are true.
            long colorCodeVal = 4;
            if (fromCarryForward)
                colorCodeVal = 5;
            if (isFilled)
            {
                colorCodeVal = 7;
                // First throws if CalcTypeMeta has no entry named system (compared
                // case-insensitively), so that metadata must be present whenever isFilled is true.
                if (cReading.CalculationTypeID
                            .Value == fullReadings.CalcTypeMeta.First(a => a.MetaDataName.Equals("system", StringComparison.CurrentCultureIgnoreCase))
                                .MetaDataID && AttrInfo.IsCalculated == 1)
                {
                    calcAttr = true;
                }
            }

            // Nothing is written and false is returned unless the reading set already holds custom
            // readings and ReadingObj is a CustomReading; an AttributeDataType that matches no
            // branch also falls through with no change.
            if (fullReadings != null && fullReadings.CustomReadings != null &&
                fullReadings.CustomReadings.CustomReadings.Count > 0 && cReading != null)
            {
                // Data type names are compared case-sensitively, so a type written as Decimal
                // matches no branch.
                if (AttrInfo.AttributeDataType.Equals("decimal"))
                {
                    // Records are keyed by attribute ID and reading ID together; only the first
                    // match is updated, and a new record is appended when none exists.
                    var cCRe = fullReadings.CustomReadings.DecimalReadings.FirstOrDefault(
                        x =>
                        x.AttributeID.Value.Equals(AttrInfo.AttributeID.Value) &&
                        x.ReadingID.Value.Equals(cReading.ReadingID));
                    if (cCRe != null)
                    {
                        if (fromCarryForward)
                        {
                            // This carry-forward guard is repeated in each data type branch.
                            // overrideExistingValue must be true, and the write is skipped when
                            // the target is the last reading whose existing colour code is 4,
                            // unless this is an overwrite carry-forward or calcAttr is set.
                            // Example: isLastReading true, isFromOverwriteCF false, ColorCode 4
                            // and calcAttr false leave the record unchanged and return false.
                            if (overrideExistingValue &&
                                (!(isLastReading && !isFromOverwriteCF && cCRe.ColorCode == 4) || (calcAttr)))
                            {
                                double? ptroVal = null;
                                if (calculatedValue != null)
                                {
                                    // The unrounded value is kept if rounding throws, so a
                                    // rounding failure is only logged; a value that cannot be
                                    // converted to double throws here, outside the try.
                                    ptroVal = Convert.ToDouble(calculatedValue);
                                    try
                                    {
                                        // A precision from 1 to 15 is used as the number of
                                        // decimals, otherwise 3, which keeps Math.Round inside its
                                        // allowed digit range. Example: 2.34567 with no precision
                                        // gives 2.346, and 1.25 with precision 1 gives 1.3 because
                                        // of AwayFromZero.
                                        ptroVal = Math.Round(Convert.ToDouble(calculatedValue),
                                                            AttrInfo.Precision.HasValue && AttrInfo.Precision.Value > 0 &&
                                                            AttrInfo.Precision.Value <= 15
                                                                ? (int) AttrInfo.Precision.Value
                                                                : 3, MidpointRounding.AwayFromZero);
                                    }
                                    catch (Exception exReplacingDecimal)
                                    {
                                        Logger.Log(
                                            "Exception in rounding decimal --> " + exReplacingDecimal.ToString(),
                                            EventLogEntryType.Information);
                                    }
                                }

                                // A null calculatedValue clears the stored value rather than
                                // leaving it untouched.
                                cCRe.Value = ptroVal;

                                // An auto carry-forward keeps the record's existing colour code
                                // while still replacing its value.
                                if (!isAutoCF)
                                    cCRe.ColorCode = colorCodeVal;
                                changeFlag = true;
                            }
                        }
                        else
                        {
                            // A direct write, not from carry-forward, overwrites both value and
                            // colour and reports a change even when the new value equals the old
                            // one.
                            double? ptroVal = null;
                            if (calculatedValue != null)
                            {
                                ptroVal = Convert.ToDouble(calculatedValue);
                                try
                                {
                                    ptroVal = Math.Round(Convert.ToDouble(calculatedValue),
                                                        AttrInfo.Precision.HasValue && AttrInfo.Precision.Value > 0 &&
                                                        AttrInfo.Precision.Value <= 15
                                                            ? (int) AttrInfo.Precision.Value
                                                            : 3, MidpointRounding.AwayFromZero);
                                }
                                catch (Exception exReplacingDecimal)
                                {
                                    Logger.Log(
                                        "Exception in rounding decimal --> " + exReplacingDecimal.ToString(),
                                        EventLogEntryType.Information);
                                }
                            }

                            cCRe.Value = ptroVal;
                            cCRe.ColorCode = colorCodeVal;
                            changeFlag = true;
                        }
                    }
                    else
                    {
                        double? ptroVal = null;
                        if (calculatedValue != null)
                        {
                            ptroVal = Convert.ToDouble(calculatedValue);
                            try
                            {
                                ptroVal = Math.Round(Convert.ToDouble(calculatedValue),
                                                    AttrInfo.Precision.HasValue && AttrInfo.Precision.Value > 0 &&
                                                    AttrInfo.Precision.Value <= 15
                                                        ? (int) AttrInfo.Precision.Value
                                                        : 3, MidpointRounding.AwayFromZero);
                            }
                            catch (Exception exReplacingDecimal)
                            {
                                Logger.Log(
                                    "Exception in rounding decimal --> " + exReplacingDecimal.ToString(),
                                    EventLogEntryType.Information);
                            }
                        }

                        // New records get CustomReading set to 0 and the colour code chosen above,
                        // whatever the carry-forward flags say.
                        fullReadings.CustomReadings.DecimalReadings.Add(new DecimalReading
                        {
                            AttributeID = AttrInfo.AttributeID,
                            ColorCode = colorCodeVal,
                            ReadingID = cReading.ReadingID,
                            Value = ptroVal,
                            CustomReading = 0
                        });
                        changeFlag = true;
                    }
                }
                else if (AttrInfo.AttributeDataType.Equals("int"))
                {
                    var cCRe = fullReadings.CustomReadings.IntegerReadings.FirstOrDefault(
                        x =>
                        x.AttributeID.Value.Equals(AttrInfo.AttributeID.Value) &&
                        x.ReadingID.Value.Equals(cReading.ReadingID));
                    // Convert.ToInt32 rounds fractional numbers to the nearest integer and sends
                    // midpoints to the even one, so 3.7 becomes 4 and 2.5 becomes 2; a string must
                    // hold a whole number.
                    long? ptroVal = null;
                    if (calculatedValue != null)
                    {
                        ptroVal = Convert.ToInt32(calculatedValue);
                    }

                    if (cCRe != null)
                    {
                        if (fromCarryForward)
                        {
                            if (overrideExistingValue &&
                                (!(isLastReading && !isFromOverwriteCF && cCRe.ColorCode == 4) || (calcAttr)))
                            {
                                // Only a real difference in value counts as a change; the colour
                                // code is still updated when the value is equal.
                                if (cCRe.Value != ptroVal)
                                {
                                    cCRe.Value = ptroVal;
                                    changeFlag = true;
                                }

                                if (!isAutoCF)
                                    cCRe.ColorCode = colorCodeVal;
                            }
                        }
                        else
                        {
                            // In a direct write the colour code is reset every time, but
                            // changeFlag stays false when the value was already equal, so a change
                            // to the colour alone is not reported.
                            if (cCRe.Value != ptroVal)
                            {
                                cCRe.Value = ptroVal;
                                changeFlag = true;
                            }

                            cCRe.ColorCode = colorCodeVal;
                        }
                    }
                    else
                    {
                        fullReadings.CustomReadings.IntegerReadings.Add(new IntegerReading
                        {
                            AttributeID = AttrInfo.AttributeID,
                            ColorCode = colorCodeVal,
                            ReadingID = cReading.ReadingID,
                            CustomReading = 0,
                            Value = ptroVal
                        });
                        changeFlag = true;
                    }
                }
                else if (AttrInfo.AttributeDataType.Equals("nvarchar") || AttrInfo.AttributeDataType.Equals("string"))
                {
                    // Both nvarchar and string map to the StringReadings list; values are stored
                    // through ToString, so a number such as 12.5 is stored as its text in the
                    // current culture.
                    var cCRe = fullReadings.CustomReadings.StringReadings.FirstOrDefault(
                        x =>
                        x.AttributeID.Value.Equals(AttrInfo.AttributeID.Value) &&
                        x.ReadingID.Value.Equals(cReading.ReadingID));
                    if (cCRe != null)
                    {
                        if (fromCarryForward)
                        {
                            if (overrideExistingValue &&
                                (!(isLastReading && !isFromOverwriteCF && cCRe.ColorCode == 4) || (calcAttr)))
                            {
                                // Unlike the numeric branches, string writes report a change
                                // without comparing the old and new text.
                                cCRe.VALUE = calculatedValue == null ? (String) null : calculatedValue.ToString();
                                changeFlag = true;
                                if (!isAutoCF)
                                    cCRe.ColorCode = colorCodeVal;
                            }
                        }
                        else
                        {
                            cCRe.VALUE = calculatedValue == null ? (string) null : calculatedValue.ToString();
                            changeFlag = true;
                            cCRe.ColorCode = colorCodeVal;
                        }
                    }
                    else
                    {
                        fullReadings.CustomReadings.StringReadings.Add(new StringReading
                        {
                            AttributeID = AttrInfo.AttributeID,
                            ColorCode = colorCodeVal,
                            ReadingID = cReading.ReadingID,
                            CustomReading = 0,
                            VALUE = (calculatedValue == null) ? (String) null : calculatedValue.ToString()
                        });
                        changeFlag = true;
                    }
                }
                else if (AttrInfo.AttributeDataType.Equals("datetime"))
                {
                    var cCRe = fullReadings.CustomReadings.DateReadings.FirstOrDefault(
                        x =>
                        x.AttributeID.Value.Equals(AttrInfo.AttributeID.Value) &&
                        x.ReadingID.Value.Equals(cReading.ReadingID));
                    DateTime? ptroVal = null;
                    if (calculatedValue != null)
                    {
                        // The value goes through ToString and DateTime.Parse, so it is read with
                        // the current culture, and text that is not a date throws.
                        ptroVal = DateTime.Parse(calculatedValue.ToString());
                    }

                    if (cCRe != null)
                    {
                        if (fromCarryForward)
                        {
                            if (overrideExistingValue &&
                                (!(isLastReading && !isFromOverwriteCF && cCRe.ColorCode == 4) || (calcAttr)))
                            {
                                // Nullable DateTime comparison treats null against a date as
                                // different, so clearing a date is reported as a change.
                                if (cCRe.Value != ptroVal)
                                {
                                    cCRe.Value = ptroVal;
                                    changeFlag = true;
                                }

                                if (!isAutoCF)
                                    cCRe.ColorCode = colorCodeVal;
                            }
                        }
                        else
                        {
                            if (cCRe.Value != ptroVal)
                            {
                                cCRe.Value = ptroVal;
                                changeFlag = true;
                            }

                            cCRe.ColorCode = colorCodeVal;
                        }
                    }
                    else
                    {
                        fullReadings.CustomReadings.DateReadings.Add(new DateReading
                        {
                            AttributeID = AttrInfo.AttributeID,
                            ColorCode = colorCodeVal,
                            ReadingID = cReading.ReadingID,
                            CustomReading = 0,
                            Value = ptroVal
                        });
                        changeFlag = true;
                    }
                }
                else if (AttrInfo.AttributeDataType.Equals("bit"))
                {
                    var cCRe = fullReadings.CustomReadings.BitReadings.FirstOrDefault(
                        x =>
                        x.AttributeID.Value.Equals(AttrInfo.AttributeID.Value) &&
                        x.ReadingID.Value.Equals(cReading.ReadingID));
                    long? ptroVal = null;
                    if (calculatedValue != null)
                    {
                        // For picklist attributes any non-zero value is stored as null and only 0
                        // is stored as 0; other bit attributes take Convert.ToInt32 of the value.
                        // Example: picklist 1 gives null, picklist 0 gives 0, non-picklist 1 gives
                        // 1. The int.Parse here throws for text that is not an integer.
                        if (AttrInfo.AttributeTypeName.ToLower().Equals("picklist") &&
                            int.Parse(calculatedValue.ToString()) != 0)
                        {
                            ptroVal = null;
                        }
                        else
                        {
                            ptroVal = Convert.ToInt32(calculatedValue);
                        }
                    }

                    if (cCRe != null)
                    {
                        if (fromCarryForward)
                        {
                            if (overrideExistingValue &&
                                (!(isLastReading && !isFromOverwriteCF && cCRe.ColorCode == 4) || (calcAttr)))
                            {
                                if (cCRe.Value != ptroVal)
                                {
                                    cCRe.Value = ptroVal;
                                    changeFlag = true;
                                }

                                if (!isAutoCF)
                                    cCRe.ColorCode = colorCodeVal;
                            }
                        }
                        else
                        {
                            if (cCRe.Value != ptroVal)
                            {
                                cCRe.Value = ptroVal;
                                changeFlag = true;
                            }

                            cCRe.ColorCode = colorCodeVal;
                        }
                    }
                    else
                    {
                        fullReadings.CustomReadings.BitReadings.Add(new BitReading
                        {
                            AttributeID = AttrInfo.AttributeID,
                            ColorCode = colorCodeVal,
                            ReadingID = cReading.ReadingID,
                            CustomReading = 0,
                            Value = ptroVal
                        });
                        changeFlag = true;
                    }
                }
            }

            // The readings are changed in place; the return value only tells whether a value was
            // written or a record added.
            return changeFlag;
        }

        #region All other methods

        /// <summary>
        /// </summary>
        /// <param name="ReadingObj"></param>
        /// <param name="funcName"></param>
        /// <param name="obtaroData"></param>
        /// <param name="fullReadings"></param>
        /// <param name="cellValue"></param>
        /// <param name="allAttrs"></param>
        /// <param name="num_days"></param>
        /// <param name="attr_name"></param>
        /// <returns></returns>
        private Object _GetAggregateFormulaValue(
            Object ReadingObj, string funcName, IFDGData obtaroData, ReadingInfo fullReadings, object cellValue,
            List<AttributeInfo> allAttrs, string num_days, string attr_name)
        {
            // Historic values for attr_name over num_days come back as an untyped collection; a
            // null or empty collection yields null for every function.
            var collVal = _GetHistoricAttributeValues(num_days, attr_name, ReadingObj, fullReadings, allAttrs);
            if (collVal != null && collVal.Count > 0)
            {
                decimal tempRes = 0;
                // Function names are compared in lower case; any name other than variance, average
                // or sum returns null.
                if (funcName.ToLower().Equals("variance"))
                {
                    // When the caller supplies no current cell value, it is computed for the named
                    // attribute, found in allAttrs by a case-insensitive name match.
                    if (cellValue == null)
                    {
                        // Get value for the given attribute
                        var attr = allAttrs.FirstOrDefault(x => x.AttributeName.ToLower().Equals(attr_name.ToLower()));
                        cellValue = _GetAttributeValue(ReadingObj, attr_name, attr, fullReadings, obtaroData,
                                                       attr.CalculationFormula, null, false, null,
                                                       allAttrs);
                    }

                    if (cellValue != null)
                    {
                        decimal zVal = new decimal(-1, -1, -1, true, 0);
                        // A current value that does not parse as decimal makes variance fall
                        // through to null.
                        if (decimal.TryParse(cellValue.ToString(), out zVal))
                        {
                            // Entries that are null or not numeric count as zero but still add to
                            // the divisor. Example: history 10, 20 and a blank with current value
                            // 14 gives a mean of 30 / 3 = 10 and a result of 4.
                            decimal sumVal = collVal.Sum(x => (x != null && decimal.TryParse(Convert.ToString(x), out tempRes))
                                                                  ? decimal.Parse(Convert.ToString(x))
                                                                  : decimal.Zero) / collVal.Count;
                            // A mean of exactly zero returns the current value unchanged, so a
                            // negative current value stays negative here.
                            if (sumVal != decimal.Zero)
                            {
                                return Math.Abs(sumVal - zVal);
                            }
                            else
                            {
                                return zVal;
                            }
                        }
                    }
                }
                else if (funcName.ToLower().Equals("average"))
                {
                    // Average divides the numeric sum by the full entry count, non-numeric entries
                    // included. Example: 4, 6 and a text entry give 10 / 3.
                    return collVal.Sum(x => (x != null && decimal.TryParse(Convert.ToString(x), out tempRes))
                               ? decimal.Parse(Convert.ToString(x))
                               : decimal.Zero) / collVal.Count;
                }
                else if (funcName.ToLower().Equals("sum"))
                {
                    // Sum treats null and non-numeric entries as zero and returns a decimal.
                    return collVal.Sum(x => (x != null && decimal.TryParse(Convert.ToString(x), out tempRes))
                                                ? decimal.Parse(Convert.ToString(x))
                                                : decimal.Zero);
                }
                return null;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static IList<string> GetPropertiesFromFormula(String s)
        {
            IList<string> lstOfProperties = new List<String>();
            var decVal = new decimal(1);
            // Blank formulas, or ones of two characters or fewer, yield an empty list, since no
            // bracketed name fits in that length.
            if (string.IsNullOrEmpty(s) || s.Length <= 2) return lstOfProperties;
            // _FormatFormula normalises the text first. The word operators are then mapped to &&
            // and || only when all lower or all upper case and surrounded by spaces, and each null
            // literal is removed so it is not taken for a variable.
            s = _FormatFormula(s);
            #region GetRelevantvariables
            var relevantVariablesArr =
                s.Replace(" and ", " && ")
                 .Replace(" or ", " || ")
                 .Replace(" AND ", " && ")
                 .Replace(" OR ", " || ")
                 .Replace("null", string.Empty)
                 .Split(
                     Operators,
                     StringSplitOptions.RemoveEmptyEntries)
                 .Where(x => !string.IsNullOrEmpty(x.Trim())
                             && !decimal.TryParse(x.Trim(), out decVal));
            #endregion
            // After splitting on Operators and dropping blanks and numbers, a token is kept only
            // if it starts with [ or ends with ]. Example: a token [Tank].[Level] becomes Tank,
            // then StringUtils.UnderScoreStr, then Level, with both brackets removed.
            foreach (var item in relevantVariablesArr)
            {
                var val = string.Empty;
                // to determine whether each element is numeric or not
                if (item.StartsWith("[")
                    || item.EndsWith("]"))
                {
                    // remove the unwanted characters
                    val = item.Replace(StringUtils.PropertyEndIndicator + StringUtils.DotStr,
                                       StringUtils.UnderScoreStr) // "].".
                              .Replace(StringUtils.PropertyBeginIndicator, string.Empty) // '['
                              .Replace(StringUtils.PropertyEndIndicator, string.Empty) // ']'
                              .Trim();
                    // Duplicates are kept, one entry for each occurrence in the formula.
                    lstOfProperties.Add(val);
                }
            }

            return lstOfProperties;
        }

        /// <summary>
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static String ConvertFormulaToExpression(String s)
        {
            // Null or empty input gives an empty string; anything else is passed through
            // _FormatFormula with its second argument set to true.
            if (string.IsNullOrEmpty(s)) return string.Empty;
            s = _FormatFormula(s, true);
            return s;
        }

        /// <summary>
        /// </summary>
        /// <param name="rdngObj"></param>
        /// <param name="formulaExpression"></param>
        /// <param name="obtaroData"></param>
        /// <param name="objReadings"></param>
        /// <param name="currAttr"></param>
        /// <param name="allAttrs"></param>
        /// <param name="cellValue"></param>
        /// <returns></returns>
        private string _ReplaceAggregateFunctionsWithValues(object rdngObj, string formulaExpression,
                                                            IFDGData obtaroData, ReadingInfo objReadings,
                                                            AttributeInfo currAttr, List<AttributeInfo> allAttrs,
                                                            Object cellValue = null)
        {
            // On any failure the expression is returned with whatever replacements were already
            // made.
            string exprToEvaluate = formulaExpression;
            try
            {
                // Check whether the formula contains an aggregate function
                var lFunctions = new List<string>() { "average", "sum", "variance" };
                // This quick check needs the function name to be followed directly by an opening
                // parenthesis, so sum (x,1) with a space is returned unchanged even though the
                // regex would match it.
                if (!lFunctions.Any(x => formulaExpression.ToLower().Contains(x + "(")))
                {
                    return exprToEvaluate;
                }

                // String Pattern
                const String pattern = "\\b(average|variance|sum)\\b\\s*\\(([^()]*)\\)";

                // Replace the formula with values
                var matches = Regex.Matches(formulaExpression, pattern, RegexOptions.IgnoreCase);
                if (matches.Count > 0) // atleast one match
                {
                    // replace the function (avg/var/sum[attr,num]) with values
                    foreach (Match match in matches)
                    {
                        // Function with params
                        string funcWithArgs = match.Value;

                        // Function name
                        Group funcName = match.Groups[1];

                        // function parameters
                        string[] args = match.Groups[2].Value.Split(',');
                        // The first argument, with brackets stripped, is the attribute name and
                        // the second is the day count, passed on as untrimmed text. Fewer than two
                        // arguments throws and ends the loop, keeping the earlier replacements.
                        string attr_name = args[0].Replace("[", "").Replace("]", "");
                        string num_days = args[1];

                        // get the execution result
                        object funcResult = _GetAggregateFormulaValue(rdngObj, funcName.ToString().ToLower(), obtaroData, 
                                                                      objReadings,
                                                            cellValue, allAttrs, num_days, attr_name);

                        // replace the function with value
                        exprToEvaluate = exprToEvaluate.Replace(funcWithArgs, funcResult == null ? "null" : funcResult.ToString());
                    }
                }
            }
            catch (Exception) { }
            return exprToEvaluate;
        }

        /// <summary>
        /// </summary>
        /// <param name="sobj"></param>
        /// <param name="metadataName"></param>
        /// <param name="pName"></param>
        /// <returns></returns>
        public object GetObjLevelMetadataValue(StopObject sobj, string metadataName, string pName = "")
        {
            // Lookup order is a public property named metadataName, then one named metadataName
            // plus name, then the JSON in UserFieldValues; each step matches names
            // case-insensitively.
            object retVal = null;
            try
            {
                if (sobj.GetType().GetProperty(metadataName, BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance) != null)
                {
                    // Property values are returned as lowercase text with spaces removed. Example:
                    // a Status property holding In Service gives inservice. A null property value
                    // throws, is logged, and leaves the result null.
                    retVal = (ObjReflectionHelper.GetValueForProperty(sobj, metadataName)).ToString().ToLower().Replace(" ", "");
                }
                else if (sobj.GetType().GetProperty(metadataName + "name", BindingFlags.Public | BindingFlags.IgnoreCase | BindingFlags.Instance) != null)
                {
                    retVal = (ObjReflectionHelper.GetValueForProperty(sobj, metadataName + "name")).ToString().ToLower().Replace(" ", ""); ;
                }
                else
                {
                    // UserFieldValues holds a JSON object that is deserialised into a dictionary;
                    // a missing key leaves the default pair with a null key, so null is returned.
                    var val = sobj.UserFieldValues;
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        var dict = JSONHelper.GetDeserializedObject<Dictionary<String, Object>>(val);
                        var kv = dict.FirstOrDefault(x => x.Key.ToLower().Equals(metadataName.ToLower()));
                        if (!string.IsNullOrWhiteSpace(kv.Key))
                        {
                            // A nested JSON object is read as a key and value pair: a pName of
                            // name selects its value and anything else selects its key, and string
                            // results are lowercased.
                            if (kv.Value.GetType().Name.ToLower().Equals("jobject"))
                            {
                                if (pName.Equals("name"))
                                {
                                    retVal = JSONHelper.GetDeserializedObject<KeyValuePair<string, Object>>(kv.Value.ToString()).Value;
                                }
                                else
                                {
                                    retVal = JSONHelper.GetDeserializedObject<KeyValuePair<string, Object>>(kv.Value.ToString()).Key;
                                }
                                if (retVal.GetType().Name.ToLower().Contains("string"))
                                {
                                    retVal = retVal.ToString().ToLower();
                                }
                            }
                            else if (pName.Equals("name"))
                            {
                                if (kv.Value.GetType().Name.ToLower().Contains("string"))
                                {
                                    retVal = kv.Key.ToString().ToLower();
                                }
                                else
                                {
                                    retVal = kv.Key;
                                }
                            }
                            else if (kv.Value.GetType().Name.ToLower().Contains("string"))
                            {
                                retVal = kv.Value.ToString().ToLower();
                            }
                            else
                            {
                                retVal = kv.Value;
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Errors from reflection, JSON parsing or null values are logged at information
                // level, and the method then returns null.
                Logger.Log("Can't get metadata property " + metadataName + " from " + sobj.StopObjectName, EventLogEntryType.Information);
            }
            return retVal;
        }

        /// <summary>
        /// </summary>
        /// <param name="ReadingObj"></param>
        /// <param name="AttrInfo"></param>
        /// <param name="DestinationTableNameEnum"></param>
        /// <param name="fullReadings"></param>
        /// <param name="obtaRoData"></param>
        /// <param name="exprToEvaluate"></param>
        /// <param name="objID"></param>
        /// <param name="value"></param>
        /// <param name="isFromOtherAttr"></param>
        /// <param name="allAttrs"></param>
        /// <param name="metaList"></param>
        /// <param name="sobj"></param>
        /// <returns></returns>
        private bool _ValidateAttributeValue(
            object ReadingObj, AttributeInfo AttrInfo,
            ReadingObjectType DestinationTableNameEnum, ReadingInfo fullReadings, IFDGData obtaRoData, string exprToEvaluate,
        long objID = -1, Object value = null, bool isFromOtherAttr = false, List<AttributeInfo> allAttrs = null,
            List<MetaData> metaList = null, StopObject sobj = null)
        {
            bool toReturn;
            try
            {
                // Keys are the lowercased property names, matching the lowercased expression that
                // the engine receives.
                var dict = new Dictionary<string, Object>();
                // Every bracketed name in the formula, in order and with repeats.
                var lstProps = GetPropsForCustomValidationFormula(exprToEvaluate);

                foreach (var prop in lstProps)
                {
                    object propVal = null;

                    // Names with the prefix well_, tank_, equipment_ or meter_ (the prefix check
                    // is case-sensitive) are read from the stop object when one is given; without
                    // sobj they are handled as attribute names.
                    if ((prop.StartsWith("well_") || prop.StartsWith("tank_") || prop.StartsWith("equipment_") || prop.StartsWith("meter_"))
                        && sobj != null)
                    {
                        // The second part after splitting on underscores is the metadata name, and
                        // the optional third part is the pName. Example: tank_status_name reads
                        // metadata status with pName name.
                        var spl = prop.ToLower().Split('_');
                        var metadataName = spl[1];
                        propVal = GetObjLevelMetadataValue(sobj, metadataName, spl.Length > 2 ? spl[2] : "");
                    }
                    else
                    {
                        // With isFromOtherAttr, value is recomputed for each name with any _name
                        // or _Name suffix removed, so the latest result replaces the caller's
                        // value for the names that follow.
                        if (isFromOtherAttr)
                        {
                            value = _GetAttributeValue(ReadingObj, prop.Replace("_name", "").Replace("_Name", ""),
                                                       AttrInfo, fullReadings, obtaRoData, exprToEvaluate, null,
                                                       false, null, allAttrs, metaList);
                        }

                        // Dont evaluate if the computed value is incorrect
                        if (AttrInfo.AttributeName.Equals(prop, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // An exact, case-insensitive match on the attribute being validated
                            // uses the supplied value instead of a lookup, so the check runs on
                            // the candidate value.
                            propVal = value;
                        }
                        else if (prop.ToLower().Contains(AttrInfo.AttributeName.ToLower()))
                        {
                            // Names that only contain the attribute's name are computed with the
                            // candidate value passed along and the flag set to true.
                            propVal = _GetAttributeValue(ReadingObj, prop,
                                                         AttrInfo, fullReadings, obtaRoData, exprToEvaluate, null,
                                                         true, value, allAttrs, metaList);
                        }
                        else if (prop.ToLower().StartsWith("historic__"))
                        {
                            propVal = null;

                            if (propVal == null) return false;
                        }
                        else
                        {
                            // All other names are computed through _GetAttributeValue from the
                            // stored readings.
                            propVal = _GetAttributeValue(ReadingObj, prop,
                                                         AttrInfo, fullReadings, obtaRoData, exprToEvaluate, null,
                                                         false, null, allAttrs, metaList);
                        }
                    }

                    if (!dict.ContainsKey(prop.ToLower()))
                        dict.Add(prop.ToLower(), propVal);
                    else
                        dict[prop] = propVal;
                }
                // The engine receives the whole expression in lower case, so names and string
                // literals in the formula are compared in lower case; any exception during lookup
                // or evaluation makes validation return false.
                toReturn = itfValiEngine.EvaluateToBoolean(exprToEvaluate.ToLower(), dict, false);
                return toReturn;
            }

            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private IList<string> GetPropsForCustomValidationFormula(String s)
        {
            IList<string> lstOfProperties = new List<String>();
            // Null, empty, or text of two characters or fewer returns an empty list.
            if (string.IsNullOrEmpty(s) || s.Length <= 2) return lstOfProperties;

            // The non-greedy match takes the text between each [ and the next ]. Example: [Rate] >
            // 0 && [well_type] == x yields Rate and well_type, and an empty pair [] yields an
            // empty string.
            const string pattern = "\\[(.*?)\\]";
            var matches = Regex.Matches(s, pattern);
            foreach (Match m in matches)
            {
                lstOfProperties.Add(m.Value.Replace("[", "").Replace("]", ""));
            }
            return lstOfProperties;
        }
    }
}
