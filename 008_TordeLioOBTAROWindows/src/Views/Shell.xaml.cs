/*
 * Hosts the main window: it wires messenger handlers that open the action-item popup and the
 * error-items dialog, and it clears the search box and updates the Workspace button's enabled
 * state and tooltip. Navigation buttons hand a region name and a relative view Uri to the
 * ShellViewModel and set its ViewName title. Every handler reads the view model by casting
 * DataContext to ShellViewModel, so the constructor must assign it before any click. Modal dialogs
 * and message boxes set IsBusy true and ShowLoader false while they are open. On close, seen
 * action items are saved and, in the Workspace view, a forced save is requested.
 */
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Windows.UserControls;
using TordeLio.OBTARO.Windows.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace TordeLio.OBTARO.Windows.Views
{
    /// <summary>
    /// This class handles the functionality of Shell view.
    /// </summary>
    public partial class Shell : Window, IView
    {
        public IViewModel ViewModel
        {
            // A direct cast: a null DataContext yields null, but a non-IViewModel DataContext
            // throws InvalidCastException.
            get { return (IViewModel)DataContext; }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Constructor of the Shell.xaml.cs
        /// </summary>
        /// <param name="viewModel"></param>
        public Shell(IShellViewModel viewModel)
        {
            InitializeComponent();
            // Set in code after InitializeComponent, so it overrides any flow direction given in
            // the XAML.
            FlowDirection = FlowDirection.LeftToRight;
            // The payload is ignored; only the "ActionItemsClicked" token matters, and `this` is
            // the registered recipient.
            Messenger.Default.Register<string>(this, (a) =>
            {
                DisplayActionItemsModal();
            }, "ActionItemsClicked");

            Messenger.Default.Register<List<long>>(this, (a) =>
            {
                // SelectedRouteIDs is stored before the dialog opens, because the ErrorItems page
                // is bound to this same view model and reads the IDs from it.
                if (ViewModel is ShellViewModel)
                {
                    (ViewModel as ShellViewModel).SelectedRouteIDs = a;
                    DisplayErrorItemsModal();
                }
            }, "ErrorItemsClicked");

            Messenger.Default.Register<string>(this, (a) =>
            {               
                // BeginInvoke queues the reset on the UI thread without blocking the sender.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SearchBox.SearchText = "";
                }));
            }, "SearchCompleted");

            // Routes on My Routes that can be opened enable the Workspace button; the message can
            // come from a worker thread.
            Messenger.Default.Register<bool>(this, (a) =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    WorkspaceBtn.IsEnabled = a;
                    // The tooltip is enabled exactly when the button is disabled: a false payload
                    // disables the button and turns on the reason tooltip.
                    System.Windows.Controls.ToolTipService.SetIsEnabled(WorkspaceBtn, !a);
                }));
            }, "IsWorkspaceClickable");

            // My Routes tells why the Workspace cannot be opened (ahead of IsWorkspaceClickable, at every
            // selection): the latest reason is the disabled Workspace button's tooltip.
            Messenger.Default.Register<string>(this, (a) =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    WorkspaceBtn.ToolTip = a;
                }));
            }, "WorkspaceNavigationErrorMessage");

            bool showRouteReviewReport;
            // TryParse leaves false when the setting is missing or not a boolean, so the report
            // button is collapsed unless the value parses as true.
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["ShowRouteReviewReport"], out showRouteReviewReport);
            EORReportBtn.Visibility = showRouteReviewReport ? Visibility.Visible : Visibility.Collapsed;

            // Handlers registered above touch the view model only when they run; the
            // ErrorItemsClicked handler's type check skips any message that arrives before this
            // assignment.
            ViewModel = viewModel;
        }

        private void MyRoutesBtn_Click(object sender, RoutedEventArgs e)
        {
            // Assumes DataContext is a ShellViewModel; any other type throws here.
            ShellViewModel svm = (ShellViewModel)this.DataContext;
            // Navigate receives the target region and a relative Uri naming the view to load
            // there.
            svm.Navigate(new Tuple<string, object>(RegionNames.ContentRegion, new Uri(ViewNames.MyRoutesView, UriKind.Relative)));
            svm.ViewName = Properties.Resources.SH_MyRoutesViewName;
        }

        private void WorkspaceBtn_Click(object sender, RoutedEventArgs e)
        {
            // The Shell does not navigate itself; whatever registered for the
            // "NavigateToWorkspace" token performs the switch.
            Messenger.Default.Send<string>("NavigateToWorkspace", "NavigateToWorkspace");
        }

        private void EORReportBtn_Click(object sender, RoutedEventArgs e)
        {
            ShellViewModel svm = (ShellViewModel)this.DataContext;
            svm.Navigate(new Tuple<string, object>(RegionNames.ContentRegion, new Uri("EndOfRouteReport", UriKind.Relative)));
            svm.ViewName = Properties.Resources.SH_AnalyticsViewName;
        }

        private void AnalyticsBtn_Click(object sender, RoutedEventArgs e)
        {
            ShellViewModel svm = (ShellViewModel)this.DataContext;
            svm.Navigate(new Tuple<string, object>(RegionNames.ContentRegion, new Uri("AnalyticsView", UriKind.Relative)));
            // The title comes from the Workspace module's resources, not from this project's.
            svm.ViewName = TordeLio.OBTAROModule.Workspace.Properties.Resources.WSDP_AnalyticsViewName;
        }

        /// <summary>
        /// This method display Action Items Modal.
        /// </summary>
        void DisplayActionItemsModal()
        {
            ShellViewModel svm = (ShellViewModel)this.DataContext;
            // Both lists are bound before the toggle is checked, so the popup shows the view
            // model's current collections.
            NotificationPopUp.ActiveActionItemsControl.ItemsSource = svm.ActiveActionItems;
            NotificationPopUp.DismissedActionItemsControl.ItemsSource = svm.DismissedActionItems;
            Notificationtoggle.IsChecked = true;
        }

        /// <summary>
        /// This method display Error Items Modal.
        /// </summary>
        void DisplayErrorItemsModal()
        {
            ShellViewModel svm = (ShellViewModel)this.DataContext;
            // A new ErrorItems page is built on each call and given the shell view model as its
            // DataContext.
            ErrorItems errorPage = new ErrorItems();
            errorPage.DataContext = this.ViewModel;

            // Busy without the loader marks the shell as occupied while the dialog is open; the
            // same pair surrounds every message box in this class.
            svm.IsBusy = true;
            svm.ShowLoader = false;
            Window win = new Window()
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                ShowInTaskbar = false,
                Content = errorPage,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            // ShowDialog blocks until the dialog closes, so the flags below are restored only
            // afterwards.
            win.ShowDialog();
            svm.IsBusy = false;
            svm.ShowLoader = true;
        }

        /// <summary>
        /// Mouse down event of the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is pressed, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Method for emailing logs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EmailLogs(object sender, RoutedEventArgs e)
        {
            // Logs and the database are looked up in folders beside the executable's path.
            string pathToExe = ApplyUpdateUtil.GetPathForExe();
            string logsDir = Path.Combine(pathToExe, "logs");
            string dbDir = Path.Combine(pathToExe, "Database");
            ShellViewModel svm = (ShellViewModel)this.DataContext;
            try
            {
                // GetTypeFromProgID returns null when the Outlook ProgID is not registered, which
                // is taken as Outlook not being installed.
                if (Type.GetTypeFromProgID("Outlook.Application") == null)
                {
                    // Invoke runs synchronously; when called on the UI thread it runs inline.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        svm.IsBusy = true;
                        svm.ShowLoader = false;
                        CustomMessageBoxView.Show(Properties.Resources.SVM_OutlookNotInstalledErrTxt, Properties.Resources.SH_NotificationLbl, requestCloseButton: MessageBoxButton.OKCancel, yesButtonText: Properties.Resources.SH_OKBtn, cancelButtonText: Properties.Resources.Cancel_Btn);
                        svm.ShowLoader = true;
                        svm.IsBusy = false;
                    }));
                }
                else
                {
                    // Slot 0 holds today's log and slot 1 the database; a file that does not exist
                    // leaves its slot null, and CreateMailItem still receives both slots.
                    string[] filePaths = new string[2];
                    // The log name is "log- " (with a space) followed by the current local date as
                    // yyyy.MM.dd and ".log".
                    if (File.Exists(Path.Combine(logsDir, "log- " + string.Format("{0:yyyy.MM.dd}", DateTime.Now) + ".log")))
                    {
                        filePaths[0] = Path.Combine(logsDir, "log- " + string.Format("{0:yyyy.MM.dd}", DateTime.Now) + ".log").ToString();
                    }
                    if (File.Exists(Path.Combine(dbDir, "OBTARO_Windows.sqlite")))
                    {
                        filePaths[1] = Path.Combine(dbDir, "OBTARO_Windows.sqlite").ToString();
                    }
                    new EmailUtils().CreateMailItem(filePaths);
                }
            }
            catch (Exception ex)
            {
                // The full exception is written to the log at Information level, and the message
                // shown appends logsDir so the user can find the logs.
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    svm.IsBusy = true;
                    svm.ShowLoader = false;
                    CustomMessageBoxView.Show(Properties.Resources.SVM_SomethingWrongErrMsg + logsDir, Properties.Resources.SH_NotificationLbl, requestCloseButton: MessageBoxButton.OKCancel, yesButtonText: Properties.Resources.SH_OKBtn, cancelButtonText: Properties.Resources.Cancel_Btn);
                    svm.ShowLoader = true;
                    svm.IsBusy = false;
                }));
            }
        }

        /// <summary>
        /// This event fired when user changes the search text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchBox_SearchTextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// This method fired when application is about to close.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            ShellViewModel svm = (ShellViewModel)this.DataContext;

            // Closed runs after the window is gone, so this work does not depend on its controls.
            PushMessagesBL pnBl = new PushMessagesBL();
            // With no global data nothing is saved and no forced save is sent.
            if (svm.obtaroDataGlobal != null)
            {
                // Notifications with a null IsSeen are skipped, and this runs in Closed, after the window
                // is gone. Only notifications with IsSeen equal to 1 are passed to Update.
                IEnumerable<UserNotification> seenAIs = from x in svm.obtaroDataGlobal.ActiveActionItems
                                                        where x.IsSeen.HasValue && x.IsSeen.Value.Equals(1)
                                                        select x;
                // seenAIs is a deferred query; it is evaluated when Update enumerates it.
                pnBl.Update(seenAIs);
                // The comparison ignores case; a current view of "workspace" also triggers the
                // forced save so listeners can persist unsaved Workspace data before exit.
                if (svm.obtaroDataGlobal.CurrentView.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase))
                {
                    Messenger.Default.Send("ForceSaveData", "ForceSaveData");
                }
            }
        }

        /// <summary>
        /// Event triggerred when Error Toggle button is Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void exButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both null and DependencyProperty.UnsetValue are rejected before the cast below.
                if (this.ViewModel != null && this.DataContext != null && this.ViewModel != DependencyProperty.UnsetValue && this.DataContext != DependencyProperty.UnsetValue)
                {
                    ShellViewModel svm = (ShellViewModel)this.DataContext;

                    // A route counts as selected only when IsSelected is 1; a null or any other
                    // value excludes it.
                    IEnumerable<long> selectedRoutes = (from a in svm.obtaroDataGlobal.LocalRoutes
                                                        where a.IsSelected.HasValue && a.IsSelected.Value == 1l
                                                        select a.RouteID.Value);

                    // For example, with routes 5 and 7 selected and error records only for route
                    // 9, Any is false, so the alert is shown and the button is reset instead of
                    // opening the errors.
                    if (!svm.obtaroDataGlobal.ErrorRecords.Any(x => selectedRoutes.Contains(x.RouteID.Value)))
                    {

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            svm.IsBusy = true;
                            svm.ShowLoader = false;
                            CustomMessageBoxView.Show(Properties.Resources.SH_ExceptionsErrToolTipTxt, Properties.Resources.Alert_Btn, requestCloseButton: MessageBoxButton.OKCancel, yesButtonText: Properties.Resources.SH_OKBtn, cancelButtonText: Properties.Resources.Cancel_Btn);
                            svm.ShowLoader = true;
                            svm.IsBusy = false;
                        }));
                        // Unchecking here raises no Checked event, so the handler does not run
                        // again.
                        exButton.IsChecked = false;
                    }
                    else
                    {
                        // The error items open as the ribbon opens them; the button stays checked
                        // while they are shown.
                        svm.ErrorItemsCommand.Execute();
                        // Resetting after the command returns means the next click raises Checked
                        // again.
                        exButton.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged at Information level and swallowed, so the click never
                // propagates an exception.
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
            }
        }
    }
}
