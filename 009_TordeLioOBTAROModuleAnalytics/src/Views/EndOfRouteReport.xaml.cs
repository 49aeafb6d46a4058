/*
 * Code-behind for a view that shows per-stop rows in EORGrid and route totals in RouteTotalGrid,
 * kept aligned column for column. When EORGrid loads, its columns are styled and their display
 * positions are recorded in the view model's columnIndexList and written out through
 * EORSequenceHelper. Drags in EORGrid are mirrored into RouteTotalGrid and saved again. A slider
 * scrolls both grids horizontally by the same offset. Route and date changes start the view
 * model's shared background worker, and a double-click navigates to the workspace and sends the
 * clicked stop or well as a search.
 */
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.GridView;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace TordeLio.OBTAROModule.Analytics.Views
{
    public partial class EndOfRouteReport : UserControl
    {
        #region Public Constructor

        /// <summary>
        /// Requires the concrete EndOfReportViewModel; any other implementation fails this cast.
        /// The handlers below read it back through RouteTotalGrid.DataContext.
        /// </summary>
        public EndOfRouteReport(ViewModels.IEndOfReportViewModel vm)
        {
            this.InitializeComponent();
            ViewModel = (ViewModels.EndOfReportViewModel)vm;
        }

        #endregion Public Constructor

        #region Public Properties

        /// <summary>
        /// Backed by DataContext, so setting it also rebinds both grids unless they override their
        /// own DataContext.
        /// </summary>
        public IViewModel ViewModel
        {
            get { return (IViewModel)this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion Public Properties

        #region Eventhandlers

        private void EORGrid_DataLoaded(object sender, EventArgs e)
        {
            try
            {
                // If this is not an EndOfReportViewModel, viewModel is null, the next line throws,
                // and the catch below logs it.
                var viewModel = RouteTotalGrid.DataContext as ViewModels.EndOfReportViewModel;

                // Seeded from EORSequenceHelper only when the list is missing or empty, so
                // positions recorded earlier survive later loads.
                if (viewModel.columnIndexList == null || viewModel.columnIndexList.Count == 0)
                {
                    viewModel.columnIndexList = EORSequenceHelper.GetEORReportColumnIndexDetails();
                }

                // Every column first gets width 75, and column 0 is widened to 250 after the loop.
                foreach (GridViewColumn col in EORGrid.Columns)
                {
                    col.FilteringControlStyle = this.FindResource("FilteringControlStyle") as Style;

                    col.HeaderCellStyle = this.FindResource("RepGridViewHeaderCellStyle") as Style;
                    col.Width = 75;

                    col.ShowFieldFilters = false;
                    col.IsFilteringDeferred = true;

                    // A "stop" header is matched case-insensitively. The "keys" and "values"
                    // columns get the style selector but are left out of the order list. Other
                    // columns are added at their DisplayIndex, or overwrite the stored index if
                    // already present.
                    if (!col.Header.ToString().ToLower().Equals("stop"))
                    {
                        col.CellStyleSelector = new ReportCellStyleSelector();
                        if (!col.UniqueName.ToLower().Equals("keys") && !col.UniqueName.ToLower().Equals("values"))
                        {
                            if (viewModel.columnIndexList.Count() == 0 || !viewModel.columnIndexList.ContainsKey(col.UniqueName))
                            {
                                viewModel.columnIndexList.Add(col.UniqueName, col.DisplayIndex);
                            }
                            else
                            {
                                viewModel.columnIndexList[col.UniqueName] = col.DisplayIndex;
                            }
                        }
                    }

                    // StopID and WellID stay in the row data after being hidden; the double-click
                    // handler reads them.
                    if (col.Header.ToString().Equals("StopID") || col.Header.ToString().Equals("WellID"))
                    {
                        col.IsVisible = false;
                    }
                }
                //update the file
                EORSequenceHelper.WriteEORAttributeSequenceToFile(viewModel.columnIndexList);
                // Columns[0] throws on an empty grid, which the catch absorbs.
                EORGrid.Columns[0].CellStyle = this.FindResource("GridViewCellStyle") as Style; ;
                EORGrid.Columns[0].HeaderCellStyle = this.FindResource("GVHdrWithoutFilterCellStyle") as Style;
                EORGrid.Columns[0].Width = 250;
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining styling, is logged at Information level, and is
                // not rethrown.
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }

        private void EORGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Rows are string-keyed dictionaries. With no selected cell, SelectedCells[0]
                // throws and the empty catch ignores it, as it does an id that int.Parse rejects.
                var record = EORGrid.SelectedCells[0].Item as IDictionary<string, object>;
                if (record != null)
                {
                    Tuple<int, string, string> data = null;
                    if (record.ContainsKey("WellID"))
                    {
                        // Well rows are recognised by a WellID key, and "----" is removed from
                        // their Stop text. Stop rows use StopID instead.
                        data = new Tuple<int, string, string>(int.Parse(record["WellID"].ToString()), record["Stop"].ToString().Replace("----", ""), "StopObject");
                    }
                    else
                    {
                        data = new Tuple<int, string, string>(int.Parse(record["StopID"].ToString()), record["Stop"].ToString(), "Stop");
                    }

                    // The navigation request goes out first, and the search tuple is captured now
                    // and posted at ContextIdle, behind the work that request queues.
                    Messenger.Default.Send<string>("NavigateToWorkspace", "NavigateToWorkspace");
                    // Sent once the Workspace is shown: on its first showing after a sign-in it takes that user's data and clears the route.
                    Dispatcher.BeginInvoke(new Action(() => Messenger.Default.Send<Tuple<int, string, string>>(data, "SearchFromRouteReview")), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
            catch (Exception)
            {
            }
        }

        private void EORGrid_RowLoaded(object sender, Telerik.Windows.Controls.GridView.RowLoadedEventArgs e)
        {
            try
            {
                // Well rows are shaded light gray to set them apart from stop rows. A row whose
                // DataContext is not a dictionary throws here, and the empty catch ignores it.
                if ((e.Row.DataContext as IDictionary<string, object>).ContainsKey("WellID"))
                {
                    e.Row.Background = new SolidColorBrush(Colors.LightGray);
                }
            }
            catch (Exception)
            {
            }
        }

        private void RouteTotalGrid_DataLoaded(object sender, EventArgs e)
        {
            try
            {
                // Mirrors EORGrid's column setup with gray cells, but without filtering settings
                // or order recording.
                foreach (GridViewColumn col in RouteTotalGrid.Columns)
                {
                    col.CellStyle = this.FindResource("GrayGridViewCellStyle") as Style; ;
                    col.HeaderCellStyle = this.FindResource("RepGridViewHeaderCellStyle") as Style;
                    col.Width = 75;
                    if (col.Header.ToString().Equals("StopID") || col.Header.ToString().Equals("WellID"))
                    {
                        col.IsVisible = false;
                    }
                }
                RouteTotalGrid.Columns[0].CellStyle = this.FindResource("GridViewCellStyle") as Style; ;
                RouteTotalGrid.Columns[0].HeaderCellStyle = this.FindResource("GridViewHeaderCellStyle") as Style;
                RouteTotalGrid.Columns[0].Width = 250;
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }

        private void gridSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                ScrollViewer dataScroll = VisualTreeHelpers.FindChild<ScrollViewer>(this.EORGrid);
                ScrollViewer totalScroll = VisualTreeHelpers.FindChild<ScrollViewer>(this.RouteTotalGrid);
                if (dataScroll != null)
                {
                    // The slider's fraction of its maximum, rounded to two decimals, scales the
                    // scrollable width. Maximum 100, value 25.004 and width 800 give 800 × 25.00 /
                    // 100 = 200.
                    var offset = dataScroll.ScrollableWidth * Math.Round(gridSlider.Value, 2) / gridSlider.Maximum;
                    dataScroll.ScrollToHorizontalOffset(offset);
                    // Both grids get the same offset so their columns stay lined up. A missing
                    // totals ScrollViewer throws here, and the catch logs it.
                    totalScroll.ScrollToHorizontalOffset(offset);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                var vm = this.ViewModel as ViewModels.EndOfReportViewModel;
                // A new user's routes drop the old selection first; the report runs for the route selected next.
                if (!vm.reportRunnerBGWorker.IsBusy && (((ComboBox)sender).SelectedItem != null || vm.Routes == null || vm.Routes.Count == 0))
                {
                    // The true argument marks a route-triggered run to the worker. A change that
                    // arrives while the worker is busy does not start another run.
                    vm.reportRunnerBGWorker.RunWorkerAsync(true);
                }
            }
        }

        private void ViewingDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                var vm = this.ViewModel as ViewModels.EndOfReportViewModel;
                if (!vm.reportRunnerBGWorker.IsBusy)
                {
                    // False marks a date-triggered run, and it is subject to the same busy check
                    // as route changes.
                    vm.reportRunnerBGWorker.RunWorkerAsync(false);
                }
            }
        }

        private void RefreshStopTotalBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                var vm = this.ViewModel as ViewModels.EndOfReportViewModel;
                // Calls the view model directly, without going through the background worker.
                vm.RefreshEOR();
            }
        }

        private void EORGrid_ColumnDisplayIndexChanged(object sender, GridViewColumnEventArgs e)
        {
            // Moves that put a column at index 0 are ignored. Otherwise the totals column with the
            // same UniqueName follows, and the stored index is added or overwritten.
            if (e.Column.DisplayIndex != 0)
            {
                var viewModel = RouteTotalGrid.DataContext as ViewModels.EndOfReportViewModel;
                if (viewModel != null)
                {
                    var totalColumn = RouteTotalGrid.Columns.Cast<GridViewColumn>().ToList().Where(x => x.UniqueName.Equals(e.Column.UniqueName)).FirstOrDefault();
                    if (totalColumn != null)
                    {
                        totalColumn.DisplayIndex = e.Column.DisplayIndex;
                        viewModel.columnIndexList[e.Column.UniqueName] = e.Column.DisplayIndex;
                    }
                }
            }
        }

        private void EORGrid_ColumnReordering(object sender, ColumnReorderingEventArgs e)
        {
            // Keeps column 0 fixed: moving any column into index 0, or moving column 0 itself, is
            // cancelled.
            if (e.NewDisplayIndex == 0 || e.Column.DisplayIndex == 0)
            {
                e.Cancel = true;
                e.Handled = true;
            }
        }

        private void EORGrid_ColumnReordered(object sender, GridViewColumnEventArgs e)
        {
            var viewModel = RouteTotalGrid.DataContext as ViewModels.EndOfReportViewModel;

            if (viewModel != null)
            {
                try
                {
                    //write to file
                    var reorderedList = viewModel.columnIndexList.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                    // The list is sorted by display index before writing, so the saved sequence
                    // follows the on-screen order.
                    EORSequenceHelper.WriteEORAttributeSequenceToFile(reorderedList);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
                }
            }
        }

        #endregion Eventhandlers
    }
}
