using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Requests;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.Infrastructure;
using Xceed.Wpf.Toolkit;
using TankRunTicketEntity = TordeLio.OBTARO.DataEntities.TankRunTicket;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class TankRunTicket
    {
        /// <summary>With this customization the ticket type and disposition picklists are set by the ticket type, not by defaults.</summary>
        private bool picklistCustomizationForQUARODOR = Convert.ToBoolean(ConfigurationManager.AppSettings["PicklistCustomizationForQUARODOR"]);

        /// <summary>Scrolling inside the ticket grid must not scroll the workspace behind the popup.</summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>Ticks of the date and time of the tank reading the tickets belong to.</summary>
        private long GetTicksForUnderlyingReading()
        {
            var readingObj = GetUnderlyingReading();
            DateTime rdngDate = (DateTime)ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingDate");
            string rdngTime = ObjReflectionHelper.GetValueForProperty(readingObj, "ReadingTime").ToString();
            return DateUtils.GetRdngDateWithTimePortion(rdngDate.Date, rdngTime).Ticks;
        }

        /// <summary>An edited text, date or gauge input of the selected ticket.</summary>
        private void inpControl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is DateTimePicker)
                DoColorCodesAndFormulae((Control)sender, ((DateTimePicker)sender).Value);
            else if (sender is TextBox)
                DoColorCodesAndFormulae((Control)sender, ((TextBox)sender).Text);
            else if (sender is ToggleButton)
                DoColorCodesAndFormulae((Control)sender, null, true);
        }

        /// <summary>
        /// Switches the analytics tab between grid and chart. The toggle shows "CHART VIEW" while
        /// the grid is up; the ticket type selection then fills the view the toggle names.
        /// </summary>
        private void ViewToggleButton_Click(object sender, RoutedEventArgs e)
        {
            bool toChart = ViewToggleButton.Content.Equals("CHART VIEW");
            ViewToggleButton.Content = toChart ? "GRID VIEW" : "CHART VIEW";
            GridView.Visibility = toChart ? Visibility.Collapsed : Visibility.Visible;
            ChartView.Visibility = toChart ? Visibility.Visible : Visibility.Collapsed;
            // Selecting the analytics tab loads the tank's tickets for it.
            TicketTabControl.SelectedIndex = 1;
            TktTypeSelCombo_SelectionChanged(TktTypeSelCombo, null);
        }

        /// <summary>Takes a picture of the selected ticket with the web camera and shows it.</summary>
        private void TicketCamera_Click(object sender, RoutedEventArgs e)
        {
            var tkt = TankTkts.SelectedItem as TankRunTicketEntity;
            if (tkt == null) return;
            var so = AttachedProperties.GetStopObject(this);
            var captured = Views.ImageCaptureView.Show(new RequestContext
            {
                RouteID = wsvvm.SelectedRoute?.RouteID,
                StopID = so.StopID,
                StopObjectID = so.StopObjectID,
                StopObjectTypeID = so.StopObjectTypeID,
                ObjectType = so.StopObjectType,
                TicketID = tkt.TicketID,
                TicketNumber = tkt.TicketNumber,
                TicketTypeID = _rdngType.EntityID,
                TicketType = _rdngType.EntityRealName,
                UserID = wsvvm.LoggedInUserID,
                FromDate = tkt.TicketDate
            });
            if (captured.Item1)
                wsvvm.SelectedTicketImagePath = captured.Item2;
        }

        /// <summary>Opens the selected ticket's picture in its own window.</summary>
        private void TicketImage_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(wsvvm.SelectedTicketImagePath)) return;
            new Window
            {
                Content = new CapturedImageView(true) { DataContext = new { ImageSource = wsvvm.SelectedTicketImagePath } },
                Width = 800,
                Height = 600,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            }.ShowDialog();
        }

        /// <summary>A Boolean input of the selected ticket.</summary>
        private void ToggleSwitchChange(object sender, RoutedEventArgs e)
        {
            var val = ((ToggleButton)sender).IsChecked;
            if (val != null)
                DoColorCodesAndFormulae((Control)sender, val);
        }

        /// <summary>
        /// A row's delete button: deletes the ticket through the run ticket BL, drops it from the
        /// tank's tickets and updates the tank reading of the popup's day as the save does.
        /// </summary>
        private void DeleteTicket_Click(object sender, RoutedEventArgs e)
        {
            var ticket = (TankRunTicketEntity)((FrameworkElement)sender).DataContext;
            if (!CustomMessageBoxView.Show(Properties.Resources.WSDP_DeleteWarMsg, Properties.Resources.Alert_Btn, MessageBoxButton.OKCancel, Properties.Resources.Yes_Btn, -1, Properties.Resources.No_Btn))
                return;
            try
            {
                _trtBL.Delete(ticket);
                AttachedProperties.GetReadingObj(this).TankLists.TankRunTickets.Remove(ticket);
                _anyTicketsUpdatedInThisSession = true;
                SetItemsSource();
                UpdateReadingRows(new[] { AttachedProperties.GetReadingDate(this).Date });
            }
            catch (Exception ex)
            {
                Logger.Log("Exception deleting a run ticket", EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Stores the tickets on screen through the run ticket BL, then updates the tank readings
        /// of the days they belong to and the ticket counts. False when the BL refuses them.
        /// </summary>
        private bool SaveTickets()
        {
            try
            {
                SetShouldSyncs();
                var tickets = TankTkts.Items.Cast<TankRunTicketEntity>().ToList();
                if (tickets.Count == 0 && !_anyTicketsUpdatedInThisSession)
                    return true;
                // With the day's last ticket deleted there is nothing to store, but the reading is still updated.
                var result = tickets.Count == 0 ? null : _trtBL.CreateMany(tickets);
                if (result != null && !result.Success)
                {
                    CustomMessageBoxView.Show(Properties.Resources.WSVM_PleaseCorrectRdngTxt, Properties.Resources.Alert_Btn, MessageBoxButton.OK, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                    return false;
                }
                UpdateReadingRows(tickets.Where(x => x.TicketDate.HasValue).Select(x => x.TicketDate.Value.Date).Append(AttachedProperties.GetReadingDate(this).Date));
                var route = AttachedProperties.GetRouteID(this);
                if (route != null)
                    new RouteBL().SetCountsForSubReadings(route.RouteID.Value);
                _anyTicketsUpdatedInThisSession = false;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception saving run tickets", EventLogEntryType.Error, ex);
                return false;
            }
        }

        /// <summary>Updates the workspace grid's tank reading of each of these days from its tickets (count, totals).</summary>
        private void UpdateReadingRows(IEnumerable<DateTime> dates)
        {
            var toggle = VisualTreeHelpers.FindChild<ToggleButton>(VisualTreeHelpers.FindAncestor_Popup<Popup>(this).Parent, "TankRunTicket");
            var rows = VisualTreeHelpers.FindAncestor<ItemsControl>(toggle, "WSDataGrid").FindVisualChildren<Grid>("ItemGrid").ToList();
            foreach (var date in dates.Distinct())
            {
                var row = rows.FirstOrDefault(x => ((DateTime)ObjReflectionHelper.GetValueForProperty(x.DataContext, "ReadingDate")).Date == date);
                if (row != null)
                    SetValuesToInventory(row, date);
            }
        }
    }
}
