/*
 * Drives the notification popup: on load it binds the shell view model's active and dismissed
 * alerts and the local route list, and picking a route fills the stop list. Clicking or touching
 * an alert marks it seen. Clicking or touching a stop closes the popup and sends Messenger
 * messages that open the Workspace and then the chosen alert or stop. Closing also marks seen,
 * undismissed alerts as dismissed and posts them through pushHelper, and stores them through
 * pushBL only when that post succeeds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.RestAPI;
using TordeLio.OBTARO.Windows.ViewModels;

namespace TordeLio.OBTARO.Windows.UserControls
{
    /// <summary>
    /// Interaction logic for NotificationPopup.xaml
    /// </summary>
    public partial class NotificationPopUp : UserControl
    {
        PushMessagesHelper pushHelper;
        PushMessagesBL pushBL;
        public NotificationPopUp()
        {
            InitializeComponent();
            pushHelper = new PushMessagesHelper();
            pushBL = new PushMessagesBL();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire while the control is hidden; binding is done only when it is
            // visible.
            if ((sender as UserControl).IsVisible)
            {
                ShellViewModel ViewModel = (ShellViewModel)this.DataContext;
                // The flag is inverted rather than set, so every visible load gives it a new value
                // whatever it was before.
                ViewModel.ReloadNotifications = !ViewModel.ReloadNotifications;
                // The signed-in user's current items: WPF binds no field, such as the view model's obtaroDataGlobal.
                ActiveActionItemsControl.ItemsSource = ViewModel.ActiveActionItems;
                DismissedActionItemsControl.ItemsSource = ViewModel.DismissedActionItems;

                // Routes are grouped by category rank (primary 1000, secondary 2000, alternate
                // 3000, any other 4000), then sorted by name, so a primary "Z" route comes before
                // a secondary "A" route.
                LocalRouteNames.ItemsSource = ViewModel.obtaroDataGlobal.LocalRoutes.OrderBy(b => !b.RouteCategory.Equals("primary") ? !b.RouteCategory.Equals("secondary") ? !b.RouteCategory.Equals("alternate") ? 4000 : 3000 : 2000 : 1000).ThenBy(c=>c.RouteName);
               if (LocalRouteNames.SelectedIndex >= 0)
                {
                    LocalRouteNames.SelectedIndex = LocalRouteNames.SelectedIndex;
                }
            }
        }

        #region event_handlers
        void Close()
        {
            Popup popup = Infrastructure.VisualTreeHelpers.FindAncestor_Popup<Popup>(this);
            if (popup != null)
                popup.IsOpen = false;

            #region Dismiss active alerts that were seen after they were received

            // Picks alerts modified after they were received, not yet dismissed and already seen;
            // Alert_Navigate sets IsSeen to 1 and ModifiedOn to now, so an alert clicked earlier
            // qualifies here.
            var unseenAlerts = (this.DataContext as ShellViewModel).obtaroDataGlobal.ActiveActionItems.Where(a => a.ModifiedOn > a.ReceivedOn && a.IsDismissed != 1 && a.IsSeen == 1).ToList();

            if (unseenAlerts.Count() > 0)
            {
                foreach (var alert in unseenAlerts)
                {
                    // The flags change in memory before the post, so they stay set even when the
                    // post fails.
                    alert.IsDismissed = 1;
                }
                
                var result = pushHelper.PostNotifications(unseenAlerts);
                if (result.Success)
                {
                    // Storing only on success keeps the local store from marking alerts dismissed
                    // that were not posted.
                    pushBL.Update(unseenAlerts);
                }
            }
            #endregion
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Marking the event handled stops the scroll change from bubbling to ancestor
            // controls.
            e.Handled = true;
        }
        private void Alert_Navigate(StackPanel alertPanel)
        {
            try
            {
                ShellViewModel ViewModel = this.DataContext as ShellViewModel;

                if (ViewModel != null && ViewModel.obtaroDataGlobal != null)
                {
                    UserNotification notification = alertPanel.DataContext as UserNotification;
                    // Marks the alert read and restyles its panel with a white background and
                    // normal text weight.
                    notification.IsSeen = 1;
                    notification.ModifiedOn = DateTime.Now;
                    alertPanel.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffffff");

                   VisualTreeHelpers.FindChild<TextBlock>(alertPanel,"AlertText").FontWeight = FontWeights.Normal;

                    // Only alert types whose name contains "event based", in any case, lead on to
                    // the Workspace; any other alert is just marked seen.
                    if (notification.AlertTypeName.ToLower().Contains("event based"))
                    {
                        // Close runs after the alert is marked seen, so this alert is dismissed
                        // and posted as it closes.
                        Close();

                        // The Workspace navigation message is sent only when the current view is
                        // not already the Workspace, compared case-insensitively.
                        if (!ViewModel.obtaroDataGlobal.CurrentView.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase))
                        {
                            Messenger.Default.Send("NavigateToWorkspace", "NavigateToWorkspace");
                        }

                        // The Workspace takes the signed-in user's data when it is shown, at the next layout.
                        Dispatcher.BeginInvoke(new Action(() => Messenger.Default.Send<UserNotification>(notification, "NavigateToAlert")), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at Information level and not rethrown, so a failed click
                // leaves the popup as it is.
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }
        /// <summary>
        /// Click and touch share one path so mouse and touch behave alike.
        /// </summary>
        private void Alert_Click(object sender, RoutedEventArgs e)
        {
            Alert_Navigate(sender as StackPanel);
        }

        private void Alert_TouchUp(object sender, TouchEventArgs e)
        {
            Alert_Navigate(sender as StackPanel);
        }

        private void LocalRouteNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox.SelectedItem == null)
                {
                    // With nothing selected, the first route is selected before reading
                    // SelectedItem.
                    comboBox.SelectedIndex = 0;
                }
                var selectedRoute = (Route)comboBox.SelectedItem;
                ShellViewModel viewModel = (ShellViewModel)this.DataContext;
                if (viewModel.obtaroDataGlobal != null && viewModel.obtaroDataGlobal.LocalStops != null && viewModel.obtaroDataGlobal.LocalStops.Count > 0)
                {
                    // Shows only stops on the chosen route with a non-empty Priority, in route
                    // sequence order.
                    DynRtItemsControl.ItemsSource = viewModel.obtaroDataGlobal.LocalStops.Where(x => x.RouteID.Value.Equals(selectedRoute.RouteID.Value) && !string.IsNullOrEmpty(x.Priority)).OrderBy(a => a.RouteSequence);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }
        private void DynRt_Navigate(StackPanel dynRtPanel)
        {
            try
            {
                ShellViewModel ViewModel = this.DataContext as ShellViewModel;

                if (ViewModel != null && ViewModel.obtaroDataGlobal != null)
                {
                    Stop stop = dynRtPanel.DataContext as Stop;
                   
                        // Unlike alerts, every stop click closes the popup, whatever the stop.
                        Close();
                    

                    if (!ViewModel.obtaroDataGlobal.CurrentView.Equals("Workspace", StringComparison.CurrentCultureIgnoreCase))
                    {
                        Messenger.Default.Send("NavigateToWorkspace", "NavigateToWorkspace");
                    }

                    // ContextIdle priority delays the stop message until the queued navigation and
                    // layout are done.
                    Dispatcher.BeginInvoke(new Action(() => Messenger.Default.Send<Stop>(stop, "NavigateToDynRtStop")), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), System.Diagnostics.EventLogEntryType.Information);
            }
        }
        private void DynRt_Click(object sender, RoutedEventArgs e)
        {
            DynRt_Navigate(sender as StackPanel);
        }

        private void DynRt_TouchUp(object sender, TouchEventArgs e)
        {
            DynRt_Navigate(sender as StackPanel);
        }
        #endregion
    }
}
