/*
 * Code-behind for the routes screen. It sets up controls from app settings, guards the days box
 * and the start date picker, and keeps the routes grid's selection in step with the view model.
 * Changes to Routes and SelectedRoutes are moved onto the dispatcher and merged by
 * QueueShowSelection into one background ShowSelection. ShowSelection reselects rows and, after
 * Routes was replaced, passes the selection to SelectionChangedCommand. User selections go to the
 * same command, while _showingSelection keeps the grid's echoes of ShowSelection from being sent
 * back.
 */
using System.Windows.Input;
using System;
using System.Windows;
using System.Windows.Controls;
using TordeLio.OBTAROModule.MyRoutes.ViewModels;
using System.Text.RegularExpressions;
using System.Configuration;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Infrastructure;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Route = TordeLio.OBTARO.DataEntities.Route;

namespace TordeLio.OBTAROModule.MyRoutes.Views
{
    public partial class MyRoutesView : UserControl, IView
    {
        public MyRoutesView(IMyRoutesViewViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
            // A grid drops its selection when its items are replaced: it shows the view model's
            // selection again once the binding and the rows have caught up. The view model may
            // raise these off the UI thread (a pushed dynamic route), so they are counted there.
            ((MyRoutesViewViewModel)vm).PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Routes" || e.PropertyName == "SelectedRoutes")
                    Dispatcher.BeginInvoke(new Action<bool>(QueueShowSelection), e.PropertyName == "Routes");
            };

            bool IsHideDateSelectorInRoutes = false;
            // A missing AllowCustomStartDate converts to false and hides the date selector.
            // HideDateSelectorInRoutes is read with TryParse, so a missing or unreadable value
            // leaves the picker enabled.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["AllowCustomStartDate"]))
                RdngsDateSelector.Visibility = Visibility.Visible;
            else
                RdngsDateSelector.Visibility = Visibility.Collapsed;

            bool.TryParse(ConfigurationManager.AppSettings["HideDateSelectorInRoutes"], out IsHideDateSelectorInRoutes);
            if (IsHideDateSelectorInRoutes)
                startDatePicker.IsEnabled = false;

