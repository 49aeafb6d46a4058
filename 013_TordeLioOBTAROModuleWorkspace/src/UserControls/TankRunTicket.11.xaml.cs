using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TordeLio.OBTARO.BL.Impls;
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
                var result = _trtBL.CreateMany(tickets);
                if (!result.Success)
                {
                    CustomMessageBoxView.Show(Properties.Resources.WSVM_PleaseCorrectRdngTxt, Properties.Resources.Alert_Btn, MessageBoxButton.OK, Properties.Resources.WSDP_Ok_Btn, -1, Properties.Resources.Cancel_Btn);
                    return false;
                }
                var toggle = VisualTreeHelpers.FindChild<ToggleButton>(VisualTreeHelpers.FindAncestor_Popup<Popup>(this).Parent, "TankRunTicket");
                var rows = VisualTreeHelpers.FindAncestor<ItemsControl>(toggle, "WSDataGrid").FindVisualChildren<Grid>("ItemGrid").ToList();
                foreach (var date in tickets.Where(x => x.TicketDate.HasValue).Select(x => x.TicketDate.Value.Date).Distinct())
                {
                    var row = rows.FirstOrDefault(x => ((DateTime)ObjReflectionHelper.GetValueForProperty(x.DataContext, "ReadingDate")).Date == date);
                    if (row != null)
                        SetValuesToInventory(row, date);
                }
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
    }
}
