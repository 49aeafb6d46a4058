/*
 * Builds the analytics grid and chart for tank run tickets, and reacts to tab, attribute-combo,
 * ticket-type and reading-type changes. Selecting the analytics tab loads the tickets for the
 * current object and reading type into tankTktRdngs, then fills the grid when isGridValid is set.
 * Both fill methods keep only oil or only water tickets according to TktTypeSelCombo, narrow
 * attrToShow to the selected reading type's entity view, and pass the result to
 * AnalyticsViewHelper. When nothing comes back, the view is hidden and ErrorView shows a resource
 * message. Changing the ticket type rebuilds attrToShow before refilling, and both fill methods do
 * nothing while attrToShow is null or empty.
 */
namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    #region Using Directives

    using TordeLio.OBTARO.Common.Utils;
    using TordeLio.OBTARO.DataEntities;
    using TordeLio.OBTAROModule.Workspace.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    using ReadingInfo = TordeLio.OBTARO.Model.ModelExt.ReadingInfo;

    #endregion Using Directives

    /// <summary>
    /// Interaction logic for TankRunTicket.xaml.
    /// </summary>
    public partial class TankRunTicket : UserControl
    {
        /// <summary>
        /// Fills the grid from tankTktRdngs. If attrToShow is null or empty it returns without
        /// changing any visibility, so whatever grid or error state was showing stays.
        /// </summary>
        private void FillGridDS()
        {
            WorkspaceViewViewModel vm = AttachedProperties.GetWSVM(this);

            if (attrToShow != null && attrToShow.Count > 0)
            {
                // Keeps only grid-flagged attributes that belong to the current reading type's
                // entity view, so attributes of other reading types never become columns.
                List<AttributeInfo> attrs = attrToShow.Where(x => x.EntityViewID == _rdngType.EntityViewID && x.IsForGrid == 1).ToList();

                if (attrs.Count() > 0)
                {
                    tankTicketGridData = new ObservableCollection<IDictionary<string, object>>();

                    var tempCollection = new ObservableCollection<TordeLio.OBTARO.DataEntities.TankRunTicket>();

                    // Index 0 selects oil tickets. Any other index, including -1 for no selection,
                    // takes the water branch.
                    if (TktTypeSelCombo.SelectedIndex == 0)
                    {
                        tempCollection = tankTktRdngs.Where(x => x.IsOilTicket.Value.Equals(1)).ToObservableCollection();
                    }
                    else
                    {
                        tempCollection = tankTktRdngs.Where(x => x.IsWaterTicket.Value.Equals(1)).ToObservableCollection();
                    }

                    // The first attribute flagged IsForSort supplies the secondary sort key. Any
                    // later sort-flagged attributes are ignored.
                    var sortAttr = attrs.Where(x => x.IsForSort.Value.Equals(1)).FirstOrDefault();

                    if (sortAttr != null)
                    {
                        // Finds the entity property by the attribute's name through reflection.
                        // The result is null when no public property has that exact name, and the
                        // code then falls back to date-only ordering.
                        var sortProp = typeof(TordeLio.OBTARO.DataEntities.TankRunTicket).GetProperty(sortAttr.AttributeName);

                        if (sortProp != null)
                        {
                            // Orders by calendar day, newest first, and within a day by the sort
                            // property, descending. For example, two tickets dated the same day at
                            // 08:00 and 17:00 are ordered by the sort value, not by their times.
                            tempCollection = tempCollection.OrderByDescending(x => x.TicketDate.Value.Date).ThenByDescending(y => sortProp.GetValue(y, null)).ToObservableCollection();
                        }
                        else
                        {
                            // This fallback sorts on the full TicketDate, time included, unlike
                            // the day-only key used above.
                            tempCollection = tempCollection.OrderByDescending(x => x.TicketDate).ToObservableCollection();
                        }
                    }
                    else
                    {
                        tempCollection = tempCollection.OrderByDescending(x => x.TicketDate).ToObservableCollection();
                    }

                    // The helper turns the sorted tickets into rows of name-to-value dictionaries
                    // for the chosen attributes, with TicketDate passed as the date field and the
                    // view model's selected stop object also supplied.
                    tankTicketGridData = AnalyticsViewHelper.GetAnalyticsDataForGrid<TordeLio.OBTARO.DataEntities.TankRunTicket>(
                        tempCollection, attrs, "TicketDate", "", false, null, vm.SelectedStopObject, false);

                    if (tankTicketGridData != null && tankTicketGridData.Count() > 0)
                    {
                        // The grid and pager are always shown or hidden together. ErrorView is set
                        // to Hidden rather than Collapsed, so it keeps its layout space.
                        this.AnalyticsViewGrid.ItemsSource = tankTicketGridData;
                        GridView.Visibility = Visibility.Visible;
                        radPager.Visibility = Visibility.Visible;
                        ErrorView.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        GridView.Visibility = Visibility.Hidden;
                        radPager.Visibility = Visibility.Hidden;
                        ErrorView.Visibility = Visibility.Visible;
                        ErrorMsg.Content = TordeLio.OBTAROModule.Workspace.Properties.Resources.WSDP_NoDataErrMsg;
                    }
                }
                else
                {
                    GridView.Visibility = Visibility.Hidden;
                    radPager.Visibility = Visibility.Hidden;
                    ErrorView.Visibility = Visibility.Visible;
                    // A separate message distinguishes "no grid attributes chosen" from "no data".
                    ErrorMsg.Content = TordeLio.OBTAROModule.Workspace.Properties.Resources.WSDP_NoAttrSelGridErrMsg;
                }
            }
        }

        /// <summary>
        /// Mirrors FillGridDS for the chart, but reads the selected stop object from the wsvvm
        /// field instead of the attached view model, and applies no sorting of its own.
        /// </summary>
        private void FillChartDS()
        {
            if (attrToShow != null && attrToShow.Count > 0)
            {
                List<AttributeInfo> attrs = attrToShow.Where(x => x.EntityViewID == _rdngType.EntityViewID && x.IsForChart == 1).ToList();

                if (attrs.Count() > 0)
                {
                    tankTicketChartData = new ObservableCollection<IDictionary<string, object>>();

                    // Binds an empty collection first, so old points are not displayed while the
                    // series setup below is torn down.
                    AnalyticsChartView.ItemsSource = tankTicketChartData;

                    // Mappings, extra Y axes and data series are all cleared so that repeated
                    // calls do not stack series from an earlier attribute or ticket-type
                    // selection.
                    AnalyticsChartView.SeriesMappings.Clear();
                    AnalyticsChartView.SeriesMappings.RemoveAll(x => x != null);
                    AnalyticsChartView.DefaultView.ChartArea.AdditionalYAxes.Clear();
                    AnalyticsChartView.DefaultView.ChartArea.DataSeries.Clear();

                    AnalyticsChartView.DefaultView.ChartLegend.Refresh();
                    AnalyticsChartView.DefaultView.ChartTitle.Refresh();

                    var tempCollection = new ObservableCollection<TordeLio.OBTARO.DataEntities.TankRunTicket>();

                    if (TktTypeSelCombo.SelectedIndex == 0)
                    {
                        tempCollection = tankTktRdngs.Where(x => x.IsOilTicket.Value.Equals(1)).ToObservableCollection();
                    }
                    else
                    {
                        tempCollection = tankTktRdngs.Where(x => x.IsWaterTicket.Value.Equals(1)).ToObservableCollection();
                    }

                    // Both styles come from resources reachable from this control. The as casts
                    // yield null if a key resolves to something other than a Style.
                    var itemStyle = this.FindResource("SeriesItemLabelStyle") as Style;
                    var itemLabelStyle = this.FindResource("ItemLabelStyle") as Style;

                    // The helper returns the chart to use, which replaces AnalyticsChartView. The
                    // reading type's multiple-reading flag and the TicketTime field name are
                    // passed along with TicketDate.
                    AnalyticsChartView = AnalyticsViewHelper.GetAnalyticsDataForChart<TordeLio.OBTARO.DataEntities.TankRunTicket>(AnalyticsChartView,
                        tempCollection, attrs, "TicketDate", _rdngType.AllowMultipleReadingDisplay.Value, "TicketTime", false, null,
                        wsvvm.SelectedStopObject, itemStyle, itemLabelStyle);
                    // The data count is read back from whatever ItemsSource the helper left on the
                    // chart, since the empty collection bound earlier may have been replaced.
                    tankTicketChartData = (ObservableCollection<IDictionary<string, object>>)AnalyticsChartView.ItemsSource;

                    if (tankTicketChartData != null && tankTicketChartData.Count() > 0)
                    {
                        ChartView.Visibility = Visibility.Visible;
                        ErrorView.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ChartView.Visibility = Visibility.Hidden;
                        ErrorView.Visibility = Visibility.Visible;
                        ErrorMsg.Content = TordeLio.OBTAROModule.Workspace.Properties.Resources.WSDP_NoDataErrMsg;
                    }
                }
                else
                {
                    ChartView.Visibility = Visibility.Hidden;
                    ErrorView.Visibility = Visibility.Visible;
                    // Chart-specific message for when no attribute of this entity view is flagged
                    // for charts.
                    ErrorMsg.Content = TordeLio.OBTAROModule.Workspace.Properties.Resources.WSDP_NoAttrSelChartErrMsg;
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Reloads tickets when the selected tab's header text matches the analytics header,
        /// compared case-insensitively. The header is assumed to be a TextBlock.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any exception, including a null from the header casts, is swallowed, and the steps
            // after it are skipped, including the ticket-type default below.
            try
            {
                if ((((sender as TabControl).SelectedItem as TabItem).Header as TextBlock).Text.ToLower() == TordeLio.OBTAROModule.Workspace.Properties.Resources.WSDP_AnalyticsViewHdr.ToLower())
                {
                    // Fetches readings for _sObject limited to the current reading type only.
                    var Readingsdb = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType>() { _rdngType }, "ForDate", "");
                    if (Readingsdb != null)
                    {
                        // When the fetch returns null, tankTktRdngs keeps its earlier contents,
                        // and the grid below is rebuilt from them.
                        tankTktRdngs = Readingsdb.TankLists.TankRunTickets.OrderByDescending(x => x.TicketDate)
                            .ToObservableCollection();
                    }
                    // Only the grid is filled here. The chart is filled through the ticket-type
                    // handler.
                    if (isGridValid)
                    {
                        FillGridDS();
                    }
                }

                // Defaults to oil tickets when nothing is selected. Setting the index raises the
                // combo's SelectionChanged, which rebuilds attrToShow and refills the current
                // view.
                if (TktTypeSelCombo.SelectedIndex < 0)
                {
                    TktTypeSelCombo.SelectedIndex = 0;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles a combo that edits one attribute, identified through the combo's DataContext.
        /// </summary>
        private void cmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmb = sender as RadComboBox;
            object sel = null;
            // Marking the routed event handled stops it from bubbling to ancestor SelectionChanged
            // handlers, such as the tab control's.
            e.Handled = true;

            var attr = cmb.DataContext as AttributeInfo;

            if (attr != null)
            {
                // Type checks run before name checks, so a picklist or lookup attribute is read by
                // MetaDataID or LookupID whatever its name. Transporter and purchaser attributes
                // use their own ID properties.
                if (attr.AttributeTypeName.ToString().ToLower().Equals("picklist"))
                {
                    sel = ObjReflectionHelper.GetValueForProperty(cmb.SelectedItem, "MetaDataID");
                }
                else if (attr.AttributeTypeName.ToString().ToLower().Equals("lookup"))
                {
                    sel = ObjReflectionHelper.GetValueForProperty(cmb.SelectedItem, "LookupID");
                }
                else if (attr.AttributeName.ToString().ToLower().Equals("transporterid"))
                {
                    sel = ObjReflectionHelper.GetValueForProperty(cmb.SelectedItem, "TransporterID");
                }
                else if (attr.AttributeName.ToString().ToLower().Equals("purchaserid"))
                {
                    sel = ObjReflectionHelper.GetValueForProperty(cmb.SelectedItem, "PurchaserID");
                }
                else
                {
                    // Any other attribute uses the combo's SelectedValue as is.
                    sel = cmb.SelectedValue;
                }

                // Colour codes and formulae are applied only when TankTkts has items. The false
                // flag is passed through unchanged.
                if (TankTkts.Items.Count > 0)
                {
                    DoColorCodesAndFormulae(cmb, sel, false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the attribute list for the chosen ticket type and refills the active view.
        /// Nothing happens beyond hiding ErrorView when no view model is attached.
        /// </summary>
        private void TktTypeSelCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var vm = AttachedProperties.GetWSVM(this);

            ErrorView.Visibility = Visibility.Hidden;

            if (vm != null)
            {
                Boolean isOilSelected = false;
                Boolean isWaterSelected = false;

                if (TktTypeSelCombo.SelectedIndex == 0)
                {
                    isOilSelected = true;
                }
                else
                {
                    isWaterSelected = true;
                }

                // With run-ticket attributes enabled, the user's selected attributes from
                // allAttrsList are used for both ticket types. Otherwise the attribute set is
                // requested for oil or water specifically.
                if (wsvvm.EnableRunTicketsAsButtonAttr)
                {
                    attrToShow = allAttrsList.Where(x => x.IsSelected.Value.Equals(1)).ToList();
                }
                else
                {
                    attrToShow = (List<AttributeInfo>)TicketObjectToAttributes.GetAttributesForTicket(_rdngType, vm.ReadingTypeToAttrs, _rdngType, vm, isOilSelected, isWaterSelected, false);
                }

                // The toggle's caption decides which view is rebuilt: exactly "CHART VIEW" fills
                // the grid, and any other content fills the chart. The comparison is
                // case-sensitive.
                if (ViewToggleButton.Content.Equals("CHART VIEW"))
                {
                    FillGridDS();
                }
                else
                {
                    FillChartDS();
                }
            }
        }

        /// <summary>
        /// A null selection, or an item that is not a ReadingType, is ignored, so _rdngType and the
        /// bound sources stay as they were.
        /// </summary>
        private void TicketRdngTypesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TicketRdngTypesCombo.SelectedItem != null)
            {
                // _rdngType drives the entity-view filter in both fill methods and the database
                // fetch on the analytics tab.
                _rdngType = TicketRdngTypesCombo.SelectedItem as ReadingType;

                SetItemsSource();
            }
        }

        #endregion Event Handlers
    }
}