            var vmWithTypeCasting = vm as MyRoutesViewViewModel;
            // The team selector stays collapsed unless MultipleTeamViewEnabled is true and the
            // global config marks a mobile admin user. In that case the view model's
            // IsTeamViewEnabledFromRole is set as well.
            multiTeamSelector.Visibility = Visibility.Collapsed;
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["MultipleTeamViewEnabled"]) && vmWithTypeCasting.GlobalConfig.IsMobileAdminUser)
            {
                vmWithTypeCasting.IsTeamViewEnabledFromRole = true;
                multiTeamSelector.Visibility = Visibility.Visible;
            }      
                 
        }

        /// <summary>
        /// DataContext is the one store of the view model, so bindings and the handlers below that
        /// cast DataContext all see the same object.
        /// </summary>
        public IViewModel ViewModel
        {
            get { return (IViewModel)DataContext; }
            set { DataContext = value; }
        }
        #region Text With Only Digit

        /// <summary>
        /// Setting Handled blocks the typed text, so any chunk containing a non-digit is dropped
        /// whole. For example, "12" passes and "1a" is refused.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e.Text))
            {
                Regex regex = new Regex("[^0-9]+");
                e.Handled = regex.IsMatch(e.Text);
            }
        }
        #endregion

        /// <summary>
        /// When the box loses focus, empty or 0 becomes 7, and anything above 35 shows a message
        /// and is clamped to 35, so "40" ends as "35". Text that int.Parse rejects, such as a
        /// number too large for int, lands in the catch and becomes 7. IsBusy is raised with
        /// ShowLoader off while the message shows, then both are restored.
        /// </summary>
        private void numReadings_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            MyRoutesViewViewModel viewModel = (MyRoutesViewViewModel)DataContext;
            try
            {
                if (string.IsNullOrWhiteSpace(txtBox.Text) || int.Parse(txtBox.Text) == 0)
                {
                    txtBox.Text = "7";
                }
                if (int.Parse(txtBox.Text) > 35)
                {
                    viewModel.IsBusy= true;
                    viewModel.ShowLoader= false;
                    CustomMessageBoxView.Show("You can fetch data for maximum 35 days at one time.",
                                                Properties.Resources.Alert_Btn, MessageBoxButton.OK, Properties.Resources.OKBtn,-1, Properties.Resources.Cancel_Btn);
                    txtBox.Text = "35";
                    viewModel.ShowLoader = true;
                    viewModel.IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString(), EventLogEntryType.Information);
                txtBox.Text = "7";
            }
        }

        /// <summary>
        /// A cleared picker is set back to today, so it never stays without a date. Setting
        /// SelectedDate raises this handler again, this time with a value.
        /// </summary>
        private void startDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DatePicker dtpic = sender as DatePicker;
            if (!dtpic.SelectedDate.HasValue)
            {
                dtpic.SelectedDate = DateTime.Now.Date;      
            }            
        }

        /// <summary>
        /// _selectionPending marks a queued ShowSelection, _routesReplaced records whether any
        /// merged change replaced Routes, and _showingSelection is true while ShowSelection edits
        /// the grid.
        /// </summary>
        private bool _selectionPending, _routesReplaced, _showingSelection;

        /// <summary>One ShowSelection for the changes of one pass (a reload replaces Routes twice and raises SelectedRoutes).</summary>
        private void QueueShowSelection(bool routesReplaced)
        {
            // The flag is OR-ed in, so a Routes change is not lost when a later SelectedRoutes
            // change joins the same pass.
            _routesReplaced |= routesReplaced;
            if (_selectionPending)
                return;
            _selectionPending = true;
            // Background priority runs after higher-priority binding and layout work, so the grid
            // already holds the new rows when ShowSelection reads them.
            Dispatcher.BeginInvoke(new Action(ShowSelection), DispatcherPriority.Background);
        }

        /// <summary>
        /// Selects the rows of the view model's selection: after Routes is replaced the routes
        /// marked IsSelected, handed on as a user's selection is (so SelectedRoutes holds the
        /// reloaded routes), else the routes of SelectedRoutes.
        /// </summary>
        private void ShowSelection()
        {
            var vm = (MyRoutesViewViewModel)DataContext;
            var handOn = _routesReplaced;
            // The flags are cleared before the work, so changes raised during it queue a fresh
            // pass.
            _selectionPending = _routesReplaced = false;
            if (vm.Routes == null)
                return;
            // Routes are matched by RouteID rather than by reference. A null SelectedRoutes counts
            // as an empty selection.
            var ids = new HashSet<long?>((handOn ? vm.Routes.Where(x => x.IsSelected == 1) : vm.SelectedRoutes ?? Enumerable.Empty<Route>()).Select(x => x.RouteID));
            // Without a replacement, an unchanged selection skips the grid work. For example, ids
            // {4, 9} against selected rows 9 and 4 return here.
            if (!handOn && ids.SetEquals(RoutesGrid.SelectedItems.Cast<Route>().Select(x => x.RouteID)))
                return;
            _showingSelection = true;
            RoutesGrid.SelectedItems.Clear();
            foreach (var route in vm.Routes.Where(x => ids.Contains(x.RouteID)))
                RoutesGrid.SelectedItems.Add(route);
            _showingSelection = false;
            if (handOn)
                vm.SelectionChangedCommand.Execute(RoutesGrid.SelectedItems);
        }

        private void RoutesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rows dropped because their routes were replaced are no choice of the user's: ShowSelection puts the selection back.
            if (_showingSelection || (e.AddedItems.Count == 0 && e.RemovedItems.Cast<object>().All(x => !RoutesGrid.Items.Contains(x))))
                return;
            // The view model's command takes the grid's selected items (an ObservableCollection<object>).
            (DataContext as MyRoutesViewViewModel).SelectionChangedCommand.Execute(RoutesGrid.SelectedItems);
        }

        /// <summary>
        /// Only an existing end date from an earlier day is moved to now, so an end date of
        /// yesterday opens with today selectable, and an unset end date is left alone. When no
        /// routes are selected, the picked date also jumps to today.
        /// </summary>
        private void startDatePicker_CalendarOpened(object sender, RoutedEventArgs e)
        {
            DatePicker dtpic = sender as DatePicker;
            MyRoutesViewViewModel vm = (MyRoutesViewViewModel)dtpic.DataContext;
            if (dtpic.DisplayDateEnd.HasValue)
            {
                if (dtpic.DisplayDateEnd.Value.Date != DateTime.Now.Date)
                {
                    dtpic.DisplayDateEnd = DateTime.Now;
                    if (vm != null && vm.SelectedRoutes.Count == 0)
                        dtpic.SelectedDate = DateTime.Now;
                }

            }
        }
    }
}
