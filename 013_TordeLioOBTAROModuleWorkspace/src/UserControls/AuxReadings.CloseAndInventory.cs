/*
 * Code-behind for the auxiliary-readings ("tickets") popup: it closes the popup, sums child
 * readings into calculated inventory fields, tracks per-reading validation state and merges cached
 * event values into a reading set. Close_Click reloads the stored readings for the form's stop
 * object and date, may ask the user to confirm, rewrites the toggle button's caption with the
 * ticket count, then clears event state and closes the popup. SetValuesToInventory reads formulas
 * from calculated attributes, totals the matching decimal or integer values of child readings,
 * writes them back through the text box bindings and stamps the form object as manually completed.
 * Several of these methods share the readingListFromDB, allEvents and _attrDataStatus fields with
 * the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;


using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Interfaces;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTARO.RestAPI.CommonUtils;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for AuxReadings.xaml
    /// </summary>
    public partial class AuxReadings : UserControl
    {

        /// <summary>
        /// handler for the close button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The popup that hosts this control. If no popup ancestor exists, the later use of
            // auxReadings.Parent throws inside the try, and the popup-closing step at the end is
            // skipped.
            Popup auxReadings = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            try
            {
                bool shouldAddPageOne = false;
                DateTime formReadingDate = AttachedProperties.GetReadingDate(this).Date;
                List<ReadingType> childReadingTypes = AttachedProperties.GetChildReadingTypes(this);
                StopObject stopObj = AttachedProperties.GetStopObject(this);
                // Pending ticket deletions are saved first so the reload below no longer sees the
                // deleted readings.
                if (this.anyTicketsDeleted)
                {
                    SaveEvents();
                }
              
                // Readings are reloaded from storage rather than taken from the UI. They are then
                // kept to those not flagged deleted, on the form's date (time ignored) and
                // belonging to this stop object. The result is also cached in readingListFromDB
                // for other methods.
                ReadingInfo customReadings = StopObjectUtils.GetAllReadingsForObjects(new List<StopObject> { stopObj }, childReadingTypes);
                readingListFromDB = customReadings.CustomReadings.CustomReadings.Where(x => !(x.IsDeleted == 1) && x.ReadingDate.Date.Equals(formReadingDate) && x.StopObjectID.Equals(stopObj.StopObjectID.Value)).ToList();
                List<CustomReading> readings = readingListFromDB;
                if (readings.Count > 0)
                {
                    // A single reading with a non-null IsCompleted is enough to trigger the
                    // warning, so the loop stops at the first one.
                    foreach (var reading in readings)
                    {
                        if (reading.IsCompleted != null)
                        {
                            shouldAddPageOne = true;
                            break;
                        }
                    }
                    if (shouldAddPageOne)
                    {
                        // If the user declines, the method returns before any cleanup, so the
                        // popup stays open and the event data stays intact.
                        if (!CustomMessageBoxView.Show(Properties.Resources.WSDP_UnsavedDataWarMsg, Properties.Resources.Alert_Btn, MessageBoxButton.OKCancel, Properties.Resources.Yes_Btn, -1, Properties.Resources.No_Btn))
                        {
                            return;

                        }

                    }
                    else
                    {
                        // The count is refreshed only on this path. After a confirmed warning,
                        // TktsCount keeps the value it already had.
                        TktsCount = readings.Count();

                    }
                }
                else
                {
                    TktsCount = 0;
                }
                // The caption lives on a toggle button named "AuxReadings" and a TextBlock, both
                // found under the popup's parent rather than inside this control.
                ToggleButton toggleAuxReadings = VisualTreeHelpers.FindChild<ToggleButton>(auxReadings.Parent, "AuxReadings");
                var formScrollView = VisualTreeHelpers.FindChild<TextBlock>(auxReadings.Parent);
                string title = "";
                // Any existing "(n)" suffix is dropped by keeping the text before the first '('.
                // For example, "Tickets (3)" becomes "Tickets ", and with TktsCount 5 the new
                // title is "Tickets (5)".
                var titleSep = formScrollView.Text.Split('(');

                if (TktsCount > 0)
                {
                    title = titleSep[0] + "(" + TktsCount.ToString() + ")";
                }
                else
                {

                    title = titleSep[0];
                }

                // If building the richer StackPanel content fails, the button falls back to
                // showing the plain title string.
                try
                {
                    StackPanel newContent = CreateTicketContent(title);

                    toggleAuxReadings.Content = newContent;
                }
                catch
                {
                    toggleAuxReadings.Content = title;
                }


            }
            catch (Exception ex)
            {
            }

            // This cleanup runs whether or not the caption update above threw, so the next opening
            // starts without stale event rows.
            this.eventGridData = null;
            clearCurrentEvents();
            if (auxReadings != null)
            {
                // The view model's popup flag is reset together with IsOpen so both stay in step.
                AttachedProperties.GetWSVM(this).IsTicketPopupOpen = false;
                auxReadings.IsOpen = false;
            }
        }


        /// <summary>
        /// Get underlying reading's data context object from UI
        /// </summary>
        /// <returns></returns>
        private Object GetUnderlyingReading()
        {
            // This walks the same path as Close_Click: from the popup's parent to the
            // "AuxReadings" toggle, then up to the enclosing Grid named "ItemGrid". It needs the
            // control to be hosted in a popup.
            var auxReadingSecondPage = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            var auxReadingsRadTgls = VisualTreeHelpers.FindChild<ToggleButton>(auxReadingSecondPage.Parent, "AuxReadings");
            Grid itemGrid = VisualTreeHelpers.FindAncestor<Grid>(auxReadingsRadTgls, "ItemGrid");
            if (itemGrid != null)
            {
                // The item grid's DataContext is the day-view reading row the popup was opened
                // from. If no such grid exists, the method returns null.
                return itemGrid.DataContext;  // day view data context
            }
            return null;
        }

        /// <summary>
        /// Gets ticks for the reading date and time portion time stamp
        /// </summary>
        /// <returns></returns>
        private Int64 GetTicksForUnderlyingReading()
        {
            var readingObj = GetUnderlyingReading();
            // The properties are read by reflection, so the object only needs ReadingDate and
            // ReadingTime properties. A null ReadingDate would fail the DateTime cast.
            DateTime rdngDate = (DateTime)ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingDate");
            String rdngTime = ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingTime").ToString();
            // The date part and the time string are combined into one timestamp, and its ticks act
            // as a comparable key for the reading's moment.
            return DateUtils.GetRdngDateWithTimePortion(rdngDate.Date, rdngTime).Ticks;
        }


        /// <summary>
        /// Sets calculated values into the inventory.
        /// </summary>
        /// <param name="readingGrid"></param>
        /// <returns></returns>
        private Boolean SetValuesToInventory(Grid readingGrid, bool isFromDelete = false)
        {
            Boolean rtnValue = false;
            IFormulaEngineIntegrationObjectBL formulaEngine = new FormulaEngineIntegrationObjectBL();
            try
            {
                if (readingGrid != null)
                {

                    object objCustomForm = readingGrid.DataContext;
                    ReadingType rdngType = AttachedProperties.GetReadingType(this);
                    object readingsObj = AttachedProperties.GetReadingObj(this);
                    List<ReadingType> childReadingTypes = AttachedProperties.GetChildReadingTypes(this);
                    object selRdngType = AuxRdngTypes.SelectedItem;
                    WorkspaceViewViewModel wsvm = AttachedProperties.GetWSVM(this);
                    StopObject stopObj = AttachedProperties.GetStopObject(this);
                    // First() throws if the pick list has no "Carryforward" or "Manual" entry. The
                    // catch below logs that, and the method returns false.
                    var calcMetaID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("Carryforward", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                    var manualInputMethodID = PickListData.DataInputMeta.First(a => a.MetaDataName.Equals("Manual", StringComparison.CurrentCultureIgnoreCase)).MetaDataID;
                    DateTime formReadingDate = AttachedProperties.GetReadingDate(this).Date;
                    // ShouldSync is read before any change so the code can later tell whether it
                    // was unset to begin with.
                    object shouldSync = ObjReflectionHelper.GetValueForProperty(objCustomForm, "ShouldSync");
                    object dipmethodId = ObjReflectionHelper.GetValueForProperty(objCustomForm, "DatainputMethodID");

                    // Only text boxes named "inpTxt" are visited. Each one's DataContext is
                    // expected to be an AttributeInfo.
                    IEnumerable<TextBox> textBoxes = VisualTreeHelpers.FindVisualChildren<TextBox>(readingGrid, "inpTxt");

                    IEnumerable<AttributeInfo> attrInfosForCustFrm = wsvm.obtaroData.AllAttrs.Where(x => x.EntityViewID == rdngType.EntityViewID && x.IsSelected == 1);
                    // This maps attribute names to colour codes for the form. When it is present,
                    // recalculated attributes are tagged with code 4 below.
                    Dictionary<string, byte> attrColorDict = (Dictionary<string, byte>)ObjReflectionHelper.GetValueForProperty(objCustomForm, "ColorCodeDict");
                    foreach (TextBox textBoxObj in textBoxes)
                    {

                        var attrInfo = (AttributeInfo)textBoxObj.DataContext;
                        bool isCalculationUpdatedValue = false;
                        if (attrInfo.IsCalculated != null)
                        {
                            if (attrInfo.IsCalculated.Value == 1)
                            {
                                double totalValue = 0;
                                // The non-greedy pattern captures each bracketed token from the
                                // lowercased formula. For example, "[Fuel][Gallons]" yields
                                // ["fuel", "gallons"].
                                string pattern = @"\[(.*?)\]";
                                MatchCollection ms = Regex.Matches(attrInfo.CalculationFormula.ToString().ToLower(), pattern);
                                List<string> formulaEle = new List<string>();
                                foreach (Match item in ms)
                                {

                                    formulaEle.Add(item.Groups[1].ToString());
                                }
                                // Each auxiliary reading type in the selector is checked to see
                                // whether its name appears as a token in the formula.
                                for (int i = 0; i < AuxRdngTypes.Items.Count; i++)
                                {

                                    int rdngTypeIdx = formulaEle.IndexOf(ObjReflectionHelper.GetValueForProperty(AuxRdngTypes.Items[i], "EntityRealName").ToString().ToLower());
                                    if (rdngTypeIdx >= 0)
                                    {
                                        // Tokens are read as pairs: a reading-type name followed
                                        // by an attribute name. If the type name is the last
                                        // token, this index is out of range, and the whole method
                                        // stops in the catch.
                                        string calcAttrName = formulaEle[rdngTypeIdx + 1];
                                        var rType = childReadingTypes.Where(x => x.EntityRealName.ToString().ToLower().Equals(formulaEle[rdngTypeIdx])).First();
                                        // Only selected attributes of that child type's entity
                                        // view are considered, and their entity name must match
                                        // the formula token.
                                        IEnumerable<AttributeInfo> eleAttrs = wsvm.obtaroData.AllAttrs.Where(x => x.EntityViewID == rType.EntityViewID && x.IsSelected == 1 && x.AttributeEntityName.ToLower().Equals(formulaEle[rdngTypeIdx]));
                                        AttributeInfo calcAttrInChild = eleAttrs.FirstOrDefault(y => y.AttributeName.ToLower().Equals(calcAttrName));
                                        if (calcAttrInChild != null)
                                        {
                                            // On a delete, the field is rewritten even if no child
                                            // reading contributes, so a removed last ticket leaves
                                            // a total of 0.
                                            if (isFromDelete)
                                            {
                                                isCalculationUpdatedValue = true;
                                            }
                                            // The readings are fetched again for every matching
                                            // type so that totals reflect the stored state,
                                            // including recent saves or deletions.
                                            var rdngsInfoObj = StopObjectUtils.GetAllReadingsForObjects(new List<StopObject> { stopObj }, childReadingTypes);

                                            readingListFromDB = rdngsInfoObj.CustomReadings.CustomReadings.Where(x => !(x.IsDeleted == 1) && x.ReadingDate.Date.Equals(formReadingDate) && x.StopObjectID.Equals(stopObj.StopObjectID.Value)).ToList();
                                            // From the reading list for that day and stop object,
                                            // only readings of the current auxiliary type are
                                            // kept.
                                            var readeingsAux = readingListFromDB.Where(x => !(x.IsDeleted == 1) && x.ReadingEntityID.Equals((AuxRdngTypes.Items[i] as ReadingType).EntityID.Value)).ToList();
                                            readeingsAux.ForEach(x => {
                                                object valueObj = null;
                                                // Only decimal and integer attributes contribute.
                                                // Any other type leaves valueObj null, which adds
                                                // nothing.
                                                if (calcAttrInChild.AttributeTypeName.ToLower().Equals("decimal"))
                                                {
                                                    var value = rdngsInfoObj.CustomReadings.DecimalReadings.FirstOrDefault(z => z.ReadingID.Value == x.ReadingID.Value && z.AttributeID.Value == calcAttrInChild.AttributeID.Value);
                                                    if (value != null)
                                                    {
                                                        valueObj = value.Value.Value;
                                                    }

                                                }
                                                else if (calcAttrInChild.AttributeTypeName.ToLower().Equals("integer"))
                                                {
                                                    var value = rdngsInfoObj.CustomReadings.IntegerReadings.FirstOrDefault(z => z.ReadingID.Value == x.ReadingID.Value && z.AttributeID.Value == calcAttrInChild.AttributeID.Value);
                                                    if (value != null)
                                                    {
                                                        valueObj = value.Value.Value;
                                                    }

                                                }
                                                // The single '|' evaluates both sides. Either a
                                                // found value or a delete pass marks the field for
                                                // rewriting, but only non-null values are added.
                                                if (valueObj != null | isFromDelete)
                                                {
                                                    isCalculationUpdatedValue = true;
                                                    if (valueObj != null)
                                                    {
                                                        // For example, two fuel tickets with gallons 10.5
                                                        // and 4 give totalValue 14.5.
                                                        totalValue = totalValue + double.Parse(valueObj.ToString());
                                                    }
                                                }


                                            });
                                        }
                                    }
                                }

                                // This is set for any calculated attribute, even one whose value
                                // was not rewritten, so the form is still stamped below.
                                rtnValue = true;
                                if (isCalculationUpdatedValue)
                                {
                                    textBoxObj.Text = totalValue.ToString();
                                    // UpdateSource pushes the new text into the bound property at
                                    // once, without waiting for the binding's normal update
                                    // trigger.
                                    textBoxObj.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                                    // no need to update backing Object, 'inp' txts are two way bound
                                    if (attrColorDict != null)
                                    {
                                        attrColorDict[attrInfo.AttributeName] = (byte)4;
                                    }
                                }


                            }
                        }
                    }

                    if (rtnValue)
                    {
                        // The form is marked as manually entered and completed, and stamped with
                        // the current time and the logged-in user.
                        ObjReflectionHelper.SetValueFromObject(objCustomForm, "DatainputMethodID", manualInputMethodID);
                        ObjReflectionHelper.SetValueFromObject(objCustomForm, "IsCompleted", 1);
                        ObjReflectionHelper.SetValueFromObject(objCustomForm, "ModifiedOn", DateTime.Now);
                        ObjReflectionHelper.SetValueFromObject(objCustomForm, "ModifiedBy", wsvm.LoggedInUserID);

                        // ShouldSync is set to 1 only when it was null. An existing value,
                        // including 0, is kept.
                        if (shouldSync == null)
                        {
                            ObjReflectionHelper.SetValueFromObject(objCustomForm, "ShouldSync", 1);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the method returns rtnValue as it stood. The form
                // object may already be partly updated by then.
                Logger.Log("Exception setting event attr values to main reading", EventLogEntryType.Error, ex);

            }
            return rtnValue;
        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With no reading type selected, the first tab is hidden.
            if (AuxRdngTypes.SelectedValue == null)
            {
                (TicketTabControl.Items[0] as TabItem).Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// This updates both the visible validation state of an attribute's input and the
        /// _attrDataStatus record of invalid attribute IDs per reading ID.
        /// </summary>
        private void MarkAttrValidOrInvalid(AttributeInfo attrinfo, string valMsg, bool isValid, long rdngID)
        {
            try
            {
                // The input is found by its Tag, which holds the attribute name.
                Control textBox = VisualTreeHelpers.FindChildByTag<Control>(this.AttrsItemsControl, attrinfo.AttributeName);
                if (!isValid)
                {
                    //Save invalid attr & reading combo
                    if (this._attrDataStatus.ContainsKey(rdngID))
                    {
                        if (!this._attrDataStatus[rdngID].Contains(attrinfo.AttributeID.Value))
                        {
                            this._attrDataStatus[rdngID].Add(attrinfo.AttributeID.Value);
                        }
                    }
                    ValidationsHelper.ValidationMarkInvalid(textBox, valMsg);
                }
                else
                {
                    ReadOnlyObservableCollection<ValidationError> valErrors = Validation.GetErrors(textBox);
                    if (valErrors != null && valErrors.Count >= 1)
                    {
                        List<string> obtaroErrorMsgs = new List<string> { Properties.Resources.WSDP_StringLengthErrMsg1, Properties.Resources.WSDP_GaugeValValidationMsg1, Properties.Resources.WSDP_MinMaxValidationErrMsg1, Properties.Resources.WSDP_NumValueErrMsg,Properties.Resources.WSDP_DateFieldRequiredMsg };
                        // An error is cleared only if its message is not a required-field, length,
                        // gauge, min/max, numeric or date error. The check is a case-insensitive
                        // substring match on the first error, so those errors survive a valid
                        // result.
                        if (!valErrors.First().ErrorContent.ToString().ToLower().Contains(Properties.Resources.WSDP_ReqFieldErrMsg.ToString().ToLower())
                           && !obtaroErrorMsgs.Any(x => valErrors.First().ErrorContent.ToString().ToLower().Contains(x.ToLower())))
                        {
                            //remove from Invalid attrs
                            if (this._attrDataStatus.ContainsKey(rdngID))
                            {
                                if (this._attrDataStatus[rdngID].Contains(attrinfo.AttributeID.Value))
                                {
                                    this._attrDataStatus[rdngID].Remove(attrinfo.AttributeID.Value);
                                }
                            }
                            // The error is cleared only after the attribute ID has been removed
                            // from the invalid set, so both stay in step.
                            ValidationsHelper.ValidationClear(textBox);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// This merges the value rows cached in allEvents into currentFullReadings, in place, for
        /// all six value types. A row is added only when no row with the same ReadingID and
        /// AttributeID pair exists, so existing values win. Duplicates within allEvents are added
        /// once, because the target list grows as the loop runs.
        /// </summary>
        private void ConcatCustomReadings(ref ReadingInfo currentFullReadings)
        {
            foreach (DecimalReading decReading in allEvents.CustomReadings.DecimalReadings)
            {
                // Value rows are matched on the (ReadingID, AttributeID) pair. Each check scans
                // the whole target list, so the cost grows with the product of the two list sizes.
                if (!currentFullReadings.CustomReadings.DecimalReadings.Any(dec => dec.ReadingID.Value == decReading.ReadingID.Value && dec.AttributeID.Value == decReading.AttributeID.Value))
                {
                    currentFullReadings.CustomReadings.DecimalReadings.Add(decReading);
                }
            }

            foreach (IntegerReading intReading in allEvents.CustomReadings.IntegerReadings)
            {
                if (!currentFullReadings.CustomReadings.IntegerReadings.Any(intgr => intgr.ReadingID.Value == intReading.ReadingID.Value && intgr.AttributeID.Value == intReading.AttributeID.Value))
                {
                    currentFullReadings.CustomReadings.IntegerReadings.Add(intReading);
                }
            }

            // Bit, date, string and text values follow the same pair-based de-duplication as the
            // decimal and integer lists above.
            foreach (BitReading bitReading in allEvents.CustomReadings.BitReadings)
            {
                if (!currentFullReadings.CustomReadings.BitReadings.Any(bit => bit.ReadingID.Value == bitReading.ReadingID.Value && bit.AttributeID.Value == bitReading.AttributeID.Value))
                {
                    currentFullReadings.CustomReadings.BitReadings.Add(bitReading);
                }
            }

            foreach (DateReading dateReading in allEvents.CustomReadings.DateReadings)
            {
                if (!currentFullReadings.CustomReadings.DateReadings.Any(dt => dt.ReadingID.Value == dateReading.ReadingID.Value && dt.AttributeID.Value == dateReading.AttributeID.Value))
                {
                    currentFullReadings.CustomReadings.DateReadings.Add(dateReading);
                }
            }

            foreach (StringReading strReading in allEvents.CustomReadings.StringReadings)
            {
                if (!currentFullReadings.CustomReadings.StringReadings.Any(str => str.ReadingID.Value == strReading.ReadingID.Value && str.AttributeID.Value == strReading.AttributeID.Value))
                {
                    currentFullReadings.CustomReadings.StringReadings.Add(strReading);
                }
            }

            foreach (TextReading txtReading in allEvents.CustomReadings.TextReadings)
            {
                if (!currentFullReadings.CustomReadings.TextReadings.Any(txt => txt.ReadingID.Value == txtReading.ReadingID.Value && txt.AttributeID.Value == txtReading.AttributeID.Value))
                {
                    currentFullReadings.CustomReadings.TextReadings.Add(txtReading);
                }
            }

        }
    }
}
