/*
 * These are the event handlers of a reading-entry control. Editor focus loss, toggle switches and
 * combo selections each turn the sender's content into a plain value and pass it with the sender
 * to DoColorCodesAndFormulae. Choosing a reading type rebuilds the item source and uses the
 * attributes flagged for grid or chart to decide whether the first tab and the view toggle show.
 * When ItemGrid gets a new DataContext or loads, FillUIItems is queued at ContextIdle priority, so
 * it runs after layout. The calculation toggle stamps a calculation type on the selected reading,
 * and selecting the analytics tab reloads readings for the grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using Telerik.Windows.Controls;

using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Model.ModelExt;
using TordeLio.OBTARO.BL.Impls;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
	/// <summary>
	/// Interaction logic for AuxReadings.xaml
	/// </summary>
	public partial class AuxReadings : UserControl
	{
        #region Event Handlers
        private void inpControl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Marking the routed focus-loss event handled stops ancestor handlers from processing
            // it again.
            e.Handled = true;
            if (sender is DateTimePicker)
            {
                // A cleared date (null Value) makes no call, so removing a date leaves the
                // existing colours and formula results in place.
                if (((sender as DateTimePicker).Value) != null)
                    DoColorCodesAndFormulae(sender, ((sender as DateTimePicker).Value));
            }
            else if (sender is TextBox)
            {
                if ((sender as TextBox).Text != null)
                    DoColorCodesAndFormulae(sender, (sender as TextBox).Text);
            }
            else if (sender is RadComboBox)
            {
                // Unlike the other branches, there is no null check here, so a cleared combo still
                // passes null on.
                DoColorCodesAndFormulae(sender, (sender as RadComboBox).SelectedValue);
            }
            else if (sender is ToggleButton)
            {
                ToggleButton tb = sender as ToggleButton;
                object cont = (sender as ToggleButton).Content;
                object val = null;

                // The name comparison is exact and case-sensitive. Only these two named buttons
                // have their display text converted by DisplayValueHelper with a unit name
                // ("seconds" or "inch").
                if (cont != null && tb.Name.Equals("TimeValButton"))
                {
                    val = DisplayValueHelper.ParseDisplayString(cont.ToString(), "seconds");
                }
                else if (cont != null && tb.Name.Equals("DTGaugeButton"))
                {
                    val = DisplayValueHelper.ParseDisplayString(cont.ToString(), "inch");
                }
                else
                {
                    // Any other toggle button passes its Content unchanged.
                    val = cont;
                }
                // Null content, or a null parse result, skips the call entirely.
                if (val != null)
                    DoColorCodesAndFormulae(sender, val);
            }
        }

        private void ToggleSwitchChange(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (sender is ToggleButton)
            {
                var val = (sender as ToggleButton).IsChecked;
                // An indeterminate (null) state triggers no recalculation. The state is stored as 1 or 0.
                if (val != null)
                    DoColorCodesAndFormulae(sender, val.Value ? 1 : 0);
            }
        }

        // If the parent grd, ie. ItemGrid, re-creates the UI by re-creating the DataContext again, coomplete UI items again based on those formulaes...
        private void ItemGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null DataContext, as when the selection is cleared, leaves the editors untouched.
            if ((sender as Grid).DataContext != null)
            {
                var item = (sender as Grid).DataContext;
                // The editors are built again (the converter reads only its parameter), so none keeps the previous event's value.
                AttrsItemsControl.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
                // A reading just added is selected before the list has made its row: the fill waits for the layout.
                Dispatcher.BeginInvoke(new Action(() => FillUIItems(item)), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Marking scroll changes handled keeps them from bubbling to handlers on enclosing
            // elements.
            e.Handled = true;
        }

        private void cmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmb = sender as RadComboBox;
            object selVal = null;

            e.Handled = true;
            // A combo whose DataContext is not an AttributeGroup is ignored.
            var parent = (cmb as FrameworkElement).DataContext as AttributeGroup;
            if (parent != null)
            {
                // The attribute type is checked before the attribute name, so a picklist attribute
                // named transporterid still yields MetaDataID. All comparisons are lower-cased and
                // therefore case-insensitive. Each branch reads a named id property from the
                // selected item by reflection instead of using SelectedValue.
                if (parent.attrInfo.AttributeTypeName.ToString().ToLower().Equals("picklist"))
                {
                    selVal = ObjReflectionHelper.GetValueForProperty((cmb as Selector).SelectedItem, "MetaDataID");
                }
                else if (parent.attrInfo.AttributeTypeName.ToString().ToLower().Equals("lookup"))
                {
                    selVal = ObjReflectionHelper.GetValueForProperty((cmb as Selector).SelectedItem, "LookupID");
                }
                else if (parent.attrInfo.AttributeName.ToString().ToLower().Equals("transporterid"))
                {
                    selVal = ObjReflectionHelper.GetValueForProperty((cmb as Selector).SelectedItem, "TransporterID");
                }
                else if (parent.attrInfo.AttributeName.ToString().ToLower().Equals("purchaserid"))
                {
                    selVal = ObjReflectionHelper.GetValueForProperty((cmb as Selector).SelectedItem, "PurchaserID");
                }
                else
                {
                    selVal = (cmb as Selector).SelectedValue;
                }

                // With no readings listed in TankTkts, a selection change triggers no
                // recalculation.
                if (TankTkts.Items.Count > 0)
                {
                    DoColorCodesAndFormulae(cmb, selVal);
                }
            }
        }

        private void AuxRdngTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The item source is rebuilt before the null check, so it is refreshed even when the
            // selection is cleared.
            SetItemsSource();
            if (AuxRdngTypes.SelectedItem != null)
            {
                var viewModel = AttachedProperties.GetWSVM(this);
                var currRdngType = AuxRdngTypes.SelectedItem as ReadingType;
                // We have AllAttrs loaded already...
                var currAttrs = viewModel.obtaroData.AllAttrs.Where(x => (x.EntityViewID == currRdngType.EntityViewID) && (x.IsSelected == 1));

                //One of the toggles for the attributes of the reading type must be toggled on...
                isGridValid = (currAttrs.Where(x => x.IsForGrid == 1)).Count() > 0;
                // isGridValid is read later by TabControl_SelectionChanged to decide whether
                // FillGridDS runs.
                isChartValid = (currAttrs.Where(x => x.IsForChart == 1)).Count() > 0;

                // Example: a type with grid attributes but none for the chart keeps the first tab
                // visible but hides ViewToggleButton.
                if (!isGridValid && !isChartValid)
                {
                    (TicketTabControl.Items[0] as TabItem).Visibility = Visibility.Collapsed;
                }
                else
                {
                    (TicketTabControl.Items[0] as TabItem).Visibility = Visibility.Visible;
                }

                if (!isChartValid)
                {
                    ViewToggleButton.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ViewToggleButton.Visibility = Visibility.Visible;
                }

                // The event count is recomputed for each newly selected reading type.
                TktsCount = GetAllEventsInScreen().Count;
            }
            else
            {
                (TicketTabControl.Items[0] as TabItem).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// On load, this reselects the reading named by the view model's eItem. It does so only
        /// when the selected reading type's EntityViewID equals eItem.ReadingViewID and TankTkts
        /// has items.
        /// </summary>
        private void ItemGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = AttachedProperties.GetWSVM(this);
            if (viewModel != null && viewModel.eItem != null && viewModel.eItem != null)
            {
                if (viewModel.eItem.ReadingID.HasValue)
                {
                    if (viewModel.eItem.ReadingViewID.HasValue)
                    {
                        if (AuxRdngTypes.SelectedIndex >= 0 && TankTkts.Items.Count > 0)
                        {
                            var currRdngType = (AuxRdngTypes.SelectedItem as ReadingType);
                            if (currRdngType != null && (currRdngType.EntityViewID.Value.Equals(viewModel.eItem.ReadingViewID.Value)))
                            {
                                // Every item is cast to CustomReading, and the first whose
                                // ReadingID equals eItem's is chosen. No match leaves the
                                // selection as it was.
                                var custRdng = (TankTkts.Items.Cast<CustomReading>().FirstOrDefault(x => x.ReadingID.Value.Equals(viewModel.eItem.ReadingID.Value)));
                                if (custRdng != null)
                                {
                                    TankTkts.SelectedItem = custRdng;
                                    // The fill is queued at ContextIdle so the selection change
                                    // and layout complete before the editors are populated.
                                    this.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        FillUIItems(custRdng);

                                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void CalculationTypeToggle_Click(object sender, RoutedEventArgs e)
        {
            // Checked means system calculation and unchecked means manual calculation. In either
            // case the id is written only when a reading is selected and the matching metadata
            // object is set.
            if ((sender as ToggleButton).IsChecked.Value == true)
            {
                if (TankTkts != null && TankTkts.SelectedIndex >= 0 && sysCalc != null)
                {
                    // CalculationTypeID is written on the selected reading by reflection, so any
                    // item type exposing that property works.
                    ObjReflectionHelper.SetValueFromObject(TankTkts.SelectedItem, "CalculationTypeID", sysCalc.MetaDataID);
                    var rdng = AttachedProperties.GetReadingObj(this);
                    IEnumerable<AttributeInfo> attrs = null;
                    // We have AllAttrs loaded already...
                    var tmpDic = AttachedProperties.GetAttrsForRedingTypes(this);
                    var currRdngType = (AuxRdngTypes.SelectedItem as ReadingType);
                    // The attribute dictionary is keyed by the (EntityID, EntityViewID) pair of
                    // the reading type. The lookup runs only when that pair is present, otherwise
                    // attrs stays null and nothing is recalculated.
                    if (tmpDic.Keys != null && currRdngType != null && (tmpDic.Keys.Any(x => x.Item1 == currRdngType.EntityID && x.Item2 == currRdngType.EntityViewID)))
                    {
                        attrs = tmpDic[new Tuple<long, long>(currRdngType.EntityID.Value, currRdngType.EntityViewID.Value)].Where(a => a.EntityViewID.Value.Equals(currRdngType.EntityViewID.Value));
                    }
                    if (attrs != null)
                    {
                        var fEISBL = new FormulaEngineIntegrationObjectBL();
                        foreach (var attrInfo in attrs)
                        {
                            // Only attributes the formula engine reports as dependent are
                            // recomputed, using ItemGrid's current DataContext and the control's
                            // reading object.
                            if (fEISBL.CheckIfDependentAttribute(attrInfo))
                            {
                                UpdateCalculatedFormulas(fEISBL, ItemGrid.DataContext, attrInfo, AttrsItemsControl, rdng);
                            }
                        }
                    }
                }
            }
            else
            {
                if (TankTkts != null && TankTkts.SelectedIndex >= 0 && manCalc != null)
                {
                    // Switching to manual only records the type and leaves the current values as
                    // they are.
                    ObjReflectionHelper.SetValueFromObject(TankTkts.SelectedItem, "CalculationTypeID", manCalc.MetaDataID);
                }
            }
        }

        /// <summary>
        /// Loads the readings for the analytics view when its tab gets selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An exception while fetching or filling ends the handler silently.
            try
            {
                // The tab is recognised by comparing its TextBlock header text,
                // case-insensitively, with the analytics header resource.
                if (((sender as TabControl).SelectedItem as TabItem).Header is TextBlock)
                {
                    if (((((sender as TabControl).SelectedItem as TabItem).Header as TextBlock).Text.ToLower()) == (Properties.Resources.WSDP_AnalyticsViewHdr.ToLower()))
                    {
                        var sDate = AttachedProperties.GetReadingDate(this).Date;
                        // Reading types whose name contains "flowback" are fetched for the
                        // control's reading date only, passed as a short date string. Other types
                        // are fetched with no filter.
                        if (_rdngType.EntityRealName.Trim().ToLower().Contains("flowback"))
                        {
                            allEvents = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType> { _rdngType }, "ForDate", sDate.ToShortDateString());
                        }
                        else
                        {
                            allEvents = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType> { _rdngType }, "", "");
                        }

                        // Readings are ordered newest first by ReadingDate before being handed to
                        // the grid.
                        custRdngs = (allEvents.CustomReadings.CustomReadings.OrderByDescending(x => x.ReadingDate)).ToObservableCollection();

                        if (isGridValid)
                        {
                            FillGridDS(allEvents, _rdngType, custRdngs);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The chart is built from the attributes selected and flagged for chart on the reading
        /// type's view. Its data comes from GetAnalyticsDataForChart, which receives the current
        /// ChartView and returns a chart whose ItemsSource holds the rows.
        /// </summary>
        private void FillChartDS(ReadingInfo allEvents, ReadingType currRdngType, ObservableCollection<CustomReading> custRdngs)
        {
            var selChartAttrs = AttachedProperties.GetWSVM(this).obtaroData.AllAttrs.Where(a => (a.EntityViewID == (currRdngType.EntityViewID))
                && (a.IsSelected == 1) && (a.IsForChart == 1)).ToList();
            if (selChartAttrs != null && selChartAttrs.Count() > 0)
            {
                eventChartData = new ObservableCollection<IDictionary<string, object>>();
                var seriesItemStyle = this.FindResource("SeriesItemLabelStyle") as Style;
                var itemStyle = this.FindResource("ItemLabelStyle") as Style;
                ChartView = AnalyticsViewHelper.GetAnalyticsDataForChart(ChartView, custRdngs, selChartAttrs, "ReadingDate", currRdngType.AllowMultipleReadingDisplay.Value, "ReadingTime", true, allEvents, _sObject, seriesItemStyle, itemStyle);
                eventChartData = (ObservableCollection<IDictionary<string, object>>)ChartView.ItemsSource;
                // When the helper produces no rows, the chart is hidden and the no-data message
                // shows in its place.
                if (eventChartData != null && eventChartData.Count() > 0)
                {
                    ChartView.ItemsSource = eventChartData;
                    ChartView.Visibility = System.Windows.Visibility.Visible;
                    ErrorView.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    ChartView.Visibility = System.Windows.Visibility.Collapsed;
                    ErrorView.Visibility = System.Windows.Visibility.Visible;
                    ErrorMsg.Content = Properties.Resources.WSDP_NoDataErrMsg;
                }
            }
            else
            {
                // A type with no chart attributes gets a different message, telling the two empty
                // cases apart.
                ChartView.Visibility = System.Windows.Visibility.Collapsed;
                ErrorView.Visibility = System.Windows.Visibility.Visible;
                ErrorMsg.Content = Properties.Resources.WSDP_NoAttrSelChartErrMsg;
            }
        }

        #endregion
    }
}
