/*
 * Fills the attribute editors of a tank run ticket screen from one ticket entity and decides how
 * far that ticket can still be edited. FillUIItems sets the Cancel button's mode and the OK and
 * delete buttons from an editable-day window. It then pushes each attribute's value into the
 * control tagged with that attribute's name and records the values as strings in
 * _readingsWithValuesDict. When enabled, it applies formula results through
 * MarkAttrsEnabledOrDisabled. Last, it locks the whole attribute panel for an expired reading day
 * or a transfer-destination ticket. Controls are found by tag, so the attribute item templates
 * must already be realized when this runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Infrastructure;
using DE = TordeLio.OBTARO.DataEntities;
using TordeLio.OBTAROModule.Workspace.Properties;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.DataEntities;
using static TordeLio.OBTARO.Common.Utils.Enumerations;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class TankRunTicket
    {
        #region FillUIItems
        /// <summary>
        /// Reads every attribute of wt through reflection by its AttributeName, so each
        /// AttributeInfo name must match a TankRunTicket property. Nothing happens beyond the
        /// value-dictionary setup when AttrsItemsControl has no ItemsSource.
        /// </summary>
        private void FillUIItems(DE.TankRunTicket wt)
        {    
            // Maps attribute names to color codes. A null dictionary leaves every control's
            // foreground black.
            var colorCodeDict = wt.ColorCodeDict;
            // Both ticket-kind flags are taken as true only for the value 1 and are passed on to
            // IsValueInvalid for each control.
            bool isWtr = wt.IsWaterTicket == 1;
            bool isOil = wt.IsOilTicket == 1;
            WorkspaceViewViewModel vm = AttachedProperties.GetWSVM(this);
            FormulaEngineIntegrationObjectBL FormulaEngineIntegrationObjectBL = new FormulaEngineIntegrationObjectBL();
            ReadingInfo _readings = AttachedProperties.GetReadingObj(this);
            // A null ShouldSync is the only case in which this method creates a value entry for
            // the ticket. It is also one of the two cases, with 0, in which the date-attribute
            // check further down may lock OK and delete.
            long? ticketSync = wt.ShouldSync;
            // Creates the per-ticket map of AttributeID to string value only once, so calling
            // FillUIItems again for the same ticket keeps and overwrites the existing entry
            // instead of failing on a duplicate key.
            if (!_readingsWithValuesDict.ContainsKey(wt.TicketID.Value) && ticketSync==null)
                    _readingsWithValuesDict.Add(wt.TicketID.Value, new Dictionary<long, string>());


            if (AttrsItemsControl.ItemsSource != null)
            {
                var attrResources = AttrsItemsControl.ItemsSource.Cast<DE.AttributeInfo>();
                // For any date key other than ReadingDate or TicketDate, the Cancel button's mode
                // comes from the ticket property named by the key. This key is read without a null
                // check, so it must be set.
                if (!_rdngType.EditableFromDateAttributeKey.Equals("ReadingDate", StringComparison.InvariantCultureIgnoreCase) && !_rdngType.EditableFromDateAttributeKey.Equals("TicketDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // With no positive EditableDays or a blank key, the Cancel button is left
                    // exactly as it was.
                    if (_rdngType.EditableDays != null && _rdngType.EditableDays.Value > 0 && !string.IsNullOrWhiteSpace(_rdngType.EditableFromDateAttributeKey))
                    {
                        // Looks up the key as a property name on TankRunTicket, so the key must
                        // name a real property whose value is a DateTime or null.
                        object TicketDataDate = typeof(TordeLio.OBTARO.DataEntities.TankRunTicket).GetProperty(_rdngType.EditableFromDateAttributeKey).GetValue(wt);
                        if (TicketDataDate != null)
                        {
                            DateTime wtDate = (DateTime)TicketDataDate;
                            // The window is inclusive. For example, with date D and EditableDays
                            // 3, today equal to D+3 compares as 0 and stays editable, while D+4
                            // compares as 1 and switches the button to Close.
                            if (DateTime.Now.Date.CompareTo(wtDate.Date.AddDays(_rdngType.EditableDays.Value)) == 1)
                            {
                                // The content check makes the handler swap happen only on a real
                                // mode change. Repeated calls therefore never attach Close_Click
                                // or TankScreenClose_Click twice.
                                if (!CancelButton.Content.Equals(Properties.Resources.Close_Btn))
                                {
                                    CancelButton.Content = Properties.Resources.Close_Btn;
                                    CancelButton.Click -= TankScreenClose_Click;
                                    CancelButton.Click += Close_Click;
                                }
                            }
                            else
                            {
                                if (!CancelButton.Content.Equals(Properties.Resources.SaveAndClose_Btn))
                                {
                                    CancelButton.Content = Properties.Resources.SaveAndClose_Btn;
                                    CancelButton.Click -= Close_Click;
                                    CancelButton.Click += TankScreenClose_Click;
                                }
                            }
                        }
                     
                        else 
                        {
                            // A key property with no value is treated as still editable, so Cancel
                            // saves before closing.
                            if (!CancelButton.Content.Equals(Properties.Resources.SaveAndClose_Btn))
                            {
                                CancelButton.Content = Properties.Resources.SaveAndClose_Btn;
                                CancelButton.Click -= Close_Click;
                                CancelButton.Click += TankScreenClose_Click;
                            }
                        }
                    }
                }
                else
                {
                    // Both ReadingDate and TicketDate keys are measured from wt.TicketDate here,
                    // using the same inclusive day window as above.
                    if (_rdngType.EditableDays != null && _rdngType.EditableDays.Value > 0)
                    {
                        // A null TicketDate, or one on DateTime.MinValue's day, counts as no date
                        // and falls to the Save and Close mode.
                        if (wt.TicketDate != null && wt.TicketDate.Value.Date > DateTime.MinValue.Date)
                        {
                            DateTime dt = DateTime.Now;
                            if (dt.Date.CompareTo(wt.TicketDate.Value.Date.AddDays(_rdngType.EditableDays.Value)) == 1)
                            {
                                if (!CancelButton.Content.Equals(Properties.Resources.Close_Btn))
                                {
                                    CancelButton.Content = Properties.Resources.Close_Btn;
                                    CancelButton.Click -= TankScreenClose_Click;
                                    CancelButton.Click += Close_Click;
                                }
                            }
                            else
                            {
                                if (!CancelButton.Content.Equals(Properties.Resources.SaveAndClose_Btn))
                                {
                                    CancelButton.Content = Properties.Resources.SaveAndClose_Btn;
                                    CancelButton.Click -= Close_Click;
                                    CancelButton.Click += TankScreenClose_Click;
                                }
                            }
                        }
                        else
                        {
                            // Without a usable ticket date the ticket counts as editable, so
                            // Cancel saves before closing.
                            if (!CancelButton.Content.Equals(Properties.Resources.SaveAndClose_Btn))
                            {
                                CancelButton.Content = Properties.Resources.SaveAndClose_Btn;
                                CancelButton.Click -= Close_Click;
                                CancelButton.Click += TankScreenClose_Click;
                            }
                        }
                    }
                }

                // Enabled by default. The checks below may only switch it off for an expired
                // window.
                OkButton.IsEnabled = true;
                // The delete button is looked up in the realized row panel, in the row whose data
                // is this ticket. The row for this ticket must be realized.
                VirtualizingStackPanel preRow = TankTkts.FindChild<VirtualizingStackPanel>();
                System.Windows.Controls.Button btnDelete = preRow.Children.OfType<FrameworkElement>().FirstOrDefault(r => wt.Equals(r.DataContext)).FindChild<System.Windows.Controls.Button>();
                // For ReadingDate and TicketDate keys, OK and delete follow the same day limit as
                // the Cancel button. A null or default TicketDate leaves them enabled.
                if (_rdngType.EditableFromDateAttributeKey.Equals("ReadingDate", StringComparison.InvariantCultureIgnoreCase) || _rdngType.EditableFromDateAttributeKey.Equals("TicketDate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Example of the limit: TicketDate D with EditableDays 2 disables OK and hides
                    // delete from D+3 on. A null or MinValue-day TicketDate keeps both enabled.
                    if (_rdngType.EditableDays != null && _rdngType.EditableDays.Value > 0)
                    {
                        DateTime dt = DateTime.Now;
                        if (wt.TicketDate != null && wt.TicketDate.Value.Date > DateTime.MinValue.Date && dt.Date.CompareTo(wt.TicketDate.Value.Date.AddDays(_rdngType.EditableDays.Value)) == 1)
                        {
                            OkButton.IsEnabled = false;
                            btnDelete.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            OkButton.IsEnabled = true;
                            btnDelete.Visibility = Visibility.Visible;
                        }
                    }
                }
                foreach (var attr in attrResources)
                {
                    // Black is the fallback when the attribute has no color code.
                    SolidColorBrush brush = Brushes.Black;
                    if (colorCodeDict != null)
                    {
                        // The initial value is overwritten by TryGetValue, so only a found code
                        // changes the brush.
                        byte colorCode = (byte)1;
                        if (colorCodeDict.TryGetValue(attr.AttributeName, out colorCode))
                        {
                            brush = CommonUtils.GetColorFromCode(colorCode);
                        }
                    }

                    // Snapshots the current property value as a string, or null, under the
                    // AttributeID. When no entry exists for this ticket, nothing is recorded.
                    if (_readingsWithValuesDict.ContainsKey(wt.TicketID.Value))
                    {
                        object val = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                        if (_readingsWithValuesDict[wt.TicketID.Value].ContainsKey(attr.AttributeID.Value))
                            _readingsWithValuesDict[wt.TicketID.Value][attr.AttributeID.Value] = val == null ? null : val.ToString();
                        else
                            _readingsWithValuesDict[wt.TicketID.Value].Add(attr.AttributeID.Value, val == null ? null : val.ToString());
                    }
                
                    // Attribute types are matched case-insensitively. A type matching none of the
                    // four names falls to the final branch, which picks the control by unit of
                    // measure and attribute name.
                    if (attr.AttributeTypeName.Equals("Date", StringComparison.CurrentCultureIgnoreCase)) 
                    {
                        Xceed.Wpf.Toolkit.DateTimePicker asOfDate = (Xceed.Wpf.Toolkit.DateTimePicker)AttrsItemsControl.FindChildByTag<Xceed.Wpf.Toolkit.DateTimePicker>(attr.AttributeName);
                        if (asOfDate != null)
                        {
                            object val = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                            IsValueInvalid(attr, asOfDate, val, isWtr, isOil);
                            DateTime asOfDateVal = DateTime.MinValue;
                            // The value is parsed back from its string form. A null or unparseable
                            // value leaves the picker's current Value and color unchanged.
                            if (val != null && DateTime.TryParse(val.ToString(), out asOfDateVal))
                            {
                                TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.SetValueFromObject(asOfDate, "Value", asOfDateVal);
                                asOfDate.Foreground = brush;
                                asOfDate.UpdateLayout();

                                // This second lock applies only to the Date attribute whose name
                                // equals the editable-from key. Because it runs after the earlier
                                // checks, its result replaces theirs for OK and delete.
                                if (_rdngType.EditableDays != null && _rdngType.EditableDays.Value > 0 && !string.IsNullOrWhiteSpace(_rdngType.EditableFromDateAttributeKey)
                                    && _rdngType.EditableFromDateAttributeKey.Equals(attr.AttributeName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Locks only when the inclusive window has passed and
                                    // ShouldSync is null or 0. Any other ShouldSync value keeps OK
                                    // enabled and delete visible even after the window.
                                    if (DateTime.Now.Date.CompareTo(asOfDateVal.Date.AddDays(_rdngType.EditableDays.Value)) == 1
                                        && (ticketSync == null || ticketSync.Value == 0))
                                    {
                                        OkButton.IsEnabled = false;
                                        btnDelete.Visibility = Visibility.Hidden;
                                    }
                                    else
                                    {
                                        OkButton.IsEnabled = true;
                                        btnDelete.Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                    else if (attr.AttributeTypeName.Equals("Picklist", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Telerik.Windows.Controls.RadComboBox ddl = (Telerik.Windows.Controls.RadComboBox)AttrsItemsControl.FindChildByTag<Telerik.Windows.Controls.RadComboBox>(attr.AttributeName);
                        if (ddl != null)
                        {
                            object val = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                            IsValueInvalid(attr, ddl, val, isWtr, isOil);
                            // Sets both SelectedItem and SelectedValue so the combo shows the
                            // value whether its items are the raw values or objects keyed by
                            // SelectedValuePath.
                            ddl.SelectedItem = val; ;
                            TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.SetValueFromObject(ddl, "SelectedValue", val); ;
                            ddl.Foreground = brush;
                            ddl.UpdateLayout();

                            // A dependent picklist stays disabled until its parent attribute has a
                            // value on the ticket. First throws if ParentID names no attribute in
                            // the list.
                            if (attr.ParentID.HasValue && attr.ParentID != 0)
                            {
                                DE.AttributeInfo parentAttr = attrResources.First(x => x.AttributeID.Value.Equals(attr.ParentID.Value));
                                ddl.IsEnabled = !(TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, parentAttr.AttributeName) == null);
                            }
                        }
                        try
                        {
                            // Re-reads the ItemsSource binding of every child picklist so its
                            // choices follow this parent's newly set value. An exception ends the
                            // refresh for the remaining children and is discarded.
                            var childDDList = attrResources.Where(x => x.ParentID.HasValue && x.ParentID.Value == attr.AttributeID.Value);
                            if (childDDList.Count() > 0)
                            {
                                foreach (DE.AttributeInfo atr in childDDList)
                                {
                                    var ddlu = (Telerik.Windows.Controls.RadComboBox)AttrsItemsControl.FindChildByTag<Telerik.Windows.Controls.RadComboBox>(atr.AttributeName);
                                    System.Windows.Data.BindingExpression b = ddlu.GetBindingExpression(ItemsControl.ItemsSourceProperty);
                                    b.UpdateTarget();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    else if (attr.AttributeTypeName.Equals("Lookup", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Lookup data type
                        Telerik.Windows.Controls.RadComboBox ddl = (Telerik.Windows.Controls.RadComboBox)AttrsItemsControl.FindChildByTag<Telerik.Windows.Controls.RadComboBox>(attr.AttributeName);
                        // Lookup values are applied through SelectedValue only, unlike Picklist,
                        // which also sets SelectedItem.
                        if (ddl != null)
                        {
                            object val = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                            IsValueInvalid(attr, ddl, val, isWtr, isOil);
                            TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.SetValueFromObject(ddl, "SelectedValue", val);
                            ddl.Foreground = brush;
                            ddl.UpdateLayout();
                        }
                    }
                    else if (attr.AttributeTypeName.Equals("Boolean", StringComparison.CurrentCultureIgnoreCase))
                    {
                        ToggleButton tick = AttrsItemsControl.FindChildByTag<ToggleButton>(attr.AttributeName);
                        if (tick != null)
                        {
                            object val = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                            IsValueInvalid(attr, tick, val, isWtr, isOil);
                            // Stored numbers become a checkbox state. For example, 1 gives
                            // checked, 0 or 2 give unchecked, and null gives the indeterminate
                            // state.
                            TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.SetValueFromObject(tick, "IsChecked", val == null ? null : (object)(Convert.ToInt16(val) == 1));
                            tick.Foreground = brush;
                            tick.UpdateLayout();
                        }
                    }
                    else 
                    {
                        // Inch-measured attributes are shown on a ToggleButton with a formatted
                        // display value. The name checks below still run for them, and the TextBox
                        // branch acts only if a TextBox carries the same tag.
                        if (!string.IsNullOrWhiteSpace(attr.UnitOfMeasure))
                        {
                            if (attr.UnitOfMeasure.Equals("in", StringComparison.CurrentCultureIgnoreCase) || attr.UnitOfMeasure.Equals("inch", StringComparison.CurrentCultureIgnoreCase)
                                || attr.UnitOfMeasure.Equals("inch/64", StringComparison.CurrentCultureIgnoreCase) || attr.UnitOfMeasure.Equals("inches", StringComparison.CurrentCultureIgnoreCase))
                            {
                                ToggleButton diameterBtn = AttrsItemsControl.FindChildByTag<ToggleButton>(attr.AttributeName);
                                if (diameterBtn != null)
                                {
                                    object val = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                                    IsValueInvalid(attr, diameterBtn, val, isWtr, isOil);
                                    decimal tstDecVal = 0;
                                    // A null or non-decimal value leaves the button's existing
                                    // content and color untouched.
                                    if (val != null && decimal.TryParse(val.ToString(), out tstDecVal))
                                    {
                                        TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.SetValueFromObject(diameterBtn, "Content", DisplayValueHelper.GetDisplayValue(tstDecVal, "inch", vm.SelectedStopObject));
                                        diameterBtn.Foreground = brush;
                                        diameterBtn.UpdateLayout();
                                    }
                                }
                            }
                        }
                        // Transporter and purchaser are numeric IDs selected in a combo box. They
                        // are matched by exact name ignoring case.
                        if (attr.AttributeName.Equals("TransporterID", StringComparison.CurrentCultureIgnoreCase) || attr.AttributeName.Equals("PurchaserID", StringComparison.CurrentCultureIgnoreCase))
                        {
                            Telerik.Windows.Controls.RadComboBox ddl = (Telerik.Windows.Controls.RadComboBox)AttrsItemsControl.FindChildByTag<Telerik.Windows.Controls.RadComboBox>(attr.AttributeName);
                            if (ddl != null)
                            {
                                // The cast requires the property to hold a long or null. Any other
                                // type throws here, since this part of the method has no exception
                                // handler.
                                long? val = (long?)TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                                IsValueInvalid(attr, ddl, val, isWtr, isOil);
                                // A null ID leaves whatever the combo already shows, so the
                                // selection is not cleared.
                                if (val != null && val.HasValue)
                                {
                                    TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.SetValueFromObject(ddl, "SelectedValue", val.Value);
                                    ddl.Foreground = brush;
                                    ddl.UpdateLayout();
                                }
                            }
                        }
                        else if (attr.AttributeName.ToLower().Equals("comments"))
                        {
                            ToggleButton txtComments = AttrsItemsControl.FindChildByTag<ToggleButton>(attr.AttributeName);
                            if (txtComments != null)
                            {
                                object val = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                                IsValueInvalid(attr, txtComments, val, isWtr, isOil);
                                // As with the IDs, a null comment leaves the button's previous
                                // content in place.
                                if (val != null)
                                {
                                    TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.SetValueFromObject(txtComments, "Content", val);
                                    txtComments.Foreground = brush;
                                    txtComments.UpdateLayout();
                                }
                            }
                        }
                        else
                        {
                            // Any other attribute is shown in a TextBox. A null value is passed
                            // through to Text.
                            TextBox txt = (TextBox)AttrsItemsControl.FindChildByTag<TextBox>(attr.AttributeName);
                            if (txt != null)
                            {
                                object val = TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.GetValueForProperty(wt, attr.AttributeName);
                                IsValueInvalid(attr, txt, val, isWtr, isOil);
                                TordeLio.OBTARO.Common.Utils.ObjReflectionHelper.SetValueFromObject(txt, "Text", val);
                                txt.Foreground = brush;
                                if (attr.AttributeName.Equals("TicketNumber", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // The ticket number becomes read-only once IsSyncedToServer is
                                    // 1. Null or any other value keeps it editable.
                                    txt.IsReadOnly = (wt.IsSyncedToServer != null) ? wt.IsSyncedToServer.Value.Equals(1L) : false;
                                }
                                txt.UpdateLayout();
                            }
                        }
                    }
                   
                    #region Set_Valid_Invalid_attributes_Enabled_and_Disabled

                    // Formula results are evaluated once per attribute and applied in list order,
                    // so a later attribute's result overrides an earlier one for the same target
                    // control.
                    if (vm.IsValidInvalidAttrsEnabled)
                    {
                        // Item1 tells whether any formula produced actions. Item2 maps target
                        // attributes to the action to apply.
                        var attrActionDict = FormulaEngineIntegrationObjectBL.GetInvalidOrValidAttrs(attr, attrResources.ToList(), ItemGrid.DataContext, vm.obtaroData, vm.SelectedStopObject.StopObjectID.Value, vm.ObjReadings, null, false, vm.SelectedStopObject);
                        if (attrActionDict.Item1)
                        {
                            MarkAttrsEnabledOrDisabled(attrActionDict.Item2, wt, _readings, AttrsItemsControl);
                        }
                    }

                    #endregion
                }

                // The panel-wide lock is applied after all values are filled. Either an uneditable
                // reading day or a transfer-destination ticket disables every attribute control at
                // once, while still leaving their values visible.
                AttrsItemsControl.IsEnabled = IsEditableReadingDay() && !IsTicketTransferTktAtDestination(wt, attrResources.ToList());
            }
        }
        #endregion FillUIItems

        #region Experimental

        /// <summary>
        /// Applies formula actions to the container of each target attribute: it enables, disables,
        /// clears, hides or shows it. The whole loop is in one try block, so an exception stops the
        /// remaining entries and is discarded. The background changes cast the tagged element to
        /// Control.
        /// </summary>
        private void MarkAttrsEnabledOrDisabled(Dictionary<DE.AttributeInfo, FormattingFormulaActionType> attrActionDict, DE.TankRunTicket reading, ReadingInfo objReadings, ItemsControl AttrsItemsControl)
        {
            try
            {
                foreach (KeyValuePair<DE.AttributeInfo, FormattingFormulaActionType> rf in attrActionDict) 
                {
                    // NoChange entries are skipped, and so is any attribute whose container is not
                    // generated.
                    if (rf.Value != FormattingFormulaActionType.NoChange)
                    {
                        // The item's container decides visibility for Show, Hide and the hiding
                        // variant of Disable. The tagged control inside it gets the enabled state
                        // and background.
                        FrameworkElement ele = AttrsItemsControl.ItemContainerGenerator.ContainerFromItem(rf.Key) as FrameworkElement;
                        if (ele != null)
                        {
                            UIElement ele2 = ele.FindChildByTag<UIElement>(rf.Key.AttributeName);
                            if (rf.Value == FormattingFormulaActionType.Enabled)
                            {
                                // An attribute flagged IsDisabled as 1 is never re-enabled by a
                                // formula.
                                if (rf.Key.IsDisabled != 1)
                                {
                                    (ele2 as Control).Background = Brushes.White;
                                    ele2.IsEnabled = true;
                                }
                            }
                            else if (rf.Value == FormattingFormulaActionType.Disable || rf.Value == FormattingFormulaActionType.DisableandClear || rf.Value == FormattingFormulaActionType.DisableandHide)
                            {
                                // Chooses between the Disable variants by the enum member's name.
                                // DisableandClear contains "clear" and DisableandHide contains
                                // "hide", so renaming these members changes the behavior.
                                if (rf.Value.ToString().ToLower().Contains("clear"))
                                {
                                    try
                                    {
                                    ObjReflectionHelper.GetValueForProperty(objReadings.TankLists.TankRunTickets.FirstOrDefault(x => x.ReadingNumber.Value == reading.ReadingNumber), rf.Key.AttributeName);
                                        // Clears only the displayed content, by control type. A
                                        // ToggleButton is cleared only if it has content, and a
                                        // control of any other type keeps its value. Failures here
                                        // are discarded without stopping the loop.
                                        if (ele2 is System.Windows.Controls.TextBox)
                                        {
                                            (ele2 as System.Windows.Controls.TextBox).Text = string.Empty;
                                        }
                                        else if (ele2 is DatePicker)
                                        {
                                            (ele2 as DatePicker).Text = string.Empty;
                                        }
                                        else if (ele2 is ToggleButton && (ele2 as ToggleButton).Content != null)
                                        {
                                            (ele2 as ToggleButton).Content = string.Empty;
                                        }
                                        else if (ele2 is Telerik.Windows.Controls.RadComboBox)
                                        {
                                            (ele2 as Telerik.Windows.Controls.RadComboBox).SelectedItem = null;
                                        }
                                    }
                                    catch (Exception ) { }
                                }
                                // DisableandHide collapses the whole container instead of greying
                                // it. Disable and DisableandClear grey the control and disable it.
                                if (rf.Value.ToString().ToLower().Contains("hide"))
                                {
                                    ele.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    ele2.IsEnabled = false;
                                    (ele2 as Control).Background = Brushes.LightGray; 
                                }
                            }
                            // Show and Hide change only visibility and leave the enabled state as
                            // it is.
                            if (rf.Value == FormattingFormulaActionType.Show)
                            {
                                ele.Visibility = Visibility.Visible;
                            }
                            else if (rf.Value == FormattingFormulaActionType.Hide)
                            {
                                ele.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Returns true only when ticket transfer is allowed, the ticket number ends with two
        /// underscores, and the ticket's run type is the picklist entry named "transfer
        /// destination", compared in lowercase. For example, number "T100__" with that type ID
        /// gives true.
        /// </summary>
        private bool IsTicketTransferTktAtDestination(DE.TankRunTicket wt, List<DE.AttributeInfo> attrs)
        {
            bool ret = false;
            try
            {
                // A null TicketNumber throws here, and the catch turns that into false.
                if (isTicketTransferAllowed && wt.TicketNumber.EndsWith("__") && isTicketTransferAllowed)
                {
                    // Without a "transfer destination" type in the picklist, no ticket counts as a
                    // destination.
                    if (PickListData.TankRunTicketTypes.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("transfer destination")) != null)
                    {
                        if (wt.RunTicketTypeID == PickListData.TankRunTicketTypes.FirstOrDefault(x => x.MetaDataName.ToLower().Equals("transfer destination")).MetaDataID)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }
            // Reached only on the false path. Any exception inside the try also ends here with
            // false.
            return ret;
        }

        #endregion
    }
}
