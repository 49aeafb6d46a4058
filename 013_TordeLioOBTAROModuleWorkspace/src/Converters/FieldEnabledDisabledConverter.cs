/*
 * A WPF multi-binding converter that decides whether an attribute's control is enabled or shown,
 * picking its rule by the converter parameter, compared case-insensitively against "textbox",
 * "toggle", "combo" and "button". values[0] is always the AttributeInfo. For the first three rules
 * values[1] and values[2] are bool flags; for "button", values[1] is the reading object and
 * values[2] is the workspace view model. The textbox rule returns true in the cases where the
 * toggle and combo rules return false. A parameter that matches no rule, empty input and any
 * exception all give true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    /// <summary>
    /// Converter to evaluate attribute properties on WCW screen and enable/disable the user controls respectively
    /// </summary>
    public class FieldEnabledDisabledConverter : IMultiValueConverter
    {
        //Property to set as drop down or SKO
        public string IsDropDown { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null or empty values array skips every rule and falls through to the final
                // true.
                if (values != DependencyProperty.UnsetValue && values != null &&
                       values.Length > 0)
                {
                    // A hard cast, so a values[0] that is not an AttributeInfo throws and the
                    // catch block returns true.
                    var curAttr = (AttributeInfo)values[0];

                    if (parameter != null && parameter.ToString().ToLower().Equals("textbox"))
                    {
                        // The disabled flag is checked before the calculated test, so a disabled
                        // attribute gives true even when it is not calculated.
                        if (curAttr.IsDisabled == 1)
                        {
                            return true;
                        }
                        //Calculated field in Adhoc WCW account
                        //Condition to check the AttributeInfo is calculated field or raw value. if it is Calculated then the ReadingConfigForRoute is verified else assume return false
                        if (curAttr.IsCalculated == 1 && (bool)values[1])
                        {
                            // Only IsCalculated equal to 1 counts here. For example, IsCalculated
                            // 1 with values[1] false reaches the false below.
                            return true;
                        }

                        return false;
                    }
                    if (parameter != null && parameter.ToString().ToLower().Equals("toggle"))
                    {
                        if (curAttr.IsDisabled == 1)
                        {
                            return false;
                        }

                        // This rule treats any non-null, nonzero IsCalculated as calculated. For
                        // example, IsCalculated 2 with values[1] true gives false here, while the
                        // textbox rule above returns false for the same input.
                        if (curAttr.IsCalculated != null && curAttr.IsCalculated != 0 && (bool)values[1])
                        {
                            return false;
                        }

                        return true;
                    }
                    if (parameter != null && parameter.ToString().ToLower().Equals("combo"))
                    {
                        //WCW: Need to convert Drop down(combo box) to SKO(auto suggest box) especially Chemical Name drop down
                        if (curAttr.IsDisabled == 1)
                        {
                            return false;
                        }
                        else if ((bool) values[2])
                        {
                            // The combo is enabled only when values[2] is true and the attribute
                            // is not both calculated and flagged in values[1]. The empty branch
                            // falls through to false.
                            if (curAttr.IsCalculated != null && curAttr.IsCalculated != 0 && (bool) values[1])
                            {

                            }
                            else
                            {
                                //Condition to check the AttributeInfo is calculated field or raw value. if it is Calculated then the ReadingConfigForRoute is verified else assume return false
                                return true;
                            }
                        }
                        return false;
                    }
                    // Count() > 0 means a non-empty formula. A null FormattingFormula throws and
                    // yields true. A button with an empty formula skips this rule and ends at the
                    // final true.
                    if (parameter != null && parameter.ToString().ToLower().Equals("button") && curAttr.FormattingFormula.ToLower().Count() > 0)
                    {
                        #region Formatting Formulae context

                        #region Invoke Formatting Formulae

                        // In the button rule, values[2] must be the view model; values[1] is
                        // passed to the formula engine unchanged.
                        var wsvm = (ViewModels.WorkspaceViewViewModel)values[2];
                        FormulaEngineIntegrationObjectBL formulaEngineIntegrationObjectBL =
                            wsvm.obtaroData.FIBL;
                        var objRdng = values[1];
                        var attr = curAttr;
                        IFDGData rdngData = wsvm.obtaroData;
                        // Value throws when the selected stop object has no ID, and the catch then
                        // returns true.
                        long objId = wsvm.SelectedStopObject.StopObjectID.Value;
                        var attrCtxAct = formulaEngineIntegrationObjectBL.EvaluateFormattingFormula(objRdng, attr, rdngData, objId, wsvm.ObjReadings, null, false, wsvm.obtaroData.AllAttrs, null, wsvm.SelectedStopObject);

                        #endregion

                        // Substring test on the lower-cased result. For example, "ShowField" or
                        // "Enabled" gives true, while "Hide" gives false.
                        if (attrCtxAct.ToString().ToLower().Contains("show") || attrCtxAct.ToString().ToLower().Contains("enable")) return true;
                        return false;
                        #endregion
                    }
                }
            }
            catch (Exception exception)
            {
                // The failure is logged at Information level, and the result is true whichever
                // rule was running.
                Logger.Log(exception.ToString(), System.Diagnostics.EventLogEntryType.Information);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Returns Binding.DoNothing for every target, so no source is written back. Only a null or
        /// empty target list throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetTypes != null && targetTypes.Count() > 0)
            {
                var output = new object[targetTypes.Count()];
                for (int i = 0; i < output.Count(); i++)
                {
                    output[i] = Binding.DoNothing;
                }
                return output;
            }
            throw new NotImplementedException();
        }
    }
}
