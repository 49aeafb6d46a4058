/*
 * Builds and drives the events part of the AuxReadings control: the data-sheet grid, the switch
 * between chart and grid views, clicks on grid cells, and handing finalized events to the
 * bulk-apply view. FillGridDS sorts the readings and turns them into dictionary rows bound to
 * EventGrid, and EventGrid_DataLoaded styles the columns that result. ViewToggleButton_Click
 * fetches readings again and fills whichever view is shown. The fields allEvents, custRdngs and
 * eventGridData carry readings and rows from one handler to the next.
 * SaveAndApplyOnMultipleObjects_Click saves first, then GetEventsData finalizes the readings that
 * passed validation and ExtractEventData copies them into the view model's CustomEventReading
 * before the bulk view opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Model.ModelExt;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using TordeLio.OBTARO.Model;
using TordeLio.OBTARO.Infrastructure;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using TordeLio.OBTARO.Common;
using TordeLio.OBTARO.BL;
using System.Diagnostics;
using TordeLio.OBTARO.RestAPI;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class AuxReadings : UserControl
    {
        /// <summary>
        /// Constructs and fill the Events (DataSheet view) Rad Grid
        /// </summary>
        /// <param name="allEvents"></param>
        /// <param name="currRdngType"></param>
        /// <param name="custRdngs"></param>
        private void FillGridDS(ReadingInfo allEvents, ReadingType currRdngType, ObservableCollection<CustomReading> custRdngs)
        {
            // Grid columns come only from attributes of the current reading type's entity view
            // that are both selected and flagged for the grid (both flags equal to 1).
            var viewModel = AttachedProperties.GetWSVM(this);
            List<AttributeInfo> attrInfos = viewModel.obtaroData.AllAttrs.Where(x => x.EntityViewID == currRdngType.EntityViewID && x.IsSelected == 1 && x.IsForGrid == 1).ToList();
            // With no such attributes the grid is not built at all, and the branch at the end
            // shows the no-attributes-selected message instead.
            if (attrInfos != null && attrInfos.Count > 0)
            {
                eventGridData = new ObservableCollection<IDictionary<string, object>>();
                // Only the first attribute flagged for sorting is used; any later ones are
                // ignored.
                AttributeInfo sortAttr = attrInfos.Where(x => x.IsForSort.Value.Equals(1)).FirstOrDefault();
                                if (sortAttr != null)
                                {
                                 // Reflection looks for a CustomReading property with the same
                                 // name as the sort attribute. If it exists, readings are sorted
                                 // newest day first, then by that property in descending order
                                 // within the same day. For example, two readings on one date with
                                 // values 5 and 9 list 9 first. If it does not exist, readings are
                                 // sorted by the full date and time.
                                 PropertyInfo prop = typeof(CustomReading).GetProperty(sortAttr.AttributeName);
                                  if (prop != null)
                                 {
                                   custRdngs = custRdngs.OrderByDescending(x => x.ReadingDate.Date).ThenByDescending(y => prop.GetValue(y, null)).ToObservableCollection(); ;
                                 }
                                    else
                                    {
                                        custRdngs = custRdngs.OrderByDescending(x => x.ReadingDate).ToObservableCollection();
                                    }
                                }
                                else
                                {
                                    custRdngs = custRdngs.OrderByDescending(x => x.ReadingDate).ToObservableCollection();
                                }
                                // The helper turns the readings into rows that map column names to
                                // values. The `as` cast yields null if it returns another
                                // collection type, and that case ends in the no-data branch below.
                                eventGridData = AnalyticsViewHelper.GetAnalyticsDataForGrid(custRdngs, attrInfos, "ReadingDate", "ReadingTime", true, allEvents, viewModel.SelectedStopObject,true) as ObservableCollection<IDictionary<string, object>>;                
                // The grid and pager appear only when there is at least one row; otherwise the
                // no-data message replaces them.
                if (eventGridData != null && eventGridData.Count() > 0)
                {
                    this.EventGrid.ItemsSource = eventGridData;
                    this.EventGrid.Visibility = Visibility.Visible;
                    this.radPager.Visibility = Visibility.Visible;
                    ErrorView.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.EventGrid.Visibility = Visibility.Collapsed;
                    this.radPager.Visibility = Visibility.Collapsed;
                    ErrorView.Visibility = Visibility.Visible;
                    ErrorMsg.Content = Properties.Resources.WSDP_NoDataErrMsg;
                }
            }
            else
            {
                this.EventGrid.Visibility = Visibility.Collapsed;
                this.radPager.Visibility = Visibility.Collapsed;
                ErrorView.Visibility = Visibility.Visible;
                ErrorMsg.Content = Properties.Resources.WSDP_NoAttrSelGridErrMsg;
            }
        }

        /// <summary>
        /// Applies the column styles and width to the Events grid and hides the ReadingId and Delete columns
        /// </summary>
        private void EventGrid_DataLoaded(object sender, EventArgs e)
        {
            // Every generated column gets the same cell, filter and header styles from resources
            // and a fixed width of 100.
            foreach (var item in EventGrid.Columns)
            {
                item.CellStyle = this.FindResource("GridViewCellStyle") as Style;
                item.FilteringControlStyle = this.FindResource("FilteringControlStyle") as Style;
                item.HeaderCellStyle = this.FindResource("RepGridViewHeaderCellStyle") as Style;
                item.Width = 100;
                // ReadingId stays in each row because EventGrid_SelectedCellsChanged looks
                // readings up by that key; only its column is hidden.
                if (item.Header.ToString().Equals("ReadingId") || item.Header.ToString().Equals("Delete"))
                {
                    item.IsVisible = false;
                }
            }
            // The second column gets the hyperlink cell style, so the grid needs at least two
            // columns or this indexer throws.
            this.EventGrid.Columns[1].CellStyle = this.FindResource("GridViewHyperlinkCellStyle") as Style;
        }

      
        /// <summary>
        /// The button's caption doubles as the view state: if it reads as the chart label, the
        /// chart is opened and the caption becomes the grid label, and the reverse otherwise.
        /// </summary>
        void ViewToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // This date is stored by EventGrid_SelectedCellsChanged when a date cell is clicked,
            // and it limits flowback fetches below.
            DateTime readDate = AttachedProperties.GetReadingDate(this);
            Button senderBtn = sender as Button;
            ErrorView.Visibility = Visibility.Collapsed;
            

            if (senderBtn.Content.Equals(Properties.Resources.WSDP_ChartViewBtn))
            {
                senderBtn.Content = Properties.Resources.WSDP_GridViewBtn;
                ChartGridView.Visibility = Visibility.Visible;
                GridView.Visibility = Visibility.Collapsed;
                // The chart uses the reading type selected in the AuxRdngTypes list, while the
                // grid branch uses the _rdngType field.
                ReadingType SelectedRdgtype = AuxRdngTypes.SelectedItem as ReadingType; 
                //if rdg type is flowback then fetch only the readings of the reading date
                if (SelectedRdgtype.EntityRealName.Trim().ToLower().Contains("flowback"))
                {
                    // Reading types whose entity name contains "flowback" (any case) are fetched
                    // only for the stored reading date; all other types are fetched with empty
                    // filter arguments.
                    allEvents = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType> { SelectedRdgtype }, "ForDate", readDate.ToShortDateString());
                }
                else
                {
                    allEvents = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType> { SelectedRdgtype }, "", "");
                }

                custRdngs = allEvents.CustomReadings.CustomReadings.OrderByDescending(x => x.ReadingDate).ToObservableCollection();

                FillChartDS(allEvents, SelectedRdgtype, custRdngs);
            }
            else
            {
                senderBtn.Content = Properties.Resources.WSDP_ChartViewBtn;
                ChartGridView.Visibility = Visibility.Collapsed;
                GridView.Visibility = Visibility.Visible;
                allEvents = AnalyticsViewHelper.FetchReadingsFromDB(_sObject, new List<ReadingType> { _rdngType }, "", "");
                custRdngs = allEvents.CustomReadings.CustomReadings.OrderByDescending(x => x.ReadingDate).ToObservableCollection();
                // The grid is rebuilt only when no rows are cached. The save flow sets
                // eventGridData to null, so the next switch to the grid builds it again.
                if (eventGridData == null || eventGridData.Count <= 0)
                    FillGridDS(allEvents, _rdngType, custRdngs);
            }

        }

        private void EventGrid_SelectedCellsChanged(object sender, Telerik.Windows.Controls.GridView.GridViewSelectedCellsChangedEventArgs e)
        {
            // Nothing happens unless the grid has a current cell.
            if (sender != null && (sender as RadGridView).CurrentCell != null)
            {
                var gridView = sender as RadGridView;
                var viewModel = AttachedProperties.GetWSVM(this);
                var maxNoOfDays = (int)viewModel.SelectedRoute.ReadingDisplayCount.Value;
                var newDateVal = viewModel.SelectedRoute.LatestReadingDisplayDate;
                var maxDate = (DateTime)(newDateVal).Value.AddDays(-maxNoOfDays);

                // Each row is the dictionary built by FillGridDS, and its ReadingId entry links it
                // back to the reading in allEvents.
                var selectedEvent = (IDictionary<string, object>)gridView.CurrentCell.DataContext;

                CustomReading customreadings = allEvents.CustomReadings.CustomReadings.Where(x => (x.ReadingID.Value.Equals(selectedEvent["ReadingId"]))).FirstOrDefault();
               
                // A click in the column headed "date" (any case) opens the second tab with details
                // for that reading. Other columns either delete the reading or clear the
                // selection.
                if (gridView.CurrentCell.Column.Header != null && gridView.CurrentCell.Column.Header.ToString().ToLower().Equals("date"))
                {
                    TicketTabControl.SelectedIndex = 1;
                    AttributeInfo attr = AttachedProperties.GetAttributeInfo(this);
                    HeaderTxt.Text = attr.AttributeDisplayName + " " + Properties.Resources.WSDP_ForTxt + " " + viewModel.SelectedStopObject.StopObjectName + " - " + customreadings.ReadingDate.Date.ToShortDateString();
                    // The ticket list is given only the readings whose id matches the clicked row.
                    List<CustomReading> allReadingList = allEvents.CustomReadings.CustomReadings.Where(x => x.ReadingID.Equals(selectedEvent["ReadingId"])).ToList();
                    TankTkts.ItemsSource = allReadingList;
                    CustomReading selectedSubVarData = allEvents.CustomReadings.CustomReadings.Where(x => x.ReadingID.Equals(selectedEvent["ReadingId"])).Select(cr => cr).FirstOrDefault();
                    DateTime prevRdngDate = selectedSubVarData.ReadingDate;
                    // The date is stored for ViewToggleButton_Click. The attached reading object
                    // is then cleared and given only the selected reading, so it holds exactly
                    // that one.
                    AttachedProperties.SetReadingDate(this, prevRdngDate);
                    AttachedProperties.GetReadingObj(this).ClearReadings();
                    AttachedProperties.GetReadingObj(this).CustomReadings.CustomReadings.Add(selectedSubVarData);
                    // Selects the clicked reading by finding its position in the ticket list.
                    TankTkts.SelectedIndex = TankTkts.ItemsSource.Cast<CustomReading>().IndexOf(x => x.ReadingID.Value.Equals(selectedEvent["ReadingId"]));
                }
                else if (gridView.CurrentColumn.UniqueName != null && gridView.CurrentColumn.UniqueName.ToLower().Equals("delete"))
                {
                    // The delete column deletes the reading found for the row, passing true as the
                    // second argument.
                    DeleteTicket(customreadings, true);
                }
                else
                {
                    // Clicking any other column leaves nothing selected.
                    gridView.SelectedItem = null;
                }
            }
        }


        private void SaveAndApplyOnMultipleObjects_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                StopObject _sObject = AttachedProperties.GetStopObject(this);
                ReadingInfo rIObj = AttachedProperties.GetReadingObj(this);
                ReadingType rType = AttachedProperties.GetReadingType(this);
                var AT_4_RT = AttachedProperties.GetAttrsForRedingTypes(this);
                DateTime readDate = AttachedProperties.GetReadingDate(this).Date;
                long RouteID = AttachedProperties.GetRouteID(this).RouteID.Value;
                Popup parentPopup = VisualTreeHelpers.FindAncestor_Popup<Popup>(this);

                var viewModel = AttachedProperties.GetWSVM(this);
                // The events are stored as Save stores them (the row's count follows), so closing
                // the bulk view without applying keeps them.
                SaveEvents();
                // GetEventsData finalizes the valid readings and copies them into
                // CustomEventReading; the reading type from the list is then attached to them for
                // the bulk view.
                GetEventsData(viewModel);
                viewModel.CustomEventReading.ReadingType = AuxRdngTypes.SelectedItem as ReadingType;

                // If any attribute is invalid, the bulk view is not opened and the ticket list is
                // refreshed so its items are redrawn.
                if (!IsContainsInvalidAttributes())
                {

                    // Clearing the cached rows makes the next switch to the grid rebuild them from
                    // fresh data.
                    this.eventGridData = null;

                    // The popup is closed, and the current events cleared, only when the clicked
                    // button's name contains SaveAndApplyOnMultipleObjects and the control sits
                    // inside a popup.
                    if ((sender as Button).Name.Contains("SaveAndApplyOnMultipleObjects") && parentPopup != null)
                    {
                        clearCurrentEvents();
                        AttachedProperties.GetWSVM(this).IsTicketPopupOpen = false;
                        parentPopup.IsOpen = false;
                    }
                    viewModel.OpenBulkAddEventView();

                }
                else
                    TankTkts.Items.Refresh();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. If one occurs before the bulk view opens,
                // that view does not open.
                Logger.Log("Exception applying data to multiple objects", EventLogEntryType.Error, ex);
            }
        }

        void GetEventsData(WorkspaceViewViewModel viewModel)
        {
            try
            {
                StopObject _sObject = AttachedProperties.GetStopObject(this);
                long RouteID = AttachedProperties.GetRouteID(this).RouteID.Value;
                List<CustomReading> allEventsInScreen = GetAllEventsInScreen();

                // TktsCount ends as the number of events on screen minus the number of status
                // entries that still list problems. For example, 5 events with 2 such entries
                // gives 3.
                TktsCount = allEventsInScreen.Count;
                var _TempattrDataStatus = _attrDataStatus.Where(z => z.Value.Count > 0).ToList();
                int readingsNotUpdated = _TempattrDataStatus.Count();

                TktsCount = allEventsInScreen.Count - readingsNotUpdated;
                // Keeps the readings that have no status entry or an empty problem list; readings
                // with outstanding problems are left unfinalized.
                allEventsInScreen = allEventsInScreen.Where(x => !_attrDataStatus.ContainsKey(x.ReadingID.Value)
                                                      || (_attrDataStatus.ContainsKey(x.ReadingID.Value) && !(_attrDataStatus[x.ReadingID.Value].Count() > 0))).ToList();
                // Every kept reading is marked finalized by the logged-in user.
                allEventsInScreen.ForEach(readings =>
                {
                    readings.IsFinalized = 1;
                    readings.FinalizedBy = viewModel.LoggedInUserID;
                });

                // Only when at least one reading is kept is the stop object marked completed, the
                // data extracted and the inventory row updated.
                if (allEventsInScreen.Count > 0)
                {
                    _sObject.IsCompleted = 1;
                    ExtractEventData(allEventsInScreen, viewModel);
                    // Finds the row's grid by going from the enclosing popup's parent to the
                    // toggle button named AuxReadings, then up to its ancestor Grid named
                    // ItemGrid.
                    var inventoryGrid = VisualTreeHelpers.FindAncestor<Grid>(VisualTreeHelpers.FindChild<ToggleButton>(VisualTreeHelpers.FindAncestor_Popup<Popup>(this).Parent, "AuxReadings"), "ItemGrid");
                    SetValuesToInventory(inventoryGrid, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller carries on with the bulk flow.
                Logger.Log("Error extracting events data while moving away from the events screen", EventLogEntryType.Error, ex);
            }
        }


        void ExtractEventData(List<CustomReading> readingsList, WorkspaceViewViewModel viewModel)
        {
            ReadingInfo currEventReadingInfo = AttachedProperties.GetReadingObj(this);
            // Readings are handled per entity; each pass sets the view model's
            // CustomEventReading lists to the readings of every entity handled so far, so after
            // the loop they hold all entities' readings.
            var savedViewIDs = new List<long>();
            // Loops once for each distinct entity id among the readings, in the order the ids
            // first appear.
            foreach (long eachViewToSave in readingsList.Select(x => x.ReadingEntityID).Distinct())
            {
                savedViewIDs.Add(eachViewToSave);
                // Sets IsCompleted to null on this entity's readings before they are copied.
                readingsList.Where(x => x.ReadingEntityID == eachViewToSave).ToList().ForEach(x => x.IsCompleted = null);

                // Example: readings 1 and 2 of entity 10 and reading 3 of entity 20 give ids [1,2]
                // on the first pass and [1,2,3] on the second.
                var allRdngIDs = readingsList.Where(x => savedViewIDs.Any(v => x.ReadingEntityID == v)).Select(x => x.ReadingID.Value).ToList();

                viewModel.CustomEventReading.CustomReadings = readingsList.Where(x => savedViewIDs.Any(v => x.ReadingEntityID == v)).ToList();
                // The typed value lists are filtered to the reading ids of the entities handled so
                // far, so values of other readings are left out.
                viewModel.CustomEventReading.StringReadings = currEventReadingInfo.CustomReadings.StringReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList();
                viewModel.CustomEventReading.IntegerReadings = currEventReadingInfo.CustomReadings.IntegerReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList();
                viewModel.CustomEventReading.DateReadings = currEventReadingInfo.CustomReadings.DateReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList();
                viewModel.CustomEventReading.TextReadings = currEventReadingInfo.CustomReadings.TextReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList();
                viewModel.CustomEventReading.DecimalReadings = currEventReadingInfo.CustomReadings.DecimalReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList();
                // The values for each type come from the attached reading object, not from
                // readingsList, so they must already hold entries for these reading ids.
                viewModel.CustomEventReading.BitReadings = currEventReadingInfo.CustomReadings.BitReadings.Where(a => allRdngIDs.Contains(a.ReadingID.Value)).ToList();
            }
           
        }
    }
}
