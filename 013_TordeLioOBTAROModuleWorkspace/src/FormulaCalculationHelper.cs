/*
 * Pushes formula results into the input controls shown for a reading. UpdateCalculatedFormulas
 * asks FormulaEngineIntegrationObjectBL which attributes depend on a changed one. It reads each
 * new value through GetAttrVal, writes it into the matching TextBox or ToggleButton, and calls
 * itself again when an affected attribute drives further formulas. UpdateInputControlsWithValues
 * takes an already computed attribute list and writes each value into a DateTimePicker,
 * RadComboBox, TextBox or ToggleButton, but only after IsValueInvalid accepts it. Controls are
 * matched by the AttributeInfo in their DataContext, compared by name without case, and changed
 * values are painted in one fixed highlight color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Utils;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using Telerik.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace TordeLio.OBTAROModule.Workspace
{
    /// <summary>
    /// Helper class to CalculateDependentAttributes information
    /// </summary>
    public class FormulaCalculationHelper
    {
        /// <summary>
        /// calculates dependent Formula Attributes and updates in the Screen
        /// </summary>
        /// <param name="reading">the original readings has been updated</param>
        public static void UpdateCalculatedFormulas(object reading, AttributeInfo attr,
            FrameworkElement readingEle, IFDGData obtaroData, ReadingInfo fullReadings = null, bool isCustom = false,
            List<AttributeInfo> allAttrs = null, StopObject sobj = null)
        {
            // Used only when allAttrs is null, to find the affected attribute as a sibling of
            // attr.
            AttrHelper attributeHelper = new AttrHelper();
            // The empty catch swallows every exception, so a failure on one attribute silently
            // leaves it and every remaining attribute in the loop unchanged on screen.
            try
            {
                FormulaEngineIntegrationObjectBL formulaEngineIntegrationObjectBL =
                    new FormulaEngineIntegrationObjectBL();

                // Recalculates the formulas that depend on attr and returns the names of the
                // attributes whose values changed. A null or empty list means there is nothing to
                // redraw.
                List<string> updAttrs = formulaEngineIntegrationObjectBL.CalculateDependentAttributes(reading,
                    true, attr, obtaroData, fullReadings, false, false, allAttrs, null, false, false, sobj);

                if (updAttrs != null && updAttrs.Count > 0)
                {
                    foreach (var updAttr in updAttrs)
                    {
                        // With allAttrs given, the affected attribute is the first one whose name
                        // matches updAttr ignoring case. Otherwise AttrHelper resolves it relative
                        // to attr.
                        var affectedAttribute = allAttrs == null
                            ? attributeHelper.GetSiblingAttribute(updAttr, attr)
                            : allAttrs.FirstOrDefault(x =>
                                x.AttributeName.ToLower().Equals(updAttr.ToLower()));

                        // The value is read after the calculation, so it already holds the new
                        // formula result.
                        string val = GetAttrVal(affectedAttribute, isCustom, fullReadings, reading);

                        // Each candidate's DataContext is cast to AttributeInfo, so a TextBox
                        // bound to anything else throws and ends the whole update through the
                        // catch.
                        var inpTxt = VisualTreeHelpers.FindVisualChildren<TextBox>(readingEle, "inpTxt").FirstOrDefault(
                            a =>
                                ((AttributeInfo) a.DataContext).AttributeName.Equals(updAttr,
                                    StringComparison.CurrentCultureIgnoreCase));

                        if (inpTxt != null)
                        {
                            // Setting Text alone does not reach the bound object until the
                            // binding's trigger fires. UpdateSource copies the new text to the
                            // source at once, so later formulas read the updated value.
                            inpTxt.Text = val;
                            var expression = BindingOperations.GetBindingExpression(inpTxt, TextBox.TextProperty);
                            if (expression != null)
                            {
                                expression.UpdateSource();
                            }
                        }
                        else
                        {
                            // With no text box to show the value, it is first turned into display
                            // form by the first rule that matches. Inch units on an entity whose
                            // name contains TANK use "inch". WellReading DownTime uses "downtime".
                            // A seconds unit or a Time type uses "seconds".
                            if (affectedAttribute.UnitOfMeasure != null
                                && (affectedAttribute.UnitOfMeasure.ToUpper().Equals("FT/INCHES")
                                    || affectedAttribute.UnitOfMeasure.ToUpper().Equals("INCH")
                                    || affectedAttribute.UnitOfMeasure.ToUpper().Equals("IN")
                                    || affectedAttribute.UnitOfMeasure.ToUpper().Equals("INCHES"))
                                && affectedAttribute.AttributeEntityName.ToUpper().Contains("TANK"))
                            {
                                val = DisplayValueHelper.GetDisplayValue(val, "inch");
                            }
                            else if (affectedAttribute.AttributeEntityName.Equals("WellReading",
                                    StringComparison.CurrentCultureIgnoreCase) &&
                                affectedAttribute.AttributeName.Equals(
                                    "DownTime", StringComparison.CurrentCultureIgnoreCase))
                            {
                                val = DisplayValueHelper.GetDisplayValue(val, "downtime");
                            }
                            else if (affectedAttribute.UnitOfMeasure != null &&
                                     (affectedAttribute.UnitOfMeasure.ToUpper().Equals("SECS") ||
                                      affectedAttribute.UnitOfMeasure.ToUpper().Equals("SEC") ||
                                      affectedAttribute.UnitOfMeasure.ToUpper().Equals("SECONDS"))
                                     || (affectedAttribute.AttributeTypeName.Equals("Time",
                                         StringComparison.CurrentCultureIgnoreCase)))
                            {
                                val = DisplayValueHelper.GetDisplayValue(val, "seconds");
                            }

                            var input = VisualTreeHelpers.FindVisualChildren<ToggleButton>(readingEle).FirstOrDefault(
                                    a =>
                                        ((AttributeInfo) a.DataContext).AttributeName.Equals(updAttr,
                                            StringComparison.CurrentCultureIgnoreCase));
                            if (input != null)
                            {
                                // A Boolean value is parsed as an int and then converted, so "1"
                                // checks the button and "0" clears it. A non-numeric value throws
                                // and is swallowed by the catch.
                                if (affectedAttribute.AttributeTypeName.Equals("Boolean",
                                    StringComparison.CurrentCultureIgnoreCase) &&
                                    !string.IsNullOrWhiteSpace(val))
                                    input.IsChecked = Convert.ToBoolean(int.Parse(val));
                                else
                                    input.Content = val;
                                // Marks the control as holding a computed value.
                                input.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF8000");
                            }
                        }
                        // Recursing with the affected attribute as the changed one lets chains
                        // propagate. If A feeds B and B feeds C, the nested call redraws C.
                        if (formulaEngineIntegrationObjectBL.CheckIfDependentAttribute(affectedAttribute))
                        {
                            UpdateCalculatedFormulas(reading, affectedAttribute, readingEle, obtaroData, fullReadings,
                                isCustom,allAttrs,sobj);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// method to validate the input value
        /// </summary>
        private static bool IsValueInvalid(object rdng, AttributeInfo attr, Control ctrl, object value,
            IEnumerable<AttributeInfo> attrsList, IFDGData obtaroData,StopObject stopObject, ReadingInfo objReadings)
        {
            // Any exception thrown inside the checks, including from the custom formula call,
            // falls through to the final return and counts as invalid without marking the control.
            try
            {
                bool isInvalid = false;
                bool isRequired = false;
                // A colon marks a time display string, which the numeric check converts to its
                // "seconds" form before parsing.
                bool isTime = (value!= null && value.ToString().Contains(':'));
                #region Required Check
                // IsRequired equal to 1 with a null or blank value fails at once with the
                // required-field message. No further checks run.
                if (attr.IsRequired.HasValue)
                {
                    if (attr.IsRequired.Value == 1)
                    {
                        isRequired = true;
                        if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            if (ctrl != null)
                                ValidationsHelper.ValidationMarkInvalid(ctrl,
                                    Properties.Resources.WSDP_ReqFieldErrMsg);
                            return true;
                        }
                    }
                }
                #endregion

                #region Numeric Check
                // Only decimal and int attributes get the parse and range checks.
                if (attr.AttributeDataType.Equals("decimal", StringComparison.CurrentCultureIgnoreCase) ||
                    attr.AttributeDataType.Equals("int", StringComparison.CurrentCultureIgnoreCase))
                {
                    double valNum = double.MinValue;
                    if (value != null)
                    {
                        if (isTime)
                        {
                            value = DisplayValueHelper.ParseDisplayString(value.ToString(), "seconds");
                        }
                        if (double.TryParse(value.ToString(), out valNum))
                        {
                            // MinValue 0 and MaxValue 0 together mean no range limit. Otherwise
                            // the value must lie within both bounds, inclusive, and a null bound
                            // counts as out of range. For example, with bounds 0 and 100, an entry
                            // of 150 is marked invalid with both bounds in the message, and the
                            // parsed number is written back into a TextBox.
                            if (attr.MinValue == 0 && attr.MaxValue == 0)
                            {
                            }
                            else if ((attr.MinValue != null && attr.MaxValue != null &&
                                      valNum >= attr.MinValue && valNum <= attr.MaxValue))
                            {
                            }
                            else
                            {
                                if (ctrl != null)
                                {
                                    ValidationsHelper.ValidationMarkInvalid(ctrl,
                                        Properties.Resources.WSDP_MinMaxValidationErrMsg1 + attr.MinValue +
                                        Properties.Resources.WSDP_MinMaxValidationErrMsg2 + attr.MaxValue);
                                    if (ctrl is TextBox)
                                        (ctrl as TextBox).Text = valNum.ToString();
                                }
                                return true;
                            }
                        }
                        else
                        {
                            // A non-blank value that does not parse is invalid. A blank value
                            // passes, because required blanks were already rejected above.
                            if (!string.IsNullOrWhiteSpace(value.ToString()))
                            {
                                isInvalid = true;
                            }
                            if (attr.IsRequired.HasValue)
                            {
                                if (attr.IsRequired.Value == 0 && string.IsNullOrWhiteSpace(value.ToString()))
                                {
                                    isInvalid = false;
                                }
                            }
                        }
                    }
                    else if (isRequired)
                    {
                        isInvalid = true;
                    }
                    if (isInvalid)
                    {
                        if (ctrl != null)
                            ValidationsHelper.ValidationMarkInvalid(ctrl,
                                Properties.Resources.WSDP_NumValueErrMsg);
                        return true;
                    }
                }
                #endregion

                #region Custom Formula check 
                // A custom formula runs only after the required and numeric checks pass. It reads
                // stopObject.StopObjectID.Value, so it needs a stop object that has an ID, and its
                // failure message comes back through err.
                if (!string.IsNullOrWhiteSpace(attr.CustomValidationFormula))
                {
                    string err = string.Empty;

                    if (!new FormulaEngineIntegrationObjectBL().ValidateAgainstCustomFormula(rdng, attr, obtaroData, ref err, stopObject.StopObjectID.Value, objReadings, value, false,
                        attrsList.ToList()))
                    {
                        ValidationsHelper.ValidationMarkInvalid(ctrl, err);
                        return true;
                    }
                }
                #endregion
                // Passing every check clears any error mark left on the control by an earlier
                // validation.
                if (!isInvalid)
                {
                    ValidationsHelper.ValidationClear(ctrl);
                }

                return false;
            }
            catch (Exception)
            {

            }
            return true;
        }

        /// <summary>
        /// Updates the screen with values
        /// </summary>
        public static void UpdateInputControlsWithValues(object reading, FrameworkElement readingEle,
            IFDGData obtaroData, List<AttributeInfo> computedAttrs, StopObject sobj, List<AttributeInfo> allAttrs, ReadingInfo fullReadings = null, bool isCustom = false)
        {
            try
            {
                // A null or empty computed list leaves the screen unchanged.
                if (computedAttrs != null && computedAttrs.Count > 0)
                {
                    foreach (AttributeInfo affectdAttribute in computedAttrs)
                    {
                        string val = GetAttrVal(affectdAttribute, isCustom, fullReadings, reading);

                        // The attribute's type picks the kind of control. "date" uses a
                        // DateTimePicker, "picklist" uses a RadComboBox, and anything else tries a
                        // TextBox and then a ToggleButton.
                        if (affectdAttribute.AttributeTypeName.ToLower().Equals("date"))
                        {
                            DateTimePicker dtPicker = VisualTreeHelpers.FindVisualChildren<DateTimePicker>(readingEle, "dtPicker").FirstOrDefault(
                                a =>
                                    ((AttributeInfo) a.DataContext).AttributeName.Equals(
                                        affectdAttribute.AttributeName, StringComparison.CurrentCultureIgnoreCase));

                            if (dtPicker != null)
                            {
                                // IsValueInvalid both decides and marks the control, so a rejected
                                // value leaves the old date shown with an error mark.
                                if (!IsValueInvalid(reading, affectdAttribute, dtPicker, val, allAttrs, obtaroData,
                                    sobj, fullReadings))
                                {
                                    // The string is converted with the current culture's date
                                    // rules.
                                    dtPicker.Value = Convert.ToDateTime(val);
                                    dtPicker.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF8000");
                                }
                            }
                        }
                        else if (affectdAttribute.AttributeTypeName.ToLower().Equals("picklist"))
                        {
                            RadComboBox picklist = VisualTreeHelpers.FindVisualChildren<RadComboBox>(readingEle).FirstOrDefault(
                                a =>
                                    ((AttributeInfo) a.DataContext).AttributeName.Equals(
                                        affectdAttribute.AttributeName, StringComparison.CurrentCultureIgnoreCase));

                            if (picklist != null)
                            {
                                if (!IsValueInvalid(reading, affectdAttribute, picklist, val, allAttrs, obtaroData, sobj,
                                    fullReadings))
                                {
                                    // The value is assigned as a string, so it selects an item
                                    // only if the combo box's selected values compare equal to
                                    // that string.
                                    picklist.SelectedValue = val;
                                    picklist.Foreground =
                                            (SolidColorBrush) new BrushConverter().ConvertFrom("#FF8000");
                                }
                            }
                        }
                        else
                        {
                            var inpTxt = VisualTreeHelpers.FindVisualChildren<TextBox>(readingEle, "inpTxt").FirstOrDefault(
                                a =>
                                    ((AttributeInfo) a.DataContext).AttributeName.Equals(
                                        affectdAttribute.AttributeName, StringComparison.CurrentCultureIgnoreCase));
                            
                            // The else branch runs both when no text box matches and when the text
                            // box's value fails validation. In that case the display-formatting
                            // and toggle-button path is tried as well.
                            if (inpTxt != null && !IsValueInvalid(reading, affectdAttribute, inpTxt, val, allAttrs, obtaroData, sobj,
                                    fullReadings))
                            {
                                inpTxt.Text = val;
                                inpTxt.Foreground =
                                    (SolidColorBrush) new BrushConverter().ConvertFrom("#FF8000");
                            }
                            else
                            {
                                // Same display rules as in UpdateCalculatedFormulas. Here the inch
                                // units listed are FT/INCHES, INCH and IN on an entity whose name
                                // contains TANK.
                                if (affectdAttribute.UnitOfMeasure != null
                                    && (affectdAttribute.UnitOfMeasure.ToUpper().Equals("FT/INCHES")
                                        || affectdAttribute.UnitOfMeasure.ToUpper().Equals("INCH")
                                        || affectdAttribute.UnitOfMeasure.ToUpper().Equals("IN"))
                                    && affectdAttribute.AttributeEntityName.ToUpper().Contains("TANK"))
                                {
                                    val = DisplayValueHelper.GetDisplayValue(val, "inch");
                                }
                                else if (affectdAttribute.AttributeEntityName.Equals("WellReading",
                                        StringComparison.CurrentCultureIgnoreCase) &&
                                    affectdAttribute.AttributeName.Equals(
                                        "DownTime", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    val = DisplayValueHelper.GetDisplayValue(val, "downtime");
                                }
                                else if (affectdAttribute.UnitOfMeasure != null &&
                                         (affectdAttribute.UnitOfMeasure.ToUpper().Equals("SECS") ||
                                          affectdAttribute.UnitOfMeasure.ToUpper().Equals("SEC") ||
                                          affectdAttribute.UnitOfMeasure.ToUpper().Equals("SECONDS"))
                                         || (affectdAttribute.AttributeTypeName.Equals("Time",
                                             StringComparison.CurrentCultureIgnoreCase)))
                                {
                                    val = DisplayValueHelper.GetDisplayValue(val, "seconds");
                                }
                                var input = VisualTreeHelpers.FindVisualChildren<ToggleButton>(readingEle).FirstOrDefault(
                                        a =>
                                            ((AttributeInfo) a.DataContext).AttributeName.Equals(
                                                affectdAttribute.AttributeName, StringComparison.CurrentCultureIgnoreCase));
                                if (input != null)
                                {
                                    // Validation here sees the display-formatted value, not the
                                    // raw one read by GetAttrVal.
                                    if (!IsValueInvalid(reading, affectdAttribute, input, val, allAttrs,
                                        obtaroData, sobj, fullReadings))
                                    {
                                        if (affectdAttribute.AttributeTypeName.Equals("Boolean",
                                            StringComparison.CurrentCultureIgnoreCase) &&
                                            !string.IsNullOrWhiteSpace(val))
                                            input.IsChecked = Convert.ToBoolean(int.Parse(val));
                                        else
                                            input.Content = val;
                                        input.Foreground =
                                                (SolidColorBrush) new BrushConverter().ConvertFrom("#FF8000");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Returns the current value of updAttr for a reading as a string. UpdateCalculatedFormulas
        /// and UpdateInputControlsWithValues both use it to fetch the value they display.
        /// </summary>
        public static string GetAttrVal(
            AttributeInfo updAttr, bool isCustom, ReadingInfo fullReadings, object reading)
        {
            // An isCustom attribute whose data type matches none of the branches below returns
            // this empty string.
            string val = string.Empty;

            // Custom values live in typed lists on fullReadings.CustomReadings. The data type
            // picks the list, and the entry must match both the reading's ReadingID, read by
            // reflection and cast to long, and the attribute's ID.
            if (isCustom)
            {
                if (updAttr.AttributeDataType.Equals("decimal", StringComparison.CurrentCultureIgnoreCase))
                {
                    var reslt =
                        fullReadings.CustomReadings.DecimalReadings.FirstOrDefault(
                            x =>
                                x.ReadingID.Value.Equals((long) ObjReflectionHelper.GetValueForProperty(reading,
                                    "ReadingID")) &&
                                x.AttributeID.Value == updAttr.AttributeID.Value).Value;
                    // Only the decimal branch tolerates a missing value, returning null in that
                    // case.
                    if (reslt.HasValue)
                    {
                        val = reslt.Value.ToString();
                    }
                    else
                    {
                        val = null;
                    }
                }
                else if (updAttr.AttributeDataType.Equals("int", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The int, bit and date branches read Value.Value from the match, so they need
                    // an entry that exists and holds a value.
                    val =
                        fullReadings.CustomReadings.IntegerReadings.FirstOrDefault(
                            x =>
                                x.ReadingID.Value.Equals((long) ObjReflectionHelper.GetValueForProperty(reading,
                                    "ReadingID")) &&
                                x.AttributeID.Value == updAttr.AttributeID.Value).Value.Value.ToString();
                }
                else if (updAttr.AttributeDataType.Equals("bit", StringComparison.CurrentCultureIgnoreCase))
                {
                    val =
                        fullReadings.CustomReadings.BitReadings.FirstOrDefault(
                            x =>
                                x.ReadingID.Value.Equals((long) ObjReflectionHelper.GetValueForProperty(reading,
                                    "ReadingID")) &&
                                x.AttributeID.Value == updAttr.AttributeID.Value).Value.Value.ToString();
                }
                else if (updAttr.AttributeDataType.Equals("nvarchar", StringComparison.CurrentCultureIgnoreCase) ||
                         updAttr.AttributeDataType.Equals("string", StringComparison.CurrentCultureIgnoreCase))
                {
                    // String readings return VALUE directly, which may be null.
                    val =
                        fullReadings.CustomReadings.StringReadings.FirstOrDefault(
                            x =>
                                x.ReadingID.Value.Equals((long) ObjReflectionHelper.GetValueForProperty(reading,
                                    "ReadingID")) &&
                                x.AttributeID.Value == updAttr.AttributeID.Value).VALUE;
                }
                else if (updAttr.AttributeDataType.ToLower().Contains("date"))
                {
                    // Any data type name containing "date", in any case, is read from the date
                    // readings.
                    val =
                        fullReadings.CustomReadings.DateReadings.FirstOrDefault(
                            x =>
                                x.ReadingID.Value.Equals((long) ObjReflectionHelper.GetValueForProperty(reading,
                                    "ReadingID")) &&
                                x.AttributeID.Value == updAttr.AttributeID.Value).Value.Value.ToString();
                }
            }
            else
            {
                // Without isCustom, the value comes from the property whose name equals the
                // attribute name on the reading object itself.
                val = ObjReflectionHelper.GetValueForProperty(reading, updAttr.AttributeName).ToString();
            }
            return val;
        }
    }
}
