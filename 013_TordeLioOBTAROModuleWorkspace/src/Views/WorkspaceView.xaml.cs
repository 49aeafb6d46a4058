using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TordeLio.OBTARO.BL.AppLevelData;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTAROModule.Workspace.Converters;
using TordeLio.OBTAROModule.Workspace.ViewModels;
using Route = TordeLio.OBTARO.DataEntities.Route;
using Stop = TordeLio.OBTARO.DataEntities.Stop;
using Unity;

namespace TordeLio.OBTAROModule.Workspace.Views
{
    /// <summary>
    /// The workspace: route, stop and stop object lists, stop totals, the readings panel and the
    /// carry-forward and bulk-add-event selections.
    /// </summary>
    public partial class WorkspaceView : UserControl
    {
        public WorkspaceView(IWorkspaceViewViewModel vm, IUnityContainer container)
        {
            InitializeComponent();
            var wsvm = (WorkspaceViewViewModel)vm;
            // StopTotalConverter reads the readings, the stop and the view model from its own
            // properties, so they are kept in step with the view model here.
            var stopTotalConverter = (StopTotalConverter)Resources["StopTotalConverter"];
            stopTotalConverter.WSVM = wsvm;
            stopTotalConverter.ObjReadings = wsvm.ObjReadings;
            wsvm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "SelectedStop")
                    stopTotalConverter.SelectedStop = wsvm.SelectedStop;
                // A sync or restore puts a new ReadingInfo in place of the one handed over here.
                if (e.PropertyName == "ObjReadings")
                    stopTotalConverter.ObjReadings = wsvm.ObjReadings;
            };
            // The routes picked on the routes screen can change while the workspace is hidden.
            IsVisibleChanged += (s, e) =>
            {
                if ((bool)e.NewValue)
                {
                    // Each sign-in registers the data of its user: after a logout and another sign-in
                    // the workspace shows and saves that user's routes, as My Routes does.
                    var signedIn = container.Resolve<IFDGData>();
                    if (!ReferenceEquals(signedIn, wsvm.obtaroData))
                    {
                        wsvm.SelectedRoute = null;
                        wsvm.obtaroData = signedIn;
                        wsvm.OnPropertyChanged("Stops");
                        wsvm.OnPropertyChanged("ObjReadings");
                    }
                    // A sync or restore while the view was hidden replaced the shown readings and the stop's totals.
                    else
                    {
                        if (wsvm.SelectedStopObject != null)
                            wsvm.OnSelectedCriteriaChanged();
                        wsvm.LoadStopTotals();
                    }
                    // New tickets and events are stamped with these two through the view's attached properties (a restore can change them).
                    wsvm.OnPropertyChanged("LoggedInUserID");
                    wsvm.OnPropertyChanged("RdngsStartDate");
                    // The Shell's save-on-close and notification popup check for this view name.
                    wsvm.obtaroData.CurrentView = "Workspace";
                    wsvm.OnPropertyChanged("Routes");
                }
                else
                    // Leaving the workspace (another view, logout) saves the pending edits, as "ForceSaveData" does.
                    wsvm.SaveCommand.Execute();
            };
            DataContext = vm;
        }

        private WorkspaceViewViewModel WSVM => (WorkspaceViewViewModel)DataContext;

        private static ListBox Sibling(ListBox list, string name) =>
            (ListBox)((FrameworkElement)((FrameworkElement)list.Parent).Parent).FindName(name);

        private void SelectOnFocus(object sender, RoutedEventArgs e) => ((ListBoxItem)sender).IsSelected = true;

        private void CFRoutes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var route = ((ListBox)sender).SelectedItem as Route;
            Sibling((ListBox)sender, "StopsListBox").ItemsSource = route == null ? null : WSVM.Stops.Where(x => x.RouteID.Equals(route.RouteID)).ToList();
        }

        private void CFStops_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var stop = ((ListBox)sender).SelectedItem as Stop;
            Sibling((ListBox)sender, "ObjectsListBox").ItemsSource = stop == null ? null : WSVM.obtaroData.LocalStopObjects.Where(x => x.StopID.Equals(stop.StopID)).ToList();
        }

        private void BARoutes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var route = ((ListBox)sender).SelectedItem as Route;
            Sibling((ListBox)sender, "StopsListBox").ItemsSource = route == null ? null : WSVM.BulkAddEventFilteredRecords.StopList.Where(x => x.RouteID.Equals(route.RouteID)).ToList();
        }

        private void BAStops_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var stop = ((ListBox)sender).SelectedItem as Stop;
            Sibling((ListBox)sender, "ObjectsListBox").ItemsSource = stop == null ? null : WSVM.BulkAddEventFilteredRecords.StopObjectList.Where(x => x.StopID.Equals(stop.StopID)).ToList();
        }

        /// <summary>Takes a picture of the selected stop object with the web camera (ticket id -1 marks an object image).</summary>
        private void ImageCapture_Click(object sender, RoutedEventArgs e)
        {
            var so = WSVM.SelectedStopObject;
            if (so == null) return;
            ImageCaptureView.Show(new RequestContext
            {
                RouteID = WSVM.SelectedRoute?.RouteID,
                StopID = so.StopID,
                StopObjectID = so.StopObjectID,
                StopObjectTypeID = so.StopObjectTypeID,
                ObjectType = so.StopObjectType,
                TicketID = -1,
                UserID = WSVM.LoggedInUserID,
                FromDate = DateTime.Now
            });
        }

        /// <summary>Stores the events marked done in the dynamic-routing popup, so the next sync archives them.</summary>
        private void DynamicRoutingPopup_Closed(object sender, EventArgs e)
        {
            var done = WSVM.obtaroData.LocalStopObjectEvents.Values.Where(x => x.IsActive == 0).ToList();
            if (done.Count > 0)
                new StopObjectEventBL().Update(done);
        }

        private void CloseCarryForward_Click(object sender, RoutedEventArgs e) => WSVM.IsCarryForwardViewOpen = false;

        private void CloseBulkAdd_Click(object sender, RoutedEventArgs e) => WSVM.IsBulkAddEventViewOpen = false;
    }
}
