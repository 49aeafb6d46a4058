/*
 * Applies formula results to the auxiliary readings editor and keeps a per-reading record of
 * invalid calculated values. MarkAttrsEnabledOrDisabled takes an action per attribute and enables,
 * greys out, clears, hides or shows the matching control inside the generated item containers, and
 * also nulls the stored reading value when clearing. UpdateCalculatedFormulas asks the formula
 * engine which attributes depend on a changed one. It writes each recomputed value into its
 * TextBox or ToggleButton and into the matching event grid row, validates it, and recurses down
 * chains of dependents. Invalid results are recorded in the shared _attrDataStatus sets keyed by
 * reading ID, and TankTkts_SelectionChanged reads them when a ticket loses selection to set its
 * ShouldSync flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.BL.Utils;
using static TordeLio.OBTARO.Common.Utils.Enumerations;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Model.ModelExt;
using Telerik.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    /// <summary>
    /// Interaction logic for AuxReadings.xaml
    /// </summary>
    public partial class AuxReadings : UserControl
    {
        /// <summary>
        /// Walks the action map against the controls currently generated in AttrsItemsControl, so
        /// it only affects attributes whose item container exists when it runs.
        /// </summary>
        void MarkAttrsEnabledOrDisabled(Dictionary<AttributeInfo, FormattingFormulaActionType> attrActionDict, CustomReading reading, ReadingInfo objReadings, ItemsControl AttrsItemsControl)
        {
            // Any exception inside the loop stops processing of the remaining entries and is not
            // rethrown, so later attributes keep their previous state.
            try
            {
                
                // ItemsSource must contain only AttributeGroup items, or the Cast throws and
                // nothing is applied.
                List<AttributeGroup> lst = AttrsItemsControl.ItemsSource.Cast<AttributeGroup>().ToList();
                foreach (var affectedAtr in attrActionDict)
                {
                    // Neutral entries are skipped entirely, leaving their control as it is.
                    if (affectedAtr.Value != FormattingFormulaActionType.Neutral)
                    {
                        // Groups are matched by the numeric AttributeID value; First throws if no
                        // group in the list has that ID.
                        AttributeGroup affectedGroup = lst.First(x => x.attrInfo.AttributeID.Value.Equals(affectedAtr.Key.AttributeID.Value));
                        // ContainerFromItem returns null for items whose container has not been
                        // generated, for example when scrolled out of a virtualized panel, and
                        // such entries are skipped.
                        FrameworkElement item = AttrsItemsControl.ItemContainerGenerator.ContainerFromItem(affectedGroup) as FrameworkElement;
                        if (item != null)
                        {
                            // The editing control is located by its Tag, which must equal the
                            // attribute name.
                            UIElement ele = VisualTreeHelpers.FindChildByTag<UIElement>(item, affectedAtr.Key.AttributeName);
                            if (affectedAtr.Value == FormattingFormulaActionType.Enable)
                            {
                                // An attribute flagged IsDisabled = 1 stays disabled even when a
                                // formula asks to enable it.
                                if (affectedAtr.Key.IsDisabled != 1)
                                {
                                    // Boolean attributes keep their background; every other type
                                    // is reset to white when enabled.
                                    if (!affectedAtr.Key.AttributeTypeName.ToLower().Equals("boolean"))
                                    {
                                        (ele as System.Windows.Controls.Control).Background = Brushes.White;
                                    }
                                    ele.IsEnabled = true;
                                }
                            }
                            else if (affectedAtr.Value == FormattingFormulaActionType.ClearandHide || affectedAtr.Value == FormattingFormulaActionType.ClearandDisable || affectedAtr.Value == FormattingFormulaActionType.ClearandEnable)
                            {
                                // All three actions in this branch have names containing "clear",
                                // so clearing runs for each of them before the visibility or
                                // enabled state is set.
                                if (affectedAtr.Value.ToString().ToLower().Contains("clear"))
                                {
                                    // The attribute's data type, compared in lower case, picks the
                                    // typed reading collection: "decimal" clears DecimalReadings,
                                    // "int" IntegerReadings, and so on. The matching row must have
                                    // both this reading's ID and this attribute's ID.
                                    if (affectedAtr.Key.AttributeDataType.ToLower().Equals("decimal"))
                                    {
                                        DecimalReading dr = objReadings.CustomReadings.DecimalReadings.FirstOrDefault(x => x.ReadingID.Value == reading.ReadingID && x.AttributeID == affectedAtr.Key.AttributeID);
                                        if (dr != null)
                                            dr.Value = null;


                                    }
                                    else if (affectedAtr.Key.AttributeDataType.ToLower().Equals("int"))
                                    {
                                        IntegerReading ir = objReadings.CustomReadings.IntegerReadings.FirstOrDefault(x => x.ReadingID.Value == reading.ReadingID && x.AttributeID == affectedAtr.Key.AttributeID);
                                        if (ir != null)
                                            ir.Value = null;
                                    }
                                    else if (affectedAtr.Key.AttributeDataType.ToLower().Equals("nvarchar"))
                                    {
                                        StringReading sr = objReadings.CustomReadings.StringReadings.FirstOrDefault(x => x.ReadingID.Value == reading.ReadingID && x.AttributeID == affectedAtr.Key.AttributeID);
                                        if (sr != null)
                                            sr.VALUE = null;
                                    }
                                    else if (affectedAtr.Key.AttributeDataType.ToLower().Equals("datetime"))
                                    {
                                        DateReading dr = objReadings.CustomReadings.DateReadings.FirstOrDefault(x => x.ReadingID.Value == reading.ReadingID && x.AttributeID == affectedAtr.Key.AttributeID);
                                        if (dr != null)
                                            dr.Value = null;
                                    }
                                    else if (affectedAtr.Key.AttributeDataType.ToLower().Equals("bit"))
                                    {
                                        // A type outside these five names clears no stored value,
                                        // but the control is still emptied below.
                                        BitReading br = objReadings.CustomReadings.BitReadings.FirstOrDefault(x => x.ReadingID.Value == reading.ReadingID && x.AttributeID == affectedAtr.Key.AttributeID);
                                        if (br != null)
                                            br.Value = null;
                                    }
                                    // Failures while emptying the control are ignored so that the
                                    // hide, enable or disable step after this block still runs.
                                    try
                                    {
                                        if (ele is TextBox)
                                        {
                                            (ele as TextBox).Text = string.Empty;
                                        }
                                        else if (ele is DateTimePicker)
                                        {
                                            (ele as DateTimePicker).Text = string.Empty;
                                        }
                                        else if (ele is ToggleButton)
                                        {
                                            // A toggle is emptied and unchecked only when it
                                            // currently shows content.
                                            if ((ele as ToggleButton).Content != null)
                                            {
                                                (ele as ToggleButton).Content = string.Empty;
                                                (ele as ToggleButton).IsChecked = false;
                                            }
                                        }
                                        else if (ele is RadComboBox)
                                        {
                                            (ele as RadComboBox).SelectedItem = null;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                // ClearandHide collapses the whole item container. ClearandEnable
                                // enables the field as Enable does, and ClearandDisable leaves it
                                // disabled and grey.
                                if (affectedAtr.Value.ToString().ToLower().Contains("hide"))
                                {
                                    item.Visibility = Visibility.Collapsed;

                                }
                                else if (affectedAtr.Value == FormattingFormulaActionType.ClearandEnable && affectedAtr.Key.IsDisabled != 1)
                                {
                                    if (!affectedAtr.Key.AttributeTypeName.ToLower().Equals("boolean"))
                                    {
                                        (ele as System.Windows.Controls.Control).Background = Brushes.White;
                                    }
                                    ele.IsEnabled = true;
                                }
                                else
                                {
                                    // ClearandDisable ends here, and so does ClearandEnable on an
                                    // attribute flagged IsDisabled = 1.
                                    ele.IsEnabled = false;
                                    (ele as System.Windows.Controls.Control).Background = Brushes.LightGray;
                                }
                            }
                            // Show and Hide act only on the whole container's visibility and do
                            // not change the control's enabled state or value.
                            if (affectedAtr.Value == FormattingFormulaActionType.Show)
                            {
                                item.Visibility = Visibility.Visible;
                            }
                            else if (affectedAtr.Value == FormattingFormulaActionType.Hide)
                            {
                                item.Visibility = Visibility.Collapsed;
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
        /// Recomputes every attribute that depends on attr for one reading and pushes the results
        /// into the UI and the event grid. It stops at the first invalid result.
        /// </summary>
        void UpdateCalculatedFormulas(FormulaEngineIntegrationObjectBL fbl, object reading, AttributeInfo attr, FrameworkElement readingEle, ReadingInfo fullReadings)
        {
            try
            {
                // The workspace view model supplies the attribute catalogue and the selected stop
                // object used by the formula engine.
                var vm = AttachedProperties.GetWSVM(this);
                // Returns the names of the attributes whose values depend on attr; a null or empty
                // list means there is nothing to update.
                List<string> dependendAttrs = fbl.CalculateDependentAttributes(reading, true, attr, vm.obtaroData, fullReadings, false, false, null, null, false, false, vm.SelectedStopObject, false);
                // The reading may be of any type exposing ReadingID; the value is read by
                // reflection and parsed through its string form.
                var _currentReadingID = long.Parse(ObjReflectionHelper.GetValueForProperty(reading, "ReadingID").ToString());
                IDictionary<string, object> view = null;
                if (eventGridData != null)
                {
                    // An event grid row matches when its Date text equals the reading date's
                    // short-date string in the current culture and its Timestamp text equals
                    // ReadingTime's string.
                    view = eventGridData.FirstOrDefault(x => x["Date"].ToString() == ((DateTime)ObjReflectionHelper.GetValueForProperty(reading, "ReadingDate")).ToShortDateString() && ObjReflectionHelper.GetValueForProperty(reading, "ReadingTime").ToString() == x["Timestamp"].ToString());
                }
                // AttrHelper resolves each dependent name to a sibling AttributeInfo of attr.
                AttrHelper helper = new AttrHelper();


                if (dependendAttrs != null && dependendAttrs.Count > 0)
                {
                    foreach (var updAttr in dependendAttrs)
                    {
                        // tAttr is found by case-insensitive name within attr's entity view and
                        // supplies the display-name key for the grid row; when it is null the grid
                        // is not updated.
                        AttributeInfo tAttr = vm.obtaroData.AllAttrs.FirstOrDefault(x => x.EntityViewID == attr.EntityViewID && x.AttributeName.ToLower().Equals(updAttr.ToLower()));
                        AttributeInfo affectdAttribute = helper.GetSiblingAttribute(updAttr, attr);
                        // The recomputed value comes back as a string and is written as-is into a
                        // TextBox, or reformatted below for toggles.
                        string val = FormulaCalculationHelper.GetAttrVal(affectdAttribute, true, fullReadings, reading);
                        // Text fields are looked up by Tag; when none matches, the value is shown
                        // through a ToggleButton or date picker instead.
                        TextBox txtB = VisualTreeHelpers.FindChildByTag<TextBox>(readingEle, updAttr);
                        if (txtB != null)
                        {
                            txtB.Text = val;
                            if (view != null && tAttr != null)
                                view[tAttr.AttributeDisplayName] = val;
                            // Orange text marks the field as holding a formula result.
                            txtB.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF8000");

                            // An invalid value is recorded and the method returns at once. The
                            // remaining dependents and any deeper recursion for this change are
                            // not processed.
                            if (IsValueInvalid(affectdAttribute, txtB, val, vm.obtaroData.AllAttrs.Where(x => x.EntityViewID == affectdAttribute.EntityViewID && x.IsSelected == 1).ToList()))
                            {

                                // The attribute is added only if a set for this reading already
                                // exists; no set is created here.
                                if (_attrDataStatus.ContainsKey(_currentReadingID))
                                {
                                    if (!_attrDataStatus[_currentReadingID].Contains(affectdAttribute.AttributeID.Value))
                                    {
                                        _attrDataStatus[_currentReadingID].Add(affectdAttribute.AttributeID.Value);
                                    }
                                }
                                // Clearing ShouldSync on the grid's current item blocks syncing of
                                // this reading while the value is invalid.
                                ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "ShouldSync", 0);
                                return;
                            }
                            else
                            {
                                // A now-valid value removes the attribute from the invalid set, so
                                // once the set is empty the reading can sync again on deselection.
                                if (_attrDataStatus.ContainsKey(_currentReadingID))
                                {
                                    if (_attrDataStatus[_currentReadingID].Contains(affectdAttribute.AttributeID.Value))
                                    {
                                        _attrDataStatus[_currentReadingID].Remove(affectdAttribute.AttributeID.Value);
                                    }
                                }
                            }
                            ValidationsHelper.ValidationClear(txtB);
                        }
                        else
                        {
                            // Inch-type units, such as "FT/INCHES" or "IN", get inch formatting
                            // only when the attribute's entity name contains "TANK".
                            if (affectdAttribute.UnitOfMeasure != null && (((affectdAttribute.UnitOfMeasure.ToUpper().Equals("FT/INCHES")
                            || affectdAttribute.UnitOfMeasure.ToUpper().Equals("INCH")
                            || affectdAttribute.UnitOfMeasure.ToUpper().Equals("IN")
                            || affectdAttribute.UnitOfMeasure.ToUpper().Equals("INCHES"))
                               && affectdAttribute.AttributeEntityName.ToUpper().Contains("TANK"))))
                            {
                                val = DisplayValueHelper.GetDisplayValue(val, "inch");
                            }
                            else if ((affectdAttribute.UnitOfMeasure != null && (affectdAttribute.UnitOfMeasure.ToUpper().Equals("SECS")
 || affectdAttribute.UnitOfMeasure.ToUpper().Equals("SEC")
 || affectdAttribute.UnitOfMeasure.ToUpper().Equals("SECONDS")))
                                || affectdAttribute.AttributeTypeName.Equals("Time", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Second-based units, or any attribute of type Time, get seconds
                                // formatting.
                                val = DisplayValueHelper.GetDisplayValue(val, "seconds");
                            }
                            // On this path the grid row receives the formatted display value,
                            // whereas the TextBox path stores the raw computed value.
                            if (view != null && tAttr != null)
                                view[tAttr.AttributeDisplayName] = val;
                            // The toggle is chosen by the attribute name of its AttributeGroup
                            // data context, compared without regard to case.
                            ToggleButton toggleBtn = VisualTreeHelpers.FindVisualChildren<ToggleButton>(readingEle).FirstOrDefault(a => (a.DataContext as AttributeGroup).attrInfo.AttributeName.Equals(updAttr, StringComparison.CurrentCultureIgnoreCase));
                            if (toggleBtn != null)
                            {
                                if (affectdAttribute.AttributeTypeName.Equals("Boolean", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrWhiteSpace(val))
                                {
                                    // Boolean values arrive as integers, so "1" checks the toggle
                                    // and "0" unchecks it. A non-integer string throws and is
                                    // swallowed by the outer catch.
                                    toggleBtn.IsChecked = Convert.ToBoolean(int.Parse(val));
                                }
                                else if (affectdAttribute.AttributeDataType.ToLower().Contains("date"))
                                {
                                    
                                    // Date attributes are shown in a DateTimePicker found by Tag,
                                    // and the toggle's content is left unchanged.
                                    DateTimePicker dateBox = VisualTreeHelpers.FindChildByTag<DateTimePicker>(readingEle, updAttr);

                                    if (dateBox != null)
                                        dateBox.Value = Convert.ToDateTime(val);
                                }
                                else
                                {
                                    toggleBtn.Content = val;
                                }
                                // The toggle is coloured orange and validated even when the value
                                // went into a date picker.
                                toggleBtn.Foreground = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF8000");
                                if (IsValueInvalid(affectdAttribute, toggleBtn, val, vm.obtaroData.AllAttrs.Where(x => x.EntityViewID == affectdAttribute.EntityViewID && x.IsSelected == 1).ToList()))
                                {

                                    if (_attrDataStatus.ContainsKey(_currentReadingID))
                                    {
                                        if (!_attrDataStatus[_currentReadingID].Contains(affectdAttribute.AttributeID.Value))
                                        {
                                            _attrDataStatus[_currentReadingID].Add(affectdAttribute.AttributeID.Value);
                                        }
                                    }
                                    ObjReflectionHelper.SetValueFromObject(ItemGrid.DataContext, "ShouldSync", 0);
                                    return;
                                }
                                else
                                {
                                    if (_attrDataStatus.ContainsKey(_currentReadingID))
                                    {
                                        if (_attrDataStatus[_currentReadingID].Contains(affectdAttribute.AttributeID.Value))
                                        {
                                            _attrDataStatus[_currentReadingID].Remove(affectdAttribute.AttributeID.Value);
                                        }
                                    }
                                }
                                ValidationsHelper.ValidationClear(toggleBtn);
                            }
                        }
                        // Chains are followed depth-first. For example, if A feeds B and B feeds
                        // C, updating B here triggers a nested call that recomputes C before the
                        // next dependent of A is handled.
                        if (fbl.CheckIfDependentAttribute(affectdAttribute, FormulaLocations.AllReadingFormulas))
                        {
                            UpdateCalculatedFormulas(fbl, reading, affectdAttribute, readingEle, fullReadings);
                        }

                    }
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Item containers only exist once generation finishes. FillUIItems is deferred to
        /// ContextIdle so it runs after layout, when the controls it looks for can be found.
        /// </summary>
        private void ItemsControl_StatusChanged(object sender, EventArgs e)
        {
            if (AttrsItemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                var reading = TankTkts.SelectedItem;
                if (reading != null)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FillUIItems(reading);
                    }), DispatcherPriority.ContextIdle);
                }
            }
        }

        /// <summary>
        /// Settles the sync flag of the ticket that lost selection, then refreshes edit buttons and
        /// the calculation-type controls for the new one.
        /// </summary>
        private void TankTkts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox TankTktsLB_tmp = (ListBox)sender;
            if (e.RemovedItems.Count > 0)
            {
                // Only the first removed item is handled, which matches single selection.
                var removedItem = e.RemovedItems[0];
                if (removedItem != null)
                {

                    if (_attrDataStatus != null)
                    {
                        // ReadingID must be stored as a long, because an unboxing cast to long
                        // from any other numeric type throws.
                        var readingId = (long)ObjReflectionHelper.GetValueForProperty(removedItem, "ReadingID");
                        // The flag is only set when the item exposes a non-null ShouldSync and the
                        // reading has a tracked set of invalid attributes.
                        if (ObjReflectionHelper.GetValueForProperty(removedItem, "ShouldSync") != null && _attrDataStatus.ContainsKey(readingId))
                        {
                            // An empty set means no invalid calculated values remain, so the
                            // ticket becomes syncable (1); otherwise it stays blocked (0).
                            if (_attrDataStatus[readingId].Count == 0)
                            {
                                ObjReflectionHelper.SetValueFromObject(removedItem, "ShouldSync", 1);
                            }
                            else
                            {
                                ObjReflectionHelper.SetValueFromObject(removedItem, "ShouldSync", 0);
                            }
                        }
                    }

                }
            }
            if (TankTkts.SelectedItem != null)
            {


                // Each generated ticket container may hold a button, shown only for the focused
                // container and only when the reading day is editable; the others are hidden but
                // keep their layout space.
                VirtualizingStackPanel vsp = VisualTreeHelpers.FindChild<VirtualizingStackPanel>(TankTktsLB_tmp);
                if (vsp != null)
                {
                    for (int i = 0; i < vsp.Children.Count; i++)
                    {
                        var button = VisualTreeHelpers.FindChild<Button>(vsp.Children[i]);
                        if (button != null)
                        {
                            button.Visibility = IsEditableReadingDay() && vsp.Children[i].IsFocused ? Visibility.Visible : Visibility.Hidden;
                        }
                    }
                }
            }
            if (TankTktsLB_tmp.SelectedItem != null && TankTktsLB_tmp.SelectedIndex >= 0)
            {
                var customReading = TankTktsLB_tmp.SelectedItem;
                bool hasCalculatedAttr = false;
                // The attribute map is keyed by the pair (EntityID, EntityViewID) of the selected
                // auxiliary reading type.
                var attrsByRdngType = AttachedProperties.GetAttrsForRedingTypes(this);
                ReadingType tktRdngType = AuxRdngTypes.SelectedItem as ReadingType;
                if (tktRdngType != null && attrsByRdngType != null && attrsByRdngType.Keys != null
                    && attrsByRdngType.Keys.Any(x => x.Item1 == tktRdngType.EntityID && x.Item2 == tktRdngType.EntityViewID))
                {
                    // The pair's values must be non-null here, because .Value throws otherwise;
                    // the result is narrowed again to the same entity view.
                    var attrsByEV = attrsByRdngType[new Tuple<long, long>(tktRdngType.EntityID.Value, tktRdngType.EntityViewID.Value)].Where(a => a.EntityViewID.Value.Equals(tktRdngType.EntityViewID.Value));

                    if (attrsByEV != null)
                    {
                        var calcAttrs = attrsByEV.Where(x => x.IsCalculated.HasValue && x.IsCalculated.Value.Equals(1L));
                        // The calculation panel appears only when at least one attribute of this
                        // reading type has IsCalculated = 1.
                        hasCalculatedAttr = calcAttrs != null && calcAttrs.Count() > 0;
                    }
                }
                calcTypeStackPanel.Visibility = hasCalculatedAttr ? Visibility.Visible : Visibility.Collapsed;
                // The toggle is checked when the ticket's CalculationTypeID equals sysCalc's
                // MetaDataID, compared as strings. A missing ID or missing sysCalc leaves it
                // unchecked.
                CalculationTypeToggle.IsChecked = ObjReflectionHelper.GetValueForProperty(customReading, "CalculationTypeID") != null && sysCalc != null && ObjReflectionHelper.GetValueForProperty(customReading, "CalculationTypeID").ToString().Equals(sysCalc.MetaDataID.Value.ToString());
            }
        }
    }
}
