using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TordeLio.OBTARO.BL.Impls;
using TordeLio.OBTARO.Common.Utils;
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.RestAPI.CommonUtils;
using StopObject = TordeLio.OBTARO.DataEntities.StopObject;

namespace TordeLio.OBTAROModule.Workspace.UserControls
{
    public partial class AuxReadings
    {
        /// <summary>The inputs of the item template pass themselves as object.</summary>
        private void DoColorCodesAndFormulae(object sender, object value) => DoColorCodesAndFormulae((Control)sender, value);

        /// <summary>Content of the sub-reading button of the reading row: its label with the ticket count.</summary>
        private StackPanel CreateTicketContent(string title)
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(new TextBlock { Text = title });
            return content;
        }

        /// <summary>
        /// Fills the configured default values into a new ticket and returns the selected
        /// attributes of its reading type, which the bulk-add check and the carry forward use.
        /// </summary>
        private List<AttributeInfo> FillDefaultValuesForTicket(CustomReading custRdng, ReadingType rdngType)
        {
            var wsvm = AttachedProperties.GetWSVM(this);
            RouteUtils.FillDefaultValues(AttachedProperties.GetReadingObj(this), rdngType, wsvm.obtaroData, custRdng);
            List<AttributeInfo> attrs;
            AttachedProperties.GetAttrsForRedingTypes(this).TryGetValue(new Tuple<long, long>(rdngType.EntityID.Value, rdngType.EntityViewID.Value), out attrs);
            return attrs ?? new List<AttributeInfo>();
        }

        /// <summary>Save and apply to other objects is offered only when an attribute allows bulk add.</summary>
        private Visibility IsBulkAddEnabled(List<AttributeInfo> attrs) =>
            attrs.Any(x => x.IsBulkAddEnabled == 1) ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>Shows on the row's sub-reading button how many tickets the day now has.</summary>
        private void UpdateTicketsCount(DateTime forDate, OperationType operation, ToggleButton toggle)
        {
            StopObject stopObj = AttachedProperties.GetStopObject(this);
            var typeIDs = AuxRdngTypes.Items.Cast<ReadingType>().Select(x => x.EntityID).ToList();
            var count = AttachedProperties.GetReadingObj(this).CustomReadings.CustomReadings.Count(x => x.StopObjectID == stopObj.StopObjectID
                && x.ReadingDate.Date == forDate.Date && typeIDs.Contains(x.ReadingEntityID) && x.IsDeleted != 1);
            var label = VisualTreeHelpers.FindChild<TextBlock>(toggle);
            var title = (label == null ? string.Empty : label.Text).Split('(')[0];
            toggle.Content = CreateTicketContent(count > 0 ? title + "(" + count + ")" : title);
        }

        private void DeleteTicket_Click(object sender, RoutedEventArgs e)
        {
            DeleteTicket((CustomReading)((FrameworkElement)sender).DataContext, true);
        }

        /// <summary>
        /// Marks a ticket deleted and stores it (the sync sends the deletion), then drops it and
        /// its values from the screen.
        /// </summary>
        private void DeleteTicket(CustomReading ticket, bool confirm)
        {
            if (ticket == null) return;
            if (confirm && !CustomMessageBoxView.Show(Properties.Resources.WSDP_DeleteWarMsg, Properties.Resources.Alert_Btn, MessageBoxButton.OKCancel, Properties.Resources.Yes_Btn, -1, Properties.Resources.No_Btn))
                return;
            try
            {
                ticket.IsDeleted = 1;
                ticket.ShouldSync = 1;
                ticket.ModifiedBy = AttachedProperties.GetCreatedBy(this);
                ticket.ModifiedOn = DateTime.Now;
                new CustomObjectBL().CreateMany(new List<CustomReading> { ticket });
                var values = AttachedProperties.GetReadingObj(this).CustomReadings;
                HelperFunctions.RemoveAll<CustomReading>(values.CustomReadings, x => x.ReadingID == ticket.ReadingID);
                _attrDataStatus.Remove(ticket.ReadingID.Value);
                anyTicketsDeleted = true;
                _anyTicketsDeletedInThisSession = true;
                // The row's button counts the day's tickets left (a save with none left updates no count).
                UpdateTicketsCount(AttachedProperties.GetReadingDate(this), OperationType.Edit, VisualTreeHelpers.FindAncestor_Popup<Popup>(this).Parent.FindChild<ToggleButton>("AuxReadings"));
                eventGridData = null;
                SetItemsSource();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception deleting a ticket", EventLogEntryType.Error, ex);
            }
        }
    }
}
