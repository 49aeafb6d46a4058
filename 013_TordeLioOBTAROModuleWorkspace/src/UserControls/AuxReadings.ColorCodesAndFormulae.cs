/*
 * Stores a value the user typed or picked for one auxiliary-reading attribute, then spreads the
 * effects of that change across the screen. The attribute named by the control's Tag is looked up
 * for the selected reading type. The value is mirrored into the event grid row of the selected
 * ticket and converted to the attribute's data type. It is then written into the matching decimal,
 * integer, string, bit or date reading held in the reading object, and the ticket's DataContext is
 * stamped as manually modified. Valid/invalid rules, parent-child pick lists, custom formula
 * validation and calculated formulas are then refreshed in that order, each reading the values
 * already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.Infrastructure;
using System.Collections;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using Telerik.Windows.Controls;
using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class AuxReadings : UserControl
    {
        /// <summary>
        /// This method is common for all data types.
        /// </summary>
        /// <param name="ctrl"> The control on which an event is raised, could be textbox or RadComboBox </param>
        /// <param name="value"> Value the user has entered / selected. </param>
        /// <remarks>
        /// After a value is entered in a textbox or selected in a combobox the following operations are performed.
        /// 1. The attribute value is validated.
        /// 2. The new value is updated in the custom readings of the current reading along with the manual input color code.
        /// 3. If valid / invalid attributes are enabled, the dependent attributes are enabled or disabled accordingly.
        /// 4. For pick list attributes, the child pick lists are refreshed and their values are cleared when the parent value no longer allows them.
        /// 5. All the attributes affected by a custom formula are validated again.
        /// 6. If the attribute is a dependent attribute of a calculation, the calculated formulas are updated.
        /// </remarks>
// ReSharper disable UnusedMember.Local
        private void DoColorCodesAndFormulae(Control ctrl, object value)
// ReSharper restore UnusedMember.Local
        {
            // One engine instance serves the valid/invalid check and the custom formula loop
            // further down; calculations create their own.
            var frmlEngine = new FormulaEngineIntegrationObjectBL();
            var mWsVm = AttachedProperties.GetWSVM(this);
            // First throws if the pick-list metadata holds no entry whose name matches "manual"
            // ignoring case, so that entry must exist before any edit is handled.
            var manualMeta = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("manual", StringComparison.CurrentCultureIgnoreCase));
            var dataInputMethodID = manualMeta.MetaDataID;
            // The control's Tag carries the attribute name; a control without a Tag makes this
            // line throw.
            var attrName = ctrl.Tag.ToString();
            // The selected reading type is kept in the class field, so other members of the
            // partial class see the type this edit was made under.
            _rdngType = AuxRdngTypes.SelectedItem as ReadingType;
            // Nothing is stored unless both a reading type and a tank ticket are selected.
            if (_rdngType != null && TankTkts.SelectedItem != null)
            {
                _sObject = AttachedProperties.GetStopObject(this);
                var rdngInfo = AttachedProperties.GetReadingObj(this);
                var rdngTypeToAttrsdict = AttachedProperties.GetAttrsForRedingTypes(this);

                // The key pairs the reading type's EntityID and EntityViewID; both must have
                // values and the pair must already be in the dictionary, or the lookup throws.
                List<AttributeInfo> attrs = rdngTypeToAttrsdict[new Tuple<long, long>(_rdngType.EntityID.Value, _rdngType.EntityViewID.Value)];
                var attr = GetAttributeFromName(attrs, attrName);
                object currentTk = TankTkts.SelectedItem;
                // Each custom reading row below is matched on this reading ID together with the
                // attribute ID.
                var currTktRdngID = (long)ObjReflectionHelper.GetValueForProperty(currentTk, "ReadingID");

                // Every reading created or updated here gets this code, and the control's
                // foreground is set from the same value.
                const long colorCode = 4;
                // This is filled only when an existing integer reading is overwritten, so it holds
                // the value before this edit; the pick-list cascade compares against it.
                long? prevValue = null;
                if (attr != null)
                {                  
                    // Validation runs first, before the value is stored, and its outcome does not
                    // stop the steps below.
                    CheckAttributeValueValidation(attr, ctrl, value, attrs, currTktRdngID);
                    // Any exception from the tracking call or from updating the grid row is
                    // caught, so a failure there never blocks storing the reading.
                    try
                    {
                        TrackIfASyncedRecordIsEdited(currentTk, attr, value);

                        if (eventGridData != null)
                        {
                            var valStr = value == null ? string.Empty : value.ToString();

                            // The grid row is found by comparing the ticket's ReadingDate as a
                            // short date string with the Date column and its ReadingTime text with
                            // the Timestamp column.
                            var atrObj = eventGridData.FirstOrDefault(x => x["Date"].ToString() == ((DateTime)ObjReflectionHelper.GetValueForProperty(currentTk, "ReadingDate")).ToShortDateString() &&
                                                                        ObjReflectionHelper.GetValueForProperty(currentTk, "ReadingTime").ToString() == x["Timestamp"].ToString());
                            // Without a matching row or a unit of measure, the plain text of the
                            // value is written unchanged.
                            if (atrObj != null && attr.UnitOfMeasure != null)
                            {
                                // Units are compared in lower case, so "Inch", "INCHES" and "in"
                                // all take the inch display format; units other than these inch
                                // and second spellings keep the raw text.
                                if (attr.UnitOfMeasure.ToLower().Equals("inch") || attr.UnitOfMeasure.ToLower().Equals("inches") || attr.UnitOfMeasure.ToLower().Equals("in"))
                                {
                                    valStr = DisplayValueHelper.GetDisplayValue(value, "inch");
                                }
                                else if (attr.UnitOfMeasure.ToLower().Equals("sec") || attr.UnitOfMeasure.ToLower().Equals("secs") || attr.UnitOfMeasure.ToLower().Equals("seconds"))
                                {
                                    valStr = DisplayValueHelper.GetDisplayValue(value, "seconds");
                                }
                            }
                            // The column is keyed by the attribute's display name, not its
                            // internal name.
                            atrObj[attr.AttributeDisplayName] = valStr;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Stays null for empty input and for integer, bit or date text that does not
                    // parse, which clears the stored value.
                    object valAsObj = null;

                    // The branches test AttributeDataType in turn; only when none matches is the
                    // date branch tried, and it tests AttributeTypeName instead.
                    if (attr.AttributeDataType.Equals("decimal", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            double doubleVal = double.MinValue;
                            // Rounding happens only when the text parses and a non-negative
                            // precision is set; for example "2.5" with precision 0 becomes 3 and
                            // "-2.5" becomes -3 because midpoints round away from zero.
                            if (!string.IsNullOrWhiteSpace(value.ToString()) && double.TryParse(value.ToString(), out doubleVal) && attr.Precision != null && attr.Precision >= 0)
                            {
                                valAsObj = Math.Round(doubleVal, (int)attr.Precision.Value, MidpointRounding.AwayFromZero);
                                var txt = ctrl as TextBox;
                                if (txt != null)
                                {
                                    // Writing the rounded value back shows the user exactly what
                                    // was stored.
                                    txt.Text = valAsObj.ToString();
                                }
                            }
                            else
                            {
                                // Reached when the precision is missing or negative, or the text
                                // is not a number; TryParse sets its output to 0 on failure, so
                                // text such as "abc" is stored as 0.
                                double.TryParse(value.ToString(), out doubleVal);
                                valAsObj = doubleVal;
                            }
                        }
                        else { 
                            valAsObj = null;
                        }
                        // At most one decimal reading per reading ID and attribute ID is expected;
                        // the first match is updated, otherwise a new one is added.
                        DecimalReading doubleRdng = rdngInfo.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value.Equals(currTktRdngID) && x.AttributeID.Value.Equals(attr.AttributeID.Value));
                        if (doubleRdng == null)
                        {
                            doubleRdng = new DecimalReading
                                             {
                                                 ReadingID = currTktRdngID,
                                                 CustomReading = 0,
                                                 AttributeID = attr.AttributeID,
                                                 Value = (double?)valAsObj,
                                                 ColorCode = colorCode
                                             };
                            // New rows are added to the reading object's collection, which holds
                            // the values the later formula, valid/invalid and calculation steps
                            // read.
                            rdngInfo.CustomReadings.DecimalReadings.Add(doubleRdng);
                        }
                        else
                        {
                            doubleRdng.Value = (double?)valAsObj;
                            doubleRdng.ColorCode = colorCode;
                        }
                    }
                    else if (attr.AttributeDataType.Equals("int", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            Int64 intVal = Int64.MinValue;
                            // Text such as "12.5" does not parse as Int64, so the integer reading
                            // is cleared rather than rounded.
                            if (Int64.TryParse(value.ToString(), out intVal))
                            {
                                valAsObj = intVal;
                            }
                        }
                        else { valAsObj = null; }
                        IntegerReading intRdng = rdngInfo.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value.Equals(currTktRdngID) && x.AttributeID.Value.Equals(attr.AttributeID.Value));
                        if (intRdng == null)
                        {
                            intRdng = new IntegerReading
                            {
                                ReadingID = currTktRdngID,
                                CustomReading = 0,
                                AttributeID = attr.AttributeID,
                                Value = (Int64?)valAsObj,
                                ColorCode = colorCode
                            };
                            rdngInfo.CustomReadings.IntegerReadings.Add(intRdng);
                        }
                        else
                        {
                            // Captured before overwriting, so the pick-list step can tell whether
                            // the selection really changed.
                            prevValue = intRdng.Value;
                            intRdng.Value = (Int64?)valAsObj;
                            intRdng.ColorCode = colorCode;
                        }
                    }
                    else if (attr.AttributeDataType.Equals("nvarchar", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            // Text is stored as entered; only null or whitespace-only input clears
                            // it.
                            valAsObj = value.ToString();
                        }
                        else
                        {
                            valAsObj = null;
                        }
                        StringReading strRdng = rdngInfo.CustomReadings.StringReadings.FirstOrDefault(x => x.ReadingID.Value.Equals(currTktRdngID) && x.AttributeID.Value.Equals(attr.AttributeID.Value));
                        if (strRdng == null)
                        {
                            strRdng = new StringReading
                                          {
                                              ReadingID = currTktRdngID,
                                              CustomReading = 0,
                                              AttributeID = attr.AttributeID,
                                              VALUE = (string)valAsObj,
                                              ColorCode = colorCode
                                          };
                            rdngInfo.CustomReadings.StringReadings.Add(strRdng);
                        }
                        else
                        {
                            strRdng.VALUE = (string)valAsObj;
                            strRdng.ColorCode = colorCode;
                        }
                    }
                    else if (attr.AttributeDataType.Equals("bit", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            Int64 intVal = Int64.MinValue;
                            // Bit values are parsed as Int64, so any whole number is accepted, not
                            // only 0 and 1.
                            if (Int64.TryParse(value.ToString(), out intVal))
                            {
                                valAsObj = intVal;
                            }
                        }
                        else { valAsObj = null; }
                        BitReading boolReading = rdngInfo.CustomReadings.BitReadings.FirstOrDefault(x => x.ReadingID.Value.Equals(currTktRdngID) && x.AttributeID.Value.Equals(attr.AttributeID.Value));
                        if (boolReading == null)
                        {
                            boolReading = new BitReading
                            {
                                ReadingID = currTktRdngID,
                                CustomReading = 0,
                                AttributeID = attr.AttributeID,
                                Value = (Int64?)valAsObj,
                                ColorCode = colorCode
                            };
                            rdngInfo.CustomReadings.BitReadings.Add(boolReading);
                        }
                        else
                        {
                            boolReading.Value = (Int64?)valAsObj;
                            boolReading.ColorCode = colorCode;
                        }
                    }
                    else if (attr.AttributeTypeName.Equals("date", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
                        {
                            DateTime dtVal = DateTime.MinValue;
                            // Text that DateTime.TryParse rejects clears the stored date.
                            if (DateTime.TryParse(value.ToString(), out dtVal))
                            {
                                valAsObj = dtVal;
                            }
                        }
                        else { valAsObj = null; }
                        DateReading dtRdng = rdngInfo.CustomReadings.DateReadings.FirstOrDefault(x => x.ReadingID.Value.Equals(currTktRdngID) && x.AttributeID.Value.Equals(attr.AttributeID.Value));
                        if (dtRdng == null)
                        {
                            dtRdng = new DateReading
                            {
                                ReadingID = currTktRdngID,
                                CustomReading = 0,
                                AttributeID = attr.AttributeID,
                                Value = (DateTime?)valAsObj,
                                ColorCode = colorCode
                            };
                            rdngInfo.CustomReadings.DateReadings.Add(dtRdng);
                        }
                        else
                        {
                            dtRdng.Value = (DateTime?)valAsObj;
                            dtRdng.ColorCode = colorCode;
                        }
                    }
                    // The ticket bound to the grid is stamped as modified by the creating user at
                    // the current local time, marked manual and completed, and given the user's
                    // authority level.
                    ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "ModifiedBy", AttachedProperties.GetCreatedBy(this));
                    ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "ModifiedOn", DateTime.Now);
                    ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "DataInputMethodID", dataInputMethodID);
                    ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "IsCompleted", 1);
                    ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "AuthorityLevelID", mWsVm.UserAuthLevelID);

                    // Gives the edited control the color tied to the code just stored on the
                    // reading.
                    ctrl.Foreground = CommonUtils.GetColorFromCode(colorCode);

                    // Enabling or disabling dependent attributes happens only when this feature is
                    // on for the workspace and the engine reports a result in Item1.
                    if (mWsVm.IsValidInvalidAttrsEnabled)
                    {
                        var validInvalidVals = frmlEngine.GetInvalidOrValidAttrs(attr, attrs, ItemGrid.DataContext, mWsVm.obtaroData,
                                                                _sObject.StopObjectID.Value, mWsVm.ObjReadings,
                                                                null, _rdngType.IsCustom.GetValueOrDefault() == 1, mWsVm.SelectedStopObject);
                        if (validInvalidVals.Item1)
                        {
                            // The DataContext must be a CustomReading here, or the cast throws.
                            MarkAttrsEnabledOrDisabled(validInvalidVals.Item2, (CustomReading)ItemGrid.DataContext, rdngInfo, AttrsItemsControl);
                        }
                    }

                    //handle the parent child picklist attributes
                    //get all the attrs which has parent attr as the present attr and do the same as below
                    if (attr.AttributeTypeName.Equals("picklist", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // A stack walks the pick-list hierarchy without recursion: each child
                        // pushed is later popped and its own children handled the same way, depth
                        // first.
                        var attrValueStack = new Stack<Tuple<AttributeInfo, object>>();
                        attrValueStack.Push(new Tuple<AttributeInfo, object>(attr, value));

                        try
                        {
                            // The loop ends only when the stack is empty, so each descendant of
                            // the edited pick list is visited once per path from it.
                            while (true)
                            {
                                if (attrValueStack.Count <= 0)
                                {
                                    break;
                                }

                                Tuple<AttributeInfo, object> currentAttrTuple = attrValueStack.Pop();
                                AttributeInfo currentAttr = currentAttrTuple.Item1;
                                object currentAttrValue = currentAttrTuple.Item2;
                                // Children are the attributes of this reading type whose ParentID
                                // equals the popped attribute's ID.
                                var children = attrs.Where(x => x.ParentID.HasValue && x.ParentID == currentAttr.AttributeID);

                                var isParentDropdwnValueCleared = false;

                                if (children.Count() > 0)
                                {
                                    // Every popped attribute is compared with prevValue from the
                                    // edited attribute, not with its own earlier value; children
                                    // are refreshed only when the helper reports the two differ.
                                    if (!ObjReflectionHelper.IsValuesEqual(prevValue, currentAttrValue))
                                    {
                                        foreach (AttributeInfo childAttr in children)
                                        {
                                            //set the default val and call the same logic again
                                            RadComboBox childAttrCombobox =
                                                VisualTreeHelpers.FindChildByTag<RadComboBox>(AttrsItemsControl,
                                                                                              childAttr.AttributeName);

                                            // In case the attribute is parent of hierarchical pick list and is hidden due to system attributes, we've to manually refresh the bindings of child attribute binded with this hidden attribute
                                            (childAttrCombobox.GetBindingExpression(ItemsControl.ItemsSourceProperty)).UpdateTarget();
                                            #region setting default values

                                            //handles hidden attributes in pick list based on system attributes configuration 

                                            //fetch int control value
                                            long? prevSelectedValue = null;
                                            // The child's current selection is looked up among
                                            // integer readings, using the reading ID taken from
                                            // the grid's DataContext.
                                            var bit = rdngInfo.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID == (long)ObjReflectionHelper.GetValueForProperty(ItemGrid.DataContext, "ReadingID") && x.AttributeID == childAttr.AttributeID);

                                            //fetch int control value of parent attr
                                            var parentIntRdng = rdngInfo.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID == (long)ObjReflectionHelper.GetValueForProperty(ItemGrid.DataContext, "ReadingID") && x.AttributeID == currentAttr.AttributeID);
                                            // A child with no stored integer reading keeps a null
                                            // previous selection and is never cleared here.
                                            if (bit != null)
                                            {
                                                prevSelectedValue = bit.Value;


                                                //get combobox datasource list
                                                var datasource = ((IEnumerable)childAttrCombobox.Items).Cast<MetaData>();

                                                // The child selection is cleared when the parent has
                                                // no value or the combo holds no item with that
                                                // parent value and the child's ID; for example,
                                                // parent 7 with items 12 and 13 under it clears a
                                                // stored child value of 15.
                                                if (prevSelectedValue != null && 

                                                    //which child attr fails system attributes configuration - defined in stop object
                                                    !(parentIntRdng != null && parentIntRdng.Value != null && datasource.Where(x1 => x1.ParentMetaDataID == parentIntRdng.Value).Any(x => x.MetaDataID == (long?)prevSelectedValue)))
                                                {
                                                    // Clearing the stored reading here makes the child's
                                                    // own children see a changed parent on their turn.
                                                    bit.Value = null;
                                                    isParentDropdwnValueCleared = true;
                                                }
                                            }

                                            #endregion

                                            //Check if child attribute is configured to be valid \invalid
                                            CheckAttributeValueValidation(childAttr, childAttrCombobox, isParentDropdwnValueCleared ? null : prevSelectedValue, attrs, currTktRdngID);
                                            // Disable combo if parent value is null, if we don't do this, combobaox in edit mode will show 1st item                                           

                                            childAttrCombobox.IsEnabled = currentAttrValue != null;
                                            // The child goes onto the stack with the same value
                                            // used for validation, so its own children are
                                            // processed in a later pass.
                                            attrValueStack.Push(new Tuple<AttributeInfo, object>(childAttr,
                                                                                                 isParentDropdwnValueCleared ? null : prevSelectedValue));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }

                    //validate the formulae for the affected attributes
                    foreach (AttributeInfo eachAttr in frmlEngine.AffectedAttrsByCustomFormula(attr, attrs))
                    {
                        var formulaStr = string.Empty;

                        // The formula text comes back through formulaStr and is passed to the
                        // marking call for display.
                        if (frmlEngine.ValidateAgainstCustomFormula(ItemGrid.DataContext, eachAttr, mWsVm.obtaroData, ref formulaStr,
                                                          _sObject.StopObjectID.Value, mWsVm.ObjReadings, null,
                                                          true, attrs, null, _sObject))
                        {
                            // The third argument is false when the formula validation succeeds and
                            // true when it fails.
                            MarkAttrValidOrInvalid(eachAttr, formulaStr, false, currTktRdngID);
                        }
                        else
                        {
                            MarkAttrValidOrInvalid(eachAttr, formulaStr, true, currTktRdngID);
                        }
                    }

                    // Calculations
                    var calcEngine = new FormulaEngineIntegrationObjectBL();
                    // Calculated formulas are recomputed only when the ticket has a
                    // CalculationTypeID and the edited attribute feeds a formula at the
                    // calculation location.
                    if (ObjReflectionHelper.GetValueForProperty(currentTk, "CalculationTypeID") != null && calcEngine.CheckIfDependentAttribute(attr, FormulaLocations.CALCULATION))
                    {
                        // This runs last, after the value, the pick-list cascade and the formula
                        // checks, so calculations read the final stored values.
                        UpdateCalculatedFormulas(calcEngine, ItemGrid.DataContext, attr, AttrsItemsControl, rdngInfo);
                    }
                }
            }
        }
    }
}
